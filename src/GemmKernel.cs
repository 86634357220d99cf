using System;

/// <summary>
/// General matrix-matrix product on column-major storage.
/// </summary>
internal sealed class GemmKernel
{
    private ConnectivityMap connectivityMap;
    private ErrorReporter errorReporter;

    public GemmKernel(ConnectivityMap connectivityMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.errorReporter = errorReporter;
    }

    public GemmKernel()
    {
        connectivityMap = new ConnectivityMap();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Forms C = alpha * op(A) * op(B) + beta * C, where op(A) is m by k, op(B) is k by n and C is
    /// m by n. transA and transB pick op as the matrix itself or its transpose. Bad arguments are
    /// reported with their position, and C is left untouched.
    /// </summary>
    public void Multiply(string transA, string transB, int m, int n, int k, double alpha, double[] a, int aOffset, int lda, double[] b, int bOffset, int ldb, double beta, ref double[] c, int cOffset, int ldc)
    {
        int row, column, inner;
        int rowsA, rowsB;
        bool noTransA, noTransB;
        double temp;
        int info;
        int aShift = aOffset - 1 - lda;
        int bShift = bOffset - 1 - ldb;
        int cShift = cOffset - 1 - ldc;

        // The trans flags are tested against the same three codes as in BandedUpdater.
        noTransA = connectivityMap.Matches(transA, BinderNames.itd(-100406489));
        noTransB = connectivityMap.Matches(transB, BinderNames.itd(-100406489));
        rowsA = noTransA ? m : k;
        rowsB = noTransB ? k : n;

        info = 0;
        if (!noTransA && !connectivityMap.Matches(transA, BinderNames.itd(-100406781)) && !connectivityMap.Matches(transA, BinderNames.itd(-100406757)))
        {
            info = 1;
        }
        else if (!noTransB && !connectivityMap.Matches(transB, BinderNames.itd(-100406781)) && !connectivityMap.Matches(transB, BinderNames.itd(-100406757)))
        {
            info = 2;
        }
        else if (m < 0)
        {
            info = 3;
        }
        else if (n < 0)
        {
            info = 4;
        }
        else if (k < 0)
        {
            info = 5;
        }
        else if (lda < Math.Max(1, rowsA))
        {
            info = 8;
        }
        else if (ldb < Math.Max(1, rowsB))
        {
            info = 10;
        }
        else if (ldc < Math.Max(1, m))
        {
            info = 13;
        }
        if (info != 0)
        {
            errorReporter.LogError("DGEMM ", info);
            return;
        }

        if (m == 0 || n == 0 || ((alpha == 0d || k == 0) && beta == 1d))
        {
            return;
        }

        // With alpha zero only the scaling of C remains.
        if (alpha == 0d)
        {
            for (column = 1; column <= n; column++)
            {
                for (row = 1; row <= m; row++)
                {
                    c[row + column * ldc + cShift] = beta == 0d ? 0d : beta * c[row + column * ldc + cShift];
                }
            }
            return;
        }

        for (column = 1; column <= n; column++)
        {
            if (noTransA)
            {
                // C(:, j) gets beta * C(:, j) plus the columns of A weighted by op(B)(:, j).
                if (beta == 0d)
                {
                    for (row = 1; row <= m; row++)
                    {
                        c[row + column * ldc + cShift] = 0d;
                    }
                }
                else if (beta != 1d)
                {
                    for (row = 1; row <= m; row++)
                    {
                        c[row + column * ldc + cShift] *= beta;
                    }
                }
                for (inner = 1; inner <= k; inner++)
                {
                    temp = alpha * (noTransB ? b[inner + column * ldb + bShift] : b[column + inner * ldb + bShift]);
                    if (temp != 0d)
                    {
                        for (row = 1; row <= m; row++)
                        {
                            c[row + column * ldc + cShift] += temp * a[row + inner * lda + aShift];
                        }
                    }
                }
            }
            else
            {
                // Each entry is a dot product of a column of A with op(B)(:, j).
                for (row = 1; row <= m; row++)
                {
                    temp = 0d;
                    for (inner = 1; inner <= k; inner++)
                    {
                        temp += a[inner + row * lda + aShift] * (noTransB ? b[inner + column * ldb + bShift] : b[column + inner * ldb + bShift]);
                    }
                    c[row + column * ldc + cShift] = beta == 0d ? alpha * temp : alpha * temp + beta * c[row + column * ldc + cShift];
                }
            }
        }
    }
}
