/*
 * Computes the eigenvalues of a symmetric tridiagonal matrix in place. It splits the matrix into
 * unreduced blocks at negligible off-diagonal entries and reduces each block by square-root-free
 * implicit QL or QR sweeps that work on squared off-diagonal entries. ComputeEigenvalues drives
 * the whole path: it reads two tolerances from parameterProvider and measures and rescales each
 * block with normCalculator and scaler. It also solves 2 by 2 blocks through errorAccumulator,
 * forms shifts with configReader.Hypotenuse, and sorts d through columnIndex once every block has
 * converged.
 */
using System;
using devDept.Meshing;

/// <summary>
/// Eigenvalues of a symmetric tridiagonal matrix by the root-free variant of the implicit QL or QR
/// method, without eigenvectors.
/// </summary>
internal sealed class FallbackProcessor
{
    /// <summary>
    /// The sweep budget is shared by all blocks of one call, since jtot is never reset between
    /// blocks; for n = 3 the whole call may run at most 90 shift sweeps.
    /// </summary>
    private const int MaxIterations = 30;

    private ParameterProvider parameterProvider;
    private NormCalculator normCalculator;
    private ConfigReader configReader;
    private ErrorAccumulator errorAccumulator;
    private Scaler scaler;
    private ColumnIndex columnIndex;
    private ErrorReporter errorReporter;

    public FallbackProcessor(ParameterProvider parameterProvider, NormCalculator normCalculator, ConfigReader configReader, ErrorAccumulator errorAccumulator, Scaler scaler, ColumnIndex columnIndex, ErrorReporter errorReporter)
    {
        this.parameterProvider = parameterProvider;
        this.normCalculator = normCalculator;
        this.configReader = configReader;
        this.errorAccumulator = errorAccumulator;
        this.scaler = scaler;
        this.columnIndex = columnIndex;
        this.errorReporter = errorReporter;
    }

    public FallbackProcessor()
    {
        // scaler and columnIndex share this one map and reporter, and the same provider instance
        // serves both parameterProvider and scaler.
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        ParameterProvider provider = new ParameterProvider();
        parameterProvider = provider;
        normCalculator = new NormCalculator(map, new Norm2Accumulator());
        configReader = new ConfigReader();
        errorAccumulator = new ErrorAccumulator();
        scaler = new Scaler(map, provider, reporter);
        columnIndex = new ColumnIndex(map, reporter);
        errorReporter = reporter;
    }

