using System;

/// <summary>
/// Applies plane rotations from both sides to a sequence of symmetric 2 by 2 matrices.
/// </summary>
internal sealed class DataFrame
{
    public DataFrame()
    {
    }

    /// <summary>
    /// For each of count matrices [[x, z], [z, y]], stored at stride incX in x, y and z, forms
    /// R * M * R^T with R = [[c, s], [-s, c]] taken at stride incC from cosines and sines.
    /// </summary>
    public void ApplyTwoSided(int count, ref double[] x, int xOffset, ref double[] y, int yOffset, ref double[] z, int zOffset, int incX, double[] cosines, int cosinesOffset, double[] sines, int sinesOffset, int incC)
    {
        int index, xIndex, cIndex;
        double xi, yi, zi, c, s, t1, t2, t3, t4, t5, t6;

        xIndex = 1;
        cIndex = 1;
        for (index = 1; index <= count; index++)
        {
            xi = x[xIndex + xOffset - 1];
            yi = y[xIndex + yOffset - 1];
            zi = z[xIndex + zOffset - 1];
            c = cosines[cIndex + cosinesOffset - 1];
            s = sines[cIndex + sinesOffset - 1];
            t1 = s * zi;
            t2 = c * zi;
            t3 = t2 - s * xi;
            t4 = t2 + s * yi;
            t5 = c * xi + t1;
            t6 = c * yi - t1;
            x[xIndex + xOffset - 1] = c * t5 + s * t4;
            y[xIndex + yOffset - 1] = c * t6 - s * t3;
            z[xIndex + zOffset - 1] = c * t4 - s * t5;
            xIndex += incX;
            cIndex += incC;
        }
    }
}
