using System;

/// <summary>
/// Solves a triangular system after checking it for singularity.
/// </summary>
internal sealed class SweepRunnerBase
{
    private ConnectivityMap connectivityMap;
    private BoundaryMap boundaryMap;
    private ErrorReporter errorReporter;

    public SweepRunnerBase(ConnectivityMap connectivityMap, BoundaryMap boundaryMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.boundaryMap = boundaryMap;
        this.errorReporter = errorReporter;
    }

    public SweepRunnerBase()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        connectivityMap = map;
        boundaryMap = new BoundaryMap(map, reporter);
        errorReporter = reporter;
    }

    /// <summary>
    /// Overwrites the n by nrhs matrix B with the solution of A * X = B or A^T * X = B, where A
    /// is the upper or lower triangle of a with its own diagonal or a unit one. info is 0, minus
    /// the position of a bad argument, or i when A(i, i) is zero, in which case B is left as it
    /// was.
    /// </summary>
    public void SolveTriangularSystem(string uplo, string trans, string diag, int n, int nrhs, double[] a, int aOffset, int lda, ref double[] b, int bOffset, int ldb, ref int info)
    {
        bool nonUnit;
        int aShift = aOffset - 1 - lda;

        // The flags are tested against the same codes as in BlockPartitioner.
        info = 0;
        nonUnit = connectivityMap.Matches(diag, BinderNames.itd(-100406489));
        if (!connectivityMap.Matches(uplo, BinderNames.itd(-100406473)) && !connectivityMap.Matches(uplo, BinderNames.itd(-100406465)))
        {
            info = -1;
        }
        else if (!connectivityMap.Matches(trans, BinderNames.itd(-100406489)) && !connectivityMap.Matches(trans, BinderNames.itd(-100406757)) && !connectivityMap.Matches(trans, BinderNames.itd(-100406781)))
        {
            info = -2;
        }
        else if (!nonUnit && !connectivityMap.Matches(diag, BinderNames.itd(-100406473)))
        {
            info = -3;
        }
        else if (n < 0)
        {
            info = -4;
        }
        else if (nrhs < 0)
        {
            info = -5;
        }
        else if (lda < Math.Max(1, n))
        {
            info = -7;
        }
        else if (ldb < Math.Max(1, n))
        {
            info = -9;
        }
        if (info != 0)
        {
            errorReporter.LogError("DTRTRS", -info);
            return;
        }

        if (n == 0)
        {
            return;
        }

        if (nonUnit)
        {
            for (info = 1; info <= n; info++)
            {
                if (a[info + info * lda + aShift] == 0d)
                {
                    return;
                }
            }
        }
        info = 0;

        boundaryMap.SolveTriangularMatrix(BinderNames.itd(-100406731), uplo, trans, diag, n, nrhs, 1d, a, aOffset, lda, ref b, bOffset, ldb);
    }
}
