using System;

/// <summary>
/// Exchanges two strided vectors.
/// </summary>
internal sealed class IntSequencer
{
    public IntSequencer()
    {
    }

    /// <summary>
    /// Swaps count elements of x and y, stepping by incX and incY. A negative step walks from the
    /// far end, and a nonpositive count does nothing. x and y may be the same array.
    /// </summary>
    public void SwapVectors(int count, ref double[] x, int xOffset, int incX, ref double[] y, int yOffset, int incY)
    {
        int index, xIndex, yIndex;
        double temp;
        int xShift = xOffset - 1;
        int yShift = yOffset - 1;

        if (count <= 0)
        {
            return;
        }
        xIndex = incX < 0 ? (-count + 1) * incX + 1 : 1;
        yIndex = incY < 0 ? (-count + 1) * incY + 1 : 1;
        for (index = 1; index <= count; index++)
        {
            temp = x[xIndex + xShift];
            x[xIndex + xShift] = y[yIndex + yShift];
            y[yIndex + yShift] = temp;
            xIndex += incX;
            yIndex += incY;
        }
    }
}