    /// <summary>
    /// Replaces the diagonal d (n entries) of a symmetric tridiagonal matrix by its eigenvalues in
    /// increasing order; e holds the n - 1 off-diagonal entries and is destroyed. Each unreduced
    /// block is scaled into a safe range first. If 30 * n sweeps do not suffice, info counts the
    /// off-diagonal entries that did not reach zero and d holds the values found so far; a
    /// negative n gives info -1.
    /// </summary>
    public void ComputeEigenvalues(int n, ref double[] d, int dOffset, ref double[] e, int eOffset, ref int info)
    {
        int i, iscale, jtot, l, l1, lend, lendsv, lsv, m, nmaxit;
        double alpha, anorm, bb, c, eps, eps2, gamma, oldc, oldgam, p, r, rt1, rt2, rte, s, safmax, safmin, sigma, ssfmax, ssfmin;
        bool found;
        // These shifts turn the 1-based indices used below into array positions, so d(1) is
        // d[dOffset] and e(1) is e[eOffset].
        int dShift = dOffset - 1;
        int eShift = eOffset - 1;

        info = 0;
        if (n < 0)
        {
            info = -1;
            errorReporter.LogError("DSTERF", -info);
            return;
        }
        // With n of 0 or 1 there is nothing to reduce, so the call returns with info 0 and skips
        // the sort.
        if (n <= 1)
        {
            return;
        }

        eps = parameterProvider.GetParameter(BinderNames.itd(-100406380));
        eps2 = eps * eps;
        safmin = parameterProvider.GetParameter(BinderNames.itd(-100406281));
        safmax = 1d / safmin;
        // These bounds decide when a block is rescaled; taking square roots leaves room for the
        // squares of the scaled entries that are formed further down.
        ssfmax = Math.Sqrt(safmax) / 3d;
        ssfmin = Math.Sqrt(safmin) / eps2;

        nmaxit = n * MaxIterations;
        sigma = 0d;
        jtot = 0;
        rt1 = 0d;
        rt2 = 0d;

        // Each pass splits off the next unreduced block l1..m and reduces it.
        l1 = 1;
        while (l1 <= n)
        {
            if (l1 > 1)
            {
                // e(l1 - 1) separates this block from the one just finished and is kept at zero
                // before the next search.
                e[l1 - 1 + eShift] = 0d;
            }
            for (m = l1; m <= n - 1; m++)
            {
                // An entry is negligible when |e(m)| <= eps * sqrt|d(m)| * sqrt|d(m+1)|; the two
                // roots are taken separately instead of rooting the product of the diagonals. If
                // no entry qualifies, the loop ends with m = n, so the block runs to the end of
                // the matrix.
                if (Math.Abs(e[m + eShift]) <= Math.Sqrt(Math.Abs(d[m + dShift])) * Math.Sqrt(Math.Abs(d[m + 1 + dShift])) * eps)
                {
                    e[m + eShift] = 0d;
                    break;
                }
            }
            l = l1;
            lsv = l;
            lend = m;
            lendsv = lend;
            l1 = m + 1;
            // A block of a single entry already holds its eigenvalue.
            if (lend == l)
            {
                continue;
            }

            // Scale the block in rows and columns l to lend.
            anorm = normCalculator.ComputeNorm(BinderNames.itd(-100406406), lend - l + 1, d, l + dShift, e, l + eShift);
            iscale = 0;
            // A zero norm means every entry of the block is zero, so its diagonal already holds
            // the eigenvalues.
            if (anorm == 0d)
            {
                continue;
            }
            if (anorm > ssfmax)
            {
                iscale = 1;
                scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, anorm, ssfmax, lend - l + 1, 1, ref d, l + dShift, n, ref info);
                scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, anorm, ssfmax, lend - l, 1, ref e, l + eShift, n, ref info);
            }
            else if (anorm < ssfmin)
            {
                iscale = 2;
                scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, anorm, ssfmin, lend - l + 1, 1, ref d, l + dShift, n, ref info);
                scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, anorm, ssfmin, lend - l, 1, ref e, l + eShift, n, ref info);
            }

            for (i = l; i <= lend - 1; i++)
            {
                // From here on e holds squared off-diagonal entries. For that reason the tests
                // below compare it against eps2, and the shift code takes square roots of it.
                e[i + eShift] = e[i + eShift] * e[i + eShift];
            }

            // QL iteration when the block's bottom end is the larger one, QR otherwise.
            if (Math.Abs(d[lend + dShift]) < Math.Abs(d[l + dShift]))
            {
                // Swapping the ends makes l greater than lend, which selects the QR branch; for
                // example, block 3..7 with |d(7)| < |d(3)| runs with l = 7 and lend = 3. lsv and
                // lendsv keep the original ends for the unscaling.
                lend = lsv;
                l = lendsv;
            }

            if (lend >= l)
            {
                // QL iteration: look for a small subdiagonal entry.
                while (true)
                {
                    found = false;
                    if (l != lend)
                    {
                        for (m = l; m <= lend - 1; m++)
                        {
                            // Both sides of this test are squared: e(m) is already a square, and
                            // it is compared with eps2 * |d(m) d(m+1)|.
                            if (Math.Abs(e[m + eShift]) <= eps2 * Math.Abs(d[m + dShift] * d[m + 1 + dShift]))
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        // When no negligible entry is found, the whole remaining block l..lend
                        // takes part in the sweep.
                        m = lend;
                    }
                    if (m < lend)
                    {
                        e[m + eShift] = 0d;
                    }
                    p = d[l + dShift];
                    // With m == l, d(l) is isolated and already final, so l moves on to the rest
                    // of the block.
                    if (m == l)
                    {
                        // Eigenvalue found.
                        d[l + dShift] = p;
                        l++;
                        if (l <= lend)
                        {
                            continue;
                        }
                        break;
                    }

                    // A remaining 2 by 2 block is solved directly.
                    if (m == l + 1)
                    {
                        // e(l) is squared, so its root is the true off-diagonal entry that the 2
                        // by 2 solver needs.
                        rte = Math.Sqrt(e[l + eShift]);
                        errorAccumulator.ComputeEigenvalues(d[l + dShift], rte, d[l + 1 + dShift], ref rt1, ref rt2);
                        d[l + dShift] = rt1;
                        d[l + 1 + dShift] = rt2;
                        e[l + eShift] = 0d;
                        l += 2;
                        if (l <= lend)
                        {
                            continue;
                        }
                        break;
                    }

                    // When the budget is exhausted this block is left unfinished; the check after
                    // unscaling reports it.
                    if (jtot == nmaxit)
                    {
                        break;
                    }
                    jtot++;

                    // Form the shift.
                    rte = Math.Sqrt(e[l + eShift]);
                    // The shift comes from the leading 2 by 2 corner: sigma = p - rte / (g +
                    // sign(g) r) with g = (d(l+1) - p) / (2 rte). Adding r with the sign of g
                    // avoids cancellation. For d(l) = 1, d(l+1) = 3 and e(l)^2 = 1, g = 1 and r =
                    // sqrt 2 give sigma ≈ 0.586, the smaller eigenvalue of that corner.
                    sigma = (d[l + 1 + dShift] - p) / (2d * rte);
                    r = configReader.Hypotenuse(sigma, 1d);
                    sigma = p - rte / (sigma + IntegerMath.CopySign(r, sigma));

                    c = 1d;
                    s = 0d;
                    gamma = d[m + dShift] - sigma;
                    p = gamma * gamma;

                    // The bulge is chased from m up to l. c and s here are the squared cosine and
                    // sine of each rotation (c = p / (p + bb)), so the sweep needs no square
                    // roots.
                    for (i = m - 1; i >= l; i--)
                    {
                        bb = e[i + eShift];
                        r = p + bb;
                        // On the first step e(m) is the split point, so it is not written.
                        if (i != m - 1)
                        {
                            e[i + 1 + eShift] = s * r;
                        }
                        oldc = c;
                        c = p / r;
                        s = bb / r;
                        oldgam = gamma;
                        alpha = d[i + dShift];
                        gamma = c * (alpha - sigma) - s * oldgam;
                        d[i + 1 + dShift] = oldgam + (alpha - gamma);
                        // When c is zero, dividing by it is impossible, so p is taken from the
                        // previous c times bb instead.
                        if (c != 0d)
                        {
                            p = gamma * gamma / c;
                        }
                        else
                        {
                            p = oldc * bb;
                        }
                    }

                    // These two stores complete the sweep: the new squared top off-diagonal entry
                    // and the shifted top diagonal entry.
                    e[l + eShift] = s * p;
                    d[l + dShift] = sigma + gamma;
                }
            }
            else
            {
                // QR iteration: look for a small superdiagonal entry.
                while (true)
                {
                    found = false;
                    // This mirrors the QL search, scanning from l down toward lend and testing
                    // each superdiagonal entry e(m-1).
                    for (m = l; m >= lend + 1; m--)
                    {
                        if (Math.Abs(e[m - 1 + eShift]) <= eps2 * Math.Abs(d[m + dShift] * d[m - 1 + dShift]))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        m = lend;
                    }
                    if (m > lend)
                    {
                        e[m - 1 + eShift] = 0d;
                    }
                    p = d[l + dShift];
                    if (m == l)
                    {
                        d[l + dShift] = p;
                        l--;
                        if (l >= lend)
                        {
                            continue;
                        }
                        break;
                    }

                    if (m == l - 1)
                    {
                        rte = Math.Sqrt(e[l - 1 + eShift]);
                        errorAccumulator.ComputeEigenvalues(d[l + dShift], rte, d[l - 1 + dShift], ref rt1, ref rt2);
                        d[l + dShift] = rt1;
                        d[l - 1 + dShift] = rt2;
                        e[l - 1 + eShift] = 0d;
                        l -= 2;
                        if (l >= lend)
                        {
                            continue;
                        }
                        break;
                    }

                    if (jtot == nmaxit)
                    {
                        break;
                    }
                    jtot++;

                    rte = Math.Sqrt(e[l - 1 + eShift]);
                    sigma = (d[l - 1 + dShift] - p) / (2d * rte);
                    r = configReader.Hypotenuse(sigma, 1d);
                    sigma = p - rte / (sigma + IntegerMath.CopySign(r, sigma));

                    c = 1d;
                    s = 0d;
                    gamma = d[m + dShift] - sigma;
                    p = gamma * gamma;

                    // This is the same root-free rotation sweep, run from m toward l in increasing
                    // index order.
                    for (i = m; i <= l - 1; i++)
                    {
                        bb = e[i + eShift];
                        r = p + bb;
                        if (i != m)
                        {
                            e[i - 1 + eShift] = s * r;
                        }
                        oldc = c;
                        c = p / r;
                        s = bb / r;
                        oldgam = gamma;
                        alpha = d[i + 1 + dShift];
                        gamma = c * (alpha - sigma) - s * oldgam;
                        d[i + dShift] = oldgam + (alpha - gamma);
                        if (c != 0d)
                        {
                            p = gamma * gamma / c;
                        }
                        else
                        {
                            p = oldc * bb;
                        }
                    }

                    e[l - 1 + eShift] = s * p;
                    d[l + dShift] = sigma + gamma;
                }
            }

            // Undo the scaling.
            if (iscale == 1)
            {
                // Only d is scaled back, over the original range lsv..lendsv, because l and lend
                // have moved during the iteration. The values left in e are only tested against
                // zero.
                scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, ssfmax, anorm, lendsv - lsv + 1, 1, ref d, lsv + dShift, n, ref info);
            }
            if (iscale == 2)
            {
                scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, ssfmin, anorm, lendsv - lsv + 1, 1, ref d, lsv + dShift, n, ref info);
            }

            // Out of sweeps: count the off-diagonal entries that are still nonzero.
            if (jtot >= nmaxit)
            {
                // The count covers all of e, including blocks not yet reached. The early return
                // also skips the final sort, so d may come back unordered.
                for (i = 1; i <= n - 1; i++)
                {
                    if (e[i + eShift] != 0d)
                    {
                        info++;
                    }
                }
                return;
            }
        }

        // The sort is reached only when every block converged within the sweep budget.
        columnIndex.Sort(BinderNames.itd(-100406505), n, ref d, dOffset, ref info);
    }
}
