/*
 * Computes minimums and value ranges over runs of container entries. CombineSegment folds Math.Min
 * over the Tabs results of count entries from start, first in blocks of four and then over the 1
 * to 3 left over. MinMaxDense1D and MinMaxVectorFixed widen a caller-seeded (low, high) tuple
 * passed by ref. MinMaxVector runs the fixed-vector scan over the whole vector.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;


using devDept.Meshing;
internal static partial class VectorMath2
{
	public static T CombineSegment<T>(uint start, dense2D<T>.segment_type segment, uint count) where T : new()
	{
		T result;
		dynamic acc = 0, pair;
		uint block;
		{
			dynamic zero = 0;
			// The running result starts at the first entry, so an entry can only replace it by comparing
			// lower, and a count of 0 returns zero.
			result = count > 0 ? (dynamic)GlobalMembers.Tabs<T>(segment.at_Index((start))) : zero;
		}
		if (count >= 4)
		{
			// Splits count into whole blocks and a remainder; for count 7, blocks is 1 and count
			// becomes 3, which the three-entry branch then handles.
			uint blocks = count >> 2;
			count &= 3;
			for (block = 0; block < blocks; ++block)
			{
				acc = result;
				dynamic first = GlobalMembers.Tabs<T>(segment.at_Index((start)));
				dynamic second = GlobalMembers.Tabs<T>(segment.at_Index((start + 1)));
				dynamic third = GlobalMembers.Tabs<T>(segment.at_Index((start + 2)));
				dynamic fourth = GlobalMembers.Tabs<T>(segment.at_Index((start + 3)));
				// With dynamic operands, the Math.Min overload is picked at run time from the
				// actual types the Tabs calls return.
				acc = Math.Min(acc, first);
				acc = Math.Min(acc, second);
				acc = Math.Min(acc, third);
				acc = Math.Min(acc, fourth);
				{
					dynamic blockResult = acc;
					result = blockResult;
				}
				start += 4;
			}
		}
		// At most one of these remainder branches runs, and a remainder of 0 skips them all,
		// leaving the block result.
		if (count == 1)
		{
			dynamic first = GlobalMembers.Tabs<T>(segment.at_Index((start)));
			dynamic current = result;
			dynamic single = Math.Min(current, first);
			{
				dynamic singleResult = single;
				result = singleResult;
			}
		}
		else
			if (count == 2)
		{
			dynamic first = GlobalMembers.Tabs<T>(segment.at_Index((start)));
			dynamic second = GlobalMembers.Tabs<T>(segment.at_Index((start + 1)));
			pair = result;
			pair = Math.Min(pair, first);
			pair = Math.Min(pair, second);
			{
				dynamic pairResult = pair;
				result = pairResult;
			}
		}
		else
			if (count == 3)
		{
			dynamic first = GlobalMembers.Tabs<T>(segment.at_Index((start)));
			dynamic second = GlobalMembers.Tabs<T>(segment.at_Index((start + 1)));
			dynamic third = GlobalMembers.Tabs<T>(segment.at_Index((start + 2)));
			acc = result;
			acc = Math.Min(acc, first);
			acc = Math.Min(acc, second);
			acc = Math.Min(acc, third);
			{
				dynamic tripleResult = acc;
				result = tripleResult;
			}
		}
		return result;
	}

	public static void MinMaxDense1D<T>(uint start, dense1D<T> vector, uint count, ref Tuple<T,T> range) where T : new()
	{
		// The range is never reset here, so the caller must seed it, for example with the first
		// entry.
		for (uint index = 0; index != count; ++index)
		{
			T value = vector.getAt(start);
			dynamic low = range.Item1;
			if (value < low)
			{
				// Tuple is immutable, so each change builds a new tuple keeping the other end.
				range = Tuple.Create(value, range.Item2);
			}
			dynamic high = range.Item2;
			// This is a separate test, not an else, so one value can set both ends when the seeded
			// low is above the high.
			if (high < value)
			{
				range = Tuple.Create(range.Item1, value);
			}
			++start;
		}
	}
	public static void MinMaxVectorFixed<T>(uint start, vector_fixed<T> vector, uint count, ref Tuple<T,T> range) where T : new()
	{
		for (uint index = 0; index != count; ++index)
		{
			T value = vector[start];
			dynamic low = range.Item1;
			if (value < low)
			{
				range = Tuple.Create(value, range.Item2);
			}
			dynamic high = range.Item2;
			if (high < value)
			{
				range = Tuple.Create(range.Item1, value);
			}
			++start;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void MinMaxVector<T>(vector_fixed<T> vector, ref Tuple<T,T> range) where T : new()
	{
		// Scans from index 0 across size() entries.
		VectorMath2.MinMaxVectorFixed<T>(0, vector, vector.size(), ref range);
	}
}
