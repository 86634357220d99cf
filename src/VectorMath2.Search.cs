/*
 * Static helpers over dense1D and vector_fixed that seed a min/max pair from the first element,
 * read the element at an index chosen by DenseAlgorithms, test whether every element equals a
 * value, and negate entries. Arithmetic and comparisons go through dynamic, so the operators of T
 * are resolved at run time.
 */
using System;
using System.Runtime.CompilerServices;
using devDept.Meshing;

static partial class VectorMath2
{
	[MethodImpl (MethodImplOptions.AggressiveInlining)]
	static public Tuple<T,T> MinMaxDense<T>(dense1D<T> a) where T : new()
	{
		var i = a.begin();
		var n = a.GetRowCount();
		// The first element seeds both ends of the pair, so the helper only gets the rest: start
		// at i+1 with n-1 elements. The first element is read before any count check.
		var v = new Tuple<T,T>(a.getAt(i), a.getAt(i));
		MinMaxDense1D(i+1, a, n - 1, ref v);
		return v;
	}

	static public Tuple<T,T> MinMaxVector<T>(vector_fixed<T> a) where T : new()
	{
		uint i = 0;
		var n = a.size();
		var v = new Tuple<T, T>(a[i], a[i]);
		MinMaxVectorFixed(i+1, a, n - 1, ref v);
		return v;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public T AbsoluteValueAt<T>(vector_fixed<T> a, uint i) where T : new()
	{
		dynamic p = DotProduct(a, i);
		T v = p;
		dynamic zero = 0;
		dynamic one = 1;
		// Values 0 and 1 are returned unchanged with no scaling. Otherwise, for example p = 4, v
		// becomes 2 and ScaleFixedRange gets the factor 0.5. The double from Math.Sqrt is
		// converted back to T at run time.
		if (v != zero && v != one)
		{
			dynamic v1 = v;
			v = Math.Sqrt(v1);
			ScaleFixedRange(one / v, 0, a, i);
		}
		return v;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public void ProcessAll<T>(vector_fixed<T> a) where T : new()
	{		
		NegateRange(0, a, a.size());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public T FindElement<T>(dense1D<T> a) where T : new()
	{
		var b = DenseAlgorithms.MaxIndex(a.begin(), a.end(), a);
		dynamic b1 = a.getAt(b);
		return b1;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public object LastElement<T>(vector_fixed<T> a) where T : new()
	{
		dynamic b = DenseAlgorithms.MaxIndexFixed(0, a.end(), a);
		return a[b];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public T SearchElement<T>(dense1D<T> a) where T : new()
	{
		var b = DenseAlgorithms.MinIndex(a.begin(), a.end(), a);
		dynamic b1 = a.getAt(b);
		return b1;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public T SearchElementAt<T>(vector_fixed<T> a) where T : new()
	{
		var b = DenseAlgorithms.MinIndexFixed(0, a.end(), a);
		dynamic b1 = a[b];
		return b1;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public bool AllEqual<T>(vector_fixed<T> a, T i) where T : new()
	{
		return AllEqualInRange(a, a.size(), i);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public bool AllEqual<T>(dense1D<T> a, T i) where T : new()
	{
		return AllEqualInRange(a, a.GetRowCount(), i);
	}

	static public  bool AllEqualInRange<T>(vector_fixed<T> a, uint i, T j) where T : new()
	{
		// A count of zero gives false, not true. Because b is part of the loop condition, the loop
		// stops at the first mismatch: {2,2,3} with j = 2 ends false at index 2.
		var b = i != 0;
		{ var a1 = i; for (uint a2 = 0; a2 < a1 && b; a2++)
		{
			dynamic b2 = a[a2];
			dynamic j1 = j;
			var b1 = b2 == j1;
			b = b1;
		} }
		return b;
	}

	static public  bool AllEqualInRange<T>(dense1D<T> a, uint i, T j) where T : new()
	{
		// Same rule as the vector_fixed overload: an empty range is false.
		var b = i != 0;
		{ var a1 = i; for (uint a2 = 0; a2 < a1 && b; a2++)
		{
			dynamic b2 = a[a2];
			dynamic j1 = j;
			var b1 = b2 == j1;
			b = b1;
		} }
		return b;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public void NegatePair<T>(uint a, vector_fixed<T> i) where T : new()
	{
		// Both entries are read before either is written, and a+1 must be a valid index.
		dynamic c = i[a];
		dynamic h = i[a + 1];
		i[a] = -c;
		i[a + 1] = -h;
	}	
}
