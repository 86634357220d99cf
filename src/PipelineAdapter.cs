/*
 * Solves for the root in one pole gap of a three-pole secular equation, given its value at the
 * origin. It first sets a bracket with zero at one end, and may make a quadratic starting guess.
 * If the start lies very close to a pole, it rescales the problem. It then repeats rational-model
 * steps inside the bracket until f is small or the bracket collapses, and finally undoes the
 * scaling. The only state kept between calls is the parameter provider, from which eps, radix and
 * a third value are read on every call.
 */
using System;
using devDept.Meshing;

/// <summary>
/// Finds the root of a secular equation with three poles, as the divide and conquer solvers need
/// for a step that interpolates the three poles nearest the wanted root.
/// </summary>
internal sealed class PipelineAdapter
{
    /// <summary>
    /// niter is already 1 before the loop starts and the loop begins at 2, so at most 39 corrective
    /// steps run before info is set to 1.
    /// </summary>
    private const int MaxIterations = 40;

    private ParameterProvider parameterProvider;

    /// <summary>
    /// The parameterless constructor below builds its own provider instead.
    /// </summary>
    public PipelineAdapter(ParameterProvider parameterProvider)
    {
        this.parameterProvider = parameterProvider;
    }

    public PipelineAdapter()
    {
        parameterProvider = new ParameterProvider();
    }

