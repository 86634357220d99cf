/*
 * Computes the eigenvalues, and optionally the eigenvectors, of a symmetric tridiagonal matrix
 * stored as a diagonal d and an off-diagonal e. ComputeEigenpairs splits the matrix wherever an
 * off-diagonal entry is negligible and scales each unreduced block into a safe range. It then runs
 * implicit shifted QL or QR sweeps on the block until every coupling is zeroed, and undoes the
 * scaling. The injected helpers supply machine parameters, norms, 2 by 2 solves, plane rotations,
 * scaling, sorting and column swaps. Rotations meant for the eigenvectors are staged in the work
 * array and then applied to z.
 */
using System;
using devDept.Meshing;

/// <summary>
/// Eigenvalues and eigenvectors of a symmetric tridiagonal matrix by the implicit QL or QR method.
/// </summary>
internal sealed class ExecutionEngine
{
    /// <summary>
    /// Sweeps allowed per matrix row. The total budget nmaxit is n times this and is shared by all
    /// blocks, so for n = 4 at most 120 shifted sweeps run before the method gives up.
    /// </summary>
    private const int MaxIterations = 30;

    /// <summary>
    /// Collaborators are set once by a constructor and never reassigned here; ComputeEigenpairs is
    /// the only method that uses them.
    /// </summary>
    private ConnectivityMap connectivityMap;
    private ParameterProvider parameterProvider;
    private NormCalculator normCalculator;
    private ConfigReader configReader;
    private ErrorAccumulator errorAccumulator;
    private GivensRotation givensRotation;
    private BranchIndexer branchIndexer;
    private Scaler scaler;
    private Aggregator aggregator;
    private BoundsChecker boundsChecker;
    private ColumnIndex columnIndex;
    private IntSequencer intSequencer;
    private ErrorReporter errorReporter;

    /// <summary>
    /// Takes every collaborator from the caller, so they can be shared or replaced. None is checked
    /// for null, so a null one fails only when ComputeEigenpairs first reaches it.
    /// </summary>
    public ExecutionEngine(ConnectivityMap connectivityMap, ParameterProvider parameterProvider, NormCalculator normCalculator, ConfigReader configReader, ErrorAccumulator errorAccumulator, GivensRotation givensRotation, BranchIndexer branchIndexer, Scaler scaler, Aggregator aggregator, BoundsChecker boundsChecker, ColumnIndex columnIndex, IntSequencer intSequencer, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.parameterProvider = parameterProvider;
        this.normCalculator = normCalculator;
        this.configReader = configReader;
        this.errorAccumulator = errorAccumulator;
        this.givensRotation = givensRotation;
        this.branchIndexer = branchIndexer;
        this.scaler = scaler;
        this.aggregator = aggregator;
        this.boundsChecker = boundsChecker;
        this.columnIndex = columnIndex;
        this.intSequencer = intSequencer;
        this.errorReporter = errorReporter;
    }

