using System;

/// <summary>
/// Generates a vector of plane rotations.
/// </summary>
internal sealed class RowSelector
{
    public RowSelector()
    {
    }

    /// <summary>
    /// For each of count pairs (f, g) taken from x and y, finds c and s with [c s; -s c] * [f; g]
    /// = [r; 0]. r replaces f in x, s replaces g in y and c goes to cosines.
    /// </summary>
    public void GenerateRotations(int count, ref double[] x, int xOffset, int incX, ref double[] y, int yOffset, int incY, ref double[] cosines, int cosinesOffset, int incC)
    {
        int index, xIndex, yIndex, cIndex;
        double f, g, t, root;

        xIndex = xOffset;
        yIndex = yOffset;
        cIndex = cosinesOffset;
        for (index = 1; index <= count; index++)
        {
            f = x[xIndex];
            g = y[yIndex];
            if (g == 0d)
            {
                cosines[cIndex] = 1d;
            }
            else if (f == 0d)
            {
                cosines[cIndex] = 0d;
                y[yIndex] = 1d;
                x[xIndex] = g;
            }
            else if (Math.Abs(f) > Math.Abs(g))
            {
                // Dividing by the larger component keeps t at most 1 in magnitude.
                t = g / f;
                root = Math.Sqrt(1d + t * t);
                cosines[cIndex] = 1d / root;
                y[yIndex] = t * cosines[cIndex];
                x[xIndex] = f * root;
            }
            else
            {
                t = f / g;
                root = Math.Sqrt(1d + t * t);
                y[yIndex] = 1d / root;
                cosines[cIndex] = t * y[yIndex];
                x[xIndex] = g * root;
            }
            xIndex += incX;
            yIndex += incY;
            cIndex += incC;
        }
    }
}
