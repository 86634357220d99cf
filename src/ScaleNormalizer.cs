/*
 * Replaces both values by their square roots when log10 of second exceeds 2000.
 */
using System;

internal sealed class ScaleNormalizer
{
    public void ReduceScale(ref double first, ref double second)
    {
      if (Math.Log10(second) > 2000.0)
      {
        first = Math.Sqrt(first);
        second = Math.Sqrt(second);
      }
    }
}
