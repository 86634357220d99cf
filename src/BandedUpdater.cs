/*
 * Solves a linear system whose banded matrix has already been LU-factored into a packed
 * column-major array, updating the right-hand sides in place. One entry method checks its
 * arguments, reports the first bad one, and returns early on empty sizes. It then applies row
 * swaps and lower multipliers before a triangular band solve, or runs those steps transposed and
 * in reverse order.
 */
using System;

internal sealed class BandedUpdater
{
    private ConnectivityMap connectivityMap;
    private HessenbergKernel hessenbergKernel;
    private PatchIndex patchIndex;
    private IntSequencer intSequencer;
    private BlockSolver blockSolver;
    private ErrorReporter errorReporter;

    /// <summary>
    /// Uses the given collaborators as supplied.
    /// </summary>
    public BandedUpdater(ConnectivityMap connectivityMap, HessenbergKernel hessenbergKernel, PatchIndex patchIndex, IntSequencer intSequencer, BlockSolver blockSolver, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.hessenbergKernel = hessenbergKernel;
        this.patchIndex = patchIndex;
        this.intSequencer = intSequencer;
        this.blockSolver = blockSolver;
        this.errorReporter = errorReporter;
    }

    /// <summary>
    /// Builds its own collaborators, with the kernel, solver and index sharing one map and one
    /// error reporter.
    /// </summary>
    public BandedUpdater()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        IntSequencer sequencer = new IntSequencer();
        HessenbergKernel kernel = new HessenbergKernel(map, reporter);
        PatchIndex index = new PatchIndex(reporter);
        BlockSolver solver = new BlockSolver(map, reporter);
        connectivityMap = map;
        hessenbergKernel = kernel;
        patchIndex = index;
        intSequencer = sequencer;
        blockSolver = solver;
        errorReporter = reporter;
    }

    // Solves A * X = B or A**T * X = B with a banded matrix A given by its LU factors and pivot indices.
    public void UpdateBandedFactor(string trans, int n, int kl, int ku, int nrhs, double[] ab, int abOffset, int ldab, int[] ipiv, int ipivOffset, ref double[] b, int bOffset, int ldb, ref int info)
    {
        int row, column, pivot, count;
        bool hasLower;
        bool noTranspose;

        // These shifts turn 1-based (row, column) pairs into flat indexes: element (i, j) of ab is
        // at i + j*ldab + abShift, so (1, 1) lands on abOffset.
        int abShift = abOffset - 1 - ldab;
        int ipivShift = ipivOffset - 1;
        int bShift = bOffset - 1 - ldb;

        // Only the first character of trans is compared.
        trans = trans.Substring(0, 1);
        info = 0;
        // The first accepted code selects the non-transposed path, and the other two accepted
        // codes take the transposed path.
        noTranspose = connectivityMap.Matches(trans, BinderNames.itd(-100406489));
        if (!noTranspose && !connectivityMap.Matches(trans, BinderNames.itd(-100406757)) && !connectivityMap.Matches(trans, BinderNames.itd(-100406781)))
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
        else if (nrhs < 0)
        {
            info = -5;
        }
        else if (ldab < 2 * kl + ku + 1)
        {
            // The band storage must hold the kl multiplier rows plus kl + ku superdiagonals and
            // the diagonal, so with kl = 1 and ku = 2 the minimum is 5.
            info = -7;
        }
        else if (ldb < Math.Max(1, n))
        {
            info = -10;
        }
        if (info != 0)
        {
            // The first failing check is reported as a positive argument position.
            errorReporter.LogError(BinderNames.itd(-100406773), -info);
            return;
        }

        // Arguments are still validated even when there is nothing to solve.
        if (n == 0 || nrhs == 0)
        {
            return;
        }

        // kd is the storage row of the diagonal, so the multipliers of each column start at row kd
        // + 1.
        int kd = ku + kl + 1;
        hasLower = kl > 0;

        if (noTranspose)
        {
            // Apply the row interchanges and the unit lower factor to B.
            if (hasLower)
            {
                for (row = 1; row <= n - 1; row++)
                {
                    // Fewer rows lie below near the bottom: with n = 5, kl = 2 and row = 4, count
                    // is 1.
                    count = Math.Min(kl, n - row);
                    pivot = ipiv[row + ipivShift];
                    if (pivot != row)
                    {
                        intSequencer.SwapVectors(nrhs, ref b, pivot + ldb + bShift, ldb, ref b, row + ldb + bShift, ldb);
                    }
                    // Uses the count multipliers under the diagonal of column row, scaled by -1,
                    // to update the count rows of B beneath row.
                    patchIndex.MultiplyBanded(count, nrhs, -1d, ab, kd + 1 + row * ldab + abShift, 1, b, row + ldb + bShift, ldb, ref b, row + 1 + ldb + bShift, ldb);
                }
            }

            // Solve with the upper factor for each right-hand side.
            for (column = 1; column <= nrhs; column++)
            {
                // After pivoting the upper factor can have kl + ku superdiagonals, so that is the
                // bandwidth passed; each column of B starts at bOffset + (column - 1)*ldb.
                blockSolver.SolveTriangularBand(BinderNames.itd(-100406666), BinderNames.itd(-100406294), BinderNames.itd(-100406686), n, kl + ku, ab, abOffset, ldab, ref b, 1 + column * ldb + bShift, 1);
            }
            return;
        }

        // Solve with the transposed upper factor for each right-hand side.
        for (column = 1; column <= nrhs; column++)
        {
            blockSolver.SolveTriangularBand(BinderNames.itd(-100406666), BinderNames.itd(-100406701), BinderNames.itd(-100406686), n, kl + ku, ab, abOffset, ldab, ref b, 1 + column * ldb + bShift, 1);
        }

        // Apply the transposed lower factor and undo the row interchanges.
        if (hasLower)
        {
            // Rows run backwards, and the update comes before the swap, mirroring the forward
            // order.
            for (row = n - 1; row >= 1; row--)
            {
                count = Math.Min(kl, n - row);
                hessenbergKernel.dms(BinderNames.itd(-100406701), count, nrhs, -1d, b, row + 1 + ldb + bShift, ldb, ab, kd + 1 + row * ldab + abShift, 1, 1d, ref b, row + ldb + bShift, ldb);
                pivot = ipiv[row + ipivShift];
                if (pivot != row)
                {
                    intSequencer.SwapVectors(nrhs, ref b, pivot + ldb + bShift, ldb, ref b, row + ldb + bShift, ldb);
                }
            }
        }
    }
}
