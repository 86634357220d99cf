using System;

/// <summary>
/// General matrix-vector product on column-major storage.
/// </summary>
internal sealed class HessenbergKernel
{
    private ConnectivityMap connectivityMap;
    private ErrorReporter errorReporter;

    public HessenbergKernel(ConnectivityMap connectivityMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.errorReporter = errorReporter;
    }

    public HessenbergKernel()
    {
        connectivityMap = new ConnectivityMap();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Forms y = alpha * A * x + beta * y, or with A transposed, for the m by n matrix A. x and y
    /// are strided; a negative step walks from the far end. Bad arguments are reported with their
    /// position.
    /// </summary>
    public void dms(string trans, int m, int n, double alpha, double[] a, int aOffset, int lda, double[] x, int xOffset, int incX, double beta, ref double[] y, int yOffset, int incY)
    {
        int row, column, xIndex, yIndex, xStart, yStart;
        int lengthX, lengthY;
        bool noTrans;
        double temp;
        int info;
        int aShift = aOffset - 1 - lda;
        int xShift = xOffset - 1;
        int yShift = yOffset - 1;

        noTrans = connectivityMap.Matches(trans, BinderNames.itd(-100406489));
        info = 0;
        if (!noTrans && !connectivityMap.Matches(trans, BinderNames.itd(-100406757)) && !connectivityMap.Matches(trans, BinderNames.itd(-100406781)))
        {
            info = 1;
        }
        else if (m < 0)
        {
            info = 2;
        }
        else if (n < 0)
        {
            info = 3;
        }
        else if (lda < Math.Max(1, m))
        {
            info = 6;
        }
        else if (incX == 0)
        {
            info = 8;
        }
        else if (incY == 0)
        {
            info = 11;
        }
        if (info != 0)
        {
            errorReporter.LogError("DGEMV ", info);
            return;
        }

        if (m == 0 || n == 0 || (alpha == 0d && beta == 1d))
        {
            return;
        }

        // x has n entries and y has m, or the other way round for the transpose.
        lengthX = noTrans ? n : m;
        lengthY = noTrans ? m : n;
        xStart = incX > 0 ? 1 : 1 - (lengthX - 1) * incX;
        yStart = incY > 0 ? 1 : 1 - (lengthY - 1) * incY;

        // y = beta * y first; a zero beta clears y without reading it.
        if (beta != 1d)
        {
            yIndex = yStart;
            for (row = 1; row <= lengthY; row++)
            {
                y[yIndex + yShift] = beta == 0d ? 0d : beta * y[yIndex + yShift];
                yIndex += incY;
            }
        }
        if (alpha == 0d)
        {
            return;
        }

        if (noTrans)
        {
            xIndex = xStart;
            for (column = 1; column <= n; column++)
            {
                temp = alpha * x[xIndex + xShift];
                yIndex = yStart;
                for (row = 1; row <= m; row++)
                {
                    y[yIndex + yShift] += temp * a[row + column * lda + aShift];
                    yIndex += incY;
                }
                xIndex += incX;
            }
            return;
        }

        yIndex = yStart;
        for (column = 1; column <= n; column++)
        {
            temp = 0d;
            xIndex = xStart;
            for (row = 1; row <= m; row++)
            {
                temp += a[row + column * lda + aShift] * x[xIndex + xShift];
                xIndex += incX;
            }
            y[yIndex + yShift] += alpha * temp;
            yIndex += incY;
        }
    }
}
