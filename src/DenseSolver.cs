/*
 * Computes an RQ factorization of a column-major matrix addressed with 1-based indices, taking row
 * panels from the bottom up. DenseAssembler.Factorize factors each panel. When rows remain above a
 * panel, FaceCollector.FormTriangularFactor builds its triangular factor in work and
 * BoundaryEnforcer.ApplyBlockReflector applies its block reflector to those rows. BlockSizer sets
 * the panel width, the crossover and the smallest width worth blocking, ErrorReporter receives bad
 * arguments, and a final unblocked call factors what the panels leave.
 */
using System;

/// <summary>
/// Blocked RQ factorization of a general matrix.
/// </summary>
internal sealed class DenseSolver
{
    private DenseAssembler denseAssembler;
    private BoundaryEnforcer boundaryEnforcer;
    private FaceCollector faceCollector;
    private ErrorReporter errorReporter;
    private BlockSizer blockSizer;

    public DenseSolver(DenseAssembler denseAssembler, BoundaryEnforcer boundaryEnforcer, FaceCollector faceCollector, ErrorReporter errorReporter, BlockSizer blockSizer)
    {
        this.denseAssembler = denseAssembler;
        this.boundaryEnforcer = boundaryEnforcer;
        this.faceCollector = faceCollector;
        this.errorReporter = errorReporter;
        this.blockSizer = blockSizer;
    }

    public DenseSolver()
    {
        denseAssembler = new DenseAssembler();
        boundaryEnforcer = new BoundaryEnforcer();
        faceCollector = new FaceCollector();
        errorReporter = new ErrorReporter();
        blockSizer = new BlockSizer();
    }

    /// <summary>
    /// Factors the m by n matrix A as R * Q, stored as DenseAssembler.Factorize leaves it. Row
    /// panels are taken from the bottom up; each panel's block reflector is applied to the rows
    /// above it. work[1] returns the optimal lwork; lwork = -1 only asks for it.
    /// </summary>
    public void Factorize(int m, int n, ref double[] a, int aOffset, int lda, ref double[] tau, int tauOffset, ref double[] work, int workOffset, int lwork, ref int info)
    {
        int i, k, blockSize, minBlock, crossover, ldWork, width, workNeeded, lastStart, covered, rows, columns;
        int innerInfo = 0;
        bool query;
        // The shifts map 1-based (row, column) to array positions: A(r, c) is a[r + c * lda +
        // aShift], so A(1, 1) is a[aOffset].
        int aShift = aOffset - 1 - lda;
        int tauShift = tauOffset - 1;
        int workShift = workOffset - 1;

        // A negative info names the offending argument by position: m is first, n second, lda
        // fourth and lwork seventh.
        info = 0;
        query = lwork == -1;
        k = Math.Min(m, n);
        blockSize = 0;
        if (m < 0)
        {
            info = -1;
        }
        else if (n < 0)
        {
            info = -2;
        }
        else if (lda < Math.Max(1, m))
        {
            info = -4;
        }
        if (info == 0)
        {
            if (k == 0)
            {
                work[1 + workShift] = 1d;
            }
            else
            {
                blockSize = blockSizer.GetBlockSize(1, "DGERQF", " ", m, n, -1, -1);
                // The optimal workspace, m times the block size, is stored before lwork is
                // checked, so a query with lwork = -1 still receives it.
                work[1 + workShift] = m * blockSize;
            }
            if (lwork < Math.Max(1, m) && !query)
            {
                info = -7;
            }
        }
        if (info != 0)
        {
            errorReporter.LogError("DGERQF", -info);
            return;
        }
        if (query || k == 0)
        {
            return;
        }

        minBlock = 2;
        crossover = 1;
        workNeeded = m;
        ldWork = m;
        if (blockSize > 1 && blockSize < k)
        {
            crossover = Math.Max(0, blockSizer.GetBlockSize(3, "DGERQF", " ", m, n, -1, -1));
            if (crossover < k)
            {
                workNeeded = ldWork * blockSize;
                if (lwork < workNeeded)
                {
                    // Too little work shrinks the panel to what fits: m = 100, blockSize 32 and
                    // lwork 1000 give 10. If the result is below minBlock, the blocked loop is
                    // skipped.
                    blockSize = lwork / ldWork;
                    minBlock = Math.Max(2, blockSizer.GetBlockSize(2, "DGERQF", " ", m, n, -1, -1));
                }
            }
        }
        rows = m;
        columns = n;
        if (blockSize >= minBlock && blockSize < k && crossover < k)
        {
            // The blocks cover the last covered of the k reflectors, in steps of blockSize from
            // the bottom; the first k - covered are left to the unblocked code.
            lastStart = (k - crossover - 1) / blockSize * blockSize;
            // With k = 100, crossover 10 and blockSize 32, lastStart is 89 / 32 * 32 = 64 and
            // covered is 96, so i runs 69, 37, 5 and 4 reflectors go to the unblocked call.
            covered = Math.Min(k, lastStart + blockSize);
            for (i = k - covered + lastStart + 1; i >= k - covered + 1; i -= blockSize)
            {
                width = Math.Min(k - i + 1, blockSize);
                denseAssembler.Factorize(m - k + i + width - 1, n - k + i + width - 1, ref a, aOffset, lda, ref tau, i + tauShift, ref work, workOffset, ref innerInfo);
                if (m - k + i > 1)
                {
                    // The triangular factor fills the top width rows of an ldWork by blockSize
                    // area of work; the reflector application uses the rows from work(width + 1)
                    // down as scratch.
                    faceCollector.FormTriangularFactor(BinderNames.itd(-100407284), BinderNames.itd(-100406994), n - k + i + width - 1, width, ref a, m - k + i + lda + aShift, lda, tau, i + tauShift, ref work, workOffset, ldWork);
                    boundaryEnforcer.ApplyBlockReflector(BinderNames.itd(-100406620), BinderNames.itd(-100406294), BinderNames.itd(-100407284), BinderNames.itd(-100406994), m - k + i - 1, n - k + i + width - 1, width, a, m - k + i + lda + aShift, lda, work, workOffset, ldWork, ref a, aOffset, lda, ref work, width + 1 + workShift, ldWork);
                }
            }
            // After the loop i is one step past the last panel, so these come to m - covered and n
            // - covered, which is m - 96 and n - 96 in the example.
            rows = m - k + i + blockSize - 1;
            columns = n - k + i + blockSize - 1;
        }
        if (rows > 0 && columns > 0)
        {
            denseAssembler.Factorize(rows, columns, ref a, aOffset, lda, ref tau, tauOffset, ref work, workOffset, ref innerInfo);
        }
        // workNeeded still holds m * blockSize from before any shrinking.
        work[1 + workShift] = workNeeded;
    }
}
