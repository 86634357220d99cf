/*
 * Finds one eigenvalue of diag(d) + rho * z * z^T, where d is increasing and rho is positive, by
 * solving the secular equation 1/rho + sum z(j)^2 / (d(j) - lambda) = 0 for its i-th root. The
 * case n = 1 is solved in closed form and n = 2 is passed to countTracker. The largest root (i =
 * n) and an inner root (i < n) each start from a bracket and a two-pole quadratic guess tau, then
 * take correction steps eta until |w| <= eps * erretm or MaxIterations steps are used. After each
 * step, LargestRootTerms or InnerRootTerms recompute the partial sums and the error bound, and
 * pipelineAdapter.FindRoot solves the three-pole model when it is chosen. The caller's delta
 * buffer is overwritten in place and ends holding d(j) - lambda.
 */
using System;
using devDept.Meshing;

/// <summary>
/// Finds one root of the secular equation of a symmetric rank-one modification of a diagonal
/// matrix, the merge step of the divide and conquer eigensolver.
/// </summary>
internal sealed class ChildIndexer
{
    /// <summary>
    /// Caps niter in both iteration loops; running out sets info to 1 but still leaves lambda at
    /// the last estimate.
    /// </summary>
    private const int MaxIterations = 30;

    /// <summary>
    /// Supplies eps, the tolerance factor in the convergence test.
    /// </summary>
    private ParameterProvider parameterProvider;
    /// <summary>
    /// Handles the n = 2 case completely.
    /// </summary>
    private CountTracker countTracker;
    /// <summary>
    /// Solves the three-pole interpolation step.
    /// </summary>
    private PipelineAdapter pipelineAdapter;

    public ChildIndexer(ParameterProvider parameterProvider, CountTracker countTracker, PipelineAdapter pipelineAdapter)
    {
        this.parameterProvider = parameterProvider;
        this.countTracker = countTracker;
        this.pipelineAdapter = pipelineAdapter;
    }

    /// <summary>
    /// Builds private collaborators, and the pipelineAdapter is given the same parameterProvider.
    /// </summary>
    public ChildIndexer()
    {
        parameterProvider = new ParameterProvider();
        countTracker = new CountTracker();
        pipelineAdapter = new PipelineAdapter(parameterProvider);
    }

