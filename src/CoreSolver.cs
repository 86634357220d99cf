using System;

/// <summary>
/// LU factorisation of a band matrix with partial pivoting, blocked for wide bands.
/// </summary>
internal sealed class CoreSolver
{
    // The largest block, and the leading dimension of the two work blocks.
    private const int MaxBlock = 64;
    private const int WorkLead = MaxBlock + 1;

    private PivotSelector pivotSelector;
    private BlockSizer blockSizer;
    private AuxiliaryRoutines auxiliaryRoutines;
    private Dispatcher dispatcher;
    private GemmKernel gemmKernel;
    private PatchIndex patchIndex;
    private LinearStepper linearStepper;
    private ParameterSet parameterSet;
    private IntSequencer intSequencer;
    private BoundaryMap boundaryMap;
    private ErrorReporter errorReporter;

    public CoreSolver(PivotSelector pivotSelector, BlockSizer blockSizer, AuxiliaryRoutines auxiliaryRoutines, Dispatcher dispatcher, GemmKernel gemmKernel, PatchIndex patchIndex, LinearStepper linearStepper, ParameterSet parameterSet, IntSequencer intSequencer, BoundaryMap boundaryMap, ErrorReporter errorReporter)
    {
        this.pivotSelector = pivotSelector;
        this.blockSizer = blockSizer;
        this.auxiliaryRoutines = auxiliaryRoutines;
        this.dispatcher = dispatcher;
        this.gemmKernel = gemmKernel;
        this.patchIndex = patchIndex;
        this.linearStepper = linearStepper;
        this.parameterSet = parameterSet;
        this.intSequencer = intSequencer;
        this.boundaryMap = boundaryMap;
        this.errorReporter = errorReporter;
    }

