using System;

/// <summary>
/// Triangular matrix-vector product on column-major storage.
/// </summary>
internal sealed class BlockPartitioner
{
    private ConnectivityMap connectivityMap;
    private ErrorReporter errorReporter;

    public BlockPartitioner(ConnectivityMap connectivityMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.errorReporter = errorReporter;
    }

    public BlockPartitioner()
    {
        connectivityMap = new ConnectivityMap();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Overwrites x with A * x or A^T * x, where A is the upper or lower triangle of an n by n
    /// matrix, with its own diagonal or a unit one. x is strided; a negative step walks from the
    /// far end. Bad arguments are reported with their position.
    /// </summary>
    public void MultiplyTriangular(string uplo, string trans, string diag, int n, double[] a, int aOffset, int lda, ref double[] x, int xOffset, int incX)
    {
        int i, j, ix, jx, start;
        bool upper, noTrans, nonUnit;
        double temp;
        int info;
        int aShift = aOffset - 1 - lda;
        int xShift = xOffset - 1;

        // uplo, trans and diag are tested against the same codes as in SymmetricKernel and
        // BandedUpdater.
        upper = connectivityMap.Matches(uplo, BinderNames.itd(-100406473));
        noTrans = connectivityMap.Matches(trans, BinderNames.itd(-100406489));
        nonUnit = connectivityMap.Matches(diag, BinderNames.itd(-100406489));
        info = 0;
        if (!upper && !connectivityMap.Matches(uplo, BinderNames.itd(-100406465)))
        {
            info = 1;
        }
        else if (!noTrans && !connectivityMap.Matches(trans, BinderNames.itd(-100406757)) && !connectivityMap.Matches(trans, BinderNames.itd(-100406781)))
        {
            info = 2;
        }
        else if (!nonUnit && !connectivityMap.Matches(diag, BinderNames.itd(-100406473)))
        {
            info = 3;
        }
        else if (n < 0)
        {
            info = 4;
        }
        else if (lda < Math.Max(1, n))
        {
            info = 6;
        }
        else if (incX == 0)
        {
            info = 8;
        }
        if (info != 0)
        {
            errorReporter.LogError("DTRMV ", info);
            return;
        }

        if (n == 0)
        {
            return;
        }
        start = incX > 0 ? 1 : 1 - (n - 1) * incX;

        if (noTrans == upper)
        {
            // A * x with A upper, or A^T * x with A lower: each entry depends only on the entries
            // after it, so the walk goes forward.
            jx = start;
            for (j = 1; j <= n; j++)
            {
                if (noTrans)
                {
                    // Column j of A adds x(j) into the entries above the diagonal.
                    if (x[jx + xShift] != 0d)
                    {
                        temp = x[jx + xShift];
                        ix = start;
                        for (i = 1; i <= j - 1; i++)
                        {
                            x[ix + xShift] += temp * a[i + j * lda + aShift];
                            ix += incX;
                        }
                        if (nonUnit)
                        {
                            x[jx + xShift] *= a[j + j * lda + aShift];
                        }
                    }
                }
                else
                {
                    // Entry j is column j of A (below the diagonal) times x.
                    temp = x[jx + xShift];
                    if (nonUnit)
                    {
                        temp *= a[j + j * lda + aShift];
                    }
                    ix = jx;
                    for (i = j + 1; i <= n; i++)
                    {
                        ix += incX;
                        temp += a[i + j * lda + aShift] * x[ix + xShift];
                    }
                    x[jx + xShift] = temp;
                }
                jx += incX;
            }
            return;
        }

        // A * x with A lower, or A^T * x with A upper: the walk goes backward.
        jx = start + (n - 1) * incX;
        for (j = n; j >= 1; j--)
        {
            if (noTrans)
            {
                if (x[jx + xShift] != 0d)
                {
                    temp = x[jx + xShift];
                    ix = start + (n - 1) * incX;
                    for (i = n; i >= j + 1; i--)
                    {
                        x[ix + xShift] += temp * a[i + j * lda + aShift];
                        ix -= incX;
                    }
                    if (nonUnit)
                    {
                        x[jx + xShift] *= a[j + j * lda + aShift];
                    }
                }
            }
            else
            {
                temp = x[jx + xShift];
                if (nonUnit)
                {
                    temp *= a[j + j * lda + aShift];
                }
                ix = jx;
                for (i = j - 1; i >= 1; i--)
                {
                    ix -= incX;
                    temp += a[i + j * lda + aShift] * x[ix + xShift];
                }
                x[jx + xShift] = temp;
            }
            jx -= incX;
        }
    }
}
