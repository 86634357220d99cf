/*
 * Computes one root of the secular equation of a rank-one update rho * z * z^T to a diagonal of
 * ascending values d, returning it as sigma with d(j) - sigma in delta and d(j) + sigma in work.
 * One pole is solved in closed form and two by Accumulator.RelocateNodes; beyond that the largest
 * root and the interior roots take separate paths. Each path picks an origin pole, takes a first
 * estimate from a two-pole quadratic, then repeats rational interpolation steps, with
 * LargestRootTerms or InnerRootTerms refreshing the partial sums psi and phi, their derivatives
 * and a roundoff bound after each step. Interior roots may use a three-pole model through
 * PipelineAdapter.FindRoot.
 */
using System;
using devDept.Meshing;

/// <summary>
/// Finds one root of the secular equation of the bidiagonal divide and conquer SVD: an updated
/// singular value of a diagonal matrix modified by a rank-one term.
/// </summary>
internal sealed class Evaluator2
{
    /// <summary>
    /// Cap on steps for either the largest-root or the interior-root iteration; reaching it sets
    /// info to 1.
    /// </summary>
    private const int MaxIterations = 400;

    private PipelineAdapter pipelineAdapter;
    private Accumulator accumulator;
    private ParameterProvider parameterProvider;

    public Evaluator2(PipelineAdapter pipelineAdapter, Accumulator accumulator, ParameterProvider parameterProvider)
    {
        this.pipelineAdapter = pipelineAdapter;
        this.accumulator = accumulator;
        this.parameterProvider = parameterProvider;
    }

    public Evaluator2()
    {
        // One ParameterProvider serves both this class and the PipelineAdapter built on it.
        parameterProvider = new ParameterProvider();
        pipelineAdapter = new PipelineAdapter(parameterProvider);
        accumulator = new Accumulator();
    }