    public CoreSolver()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        pivotSelector = new PivotSelector();
        blockSizer = new BlockSizer(new ScalingRules(), new CounterSet());
        auxiliaryRoutines = new AuxiliaryRoutines();
        patchIndex = new PatchIndex(reporter);
        parameterSet = new ParameterSet();
        intSequencer = new IntSequencer();
        dispatcher = new Dispatcher(pivotSelector, patchIndex, parameterSet, intSequencer, reporter);
        gemmKernel = new GemmKernel(map, reporter);
        linearStepper = new LinearStepper();
        boundaryMap = new BoundaryMap(map, reporter);
        errorReporter = reporter;
    }

    /// <summary>
    /// Factors the m by n band matrix A with kl sub- and ku superdiagonals as P * L * U, in the
    /// band layout of Dispatcher.FactorBand, with the same pivots and info. Bands with more than
    /// 64 superdiagonals and at least as many subdiagonals as the block size are factored a block
    /// of columns at a time; the others go to Dispatcher.FactorBand.
    /// </summary>
    public void FactorBandBlocked(int m, int n, int kl, int ku, ref double[] ab, int abOffset, int ldab, ref int[] pivots, int pivotsOffset, ref int info)
    {
        int i, j, ii, jj, block, width, pivot, subCount, lastColumn, lastUpdated, copied;
        int rows2, rows3, columns2, columns3, lastSwapped, pivotRow;
        double temp;
        int abShift = abOffset - 1 - ldab;
        int pivotShift = pivotsOffset - 1;
        int workShift = -1 - WorkLead;
        int kv = ku + kl;

        info = 0;
        if (m < 0)
        {
            info = -1;
        }
        else if (n < 0)
        {
            info = -2;
        }
        else if (kl < 0)
        {
            info = -3;
        }
        else if (ku < 0)
        {
            info = -4;
        }
        else if (ldab < kl + kv + 1)
        {
            info = -6;
        }
        if (info != 0)
        {
            errorReporter.LogError("DGBTRF", -info);
            return;
        }

        if (m == 0 || n == 0)
        {
            return;
        }

        block = Math.Min(blockSizer.GetBlockSize(1, "DGBTRF", " ", m, n, kl, ku), MaxBlock);
        if (block <= 1 || block > kl)
        {
            dispatcher.FactorBand(m, n, kl, ku, ref ab, abOffset, ldab, ref pivots, pivotsOffset, ref info);
            return;
        }

        // upperBlock holds the lower triangle of A13 and lowerBlock the upper triangle of A31,
        // the parts of the block row and column that lie outside the band storage.
        double[] upperBlock = new double[WorkLead * MaxBlock];
        double[] lowerBlock = new double[WorkLead * MaxBlock];

        // Clear the fill-in rows of columns ku + 2 to kv.
        for (j = ku + 2; j <= Math.Min(kv, n); j++)
        {
            for (i = kv - j + 2; i <= kl; i++)
            {
                ab[i + j * ldab + abShift] = 0d;
            }
        }

        // lastColumn is the last column touched by the interchanges so far.
        lastColumn = 1;
        for (j = 1; j <= Math.Min(m, n); j += block)
        {
            width = Math.Min(block, Math.Min(m, n) - j + 1);

            // The active part is split into blocks A11 A12 A13 / A21 A22 A23 / A31 A32 A33, with
            // width, rows2 and rows3 rows and width, columns2 and columns3 columns.
            rows2 = Math.Min(kl - width, m - j - width + 1);
            rows3 = Math.Min(width, m - j - kl + 1);

            // Factor the current block of columns.
            for (jj = j; jj <= j + width - 1; jj++)
            {
                if (jj + kv <= n)
                {
                    for (i = 1; i <= kl; i++)
                    {
                        ab[i + (jj + kv) * ldab + abShift] = 0d;
                    }
                }

                subCount = Math.Min(kl, m - jj);
                pivot = pivotSelector.IndexOfMaxAbs(subCount + 1, ab, kv + 1 + jj * ldab + abShift, 1);
                pivots[jj + pivotShift] = pivot + jj - j;
                if (ab[kv + pivot + jj * ldab + abShift] != 0d)
                {
                    lastColumn = Math.Max(lastColumn, Math.Min(jj + ku + pivot - 1, n));
                    if (pivot != 1)
                    {
                        if (pivot + jj - 1 < j + kl)
                        {
                            // The pivot row lies within the band for all of the block.
                            intSequencer.SwapVectors(width, ref ab, kv + 1 + jj - j + j * ldab + abShift, ldab - 1, ref ab, kv + pivot + jj - j + j * ldab + abShift, ldab - 1);
                        }
                        else
                        {
                            // Its part in columns j to jj - 1 sits in lowerBlock.
                            intSequencer.SwapVectors(jj - j, ref ab, kv + 1 + jj - j + j * ldab + abShift, ldab - 1, ref lowerBlock, pivot + jj - j - kl + WorkLead + workShift, WorkLead);
                            intSequencer.SwapVectors(j + width - jj, ref ab, kv + 1 + jj * ldab + abShift, ldab - 1, ref ab, kv + pivot + jj * ldab + abShift, ldab - 1);
                        }
                    }

                    parameterSet.ScaleVector(subCount, 1d / ab[kv + 1 + jj * ldab + abShift], ref ab, kv + 2 + jj * ldab + abShift, 1);

                    // Update the rest of the block, up to its last column reached so far.
                    lastUpdated = Math.Min(lastColumn, j + width - 1);
                    if (lastUpdated > jj)
                    {
                        patchIndex.MultiplyBanded(subCount, lastUpdated - jj, -1d, ab, kv + 2 + jj * ldab + abShift, 1, ab, kv + (jj + 1) * ldab + abShift, ldab - 1, ref ab, kv + 1 + (jj + 1) * ldab + abShift, ldab - 1);
                    }
                }
                else if (info == 0)
                {
                    info = jj;
                }

                // Copy the current column of A31 into lowerBlock.
                copied = Math.Min(jj - j + 1, rows3);
                if (copied > 0)
                {
                    auxiliaryRoutines.CopyStrided(copied, ab, kv + kl + 1 - jj + j + jj * ldab + abShift, 1, ref lowerBlock, 1 + (jj - j + 1) * WorkLead + workShift, 1);
                }
            }

            if (j + width <= n)
            {
                columns2 = Math.Min(lastColumn - j + 1, kv) - width;
                columns3 = Math.Max(0, lastColumn - j - kv + 1);

                // Apply the interchanges to A12, A22 and A32, then make the pivots global.
                linearStepper.SwapRows(columns2, ref ab, kv + 1 - width + (j + width) * ldab + abShift, ldab - 1, 1, width, pivots, j + pivotShift, 1);
                for (i = j; i <= j + width - 1; i++)
                {
                    pivots[i + pivotShift] += j - 1;
                }

                // Apply them to A13, A23 and A33 column by column.
                lastSwapped = j - 1 + width + columns2;
                for (i = 1; i <= columns3; i++)
                {
                    jj = lastSwapped + i;
                    for (ii = j + i - 1; ii <= j + width - 1; ii++)
                    {
                        pivotRow = pivots[ii + pivotShift];
                        if (pivotRow != ii)
                        {
                            temp = ab[kv + 1 + ii - jj + jj * ldab + abShift];
                            ab[kv + 1 + ii - jj + jj * ldab + abShift] = ab[kv + 1 + pivotRow - jj + jj * ldab + abShift];
                            ab[kv + 1 + pivotRow - jj + jj * ldab + abShift] = temp;
                        }
                    }
                }

                // Update A12, then A22 and A32.
                if (columns2 > 0)
                {
                    boundaryMap.SolveTriangularMatrix(BinderNames.itd(-100406731), BinderNames.itd(-100406750), BinderNames.itd(-100406294), BinderNames.itd(-100406738), width, columns2, 1d, ab, kv + 1 + j * ldab + abShift, ldab - 1, ref ab, kv + 1 - width + (j + width) * ldab + abShift, ldab - 1);
                    if (rows2 > 0)
                    {
                        gemmKernel.Multiply(BinderNames.itd(-100406294), BinderNames.itd(-100406294), rows2, columns2, width, -1d, ab, kv + 1 + width + j * ldab + abShift, ldab - 1, ab, kv + 1 - width + (j + width) * ldab + abShift, ldab - 1, 1d, ref ab, kv + 1 + (j + width) * ldab + abShift, ldab - 1);
                    }
                    if (rows3 > 0)
                    {
                        gemmKernel.Multiply(BinderNames.itd(-100406294), BinderNames.itd(-100406294), rows3, columns2, width, -1d, lowerBlock, 0, WorkLead, ab, kv + 1 - width + (j + width) * ldab + abShift, ldab - 1, 1d, ref ab, kv + kl + 1 - width + (j + width) * ldab + abShift, ldab - 1);
                    }
                }

                // Update A13 in upperBlock, then A23 and A33, and put A13 back.
                if (columns3 > 0)
                {
                    for (jj = 1; jj <= columns3; jj++)
                    {
                        for (ii = jj; ii <= width; ii++)
                        {
                            upperBlock[ii + jj * WorkLead + workShift] = ab[ii - jj + 1 + (jj + j + kv - 1) * ldab + abShift];
                        }
                    }
                    boundaryMap.SolveTriangularMatrix(BinderNames.itd(-100406731), BinderNames.itd(-100406750), BinderNames.itd(-100406294), BinderNames.itd(-100406738), width, columns3, 1d, ab, kv + 1 + j * ldab + abShift, ldab - 1, ref upperBlock, 0, WorkLead);
                    if (rows2 > 0)
                    {
                        gemmKernel.Multiply(BinderNames.itd(-100406294), BinderNames.itd(-100406294), rows2, columns3, width, -1d, ab, kv + 1 + width + j * ldab + abShift, ldab - 1, upperBlock, 0, WorkLead, 1d, ref ab, 1 + width + (j + kv) * ldab + abShift, ldab - 1);
                    }
                    if (rows3 > 0)
                    {
                        gemmKernel.Multiply(BinderNames.itd(-100406294), BinderNames.itd(-100406294), rows3, columns3, width, -1d, lowerBlock, 0, WorkLead, upperBlock, 0, WorkLead, 1d, ref ab, 1 + kl + (j + kv) * ldab + abShift, ldab - 1);
                    }
                    for (jj = 1; jj <= columns3; jj++)
                    {
                        for (ii = jj; ii <= width; ii++)
                        {
                            ab[ii - jj + 1 + (jj + j + kv - 1) * ldab + abShift] = upperBlock[ii + jj * WorkLead + workShift];
                        }
                    }
                }
            }
            else
            {
                for (i = j; i <= j + width - 1; i++)
                {
                    pivots[i + pivotShift] += j - 1;
                }
            }

            // Undo the interchanges within A31 in reverse, which brings back its upper
            // triangular form, and copy it back into the band.
            for (jj = j + width - 1; jj >= j; jj--)
            {
                pivot = pivots[jj + pivotShift] - jj + 1;
                if (pivot != 1)
                {
                    if (pivot + jj - 1 < j + kl)
                    {
                        intSequencer.SwapVectors(jj - j, ref ab, kv + 1 + jj - j + j * ldab + abShift, ldab - 1, ref ab, kv + pivot + jj - j + j * ldab + abShift, ldab - 1);
                    }
                    else
                    {
                        intSequencer.SwapVectors(jj - j, ref ab, kv + 1 + jj - j + j * ldab + abShift, ldab - 1, ref lowerBlock, pivot + jj - j - kl + WorkLead + workShift, WorkLead);
                    }
                }
                copied = Math.Min(rows3, jj - j + 1);
                if (copied > 0)
                {
                    auxiliaryRoutines.CopyStrided(copied, lowerBlock, 1 + (jj - j + 1) * WorkLead + workShift, 1, ref ab, kv + kl + 1 - jj + j + jj * ldab + abShift, 1);
                }
            }
        }
    }
}
