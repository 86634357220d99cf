using System;

/// <summary>
/// Applies a sequence of row interchanges to a column-major matrix.
/// </summary>
internal sealed class LinearStepper
{
    public LinearStepper()
    {
    }

    /// <summary>
    /// Swaps, in each of the n columns of A, row i with row pivots(i) for i from k1 to k2. With a
    /// positive inc the pivots are read forward and applied in that order; with a negative inc
    /// they are applied from k2 back to k1, which undoes the forward sequence. inc 0 does nothing.
    /// </summary>
    public void SwapRows(int n, ref double[] a, int aOffset, int lda, int k1, int k2, int[] pivots, int pivotsOffset, int inc)
    {
        int i, j, pivotIndex, pivot, first, step, count;
        double temp;
        int aShift = aOffset - 1 - lda;
        int pivotShift = pivotsOffset - 1;

        if (inc > 0)
        {
            pivotIndex = k1;
            first = k1;
            step = 1;
        }
        else if (inc < 0)
        {
            pivotIndex = k1 + (k1 - k2) * inc;
            first = k2;
            step = -1;
        }
        else
        {
            return;
        }

        i = first;
        for (count = k1; count <= k2; count++)
        {
            pivot = pivots[pivotIndex + pivotShift];
            if (pivot != i)
            {
                for (j = 1; j <= n; j++)
                {
                    temp = a[i + j * lda + aShift];
                    a[i + j * lda + aShift] = a[pivot + j * lda + aShift];
                    a[pivot + j * lda + aShift] = temp;
                }
            }
            pivotIndex += inc;
            i += step;
        }
    }
}
