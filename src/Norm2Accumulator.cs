/*
 * Adds the squares of count strided entries, starting at values[offset], to a running total kept
 * as scale² · sumSquares; zero entries are skipped.
 */
using System;

internal sealed class Norm2Accumulator
{
    public void AccumulateNorm(int count, double[] values, int offset, int stride, ref double scale, ref double sumSquares)
    {
      int shift = offset - 1;
      if (count > 0)
      {
        int index = 1;
        while (stride >= 0 ? index <= 1 + (count - 1) * stride : index >= 1 + (count - 1) * stride)
        {
          if (values[index + shift] != 0.0)
          {
            double absValue = Math.Abs(values[index + shift]);
            if (scale < absValue)
            {
              // For scale 2, sumSquares 1 and entry 4, this gives 1.25 with scale 4, so the total
              // grows from 4 to 20.
              sumSquares = 1.0 + sumSquares * Math.Pow(scale / absValue, 2.0);
              scale = absValue;
            }
            else
              sumSquares += Math.Pow(absValue / scale, 2.0);
          }
          index += stride;
        }
      }
    }
}
