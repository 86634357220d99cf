/*
 * Generic helpers over the dense1D, dense2D and vector_fixed containers: extrema, clamping, bit
 * tricks, FNV-style hashing, index remapping, and in-place filter, merge and compaction passes
 * over half-open [first, last) ranges. Most comparisons and conversions go through dynamic, so
 * element types are checked only at run time. Operations whose member names come from
 * BinderNames.itd are bound through CallSite objects. These are created on first use and kept in
 * nested static holder classes, one per closed generic type, so later calls with the same type
 * argument reuse the same binding. The range methods return a new end position rather than
 * resizing the container.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

internal static class DynamicAlgorithms
{
	public static bool IsOdd(uint value)
	{
		// A nonzero low bit means odd, so 7 gives true and 4 gives false.
		return Convert.ToBoolean((value & 1u));
	}

	public static T Max3<T>(T first, T second, T third)
	{
		// Comparisons run through dynamic, so any T with a > operator works, and a T without one
		// fails at run time. The strict > keeps the earlier argument on ties, so (5, 5, 3) returns
		// first.
		dynamic a = first;
		dynamic b = second;
		dynamic c = third;
		T result = a;
		if (b > result)
		{
			result = b;
		}
		if (c > result)
		{
			result = c;
		}
		return result;
	}

	public static T Min3<T>(T first, T second, T third)
	{
		// Mirror of Max3 using <, so the smallest argument is returned and ties keep the earlier
		// one.
		dynamic a = first;
		dynamic b = second;
		dynamic c = third;
		T result = a;
		if (b < result)
		{
			result = b;
		}
		if (c < result)
		{
			result = c;
		}
		return result;
	}

	public static void ExpandBounds<V>(dense1D<V> values, ref Tuple<uint, uint> bounds) where V : new()
	{
		// Widens bounds in place so that Item1 is the running minimum and Item2 the running
		// maximum. A new Tuple is built for each change because Tuple is immutable. uint.MaxValue
		// is kept out of the maximum, so starting from (10, 20) the elements 4, 25 and
		// uint.MaxValue give (4, 25).
		uint end = values.end();
		uint index = values.begin();
		while (index != end)
		{
			dynamic element = values.getAt(index);
			// The dynamic conversion to uint is resolved per element at run time.
			uint item = element;
			if (item < bounds.Item1)
			{
				bounds = new Tuple<uint, uint>(item, bounds.Item2);
			}
			if (item > bounds.Item2 && item != uint.MaxValue)
			{
				bounds = new Tuple<uint, uint>(bounds.Item1, item);
			}
			index += 1u;
		}
	}

	public static uint MaxFiniteValue<V>(dense1D<V> values) where V : new()
	{
		// An empty vector returns the uint.MaxValue sentinel. A non-empty one whose elements are
		// all uint.MaxValue returns 0, the starting value.
		if (values.empty())
		{
			return uint.MaxValue;
		}
		uint end = values.end();
		uint result = 0u;
		uint index = values.begin();
		while (index != end)
		{
			dynamic element = values.getAt(index);
			uint item = element;
			if (item > result && item != uint.MaxValue)
			{
				result = item;
			}
			index += 1u;
		}
		return result;
	}

	public static uint MaxFiniteValueOfGrid<V>(dense2D<V> grid) where V : new()
	{
		// Contiguous storage is scanned as one flat vector. Otherwise each column is a separate
		// segment, walked in turn with seg_begin and plusPlus. On that segment path an empty grid
		// gives 0, not uint.MaxValue.
		if (grid.has_contiguous_storage())
		{
			return DynamicAlgorithms.MaxFiniteValue<V>(grid.as_vector());
		}
		uint columns = grid.cols();
		dense2D<V>.segment_type segment = grid.seg_begin();
		uint result = 0u;
		uint invalid = uint.MaxValue;
		for (uint column = 0u; column < columns; column += 1u)
		{
			uint end = segment.end();
			uint index = segment.begin();
			while (index != end)
			{
				dynamic element = segment.at_Index(index);
				uint item = element;
				if (item > result && item != invalid)
				{
					result = item;
				}
				index += 1u;
			}
			segment.plusPlus();
		}
		return result;
	}

	public static void ClampInto<T>(ref T value, T low, T high)
	{
		dynamic lower = low;
		dynamic upper = high;
		dynamic current = value;
		// The lower bound is tested first, so a value below low becomes low even when low exceeds
		// high, and a value inside [low, high] is left untouched. With low 0 and high 10, -3
		// becomes 0 and 12 becomes 10.
		if (current < lower)
		{
			value = lower;
			return;
		}
		if (current > upper)
		{
			value = upper;
		}
	}

	public static uint NextPowerOfTwo(uint value)
	{
		// Setting every bit below the highest set bit and then adding one gives the next power of
		// two above value. 5 smears to 7 and gives 8, while 8 smears to 15 and gives 16, so an
		// exact power is moved up. Zero gives 1.
		return DynamicAlgorithms.SmearBits(value) + 1u;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint SmearBits(uint value)
	{
		// Each shift doubles the span of copied ones, so five steps cover all 32 bits; 0x00012000
		// becomes 0x0001FFFF.
		value |= value >> 1;
		value |= value >> 2;
		value |= value >> 4;
		value |= value >> 8;
		return value | value >> 16;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint FloorLog2(uint value)
	{
		uint num = 0u;
		// Counts the right shifts needed to reach zero after the first shift, which is the index
		// of the highest set bit. 10 shifts to 5, 2, then 1 and gives 3. Both 0 and 1 give 0.
		for (value >>= 1; value > 0u; value >>= 1)
		{
			num += 1u;
		}
		return num;
	}

	public static ulong HashElement<T>(T value)
	{
		object element = value;
		// Applies one XOR-then-multiply round with the 32-bit FNV offset basis and prime. The
		// round runs on the element after it has been converted by a static member of
		// System.Convert chosen at run time.
		uint offsetBasis = 2166136261u;
		// The call site is bound once per T and then reused from HashUlongCallSites<T>.
		if (DynamicAlgorithms.HashUlongCallSites<T>.TypeConvertSite == null)
		{
			DynamicAlgorithms.HashUlongCallSites<T>.TypeConvertSite = CallSite<Func<CallSite, Type, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100402777), null, typeof(DynamicAlgorithms), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		dynamic converted = DynamicAlgorithms.HashUlongCallSites<T>.TypeConvertSite.Target(DynamicAlgorithms.HashUlongCallSites<T>.TypeConvertSite, typeof(Convert), element);
		return (offsetBasis ^ converted) * 16777619u;
	}

	private static void CopySelectedImpl<V>(dense1D<V> values, dense1D<V> lookup) where V : new()
	{
		// Each element of values is treated as an index into lookup. When the element is below
		// lookup's row count, the lookup entry at that offset is read through one run-time-bound
		// member. That result is then passed, with the current position, to another member on
		// values. Elements out of range are left as they are.
		uint count = values.GetRowCount();
		uint limit = lookup.GetRowCount();
		uint lookupStart = lookup.begin();
		uint index = values.begin();
		for (uint num = 0u; num < count; num += 1u)
		{
			dynamic element = values.getAt(index);
			if (element < limit)
			{
				if (DynamicAlgorithms.CopyCallSites<V>.WriteSite == null)
				{
					DynamicAlgorithms.CopyCallSites<V>.WriteSite = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414879), null, typeof(DynamicAlgorithms), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				if (DynamicAlgorithms.CopyCallSites<V>.ReadSite == null)
				{
					DynamicAlgorithms.CopyCallSites<V>.ReadSite = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414866), null, typeof(DynamicAlgorithms), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				// The offset is lookup's begin position plus the element, computed dynamically, so
				// it follows lookup's own starting index instead of assuming zero.
				object position = lookupStart + element;
				object read = DynamicAlgorithms.CopyCallSites<V>.ReadSite.Target(DynamicAlgorithms.CopyCallSites<V>.ReadSite, lookup, position);
				DynamicAlgorithms.CopyCallSites<V>.WriteSite.Target(DynamicAlgorithms.CopyCallSites<V>.WriteSite, values, index, read);
			}
			index += 1u;
		}
	}

	public static void ScatterRows<T, V>(dense2D<V> grid, dense1D<T> lookup) where T : new() where V : new()
	{
		uint columns = grid.cols();
		uint rows = grid.rows();
		// The grid is walked column by column, with ld as the leading dimension. After the rows
		// cells of a column, the index skips stride - rows padding slots, so with 3 rows and an ld
		// of 4 the second column starts at begin + 4.
		uint stride = grid.ld();
		uint limit = lookup.GetRowCount();
		uint lookupStart = lookup.begin();
		uint index = grid.begin();
		for (uint column = 0u; column < columns; column += 1u)
		{
			for (uint row = 0u; row < rows; row += 1u)
			{
				dynamic element;
				// shift() selects the access path: above zero the indexer is used for both read
				// and write, otherwise getAt and insert.
				if (grid.shift() > 0u)
				{
					element = grid[index];
				}
				else
				{
					element = grid.getAt(index);
				}
				// Only elements below lookup's row count are replaced by the lookup entry they
				// name, converted to V; the others stay unchanged.
				if (element < limit)
				{
					if (DynamicAlgorithms.ScatterCallSites<T>.ReadSite == null)
					{
						DynamicAlgorithms.ScatterCallSites<T>.ReadSite = CallSite<Func<CallSite, dense1D<T>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414885), null, typeof(DynamicAlgorithms), new CSharpArgumentInfo[]
						{
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
						}));
					}
					object position = lookupStart + element;
					dynamic read = DynamicAlgorithms.ScatterCallSites<T>.ReadSite.Target(DynamicAlgorithms.ScatterCallSites<T>.ReadSite, lookup, position);
					V value = read;
					if (grid.shift() > 0u)
					{
						grid[index] = value;
					}
					else
					{
						grid.insert(index, value);
					}
				}
				index += 1u;
			}
			index += stride - rows;
		}
	}

	public static void ScatterInto<T, V>(dense2D<V> grid, dense1D<T> lookup) where T : new() where V : new()
	{
		// Forwards unchanged to ScatterRows.
		DynamicAlgorithms.ScatterRows<T, V>(grid, lookup);
	}

	public static void CopySelected<V>(dense1D<V> values, dense1D<V> lookup) where V : new()
	{
		// Forwards unchanged to CopySelectedImpl.
		DynamicAlgorithms.CopySelectedImpl<V>(values, lookup);
	}

	public static int MergeIndexed<V>(dense1D<V> values, dense1D<V> indices) where V : new()
	{
		// Entry num of indices gives the destination of values element num. Writes go to a copy
		// while reads come from the untouched values. A permutation such as indices [2, 0, 1] over
		// [a, b, c] therefore yields [b, c, a] without one move overwriting another's source.
		// Destinations at or past count, and entries equal to their own position, are skipped.
		// When two entries share a destination the later one wins, and untargeted positions keep
		// their old element.
		uint count = values.GetRowCount();
		// Only the first min(indices rows, values rows) entries are used.
		uint limit = Math.Min(indices.GetRowCount(), count);
		dense1D<V> copy = new dense1D<V>();
		// An empty vector returns 0 before anything is copied.
		if (values.empty())
		{
			return 0;
		}
		// -199 reports that copying values failed, and values is then left unchanged.
		if (!copy.copy(values))
		{
			return -199;
		}
		uint indexPosition = indices.begin();
		uint sourcePosition = values.begin();
		uint copyStart = copy.begin();
		for (uint num = 0u; num < limit; num += 1u)
		{
			dynamic element = indices.getAt(indexPosition);
			uint target = element;
			if (target < count && target != num)
			{
				copy.insert(copyStart + target, values.getAt(sourcePosition));
			}
			indexPosition += 1u;
			sourcePosition += 1u;
		}
		// The finished copy replaces the contents of values.
		values.copy(copy);
		return 0;
	}

	public static uint CollectMatching<V>(uint first, uint last, dense1D<V> values, EpochTagSet tags) where V : new()
	{
		// Compacts [first, last) in place. Each element is queried against tags through a
		// run-time-bound member. When that query returns false, the element is passed to a second
		// tags member and moved down to write. Elements whose query returns true are dropped, and
		// the kept ones stay in order. The returned write is the new end of the kept run, equal to
		// first when nothing is kept.
		uint write = first;
		for (uint k = first; k < last; k += 1u)
		{
			object element = values.getAt(k);
			if (DynamicAlgorithms.CollectMatchCallSites<V>.ReadSite == null)
			{
				DynamicAlgorithms.CollectMatchCallSites<V>.ReadSite = CallSite<Func<CallSite, EpochTagSet, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414912), null, typeof(DynamicAlgorithms), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			dynamic found = DynamicAlgorithms.CollectMatchCallSites<V>.ReadSite.Target(DynamicAlgorithms.CollectMatchCallSites<V>.ReadSite, tags, element);
			if (!found)
			{
				if (DynamicAlgorithms.CollectMatchCallSites<V>.WriteSite == null)
				{
					DynamicAlgorithms.CollectMatchCallSites<V>.WriteSite = CallSite<Action<CallSite, EpochTagSet, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414899), null, typeof(DynamicAlgorithms), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				DynamicAlgorithms.CollectMatchCallSites<V>.WriteSite.Target(DynamicAlgorithms.CollectMatchCallSites<V>.WriteSite, tags, element);
				// An element already at write needs no move.
				if (write < k)
				{
					values.insert(write, values.getAt(k));
				}
				write += 1u;
			}
		}
		return write;
	}

	public static ulong HashRange<T>(uint index, vector_fixed<T> values, uint count) where T : new()
	{
		// Sums per-element hashes from index over count elements, so the result does not depend on
		// element order. A count of 0 returns 0.
		ulong num = 0uL;
		while (count-- != 0u)
		{
			num += DynamicAlgorithms.HashElement<T>(values[index]);
			index += 1u;
		}
		return num;
	}

	public static ulong HashRangeFnv<V>(uint index, dense1D<V> values, uint count) where V : new()
	{
		// Chains XOR and multiply across elements, so unlike HashRange the order matters. The
		// accumulator is 64-bit while the constants are the 32-bit FNV ones. A count of 0 returns
		// the offset basis.
		ulong hash = 2166136261uL;
		while (count-- != 0u)
		{
			dynamic element = values.getAt(index);
			hash = (hash ^ element) * 16777619u;
			index += 1u;
		}
		return hash;
	}

	public static uint HashRange32<V>(uint index, vector_fixed<V> values, uint count) where V : new()
	{
		// Same chain as HashRangeFnv, over a vector_fixed with a 32-bit accumulator.
		uint hash = 2166136261u;
		while (count-- != 0u)
		{
			dynamic element = values[index];
			hash = (hash ^ element) * 16777619u;
			index += 1u;
		}
		return hash;
	}

	public static int PowerOfTwoMask(int value)
	{
		// Doubles from 8 until reaching value, then returns one less, a mask of low bits. 20 goes
		// 8, 16, 32 and gives 31, and any value up to 8 gives 7. The limit / 2 cap stops doubling
		// at 2^30, so the largest result is 2^30 - 1.
		int limit = int.MaxValue;
		int i = 8;
		while (i < value && i <= limit / 2)
		{
			i *= 2;
		}
		return i - 1;
	}

	public static uint MergeSortedRanges<V>(uint first, uint last, dense1D<V> values, uint otherFirst, uint otherLast, dense1D<V> other) where V : new()
	{
		// If either range is empty, last is returned and values is left as is.
		if (first == last || otherFirst == otherLast)
		{
			return last;
		}
		// Both ranges are walked in ascending order. Elements of values smaller than the current
		// other element are kept and passed to the write position. Equal ones are dropped without
		// advancing other, so every duplicate of a matched value is dropped. With values [1, 2, 3,
		// 5] and other [2, 5], 2 and 5 are dropped, 3 goes to position first + 1, and first + 2 is
		// returned.
		uint write = first;
		while (first < last && otherFirst < otherLast)
		{
			dynamic element = values.getAt(first);
			if (element < other.getAt(otherFirst))
			{
				if (write < first)
				{
					if (DynamicAlgorithms.MergeRunsCallSites<V>.WriteSite == null)
					{
						DynamicAlgorithms.MergeRunsCallSites<V>.WriteSite = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414790), null, typeof(DynamicAlgorithms), new CSharpArgumentInfo[]
						{
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
						}));
					}
					DynamicAlgorithms.MergeRunsCallSites<V>.WriteSite.Target(DynamicAlgorithms.MergeRunsCallSites<V>.WriteSite, values, write, (object)element);
				}
				write += 1u;
				first += 1u;
			}
			else if (other.getAt(otherFirst) < element)
			{
				otherFirst += 1u;
			}
			else
			{
				first += 1u;
			}
		}
		// Once other is used up, every remaining element is kept and shifted down.
		while (first < last)
		{
			object element = values.getAt(first);
			if (write < first)
			{
				if (DynamicAlgorithms.MergeRunsCallSites<V>.WriteSecond == null)
				{
					DynamicAlgorithms.MergeRunsCallSites<V>.WriteSecond = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414809), null, typeof(DynamicAlgorithms), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				DynamicAlgorithms.MergeRunsCallSites<V>.WriteSecond.Target(DynamicAlgorithms.MergeRunsCallSites<V>.WriteSecond, values, write, element);
			}
			write += 1u;
			first += 1u;
		}
		return write;
	}

	public static uint CollectMatches<T, V>(uint first, uint last, dense2D<T> grid, uint count, dense1D<V> output, object predicate) where T : new() where V : new()
	{
		// Each grid element in [first, last) is passed to a run-time-bound member of predicate.
		// When the result is true, the element goes to a member of output and count rises. The
		// count passed in is the starting tally, so the return adds the new matches to it.
		while (first < last)
		{
			object element = grid.getAt(first);
			if (DynamicAlgorithms.CollectMatchesCallSites<V>.InvokeSite == null)
			{
				DynamicAlgorithms.CollectMatchesCallSites<V>.InvokeSite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414804), null, typeof(DynamicAlgorithms), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			dynamic matches = DynamicAlgorithms.CollectMatchesCallSites<V>.InvokeSite.Target(DynamicAlgorithms.CollectMatchesCallSites<V>.InvokeSite, predicate, element);
			if (matches)
			{
				if (DynamicAlgorithms.CollectMatchesCallSites<V>.WriteSite == null)
				{
					DynamicAlgorithms.CollectMatchesCallSites<V>.WriteSite = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414848), null, typeof(DynamicAlgorithms), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				DynamicAlgorithms.CollectMatchesCallSites<V>.WriteSite.Target(DynamicAlgorithms.CollectMatchesCallSites<V>.WriteSite, output, element);
				count += 1u;
			}
			first += 1u;
		}
		return count;
	}

	public static uint MergeRanges<V>(uint first, uint last, dense1D<V> values, uint otherFirst, uint otherLast, dense1D<V> other) where V : new()
	{
		// Keeps elements of values that also occur in other, swapping each one to write; unmatched
		// elements end up past write in swapped order. otherFirst is not advanced on a match, so
		// all duplicates in values of one other element are kept. With values [1, 2, 4] and other
		// [2, 4, 5], the range becomes [2, 4, 1] and first + 2 is returned.
		uint write = first;
		while (first < last && otherFirst < otherLast)
		{
			dynamic element = values.getAt(first);
			if (element < other.getAt(otherFirst))
			{
				first += 1u;
			}
			else if (other.getAt(otherFirst) < element)
			{
				otherFirst += 1u;
			}
			else
			{
				if (write < first)
				{
					DenseAlgorithms.SwapElements<V>(write, first, values);
				}
				write += 1u;
				first += 1u;
			}
		}
		return write;
	}

	public static T MidValue<T>(T first, T second, T third, T fourth)
	{
		// Returns the largest of the four under dynamic >, with ties keeping the earliest
		// argument.
		dynamic a = first;
		dynamic b = second;
		dynamic c = third;
		dynamic d = fourth;
		T result = a;
		if (b > result)
		{
			result = b;
		}
		if (c > result)
		{
			result = c;
		}
		if (d > result)
		{
			result = d;
		}
		return result;
	}

	public static T MidValueAlt<T>(T first, T second, T third, T fourth)
	{
		// Returns the smallest of the four under dynamic <, with ties keeping the earliest
		// argument.
		dynamic a = first;
		dynamic b = second;
		dynamic c = third;
		dynamic d = fourth;
		T result = a;
		if (b < result)
		{
			result = b;
		}
		if (c < result)
		{
			result = c;
		}
		if (d < result)
		{
			result = d;
		}
		return result;
	}
	
	/// <summary>
	/// Reference holder for a double and uint tuple; the parameterless constructor leaves _pair
	/// null.
	/// </summary>
	internal sealed class DoubleUintPair
	{
		public Tuple<double, uint> _pair;

		public DoubleUintPair()
		{
		}

		public DoubleUintPair(Tuple<double, uint> pair)
		{
			this._pair = pair;
		}
	}

	/// <summary>
	/// Supports chained additions to a shared set. Add passes each item to a run-time-bound member
	/// of the wrapped set and returns the same builder. Build and Identity also return it
	/// unchanged, so the set is never copied.
	/// </summary>
	internal sealed class HashSetBuilder
	{
		protected HashSet<object> items;
		
		public HashSetBuilder(HashSet<object> items)
		{
			this.items = items;
		}

		public static DynamicAlgorithms.HashSetBuilder Wrap(HashSet<object> items)
		{
			return new DynamicAlgorithms.HashSetBuilder(items);
		}

		public DynamicAlgorithms.HashSetBuilder Add(object item)
		{
			if (DynamicAlgorithms.HashSetBuilder.AddCallSites.AddSite == null)
			{
				DynamicAlgorithms.HashSetBuilder.AddCallSites.AddSite = CallSite<Action<CallSite, HashSet<object>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100402868), null, typeof(DynamicAlgorithms.HashSetBuilder), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			DynamicAlgorithms.HashSetBuilder.AddCallSites.AddSite.Target(DynamicAlgorithms.HashSetBuilder.AddCallSites.AddSite, this.items, item);
			return this;
		}

		public DynamicAlgorithms.HashSetBuilder Build()
		{
			return this;
		}

		public static DynamicAlgorithms.HashSetBuilder Identity(DynamicAlgorithms.HashSetBuilder builder)
		{
			return builder;
		}

		internal static class AddCallSites
		{
			public static CallSite<Action<CallSite, HashSet<object>, object>> AddSite;
		}
	}

	/// <summary>
	/// Holds a buffer of DoubleUintPair and a scratch T0 made with its parameterless constructor
	/// when the buffer is attached.
	/// </summary>
	internal sealed class PairBuffer<T0> where T0 : new()
	{
		protected dense1D<DynamicAlgorithms.DoubleUintPair> buffer;
		
		protected T0 scratch;
		
		public PairBuffer(dense1D<DynamicAlgorithms.DoubleUintPair> buffer)
		{
			this.buffer = buffer;
			this.scratch = Activator.CreateInstance<T0>();
		}
	}

	internal sealed class KeyComparer<T0>
	{
		public KeyComparer()
		{
		}

		/// <summary>
		/// Less-than ordering on two members read by name at run time. The primary member decides
		/// whenever the two sides differ, and only equal primaries fall through to the secondary.
		/// With (primary, secondary) pairs, (1, 9) before (2, 0) is true, (2, 0) before (2, 3) is
		/// true, and (2, 3) before (2, 3) is false. Each side's primary is read twice, through
		/// separate cached sites.
		/// </summary>
		public static bool functorMethod(object left, object right)
		{
			if (CompareCallSites.GetMemberFirst == null)
			{
				CompareCallSites.GetMemberFirst = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, BinderNames.itd(-100414960), typeof(DynamicAlgorithms.KeyComparer<T0>), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			dynamic leftKey = CompareCallSites.GetMemberFirst.Target(CompareCallSites.GetMemberFirst, left);
			if (CompareCallSites.GetMemberSecond == null)
			{
				CompareCallSites.GetMemberSecond = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, BinderNames.itd(-100414960), typeof(DynamicAlgorithms.KeyComparer<T0>), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			dynamic rightKey = CompareCallSites.GetMemberSecond.Target(CompareCallSites.GetMemberSecond, right);
			if (leftKey < rightKey)
			{
				return true;
			}
			if (CompareCallSites.GetMemberThird == null)
			{
				CompareCallSites.GetMemberThird = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, BinderNames.itd(-100414960), typeof(DynamicAlgorithms.KeyComparer<T0>), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			dynamic leftKeyAgain = CompareCallSites.GetMemberThird.Target(CompareCallSites.GetMemberThird, left);
			if (CompareCallSites.GetMemberFourth == null)
			{
				CompareCallSites.GetMemberFourth = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, BinderNames.itd(-100414960), typeof(DynamicAlgorithms.KeyComparer<T0>), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			dynamic rightKeyAgain = CompareCallSites.GetMemberFourth.Target(CompareCallSites.GetMemberFourth, right);
			if (leftKeyAgain > rightKeyAgain)
			{
				return false;
			}
			if (CompareCallSites.GetMemberFifth == null)
			{
				CompareCallSites.GetMemberFifth = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, BinderNames.itd(-100414948), typeof(DynamicAlgorithms.KeyComparer<T0>), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			dynamic leftSecondary = CompareCallSites.GetMemberFifth.Target(CompareCallSites.GetMemberFifth, left);
			if (CompareCallSites.GetMemberSixth == null)
			{
				CompareCallSites.GetMemberSixth = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, BinderNames.itd(-100414948), typeof(DynamicAlgorithms.KeyComparer<T0>), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			dynamic rightSecondary = CompareCallSites.GetMemberSixth.Target(CompareCallSites.GetMemberSixth, right);
			return leftSecondary < rightSecondary;
		}

		internal static class CompareCallSites
		{
			public static CallSite<Func<CallSite, object, object>> GetMemberFirst;
			
			public static CallSite<Func<CallSite, object, object>> GetMemberSecond;
			
			public static CallSite<Func<CallSite, object, object>> GetMemberThird;
			
			public static CallSite<Func<CallSite, object, object>> GetMemberFourth;
			
			public static CallSite<Func<CallSite, object, object>> GetMemberFifth;
			
			public static CallSite<Func<CallSite, object, object>> GetMemberSixth;
		}
	}

	/// <summary>
	/// Appends a value to output only when the first tags query returns false, after first passing
	/// the value to a second tags member; a true result skips both steps.
	/// </summary>
	internal sealed class FilteredCollector<T0> where T0 : new()
	{
		private EpochTagSet tags;
		
		private dense1D<T0> output;
		
		public FilteredCollector(dense1D<T0> output, EpochTagSet tags)
		{
			this.output = output;
			this.tags = tags;
		}

		public void Collect(T0 value)
		{
			object item = value;
			if (CollectCallSites.InvokeFilter == null)
			{
				CollectCallSites.InvokeFilter = CallSite<Func<CallSite, EpochTagSet, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414961), null, typeof(DynamicAlgorithms.FilteredCollector<T0>), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			dynamic found = CollectCallSites.InvokeFilter.Target(CollectCallSites.InvokeFilter, this.tags, item);
			if (!found)
			{
				if (CollectCallSites.InvokeAdd == null)
				{
					CollectCallSites.InvokeAdd = CallSite<Action<CallSite, EpochTagSet, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414860), null, typeof(DynamicAlgorithms.FilteredCollector<T0>), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				CollectCallSites.InvokeAdd.Target(CollectCallSites.InvokeAdd, this.tags, item);
				this.output.push_back(value);
			}
		}

		public static DynamicAlgorithms.FilteredCollector<T0> Create(dense1D<T0> output, EpochTagSet tags)
		{
			return new DynamicAlgorithms.FilteredCollector<T0>(output, tags);
		}

		internal static class CollectCallSites
		{
			public static CallSite<Func<CallSite, EpochTagSet, object, object>> InvokeFilter;
			
			public static CallSite<Action<CallSite, EpochTagSet, object>> InvokeAdd;
		}
	}

	/// <summary>
	/// Each holder is generic, so every closed type argument gets its own static call sites,
	/// created on first use by the method that reads them.
	/// </summary>
	private static class HashUlongCallSites<T0>
	{
		public static CallSite<Func<CallSite, Type, object, object>> TypeConvertSite;
	}

	private static class CopyCallSites<T0> where T0 : new()
	{
		public static CallSite<Func<CallSite, dense1D<T0>, object, object>> ReadSite;

		public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> WriteSite;
	}

	private static class ScatterCallSites<T0> where T0 : new()
	{
		public static CallSite<Func<CallSite, dense1D<T0>, object, object>> ReadSite;
	}

	private static class CollectMatchCallSites<T0> where T0 : new()
	{
		public static CallSite<Func<CallSite, EpochTagSet, object, object>> ReadSite;

		public static CallSite<Action<CallSite, EpochTagSet, object>> WriteSite;
	}

	private static class MergeRunsCallSites<T0> where T0 : new()
	{
		public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> WriteSite;

		public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> WriteSecond;
	}

	private static class CollectMatchesCallSites<T0> where T0 : new()
	{
		public static CallSite<Func<CallSite, object, object, object>> InvokeSite;

		public static CallSite<Action<CallSite, dense1D<T0>, object>> WriteSite;
	}
}