    /// <summary>
    /// Computes lambda, the i-th eigenvalue of diag(d) + rho * z * z^T, for strictly increasing d
    /// (n entries), rho &gt; 0 and z of unit length. delta(j) receives d(j) - lambda, formed from
    /// the nearer of the two poles around the root so that it is accurate to working precision
    /// (for n = 2 it receives the eigenvector instead). The roots are found by rational
    /// interpolation of the secular function, switching to a three-pole model where that
    /// converges faster; info is 1 when 30 steps do not converge.
    /// </summary>
    public void ComputeEigenvalue(int n, int i, double[] d, int dOffset, double[] z, int zOffset, ref double[] delta, int deltaOffset, double rho, ref double lambda, ref int info)
    {
        // orgati tells whether the origin pole is d(i) (true) or d(i+1); swtch changes how the
        // constant c of the model is formed; swtch3 selects the three-pole model.
        bool orgati, swtch, swtch3;
        int ii, iim1, iip1, ip1, j, niter;
        double a, b, c, del, dltlb, dltub, dphi, dpsi, dw, eps, erretm, eta, midpt, phi, prew, psi, rhoinv, tau, temp, temp1, w;
        // Three coefficients of the three-pole model, passed to FindRoot from index 0.
        double[] zz = new double[3];
        // The shifts map 1-based indices onto the arrays, so with dOffset = 0, d(1) is d[0].
        int dShift = dOffset - 1;
        int zShift = zOffset - 1;
        int deltaShift = deltaOffset - 1;

        info = 0;
        if (n == 1)
        {
            // i is 1 here.
            lambda = d[1 + dShift] + rho * z[1 + zShift] * z[1 + zShift];
            // The only eigenvector of a 1 by 1 problem is the unit vector.
            delta[1 + deltaShift] = 1d;
            return;
        }
        if (n == 2)
        {
            // Returns before eps is fetched; the n = 2 result, including the vector in delta,
            // comes entirely from countTracker.
            countTracker.ComputeEigenvalue(i, d, dOffset, z, zOffset, ref delta, deltaOffset, rho, ref lambda);
            return;
        }

        // eps scales the error bound erretm in every convergence test below.
        eps = parameterProvider.GetParameter(BinderNames.itd(-100406380));
        rhoinv = 1d / rho;

        if (i == n)
        {
            // The largest root lies between d(n) and d(n) + rho.
            ii = n - 1;
            niter = 1;

            // The secular function is evaluated at d(n) + rho/2 to learn which half of (d(n), d(n)
            // + rho] holds the root; delta(j) holds d(j) - d(n) - rho/2 at this point.
            midpt = rho / 2d;
            for (j = 1; j <= n; j++)
            {
                delta[j + deltaShift] = (d[j + dShift] - d[i + dShift]) - midpt;
            }
            psi = 0d;
            // Poles 1..n-2 are summed into c, the part held constant while the two nearest poles
            // are modelled exactly.
            for (j = 1; j <= n - 2; j++)
            {
                psi += z[j + zShift] * z[j + zShift] / delta[j + deltaShift];
            }
            c = rhoinv + psi;
            w = c + z[ii + zShift] * z[ii + zShift] / delta[ii + deltaShift] + z[n + zShift] * z[n + zShift] / delta[n + deltaShift];

            // Above d(n) the secular function rises from minus infinity toward 1/rho, so w <= 0 at
            // the midpoint puts the root in the upper half.
            if (w <= 0d)
            {
                // temp is the two-pole part at lambda = d(n) + rho; if c <= temp, the model is
                // still non-positive there, so the guess is clamped to the upper end.
                temp = z[n - 1 + zShift] * z[n - 1 + zShift] / (d[n + dShift] - d[n - 1 + dShift] + rho) + z[n + zShift] * z[n + zShift] / rho;
                if (c <= temp)
                {
                    tau = rho;
                }
                else
                {
                    del = d[n + dShift] - d[n - 1 + dShift];
                    // Clearing denominators in c + z(n-1)^2/(-del - tau) + z(n)^2/(-tau) = 0 gives
                    // c*tau^2 - a*tau - b = 0; the two equal forms of its positive root are chosen
                    // by the sign of a so no near-equal numbers are subtracted.
                    a = -c * del + z[n - 1 + zShift] * z[n - 1 + zShift] + z[n + zShift] * z[n + zShift];
                    b = z[n + zShift] * z[n + zShift] * del;
                    if (a < 0d)
                    {
                        tau = 2d * b / (Math.Sqrt(a * a + 4d * b * c) - a);
                    }
                    else
                    {
                        tau = (a + Math.Sqrt(a * a + 4d * b * c)) / (2d * c);
                    }
                }
                // d(n) + rho/2 <= lambda(n) < d(n) + tau <= d(n) + rho.
                dltlb = midpt;
                dltub = rho;
            }
            else
            {
                del = d[n + dShift] - d[n - 1 + dShift];
                a = -c * del + z[n - 1 + zShift] * z[n - 1 + zShift] + z[n + zShift] * z[n + zShift];
                b = z[n + zShift] * z[n + zShift] * del;
                if (a < 0d)
                {
                    tau = 2d * b / (Math.Sqrt(a * a + 4d * b * c) - a);
                }
                else
                {
                    tau = (a + Math.Sqrt(a * a + 4d * b * c)) / (2d * c);
                }
                // d(n) < d(n) + tau < lambda(n) < d(n) + rho/2.
                dltlb = 0d;
                dltub = midpt;
            }

            // delta(j) now equals d(j) - lambda for the guess lambda = d(n) + tau.
            for (j = 1; j <= n; j++)
            {
                delta[j + deltaShift] = (d[j + dShift] - d[i + dShift]) - tau;
            }

            // With ii = n - 1, psi covers poles 1..n-1 and phi covers pole n alone.
            LargestRootTerms(ii, n, z, zShift, delta, deltaShift, rhoinv, tau, out psi, out dpsi, out phi, out dphi, out erretm, out w);

            // Newton-like steps on the two-pole model, kept inside the bracket.
            for (; niter <= MaxIterations; niter++)
            {
                if (Math.Abs(w) <= eps * erretm)
                {
                    lambda = d[i + dShift] + tau;
                    return;
                }
                // A non-positive w means the root is at or above tau, so the lower bound rises;
                // otherwise the upper bound falls.
                if (w <= 0d)
                {
                    dltlb = Math.Max(dltlb, tau);
                }
                else
                {
                    dltub = Math.Min(dltub, tau);
                }

                // c, a and b define a rational model with poles at d(n-1) and d(n) that matches w
                // and its derivative dpsi + dphi at the current tau; eta solves the model's
                // quadratic.
                c = w - delta[n - 1 + deltaShift] * dpsi - delta[n + deltaShift] * dphi;
                a = (delta[n - 1 + deltaShift] + delta[n + deltaShift]) * w - delta[n - 1 + deltaShift] * delta[n + deltaShift] * (dpsi + dphi);
                b = delta[n - 1 + deltaShift] * delta[n + deltaShift] * w;
                // Only on the first step is c forced non-negative; an exactly zero c then falls
                // back to a plain Newton step.
                if (niter == 1)
                {
                    if (c < 0d)
                    {
                        c = Math.Abs(c);
                    }
                }
                if (niter == 1 && c == 0d)
                {
                    eta = -w / (dpsi + dphi);
                }
                else if (a >= 0d)
                {
                    // Both branches give the same root, picked by the sign of a to avoid
                    // cancellation; Math.Abs keeps roundoff from giving a negative discriminant.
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
                temp = tau + eta;
                // A step leaving the bracket is replaced by half the distance to the bound on the
                // root's side, e.g. tau = 0.3, dltub = 0.5, w < 0 gives eta = 0.1 and tau = 0.4.
                if (temp > dltub || temp < dltlb)
                {
                    if (w < 0d)
                    {
                        eta = (dltub - tau) / 2d;
                    }
                    else
                    {
                        eta = (dltlb - tau) / 2d;
                    }
                }
                // Subtracting eta keeps delta(j) = d(j) - d(n) - tau without recomputing from d,
                // so the small entries near the root keep their accuracy.
                for (j = 1; j <= n; j++)
                {
                    delta[j + deltaShift] -= eta;
                }
                tau += eta;

                LargestRootTerms(ii, n, z, zShift, delta, deltaShift, rhoinv, tau, out psi, out dpsi, out phi, out dphi, out erretm, out w);
            }

            // Not converged after the allowed steps.
            info = 1;
            // lambda holds the last estimate even though info reports non-convergence.
            lambda = d[i + dShift] + tau;
            return;
        }

        // The case i < n: the root lies between d(i) and d(i+1).
        niter = 1;
        ip1 = i + 1;

        // del is the gap between the two bracketing poles and midpt is half of it; delta(j) is
        // first taken relative to the midpoint d(i) + del/2.
        del = d[ip1 + dShift] - d[i + dShift];
        midpt = del / 2d;
        for (j = 1; j <= n; j++)
        {
            delta[j + deltaShift] = (d[j + dShift] - d[i + dShift]) - midpt;
        }
        psi = 0d;
        for (j = 1; j <= i - 1; j++)
        {
            psi += z[j + zShift] * z[j + zShift] / delta[j + deltaShift];
        }
        phi = 0d;
        // Poles above i+1 are summed from n downward, and together with psi over poles below i
        // they make the constant c.
        for (j = n; j >= i + 2; j--)
        {
            phi += z[j + zShift] * z[j + zShift] / delta[j + deltaShift];
        }
        c = rhoinv + psi + phi;
        w = c + z[i + zShift] * z[i + zShift] / delta[i + deltaShift] + z[ip1 + zShift] * z[ip1 + zShift] / delta[ip1 + deltaShift];

        // Between d(i) and d(i+1) the function rises from minus to plus infinity, so a positive w
        // at the midpoint puts the root in the lower half.
        if (w > 0d)
        {
            // d(i) < lambda(i) < (d(i) + d(i+1)) / 2: d(i) is taken as origin.
            orgati = true;
            // Quadratic for tau measured from d(i); its root lies in [0, midpt], and the form is
            // chosen by the sign of a to avoid cancellation.
            a = c * del + z[i + zShift] * z[i + zShift] + z[ip1 + zShift] * z[ip1 + zShift];
            b = z[i + zShift] * z[i + zShift] * del;
            if (a > 0d)
            {
                tau = 2d * b / (a + Math.Sqrt(Math.Abs(a * a - 4d * b * c)));
            }
            else
            {
                tau = (a - Math.Sqrt(Math.Abs(a * a - 4d * b * c))) / (2d * c);
            }
            dltlb = 0d;
            dltub = midpt;
        }
        else
        {
            // (d(i) + d(i+1)) / 2 <= lambda(i) < d(i+1): d(i+1) is taken as origin.
            orgati = false;
            // Mirror of the case above with d(i+1) as origin, giving a negative tau in the bracket
            // [-midpt, 0].
            a = c * del - z[i + zShift] * z[i + zShift] - z[ip1 + zShift] * z[ip1 + zShift];
            b = z[ip1 + zShift] * z[ip1 + zShift] * del;
            if (a < 0d)
            {
                tau = 2d * b / (a - Math.Sqrt(Math.Abs(a * a + 4d * b * c)));
            }
            else
            {
                tau = -(a + Math.Sqrt(Math.Abs(a * a + 4d * b * c))) / (2d * c);
            }
            dltlb = -midpt;
            dltub = 0d;
        }

        // delta is recomputed from the chosen origin, so delta(ii) is exactly -tau and the entries
        // nearest the root are formed without losing digits.
        if (orgati)
        {
            for (j = 1; j <= n; j++)
            {
                delta[j + deltaShift] = (d[j + dShift] - d[i + dShift]) - tau;
            }
            ii = i;
        }
        else
        {
            for (j = 1; j <= n; j++)
            {
                delta[j + deltaShift] = (d[j + dShift] - d[ip1 + dShift]) - tau;
            }
            ii = i + 1;
        }
        iim1 = ii - 1;
        iip1 = ii + 1;

        // psi sums poles below ii and phi poles above it; the ii-th term is added separately
        // below.
        InnerRootTerms(ii, n, z, zShift, delta, deltaShift, out psi, out dpsi, out phi, out dphi, out erretm);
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
        // The three-pole model needs a pole on each side of ii, so it is switched off at either
        // end.
        if (ii == 1 || ii == n)
        {
            swtch3 = false;
        }

        // Adds the ii-th term to w; dw becomes the full derivative, and erretm is completed into
        // the bound used by the test.
        temp = z[ii + zShift] / delta[ii + deltaShift];
        dw = dpsi + dphi + temp * temp;
        temp = z[ii + zShift] * temp;
        w += temp;
        erretm = 8d * (phi - psi) + erretm + 2d * rhoinv + 3d * Math.Abs(temp) + Math.Abs(tau) * dw;

        if (Math.Abs(w) <= eps * erretm)
        {
            // lambda is the origin pole plus tau.
            lambda = (orgati ? d[i + dShift] : d[ip1 + dShift]) + tau;
            return;
        }
        if (w <= 0d)
        {
            dltlb = Math.Max(dltlb, tau);
        }
        else
        {
            dltub = Math.Min(dltub, tau);
        }

        // First step.
        niter++;
        if (!swtch3)
        {
            if (orgati)
            {
                // Constant of a model with poles d(i) and d(i+1), adjusted by the origin pole's
                // term so that the model matches both w and dw.
                c = w - delta[ip1 + deltaShift] * dw - (d[i + dShift] - d[ip1 + dShift]) * Square(z[i + zShift] / delta[i + deltaShift]);
            }
            else
            {
                c = w - delta[i + deltaShift] * dw - (d[ip1 + dShift] - d[i + dShift]) * Square(z[ip1 + zShift] / delta[ip1 + deltaShift]);
            }
            a = (delta[i + deltaShift] + delta[ip1 + deltaShift]) * w - delta[i + deltaShift] * delta[ip1 + deltaShift] * dw;
            b = delta[i + deltaShift] * delta[ip1 + deltaShift] * w;
            // With c = 0 the quadratic is linear, so eta = b/a; if a is also zero, a is rebuilt
            // from z and the derivative sums.
            if (c == 0d)
            {
                if (a == 0d)
                {
                    if (orgati)
                    {
                        a = z[i + zShift] * z[i + zShift] + delta[ip1 + deltaShift] * delta[ip1 + deltaShift] * (dpsi + dphi);
                    }
                    else
                    {
                        a = z[ip1 + zShift] * z[ip1 + zShift] + delta[i + deltaShift] * delta[i + deltaShift] * (dpsi + dphi);
                    }
                }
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
        }
        else
        {
            // Interpolation of the three nearest poles.
            temp = rhoinv + psi + phi;
            if (orgati)
            {
                // zz(0) and zz(2) weight the outer poles iim1 and iip1 and zz(1) the origin pole;
                // the term removed from the derivative sum belongs to the far neighbour.
                temp1 = z[iim1 + zShift] / delta[iim1 + deltaShift];
                temp1 *= temp1;
                c = temp - delta[iip1 + deltaShift] * (dpsi + dphi) - (d[iim1 + dShift] - d[iip1 + dShift]) * temp1;
                zz[0] = z[iim1 + zShift] * z[iim1 + zShift];
                zz[2] = delta[iip1 + deltaShift] * delta[iip1 + deltaShift] * ((dpsi - temp1) + dphi);
            }
            else
            {
                temp1 = z[iip1 + zShift] / delta[iip1 + deltaShift];
                temp1 *= temp1;
                c = temp - delta[iim1 + deltaShift] * (dpsi + dphi) - (d[iip1 + dShift] - d[iim1 + dShift]) * temp1;
                zz[0] = delta[iim1 + deltaShift] * delta[iim1 + deltaShift] * (dpsi + (dphi - temp1));
                zz[2] = z[iip1 + zShift] * z[iip1 + zShift];
            }
            zz[1] = z[ii + zShift] * z[ii + zShift];
            eta = 0d;
            // delta is passed from position iim1, so FindRoot sees the three consecutive entries
            // for iim1, ii and iip1.
            pipelineAdapter.FindRoot(niter, orgati, c, delta, iim1 + deltaShift, zz, 0, w, ref eta, ref info);
            if (info != 0)
            {
                // A non-zero info from FindRoot ends the computation at once and is returned as it
                // is.
                return;
            }
        }

        // A step with the same sign as w would move away from the root, so a Newton step is taken
        // instead.
        if (w * eta >= 0d)
        {
            eta = -w / dw;
        }
        temp = tau + eta;
        if (temp > dltub || temp < dltlb)
        {
            if (w < 0d)
            {
                eta = (dltub - tau) / 2d;
            }
            else
            {
                eta = (dltlb - tau) / 2d;
            }
        }

        // The value of w before the step, used to decide whether to switch the model.
        prew = w;
        for (j = 1; j <= n; j++)
        {
            delta[j + deltaShift] -= eta;
        }

        InnerRootTerms(ii, n, z, zShift, delta, deltaShift, out psi, out dpsi, out phi, out dphi, out erretm);
        temp = z[ii + zShift] / delta[ii + deltaShift];
        dw = dpsi + dphi + temp * temp;
        temp = z[ii + zShift] * temp;
        w = rhoinv + phi + psi + temp;
        // tau + eta is used because tau itself is advanced only afterwards.
        erretm = 8d * (phi - psi) + erretm + 2d * rhoinv + 3d * Math.Abs(temp) + Math.Abs(tau + eta) * dw;

        swtch = false;
        // swtch is set when the new w has crossed to the far side of the root by more than a tenth
        // of the previous |w|.
        if (orgati)
        {
            if (-w > Math.Abs(prew) / 10d)
            {
                swtch = true;
            }
        }
        else
        {
            if (w > Math.Abs(prew) / 10d)
            {
                swtch = true;
            }
        }

        tau += eta;

        // Main loop.
        for (niter = niter + 1; niter <= MaxIterations; niter++)
        {
            if (Math.Abs(w) <= eps * erretm)
            {
                lambda = (orgati ? d[i + dShift] : d[ip1 + dShift]) + tau;
                return;
            }
            if (w <= 0d)
            {
                dltlb = Math.Max(dltlb, tau);
            }
            else
            {
                dltub = Math.Min(dltub, tau);
            }

            if (!swtch3)
            {
                if (!swtch)
                {
                    if (orgati)
                    {
                        c = w - delta[ip1 + deltaShift] * dw - (d[i + dShift] - d[ip1 + dShift]) * Square(z[i + zShift] / delta[i + deltaShift]);
                    }
                    else
                    {
                        c = w - delta[i + deltaShift] * dw - (d[ip1 + dShift] - d[i + dShift]) * Square(z[ip1 + zShift] / delta[ip1 + deltaShift]);
                    }
                }
                else
                {
                    // When swtch is set, the ii-th derivative term joins the sum on the origin's
                    // side and c weights dpsi and dphi with their own pole distances.
                    temp = z[ii + zShift] / delta[ii + deltaShift];
                    if (orgati)
                    {
                        dpsi += temp * temp;
                    }
                    else
                    {
                        dphi += temp * temp;
                    }
                    c = w - delta[i + deltaShift] * dpsi - delta[ip1 + deltaShift] * dphi;
                }
                a = (delta[i + deltaShift] + delta[ip1 + deltaShift]) * w - delta[i + deltaShift] * delta[ip1 + deltaShift] * dw;
                b = delta[i + deltaShift] * delta[ip1 + deltaShift] * w;
                if (c == 0d)
                {
                    if (a == 0d)
                    {
                        if (!swtch)
                        {
                            if (orgati)
                            {
                                a = z[i + zShift] * z[i + zShift] + delta[ip1 + deltaShift] * delta[ip1 + deltaShift] * (dpsi + dphi);
                            }
                            else
                            {
                                a = z[ip1 + zShift] * z[ip1 + zShift] + delta[i + deltaShift] * delta[i + deltaShift] * (dpsi + dphi);
                            }
                        }
                        else
                        {
                            // Degenerate case for the switched model: a comes from the two
                            // derivative sums weighted by the squared distances to the poles.
                            a = delta[i + deltaShift] * delta[i + deltaShift] * dpsi + delta[ip1 + deltaShift] * delta[ip1 + deltaShift] * dphi;
                        }
                    }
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
            }
            else
            {
                temp = rhoinv + psi + phi;
                if (swtch)
                {
                    // Switched three-pole model: the outer coefficients come straight from the
                    // derivative sums.
                    c = temp - delta[iim1 + deltaShift] * dpsi - delta[iip1 + deltaShift] * dphi;
                    zz[0] = delta[iim1 + deltaShift] * delta[iim1 + deltaShift] * dpsi;
                    zz[2] = delta[iip1 + deltaShift] * delta[iip1 + deltaShift] * dphi;
                }
                else
                {
                    if (orgati)
                    {
                        temp1 = z[iim1 + zShift] / delta[iim1 + deltaShift];
                        temp1 *= temp1;
                        c = temp - delta[iip1 + deltaShift] * (dpsi + dphi) - (d[iim1 + dShift] - d[iip1 + dShift]) * temp1;
                        zz[0] = z[iim1 + zShift] * z[iim1 + zShift];
                        zz[2] = delta[iip1 + deltaShift] * delta[iip1 + deltaShift] * ((dpsi - temp1) + dphi);
                    }
                    else
                    {
                        temp1 = z[iip1 + zShift] / delta[iip1 + deltaShift];
                        temp1 *= temp1;
                        c = temp - delta[iim1 + deltaShift] * (dpsi + dphi) - (d[iip1 + dShift] - d[iim1 + dShift]) * temp1;
                        zz[0] = delta[iim1 + deltaShift] * delta[iim1 + deltaShift] * (dpsi + (dphi - temp1));
                        zz[2] = z[iip1 + zShift] * z[iip1 + zShift];
                    }
                }
                eta = 0d;
                pipelineAdapter.FindRoot(niter, orgati, c, delta, iim1 + deltaShift, zz, 0, w, ref eta, ref info);
                if (info != 0)
                {
                    return;
                }
            }

            if (w * eta >= 0d)
            {
                eta = -w / dw;
            }
            temp = tau + eta;
            if (temp > dltub || temp < dltlb)
            {
                if (w < 0d)
                {
                    eta = (dltub - tau) / 2d;
                }
                else
                {
                    eta = (dltlb - tau) / 2d;
                }
            }

            // The same in-place update and bracket rules as in the first step keep delta(j) = d(j)
            // - origin - tau.
            for (j = 1; j <= n; j++)
            {
                delta[j + deltaShift] -= eta;
            }
            tau += eta;
            prew = w;

            InnerRootTerms(ii, n, z, zShift, delta, deltaShift, out psi, out dpsi, out phi, out dphi, out erretm);
            temp = z[ii + zShift] / delta[ii + deltaShift];
            dw = dpsi + dphi + temp * temp;
            temp = z[ii + zShift] * temp;
            w = rhoinv + phi + psi + temp;
            erretm = 8d * (phi - psi) + erretm + 2d * rhoinv + 3d * Math.Abs(temp) + Math.Abs(tau) * dw;
            // If w kept its sign and fell by less than a factor of ten, progress is slow and the
            // model for c is flipped.
            if (w * prew > 0d && Math.Abs(w) > Math.Abs(prew) / 10d)
            {
                swtch = !swtch;
            }
        }

        // Not converged after the allowed steps.
        info = 1;
        lambda = (orgati ? d[i + dShift] : d[ip1 + dShift]) + tau;
    }

    // psi and its derivative over the poles 1..ii, phi over pole n, the error bound and the value
    // w of the secular function, for the largest root.
    private static void LargestRootTerms(int ii, int n, double[] z, int zShift, double[] delta, int deltaShift, double rhoinv, double tau, out double psi, out double dpsi, out double phi, out double dphi, out double erretm, out double w)
    {
        double temp;
        dpsi = 0d;
        psi = 0d;
        erretm = 0d;
        // erretm sums the running partial sums of psi; it is part of the rounding-error bound that
        // scales eps in the test.
        for (int j = 1; j <= ii; j++)
        {
            temp = z[j + zShift] / delta[j + deltaShift];
            psi += z[j + zShift] * temp;
            dpsi += temp * temp;
            erretm += psi;
        }
        erretm = Math.Abs(erretm);
        temp = z[n + zShift] / delta[n + deltaShift];
        phi = z[n + zShift] * temp;
        dphi = temp * temp;
        // Adds phi, rhoinv and a derivative term scaled by |tau| to give the final bound; w is the
        // full secular function at the current tau.
        erretm = 8d * (-phi - psi) + erretm - phi + rhoinv + Math.Abs(tau) * (dpsi + dphi);
        w = rhoinv + phi + psi;
    }

    // psi over the poles below ii and phi over those above, with their derivatives and the running
    // error bound.
    private static void InnerRootTerms(int ii, int n, double[] z, int zShift, double[] delta, int deltaShift, out double psi, out double dpsi, out double phi, out double dphi, out double erretm)
    {
        double temp;
        dpsi = 0d;
        psi = 0d;
        erretm = 0d;
        // Unlike LargestRootTerms, neither rhoinv nor the ii-th term is included here; callers add
        // both and finish erretm.
        for (int j = 1; j <= ii - 1; j++)
        {
            temp = z[j + zShift] / delta[j + deltaShift];
            psi += z[j + zShift] * temp;
            dpsi += temp * temp;
            erretm += psi;
        }
        erretm = Math.Abs(erretm);
        dphi = 0d;
        phi = 0d;
        // Poles above ii are summed from n downward, with erretm again taking the running partial
        // sums.
        for (int j = n; j >= ii + 1; j--)
        {
            temp = z[j + zShift] / delta[j + deltaShift];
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