    /// <summary>
    /// Computes sigma, the i-th root of 1 + rho * sum z(j)^2 / ((d(j) - sigma) * (d(j) + sigma)),
    /// for 0 &lt;= d(1) &lt; ... &lt; d(n), rho &gt; 0 and z of unit length: the i-th singular
    /// value of diag(d)^2 + rho * z * z^T taken as a square root. delta(j) receives d(j) - sigma
    /// and work(j) d(j) + sigma, both formed from the nearer pole so that they are accurate. The
    /// root is found by rational interpolation in sigma^2, switching to a three-pole model where
    /// that converges faster; info is 1 when 400 steps do not converge.
    /// </summary>
    public void SolveSecularRoot(int n, int i, double[] d, int dOffset, double[] z, int zOffset, ref double[] delta, int deltaOffset, double rho, ref double sigma, ref double[] work, int workOffset, ref int info)
    {
        bool orgati, swtch, swtch3;
        int ii, iim1, iip1, ip1, j, niter;
        double a, b, c, delsq, delsq2, sq2, dphi, dpsi, dtiim, dtiip, dtipsq, dtisq, dtnsq, dtnsq1, dw, eps, erretm, eta, phi, prew, psi, rhoinv, sglb, sgub, tau, tau2, temp, temp1, temp2, w;
        // Poles and weights of the three-pole model passed to PipelineAdapter.FindRoot, indexed
        // from 0.
        double[] dd = new double[3];
        double[] zz = new double[3];
        // The shifts let the 1-based loop indices address each array from its offset, so d(1) is
        // d[dOffset].
        int dShift = dOffset - 1;
        int zShift = zOffset - 1;
        int deltaShift = deltaOffset - 1;
        int workShift = workOffset - 1;

        info = 0;
        if (n == 1)
        {
            // i is 1 here.
            sigma = Math.Sqrt(d[1 + dShift] * d[1 + dShift] + rho * z[1 + zShift] * z[1 + zShift]);
            delta[1 + deltaShift] = 1d;
            work[1 + workShift] = 1d;
            return;
        }
        if (n == 2)
        {
            // Two poles are solved by Accumulator.RelocateNodes, which receives delta, work and
            // sigma by reference.
            accumulator.RelocateNodes(i, d, dOffset, z, zOffset, ref delta, deltaOffset, rho, ref sigma, ref work, workOffset);
            return;
        }

        // eps scales the roundoff bound erretm in the stopping test of both iterations.
        eps = parameterProvider.GetParameter(BinderNames.itd(-100406380));
        rhoinv = 1d / rho;

        if (i == n)
        {
            // The largest root: d(n)^2 < sigma^2 <= d(n)^2 + rho.
            ii = n - 1;

            // temp1 is sqrt(d(n)^2 + rho / 2) - d(n), written without cancellation, so the trial
            // point lies halfway between d(n)^2 and d(n)^2 + rho in sigma^2. For example, d(n) = 3
            // and rho = 14 give temp1 = 7 / (3 + 4) = 1 and sigma^2 = 16.
            temp = rho / 2d;
            temp1 = temp / (d[n + dShift] + Math.Sqrt(d[n + dShift] * d[n + dShift] + temp));
            for (j = 1; j <= n; j++)
            {
                work[j + workShift] = d[j + dShift] + d[n + dShift] + temp1;
                delta[j + deltaShift] = (d[j + dShift] - d[n + dShift]) - temp1;
            }
            psi = 0d;
            // psi collects the poles below n - 1, so c holds everything except the two nearest
            // terms, and w adds those back to give the function at the trial point.
            for (j = 1; j <= n - 2; j++)
            {
                psi += z[j + zShift] * z[j + zShift] / (delta[j + deltaShift] * work[j + workShift]);
            }
            c = rhoinv + psi;
            w = c + z[ii + zShift] * z[ii + zShift] / (delta[ii + deltaShift] * work[ii + workShift]) + z[n + zShift] * z[n + zShift] / (delta[n + deltaShift] * work[n + workShift]);

            // delsq is d(n)^2 - d(n-1)^2, taken as the product of difference and sum, which avoids
            // cancellation when the two are close.
            delsq = (d[n + dShift] - d[n - 1 + dShift]) * (d[n + dShift] + d[n - 1 + dShift]);
            tau2 = 0d;
            // The function rises with sigma^2 between poles, so w <= 0 puts the root at or above
            // the trial point.
            if (w <= 0d)
            {
                temp1 = Math.Sqrt(d[n + dShift] * d[n + dShift] + rho);
                // temp is the magnitude of the last two terms at sigma^2 = d(n)^2 + rho; the
                // product of the two factors equals d(n)^2 + rho - d(n-1)^2.
                temp = z[n - 1 + zShift] * z[n - 1 + zShift] / ((d[n - 1 + dShift] + temp1) * (d[n + dShift] - d[n - 1 + dShift] + rho / (d[n + dShift] + temp1))) + z[n + zShift] * z[n + zShift] / rho;
                // tau2 approximates sigma(n)^2 - d(n)^2, at most rho.
                if (c <= temp)
                {
                    tau2 = rho;
                }
                else
                {
                    a = -c * delsq + z[n - 1 + zShift] * z[n - 1 + zShift] + z[n + zShift] * z[n + zShift];
                    b = z[n + zShift] * z[n + zShift] * delsq;
                    // Both formulas give the same root of the quadratic. The sign of a picks the
                    // one that adds terms of like sign, which avoids cancellation.
                    if (a < 0d)
                    {
                        tau2 = 2d * b / (Math.Sqrt(a * a + 4d * b * c) - a);
                    }
                    else
                    {
                        tau2 = (a + Math.Sqrt(a * a + 4d * b * c)) / (2d * c);
                    }
                }
            }
            else
            {
                a = -c * delsq + z[n - 1 + zShift] * z[n - 1 + zShift] + z[n + zShift] * z[n + zShift];
                b = z[n + zShift] * z[n + zShift] * delsq;
                if (a < 0d)
                {
                    tau2 = 2d * b / (Math.Sqrt(a * a + 4d * b * c) - a);
                }
                else
                {
                    tau2 = (a + Math.Sqrt(a * a + 4d * b * c)) / (2d * c);
                }
            }
            // tau approximates sigma(n) - d(n).
            tau = tau2 / (d[n + dShift] + Math.Sqrt(d[n + dShift] * d[n + dShift] + tau2));

            // The estimate becomes the starting sigma, and delta and work are rebuilt around d(n)
            // from it.
            sigma = d[n + dShift] + tau;
            for (j = 1; j <= n; j++)
            {
                delta[j + deltaShift] = (d[j + dShift] - d[n + dShift]) - tau;
                work[j + workShift] = d[j + dShift] + d[n + dShift] + tau;
            }

            LargestRootTerms(ii, n, z, zShift, delta, deltaShift, work, workShift, rhoinv, 0d, out psi, out dpsi, out phi, out dphi, out erretm, out w);

            for (niter = 1; niter <= MaxIterations; niter++)
            {
                // The root counts as converged once |w| is within eps times the accumulated
                // roundoff bound erretm.
                if (Math.Abs(w) <= eps * erretm)
                {
                    return;
                }

                // dtnsq1 and dtnsq are d(n-1)^2 - sigma^2 and d(n)^2 - sigma^2, taken as products
                // of the stored differences; c, a and b are the coefficients of the two-pole
                // quadratic in eta.
                dtnsq1 = work[n - 1 + workShift] * delta[n - 1 + deltaShift];
                dtnsq = work[n + workShift] * delta[n + deltaShift];
                c = w - dtnsq1 * dpsi - dtnsq * dphi;
                a = (dtnsq + dtnsq1) * w - dtnsq * dtnsq1 * (dpsi + dphi);
                b = dtnsq * dtnsq1 * w;
                if (niter == 1 && c < 0d)
                {
                    c = Math.Abs(c);
                }
                if (niter == 1 && c == 0d)
                {
                    eta = rho - sigma * sigma;
                }
                else if (a >= 0d)
                {
                    eta = (a + Math.Sqrt(Math.Abs(a * a - 4d * b * c))) / (2d * c);
                }
                else
                {
                    eta = 2d * b / (a - Math.Sqrt(Math.Abs(a * a - 4d * b * c)));
                }

                // eta must have the sign opposite to w; if roundoff breaks that, a Newton step is
                // taken instead.
                if (w * eta > 0d)
                {
                    eta = -w / (dpsi + dphi);
                }
                // temp is the new sigma^2 - d(n)^2. The first step goes no further than rho past
                // d(n)^2, and later steps that would reach or cross d(n)^2 are halved.
                temp = eta - dtnsq;
                if (niter == 1)
                {
                    if (temp > rho)
                    {
                        eta = rho + dtnsq;
                    }
                }
                else if (temp <= 0d)
                {
                    eta /= 2d;
                }

                // eta was a step in sigma^2; turn it into a step in sigma.
                eta /= sigma + Math.Sqrt(eta + sigma * sigma);
                // For sigma 3 and a step of 7 in sigma^2, eta becomes 7 / (3 + 4) = 1, so sigma
                // moves to 4 and sigma^2 goes from 9 to 16.
                tau += eta;
                sigma += eta;
                // delta(j) = d(j) - sigma and work(j) = d(j) + sigma stay consistent with the new
                // sigma by shifting each by eta.
                for (j = 1; j <= n; j++)
                {
                    delta[j + deltaShift] -= eta;
                    work[j + workShift] += eta;
                }

                LargestRootTerms(ii, n, z, zShift, delta, deltaShift, work, workShift, rhoinv, tau, out psi, out dpsi, out phi, out dphi, out erretm, out w);
            }

            // Not converged after the allowed steps.
            info = 1;
            // sigma, delta and work keep the last iterate.
            return;
        }

        // The case i < n: d(i) < sigma < d(i+1).
        ip1 = i + 1;

        // delsq is d(i+1)^2 - d(i)^2, sq2 is the root mean square of d(i) and d(i+1), which is the
        // sigma at the midpoint in sigma^2, and temp = sq2 - d(i) is written without cancellation.
        // For d(i) = 1 and d(i+1) = 7 these are 48, 5 and 24 / 6 = 4.
        delsq = (d[ip1 + dShift] - d[i + dShift]) * (d[ip1 + dShift] + d[i + dShift]);
        delsq2 = delsq / 2d;
        sq2 = Math.Sqrt((d[i + dShift] * d[i + dShift] + d[ip1 + dShift] * d[ip1 + dShift]) / 2d);
        temp = delsq2 / (d[i + dShift] + sq2);
        for (j = 1; j <= n; j++)
        {
            work[j + workShift] = d[j + dShift] + d[i + dShift] + temp;
            delta[j + deltaShift] = (d[j + dShift] - d[i + dShift]) - temp;
        }
        // psi sums the poles below i and phi those above i + 1; w adds the two nearest back to
        // give the function at the midpoint.
        psi = 0d;
        for (j = 1; j <= i - 1; j++)
        {
            psi += z[j + zShift] * z[j + zShift] / (work[j + workShift] * delta[j + deltaShift]);
        }
        phi = 0d;
        for (j = n; j >= i + 2; j--)
        {
            phi += z[j + zShift] * z[j + zShift] / (work[j + workShift] * delta[j + deltaShift]);
        }
        c = rhoinv + psi + phi;
        w = c + z[i + zShift] * z[i + zShift] / (work[i + workShift] * delta[i + deltaShift]) + z[ip1 + zShift] * z[ip1 + zShift] / (work[ip1 + workShift] * delta[ip1 + deltaShift]);

        if (w > 0d)
        {
            // d(i)^2 < sigma^2 < (d(i)^2 + d(i+1)^2) / 2: d(i) is taken as origin.
            orgati = true;
            // sglb and sgub bracket tau, measured from the origin pole. Here the bracket is [0,
            // sq2 - d(i)], 0 to 4 in the example.
            sglb = 0d;
            sgub = delsq2 / (d[i + dShift] + sq2);
            a = c * delsq + z[i + zShift] * z[i + zShift] + z[ip1 + zShift] * z[ip1 + zShift];
            b = z[i + zShift] * z[i + zShift] * delsq;
            if (a > 0d)
            {
                tau2 = 2d * b / (a + Math.Sqrt(Math.Abs(a * a - 4d * b * c)));
            }
            else
            {
                tau2 = (a - Math.Sqrt(Math.Abs(a * a - 4d * b * c))) / (2d * c);
            }
            // tau2 estimates sigma^2 - d(i)^2, tau the matching sigma - d(i).
            tau = tau2 / (d[i + dShift] + Math.Sqrt(d[i + dShift] * d[i + dShift] + tau2));
        }
        else
        {
            // (d(i)^2 + d(i+1)^2) / 2 <= sigma^2 < d(i+1)^2: d(i+1) is taken as origin.
            orgati = false;
            // Measured from d(i+1), the bracket is [-(d(i+1) - sq2), 0], which is -2 to 0 in the
            // example.
            sglb = -delsq2 / (d[ip1 + dShift] + sq2);
            sgub = 0d;
            a = c * delsq - z[i + zShift] * z[i + zShift] - z[ip1 + zShift] * z[ip1 + zShift];
            b = z[ip1 + zShift] * z[ip1 + zShift] * delsq;
            if (a < 0d)
            {
                tau2 = 2d * b / (a - Math.Sqrt(Math.Abs(a * a + 4d * b * c)));
            }
            else
            {
                tau2 = -(a + Math.Sqrt(Math.Abs(a * a + 4d * b * c))) / (2d * c);
            }
            tau = tau2 / (d[ip1 + dShift] + Math.Sqrt(Math.Abs(d[ip1 + dShift] * d[ip1 + dShift] + tau2)));
        }

        if (orgati)
        {
            // ii is the origin pole, and delta and work are rebuilt relative to it, so the
            // difference at ii comes straight from tau.
            ii = i;
            sigma = d[i + dShift] + tau;
            for (j = 1; j <= n; j++)
            {
                work[j + workShift] = d[j + dShift] + d[i + dShift] + tau;
                delta[j + deltaShift] = (d[j + dShift] - d[i + dShift]) - tau;
            }
        }
        else
        {
            ii = i + 1;
            sigma = d[ip1 + dShift] + tau;
            for (j = 1; j <= n; j++)
            {
                work[j + workShift] = d[j + dShift] + d[ip1 + dShift] + tau;
                delta[j + deltaShift] = (d[j + dShift] - d[ip1 + dShift]) - tau;
            }
        }
        iim1 = ii - 1;
        iip1 = ii + 1;

        InnerRootTerms(ii, n, z, zShift, delta, deltaShift, work, workShift, out psi, out dpsi, out phi, out dphi, out erretm);
        w = rhoinv + phi + psi;

        // w is the secular function without its ii-th term. Three poles are interpolated when the
        // root sits on the far side from the origin pole.
        swtch3 = false;
        if (orgati)
        {
            if (w < 0d)
            {
                swtch3 = true;
            }
        }
        else
        {
            if (w > 0d)
            {
                swtch3 = true;
            }
        }
        // The three-pole model needs a pole on each side of ii, so it is off at the first and last
        // poles.
        if (ii == 1 || ii == n)
        {
            swtch3 = false;
        }

        // The ii-th term is added back: dw becomes the full derivative in sigma^2, and erretm
        // gains the bound terms for psi, phi, rho and this term.
        temp = z[ii + zShift] / (work[ii + workShift] * delta[ii + deltaShift]);
        dw = dpsi + dphi + temp * temp;
        temp = z[ii + zShift] * temp;
        w += temp;
        erretm = 8d * (phi - psi) + erretm + 2d * rhoinv + 3d * Math.Abs(temp);

        swtch = false;
        prew = w;
        for (niter = 1; niter <= MaxIterations; niter++)
        {
            if (Math.Abs(w) <= eps * erretm)
            {
                return;
            }
            // Since the function rises with sigma^2, a nonpositive w means the root lies beyond
            // tau, so the lower bound moves up; otherwise the upper bound moves down.
            if (w <= 0d)
            {
                sglb = Math.Max(sglb, tau);
            }
            else
            {
                sgub = Math.Min(sgub, tau);
            }

            eta = 0d;
            if (swtch3)
            {
                // Interpolation of the three nearest poles.
                dtiim = work[iim1 + workShift] * delta[iim1 + deltaShift];
                dtiip = work[iip1 + workShift] * delta[iip1 + deltaShift];
                temp = rhoinv + psi + phi;
                // With swtch set, both outer weights come from the derivative sums dpsi and dphi.
                // Without it, one outer pole (ii - 1 when d(i) is the origin, ii + 1 otherwise)
                // keeps its own z squared, and its share is taken out of the other weight unless
                // that would go negative.
                if (swtch)
                {
                    c = temp - dtiim * dpsi - dtiip * dphi;
                    zz[0] = dtiim * dtiim * dpsi;
                    zz[2] = dtiip * dtiip * dphi;
                }
                else if (orgati)
                {
                    temp1 = z[iim1 + zShift] / dtiim;
                    temp1 *= temp1;
                    temp2 = (d[iim1 + dShift] - d[iip1 + dShift]) * (d[iim1 + dShift] + d[iip1 + dShift]) * temp1;
                    c = temp - dtiip * (dpsi + dphi) - temp2;
                    zz[0] = z[iim1 + zShift] * z[iim1 + zShift];
                    if (dpsi < temp1)
                    {
                        zz[2] = dtiip * dtiip * dphi;
                    }
                    else
                    {
                        zz[2] = dtiip * dtiip * ((dpsi - temp1) + dphi);
                    }
                }
                else
                {
                    temp1 = z[iip1 + zShift] / dtiip;
                    temp1 *= temp1;
                    temp2 = (d[iip1 + dShift] - d[iim1 + dShift]) * (d[iim1 + dShift] + d[iip1 + dShift]) * temp1;
                    c = temp - dtiim * (dpsi + dphi) - temp2;
                    if (dphi < temp1)
                    {
                        zz[0] = dtiim * dtiim * dpsi;
                    }
                    else
                    {
                        zz[0] = dtiim * dtiim * (dpsi + (dphi - temp1));
                    }
                    zz[2] = z[iip1 + zShift] * z[iip1 + zShift];
                }
                zz[1] = z[ii + zShift] * z[ii + zShift];
                dd[0] = dtiim;
                dd[1] = delta[ii + deltaShift] * work[ii + workShift];
                dd[2] = dtiip;
                pipelineAdapter.FindRoot(niter + 1, orgati, c, dd, 0, zz, 0, w, ref eta, ref info);
                if (info != 0)
                {
                    // The three-pole model failed: fall back to two poles for good.
                    swtch3 = false;
                    info = 0;
                }
            }
            if (!swtch3)
            {
                // dtipsq and dtisq are d(i+1)^2 - sigma^2 and d(i)^2 - sigma^2, the two poles
                // around the root, whichever one is the origin.
                dtipsq = work[ip1 + workShift] * delta[ip1 + deltaShift];
                dtisq = work[i + workShift] * delta[i + deltaShift];
                // swtch chooses how the derivative is split between the two poles. Without it, c
                // uses the full dw plus a delsq correction. With it, the ii-th term joins dpsi or
                // dphi, and each sum weights its own pole.
                if (!swtch)
                {
                    if (orgati)
                    {
                        c = w - dtipsq * dw + delsq * Square(z[i + zShift] / dtisq);
                    }
                    else
                    {
                        c = w - dtisq * dw - delsq * Square(z[ip1 + zShift] / dtipsq);
                    }
                }
                else
                {
                    temp = z[ii + zShift] / (work[ii + workShift] * delta[ii + deltaShift]);
                    if (orgati)
                    {
                        dpsi += temp * temp;
                    }
                    else
                    {
                        dphi += temp * temp;
                    }
                    c = w - dtisq * dpsi - dtipsq * dphi;
                }
                a = (dtipsq + dtisq) * w - dtipsq * dtisq * dw;
                b = dtipsq * dtisq * w;
                // A zero c leaves the linear equation a * eta = b; when a is zero as well, it is
                // rebuilt from z and the derivative sums.
                if (c == 0d)
                {
                    if (a == 0d)
                    {
                        if (!swtch)
                        {
                            if (orgati)
                            {
                                a = z[i + zShift] * z[i + zShift] + dtipsq * dtipsq * (dpsi + dphi);
                            }
                            else
                            {
                                a = z[ip1 + zShift] * z[ip1 + zShift] + dtisq * dtisq * (dpsi + dphi);
                            }
                        }
                        else
                        {
                            a = dtisq * dtisq * dpsi + dtipsq * dtipsq * dphi;
                        }
                    }
                    eta = b / a;
                }
                else if (a <= 0d)
                {
                    // The sign of a picks the formula in which the square root adds to a rather
                    // than cancelling it.
                    eta = (a - Math.Sqrt(Math.Abs(a * a - 4d * b * c))) / (2d * c);
                }
                else
                {
                    eta = 2d * b / (a + Math.Sqrt(Math.Abs(a * a - 4d * b * c)));
                }
            }

            // eta must have the sign opposite to w; if roundoff breaks that, a Newton step is
            // taken instead. The step in sigma^2 is then turned into a step in sigma and kept
            // inside the bracket.
            if (w * eta >= 0d)
            {
                eta = -w / dw;
            }
            eta /= sigma + Math.Sqrt(sigma * sigma + eta);
            // A step that leaves the bracket goes halfway to the bound on the side of the root
            // instead: tau 0.2, sgub 0.6 and w < 0 give eta = 0.2.
            temp = tau + eta;
            if (temp > sgub || temp < sglb)
            {
                if (w < 0d)
                {
                    eta = (sgub - tau) / 2d;
                }
                else
                {
                    eta = (sglb - tau) / 2d;
                }
            }

            tau += eta;
            sigma += eta;
            for (j = 1; j <= n; j++)
            {
                work[j + workShift] += eta;
                delta[j + deltaShift] -= eta;
            }

            // prew keeps the previous value for the progress checks after the step.
            prew = w;
            InnerRootTerms(ii, n, z, zShift, delta, deltaShift, work, workShift, out psi, out dpsi, out phi, out dphi, out erretm);
            // tau2 is reused to hold d(ii)^2 - sigma^2 for the new ii-th term.
            tau2 = work[ii + workShift] * delta[ii + deltaShift];
            temp = z[ii + zShift] / tau2;
            dw = dpsi + dphi + temp * temp;
            temp = z[ii + zShift] * temp;
            w = rhoinv + phi + psi + temp;
            erretm = 8d * (phi - psi) + erretm + 2d * rhoinv + 3d * Math.Abs(temp);

            if (niter == 1)
            {
                // After the first step, switch to the other two-pole model when the value did not
                // fall by a tenth.
                if (orgati)
                {
                    swtch = -w > Math.Abs(prew) / 10d;
                }
                else
                {
                    swtch = w > Math.Abs(prew) / 10d;
                }
            }
            else if (w * prew > 0d && Math.Abs(w) > Math.Abs(prew) / 10d)
            {
                swtch = !swtch;
            }
        }

        // Not converged after the allowed steps.
        info = 1;
    }

