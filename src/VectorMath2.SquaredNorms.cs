/*
 * Each method returns the sum of squares of three consecutive elements starting at index a, using
 * dynamic so T's multiply and add operators are bound at run time; elements 1, 2, 2 give 9.
 */
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal static partial class VectorMath2
{
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static double SquaredNormOfFixedVector<T>(uint a, vector_fixed<T> i)
    where T : new()
  {
    // Indices a to a + 2 must all be valid in i.
    dynamic obj1 = i[a];
    dynamic obj2 = i[a + 1U];
    dynamic obj3 = i[a + 2U];
    return (double) (obj1 * obj1 + obj2 * obj2 + obj3 * obj3);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static double SquaredNormOfArray<T>(uint a, T[] i)
    where T : new()
  {
    dynamic obj1 = i[a];
    dynamic obj2 = i[a + 1U];
    dynamic obj3 = i[a + 2U];
    // Multiplying by a second read of each element gives the same sum as the other two methods.
    return (double) (obj1 * i[a] + obj2 * i[a + 1U] + obj3 * i[a + 2U]);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static double SquaredNormOfSegment<T>(uint a, dense2D<T>.segment_type i)
    where T : new()
  {
    dynamic obj1 = i[a];
    dynamic obj2 = i[a + 1U];
    dynamic obj3 = i[a + 2U];
    return (double) (obj1 * obj1 + obj2 * obj2 + obj3 * obj3);
  }
}
