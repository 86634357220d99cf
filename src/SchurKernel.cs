using System;
using devDept.Meshing;

/// <summary>
/// Eigenvalues and Schur form of an upper Hessenberg matrix by the double-shift QR algorithm, for
/// small matrices and for the deflation windows of the large-matrix driver.
/// </summary>
internal sealed class SchurKernel
{
    private const double ExceptionalFactor1 = 0.75;
    private const double ExceptionalFactor2 = -0.4375;
    private const int ExceptionalShiftInterval = 10;

    private ParameterProvider parameterProvider;
    private AuxiliaryRoutines auxiliary;
    private ScaleNormalizer scaleNormalizer;
    private RotationKernel rotationKernel;
    private ReflectorApplier reflectorApplier;
    private BlockCounter blockCounter;

    public SchurKernel(ParameterProvider parameterProvider, AuxiliaryRoutines auxiliary, ScaleNormalizer scaleNormalizer, RotationKernel rotationKernel, ReflectorApplier reflectorApplier, BlockCounter blockCounter)
    {
        this.parameterProvider = parameterProvider;
        this.auxiliary = auxiliary;
        this.scaleNormalizer = scaleNormalizer;
        this.rotationKernel = rotationKernel;
        this.reflectorApplier = reflectorApplier;
        this.blockCounter = blockCounter;
    }

    public SchurKernel()
    {
        ParameterProvider provider = new ParameterProvider();
        ConfigReader configReader = new ConfigReader();
        parameterProvider = provider;
        auxiliary = new AuxiliaryRoutines();
        scaleNormalizer = new ScaleNormalizer();
        rotationKernel = new RotationKernel(provider, configReader);
        reflectorApplier = new ReflectorApplier(provider, configReader, new Clock(), new ParameterSet());
        blockCounter = new BlockCounter();
    }