    // psi and its derivative over the poles 1..ii, phi over pole n, the error bound and the value
    // w of the secular function, for the largest root.
    private static void LargestRootTerms(int ii, int n, double[] z, int zShift, double[] delta, int deltaShift, double[] work, int workShift, double rhoinv, double tau, out double psi, out double dpsi, out double phi, out double dphi, out double erretm, out double w)
    {
        double temp;
        dpsi = 0d;
        psi = 0d;
        erretm = 0d;
        // erretm adds up each running partial sum of psi and then takes its magnitude; the last
        // formula adds the phi, rho and tau terms of the bound.
        for (int j = 1; j <= ii; j++)
        {
            temp = z[j + zShift] / (delta[j + deltaShift] * work[j + workShift]);
            psi += z[j + zShift] * temp;
            dpsi += temp * temp;
            erretm += psi;
        }
        erretm = Math.Abs(erretm);
        // phi is the single term of pole n here, since the caller passes ii = n - 1.
        temp = z[n + zShift] / (delta[n + deltaShift] * work[n + workShift]);
        phi = z[n + zShift] * temp;
        dphi = temp * temp;
        erretm = 8d * (-phi - psi) + erretm - phi + rhoinv + Math.Abs(tau) * (dpsi + dphi);
        w = rhoinv + phi + psi;
    }

    // psi over the poles below ii and phi over those above, with their derivatives and the running
    // error bound.
    private static void InnerRootTerms(int ii, int n, double[] z, int zShift, double[] delta, int deltaShift, double[] work, int workShift, out double psi, out double dpsi, out double phi, out double dphi, out double erretm)
    {
        double temp;
        dpsi = 0d;
        psi = 0d;
        erretm = 0d;
        for (int j = 1; j <= ii - 1; j++)
        {
            temp = z[j + zShift] / (work[j + workShift] * delta[j + deltaShift]);
            psi += z[j + zShift] * temp;
            dpsi += temp * temp;
            erretm += psi;
        }
        erretm = Math.Abs(erretm);
        dphi = 0d;
        phi = 0d;
        // phi is summed from pole n down to ii + 1, and the caller completes erretm with the rho
        // and ii-th terms.
        for (int j = n; j >= ii + 1; j--)
        {
            temp = z[j + zShift] / (work[j + workShift] * delta[j + deltaShift]);
            phi += z[j + zShift] * temp;
            dphi += temp * temp;
            erretm += phi;
        }
    }

    private static double Square(double value)
    {
        return value * value;
    }
}
