using System;

/// <summary>
/// Blocked QR factorization of a general matrix.
/// </summary>
internal sealed class MeshAssembler
{
    private ProductSolver productSolver;
    private BoundaryEnforcer boundaryEnforcer;
    private FaceCollector faceCollector;
    private ErrorReporter errorReporter;
    private BlockSizer blockSizer;

    public MeshAssembler(ProductSolver productSolver, BoundaryEnforcer boundaryEnforcer, FaceCollector faceCollector, ErrorReporter errorReporter, BlockSizer blockSizer)
    {
        this.productSolver = productSolver;
        this.boundaryEnforcer = boundaryEnforcer;
        this.faceCollector = faceCollector;
        this.errorReporter = errorReporter;
        this.blockSizer = blockSizer;
    }

    public MeshAssembler()
    {
        productSolver = new ProductSolver();
        boundaryEnforcer = new BoundaryEnforcer();
        faceCollector = new FaceCollector();
        errorReporter = new ErrorReporter();
        blockSizer = new BlockSizer();
    }

    /// <summary>
    /// Factors the m by n matrix A as Q * R, stored as ProductSolver.Factorize leaves it. Panels
    /// of block size columns are factored unblocked and their block reflector is applied to the
    /// columns right of them. work[1] returns the optimal lwork; lwork = -1 only asks for it.
    /// </summary>
    public void FactorizeBlocked(int m, int n, ref double[] a, int aOffset, int lda, ref double[] tau, int tauOffset, ref double[] work, int workOffset, int lwork, ref int info)
    {
        int i, k, blockSize, minBlock, crossover, ldWork, width, workNeeded;
        int innerInfo = 0;
        bool query;
        int aShift = aOffset - 1 - lda;
        int tauShift = tauOffset - 1;
        int workShift = workOffset - 1;

        info = 0;
        blockSize = blockSizer.GetBlockSize(1, "DGEQRF", " ", m, n, -1, -1);
        work[1 + workShift] = n * blockSize;
        query = lwork == -1;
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
        else if (lwork < Math.Max(1, n) && !query)
        {
            info = -7;
        }
        if (info != 0)
        {
            errorReporter.LogError("DGEQRF", -info);
            return;
        }
        if (query)
        {
            return;
        }
        k = Math.Min(m, n);
        if (k == 0)
        {
            work[1 + workShift] = 1d;
            return;
        }

        // Blocks run only while more than crossover columns remain; a short workspace shrinks
        // the block, and below minBlock the unblocked code takes over.
        minBlock = 2;
        crossover = 0;
        workNeeded = n;
        ldWork = n;
        if (blockSize > 1 && blockSize < k)
        {
            crossover = Math.Max(0, blockSizer.GetBlockSize(3, "DGEQRF", " ", m, n, -1, -1));
            if (crossover < k)
            {
                workNeeded = ldWork * blockSize;
                if (lwork < workNeeded)
                {
                    blockSize = lwork / ldWork;
                    minBlock = Math.Max(2, blockSizer.GetBlockSize(2, "DGEQRF", " ", m, n, -1, -1));
                }
            }
        }
        i = 1;
        if (blockSize >= minBlock && blockSize < k && crossover < k)
        {
            for (i = 1; i <= k - crossover; i += blockSize)
            {
                width = Math.Min(k - i + 1, blockSize);
                productSolver.Factorize(m - i + 1, width, ref a, i + i * lda + aShift, lda, ref tau, i + tauShift, ref work, workOffset, ref innerInfo);
                if (i + width <= n)
                {
                    // T goes in the first width rows of work, the update's scratch below it.
                    faceCollector.FormTriangularFactor(BinderNames.itd(-100406569), BinderNames.itd(-100406591), m - i + 1, width, ref a, i + i * lda + aShift, lda, tau, i + tauShift, ref work, workOffset, ldWork);
                    boundaryEnforcer.ApplyBlockReflector(BinderNames.itd(-100406731), BinderNames.itd(-100406701), BinderNames.itd(-100406569), BinderNames.itd(-100406591), m - i + 1, n - i - width + 1, width, a, i + i * lda + aShift, lda, work, workOffset, ldWork, ref a, i + (i + width) * lda + aShift, lda, ref work, width + 1 + workShift, ldWork);
                }
            }
        }
        if (i <= k)
        {
            productSolver.Factorize(m - i + 1, n - i + 1, ref a, i + i * lda + aShift, lda, ref tau, i + tauShift, ref work, workOffset, ref innerInfo);
        }
        work[1 + workShift] = workNeeded;
    }
}