    /// <summary>
    /// Runs the double-shift QR algorithm on rows and columns ilo..ihi of the order n upper
    /// Hessenberg matrix h (already upper triangular outside that range). wr and wi receive the
    /// eigenvalues ilo..ihi, complex pairs together with the positive imaginary part first. With
    /// wantT the whole of h becomes the quasi-triangular Schur form T, 2 by 2 blocks in standard
    /// form; otherwise only the eigenvalues are exact. With wantZ the transformations are applied
    /// to rows iloz..ihiz of z. If 30 * max(10, ihi - ilo + 1) iterations do not suffice, info is
    /// the index of the last eigenvalue not found, and eigenvalues info+1..ihi are final.
    /// </summary>
    public void ComputeSchur(bool wantT, bool wantZ, int n, int ilo, int ihi, ref double[] h, int hOffset, int ldh, ref double[] wr, int wrOffset, ref double[] wi, int wiOffset, int iloz, int ihiz, ref double[] z, int zOffset, int ldz, ref int info)
    {
        double aa, ab, ba, bb, cs, det, h11, h12, h21, h21s, h22, rt1i, rt1r, rt2i, rt2r, rtdisc, s, safmax, safmin, smlnum, sn, sum, t1, t2, t3, tr, tst, ulp, v2, v3, h00, h01;
        int i, i1, i2, its, itmax, j, k, l, m, nh, nr, nz, kdefl;
        bool split;
        double[] v = new double[3];
        int hShift = hOffset - 1 - ldh;
        int wrShift = wrOffset - 1;
        int wiShift = wiOffset - 1;
        int zShift = zOffset - 1 - ldz;

        info = 0;
        if (n == 0)
        {
            return;
        }
        if (ilo == ihi)
        {
            wr[ilo + wrShift] = h[ilo + ilo * ldh + hShift];
            wi[ilo + wiShift] = 0d;
            return;
        }

        // Clear the entries below the first subdiagonal.
        for (j = ilo; j <= ihi - 3; j++)
        {
            h[j + 2 + j * ldh + hShift] = 0d;
            h[j + 3 + j * ldh + hShift] = 0d;
        }
        if (ilo <= ihi - 2)
        {
            h[ihi + (ihi - 2) * ldh + hShift] = 0d;
        }

        nh = ihi - ilo + 1;
        nz = ihiz - iloz + 1;

        // Constants of the stopping criterion.
        safmin = parameterProvider.GetParameter(BinderNames.itd(-100406281));
        safmax = 1d / safmin;
        scaleNormalizer.ReduceScale(ref safmin, ref safmax);
        ulp = parameterProvider.GetParameter(BinderNames.itd(-100406481));
        smlnum = safmin * (nh / ulp);

        // i1 and i2 bound the rows and columns the transformations reach: all of h with wantT,
        // else the active block, set in the loop.
        i1 = 1;
        i2 = n;

        itmax = 30 * Math.Max(10, nh);

        // Iterations since the last deflation.
        kdefl = 0;

        // The active block is rows and columns l..i; eigenvalues i+1..ihi have converged.
        i = ihi;
        while (i >= ilo)
        {
            l = ilo;
            split = false;
            for (its = 0; its <= itmax; its++)
            {
                // Look for a single small subdiagonal entry.
                for (k = i; k >= l + 1; k--)
                {
                    if (Math.Abs(h[k + (k - 1) * ldh + hShift]) <= smlnum)
                    {
                        break;
                    }
                    tst = Math.Abs(h[k - 1 + (k - 1) * ldh + hShift]) + Math.Abs(h[k + k * ldh + hShift]);
                    if (tst == 0d)
                    {
                        if (k - 2 >= ilo)
                        {
                            tst += Math.Abs(h[k - 1 + (k - 2) * ldh + hShift]);
                        }
                        if (k + 1 <= ihi)
                        {
                            tst += Math.Abs(h[k + 1 + k * ldh + hShift]);
                        }
                    }

                    // The conservative small-subdiagonal criterion of Ahues and Kressner.
                    if (Math.Abs(h[k + (k - 1) * ldh + hShift]) <= ulp * tst)
                    {
                        ab = Math.Max(Math.Abs(h[k + (k - 1) * ldh + hShift]), Math.Abs(h[k - 1 + k * ldh + hShift]));
                        ba = Math.Min(Math.Abs(h[k + (k - 1) * ldh + hShift]), Math.Abs(h[k - 1 + k * ldh + hShift]));
                        aa = Math.Max(Math.Abs(h[k + k * ldh + hShift]), Math.Abs(h[k - 1 + (k - 1) * ldh + hShift] - h[k + k * ldh + hShift]));
                        bb = Math.Min(Math.Abs(h[k + k * ldh + hShift]), Math.Abs(h[k - 1 + (k - 1) * ldh + hShift] - h[k + k * ldh + hShift]));
                        s = aa + ab;
                        if (ba * (ab / s) <= Math.Max(smlnum, ulp * (bb * (aa / s))))
                        {
                            break;
                        }
                    }
                }
                l = k;
                if (l > ilo)
                {
                    // h(l, l-1) is negligible.
                    h[l + (l - 1) * ldh + hShift] = 0d;
                }

                // A block of order 1 or 2 has split off.
                if (l >= i - 1)
                {
                    split = true;
                    break;
                }
                kdefl++;

                if (!wantT)
                {
                    i1 = l;
                    i2 = i;
                }

                if (kdefl % (2 * ExceptionalShiftInterval) == 0)
                {
                    // Exceptional shift from the bottom.
                    s = Math.Abs(h[i + (i - 1) * ldh + hShift]) + Math.Abs(h[i - 1 + (i - 2) * ldh + hShift]);
                    h11 = ExceptionalFactor1 * s + h[i + i * ldh + hShift];
                    h12 = ExceptionalFactor2 * s;
                    h21 = s;
                    h22 = h11;
                }
                else if (kdefl % ExceptionalShiftInterval == 0)
                {
                    // Exceptional shift from the top.
                    s = Math.Abs(h[l + 1 + l * ldh + hShift]) + Math.Abs(h[l + 2 + (l + 1) * ldh + hShift]);
                    h11 = ExceptionalFactor1 * s + h[l + l * ldh + hShift];
                    h12 = ExceptionalFactor2 * s;
                    h21 = s;
                    h22 = h11;
                }
                else
                {
                    // Francis' double shift from the trailing 2 by 2 block.
                    h11 = h[i - 1 + (i - 1) * ldh + hShift];
                    h21 = h[i + (i - 1) * ldh + hShift];
                    h12 = h[i - 1 + i * ldh + hShift];
                    h22 = h[i + i * ldh + hShift];
                }
                s = Math.Abs(h11) + Math.Abs(h12) + Math.Abs(h21) + Math.Abs(h22);
                if (s == 0d)
                {
                    rt1r = 0d;
                    rt1i = 0d;
                    rt2r = 0d;
                    rt2i = 0d;
                }
                else
                {
                    h11 /= s;
                    h21 /= s;
                    h12 /= s;
                    h22 /= s;
                    tr = (h11 + h22) / 2d;
                    det = (h11 - tr) * (h22 - tr) - h12 * h21;
                    rtdisc = Math.Sqrt(Math.Abs(det));
                    if (det >= 0d)
                    {
                        // A complex conjugate pair of shifts.
                        rt1r = tr * s;
                        rt2r = rt1r;
                        rt1i = rtdisc * s;
                        rt2i = -rt1i;
                    }
                    else
                    {
                        // Real shifts: only the one nearer h22 is used, twice.
                        rt1r = tr + rtdisc;
                        rt2r = tr - rtdisc;
                        if (Math.Abs(rt1r - h22) <= Math.Abs(rt2r - h22))
                        {
                            rt1r *= s;
                            rt2r = rt1r;
                        }
                        else
                        {
                            rt2r *= s;
                            rt1r = rt2r;
                        }
                        rt1i = 0d;
                        rt2i = 0d;
                    }
                }

                // Look for two consecutive small subdiagonal entries: start the sweep at row m if
                // that makes h(m, m-1) negligible.
                for (m = i - 2; m >= l; m--)
                {
                    h21s = h[m + 1 + m * ldh + hShift];
                    s = Math.Abs(h[m + m * ldh + hShift] - rt2r) + Math.Abs(rt2i) + Math.Abs(h21s);
                    h21s = h[m + 1 + m * ldh + hShift] / s;
                    v[0] = h21s * h[m + (m + 1) * ldh + hShift] + (h[m + m * ldh + hShift] - rt1r) * ((h[m + m * ldh + hShift] - rt2r) / s) - rt1i * (rt2i / s);
                    v[1] = h21s * (h[m + m * ldh + hShift] + h[m + 1 + (m + 1) * ldh + hShift] - rt1r - rt2r);
                    v[2] = h21s * h[m + 2 + (m + 1) * ldh + hShift];
                    s = Math.Abs(v[0]) + Math.Abs(v[1]) + Math.Abs(v[2]);
                    v[0] /= s;
                    v[1] /= s;
                    v[2] /= s;
                    if (m == l)
                    {
                        break;
                    }
                    h00 = Math.Abs(h[m + (m - 1) * ldh + hShift]) * (Math.Abs(v[1]) + Math.Abs(v[2]));
                    h01 = ulp * Math.Abs(v[0]) * (Math.Abs(h[m - 1 + (m - 1) * ldh + hShift]) + Math.Abs(h[m + m * ldh + hShift]) + Math.Abs(h[m + 1 + (m + 1) * ldh + hShift]));
                    if (h00 <= h01)
                    {
                        break;
                    }
                }

                // The double-shift QR sweep: the first reflector creates a bulge, the others chase
                // it to the bottom of the active block. nr is the order of each reflector.
                for (k = m; k <= i - 1; k++)
                {
                    nr = Math.Min(3, i - k + 1);
                    if (k > m)
                    {
                        auxiliary.CopyStrided(nr, h, k + (k - 1) * ldh + hShift, 1, ref v, 0, 1);
                    }
                    t1 = 0d;
                    reflectorApplier.GenerateReflector(nr, ref v[0], ref v, 1, 1, ref t1);
                    if (k > m)
                    {
                        h[k + (k - 1) * ldh + hShift] = v[0];
                        h[k + 1 + (k - 1) * ldh + hShift] = 0d;
                        if (k < i - 1)
                        {
                            h[k + 2 + (k - 1) * ldh + hShift] = 0d;
                        }
                    }
                    else if (m > l)
                    {
                        // Scaling instead of a sign change keeps this right when v(2) and v(3)
                        // underflow.
                        h[k + (k - 1) * ldh + hShift] *= 1d - t1;
                    }
                    v2 = v[1];
                    t2 = t1 * v2;
                    if (nr == 3)
                    {
                        v3 = v[2];
                        t3 = t1 * v3;

                        // Apply the reflector from the left to columns k..i2, from the right to
                        // rows i1..min(k+3, i), and to z.
                        for (j = k; j <= i2; j++)
                        {
                            sum = h[k + j * ldh + hShift] + v2 * h[k + 1 + j * ldh + hShift] + v3 * h[k + 2 + j * ldh + hShift];
                            h[k + j * ldh + hShift] -= sum * t1;
                            h[k + 1 + j * ldh + hShift] -= sum * t2;
                            h[k + 2 + j * ldh + hShift] -= sum * t3;
                        }
                        for (j = i1; j <= Math.Min(k + 3, i); j++)
                        {
                            sum = h[j + k * ldh + hShift] + v2 * h[j + (k + 1) * ldh + hShift] + v3 * h[j + (k + 2) * ldh + hShift];
                            h[j + k * ldh + hShift] -= sum * t1;
                            h[j + (k + 1) * ldh + hShift] -= sum * t2;
                            h[j + (k + 2) * ldh + hShift] -= sum * t3;
                        }
                        if (wantZ)
                        {
                            for (j = iloz; j <= ihiz; j++)
                            {
                                sum = z[j + k * ldz + zShift] + v2 * z[j + (k + 1) * ldz + zShift] + v3 * z[j + (k + 2) * ldz + zShift];
                                z[j + k * ldz + zShift] -= sum * t1;
                                z[j + (k + 1) * ldz + zShift] -= sum * t2;
                                z[j + (k + 2) * ldz + zShift] -= sum * t3;
                            }
                        }
                    }
                    else if (nr == 2)
                    {
                        for (j = k; j <= i2; j++)
                        {
                            sum = h[k + j * ldh + hShift] + v2 * h[k + 1 + j * ldh + hShift];
                            h[k + j * ldh + hShift] -= sum * t1;
                            h[k + 1 + j * ldh + hShift] -= sum * t2;
                        }
                        for (j = i1; j <= i; j++)
                        {
                            sum = h[j + k * ldh + hShift] + v2 * h[j + (k + 1) * ldh + hShift];
                            h[j + k * ldh + hShift] -= sum * t1;
                            h[j + (k + 1) * ldh + hShift] -= sum * t2;
                        }
                        if (wantZ)
                        {
                            for (j = iloz; j <= ihiz; j++)
                            {
                                sum = z[j + k * ldz + zShift] + v2 * z[j + (k + 1) * ldz + zShift];
                                z[j + k * ldz + zShift] -= sum * t1;
                                z[j + (k + 1) * ldz + zShift] -= sum * t2;
                            }
                        }
                    }
                }
            }

            if (!split)
            {
                // Out of iterations.
                info = i;
                return;
            }

            if (l == i)
            {
                // One eigenvalue has converged.
                wr[i + wrShift] = h[i + i * ldh + hShift];
                wi[i + wiShift] = 0d;
            }
            else if (l == i - 1)
            {
                // A pair has converged: bring the 2 by 2 block to standard form and apply the
                // rotation to the rest of h and to z.
                cs = 0d;
                sn = 0d;
                rotationKernel.Standardize(ref h[i - 1 + (i - 1) * ldh + hShift], ref h[i - 1 + i * ldh + hShift], ref h[i + (i - 1) * ldh + hShift], ref h[i + i * ldh + hShift], ref wr[i - 1 + wrShift], ref wi[i - 1 + wiShift], ref wr[i + wrShift], ref wi[i + wiShift], ref cs, ref sn);
                if (wantT)
                {
                    if (i2 > i)
                    {
                        blockCounter.ApplyRotation(i2 - i, ref h, i - 1 + (i + 1) * ldh + hShift, ldh, ref h, i + (i + 1) * ldh + hShift, ldh, cs, sn);
                    }
                    blockCounter.ApplyRotation(i - i1 - 1, ref h, i1 + (i - 1) * ldh + hShift, 1, ref h, i1 + i * ldh + hShift, 1, cs, sn);
                }
                if (wantZ)
                {
                    blockCounter.ApplyRotation(nz, ref z, iloz + (i - 1) * ldz + zShift, 1, ref z, iloz + i * ldz + zShift, 1, cs, sn);
                }
            }

            // Reset the deflation counter and go on with the rows above.
            kdefl = 0;
            i = l - 1;
        }
    }
}
