/*
 * Helpers for mesh data built on the devDept.Meshing containers. The main groups are: node-value
 * averaging for tetrahedra, removing items from hash sets, a binary heap keyed on float, additive
 * interpolation, range visitors that feed collectors, a predicate-driven compaction, element-type
 * dispatch, mesh file loading, and per-element value collection for histograms. Loading runs
 * LoadMeshFile → ReadAsciiMesh, or ReadBinaryMesh when the text parse fails, and either reader
 * then calls ProcessMeshBatches. Statistics run CollectHistogram → CollectElementValues →
 * AppendMatchingElements. Arithmetic and member calls on generic or object values are bound at
 * runtime through call sites. These sites are created on first use and cached in nested static
 * generic classes, one cache per closed type combination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using devDept.Meshing;

internal static class Domain
{
	/// <summary>
	/// Resolved once when the class is first initialized; GetDefaultLabel hands back this same
	/// string instance on every call.
	/// </summary>
	public static readonly string DefaultLabel = BinderNames.GetString(-100413661);
	public static int CallCount = 0;
	public static string GetDefaultLabel()
	{
		return DefaultLabel;
	}

	/// <summary>
	/// Averages the values stored for an element's nodes and writes the mean into result. It scans
	/// up to four node ids, sums values[id] for each, divides by the number read, and returns
	/// whether the mean is strictly positive. Example: ids {4, 9, 2, MaxValue} with values 1, 2 and
	/// 3 stop at the fourth slot, giving 6 / 3 = 2.0 and a return of true.
	/// </summary>
	public static bool ComputeAverage<T, V>(ResizableVector<T> values, TetrahedronElement<V> element, MutableScalar result) where T : new() where V : new()
	{
		uint index;
		uint nodeId;
		double sum = 0;
		// At most four slots are scanned; an element with fewer real nodes marks its end with
		// uint.MaxValue.
		uint nodeCount = 4u;
		index = 0u;
		while (index < nodeCount)
		{
			nodeId = element.GetNodeId(index);

			// The break comes before index is incremented, so index ends equal to the number of
			// nodes actually summed, three in the example above.
			if (nodeId == uint.MaxValue)
			{
				break;
			}

			// The value is read as object, so the addition below binds at runtime to whatever T
			// holds. T needs an addition with a double whose result converts explicitly to double,
			// or the runtime binder throws.
			object value = values[nodeId];
			// Created on first use and kept in AverageCallSites<T, V>, so later iterations and
			// later calls with the same type pair reuse the binding.
			if (Domain.AverageCallSites<T, V>.ConvertDoubleSite == null)
			{
				Domain.AverageCallSites<T, V>.ConvertDoubleSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ConvertExplicit, typeof(double), typeof(Domain)));
			}

			Func<System.Runtime.CompilerServices.CallSite, object, double> convert = Domain.AverageCallSites<T, V>.ConvertDoubleSite.Target;
			System.Runtime.CompilerServices.CallSite convertSite = Domain.AverageCallSites<T, V>.ConvertDoubleSite;
			if (Domain.AverageCallSites<T, V>.AddAssignSite == null)
			{
				Domain.AverageCallSites<T, V>.AddAssignSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, double, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.AddAssign, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			// Equivalent to sum += value followed by an explicit cast of the result back to
			// double.
			sum = convert(convertSite, Domain.AverageCallSites<T, V>.AddAssignSite.Target(Domain.AverageCallSites<T, V>.AddAssignSite, sum, value));
			index++;
		}

		// When the first slot already holds the end marker, nothing is summed and the division is
		// skipped. result then receives 0, the method returns false, and no NaN from 0/0 appears.
		if (index > 0u)
		{		
			sum /= (double)index;
		}

		result.CopyFrom(sum);
		// A zero or negative mean is still written to result but reported as false.
		return sum > 0;
	}

	/// <summary>
	/// Removes from set every edge that appears in items, leaving items itself unchanged. Matching
	/// uses the set's comparer, so an edge listed twice is removed once and a listed edge absent
	/// from the set is skipped.
	/// </summary>
	public static void RemoveListItemsFromSet<V>(List<Edge<V>> items, HashSet<Edge<V>> set) where V : new()
	{
		int index;
		uint count;
		uint remaining;

		index = 0;
		count = (uint)items.Count;
		// The count is a snapshot taken before the loop; an empty list skips the do-while
		// entirely.
		if ((long)count != (long)index)
		{
			int next;
			do
			{
				if (set.Contains(items[index]))
				{
					set.Remove(items[index]);
				}
				// remaining is just the snapshot count; the loop ends when the next index reaches
				// it.
				remaining = count;
				next = index + 1;
				index = next;
			}
			while ((long)remaining != (long)next);
		}
	}

	/// <summary>
	/// Same job as RemoveListItemsFromSet for a dense1D: each of its GetRowCount() entries that the
	/// set holds is taken out of the set. Because getAt yields object, the membership test and the
	/// removal are bound at runtime to members of HashSet&lt;V&gt;, chosen by the runtime type of
	/// each entry. values is only read.
	/// </summary>
	public static void RemoveMatchingElements<V>(dense1D<V> values, HashSet<V> set) where V : new()
	{
		uint index = 0u;
		uint count = values.GetRowCount();
		if (count != index)
		{
			uint remaining;
			uint next;
			do
			{
				object value = values.getAt(index);
				if (Domain.RemovalCallSites<V>.IsTrueSite == null)
				{
					Domain.RemovalCallSites<V>.IsTrueSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsTrue, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
					{
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<System.Runtime.CompilerServices.CallSite, object, bool> isTrue = Domain.RemovalCallSites<V>.IsTrueSite.Target;
				System.Runtime.CompilerServices.CallSite isTrueSite = Domain.RemovalCallSites<V>.IsTrueSite;
				if (Domain.RemovalCallSites<V>.ContainsSite == null)
				{
					Domain.RemovalCallSites<V>.ContainsSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, HashSet<V>, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.GetString(-100402509), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
					{
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
					}));
				}
				// The membership result passes through the runtime IsTrue operator, so it must be
				// bool or a type that defines true. The removal site is bound only once the first
				// hit occurs.
				if (isTrue(isTrueSite, Domain.RemovalCallSites<V>.ContainsSite.Target(Domain.RemovalCallSites<V>.ContainsSite, set, value)))
				{
					if (Domain.RemovalCallSites<V>.RemoveSite == null)
					{
						Domain.RemovalCallSites<V>.RemoveSite = System.Runtime.CompilerServices.CallSite<Action<System.Runtime.CompilerServices.CallSite, HashSet<V>, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.GetString(-100403827), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
						{
							Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
							Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
						}));
					}
					Domain.RemovalCallSites<V>.RemoveSite.Target(Domain.RemovalCallSites<V>.RemoveSite, set, value);
				}
				remaining = count;
				next = index + 1u;
				index = next;
			}
			while (remaining != next);
		}
	}

	/// <summary>
	/// Reads node ids at slots 0 to 3 in that order and forwards them, so the element's node order
	/// fixes the order of the four values handed on.
	/// </summary>
	public static bool ProcessTetrahedronByIndex<T, V>(vector_fixed<T> result, TetrahedronElement<V> element, MutableScalar value, ResizableVector<T> values) where T : new() where V : new()
	{
		return Domain.ProcessTetrahedron<T>(result, element.GetNodeId(0u), element.GetNodeId(1u), element.GetNodeId(2u), element.GetNodeId(3u), value, values);
	}

	/// <summary>
	/// Three-node counterpart of ProcessTetrahedronByIndex, reading ids with GetNode at slots 0, 1
	/// and 2.
	/// </summary>
	public static bool ProcessTriangleByIndex<T, V>(vector_fixed<T> result, DynamicPredicates<V> triangle, MutableScalar value, ResizableVector<T> values) where T : new() where V : new()
	{
		return Domain.ProcessTriangle<T>(result, triangle.GetNode(0u), triangle.GetNode(1u), triangle.GetNode(2u), value, values);
	}

	/// <summary>
	/// Loads the value stored for each of the three node ids into its own new MutableScalar, in
	/// argument order. It then returns whatever MutableScalar.TryOperate4 reports for result, those
	/// three scalars and value.
	/// </summary>
	public static bool ProcessTriangle<T>(vector_fixed<T> result, uint first, uint second, uint third, MutableScalar value, ResizableVector<T> values) where T : new()
	{
		MutableScalar firstValue = new MutableScalar();
		MutableScalar secondValue = new MutableScalar();
		MutableScalar thirdValue = new MutableScalar();
		values.get_val(first, firstValue);
		values.get_val(second, secondValue);
		values.get_val(third, thirdValue);
		return MutableScalar.TryOperate4<T>(result, firstValue, secondValue, thirdValue, value);
	}

	/// <summary>
	/// Four-node counterpart of ProcessTriangle. Each id's value is fetched with get_val into a
	/// separate scalar, in id order, before TryOperate5Vector3 combines them with value into
	/// result. Its return value is passed straight back.
	/// </summary>
	public static bool ProcessTetrahedron<T>(vector_fixed<T> result, uint first, uint second, uint third, uint fourth, MutableScalar value, ResizableVector<T> values) where T : new()
	{
		MutableScalar firstValue = new MutableScalar();
		MutableScalar secondValue = new MutableScalar();
		MutableScalar thirdValue = new MutableScalar();
		MutableScalar fourthValue = new MutableScalar();
		values.get_val(first, firstValue);
		values.get_val(second, secondValue);
		values.get_val(third, thirdValue);
		values.get_val(fourth, fourthValue);
		return MutableScalar.TryOperate5Vector3<T>(result, firstValue, secondValue, thirdValue, fourthValue, value);
	}

	/// <summary>
	/// The heap lives in heap[first .. first+length), with the children of slot i at 2i+1 and 2i+2,
	/// and a parent's Item1 is never smaller than a child's, so the largest key sits at the root.
	/// Starting at hole, the larger child is pulled up into the hole level by level until the hole
	/// reaches the bottom. SiftUp then drops value back toward top, where its key belongs.
	/// </summary>
	public static void SiftDownHeap<V>(int first, int hole, int length, Tuple<float, vector_fixed<V>> value, List<Tuple<float, vector_fixed<V>>> heap) where V : new()
	{
		int top = hole;
		int child = hole;
		// Slots below lastParent have two children. Example with length 6: lastParent is 2, and
		// slot 2 has only its left child at 5, which the step after the loop handles.
		int lastParent = (length - 1) / 2;
		while (child < lastParent)
		{
			// 2*(child+1) is the right child. The test below steps back to the left child only
			// when the right key is strictly smaller, so equal keys favour the right child.
			child = 2 * (child + 1);
			if (heap[first + child].Item1 < heap[first + (child - 1)].Item1)
			{
				child--;
			}
			heap[first + hole] = heap[first + child];
			hole = child;
		}
		// An even length means the last parent has a single child at length-1; that child moves up
		// so the hole reaches the bottom. For length 6 with the hole at 2, the item at 5 moves
		// into slot 2 and the hole becomes 5.
		if (child == lastParent && length % 2 == 0)
		{
			heap[first + hole] = heap[first + (length - 1)];
			hole = length - 1;
		}
		// value has not been stored yet; SiftUp moves it up from the bottom hole but never above
		// top, the slot where this call started.
		Domain.SiftUp<V>(first, hole, top, value, heap);
	}

	/// <summary>
	/// Restores heap order over last - first items after the root is replaced by value. The hole
	/// starts at relative slot 0, and value ends wherever its key belongs.
	/// </summary>
	public static void ReplaceHeapRoot<V>(int first, int last, Tuple<float, vector_fixed<V>> value, List<Tuple<float, vector_fixed<V>>> heap) where V : new()
	{
		Domain.SiftDownHeap<V>(first, 0, last - first, value, heap);
	}

	/// <summary>
	/// Moves the last item of heap[first..last) into the root position and restores heap order over
	/// the remaining last-first-1 items. The previous root is overwritten and not kept by this
	/// method. The slot at the new end still holds the item that was moved. With fewer than two
	/// items the list is left untouched.
	/// </summary>
	public static void ShrinkHeap<V>(int first, int last, List<Tuple<float, vector_fixed<V>>> heap) where V : new()
	{
		if (2 <= last - first)
		{
			last--;
			Tuple<float, vector_fixed<V>> value = heap[last];
			Domain.ReplaceHeapRoot<V>(first, last, value, heap);
		}
	}

	/// <summary>
	/// Climbs from hole toward top while the parent's Item1 is strictly smaller than value's,
	/// shifting each such parent down one level, then stores value in the final hole. Example: keys
	/// [9, 5, 7] with a value keyed 10 at hole 2 move 9 to slot 2 and put value at slot 0. A value
	/// keyed 9 would stay at slot 2, because equal keys stop the climb.
	/// </summary>
	public static void SiftUp<V>(int first, int hole, int top, Tuple<float, vector_fixed<V>> value, List<Tuple<float, vector_fixed<V>>> heap) where V : new()
	{
		// (hole - 1) / 2 is the parent index. With hole 0 it truncates to 0, so the top < hole
		// test must be evaluated first. Otherwise the root would be compared with itself and the
		// loop could copy slot 0 onto itself forever.
		for (int parent = (hole - 1) / 2; top < hole && heap[first + parent].Item1 < value.Item1; parent = (hole - 1) / 2)
		{
			heap[first + hole] = heap[first + parent];
			hole = parent;
		}
		heap[first + hole] = value;
	}

	/// <summary>
	/// Adds an appended item to the heap by sifting it up from relative slot count-1. The item is
	/// read from the list's final element, so it lines up with that slot only when last equals
	/// heap.Count. A range of fewer than two items needs no reordering.
	/// </summary>
	public static void ReinsertLastHeapItem<V>(int first, int last, List<Tuple<float, vector_fixed<V>>> heap) where V : new()
	{
		int count = last - first;
		if (2 <= count)
		{
			Tuple<float, vector_fixed<V>> value = heap[heap.Count - 1];
			// top is 0, so the new item may rise all the way to the root.
			count--;
			Domain.SiftUp<V>(first, count, 0, value, heap);
		}
	}

	/// <summary>
	/// Adds start + step * k to each entry of values, where step is (end - start) /
	/// UnsignedCounter.GetMaxValue() and k is the next number from counter. Entries are shifted,
	/// not overwritten. Example: start 0, end 10, a maximum of 100 and counter values 50 then 100
	/// give a step of 0.1, adding 5 to the first entry and 10 to the second. T must support
	/// subtraction, multiplication by double and uint, and addition at runtime.
	/// </summary>
	public static void InterpolateValues<T>(vector_fixed<T> values, T start, T end, UnsignedCounter counter) where T : new()
	{
		// The reciprocal is taken once so each entry needs only a multiplication.
		double scale = 1.0 / UnsignedCounter.GetMaxValue();
		object startValue = start;
		if (Domain.ScaledAccumulateCallSites<T>.ConvertSite == null)
		{
			Domain.ScaledAccumulateCallSites<T>.ConvertSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(T), typeof(Domain)));
		}
		Func<System.Runtime.CompilerServices.CallSite, object, T> convert = Domain.ScaledAccumulateCallSites<T>.ConvertSite.Target;
		System.Runtime.CompilerServices.CallSite convertSite = Domain.ScaledAccumulateCallSites<T>.ConvertSite;
		if (Domain.ScaledAccumulateCallSites<T>.ScaleSite == null)
		{
			Domain.ScaledAccumulateCallSites<T>.ScaleSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, double, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Multiply, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
			{
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}));
		}
		Func<System.Runtime.CompilerServices.CallSite, object, double, object> multiply = Domain.ScaledAccumulateCallSites<T>.ScaleSite.Target;
		System.Runtime.CompilerServices.CallSite multiplySite = Domain.ScaledAccumulateCallSites<T>.ScaleSite;
		if (Domain.ScaledAccumulateCallSites<T>.SubtractSite == null)
		{
			Domain.ScaledAccumulateCallSites<T>.SubtractSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, T, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Subtract, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
			{
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Computed once before the loop: (end - start) * scale, converted back to T.
		T step = convert(convertSite, multiply(multiplySite, Domain.ScaledAccumulateCallSites<T>.SubtractSite.Target(Domain.ScaledAccumulateCallSites<T>.SubtractSite, end, startValue), scale));
		uint index = 0u;
		uint count = values.size();
		uint position = 0u;
		while (position < count)
		{
			object stepValue = step;
			if (Domain.ScaledAccumulateCallSites<T>.AddSite == null)
			{
				Domain.ScaledAccumulateCallSites<T>.AddSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, T, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Add, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			Func<System.Runtime.CompilerServices.CallSite, T, object, object> add = Domain.ScaledAccumulateCallSites<T>.AddSite.Target;
			System.Runtime.CompilerServices.CallSite addSite = Domain.ScaledAccumulateCallSites<T>.AddSite;
			T baseValue = start;
			if (Domain.ScaledAccumulateCallSites<T>.ScaleUintSite == null)
			{
				Domain.ScaledAccumulateCallSites<T>.ScaleUintSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, uint, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Multiply, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null)
				}));
			}
			// counter.functorMethod() is called exactly once per entry, in index order, so the
			// sequence it produces decides each entry's offset.
			object offset = add(addSite, baseValue, Domain.ScaledAccumulateCallSites<T>.ScaleUintSite.Target(Domain.ScaledAccumulateCallSites<T>.ScaleUintSite, stepValue, counter.functorMethod()));
			if (Domain.ScaledAccumulateCallSites<T>.ConvertElementSite == null)
			{
				Domain.ScaledAccumulateCallSites<T>.ConvertElementSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(T), typeof(Domain)));
			}
			Func<System.Runtime.CompilerServices.CallSite, object, T> convertElement = Domain.ScaledAccumulateCallSites<T>.ConvertElementSite.Target;
			System.Runtime.CompilerServices.CallSite convertElementSite = Domain.ScaledAccumulateCallSites<T>.ConvertElementSite;
			if (Domain.ScaledAccumulateCallSites<T>.AccumulateSite == null)
			{
				Domain.ScaledAccumulateCallSites<T>.AccumulateSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, T, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Add, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			// The existing entry is added to the offset and converted back to T before being
			// stored, giving values[i] = values[i] + offset.
			values[index] = convertElement(convertElementSite, Domain.ScaledAccumulateCallSites<T>.AccumulateSite.Target(Domain.ScaledAccumulateCallSites<T>.AccumulateSite, values[index], offset));
			// position and index always advance together: index addresses values, while position
			// bounds the loop by the size read before it.
			position++;
			index++;
		}
	}

	/// <summary>
	/// Feeds values[first] through values[last-1] to the collector in order. The range is
	/// half-open, so first &gt;= last does nothing.
	/// </summary>
	public static void VisitVectorRange<V>(uint first, uint last, vector_fixed<V> values, DynamicAlgorithms.FilteredCollector<V> collector) where V : new()
	{
		for (uint index = first; index < last; index++)
		{
			collector.Collect(values[index]);
		}
	}

	/// <summary>
	/// Same half-open walk as VisitVectorRange, over a dense1D read with getAt and added to a
	/// HashSetBuilder.
	/// </summary>
	public static void VisitDenseRange<V>(uint first, uint last, dense1D<V> values, DynamicAlgorithms.HashSetBuilder builder) where V : new()
	{
		for (uint index = first; index < last; index++)
		{
			builder.Add(values.getAt(index));
		}
	}

	/// <summary>
	/// Half-open walk over a list of edges. Indices are cast to int, so they must lie within the
	/// list's Count.
	/// </summary>
	public static void VisitListRange<V>(uint first, uint last, List<Edge<V>> edges, HashSetCollector<V> collector) where V : new()
	{
		for (uint index = first; index < last; index++)
		{
			collector.Add(edges[(int)index]);
		}
	}

	/// <summary>
	/// Adds every edge of the set to the collector in the set's enumeration order. Edges the
	/// collector's set already holds, by its comparer, collapse into one.
	/// </summary>
	public static void VisitHashSet<V>(HashSet<Edge<V>> edges, HashSetCollector<V> collector) where V : new()
	{
		HashSet<Edge<V>>.Enumerator enumerator = edges.GetEnumerator();
		while (enumerator.MoveNext())
		{
			collector.Add(enumerator.Current);
		}
	}

	/// <summary>
	/// Facet version of VisitHashSet: each element is passed to FacetSetCollector.Add once, in
	/// enumeration order.
	/// </summary>
	public static void VisitFacetSet<V>(HashSet<DynamicPredicates<V>> facets, FacetSetCollector<V> collector) where V : new()
	{
		HashSet<DynamicPredicates<V>>.Enumerator enumerator = facets.GetEnumerator();
		while (enumerator.MoveNext())
		{
			collector.Add(enumerator.Current);
		}
	}

	/// <summary>
	/// Moves the entries in [first, last) whose member call on predicate is true toward the front,
	/// in their original order, and returns the end of that kept run. FindFirstUnmatched skips the
	/// leading run that already passes. After that, each later passing entry is handed to
	/// values.insert at the output position, which then advances. Example with pass flags [T, F, T,
	/// F, T] over 0 to 5: the search stops at 1, entries 2 and 4 go to positions 1 and 2, and 3 is
	/// returned.
	/// </summary>
	public static uint PartitionByPredicate<V>(uint first, uint last, dense1D<V> values, EpochTagSet predicate) where V : new()
	{
		first = Domain.FindFirstUnmatched<V>(first, last, values, predicate);
		// output starts at the first failing slot, which is where the next passing entry goes.
		uint output = first;
		if (first != last)
		{
			// The failing slot that stopped the search is not tested again; the scan resumes just
			// after it.
			first += 1u;
			while (first != last)
			{
				object value = values.getAt(first);
				if (Domain.PartitionCallSites<V>.IsTrueSite == null)
				{
					Domain.PartitionCallSites<V>.IsTrueSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsTrue, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
					{
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<System.Runtime.CompilerServices.CallSite, object, bool> isTrue = Domain.PartitionCallSites<V>.IsTrueSite.Target;
				System.Runtime.CompilerServices.CallSite isTrueSite = Domain.PartitionCallSites<V>.IsTrueSite;
				if (Domain.PartitionCallSites<V>.ApplyMemberSite == null)
				{
					Domain.PartitionCallSites<V>.ApplyMemberSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, EpochTagSet, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.GetString(-100424292), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
					{
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
					}));
				}
				// A member named through BinderNames is invoked on predicate with the entry, and
				// its result is tested with the runtime IsTrue operator.
				if (isTrue(isTrueSite, Domain.PartitionCallSites<V>.ApplyMemberSite.Target(Domain.PartitionCallSites<V>.ApplyMemberSite, predicate, value)))
				{
					values.insert(output, values.getAt(first));
					output += 1u;
				}
				first += 1u;
			}
		}
		// When every entry passes, FindFirstUnmatched returns last and that value comes back
		// unchanged.
		return output;
	}

	/// <summary>
	/// Linear search returning the first index in [first, last) whose member call on predicate,
	/// after the runtime Not operator, counts as true. It returns last when there is no such index.
	/// </summary>
	private static uint FindFirstUnmatched<V>(uint first, uint last, dense1D<V> values, EpochTagSet predicate) where V : new()
	{
		while (first != last)
		{
			object value = values.getAt(first);
			if (Domain.SearchCallSites<V>.IsTrueSite == null)
			{
				Domain.SearchCallSites<V>.IsTrueSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsTrue, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			Func<System.Runtime.CompilerServices.CallSite, object, bool> isTrue = Domain.SearchCallSites<V>.IsTrueSite.Target;
			System.Runtime.CompilerServices.CallSite isTrueSite = Domain.SearchCallSites<V>.IsTrueSite;
			if (Domain.SearchCallSites<V>.NotSite == null)
			{
				Domain.SearchCallSites<V>.NotSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Not, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			Func<System.Runtime.CompilerServices.CallSite, object, object> not = Domain.SearchCallSites<V>.NotSite.Target;
			System.Runtime.CompilerServices.CallSite notSite = Domain.SearchCallSites<V>.NotSite;
			if (Domain.SearchCallSites<V>.ApplyMemberSite == null)
			{
				Domain.SearchCallSites<V>.ApplyMemberSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, EpochTagSet, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.GetString(-100424311), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			// Negation and the truth test are separate runtime operations, so the member may
			// return any type that defines ! and true, not only bool.
			if (isTrue(isTrueSite, not(notSite, Domain.SearchCallSites<V>.ApplyMemberSite.Target(Domain.SearchCallSites<V>.ApplyMemberSite, predicate, value))))
			{
				break;
			}
			first += 1u;
		}
		return first;
	}

	/// <summary>
	/// Half-open walk that adds each listed edge to a HashSetBuilder; indices follow the same
	/// int-cast rule as VisitListRange.
	/// </summary>
	public static void VisitListElements<V>(uint first, uint last, List<Edge<V>> edges, DynamicAlgorithms.HashSetBuilder builder) where V : new()
	{
		for (uint index = first; index < last; index++)
		{
			builder.Add(edges[(int)index]);
		}
	}

	/// <summary>
	/// Appends every edge of source to the end of target in enumeration order; target's existing
	/// items stay in front.
	/// </summary>
	public static void CopyHashSetToList<V>(HashSet<Edge<V>> source, List<Edge<V>> target, TetrahedronElement<V> element) where V : new()
	{
		HashSet<Edge<V>>.Enumerator enumerator = source.GetEnumerator();
		while (enumerator.MoveNext())
		{
			Edge<V> current = enumerator.Current;
			target.Add(current);
		}
	}

	/// <summary>
	/// Returns the enumeration position of the smallest edge under Edge&lt;V&gt;.EdgeLessComparer.
	/// On ties the earliest position wins, because only a strictly smaller edge replaces best. An
	/// empty set also yields 0, so 0 alone doesn't prove an element exists. The position is only
	/// meaningful while the set is unchanged, since ElementAt walks the enumeration.
	/// </summary>
	public static int FindBestIndex<V>(HashSet<Edge<V>> edges) where V : new()
	{
		int index = 0;
		int count = edges.Count;
		int best = index;
		if (index != count)
		{
			// The pre-increment starts comparisons at position 1, so position 0 is never compared
			// with itself.
			while (++index != count)
			{
				if (Edge<V>.EdgeLessComparer.functorMethod(edges.ElementAt(index), edges.ElementAt(best)))
				{
					best = index;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// Rounds halves upward toward positive infinity. 2.5 gives 3 and 2.4 gives 2. -2.5 gives -2,
	/// because its floor is -3 and -2.5 is not below -2.5.
	/// </summary>
	public static double RoundToNearestInteger(double value)
	{
		double floor = Math.Floor(value);
		if (value < floor + 0.5)
		{
			return floor;
		}

		return floor + 1.0;
	}

	/// <summary>
	/// Returns the first index in [first, last) whose item is the very same object as some
	/// candidate in [searchFirst, searchLast), or last when there is none. Identity is tested, not
	/// equality, so an equal but distinct Edge does not match. Each item is checked against the
	/// whole candidate range.
	/// </summary>
	public static int IndexOfReferenceInRange<V>(int first, int last, List<Edge<V>> items, int searchFirst, int searchLast, List<Edge<V>> candidates) where V : new()
	{
		for (; first != last; first++)
		{
			for (int candidate = searchFirst; candidate != searchLast; candidate++)
			{
				if (object.ReferenceEquals(candidates[candidate], items[first]))
				{
					return first;
				}
			}
		}
		return last;
	}

	/// <summary>
	/// result is cleared even when elements is empty, in which case the call returns 0. zeroBased
	/// selects mode 0, otherwise mode 1. Edges, triangles and tetrahedra each pass their own code
	/// to BuildNeighbors, and any other type returns -2.
	/// </summary>
	public static int CountElementsOfType<V>(dense2D<V> elements, element_type type, bool zeroBased, dense2D<V> result) where V : new()
	{
		int mode = zeroBased ? 0 : 1;
		int status = 0;
		result.clear();
		if (elements.empty())
		{
			return 0;
		}

		switch (type)
		{
		case element_type.CM2_EDGE2:
			status = NearestNodeFinder.BuildNeighbors<V>(elements, result, mode, 1);
			break;

		case element_type.CM2_FACET3:
			status = NearestNodeFinder.BuildNeighbors<V>(elements, result, mode, 2);
			break;

		case element_type.CM2_TETRA4:
			status = NearestNodeFinder.BuildNeighbors<V>(elements, result, mode, 5);
			break;

		default:
			status = -2;
			break;
		}

		return status;
	}

	/// <summary>
	/// Validates the first matrix as one element per column with one row per node, and the second
	/// as having the same column count. For edges, triangles or tetrahedra it then returns the
	/// status of NearestNodeFinder.AppendBoundary. Codes: 0 for no columns, -1 when the row count
	/// does not fit the type, -2 for a shape or content mismatch in elements, -4 for a non-empty
	/// result with the wrong row count, and -3 for a type without a branch.
	/// </summary>
	public static int ExtractElements<V>(dense2D<V> points, dense2D<V> elements, element_type type, dense2D<V> result) where V : new()
	{
		uint count = points.cols();
		int status = 0;
		if (count == 0u)
		{
			return 0;
		}
		// Mixed types are narrowed by row count before validation. Faces with 3 rows become
		// triangles, and solids with 4, 5 or 6 rows become tetrahedra, pyramids or wedges. Any
		// other combination keeps the mixed type and is checked against it.
		if (points.rows() == 3u && type == element_type.CM2_FACE_MIX)
		{
			type = element_type.CM2_FACET3;
		}
		if (points.rows() == 4u && type == element_type.CM2_SOLID_MIX)
		{
			type = element_type.CM2_TETRA4;
		}
		if (points.rows() == 5u && type == element_type.CM2_SOLID_MIX)
		{
			type = element_type.CM2_PYRAMID5;
		}
		if (points.rows() == 6u && type == element_type.CM2_SOLID_MIX)
		{
			type = element_type.CM2_WEDGE6;
		}
		// After narrowing, the row count must equal the node count MatrixDimensions gives for the
		// type.
		if (points.rows() != MatrixDimensions.GetNodeCount(Convert.ToUInt32(type)))
		{
			return -1;
		}
		if (elements.cols() != count)
		{
			return -2;
		}
		if (elements.rows() != MatrixDimensions.GetSideCount(Convert.ToUInt32(type)))
		{
			return -2;
		}
		// Column contents are checked against count, the number of columns in points, and any
		// rejection counts as a mismatch.
		if (!MeshArrayHelpers.CheckColumnsValid<V>(elements, count))
		{
			return -2;
		}
		// An empty result is accepted whatever its shape; a non-empty one must already have the
		// row count MatrixDimensions.mix gives for the type.
		if (!result.empty() && result.rows() != MatrixDimensions.mix(Convert.ToUInt32(type)))
		{
			return -4;
		}

		// Pyramids and wedges pass every check above yet reach the default branch and return -3.
		// The new Edge, DynamicPredicates or TetrahedronElement instance is what tells
		// AppendBoundary the element kind.
		switch (type)
		{
		case element_type.CM2_EDGE2:
			status = NearestNodeFinder.AppendBoundary<V>(points, elements, result, new Edge<V>());
			break;

		case element_type.CM2_FACET3:
			status = NearestNodeFinder.AppendBoundary<V>(points, elements, result, new DynamicPredicates<V>());
			break;

		case element_type.CM2_TETRA4:
			status = NearestNodeFinder.AppendBoundary<V>(points, elements, result, new TetrahedronElement<V>());
			break;

		default:
			status = -3;
			break;
		}

		return status;
	}

	/// <summary>
	/// Clears both outputs, then parses path as a text mesh. If that fails with a code from -1 to
	/// -198, the same file is reparsed as binary. A -199 from the text reader, which comes from a
	/// failed push_back or resize, is returned without the binary attempt. Exceptions from opening
	/// or reading the file are not caught here.
	/// </summary>
	public static int LoadMeshFile<T, V>(string path, dense2D<T> coordinates, dense2D<V> elements) where T : new() where V : new()
	{
		int status = -1;
		coordinates.clear();
		elements.clear();
		StreamReader streamReader = new StreamReader(path);
		if (streamReader != null)
		{
			status = Domain.ReadAsciiMesh<T, V>(streamReader, coordinates, elements);
			streamReader.Close();
		}

		// The binary attempt starts from empty outputs, because ReadAsciiMesh clears both matrices
		// whenever it returns a negative code.
		if (status < 0 && status > -199)
		{
			streamReader = new StreamReader(path);
			if (streamReader != null)
			{
				// ReadBinaryMesh opens its own stream from path; the reader created just above is
				// only closed around that call.
				status = Domain.ReadBinaryMesh<T, V>(path, coordinates, elements);
				streamReader.Close();
			}
		}

		return status;
	}

	/// <summary>
	/// Parses a text mesh of facet blocks. After a header line, each facet has a line of at least
	/// five tokens whose third to fifth are numbers, a marker line, three vertex lines carrying x,
	/// y, z in tokens two to four, and two closing marker lines. Each vertex becomes a new column
	/// of coordinates, so a corner shared by facets is stored once per facet. Returns 0 on success,
	/// -2 when the first line lacks the header marker, -3 for malformed or truncated input and -199
	/// when coordinates cannot grow. On any negative code both outputs are cleared.
	/// </summary>
	public static int ReadAsciiMesh<T, V>(StreamReader reader, dense2D<T> coordinates, dense2D<V> elements) where T : new() where V : new()
	{
		// Smallest positive facet quality seen so far. double.MaxValue means none yet, and it then
		// keeps ProcessMeshBatches from running.
		double minQuality = double.MaxValue;
		vector_fixed<double> point = new vector_fixed<double>(3u);
		// One triangle over nodes 0, 1 and 2 serves every facet.
		DynamicPredicates<V> triangle = new DynamicPredicates<V>(0u, 1u, 2u);
		int parsedCount = 0;
		int status = 0;
		string line = reader.ReadLine();
		if (line == null)
		{
			return -2;
		}
		if (!line.Contains(BinderNames.GetString(-100424202)))
		{
			return -2;
		}
		// Splitting on carriage return, space and tab leaves empty tokens wherever separators
		// repeat; the TextFilterCache predicates drop them before tokens are counted.
		char[] separator = new char[]
		{
			'\r',
			' ',
			'\t'
		};
		while (status == 0)
		{
			line = reader.ReadLine();
			// Running out of lines anywhere except straight after the end-of-solid marker counts
			// as truncated input.
			if (line == null)
			{
				status = -3;
				break;
			}
			// Lines carrying this marker are skipped whole.
			if (line.Contains(BinderNames.GetString(-100424222)))
			{
				continue;
			}
			// This marker closes a solid. End of input right after it ends parsing with status 0.
			// A following header line starts another solid, and any other line falls through and
			// is parsed as the next facet line.
			if (line.Contains(BinderNames.GetString(-100424210)))
			{
				line = reader.ReadLine();
				if (line == null)
				{
					break;
				}
				if (line.Contains(BinderNames.GetString(-100424202)))
				{
					continue;
				}
			}
			if (Domain.TextFilterCache<T, V>.FirstFilter == null)
			{
				Domain.TextFilterCache<T, V>.FirstFilter = new Func<string, bool>(Domain.TextFilterCache<T, V>.Instance.IsNonEmptyHeaderToken);
			}
			string[] tokens = line.Split(separator).Where(Domain.TextFilterCache<T, V>.FirstFilter).ToArray<string>();
			double parsed;
			parsedCount = 0;
			// The three numbers on the facet line are parsed only as a check and then discarded;
			// coordinates come only from the vertex lines. More than four tokens are required so
			// that indices 2 to 4 exist.
			if (tokens.Count<string>() > 4 && double.TryParse(tokens[2], NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) && double.TryParse(tokens[3], NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) && double.TryParse(tokens[4], NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
			{
				parsedCount = 3;
			}
			if (parsedCount != 3)
			{
				status = -3;
				break;
			}
			line = reader.ReadLine();
			if (line == null)
			{
				status = -3;
				break;
			}
			if (!line.Contains(BinderNames.GetString(-100424225)))
			{
				status = -3;
				break;
			}
			// The status test stops the vertex loop at the first failing line, and the check after
			// the loop then leaves the outer loop.
			for (uint vertex = 0u; status == 0 && vertex < 3u; vertex += 1u)
			{
				line = reader.ReadLine();
				if (line == null)
				{
					status = -3;
					break;
				}
				tokens = line.Split(separator);
				if (Domain.TextFilterCache<T, V>.SecondFilter == null)
				{
					Domain.TextFilterCache<T, V>.SecondFilter = new Func<string, bool>(Domain.TextFilterCache<T, V>.Instance.IsNonEmptyDataToken);
				}
				tokens = tokens.Where(Domain.TextFilterCache<T, V>.SecondFilter).ToArray<string>();
				parsedCount = 0;
				double x, y, z;
				// Token 0 is skipped. Tokens 1 to 3 must parse under the invariant culture, so a
				// decimal comma yields -3.
				if (tokens.Count<string>() > 3 && double.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(tokens[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y) && double.TryParse(tokens[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
				{
					point[0u] = x;
					point[1u] = y;
					point[2u] = z;
					parsedCount = 3;
				}
				if (parsedCount != 3)
				{
					status = -3;
				}
				else if (!MatrixAlgorithms.push_back<double, T>(point, coordinates))
				{
					status = -199;
				}
			}
			if (status != 0)
			{
				break;
			}
			line = reader.ReadLine();
			if (line == null)
			{
				status = -3;
				break;
			}
			if (!line.Contains(BinderNames.GetString(-100424242)))
			{
				status = -3;
				break;
			}
			line = reader.ReadLine();
			if (line == null)
			{
				status = -3;
				break;
			}
			if (!line.Contains(BinderNames.GetString(-100424648)))
			{
				status = -3;
				break;
			}
			// Quality is measured on the triangle as it stands before the call below. Only
			// positive values can lower minQuality, so degenerate facets never set the tolerance.
			double quality = triangle.ComputeQualityMeasure<T>(coordinates);
			if (quality > 0.0 && quality < minQuality)
			{
				minQuality = quality;
			}
			// After each facet, a static member of VectorMath2 named through BinderNames is
			// invoked at runtime with the boxed count 3 and the triangle's node vector.
			object nodeCount = 3u;
			if (Domain.ElementCallSites<T, V>.InvokeStaticSite == null)
			{
				Domain.ElementCallSites<T, V>.InvokeStaticSite = System.Runtime.CompilerServices.CallSite<Action<System.Runtime.CompilerServices.CallSite, Type, object, vector_fixed<V>>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.GetString(-100424663), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null)
				}));
			}
			Domain.ElementCallSites<T, V>.InvokeStaticSite.Target(Domain.ElementCallSites<T, V>.InvokeStaticSite, typeof(VectorMath2), nodeCount, triangle.nodes());
		}
		if (status == 0)
		{
			// Every facet adds three coordinate columns, so elements gets one column per facet; 12
			// columns give a 3 by 4 matrix. FillIndexed is then applied over all its entries with
			// a start of 0.
			if (!elements.resize(3u, coordinates.cols() / 3u))
			{
				status = -199;
			}
			else
			{
				DenseAlgorithms.FillIndexed<V>(elements, 0u, elements.entries());
			}
		}
		if (status == 0 && minQuality > 0.0 && minQuality < double.MaxValue)
		{
			// The tolerance scales with the square root of the smallest positive quality: a
			// minimum of 4.0 gives 2 × 0.05 = 0.1.
			status = Domain.ProcessMeshBatches<T, V>(Math.Sqrt(minQuality) * 0.05, coordinates, elements);
		}
		// Clearing on failure leaves nothing partial behind for LoadMeshFile's binary retry.
		if (status < 0)
		{
			coordinates.clear();
			elements.clear();
		}
		return status;
	}

	/// <summary>
	/// Parses a binary triangle mesh: an 80-byte header, a 32-bit facet count, then per facet a
	/// normal and three vertices of three 32-bit floats each, followed by a 2-byte trailer.
	/// Vertices are appended as columns of coordinates in file order. They then go through the same
	/// element fill, tolerance and cleanup steps as ReadAsciiMesh. Returns -2 for a short header,
	/// -3 for a short count or truncated facet, -199 when coordinates cannot grow, and otherwise 0
	/// or the negative ProcessMeshBatches status.
	/// </summary>
	public static int ReadBinaryMesh<T, V>(string path, dense2D<T> coordinates, dense2D<V> elements) where T : new() where V : new()
	{
		double minQuality = double.MaxValue;
		int status = 0;
		vector_fixed<T> normal = new vector_fixed<T>(3u);
		vector_fixed<T> vertex = new vector_fixed<T>(3u);
		DynamicPredicates<V> triangle = new DynamicPredicates<V>(0u, 1u, 2u);
		int facetCount = 0;
		float value = 0f;
		// Passed as swapBytes false, so every number is decoded by BitConverter in the host's byte
		// order.
		bool littleEndian = false;
		byte[] buffer = new byte[256];
		BinaryReader binaryReader = new BinaryReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read));
		// The header is stored at buffer offset 2 and only its length is checked.
		if (binaryReader.Read(buffer, 2, 80) != 80)
		{
			binaryReader.Close();
			return -2;
		}
		if (Domain.ReadIntFromStream(binaryReader, ref facetCount, littleEndian) == 0)
		{
			binaryReader.Close();
			return -3;
		}
		// A zero or negative count skips the loop and yields a 3 by 0 elements matrix.
		for (int facet = 0; status == 0 && facet < facetCount; facet++)
		{
			// The normal is converted to T and kept in normal, but only the vertices are added to
			// coordinates.
			for (uint component = 0u; status == 0 && component < 3u; component += 1u)
			{
				if (Domain.ReadFloatFromStream(binaryReader, ref value, littleEndian) != 0)
				{
					object boxedValue = value;
					if (Domain.ReaderCallSites<T, V>.ConvertValueSite == null)
					{
						Domain.ReaderCallSites<T, V>.ConvertValueSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(T), typeof(Domain)));
					}
					normal[component] = Domain.ReaderCallSites<T, V>.ConvertValueSite.Target(Domain.ReaderCallSites<T, V>.ConvertValueSite, boxedValue);
				}
				else
				{
					status = -3;
				}
			}
			for (int corner = 0; status == 0 && corner < 3; corner++)
			{
				for (uint component = 0u; status == 0 && component < 3u; component += 1u)
				{
					if (Domain.ReadFloatFromStream(binaryReader, ref value, littleEndian) != 0)
					{
						object boxedValue = value;
						if (Domain.ReaderCallSites<T, V>.ConvertDimSite == null)
						{
							Domain.ReaderCallSites<T, V>.ConvertDimSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(T), typeof(Domain)));
						}
						vertex[component] = Domain.ReaderCallSites<T, V>.ConvertDimSite.Target(Domain.ReaderCallSites<T, V>.ConvertDimSite, boxedValue);
					}
					else
					{
						status = -3;
					}
				}
				if (status == 0 && !MatrixAlgorithms.push_back<T, T>(vertex, coordinates))
				{
					status = -199;
				}
			}
			if (status != 0)
			{
				break;
			}
			// A short read here sets -3, but the facet's quality and the VectorMath2 call still
			// run before the loop condition ends parsing.
			if (binaryReader.Read(buffer, 2, 2) != 2)
			{
				status = -3;
			}
			// Same positive-only minimum as in ReadAsciiMesh, feeding the same tolerance formula
			// below.
			double quality = triangle.ComputeQualityMeasure<T>(coordinates);
			if (quality > 0.0 && quality < minQuality)
			{
				minQuality = quality;
			}
			object nodeCount = 3u;
			if (Domain.ReaderCallSites<T, V>.InvokeStaticSite == null)
			{
				Domain.ReaderCallSites<T, V>.InvokeStaticSite = System.Runtime.CompilerServices.CallSite<Action<System.Runtime.CompilerServices.CallSite, Type, object, vector_fixed<V>>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.GetString(-100424682), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null)
				}));
			}
			Domain.ReaderCallSites<T, V>.InvokeStaticSite.Target(Domain.ReaderCallSites<T, V>.InvokeStaticSite, typeof(VectorMath2), nodeCount, triangle.nodes());
		}
		// The reader is closed before post-processing, so the steps below work only on the loaded
		// matrices.
		binaryReader.Close();
		if (status == 0)
		{
			if (!elements.resize(3u, coordinates.cols() / 3u))
			{
				status = -199;
			}
			else
			{
				DenseAlgorithms.FillIndexed<V>(elements, 0u, elements.entries());
			}
		}
		if (status == 0 && minQuality > 0.0 && minQuality < double.MaxValue)
		{
			status = Domain.ProcessMeshBatches<T, V>(Math.Sqrt(minQuality) * 0.05, coordinates, elements);
		}
		if (status < 0)
		{
			coordinates.clear();
			elements.clear();
		}
		return status;
	}

	/// <summary>
	/// Reads four bytes and decodes them as a 32-bit integer with BitConverter in host byte order,
	/// reversing them first when swapBytes is set. Returns 1 on success and 0 on a short read,
	/// which leaves value untouched. Example on a little-endian host: bytes 01 00 00 00 give 1, or
	/// 16777216 with swapping.
	/// </summary>
	public static int ReadIntFromStream(BinaryReader reader, ref int value, bool swapBytes)
	{
		byte[] bytes = new byte[256];
		if (reader.Read(bytes, 0, 4) != 4)
		{
			return 0;
		}
		if (swapBytes)
		{
			byte b = bytes[0];
			bytes[0] = bytes[3];
			bytes[3] = b;
			b = bytes[1];
			bytes[1] = bytes[2];
			bytes[2] = b;
		}
		value = BitConverter.ToInt32(bytes, 0);
		return 1;
	}

	/// <summary>
	/// Float counterpart of ReadIntFromStream, with the same four-byte read, optional reversal and
	/// 1-or-0 result.
	/// </summary>
	public static int ReadFloatFromStream(BinaryReader reader, ref float value, bool swapBytes)
	{
		byte[] bytes = new byte[256];
		if (reader.Read(bytes, 0, 4) != 4)
		{
			return 0;
		}
		if (swapBytes)
		{
			byte b = bytes[0];
			bytes[0] = bytes[3];
			bytes[3] = b;
			b = bytes[1];
			bytes[1] = bytes[2];
			bytes[2] = b;
		}
		value = BitConverter.ToSingle(bytes, 0);
		return 1;
	}

	/// <summary>
	/// Runs DenseMatrixKernels.ApplyRange over element columns in batches of 100000 with tolerance
	/// 0, then once over all columns with the given tolerance. FilterRowsByFlag and
	/// FilterColumnsUnique follow, and one flags vector is shared by every step. Each step runs
	/// only while the status is non-negative, and a positive final status is reported as 0.
	/// </summary>
	public static int ProcessMeshBatches<T, V>(double tolerance, dense2D<T> coordinates, dense2D<V> elements) where T : new() where V : new()
	{
		uint count = elements.cols();
		dense1D<V> flags = new dense1D<V>();
		int status = 0;
		// Example: 250000 columns give batches starting at 0, 100000 and 200000 with lengths
		// 100000, 100000 and 50000. With no columns this loop is skipped, but the full-range steps
		// below still run.
		for (uint start = 0u; status >= 0 && start < count; start += 100000u)
		{
			// Min against cols() shortens the last batch to what remains, keeping the sub-matrix
			// inside elements.
			uint length = Math.Min(start + 100000u, elements.cols()) - start;
			dense2D<V> batch = elements.sub_matrix(0u, start, elements.rows(), length);
			status = DenseMatrixKernels.ApplyRange<T, V>(coordinates, batch, flags, 0.0, 0u);
		}
		if (status >= 0)
		{
			status = DenseMatrixKernels.ApplyRange<T, V>(coordinates, elements, flags, tolerance, 0u);
		}
		if (status >= 0)
		{
			status = DenseMatrixKernels.FilterRowsByFlag<V>(elements, flags, true);
		}
		if (status >= 0)
		{
			status = DenseMatrixKernels.FilterColumnsUnique<T, V>(coordinates, elements, flags, 0u);
		}
		if (status > 0)
		{
			status = 0;
		}
		return status;
	}

	/// <summary>
	/// Collapses each run of adjacent equal pairs in [first, last) to one pair, comparing both
	/// Item1 and Item2, and returns the new end. The list keeps its length, and entries past the
	/// returned end hold leftover values. Only neighbours are compared, so equal pairs that are not
	/// adjacent both survive. Example: (1,2),(1,2),(3,4),(3,4),(5,6) leaves (1,2),(3,4),(5,6) in
	/// the first three slots and returns 3.
	/// </summary>
	public static uint RemoveDuplicatePairs(uint first, uint last, List<Tuple<uint, uint>> pairs)
	{
		if (first != last)
		{
			uint unique = first;
			while (++first != last)
			{
				// Until the first duplicate nothing moves; unique simply trails first by one.
				if (pairs[(int)first].Item1 == pairs[(int)unique].Item1 && pairs[(int)first].Item2 == pairs[(int)unique].Item2)
				{
					// From the first duplicate on, each pair that differs from the last kept one
					// is copied into the slot after it.
					while (++first != last)
					{
						if (pairs[(int)first].Item1 != pairs[(int)unique].Item1 || pairs[(int)first].Item2 != pairs[(int)unique].Item2)
						{
							unique += 1u;
							pairs[(int)unique] = pairs[(int)first];
						}
					}
					return unique + 1u;
				}
				unique = first;
			}
		}
		// No duplicates, or an empty range, returns last with the list untouched.
		return last;
	}

	/// <summary>
	/// Fills a new dense1D with one value per element through CollectElementValues and hands it to
	/// result.process only when that returns 0. Any other status leaves result untouched.
	/// </summary>
	public static int CollectHistogram<T, V>(dense2D<T> coordinates, dense2D<V> elements, element_type type, histogram<T, V> result) where T : new() where V : new()
	{
		dense1D<T> values = new dense1D<T>();
		int status = Domain.CollectElementValues<T, V>(coordinates, elements, type, values);
		if (status == 0)
		{
			result.process(values);
		}
		return status;
	}

	/// <summary>
	/// Sizes values to one entry per element column, starting from 0.0, then fills them for
	/// triangle or tetrahedron meshes through AppendMatchingElements. Returns 0 for no elements, -2
	/// when ValidateElements rejects the connectivity against the point count, -199 when sizing
	/// fails, and -3 for types without a branch, clearing values in that case. Edge meshes return 0
	/// with the entries left as sized.
	/// </summary>
	public static int CollectElementValues<T, V>(dense2D<T> coordinates, dense2D<V> elements, element_type type, dense1D<T> values) where T : new() where V : new()
	{
		uint pointCount = coordinates.cols();
		uint elementCount = elements.cols();
		int status = 0;
		// Boxed double, so the sizing member bound at runtime receives 0.0 as the initial entry
		// value.
		object initialValue = 0.0;
		values.clear();
		if (elementCount == 0u)
		{
			return 0;
		}
		if (!MeshArrayHelpers.ValidateElements<V>(elements, type, pointCount))
		{
			return -2;
		}
		if (Domain.CountCallSites<T, V>.IsTrueSite == null)
		{
			Domain.CountCallSites<T, V>.IsTrueSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsTrue, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
			{
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
			}));
		}
		Func<System.Runtime.CompilerServices.CallSite, object, bool> isTrue = Domain.CountCallSites<T, V>.IsTrueSite.Target;
		System.Runtime.CompilerServices.CallSite isTrueSite = Domain.CountCallSites<T, V>.IsTrueSite;
		if (Domain.CountCallSites<T, V>.NotSite == null)
		{
			Domain.CountCallSites<T, V>.NotSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Not, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
			{
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
			}));
		}
		Func<System.Runtime.CompilerServices.CallSite, object, object> not = Domain.CountCallSites<T, V>.NotSite.Target;
		System.Runtime.CompilerServices.CallSite notSite = Domain.CountCallSites<T, V>.NotSite;
		if (Domain.CountCallSites<T, V>.GetRangeSite == null)
		{
			Domain.CountCallSites<T, V>.GetRangeSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, dense1D<T>, uint, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.GetString(-100424701), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
			{
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
			}));
		}
		// The sizing member is invoked on values with the element count and the initial value. A
		// result that counts as false makes the call return -199.
		if (isTrue(isTrueSite, not(notSite, Domain.CountCallSites<T, V>.GetRangeSite.Target(Domain.CountCallSites<T, V>.GetRangeSite, values, elementCount, initialValue))))
		{
			return -199;
		}
		// Mixed types are narrowed by row count as in ExtractElements; pyramids and wedges then
		// reach the default branch and return -3.
		if (elements.rows() == 3u && type == element_type.CM2_FACE_MIX)
		{
			type = element_type.CM2_FACET3;
		}
		if (elements.rows() == 4u && type == element_type.CM2_SOLID_MIX)
		{
			type = element_type.CM2_TETRA4;
		}
		if (elements.rows() == 5u && type == element_type.CM2_SOLID_MIX)
		{
			type = element_type.CM2_PYRAMID5;
		}
		if (elements.rows() == 6u && type == element_type.CM2_SOLID_MIX)
		{
			type = element_type.CM2_WEDGE6;
		}
		switch (type)
		{
		case element_type.CM2_FACET3:
			Domain.AppendMatchingElements<T, V>(coordinates, elements, values, new DynamicPredicates<V>());
			break;
		case element_type.CM2_TETRA4:
			Domain.AppendMatchingElements<T, V>(coordinates, elements, values, new TetrahedronElement<V>());
			break;
		case element_type.CM2_EDGE2:
			break;
		default:
			status = -3;
			break;
		}

		if (status != 0)
		{
			values.clear();
		}

		return status;
	}

	/// <summary>
	/// Walks elements column by column, starting at begin() and stepping by ld(). Each column is
	/// wrapped in a DynamicPredicates or TetrahedronElement view, chosen from prototype's type. A
	/// member called on that view with coordinates supplies the value stored into values at the
	/// column's index. Only prototype's type is consulted; its contents are not read.
	/// </summary>
	public static void AppendMatchingElements<T, V>(dense2D<T> coordinates, dense2D<V> elements, dense1D<T> values, object prototype) where T : new() where V : new()
	{
		uint count = elements.cols();
		uint stride = elements.ld();
		// offset is the storage position of the current column; adding ld() after each column
		// moves it to the start of the next.
		uint offset = elements.begin();

		object element = null;
		for (uint index = 0u; index < count; index += 1u)
		{
			if (Domain.AssignmentCallSites<T, V>.FirstTruthSite == null)
			{
				Domain.AssignmentCallSites<T, V>.FirstTruthSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsTrue, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			Func<System.Runtime.CompilerServices.CallSite, object, bool> firstTruth = Domain.AssignmentCallSites<T, V>.FirstTruthSite.Target;
			System.Runtime.CompilerServices.CallSite firstTruthSite = Domain.AssignmentCallSites<T, V>.FirstTruthSite;
			if (Domain.AssignmentCallSites<T, V>.TypeEqualsSite == null)
			{
				Domain.AssignmentCallSites<T, V>.TypeEqualsSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, Type, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Equal, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null)
				}));
			}
			Func<System.Runtime.CompilerServices.CallSite, object, Type, object> typeEquals = Domain.AssignmentCallSites<T, V>.TypeEqualsSite.Target;
			System.Runtime.CompilerServices.CallSite typeEqualsSite = Domain.AssignmentCallSites<T, V>.TypeEqualsSite;
			if (Domain.AssignmentCallSites<T, V>.ToTypeSite == null)
			{
				Domain.AssignmentCallSites<T, V>.ToTypeSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.GetString(-100424696), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			// The type test runs for every column. A member called on prototype yields a value
			// compared with == against the Type, and the runtime truth test picks the branch.
			if (firstTruth(firstTruthSite, typeEquals(typeEqualsSite, Domain.AssignmentCallSites<T, V>.ToTypeSite.Target(Domain.AssignmentCallSites<T, V>.ToTypeSite, prototype), typeof(DynamicPredicates<V>))))
			{
				element = new DynamicPredicates<V>(offset, elements);
			}
			else
			{
				if (Domain.AssignmentCallSites<T, V>.SecondTruthSite == null)
				{
					Domain.AssignmentCallSites<T, V>.SecondTruthSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsTrue, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
					{
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<System.Runtime.CompilerServices.CallSite, object, bool> secondTruth = Domain.AssignmentCallSites<T, V>.SecondTruthSite.Target;
				System.Runtime.CompilerServices.CallSite secondTruthSite = Domain.AssignmentCallSites<T, V>.SecondTruthSite;
				if (Domain.AssignmentCallSites<T, V>.TypeMatchSite == null)
				{
					Domain.AssignmentCallSites<T, V>.TypeMatchSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, Type, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Equal, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
					{
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null)
					}));
				}
				Func<System.Runtime.CompilerServices.CallSite, object, Type, object> typeMatch = Domain.AssignmentCallSites<T, V>.TypeMatchSite.Target;
				System.Runtime.CompilerServices.CallSite typeMatchSite = Domain.AssignmentCallSites<T, V>.TypeMatchSite;
				if (Domain.AssignmentCallSites<T, V>.FromTypeSite == null)
				{
					Domain.AssignmentCallSites<T, V>.FromTypeSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.GetString(-100424587), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
					{
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
					}));
				}
				// When neither type matches, element keeps the previous column's view, or null on
				// the first column.
				if (secondTruth(secondTruthSite, typeMatch(typeMatchSite, Domain.AssignmentCallSites<T, V>.FromTypeSite.Target(Domain.AssignmentCallSites<T, V>.FromTypeSite, prototype), typeof(TetrahedronElement<V>))))
				{
					element = new TetrahedronElement<V>(offset, elements);
				}
			}
			if (Domain.AssignmentCallSites<T, V>.AssignSite == null)
			{
				Domain.AssignmentCallSites<T, V>.AssignSite = System.Runtime.CompilerServices.CallSite<Action<System.Runtime.CompilerServices.CallSite, dense1D<T>, uint, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.GetString(-100424606), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			Action<System.Runtime.CompilerServices.CallSite, dense1D<T>, uint, object> assign = Domain.AssignmentCallSites<T, V>.AssignSite.Target;
			System.Runtime.CompilerServices.CallSite assignSite = Domain.AssignmentCallSites<T, V>.AssignSite;
			if (Domain.AssignmentCallSites<T, V>.CopyInvokeSite == null)
			{
				Domain.AssignmentCallSites<T, V>.CopyInvokeSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, dense2D<T>, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.GetString(-100424593), null, typeof(Domain), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null)
				}));
			}
			// The view's member is invoked with coordinates, and its result is written at position
			// index of values through a member bound at runtime.
			assign(assignSite, values, index, Domain.AssignmentCallSites<T, V>.CopyInvokeSite.Target(Domain.AssignmentCallSites<T, V>.CopyInvokeSite, element, coordinates));
			offset += stride;
		}
	}

	/// <summary>
	/// Predicate object holding an owner and a fixed extra argument. functorMethod invokes a member
	/// named through BinderNames on owner with the tested value and that argument, then converts
	/// the result to bool at runtime. A result with no conversion to bool makes the runtime binder
	/// throw.
	/// </summary>
	internal sealed class NodeValueSelector
	{
		private object argument;

		private object owner;

		public NodeValueSelector(object owner, object argument)
		{
			this.owner = owner;
			this.argument = argument;
		}

		public bool functorMethod(object value)
		{
			if (Domain.NodeValueSelector.PredicateCallSites.BoolSite == null)
			{
				Domain.NodeValueSelector.PredicateCallSites.BoolSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(bool), typeof(Domain.NodeValueSelector)));
			}
			Func<System.Runtime.CompilerServices.CallSite, object, bool> toBool = Domain.NodeValueSelector.PredicateCallSites.BoolSite.Target;
			System.Runtime.CompilerServices.CallSite toBoolSite = Domain.NodeValueSelector.PredicateCallSites.BoolSite;
			if (Domain.NodeValueSelector.PredicateCallSites.InvokeSite == null)
			{
				Domain.NodeValueSelector.PredicateCallSites.InvokeSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.GetString(-100424297), null, typeof(Domain.NodeValueSelector), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			return toBool(toBoolSite, Domain.NodeValueSelector.PredicateCallSites.InvokeSite.Target(Domain.NodeValueSelector.PredicateCallSites.InvokeSite, owner, value, argument));
		}

		/// <summary>
		/// Call sites shared by every NodeValueSelector instance, created on first use.
		/// </summary>
		internal static class PredicateCallSites
		{
			public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object, object, object>> InvokeSite;

			public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> BoolSite;
		}
	}

	/// <summary>
	/// Adapter that adds edges to a set it receives by reference, so additions are visible to
	/// whoever owns that set. Add returns the same collector for chaining, and an edge the set
	/// already holds, by its comparer, is ignored. Finish and Passthrough return the collector as
	/// it is.
	/// </summary>
	internal sealed class HashSetCollector<T0> where T0 : new()
	{
		protected HashSet<Edge<T0>> Items;

		public HashSetCollector(HashSet<Edge<T0>> items)
		{
			Items = items;
		}

		public static HashSetCollector<T0> Wrap(HashSet<Edge<T0>> items)
		{
			return new HashSetCollector<T0>(items);
		}

		public HashSetCollector<T0> Add(Edge<T0> edge)
		{
			Items.Add(edge);
			return this;
		}

		public HashSetCollector<T0> Finish()
		{
			return this;
		}

		public static HashSetCollector<T0> Passthrough(HashSetCollector<T0> collector)
		{
			return collector;
		}
	}

	/// <summary>
	/// Facet counterpart of HashSetCollector, with the same by-reference set, chaining and
	/// duplicate handling.
	/// </summary>
	internal sealed class FacetSetCollector<T0> where T0 : new()
	{
		protected HashSet<DynamicPredicates<T0>> Items;

		public FacetSetCollector(HashSet<DynamicPredicates<T0>> items)
		{
			Items = items;
		}

		public static FacetSetCollector<T0> Wrap(HashSet<DynamicPredicates<T0>> items)
		{
			return new FacetSetCollector<T0>(items);
		}

		public FacetSetCollector<T0> Add(DynamicPredicates<T0> facet)
		{
			Items.Add(facet);
			return this;
		}

		public FacetSetCollector<T0> Finish()
		{
			return this;
		}

		public static FacetSetCollector<T0> Passthrough(FacetSetCollector<T0> collector)
		{
			return collector;
		}
	}

	/// <summary>
	/// Holds one shared instance and two delegates bound to its token filters. ReadAsciiMesh
	/// creates the delegates lazily, once per type pair, and every later line reuses them. Both
	/// filters keep a token only when it is neither null nor empty.
	/// </summary>
	[System.Serializable]
	private sealed class TextFilterCache<T0, T1> where T0 : new() where T1 : new()
	{
		public static Func<string, bool> FirstFilter;

		public static Func<string, bool> SecondFilter;

		public static readonly Domain.TextFilterCache<T0, T1> Instance = new Domain.TextFilterCache<T0, T1>();

		public TextFilterCache()
		{
		}

		internal bool IsNonEmptyHeaderToken(string token)
		{
			return !string.IsNullOrEmpty(token);
		}

		internal bool IsNonEmptyDataToken(string token)
		{
			return !string.IsNullOrEmpty(token);
		}
	}

	/// <summary>
	/// Predicate that is false unless key equals a fixed string from BinderNames. When it does, it
	/// evaluates first.M(value) and, if needed, second.M(value) at runtime, where M is a member
	/// named through BinderNames. The two results are combined like &amp;&amp; and converted to
	/// bool.
	/// </summary>
	internal sealed class TripleSelector
	{
		private object key;

		private object first;

		private object second;

		public TripleSelector(object key, object first, object second)
		{
			this.key = key;
			this.first = first;
			this.second = second;
		}

		public bool functorMethod(object value)
		{
			if (Domain.TripleSelector.SelectorCallSites.TruthSite == null)
			{
				Domain.TripleSelector.SelectorCallSites.TruthSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsTrue, typeof(Domain.TripleSelector), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
				}));
			}
			Func<System.Runtime.CompilerServices.CallSite, object, bool> isTrue = Domain.TripleSelector.SelectorCallSites.TruthSite.Target;
			System.Runtime.CompilerServices.CallSite isTrueSite = Domain.TripleSelector.SelectorCallSites.TruthSite;
			if (Domain.TripleSelector.SelectorCallSites.StringEqualSite == null)
			{
				Domain.TripleSelector.SelectorCallSites.StringEqualSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, string, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Equal, typeof(Domain.TripleSelector), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
				{
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
					Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.Constant, null)
				}));
			}
			// When key does not equal the string, neither member is called and the method returns
			// false.
			if (isTrue(isTrueSite, Domain.TripleSelector.SelectorCallSites.StringEqualSite.Target(Domain.TripleSelector.SelectorCallSites.StringEqualSite, this.key, BinderNames.GetString(-100412217))))
			{
				if (Domain.TripleSelector.SelectorCallSites.ConvertBoolSite == null)
				{
					Domain.TripleSelector.SelectorCallSites.ConvertBoolSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(bool), typeof(Domain.TripleSelector)));
				}
				Func<System.Runtime.CompilerServices.CallSite, object, bool> toBool = Domain.TripleSelector.SelectorCallSites.ConvertBoolSite.Target;
				System.Runtime.CompilerServices.CallSite toBoolSite = Domain.TripleSelector.SelectorCallSites.ConvertBoolSite;
				if (Domain.TripleSelector.SelectorCallSites.MemberInvokeSite == null)
				{
					Domain.TripleSelector.SelectorCallSites.MemberInvokeSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.GetString(-100414804), null, typeof(Domain.TripleSelector), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
					{
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
					}));
				}
				object firstResult = Domain.TripleSelector.SelectorCallSites.MemberInvokeSite.Target(Domain.TripleSelector.SelectorCallSites.MemberInvokeSite, this.first, value);
				if (Domain.TripleSelector.SelectorCallSites.NotSite == null)
				{
					Domain.TripleSelector.SelectorCallSites.NotSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsFalse, typeof(Domain.TripleSelector), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
					{
						Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
					}));
				}
				object combined;
				// NotSite applies the runtime IsFalse operator, which gives && its short circuit.
				// A first result that counts as false is returned as it is, without calling
				// second.
				if (!Domain.TripleSelector.SelectorCallSites.NotSite.Target(Domain.TripleSelector.SelectorCallSites.NotSite, firstResult))
				{
					if (Domain.TripleSelector.SelectorCallSites.AndSite == null)
					{
						Domain.TripleSelector.SelectorCallSites.AndSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.BinaryOperationLogical, System.Linq.Expressions.ExpressionType.And, typeof(Domain.TripleSelector), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
						{
							Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
							Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
						}));
					}
					Func<System.Runtime.CompilerServices.CallSite, object, object, object> and = Domain.TripleSelector.SelectorCallSites.AndSite.Target;
					System.Runtime.CompilerServices.CallSite andSite = Domain.TripleSelector.SelectorCallSites.AndSite;
					if (Domain.TripleSelector.SelectorCallSites.MemberCallSite == null)
					{
						Domain.TripleSelector.SelectorCallSites.MemberCallSite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.GetString(-100414804), null, typeof(Domain.TripleSelector), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
						{
							Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), 
							Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
						}));
					}
					// Logical And over both results, bound at runtime the way && binds on dynamic
					// operands.
					combined = and(andSite, firstResult, Domain.TripleSelector.SelectorCallSites.MemberCallSite.Target(Domain.TripleSelector.SelectorCallSites.MemberCallSite, this.second, value));
				}
				else
				{
					combined = firstResult;
				}
				return toBool(toBoolSite, combined);
			}
			return false;
		}

		/// <summary>
		/// Call sites shared by every TripleSelector instance, created on first use.
		/// </summary>
		internal static class SelectorCallSites
		{
			public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, string, object>> StringEqualSite;

			public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> TruthSite;

			public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object, object>> MemberInvokeSite;

			public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object, object>> MemberCallSite;

			public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object, object>> AndSite;

			public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> NotSite;

			public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> ConvertBoolSite;
		}
	}

	/// <summary>
	/// Call-site cache for InterpolateValues. Each T gets its own set, so a binding made for one
	/// element type is never reused for another.
	/// </summary>
	private static class ScaledAccumulateCallSites<T0> where T0 : new()
	{
		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> SubtractSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, double, object>> ScaleSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, uint, object>> ScaleUintSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> AddSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> AccumulateSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertElementSite;
	}

	/// <summary>
	/// Call-site cache for PartitionByPredicate, kept apart from the one used by
	/// FindFirstUnmatched.
	/// </summary>
	private static class PartitionCallSites<T0> where T0 : new()
	{
		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, EpochTagSet, object, object>> ApplyMemberSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> IsTrueSite;
	}

	/// <summary>
	/// Call-site cache for FindFirstUnmatched, holding the member call, the runtime negation and
	/// the truth test.
	/// </summary>
	private static class SearchCallSites<T0> where T0 : new()
	{
		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, EpochTagSet, object, object>> ApplyMemberSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>> NotSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> IsTrueSite;
	}

	/// <summary>
	/// Call-site cache for ComputeAverage, one per pair of value and node types.
	/// </summary>
	private static class AverageCallSites<T0, T1> where T0 : new() where T1 : new()
	{
		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, double, object, object>> AddAssignSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, double>> ConvertDoubleSite;
	}

	/// <summary>
	/// Cache for the per-facet VectorMath2 call in ReadAsciiMesh.
	/// </summary>
	private static class ElementCallSites<T0, T1> where T0 : new() where T1 : new()
	{
		public static System.Runtime.CompilerServices.CallSite<Action<System.Runtime.CompilerServices.CallSite, Type, object, vector_fixed<T1>>> InvokeStaticSite;
	}

	/// <summary>
	/// Caches for ReadBinaryMesh: the two float-to-T conversions and the per-facet VectorMath2
	/// call.
	/// </summary>
	private static class ReaderCallSites<T0, T1> where T0 : new() where T1 : new()
	{
		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertValueSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertDimSite;

		public static System.Runtime.CompilerServices.CallSite<Action<System.Runtime.CompilerServices.CallSite, Type, object, vector_fixed<T1>>> InvokeStaticSite;
	}

	/// <summary>
	/// Call-site cache for AppendMatchingElements, covering the type tests, the view's member call
	/// and the write into values.
	/// </summary>
	private static class AssignmentCallSites<T0, T1> where T0 : new() where T1 : new()
	{
		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>> ToTypeSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, Type, object>> TypeEqualsSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> FirstTruthSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>> FromTypeSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, Type, object>> TypeMatchSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> SecondTruthSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, dense2D<T0>, object>> CopyInvokeSite;

		public static System.Runtime.CompilerServices.CallSite<Action<System.Runtime.CompilerServices.CallSite, dense1D<T0>, uint, object>> AssignSite;
	}

	/// <summary>
	/// Call-site cache for the sizing step in CollectElementValues.
	/// </summary>
	private static class CountCallSites<T0, T1> where T0 : new() where T1 : new()
	{
		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, dense1D<T0>, uint, object, object>> GetRangeSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>> NotSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> IsTrueSite;
	}

	/// <summary>
	/// Call-site cache for RemoveMatchingElements; the removal site is filled only after the first
	/// entry found in the set.
	/// </summary>
	private static class RemovalCallSites<T0> where T0 : new()
	{
		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, HashSet<T0>, object, object>> ContainsSite;

		public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> IsTrueSite;

		public static System.Runtime.CompilerServices.CallSite<Action<System.Runtime.CompilerServices.CallSite, HashSet<T0>, object>> RemoveSite;
	}
}
