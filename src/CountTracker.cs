using System;

/// <summary>
/// Eigenvalues of a symmetric rank-one update of a 2 by 2 diagonal matrix.
/// </summary>
internal sealed class CountTracker
{
    public CountTracker()
    {
    }

    /// <summary>
    /// Computes the i-th eigenvalue lambda (i = 1 or 2) of diag(d(1), d(2)) + rho * z * z^T, with
    /// d(1) &lt; d(2), rho &gt; 0 and z of unit length. delta receives the eigenvector, normalised;
    /// the larger of the two is measured from the nearer pole for accuracy.
    /// </summary>
    public void ComputeEigenvalue(int i, double[] d, int dOffset, double[] z, int zOffset, ref double[] delta, int deltaOffset, double rho, ref double lambda)
    {
        double b, c, del, tau, temp, w;
        double d1 = d[dOffset];
        double d2 = d[dOffset + 1];
        double z1 = z[zOffset];
        double z2 = z[zOffset + 1];

        del = d2 - d1;
        if (i == 1)
        {
            w = 1d + 2d * rho * (z2 * z2 - z1 * z1) / del;
            if (w > 0d)
            {
                b = del + rho * (z1 * z1 + z2 * z2);
                c = rho * z1 * z1 * del;
                // b is always positive here.
                tau = 2d * c / (b + Math.Sqrt(Math.Abs(b * b - 4d * c)));
                lambda = d1 + tau;
                delta[deltaOffset] = -z1 / tau;
                delta[deltaOffset + 1] = z2 / (del - tau);
            }
            else
            {
                b = -del + rho * (z1 * z1 + z2 * z2);
                c = rho * z2 * z2 * del;
                if (b > 0d)
                {
                    tau = -2d * c / (b + Math.Sqrt(b * b + 4d * c));
                }
                else
                {
                    tau = (b - Math.Sqrt(b * b + 4d * c)) / 2d;
                }
                lambda = d2 + tau;
                delta[deltaOffset] = -z1 / (del + tau);
                delta[deltaOffset + 1] = -z2 / tau;
            }
        }
        else
        {
            b = -del + rho * (z1 * z1 + z2 * z2);
            c = rho * z2 * z2 * del;
            if (b > 0d)
            {
                tau = (b + Math.Sqrt(b * b + 4d * c)) / 2d;
            }
            else
            {
                tau = 2d * c / (-b + Math.Sqrt(b * b + 4d * c));
            }
            lambda = d2 + tau;
            delta[deltaOffset] = -z1 / (del + tau);
            delta[deltaOffset + 1] = -z2 / tau;
        }
        temp = Math.Sqrt(delta[deltaOffset] * delta[deltaOffset] + delta[deltaOffset + 1] * delta[deltaOffset + 1]);
        delta[deltaOffset] /= temp;
        delta[deltaOffset + 1] /= temp;
    }
}
