/*
 * Subtracts consecutive components of one source, starting at offset a, from those of another,
 * starting at offset j, and writes each difference into p starting at offset n. The dense2D
 * variants handle three components and the vector_fixed and double-array variants handle two. The
 * subtrahends are typed dynamic, so the subtraction operator and the conversion to T are bound at
 * runtime. The methods share no state and may be called in any order.
 */
using System.Runtime.CompilerServices;
using devDept.Meshing;



internal static partial class VectorMath
{
	/// <summary>
	/// All three subtrahends are read from m before anything is written. For example, a=0, j=3, n=6
	/// gives p[6]=i[0]-m[3], p[7]=i[1]-m[4] and p[8]=i[2]-m[5].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void SubtractSegmentToFixed<T>(uint a, dense2D<T>.segment_type i, uint j, dense2D<T>.segment_type m, uint n, vector_fixed<T> p)
		where T : new()
	{
		dynamic s = m.at_Index(j), v = m.at_Index(j + 1u), x = m.at_Index(j + 2u);
		vector_fixed<T> @as = p;
		uint by = n;
		@as[by] = i.at_Index(a) - s;
		vector_fixed<T> @do = p;
		uint @if = n + 1u;
		@do[@if] = i.at_Index(a + 1u) - v;
		vector_fixed<T> @in = p;
		uint @is = n + 2u;
		@in[@is] = i.at_Index(a + 2u) - x;
	}

	/// <summary>
	/// Writes through insert with an explicit index rather than the indexer, so results land at n,
	/// n + 1 and n + 2 as given.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void SubtractSegmentToDense1D<T>(uint a, dense2D<T>.segment_type i, uint j, dense2D<T>.segment_type m, uint n, dense1D<T> p)
		where T : new()
	{
		dynamic s = m.at_Index(j), v = m.at_Index(j + 1u), x = m.at_Index(j + 2u);
		p.insert(n, i.at_Index(a) - s);
		p.insert(n + 1u, i.at_Index(a + 1u) - v);
		p.insert(n + 2u, i.at_Index(a + 2u) - x);
	}

	/// <summary>
	/// This is the same three-component pattern, but it reads both whole matrices through getAt,
	/// with one uint index per value.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void SubtractGetAtToFixed<T>(uint a, dense2D<T> i, uint j, dense2D<T> m, uint n, vector_fixed<T> p)
		where T : new()
	{
		dynamic s = m.getAt(j), v = m.getAt(j + 1u), x = m.getAt(j + 2u);
		vector_fixed<T> @as = p;
		uint by = n;
		@as[by] = i.getAt(a) - s;
		vector_fixed<T> @do = p;
		uint @if = n + 1u;
		@do[@if] = i.getAt(a + 1u) - v;
		vector_fixed<T> @in = p;
		uint @is = n + 2u;
		@in[@is] = i.getAt(a + 2u) - x;
	}

	/// <summary>
	/// Both subtrahends are read before either write, so writing p[n] cannot change v even when p
	/// is the same object as m.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void SubtractFixedPairToFixed<T>(uint a, vector_fixed<T> i, uint j, vector_fixed<T> m, uint n, vector_fixed<T> p)
		where T : new()
	{
		dynamic s = m[j], v = m[j + 1u];
		vector_fixed<T> x = p;
		uint @as = n;
		x[@as] = i[a] - s;
		vector_fixed<T> @by = p;
		uint @do = n + 1u;
		@by[@do] = i[a + 1u] - v;
	}

	/// <summary>
	/// Doubles come in and T goes out. For example, i={5,7}, m={1,2} and a=j=n=0 store 4 in p[0]
	/// and 5 in p[1].
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void SubtractDoubleArrayToFixed<T>(uint a, double[] i, uint j, double[] m, uint n, vector_fixed<T> p)
		where T : new()
	{
		dynamic s = m[j], v = m[j + 1u];
		vector_fixed<T> x = p;
		uint @as = n;
		x[@as] = i[a] - s;
		vector_fixed<T> @by = p;
		uint @do = n + 1u;
		@by[@do] = i[a + 1u] - v;
	}
}
