/*
 * Linearly blends two consecutive elements from j toward n by factor a and writes them to
 * consecutive slots of s; one method reads dense2D sources with getAt, the other reads
 * vector_fixed sources with the indexer.
 */
using System.Runtime.CompilerServices;

static partial class VectorMath
{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void InterpolateDenseRow<T>(T a, uint i, devDept.Meshing.dense2D<T> j, uint m, devDept.Meshing.dense2D<T> n, uint p, devDept.Meshing.vector_fixed<T> s) where T : new()
		{
			// dynamic makes the arithmetic on T resolve at runtime.
			dynamic from0 = j.getAt(i);
			dynamic from1 = j.getAt(i + 1U);
			// Example: from0 = 2, target 6, a = 0.25 gives 2 + 0.25 × 4 = 3.
			s[p] = from0 + a * (n.getAt(m) - from0);
			s[p + 1U] = from1 + a * (n.getAt(m + 1U) - from1);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void InterpolateVector<T>(T a, uint i, devDept.Meshing.vector_fixed<T> j, uint m, devDept.Meshing.vector_fixed<T> n, uint p, devDept.Meshing.vector_fixed<T> s) where T : new()
		{
			dynamic from0 = j[i];
			dynamic from1 = j[i + 1U];
			// Same blend as the dense2D version, with the source elements read through the
			// indexer.
			s[p] = from0 + a * (n[m] - from0);
			s[p + 1U] = from1 + a * (n[m + 1U] - from1);
		}
}
