using System;

/// <summary>
/// Triangular solve with many right-hand sides on column-major storage.
/// </summary>
internal sealed class BoundaryMap
{
    private ConnectivityMap connectivityMap;
    private ErrorReporter errorReporter;

    public BoundaryMap(ConnectivityMap connectivityMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.errorReporter = errorReporter;
    }

    public BoundaryMap()
    {
        connectivityMap = new ConnectivityMap();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Overwrites the m by n matrix B with X solving op(A) * X = alpha * B (side left) or
    /// X * op(A) = alpha * B (side right). A is the upper or lower triangle of a square matrix,
    /// with its own diagonal or a unit one, and op is A itself or its transpose. No test for a
    /// zero diagonal is made. Bad arguments are reported with their position.
    /// </summary>
    public void SolveTriangularMatrix(string side, string uplo, string transA, string diag, int m, int n, double alpha, double[] a, int aOffset, int lda, ref double[] b, int bOffset, int ldb)
    {
        int i, j, k;
        bool left, upper, noTrans, nonUnit;
        double temp;
        int info;
        int aShift = aOffset - 1 - lda;
        int bShift = bOffset - 1 - ldb;

        // The flags are tested against the same codes as in DiagonalAssembler.
        left = connectivityMap.Matches(side, BinderNames.itd(-100406465));
        upper = connectivityMap.Matches(uplo, BinderNames.itd(-100406473));
        noTrans = connectivityMap.Matches(transA, BinderNames.itd(-100406489));
        nonUnit = connectivityMap.Matches(diag, BinderNames.itd(-100406489));
        info = 0;
        if (!left && !connectivityMap.Matches(side, BinderNames.itd(-100406364)))
        {
            info = 1;
        }
        else if (!upper && !connectivityMap.Matches(uplo, BinderNames.itd(-100406465)))
        {
            info = 2;
        }
        else if (!noTrans && !connectivityMap.Matches(transA, BinderNames.itd(-100406757)) && !connectivityMap.Matches(transA, BinderNames.itd(-100406781)))
        {
            info = 3;
        }
        else if (!nonUnit && !connectivityMap.Matches(diag, BinderNames.itd(-100406473)))
        {
            info = 4;
        }
        else if (m < 0)
        {
            info = 5;
        }
        else if (n < 0)
        {
            info = 6;
        }
        else if (lda < Math.Max(1, left ? m : n))
        {
            info = 9;
        }
        else if (ldb < Math.Max(1, m))
        {
            info = 11;
        }
        if (info != 0)
        {
            errorReporter.LogError("DTRSM ", info);
            return;
        }

        if (m == 0 || n == 0)
        {
            return;
        }
        if (alpha == 0d)
        {
            for (j = 1; j <= n; j++)
            {
                for (i = 1; i <= m; i++)
                {
                    b[i + j * ldb + bShift] = 0d;
                }
            }
            return;
        }

        if (left)
        {
            for (j = 1; j <= n; j++)
            {
                if (noTrans)
                {
                    // Column substitution: backward for upper, forward for lower.
                    if (alpha != 1d)
                    {
                        for (i = 1; i <= m; i++)
                        {
                            b[i + j * ldb + bShift] *= alpha;
                        }
                    }
                    for (int step = 1; step <= m; step++)
                    {
                        k = upper ? m + 1 - step : step;
                        if (b[k + j * ldb + bShift] != 0d)
                        {
                            if (nonUnit)
                            {
                                b[k + j * ldb + bShift] /= a[k + k * lda + aShift];
                            }
                            for (i = upper ? 1 : k + 1; i <= (upper ? k - 1 : m); i++)
                            {
                                b[i + j * ldb + bShift] -= b[k + j * ldb + bShift] * a[i + k * lda + aShift];
                            }
                        }
                    }
                }
                else
                {
                    // Row substitution with A^T: forward for upper, backward for lower.
                    for (int step = 1; step <= m; step++)
                    {
                        i = upper ? step : m + 1 - step;
                        temp = alpha * b[i + j * ldb + bShift];
                        for (k = upper ? 1 : i + 1; k <= (upper ? i - 1 : m); k++)
                        {
                            temp -= a[k + i * lda + aShift] * b[k + j * ldb + bShift];
                        }
                        if (nonUnit)
                        {
                            temp /= a[i + i * lda + aShift];
                        }
                        b[i + j * ldb + bShift] = temp;
                    }
                }
            }
            return;
        }

        if (noTrans)
        {
            // X * A = alpha * B: column j of X needs columns 1..j-1 (upper) or j+1..n (lower).
            for (int step = 1; step <= n; step++)
            {
                j = upper ? step : n + 1 - step;
                if (alpha != 1d)
                {
                    for (i = 1; i <= m; i++)
                    {
                        b[i + j * ldb + bShift] *= alpha;
                    }
                }
                for (k = upper ? 1 : j + 1; k <= (upper ? j - 1 : n); k++)
                {
                    if (a[k + j * lda + aShift] != 0d)
                    {
                        for (i = 1; i <= m; i++)
                        {
                            b[i + j * ldb + bShift] -= a[k + j * lda + aShift] * b[i + k * ldb + bShift];
                        }
                    }
                }
                if (nonUnit)
                {
                    temp = 1d / a[j + j * lda + aShift];
                    for (i = 1; i <= m; i++)
                    {
                        b[i + j * ldb + bShift] *= temp;
                    }
                }
            }
            return;
        }

        // X * A^T = alpha * B: column k of X is final first, then removed from the columns that
        // still need it.
        for (int step = 1; step <= n; step++)
        {
            k = upper ? n + 1 - step : step;
            if (nonUnit)
            {
                temp = 1d / a[k + k * lda + aShift];
                for (i = 1; i <= m; i++)
                {
                    b[i + k * ldb + bShift] *= temp;
                }
            }
            for (j = upper ? 1 : k + 1; j <= (upper ? k - 1 : n); j++)
            {
                if (a[j + k * lda + aShift] != 0d)
                {
                    temp = a[j + k * lda + aShift];
                    for (i = 1; i <= m; i++)
                    {
                        b[i + j * ldb + bShift] -= temp * b[i + k * ldb + bShift];
                    }
                }
            }
            if (alpha != 1d)
            {
                for (i = 1; i <= m; i++)
                {
                    b[i + k * ldb + bShift] *= alpha;
                }
            }
        }
    }
}
