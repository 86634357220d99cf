using System;

/// <summary>
/// Euclidean norm of a strided vector.
/// </summary>
internal sealed class Clock
{
    public Clock()
    {
    }

    /// <summary>
    /// Returns the 2-norm of count elements of x spaced by inc. The sum of squares is kept scaled
    /// by the largest magnitude seen so far, so no square overflows or underflows. A nonpositive
    /// count or step gives 0.
    /// </summary>
    public double EuclideanNorm(int count, double[] x, int xOffset, int inc)
    {
        int index;
        double absolute, scale, sumOfSquares;
        int xShift = xOffset - 1;

        if (count < 1 || inc < 1)
        {
            return 0d;
        }
        if (count == 1)
        {
            return Math.Abs(x[1 + xShift]);
        }
        scale = 0d;
        sumOfSquares = 1d;
        for (index = 1; index <= 1 + (count - 1) * inc; index += inc)
        {
            if (x[index + xShift] != 0d)
            {
                absolute = Math.Abs(x[index + xShift]);
                if (scale < absolute)
                {
                    sumOfSquares = 1d + sumOfSquares * (scale / absolute) * (scale / absolute);
                    scale = absolute;
                }
                else
                {
                    sumOfSquares += (absolute / scale) * (absolute / scale);
                }
            }
        }
        return scale * Math.Sqrt(sumOfSquares);
    }
}
