using System;

/// <summary>
/// Applies a vector of plane rotations to pairs of elements.
/// </summary>
internal sealed class TimeSeriesStore
{
    public TimeSeriesStore()
    {
    }

    /// <summary>
    /// For each of count pairs (x, y), with c and s taken at stride incC, sets x to c * x + s * y
    /// and y to c * y - s * x.
    /// </summary>
    public void ApplyRotations(int count, ref double[] x, int xOffset, int incX, ref double[] y, int yOffset, int incY, double[] cosines, int cosinesOffset, double[] sines, int sinesOffset, int incC)
    {
        int index, xIndex, yIndex, cIndex;
        double xi, yi;

        xIndex = xOffset;
        yIndex = yOffset;
        cIndex = 0;
        for (index = 1; index <= count; index++)
        {
            xi = x[xIndex];
            yi = y[yIndex];
            x[xIndex] = cosines[cosinesOffset + cIndex] * xi + sines[sinesOffset + cIndex] * yi;
            y[yIndex] = cosines[cosinesOffset + cIndex] * yi - sines[sinesOffset + cIndex] * xi;
            xIndex += incX;
            yIndex += incY;
            cIndex += incC;
        }
    }
}
