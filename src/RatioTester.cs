using System;

/// <summary>
/// Secular equation step of the divide and conquer eigensolver when the eigenvectors of the
/// merged problem are kept apart: finds a range of updated eigenvalues and the eigenvectors of
/// the rank-one modified diagonal matrix.
/// </summary>
internal sealed class RatioTester
{
    private Context context;
    private Clock clock;
    private AuxiliaryRoutines auxiliary;
    private ChildIndexer childIndexer;
    private ErrorReporter errorReporter;

    public RatioTester(Context context, Clock clock, AuxiliaryRoutines auxiliary, ChildIndexer childIndexer, ErrorReporter errorReporter)
    {
        this.context = context;
        this.clock = clock;
        this.auxiliary = auxiliary;
        this.childIndexer = childIndexer;
        this.errorReporter = errorReporter;
    }

    public RatioTester()
    {
        context = new Context();
        clock = new Clock();
        auxiliary = new AuxiliaryRoutines();
        childIndexer = new ChildIndexer();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Finds the roots kstart..kstop of the secular equation with k poles dlamda, weights w and
    /// rho into d, and the eigenvectors of diag(dlamda) + rho * w * w^T into the k by k matrix
    /// s; the weights are recomputed from the roots first so that the eigenvectors come out
    /// orthogonal. q (k by k) is scratch. A bad argument sets info to minus its position and is
    /// reported; a root that does not converge leaves the root finder's info.
    /// </summary>
    public void SolveSecularRange(int k, int kstart, int kstop, int n, ref double[] d, int dOffset, ref double[] q, int qOffset, int ldq, double rho, ref double[] dlamda, int dlamdaOffset, ref double[] w, int wOffset, ref double[] s, int sOffset, int lds, ref int info)
    {
        int i, j;
        double temp;
        int dShift = dOffset - 1;
        int qShift = qOffset - 1 - ldq;
        int dlamdaShift = dlamdaOffset - 1;
        int wShift = wOffset - 1;
        int sShift = sOffset - 1 - lds;

        info = 0;
        if (k < 0)
        {
            info = -1;
        }
        else if (kstart < 1 || kstart > Math.Max(1, k))
        {
            info = -2;
        }
        else if (Math.Max(1, kstop) < kstart || kstop > Math.Max(1, k))
        {
            info = -3;
        }
        else if (n < k)
        {
            info = -4;
        }
        else if (ldq < Math.Max(1, k))
        {
            info = -7;
        }
        else if (lds < Math.Max(1, k))
        {
            info = -12;
        }
        if (info != 0)
        {
            errorReporter.LogError("DLAED9", -info);
            return;
        }

        if (k == 0)
        {
            return;
        }

        // Make every difference dlamda(i) - dlamda(j) computable to high relative accuracy.
        for (i = 1; i <= n; i++)
        {
            dlamda[i + dlamdaShift] = context.Add(dlamda[i + dlamdaShift], dlamda[i + dlamdaShift]) - dlamda[i + dlamdaShift];
        }

        for (j = kstart; j <= kstop; j++)
        {
            childIndexer.ComputeEigenvalue(k, j, dlamda, dlamdaOffset, w, wOffset, ref q, 1 + j * ldq + qShift, rho, ref d[j + dShift], ref info);
            if (info != 0)
            {
                return;
            }
        }

        if (k == 1 || k == 2)
        {
            // The root finder gave the eigenvectors themselves.
            for (i = 1; i <= k; i++)
            {
                for (j = 1; j <= k; j++)
                {
                    s[j + i * lds + sShift] = q[j + i * ldq + qShift];
                }
            }
            return;
        }

        // Recompute w from the roots.
        auxiliary.CopyStrided(k, w, wOffset, 1, ref s, sOffset, 1);
        auxiliary.CopyStrided(k, q, qOffset, ldq + 1, ref w, wOffset, 1);
        for (j = 1; j <= k; j++)
        {
            for (i = 1; i <= j - 1; i++)
            {
                w[i + wShift] *= q[i + j * ldq + qShift] / (dlamda[i + dlamdaShift] - dlamda[j + dlamdaShift]);
            }
            for (i = j + 1; i <= k; i++)
            {
                w[i + wShift] *= q[i + j * ldq + qShift] / (dlamda[i + dlamdaShift] - dlamda[j + dlamdaShift]);
            }
        }
        for (i = 1; i <= k; i++)
        {
            w[i + wShift] = IntegerMath.CopySign(Math.Sqrt(-w[i + wShift]), s[i + lds + sShift]);
        }

        // Eigenvectors of the rank-one modified diagonal matrix.
        for (j = 1; j <= k; j++)
        {
            for (i = 1; i <= k; i++)
            {
                q[i + j * ldq + qShift] = w[i + wShift] / q[i + j * ldq + qShift];
            }
            temp = clock.EuclideanNorm(k, q, 1 + j * ldq + qShift, 1);
            for (i = 1; i <= k; i++)
            {
                s[i + j * lds + sShift] = q[i + j * ldq + qShift] / temp;
            }
        }
    }
}
