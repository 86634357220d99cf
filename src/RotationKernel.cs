using System;
using devDept.Meshing;

/// <summary>
/// Puts a real 2 by 2 block into the standard form of a real Schur factorization.
/// </summary>
internal sealed class RotationKernel
{
    private const double Multiple = 4d;

    private ParameterProvider parameterProvider;
    private ConfigReader configReader;

    public RotationKernel(ParameterProvider parameterProvider, ConfigReader configReader)
    {
        this.parameterProvider = parameterProvider;
        this.configReader = configReader;
    }

    public RotationKernel()
    {
        parameterProvider = new ParameterProvider();
        configReader = new ConfigReader();
    }

    /// <summary>
    /// Finds the rotation [cs -sn; sn cs] that turns [[a, b], [c, d]] into its standard form:
    /// upper triangular (c = 0) when the eigenvalues are real, else with a = d and b * c &lt; 0.
    /// a, b, c, d are overwritten by the standardised block, (rt1r, rt1i) and (rt2r, rt2i)
    /// receive its eigenvalues, a complex pair with rt1i &gt; 0.
    /// </summary>
    public void Standardize(ref double a, ref double b, ref double c, ref double d, ref double rt1r, ref double rt1i, ref double rt2r, ref double rt2i, ref double cs, ref double sn)
    {
        double aa, bb, bcmax, bcmis, cc, cs1, dd, eps, p, sab, sac, scale, sigma, sn1, tau, temp, z, safmin, safmn2, safmx2, radix;
        int count;

        safmin = parameterProvider.GetParameter(BinderNames.itd(-100406281));
        eps = parameterProvider.GetParameter(BinderNames.itd(-100406481));
        radix = parameterProvider.GetParameter(BinderNames.itd(-100406436));
        safmn2 = Math.Pow(radix, (int)(Math.Log(safmin / eps) / Math.Log(radix) / 2d));
        safmx2 = 1d / safmn2;

        if (c == 0d)
        {
            cs = 1d;
            sn = 0d;
        }
        else if (b == 0d)
        {
            // Swap rows and columns.
            cs = 0d;
            sn = 1d;
            temp = d;
            d = a;
            a = temp;
            b = -c;
            c = 0d;
        }
        else if (a - d == 0d && IntegerMath.CopySign(1d, b) != IntegerMath.CopySign(1d, c))
        {
            cs = 1d;
            sn = 0d;
        }
        else
        {
            temp = a - d;
            p = 0.5 * temp;
            bcmax = Math.Max(Math.Abs(b), Math.Abs(c));
            bcmis = Math.Min(Math.Abs(b), Math.Abs(c)) * IntegerMath.CopySign(1d, b) * IntegerMath.CopySign(1d, c);
            scale = Math.Max(Math.Abs(p), bcmax);
            z = p / scale * p + bcmax / scale * bcmis;

            // A z of the order of the machine precision postpones the decision on the kind of
            // eigenvalues.
            if (z >= Multiple * eps)
            {
                // Real eigenvalues: compute a and d, then b and the rotation.
                z = p + IntegerMath.CopySign(Math.Sqrt(scale) * Math.Sqrt(z), p);
                a = d + z;
                d -= bcmax / z * bcmis;
                tau = configReader.Hypotenuse(c, z);
                cs = z / tau;
                sn = c / tau;
                b -= c;
                c = 0d;
            }
            else
            {
                // Complex eigenvalues, or real (almost) equal ones: make the diagonal entries
                // equal.
                count = 0;
                sigma = b + c;
                while (true)
                {
                    count++;
                    scale = Math.Max(Math.Abs(temp), Math.Abs(sigma));
                    if (scale >= safmx2)
                    {
                        sigma *= safmn2;
                        temp *= safmn2;
                        if (count <= 20)
                        {
                            continue;
                        }
                    }
                    if (scale <= safmn2)
                    {
                        sigma *= safmx2;
                        temp *= safmx2;
                        if (count <= 20)
                        {
                            continue;
                        }
                    }
                    break;
                }
                p = 0.5 * temp;
                tau = configReader.Hypotenuse(sigma, temp);
                cs = Math.Sqrt(0.5 * (1d + Math.Abs(sigma) / tau));
                sn = -(p / (tau * cs)) * IntegerMath.CopySign(1d, sigma);

                // [aa bb; cc dd] = [a b; c d] * [cs -sn; sn cs]
                aa = a * cs + b * sn;
                bb = -a * sn + b * cs;
                cc = c * cs + d * sn;
                dd = -c * sn + d * cs;

                // [a b; c d] = [cs sn; -sn cs] * [aa bb; cc dd]
                a = aa * cs + cc * sn;
                b = bb * cs + dd * sn;
                c = -aa * sn + cc * cs;
                d = -bb * sn + dd * cs;

                temp = 0.5 * (a + d);
                a = temp;
                d = temp;

                if (c != 0d)
                {
                    if (b != 0d)
                    {
                        if (IntegerMath.CopySign(1d, b) == IntegerMath.CopySign(1d, c))
                        {
                            // Real eigenvalues: reduce to upper triangular form.
                            sab = Math.Sqrt(Math.Abs(b));
                            sac = Math.Sqrt(Math.Abs(c));
                            p = IntegerMath.CopySign(sab * sac, c);
                            tau = 1d / Math.Sqrt(Math.Abs(b + c));
                            a = temp + p;
                            d = temp - p;
                            b -= c;
                            c = 0d;
                            cs1 = sab * tau;
                            sn1 = sac * tau;
                            temp = cs * cs1 - sn * sn1;
                            sn = cs * sn1 + sn * cs1;
                            cs = temp;
                        }
                    }
                    else
                    {
                        b = -c;
                        c = 0d;
                        temp = cs;
                        cs = -sn;
                        sn = temp;
                    }
                }
            }
        }

        rt1r = a;
        rt2r = d;
        if (c == 0d)
        {
            rt1i = 0d;
            rt2i = 0d;
        }
        else
        {
            rt1i = Math.Sqrt(Math.Abs(b)) * Math.Sqrt(Math.Abs(c));
            rt2i = -rt1i;
        }
    }
}
