using System;

/// <summary>
/// Generalized RQ factorization of a matrix pair: A = R * Q and B = Z * T * Q.
/// </summary>
internal sealed class MeshSolverPipeline
{
    private MeshAssembler meshAssembler;
    private DenseSolver denseSolver;
    private BlockProcessor blockProcessor;
    private ErrorReporter errorReporter;
    private BlockSizer blockSizer;

    public MeshSolverPipeline(MeshAssembler meshAssembler, DenseSolver denseSolver, BlockProcessor blockProcessor, ErrorReporter errorReporter, BlockSizer blockSizer)
    {
        this.meshAssembler = meshAssembler;
        this.denseSolver = denseSolver;
        this.blockProcessor = blockProcessor;
        this.errorReporter = errorReporter;
        this.blockSizer = blockSizer;
    }

    public MeshSolverPipeline()
    {
        meshAssembler = new MeshAssembler();
        denseSolver = new DenseSolver();
        blockProcessor = new BlockProcessor();
        errorReporter = new ErrorReporter();
        blockSizer = new BlockSizer();
    }

    /// <summary>
    /// Factors the m by n matrix A as R * Q (DenseSolver.Factorize), applies Q^T to the p by n
    /// matrix B from the right and factors the result as Z * T (MeshAssembler.FactorizeBlocked). The
    /// reflector scalars go to tauA and tauB. work[1] returns the optimal lwork; lwork = -1 only
    /// asks for it.
    /// </summary>
    public void ExecuteMeshing(int m, int p, int n, ref double[] a, int aOffset, int lda, ref double[] tauA, int tauAOffset, ref double[] b, int bOffset, int ldb, ref double[] tauB, int tauBOffset, ref double[] work, int workOffset, int lwork, ref int info)
    {
        int blockSize, optimalWork;
        bool query;
        int aShift = aOffset - 1 - lda;
        int workShift = workOffset - 1;

        info = 0;
        blockSize = Math.Max(blockSizer.GetBlockSize(1, "DGERQF", " ", m, n, -1, -1), Math.Max(blockSizer.GetBlockSize(1, "DGEQRF", " ", p, n, -1, -1), blockSizer.GetBlockSize(1, "DORMRQ", " ", m, n, p, -1)));
        work[1 + workShift] = Math.Max(n, Math.Max(m, p)) * blockSize;
        query = lwork == -1;
        if (m < 0)
        {
            info = -1;
        }
        else if (p < 0)
        {
            info = -2;
        }
        else if (n < 0)
        {
            info = -3;
        }
        else if (lda < Math.Max(1, m))
        {
            info = -5;
        }
        else if (ldb < Math.Max(1, p))
        {
            info = -8;
        }
        else if (lwork < Math.Max(1, Math.Max(m, Math.Max(p, n))) && !query)
        {
            info = -11;
        }
        if (info != 0)
        {
            errorReporter.LogError("DGGRQF", -info);
            return;
        }
        if (query)
        {
            return;
        }

        denseSolver.Factorize(m, n, ref a, aOffset, lda, ref tauA, tauAOffset, ref work, workOffset, lwork, ref info);
        optimalWork = (int)work[1 + workShift];
        // B = B * Q^T, with the reflectors in the last min(m, n) rows of A.
        blockProcessor.ProcessBlock(BinderNames.itd(-100406620), BinderNames.itd(-100406701), p, n, Math.Min(m, n), ref a, Math.Max(1, m - n + 1) + lda + aShift, lda, tauA, tauAOffset, ref b, bOffset, ldb, ref work, workOffset, lwork, ref info);
        optimalWork = Math.Max(optimalWork, (int)work[1 + workShift]);
        meshAssembler.FactorizeBlocked(p, n, ref b, bOffset, ldb, ref tauB, tauBOffset, ref work, workOffset, lwork, ref info);
        work[1 + workShift] = Math.Max(optimalWork, (int)work[1 + workShift]);
    }
}
