/*
 * Sums the squares of the first i elements of a fixed vector, four per loop pass, then handles the
 * one to three leftover elements directly or through a helper.
 */
using System.Runtime.CompilerServices;
using devDept.Meshing;

  internal static partial class VectorMath2
  {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double DotProduct<T>(vector_fixed<T> a, uint i) where T : new()
    {
      double j1 = 0.0;
      uint num = 0;
      if (i >= 4U)
      {
        // For i = 7, one pass covers indices 0–3, i becomes 3, and index 4 onward goes to the
        // three-element helper.
        uint num2 = i >> 2;
        i &= 3U;
        for (uint index = 0; index < num2; ++index)
        {
          // Elements are read as dynamic, so the multiplication is resolved at runtime for
          // whatever T holds.
          dynamic obj1 = a[num];
          dynamic obj2 = a[num + 1U];
          dynamic obj3 = a[num + 2U];
          dynamic obj4 = a[num + 3U];
          j1 += obj1 * obj1 + obj2 * obj2;
          j1 += obj3 * obj3 + obj4 * obj4;
          num += 4U;
        }
      }
      if (i == 1U)
      {
        dynamic obj = a[num];
        j1 += obj * obj;
      }
      else if (i == 2U)
      {
        j1 += VectorMath2.SquaredLengthPair<T>(num, a);
      }
      else if (i == 3U)
      {
        j1 += VectorMath2.SquaredNormOfFixedVector<T>(num, a);
      }
      return j1;
    }
  }
