using System;

/// <summary>
/// Blocked multiplication of a matrix by the orthogonal factor of a QL factorization.
/// </summary>
internal sealed class QlMultiplier
{
    private ConnectivityMap connectivityMap;
    private BlockSizer blockSizer;
    private BoundaryEnforcer boundaryEnforcer;
    private FaceCollector faceCollector;
    private QlReflectorApplier unblocked;
    private ErrorReporter errorReporter;
    /// <summary>
    /// Triangular factor with leading dimension 65 for up to 64 reflectors: 65 * 64 = 4160.
    /// </summary>
    private double[] triangularFactor = new double[4160];

    public QlMultiplier(ConnectivityMap connectivityMap, BlockSizer blockSizer, BoundaryEnforcer boundaryEnforcer, FaceCollector faceCollector, QlReflectorApplier unblocked, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.blockSizer = blockSizer;
        this.boundaryEnforcer = boundaryEnforcer;
        this.faceCollector = faceCollector;
        this.unblocked = unblocked;
        this.errorReporter = errorReporter;
    }

    public QlMultiplier()
    {
        connectivityMap = new ConnectivityMap();
        blockSizer = new BlockSizer();
        boundaryEnforcer = new BoundaryEnforcer();
        faceCollector = new FaceCollector();
        unblocked = new QlReflectorApplier();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Overwrites the m by n matrix C with Q * C, Q^T * C, C * Q or C * Q^T like QlReflectorApplier.Multiply, for
    /// Q = H(k) ... H(1) stored in the columns of a, in blocks of reflectors when the block size
    /// allows. work[1] returns the optimal lwork; lwork = -1 only asks for it.
    /// </summary>
    public void MultiplyBlocked(string side, string trans, int m, int n, int k, ref double[] a, int aOffset, int lda, double[] tau, int tauOffset, ref double[] c, int cOffset, int ldc, ref double[] work, int workOffset, int lwork, ref int info)
    {
        int i, first, last, step, order, workRows, blockSize, minBlock, width, optimalWork;
        int rowCount, columnCount;
        int innerInfo = 0;
        bool left, noTranspose, query;
        int aShift = aOffset - 1 - lda;
        int tauShift = tauOffset - 1;
        int workShift = workOffset - 1;

        info = 0;
        left = connectivityMap.Matches(side, BinderNames.itd(-100406465));
        noTranspose = connectivityMap.Matches(trans, BinderNames.itd(-100406489));
        query = lwork == -1;
        // order is the dimension the reflectors act on; workRows is the other one.
        order = left ? m : n;
        workRows = left ? n : m;
        if (!left && !connectivityMap.Matches(side, BinderNames.itd(-100406364)))
        {
            info = -1;
        }
        else if (!noTranspose && !connectivityMap.Matches(trans, BinderNames.itd(-100406757)))
        {
            info = -2;
        }
        else if (m < 0)
        {
            info = -3;
        }
        else if (n < 0)
        {
            info = -4;
        }
        else if (k < 0 || k > order)
        {
            info = -5;
        }
        else if (lda < Math.Max(1, order))
        {
            info = -7;
        }
        else if (ldc < Math.Max(1, m))
        {
            info = -10;
        }
        else if (lwork < Math.Max(1, workRows) && !query)
        {
            info = -12;
        }
        blockSize = 0;
        optimalWork = 0;
        if (info == 0)
        {
            // The block size is capped at 64 so the factor fits triangularFactor.
            blockSize = Math.Min(64, blockSizer.GetBlockSize(1, "DORMQL", side + trans, m, n, k, -1));
            optimalWork = Math.Max(1, workRows) * blockSize;
            work[1 + workShift] = optimalWork;
        }
        if (info != 0)
        {
            errorReporter.LogError("DORMQL", -info);
            return;
        }
        if (query)
        {
            return;
        }
        if (m == 0 || n == 0 || k == 0)
        {
            work[1 + workShift] = 1d;
            return;
        }

        minBlock = 2;
        if (blockSize > 1 && blockSize < k && lwork < workRows * blockSize)
        {
            blockSize = lwork / workRows;
            minBlock = Math.Max(2, blockSizer.GetBlockSize(2, "DORMQL", side + trans, m, n, k, -1));
        }
        if (blockSize < minBlock || blockSize >= k)
        {
            unblocked.Multiply(side, trans, m, n, k, ref a, aOffset, lda, tau, tauOffset, ref c, cOffset, ldc, ref work, workOffset, ref innerInfo);
        }
        else
        {
            // Q * C and C * Q^T take the blocks forward, the other two backward.
            if (left && noTranspose || !left && !noTranspose)
            {
                first = 1;
                last = k;
                step = blockSize;
            }
            else
            {
                first = (k - 1) / blockSize * blockSize + 1;
                last = 1;
                step = -blockSize;
            }
            rowCount = m;
            columnCount = n;
            for (i = first; step > 0 ? i <= last : i >= last; i += step)
            {
                // Block H(i+width-1) ... H(i) touches the first order - k + i + width - 1 rows
                // (left) or columns of C.
                width = Math.Min(blockSize, k - i + 1);
                faceCollector.FormTriangularFactor(BinderNames.itd(-100407284), BinderNames.itd(-100406591), order - k + i + width - 1, width, ref a, 1 + i * lda + aShift, lda, tau, i + tauShift, ref triangularFactor, 0, 65);
                if (left)
                {
                    rowCount = m - k + i + width - 1;
                }
                else
                {
                    columnCount = n - k + i + width - 1;
                }
                boundaryEnforcer.ApplyBlockReflector(side, trans, BinderNames.itd(-100407284), BinderNames.itd(-100406591), rowCount, columnCount, width, a, 1 + i * lda + aShift, lda, triangularFactor, 0, 65, ref c, cOffset, ldc, ref work, workOffset, workRows);
            }
        }
        work[1 + workShift] = optimalWork;
    }
}
