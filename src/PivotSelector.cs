using System;

/// <summary>
/// Finds the pivot of a strided vector.
/// </summary>
internal sealed class PivotSelector
{
    public PivotSelector()
    {
    }

    /// <summary>
    /// Returns the 1-based position of the first element of largest magnitude among count elements
    /// of x spaced by inc, or 0 when count or inc is not positive.
    /// </summary>
    public int IndexOfMaxAbs(int count, double[] x, int xOffset, int inc)
    {
        int index, xIndex, result;
        double largest;
        int xShift = xOffset - 1;

        if (count < 1 || inc <= 0)
        {
            return 0;
        }
        result = 1;
        largest = Math.Abs(x[1 + xShift]);
        xIndex = 1 + inc;
        for (index = 2; index <= count; index++)
        {
            if (Math.Abs(x[xIndex + xShift]) > largest)
            {
                result = index;
                largest = Math.Abs(x[xIndex + xShift]);
            }
            xIndex += inc;
        }
        return result;
    }
}
