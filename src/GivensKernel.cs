using System;

/// <summary>
/// Symmetric rank-2k update on column-major storage.
/// </summary>
internal sealed class GivensKernel
{
    private ConnectivityMap connectivityMap;
    private ErrorReporter errorReporter;

    public GivensKernel(ConnectivityMap connectivityMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.errorReporter = errorReporter;
    }

    public GivensKernel()
    {
        connectivityMap = new ConnectivityMap();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Forms C = alpha * A * B^T + alpha * B * A^T + beta * C with A and B n by k, or, with
    /// trans set, C = alpha * A^T * B + alpha * B^T * A + beta * C with A and B k by n. Only the
    /// upper or lower triangle of the symmetric n by n matrix C is read and written. Bad
    /// arguments are reported with their position.
    /// </summary>
    public void MultiplyUpdate(string uplo, string trans, int n, int k, double alpha, double[] a, int aOffset, int lda, double[] b, int bOffset, int ldb, double beta, ref double[] c, int cOffset, int ldc)
    {
        int i, j, l, first, last, rowsA;
        bool upper, noTrans;
        double temp1, temp2;
        int info;
        int aShift = aOffset - 1 - lda;
        int bShift = bOffset - 1 - ldb;
        int cShift = cOffset - 1 - ldc;

        // The flags are tested against the same codes as in BlockPartitioner.
        upper = connectivityMap.Matches(uplo, BinderNames.itd(-100406473));
        noTrans = connectivityMap.Matches(trans, BinderNames.itd(-100406489));
        rowsA = noTrans ? n : k;
        info = 0;
        if (!upper && !connectivityMap.Matches(uplo, BinderNames.itd(-100406465)))
        {
            info = 1;
        }
        else if (!noTrans && !connectivityMap.Matches(trans, BinderNames.itd(-100406757)) && !connectivityMap.Matches(trans, BinderNames.itd(-100406781)))
        {
            info = 2;
        }
        else if (n < 0)
        {
            info = 3;
        }
        else if (k < 0)
        {
            info = 4;
        }
        else if (lda < Math.Max(1, rowsA))
        {
            info = 7;
        }
        else if (ldb < Math.Max(1, rowsA))
        {
            info = 9;
        }
        else if (ldc < Math.Max(1, n))
        {
            info = 12;
        }
        if (info != 0)
        {
            errorReporter.LogError("DSYR2K", info);
            return;
        }

        if (n == 0 || ((alpha == 0d || k == 0) && beta == 1d))
        {
            return;
        }

        for (j = 1; j <= n; j++)
        {
            // Rows 1..j of column j in the upper triangle, rows j..n in the lower.
            first = upper ? 1 : j;
            last = upper ? j : n;
            if (alpha == 0d || noTrans)
            {
                if (beta != 1d)
                {
                    for (i = first; i <= last; i++)
                    {
                        c[i + j * ldc + cShift] = beta == 0d ? 0d : beta * c[i + j * ldc + cShift];
                    }
                }
                if (alpha == 0d)
                {
                    continue;
                }
                for (l = 1; l <= k; l++)
                {
                    if (a[j + l * lda + aShift] != 0d || b[j + l * ldb + bShift] != 0d)
                    {
                        temp1 = alpha * b[j + l * ldb + bShift];
                        temp2 = alpha * a[j + l * lda + aShift];
                        for (i = first; i <= last; i++)
                        {
                            c[i + j * ldc + cShift] += a[i + l * lda + aShift] * temp1 + b[i + l * ldb + bShift] * temp2;
                        }
                    }
                }
                continue;
            }
            for (i = first; i <= last; i++)
            {
                temp1 = 0d;
                temp2 = 0d;
                for (l = 1; l <= k; l++)
                {
                    temp1 += a[l + i * lda + aShift] * b[l + j * ldb + bShift];
                    temp2 += b[l + i * ldb + bShift] * a[l + j * lda + aShift];
                }
                c[i + j * ldc + cShift] = (beta == 0d ? 0d : beta * c[i + j * ldc + cShift]) + alpha * temp1 + alpha * temp2;
            }
        }
    }
}