    /// <summary>
    /// Builds a default set. One ConnectivityMap feeds the norm, scaler, aggregator, bounds and
    /// column helpers. One ParameterProvider feeds the engine, the rotation generator and the
    /// scaler. One ErrorReporter is shared by the engine, scaler, bounds checker and column index.
    /// </summary>
    public ExecutionEngine()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        ParameterProvider provider = new ParameterProvider();
        connectivityMap = map;
        parameterProvider = provider;
        normCalculator = new NormCalculator(map, new Norm2Accumulator());
        configReader = new ConfigReader();
        errorAccumulator = new ErrorAccumulator();
        givensRotation = new GivensRotation();
        branchIndexer = new BranchIndexer(provider);
        scaler = new Scaler(map, provider, reporter);
        aggregator = new Aggregator(map);
        boundsChecker = new BoundsChecker(map, reporter);
        columnIndex = new ColumnIndex(map, reporter);
        intSequencer = new IntSequencer();
        errorReporter = reporter;
    }

    /// <summary>
    /// Replaces d (n entries) by the eigenvalues of the symmetric tridiagonal matrix with
    /// off-diagonal e (n - 1 entries, destroyed), in increasing order. compz picks the
    /// eigenvectors: the code that starts z from the unit matrix gives those of the tridiagonal
    /// matrix, the code that updates z multiplies the z given (say the reduction of a full
    /// matrix) by them, and the code for none leaves z alone. work needs 2n - 2 entries when
    /// vectors are wanted. A bad argument sets info to minus its position and is reported; after
    /// 30 * n sweeps without convergence info counts the off-diagonal entries left nonzero.
    /// </summary>
    public void ComputeEigenpairs(string compz, int n, ref double[] d, int dOffset, ref double[] e, int eOffset, ref double[] z, int zOffset, int ldz, ref double[] work, int workOffset, ref int info)
    {
        int i, icompz, ii, iscale, j, jtot, k, l, l1, lend, lendsv, lsv, m, mm, nm1, nmaxit;
        double anorm, b, c, eps, eps2, f, g, p, r, rt1, rt2, s, safmax, safmin, ssfmax, ssfmin, tst;
        bool found;
        // The shifts turn the algorithm's 1-based indices into array positions: d[k + dShift] is
        // entry k counted from dOffset, so with dOffset = 0, entry 1 sits at d[0].
        int dShift = dOffset - 1;
        int eShift = eOffset - 1;
        // z is column-major with leading dimension ldz, and element (row r, column c) is z[r + c *
        // ldz + zShift]. With zOffset = 0 and ldz = 5, zShift is -6, so (1,1) is at index 0 and
        // (1,2) at index 5.
        int zShift = zOffset - 1 - ldz;
        int workShift = workOffset - 1;

        info = 0;
        // The code for a fresh unit matrix is tested first: it is the one the divide and conquer
        // leaves pass.
        if (connectivityMap.Matches(compz, BinderNames.itd(-100406505)))
        {
            icompz = 2;
        }
        else if (connectivityMap.Matches(compz, BinderNames.itd(-100406444)))
        {
            icompz = 1;
        }
        else if (connectivityMap.Matches(compz, BinderNames.itd(-100406489)))
        {
            icompz = 0;
        }
        else
        {
            icompz = -1;
        }
        // Checks run in argument order and stop at the first failure, so info names a single
        // argument. ldz must cover n rows only when z is touched.
        if (icompz < 0)
        {
            info = -1;
        }
        else if (n < 0)
        {
            info = -2;
        }
        else if (ldz < 1 || icompz > 0 && ldz < Math.Max(1, n))
        {
            info = -6;
        }
        if (info != 0)
        {
            // The reporter gets the positive position, and the method returns without touching d,
            // e or z.
            errorReporter.LogError("DSTEQR", -info);
            return;
        }

        if (n == 0)
        {
            return;
        }
        // A single entry is already its own eigenvalue. Only a fresh unit matrix needs z(1,1) set
        // to one; an updated z is left as given.
        if (n == 1)
        {
            if (icompz == 2)
            {
                z[1 + ldz + zShift] = 1d;
            }
            return;
        }

        // eps and safmin come from the parameter provider. ssfmax and ssfmin bound the block norm
        // so that the squared entries in the convergence tests stay in range. For example, safmin
        // = 1e-300 gives an upper bound of about 1e150 / 3.
        eps = parameterProvider.GetParameter(BinderNames.itd(-100406380));
        eps2 = eps * eps;
        safmin = parameterProvider.GetParameter(BinderNames.itd(-100406281));
        safmax = 1d / safmin;
        ssfmax = Math.Sqrt(safmax) / 3d;
        ssfmin = Math.Sqrt(safmin) / eps2;

        if (icompz == 2)
        {
            // Sets z to ones on the diagonal and zeros elsewhere before any rotation, so the
            // rotations accumulate into the tridiagonal matrix's own eigenvectors.
            aggregator.FillTriangularBand(BinderNames.itd(-100406414), n, n, 0d, 1d, ref z, zOffset, ldz);
        }

        // jtot counts sweeps over all blocks together. rt1, rt2, c, s and r are cleared because C#
        // needs them definitely assigned before they are passed by ref.
        nmaxit = n * MaxIterations;
        jtot = 0;
        rt1 = 0d;
        rt2 = 0d;
        c = 0d;
        s = 0d;
        r = 0d;

        // Each pass splits off the next unreduced block l1..m and reduces it.
        l1 = 1;
        nm1 = n - 1;
        while (l1 <= n)
        {
            // The entry between the previous block and this one is forced to zero, so the final
            // count of nonzero entries treats the split as exact.
            if (l1 > 1)
            {
                e[l1 - 1 + eShift] = 0d;
            }
            // Finds the first m at or after l1 whose coupling e(m) is zero or at most eps times
            // sqrt|d(m)| * sqrt|d(m+1)|. With d(m) = 4 and d(m+1) = 9 the bound is 6 eps. If no
            // entry qualifies, the loop ends with m = n.
            for (m = l1; m <= nm1; m++)
            {
                tst = Math.Abs(e[m + eShift]);
                if (tst == 0d)
                {
                    break;
                }
                if (tst <= Math.Sqrt(Math.Abs(d[m + dShift])) * Math.Sqrt(Math.Abs(d[m + 1 + dShift])) * eps)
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
            // A one-row block is already diagonal, so its entry stays as the eigenvalue and the
            // scan moves on.
            if (lend == l)
            {
                continue;
            }

            // Scale the block in rows and columns l to lend.
            anorm = normCalculator.ComputeNorm(BinderNames.itd(-100406406), lend - l + 1, d, l + dShift, e, l + eShift);
            iscale = 0;
            // A zero norm leaves the block as it is, with its diagonal already holding the
            // eigenvalues.
            if (anorm == 0d)
            {
                continue;
            }
            // iscale records which bound was crossed, so the same pair of values can be passed
            // back in reverse order once the block converges.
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

            // QL iteration when the block's bottom end is the larger one, QR otherwise.
            if (Math.Abs(d[lend + dShift]) < Math.Abs(d[l + dShift]))
            {
                // After the swap l is the bottom row and lend the top, so lend > l below selects
                // QL and lend < l selects QR. lsv and lendsv keep the original ends for unscaling.
                lend = lsv;
                l = lendsv;
            }

            if (lend > l)
            {
                // QL iteration: look for a small subdiagonal entry.
                while (true)
                {
                    // The squared test tst^2 <= eps2 |d(m)||d(m+1)| + safmin avoids square roots.
                    // Adding safmin makes an entry whose square is below safmin negligible even
                    // when both diagonals are zero. If nothing qualifies, m = lend and the whole
                    // remaining range is swept.
                    found = false;
                    if (l != lend)
                    {
                        for (m = l; m <= lend - 1; m++)
                        {
                            tst = Math.Abs(e[m + eShift]);
                            if (tst * tst <= eps2 * Math.Abs(d[m + dShift]) * Math.Abs(d[m + 1 + dShift]) + safmin)
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        m = lend;
                    }
                    // A split inside the range is made exact by zeroing e(m).
                    if (m < lend)
                    {
                        e[m + eShift] = 0d;
                    }
                    p = d[l + dShift];
                    // With m == l the row is decoupled, so d(l) is final and l moves one step
                    // toward lend.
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
                        // When vectors are wanted, the rotation c, s of the 2 by 2 problem is
                        // saved at positions l and n-1+l of work and applied to columns l and l+1
                        // of z. Otherwise only the two values are computed.
                        if (icompz > 0)
                        {
                            givensRotation.ComputeGivensRotation(d[l + dShift], e[l + eShift], d[l + 1 + dShift], ref rt1, ref rt2, ref c, ref s);
                            work[l + workShift] = c;
                            work[n - 1 + l + workShift] = s;
                            boundsChecker.ApplyRotations(BinderNames.itd(-100406364), BinderNames.itd(-100406444), BinderNames.itd(-100406436), n, 2, work, l + workShift, work, n - 1 + l + workShift, ref z, 1 + l * ldz + zShift, ldz);
                        }
                        else
                        {
                            errorAccumulator.ComputeEigenvalues(d[l + dShift], e[l + eShift], d[l + 1 + dShift], ref rt1, ref rt2);
                        }
                        d[l + dShift] = rt1;
                        d[l + 1 + dShift] = rt2;
                        e[l + eShift] = 0d;
                        // Both rows are done, so l skips two, and the loop ends once l passes
                        // lend.
                        l += 2;
                        if (l <= lend)
                        {
                            continue;
                        }
                        break;
                    }

                    // The budget is checked only before a full sweep, so deflations and direct 2
                    // by 2 solves still finish after it runs out.
                    if (jtot == nmaxit)
                    {
                        break;
                    }
                    jtot++;

                    // Form the shift.
                    g = (d[l + 1 + dShift] - p) / (2d * e[l + eShift]);
                    r = configReader.Hypotenuse(g, 1d);
                    g = d[m + dShift] - p + e[l + eShift] / (g + IntegerMath.CopySign(r, g));

                    // s = c = 1 and p = 0 start the chase at the bottom row m.
                    s = 1d;
                    c = 1d;
                    p = 0d;

                    // Each step generates a rotation of g against f and updates d(i+1); p carries
                    // the change into the next row. The step writes its r into e(i+1) except on
                    // the first step, where no bulge exists yet.
                    for (i = m - 1; i >= l; i--)
                    {
                        f = s * e[i + eShift];
                        b = c * e[i + eShift];
                        branchIndexer.GenerateRotation(g, f, ref c, ref s, ref r);
                        if (i != m - 1)
                        {
                            e[i + 1 + eShift] = r;
                        }
                        g = d[i + 1 + dShift] - p;
                        r = (d[i + dShift] - g) * s + 2d * c * b;
                        p = s * r;
                        d[i + 1 + dShift] = g + p;
                        g = c * r - b;

                        // Keep the rotations when eigenvectors are wanted.
                        if (icompz > 0)
                        {
                            // Cosines go in work[1..n-1] and negated sines in work[n..2n-2], both
                            // 1-based, which is why work needs 2n - 2 entries.
                            work[i + workShift] = c;
                            work[n - 1 + i + workShift] = -s;
                        }
                    }

                    if (icompz > 0)
                    {
                        // The stored rotations are applied in one call to the mm = m - l + 1
                        // columns starting at column l.
                        mm = m - l + 1;
                        boundsChecker.ApplyRotations(BinderNames.itd(-100406364), BinderNames.itd(-100406444), BinderNames.itd(-100406436), n, mm, work, l + workShift, work, n - 1 + l + workShift, ref z, 1 + l * ldz + zShift, ldz);
                    }

                    // Closing the sweep: d(l) absorbs the last p and e(l) takes the final g, and
                    // the loop then retests convergence.
                    d[l + dShift] = d[l + dShift] - p;
                    e[l + eShift] = g;
                }
            }
            else
            {
                // QR iteration: look for a small superdiagonal entry.
                while (true)
                {
                    // Mirrors the QL branch, with rows running downward from l to lend and the
                    // coupling of row m taken as e(m-1).
                    found = false;
                    if (l != lend)
                    {
                        for (m = l; m >= lend + 1; m--)
                        {
                            tst = Math.Abs(e[m - 1 + eShift]);
                            if (tst * tst <= eps2 * Math.Abs(d[m + dShift]) * Math.Abs(d[m - 1 + dShift]) + safmin)
                            {
                                found = true;
                                break;
                            }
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

                    // The 2 by 2 block is rows l-1 and l. Its rotation is saved at position m =
                    // l-1 of work and applied to columns l-1 and l of z.
                    if (m == l - 1)
                    {
                        if (icompz > 0)
                        {
                            givensRotation.ComputeGivensRotation(d[l - 1 + dShift], e[l - 1 + eShift], d[l + dShift], ref rt1, ref rt2, ref c, ref s);
                            work[m + workShift] = c;
                            work[n - 1 + m + workShift] = s;
                            boundsChecker.ApplyRotations(BinderNames.itd(-100406364), BinderNames.itd(-100406444), BinderNames.itd(-100406356), n, 2, work, m + workShift, work, n - 1 + m + workShift, ref z, 1 + (l - 1) * ldz + zShift, ldz);
                        }
                        else
                        {
                            errorAccumulator.ComputeEigenvalues(d[l - 1 + dShift], e[l - 1 + eShift], d[l + dShift], ref rt1, ref rt2);
                        }
                        d[l - 1 + dShift] = rt1;
                        d[l + dShift] = rt2;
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

                    // Same shift as the QL case, built from the bottom 2 by 2 with d(l-1) and
                    // e(l-1).
                    g = (d[l - 1 + dShift] - p) / (2d * e[l - 1 + eShift]);
                    r = configReader.Hypotenuse(g, 1d);
                    g = d[m + dShift] - p + e[l - 1 + eShift] / (g + IntegerMath.CopySign(r, g));

                    s = 1d;
                    c = 1d;
                    p = 0d;

                    // The chase runs from m up to l-1. Unlike the QL sweep, the sines are stored
                    // unnegated, and the third code passed to ApplyRotations differs from the QL
                    // branch's.
                    for (i = m; i <= l - 1; i++)
                    {
                        f = s * e[i + eShift];
                        b = c * e[i + eShift];
                        branchIndexer.GenerateRotation(g, f, ref c, ref s, ref r);
                        if (i != m)
                        {
                            e[i - 1 + eShift] = r;
                        }
                        g = d[i + dShift] - p;
                        r = (d[i + 1 + dShift] - g) * s + 2d * c * b;
                        p = s * r;
                        d[i + dShift] = g + p;
                        g = c * r - b;

                        if (icompz > 0)
                        {
                            work[i + workShift] = c;
                            work[n - 1 + i + workShift] = s;
                        }
                    }

                    if (icompz > 0)
                    {
                        // mm = l - m + 1 columns starting at column m are updated.
                        mm = l - m + 1;
                        boundsChecker.ApplyRotations(BinderNames.itd(-100406364), BinderNames.itd(-100406444), BinderNames.itd(-100406356), n, mm, work, m + workShift, work, n - 1 + m + workShift, ref z, 1 + m * ldz + zShift, ldz);
                    }

                    d[l + dShift] = d[l + dShift] - p;
                    e[l - 1 + eShift] = g;
                }
            }

            // Undo the scaling.
            if (iscale == 1)
            {
                // The saved ends lsv and lendsv are used because l and lend moved during
                // iteration. The two values are passed in reverse order from the scaling call to
                // restore the original magnitude.
                scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, ssfmax, anorm, lendsv - lsv + 1, 1, ref d, lsv + dShift, n, ref info);
                scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, ssfmax, anorm, lendsv - lsv, 1, ref e, lsv + eShift, n, ref info);
            }
            else if (iscale == 2)
            {
                scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, ssfmin, anorm, lendsv - lsv + 1, 1, ref d, lsv + dShift, n, ref info);
                scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, ssfmin, anorm, lendsv - lsv, 1, ref e, lsv + eShift, n, ref info);
            }

            // Out of sweeps: count the off-diagonal entries that are still nonzero.
            if (jtot >= nmaxit)
            {
                // Giving up returns at once and skips the sort, so d is left unordered and partly
                // unconverged. info counts every nonzero e in the whole matrix, including blocks
                // not yet reached.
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

        // Order the eigenvalues, and the eigenvectors with them by selection sort, which keeps the
        // column swaps few.
        if (icompz == 0)
        {
            // Without eigenvectors nothing else needs reordering, so d alone goes to the sort
            // helper.
            columnIndex.Sort(BinderNames.itd(-100406505), n, ref d, dOffset, ref info);
        }
        else
        {
            // Selection sort: for d = (3, 1, 2) the first pass picks k = 2, giving (1, 3, 2), and
            // swaps columns 1 and 2 of z. The second pass swaps positions 2 and 3. At most n - 1
            // column swaps occur.
            for (ii = 2; ii <= n; ii++)
            {
                i = ii - 1;
                k = i;
                p = d[i + dShift];
                for (j = ii; j <= n; j++)
                {
                    if (d[j + dShift] < p)
                    {
                        k = j;
                        p = d[j + dShift];
                    }
                }
                // Ties keep the earlier index, since only a strictly smaller value moves k.
                if (k != i)
                {
                    d[k + dShift] = d[i + dShift];
                    d[i + dShift] = p;
                    // Exchanges whole columns i and k of z, n entries each with stride 1.
                    intSequencer.SwapVectors(n, ref z, 1 + i * ldz + zShift, 1, ref z, 1 + k * ldz + zShift, 1);
                }
            }
        }
    }
}