    /// <summary>
    /// Finds tau, the root nearest the origin of f(x) = rho + sum z(i) / (d(i) - x) for the three
    /// poles d(1..3), given finit = f(0) (the value the caller has at the origin). originAtLeft
    /// says the root lies between d(2) and d(3), otherwise between d(1) and d(2). iteration is 2
    /// on the first call of a search, when a starting guess from a quadratic model is made. The
    /// iteration is the cubically convergent scheme of Gragg, Thornton and Warner, kept inside a
    /// shrinking bracket; info is 1 when 40 steps do not converge.
    /// </summary>
    public void FindRoot(int iteration, bool originAtLeft, double rho, double[] d, int dOffset, double[] z, int zOffset, double finit, ref double tau, ref int info)
    {
        double a, b, c, ddf, df, eps, erretm, eta, f, fc, lbd, ubd, sclfac, sclinv, small1, small2, sminv1, sminv2, temp, temp1, temp2, temp3, temp4, radix;
        double[] dscale = new double[3];
        double[] zscale = new double[3];
        bool scale;
        int i, niter;
        double d1 = d[dOffset];
        double d2 = d[dOffset + 1];
        double d3 = d[dOffset + 2];
        double z1 = z[zOffset];
        double z2 = z[zOffset + 1];
        double z3 = z[zOffset + 2];

        info = 0;
        if (originAtLeft)
        {
            lbd = d2;
            ubd = d3;
        }
        else
        {
            lbd = d1;
            ubd = d2;
        }
        // A negative finit puts the root right of the origin, so the bracket becomes [0, d3] or
        // [0, d2]; otherwise it becomes [d2, 0] or [d1, 0].
        if (finit < 0d)
        {
            lbd = 0d;
        }
        else
        {
            ubd = 0d;
        }

        niter = 1;
        tau = 0d;
        if (iteration == 2)
        {
            // The far pole's term is frozen at the midpoint of the two bracketing poles.
            // Multiplying out the other two terms leaves the quadratic c*x^2 - a*x + b = 0.
            if (originAtLeft)
            {
                temp = (d3 - d2) / 2d;
                c = rho + z1 / ((d1 - d2) - temp);
                a = c * (d2 + d3) + z2 + z3;
                b = c * d2 * d3 + z2 * d3 + z3 * d2;
            }
            else
            {
                temp = (d1 - d2) / 2d;
                c = rho + z3 / ((d3 - d2) - temp);
                a = c * (d1 + d2) + z1 + z2;
                b = c * d1 * d2 + z1 * d2 + z2 * d1;
            }
            // Dividing by the largest coefficient keeps a*a and 4*b*c from overflowing; the root
            // does not change.
            temp = Math.Max(Math.Abs(a), Math.Max(Math.Abs(b), Math.Abs(c)));
            a /= temp;
            b /= temp;
            c /= temp;
            // Both non-linear branches give (a - sqrt(a^2 - 4bc)) / (2c). The form used for a > 0
            // avoids cancelling a against the square root, and Abs keeps a slightly negative
            // discriminant from producing NaN.
            if (c == 0d)
            {
                tau = b / a;
            }
            else if (a <= 0d)
            {
                tau = (a - Math.Sqrt(Math.Abs(a * a - 4d * b * c))) / (2d * c);
            }
            else
            {
                tau = 2d * b / (a + Math.Sqrt(Math.Abs(a * a - 4d * b * c)));
            }
            if (tau < lbd || tau > ubd)
            {
                tau = (lbd + ubd) / 2d;
            }
            // A guess that lands exactly on a pole would divide by zero below, so the search
            // starts from the origin instead.
            if (d1 == tau || d2 == tau || d3 == tau)
            {
                tau = 0d;
            }
            else
            {
                // Because z/(d - tau) - z/d = tau*z/(d*(d - tau)), this is f(tau) obtained from
                // finit without using rho. Its sign tightens the bracket, and a guess that does
                // not lower |f| is dropped.
                temp = finit + tau * z1 / (d1 * (d1 - tau)) + tau * z2 / (d2 * (d2 - tau)) + tau * z3 / (d3 * (d3 - tau));
                if (temp <= 0d)
                {
                    lbd = tau;
                }
                else
                {
                    ubd = tau;
                }
                if (Math.Abs(finit) <= Math.Abs(temp))
                {
                    tau = 0d;
                }
            }
        }

        eps = parameterProvider.GetParameter(BinderNames.itd(-100406380));
        radix = parameterProvider.GetParameter(BinderNames.itd(-100406436));
        // The exponent is truncated toward zero. For example, radix 2 and a value of 2^-31 give
        // -31/3 = -10.33, truncated to -10, so small1 = 2^-10 and small2 = 2^-20.
        small1 = Math.Pow(radix, (int)(Math.Log(parameterProvider.GetParameter(BinderNames.itd(-100406281))) / Math.Log(radix) / 3d));
        sminv1 = 1d / small1;
        small2 = small1 * small1;
        sminv2 = sminv1 * sminv1;

        // Scale up when 1 / temp^3 could overflow.
        if (originAtLeft)
        {
            temp = Math.Min(Math.Abs(d2 - tau), Math.Abs(d3 - tau));
        }
        else
        {
            temp = Math.Min(Math.Abs(d1 - tau), Math.Abs(d2 - tau));
        }
        scale = false;
        sclinv = 1d;
        sclfac = 1d;
        // Scaling d, z and tau by the same factor leaves f unchanged, since tau*fc keeps its
        // value. df grows by that factor and ddf by its square, which keeps the sums below from
        // overflowing.
        if (temp <= small1)
        {
            scale = true;
            if (temp <= small2)
            {
                sclfac = sminv2;
                sclinv = small2;
            }
            else
            {
                sclfac = sminv1;
                sclinv = small1;
            }
            tau *= sclfac;
            lbd *= sclfac;
            ubd *= sclfac;
        }
        // This copy runs even without scaling, with sclfac equal to 1, because the iteration reads
        // only dscale and zscale.
        for (i = 0; i < 3; i++)
        {
            dscale[i] = d[dOffset + i] * sclfac;
            zscale[i] = z[zOffset + i] * sclfac;
        }

        fc = 0d;
        df = 0d;
        ddf = 0d;
        // fc sums z/(d*(d - tau)), df sums z/(d - tau)^2 and ddf sums z/(d - tau)^3. Each pole
        // must be nonzero.
        for (i = 0; i < 3; i++)
        {
            temp = 1d / (dscale[i] - tau);
            temp1 = zscale[i] * temp;
            temp2 = temp1 * temp;
            temp3 = temp2 * temp;
            fc += temp1 / dscale[i];
            df += temp2;
            ddf += temp3;
        }
        f = finit + tau * fc;

        // When f is exactly zero, the starting tau is already the root and no steps are taken.
        if (Math.Abs(f) > 0d)
        {
            if (f <= 0d)
            {
                lbd = tau;
            }
            else
            {
                ubd = tau;
            }

            // The iteration rises monotonically when finit < 0 and falls when finit > 0.
            bool converged = false;
            for (niter = niter + 1; niter <= MaxIterations; niter++)
            {
                if (originAtLeft)
                {
                    temp1 = dscale[1] - tau;
                    temp2 = dscale[2] - tau;
                }
                else
                {
                    temp1 = dscale[0] - tau;
                    temp2 = dscale[1] - tau;
                }
                // These coefficients come from matching f, df and ddf with a model that has poles
                // at the two bracketing distances. eta is then a root of c*eta^2 - a*eta + b = 0,
                // chosen with the same stable formula as the starting guess.
                a = (temp1 + temp2) * f - temp1 * temp2 * df;
                b = temp1 * temp2 * f;
                c = f - (temp1 + temp2) * df + temp1 * temp2 * ddf;
                temp = Math.Max(Math.Abs(a), Math.Max(Math.Abs(b), Math.Abs(c)));
                a /= temp;
                b /= temp;
                c /= temp;
                if (c == 0d)
                {
                    eta = b / a;
                }
                else if (a <= 0d)
                {
                    eta = (a - Math.Sqrt(Math.Abs(a * a - 4d * b * c))) / (2d * c);
                }
                else
                {
                    eta = 2d * b / (a + Math.Sqrt(Math.Abs(a * a - 4d * b * c)));
                }
                // A step with the same sign as f is replaced by the Newton step -f/df.
                if (f * eta >= 0d)
                {
                    eta = -f / df;
                }

                tau += eta;
                if (tau < lbd || tau > ubd)
                {
                    tau = (lbd + ubd) / 2d;
                }

                fc = 0d;
                erretm = 0d;
                df = 0d;
                ddf = 0d;
                bool onPole = false;
                for (i = 0; i < 3; i++)
                {
                    // If tau falls exactly on a pole, the loop ends there and counts as converged.
                    if (dscale[i] - tau == 0d)
                    {
                        onPole = true;
                        break;
                    }
                    temp = 1d / (dscale[i] - tau);
                    temp1 = zscale[i] * temp;
                    temp2 = temp1 * temp;
                    temp3 = temp2 * temp;
                    temp4 = temp1 / dscale[i];
                    fc += temp4;
                    erretm += Math.Abs(temp4);
                    df += temp2;
                    ddf += temp3;
                }
                if (onPole)
                {
                    converged = true;
                    break;
                }
                f = finit + tau * fc;
                // erretm bounds the rounding error in f. Convergence means |f| is within 4*eps of
                // that bound, or the bracket is narrower than 4*eps*|tau|.
                erretm = 8d * (Math.Abs(finit) + Math.Abs(tau) * erretm) + Math.Abs(tau) * df;
                if (Math.Abs(f) <= 4d * eps * erretm || ubd - lbd <= 4d * eps * Math.Abs(tau))
                {
                    converged = true;
                    break;
                }
                if (f <= 0d)
                {
                    lbd = tau;
                }
                else
                {
                    ubd = tau;
                }
            }
            if (!converged)
            {
                info = 1;
            }
        }

        // Multiplying by sclinv, the reciprocal of sclfac, returns tau to the caller's units.
        if (scale)
        {
            tau *= sclinv;
        }
    }
}
