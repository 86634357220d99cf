/*
 * Writes j[i+k] + a*(n[m+k] - j[i+k]) into s[p+k] for v consecutive elements, moving toward n by
 * fraction a. Elements go in unrolled blocks of four; a leftover count of two or three goes to
 * separate helpers, and a single leftover is handled inline.
 */
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal static partial class VectorMath
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void AccumulateScaledDifference<T>(T a, uint i, dense2D<T> j, uint m, dense2D<T> n, uint p, vector_fixed<T> s, uint v) where T : new()
	{
		if (v >= 4)
		{
			// For example, v = 11 gives 2 blocks and a remainder of 3.
			uint blocks = v >> 2;
			v &= 3u;
			for (uint block = 0u; block < blocks; block += 1u)
			{
				dynamic x0 = j.getAt(i);
				dynamic x1 = j.getAt(i + 1u);
				dynamic x2 = j.getAt(i + 2u);
				dynamic x3 = j.getAt(i + 3u);
				s[p] = (T)(x0 + a * (n.getAt(m) - x0));
				s[p + 1u] = (T)(x1 + a * (n.getAt(m + 1u) - x1));
				s[p + 2u] = (T)(x2 + a * (n.getAt(m + 2u) - x2));
				s[p + 3u] = (T)(x3 + a * (n.getAt(m + 3u) - x3));
				i += 4u;
				m += 4u;
				p += 4u;
			}
		}
		// A remainder of zero returns here without writing anything more.
		if (v != 1)
		{
			if (v == 2)
			{
				InterpolateDenseRow<T>(a, i, j, m, n, p, s);
			}
			else if (v == 3)
			{
				CombineDenseRows<T>(a, i, j, m, n, p, s);
			}
			return;
		}
		dynamic x = j.getAt(i);
		s[p] = (T)(x + a * (n.getAt(m) - x));
	}
}
