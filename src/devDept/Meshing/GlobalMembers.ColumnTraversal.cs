/*
 * Fills and rewrites columns of dense2D matrices, with most per-item reads, conversions and writes
 * bound at runtime through dynamic call sites. FillFromEnumerable walks a sequence converted at
 * runtime and passes each item whose index reaches a threshold to a matrix writer. ProcessColumns
 * and BuildNodeIndex walk matrix columns, taking edge or triangle nodes from each column's data
 * offset. MergeSortedRange writes an id range and reverses it when the stored edge runs the other
 * way, and ApplyWeightedSegments fills runs of consecutive segments with factors stepped by
 * 1/(runs+1). Each call site used here is created on first use and kept in a static field of a
 * nested generic class, so every closed type argument gets its own sites.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace devDept.Meshing
{
	public static partial class GlobalMembers
	{
		/// <summary>
		/// Walks items as a sequence and, for each element, reads two members at runtime: one
		/// becomes current, the other is converted to a uint index. Only elements whose index is at
		/// least threshold reach the static writer, which receives matrix, current, count and that
		/// index. The current argument serves only as a starting value, because the first element
		/// overwrites it.
		/// </summary>
		private static void FillFromEnumerable<T>(dense2D<T> matrix, uint count, uint threshold, object items, object current) where T : new()
		{
			uint index = 0;
			// With count zero the method returns before items is converted or read, so items is
			// never touched in that case.
			if (count == 0)
			{
				return;
			}
			// Each site is built only while its field is null and is then reused for every later
			// call with the same T.
			if (GlobalMembers.IterationSites<T>.ConvertEnumerableSite == null)
			{
				GlobalMembers.IterationSites<T>.ConvertEnumerableSite =
					System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Collections.IEnumerable>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(System.Collections.IEnumerable), typeof(GlobalMembers)));
			}
			// The Convert binder turns items into IEnumerable at runtime; a value with no such
			// conversion makes the binder throw a RuntimeBinderException here instead of yielding
			// an empty loop.
			foreach (object item in GlobalMembers.IterationSites<T>.ConvertEnumerableSite.Target(GlobalMembers.IterationSites<T>.ConvertEnumerableSite, items))
			{
				// The binder is given the member name that BinderNames.itd supplies, and the
				// argument flag None makes it bind against the item's runtime type.
				if (GlobalMembers.IterationSites<T>.IterateItemSite == null)
				{
					GlobalMembers.IterationSites<T>.IterateItemSite =
						System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.GetMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.itd(-100414487), typeof(GlobalMembers), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
				}
				// current is replaced for every element, including elements that are later skipped
				// by the threshold test.
				current = GlobalMembers.IterationSites<T>.IterateItemSite.Target(GlobalMembers.IterationSites<T>.IterateItemSite, item);
				if (GlobalMembers.IterationSites<T>.ReadCountSite == null)
				{
					GlobalMembers.IterationSites<T>.ReadCountSite =
						System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, uint>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(uint), typeof(GlobalMembers)));
				}
				if (GlobalMembers.IterationSites<T>.ReadKeySite == null)
				{
					GlobalMembers.IterationSites<T>.ReadKeySite =
						System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.GetMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.itd(-100414505), typeof(GlobalMembers), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
				}
				// The key member is read first and then converted to uint; a value that cannot
				// convert to uint throws at this point.
				index = GlobalMembers.IterationSites<T>.ReadCountSite.Target(GlobalMembers.IterationSites<T>.ReadCountSite,
					GlobalMembers.IterationSites<T>.ReadKeySite.Target(GlobalMembers.IterationSites<T>.ReadKeySite, item));
				// The comparison is inclusive. With threshold 5, items with indices 4, 5 and 7
				// lead to writes for 5 and 7 only.
				if (index >= threshold)
				{
					if (GlobalMembers.IterationSites<T>.WriteSegmentRangeSite == null)
					{
						// The first argument is marked IsStaticType, so typeof(GlobalMembers)
						// selects a static method. current is bound by its runtime type, and the
						// other arguments are bound by their declared types.
						GlobalMembers.IterationSites<T>.WriteSegmentRangeSite =
							System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, System.Type, dense2D<T>, object, uint, uint>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414525), null, typeof(GlobalMembers), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
					}
					// count is passed unchanged to every write; only current and index differ
					// between elements.
					GlobalMembers.IterationSites<T>.WriteSegmentRangeSite.Target(GlobalMembers.IterationSites<T>.WriteSegmentRangeSite, typeof(GlobalMembers), matrix, current, count, index);
				}
			}
		}
		private static void ResizeSegment<T, V>(dense2D<T> matrix, DynamicPredicates<V> predicates, uint count, uint segmentIndex)
			where T : new() where V : new()
		{
			new vector_fixed<T>(2);
			matrix.seg(segmentIndex);
		}

		/// <summary>
		/// For each matrix column, copies the nodes of every side of the element type into one Edge
		/// and hands that Edge, context, stride and a computed position to a writer bound at
		/// runtime. The number of sides and the node offset come from
		/// TetrahedronElement&lt;V&gt;.SideCount, converted to uint through object.
		/// </summary>
		private static void ProcessColumns<V>(object context, uint stride, dense2D<V> matrix, object unused)
			where V : new()
		{
			uint side, column;
			Edge<V> edge;
			uint offset, edgeCount, nodeOffset;
			uint columnCount = matrix.cols();
			edge = new Edge<V>();
			edgeCount = 0;
			nodeOffset = 0;
			edgeCount = System.Convert.ToUInt32((object)TetrahedronElement<V>.SideCount.Edges);
			nodeOffset = System.Convert.ToUInt32((object)TetrahedronElement<V>.SideCount.Vertices);

			for (column = 0; column < columnCount; column++)
			{
				// offset is the start of this column's data, and every position written for the
				// column is computed from it.
				offset = matrix.data_col(column);

				// The inner loop runs edgeCount times per column, so a matrix with zero columns
				// leads to no writes.
				for (side = 0; side < edgeCount; side++)
				{
					// The same Edge instance is refilled for each side, so its nodes hold only the
					// current side when the writer is called.
					TetrahedronElement<V>.CopyEdgeNodesFromDense<V>(side, offset, matrix, 0u, edge.nodes());
					if (GlobalMembers.SegmentInvokeSites<V>.WriteNodeSite == null)
					{
						// context is bound by its runtime type, which can make the writer overload
						// differ per call. Edge, stride, position and matrix are bound by their
						// declared types.
						GlobalMembers.SegmentInvokeSites<V>.WriteNodeSite =
							System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, System.Type, Edge<V>, object, uint, uint, dense2D<V>>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414520), null, typeof(GlobalMembers), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
					}
					// The position skips nodeOffset entries after the column start and then steps
					// by stride per side. If offset were 40, nodeOffset 4 and stride 10, side 2
					// would write at 40 + 4 + 20 = 64.
					GlobalMembers.SegmentInvokeSites<V>.WriteNodeSite.Target(GlobalMembers.SegmentInvokeSites<V>.WriteNodeSite, typeof(GlobalMembers), edge, context, stride, offset + nodeOffset + side * stride, matrix);
				}
			}
		}
		/// <summary>
		/// Finds the key for edge in source through a runtime member call, writes the range start
		/// to start + count of matrix from that key, then may reverse the range. source must be a
		/// Dictionary&lt;Edge&lt;V&gt;, uint&gt; whose comparer is an Edge&lt;V&gt;.EdgeHashTable
		/// when count exceeds 1, or the casts in the final test throw.
		/// </summary>
		private static void MergeSortedRange<V>(Edge<V> edge, object source, uint count, uint start, dense2D<V> matrix)
			where V : new()
		{
			uint key = 0;
			if (GlobalMembers.SortSites<V>.SortKeySite == null)
			{
				// The key comes back through a by-reference argument flagged IsOut. The first
				// argument, source, is bound by its runtime type.
				GlobalMembers.SortSites<V>.SortKeySite =
					System.Runtime.CompilerServices.CallSite<b<System.Runtime.CompilerServices.CallSite, object, Edge<V>, uint>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414923), null, typeof(GlobalMembers), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsOut, null) }));
			}
			GlobalMembers.SortSites<V>.SortKeySite.Target(GlobalMembers.SortSites<V>.SortKeySite, source, edge, ref key);
			object fNode = key;
			if (GlobalMembers.SortSites<V>.WriteMergeSite == null)
			{
				// The static type passed on each call is DenseAlgorithms, so the method is looked
				// up there. fNode holds the boxed key and is bound by its runtime type.
				GlobalMembers.SortSites<V>.WriteMergeSite =
					System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, System.Type, uint, uint, dense2D<V>, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414933), null, typeof(GlobalMembers), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
			}
			GlobalMembers.SortSites<V>.WriteMergeSite.Target(GlobalMembers.SortSites<V>.WriteMergeSite, typeof(DenseAlgorithms), start, start + count, matrix, fNode);
			// The map's comparer keeps the stored edge that the lookup matched; the ids run along it.
			if (count > 1 && Edge<V>.EdgeOrder.functorMethod(((Edge<V>.EdgeHashTable)((Dictionary<Edge<V>, uint>)source).Comparer).lastItem, edge) == -1)
			{
				// The reversed range is start to start + count, the range written above (start
				// comes from data_col, so it already includes matrix.begin()).
				DenseAlgorithms.ReverseRangeChecked<V>(start, start + count, matrix);
			}
		}
		/// <summary>
		/// For each map entry whose value is at least NodeOffset, reads the two node indices of its
		/// edge and fills NumberOfRuns consecutive segments starting at that value. Each run copies
		/// the first node's segment and then applies total with factor (run + 1)/(NumberOfRuns +
		/// 1). The buffer total holds one entry per row of id and is computed once per entry from
		/// the two node segments.
		/// </summary>
		private static void ApplyWeightedSegments<T, V>(dense2D<T> id, uint NumberOfRuns,
			uint NodeOffset, Dictionary<Edge<V>, uint> seg)
			where T : new() where V : new()
		{
			dense2D<T>.segment_type seg_dest;
			uint target, run;
			Edge<V> edge;
			dense1D<T> total;
			uint firstNode;
			double invRuns = 1.0 / (NumberOfRuns + 1);
			uint rowCount = id.rows();
			edge = new Edge<V>();
			total = new dense1D<T>(rowCount);
			seg_dest = new dense2D<T>.segment_type();
			target = 0;

			if (NumberOfRuns == 0)
			{
				// Returns after total has been allocated but before the map is read, so no segment
				// is written when there are no runs.
				return;
			}

			uint secondNode;
			object firstValue, secondValue;
			foreach (var pair in seg)
			{
				// The dictionary's enumeration order decides the order in which entries write;
				// entries with overlapping target ranges leave the later entry's values.
				edge = pair.Key;
				target = pair.Value;
				// Entries whose value lies below NodeOffset are skipped entirely.
				if (target >= NodeOffset)
				{
					// Node 0 and node 1 are fetched as objects and converted to uint at runtime
					// just below; a value that cannot convert throws.
					firstValue = edge.GetNode(0);
					secondValue = edge.GetNode(1);
					if (GlobalMembers.PairKeySites<T, V>.ReadFirstIndexSite == null)
					{
						GlobalMembers.PairKeySites<T, V>.ReadFirstIndexSite =
							System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, uint>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(uint), typeof(GlobalMembers)));
					}
					firstNode = GlobalMembers.PairKeySites<T, V>.ReadFirstIndexSite.Target(GlobalMembers.PairKeySites<T, V>.ReadFirstIndexSite, firstValue);
					if (GlobalMembers.PairKeySites<T, V>.ReadSecondIndexSite == null)
					{
						GlobalMembers.PairKeySites<T, V>.ReadSecondIndexSite =
							System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, uint>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(uint), typeof(GlobalMembers)));
					}
					secondNode = GlobalMembers.PairKeySites<T, V>.ReadSecondIndexSite.Target(GlobalMembers.PairKeySites<T, V>.ReadSecondIndexSite, secondValue);

					// Arguments go in the order second node, first node, then total, so swapping
					// the edge's nodes changes what total receives.
					VectorMath.MultiplySegmentByDense1D<T>(id.seg(secondNode), id.seg(firstNode), total);

					// seg_dest starts at the entry's value and moves forward one segment per run
					// through plusPlus.
					seg_dest = id.seg(target);
					run = 0;
					while (run < NumberOfRuns)
					{
						// Each run first gets a copy of the first node's segment, so the second
						// call below works on that copy and not on leftover data.
						VectorMath.CopySegment<T>(id.seg(firstNode), seg_dest);
						// The factor grows by invRuns per run. With NumberOfRuns 3, invRuns is
						// 0.25 and the runs get 0.25, 0.5 and 0.75, so no run uses 0 or 1.
						VectorMath.CopySegment<T, T>((object)((run + 1) * invRuns), total.begin(), total,
							seg_dest.begin(), seg_dest);
						++run;
						// target is incremented in step with the runs but is not read again;
						// positions come from seg_dest.
						++target;
						seg_dest.plusPlus();
					}
				}
			}
		}
		/// <summary>
		/// Builds one dictionary key per column of TriangleIndices from its first vertexCount
		/// entries and maps it to a uint read at an offset that depends on FaceIndex. The
		/// TriangleEdgeInfo argument is only used as a variable: each column replaces it with a new
		/// instance, so the caller's object is left unchanged.
		/// </summary>
		private static void BuildNodeIndex<V>(dense2D<V> TriangleIndices, uint FaceIndex,
			Dictionary<DynamicPredicates<V>, uint> id, DynamicPredicates<V> TriangleEdgeInfo)
			where V : new()
		{
			uint column, offset, vertexCount;
			object value;
			uint stride;
			uint columnCount = TriangleIndices.cols();
			vertexCount =
				System.Convert.ToUInt32(
					(object)DynamicPredicates<V>.VertexCount2.Triangle);
			stride = System.Convert.ToUInt32((object)DynamicPredicates<V>.VertexCount2.Triangle);
			value = 0;
			for (column = 0; column < columnCount; column++)
			{
				// offset is the column's data start, so the vertex entries and the looked-up entry
				// both count from it.
				offset = TriangleIndices.data_col(column);

				// A new key is created per column because the dictionary stores the key object;
				// reusing one instance would change keys that are already stored.
				TriangleEdgeInfo = new DynamicPredicates<V>();
				VectorMath.CopyDense1DToVector<V, V>(offset, TriangleIndices, 0u,
					TriangleEdgeInfo.nodes(), vertexCount);
				// The entry sits past the vertices, stride entries further per face. If both
				// counts were 3, offset 12 and FaceIndex 2 would give 12 + 3 + 6 = 21, which is
				// read only if it is below GetRowCount().
				if (offset + vertexCount + stride * FaceIndex < TriangleIndices.GetRowCount())
				{
					value = TriangleIndices.getAt(offset + vertexCount + stride * FaceIndex);
				}
				else
				{
					// When the position is out of range, a fixed constant is stored in place of a
					// matrix value.
					value = 3452816845u;
				}
				if (GlobalMembers.ColumnIndexSites<V>.ReadColumnSite == null)
				{
					GlobalMembers.ColumnIndexSites<V>.ReadColumnSite =
						System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, uint>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(uint), typeof(GlobalMembers)));
				}
				// The value is converted to uint at runtime; a stored value with no such
				// conversion throws here.
				uint nodeIndex = GlobalMembers.ColumnIndexSites<V>.ReadColumnSite.Target(GlobalMembers.ColumnIndexSites<V>.ReadColumnSite, value);

				// Indexer assignment replaces the value of a key the dictionary already treats as
				// equal, so the last such column wins.
				id[TriangleEdgeInfo] = nodeIndex;
			}
		}
		private static void TraverseColumns<Elfe, MapF, V>(dense2D<V> EdgeVertexIndices,
			uint numVertices, uint NodeOffset, MapF V2EdgeTri,
			Elfe EdgeTriangleIndices)
			where V : new()
		{
			uint column;
			uint numEdges = EdgeVertexIndices.cols();

			if (numVertices == 0)
			{
				return;
			}
			for (column = 0; column < numEdges; column++)
			{
				EdgeVertexIndices.data_col(column);
			}
		}

		/// <summary>
		/// Holds two call sites per type argument: one taking a Type and an object and returning
		/// object, and one converting an object to T0.
		/// </summary>
		private static class ConvertCallSites<T0>
		{
			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite,
					System.Type, object, object>> ConvertTypeSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					T0>> ConvertResultSite;
		}
		/// <summary>
		/// Holds a single object-to-uint site per type argument.
		/// </summary>
		private static class UintCallSites<T0> where T0 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadUintSite;
		}
		/// <summary>
		/// Holds a large set of sites per type argument: reads and writes on dense2D&lt;T0&gt;
		/// addressed by an int and a uint, bool tests, Dictionary&lt;uint, uint&gt; lookups with
		/// uint conversions, and reads indexed by uint.
		/// </summary>
		private static class CallSiteCache3<T0> where T0 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<Func<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object, object>> WriteFirstSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					bool>> TestFirstSite;

			public static System.Runtime.CompilerServices.CallSite<Func<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object, object>> WriteSecondSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					bool>> TestSecondSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite,
					Dictionary<uint, uint>, object, object>> ReadDictionarySite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadUintFirstSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite,
					Dictionary<uint, uint>, object, object>> ReadDictionaryTwoSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadUintSecondSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite,
					Dictionary<uint, uint>, object, object>> ReadDictionaryThreeSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadUintThirdSite;

			public static System.Runtime.CompilerServices.CallSite<Func<
				System.Runtime.CompilerServices.CallSite, object, object,
					object>> CombineObjectsSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					bool>> TestObjectSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite,
					Dictionary<uint, uint>, object, object>> ReadDictionaryFourSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadUintFourthSite;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteFirstAction;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteSecondAction;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteThirdAction;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteFourthAction;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteFifthAction;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteSixthAction;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteSeventhAction;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteEighthAction;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteNinthAction;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteTenthAction;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T0>, int,
					uint, object>> WriteEleventhAction;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint, object>> ReadObjectUintFirstSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint, object>> ReadObjectUintSecondSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint, object>> ReadObjectUintThirdSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint, object>> ReadObjectUintFourthSite;
		}
		/// <summary>
		/// Sites that read a segment object from dense2D&lt;T0&gt; using two uints and an object,
		/// then combine a bool with an object and test the result as bool.
		/// </summary>
		private static class ComparisonSites<T0, T1>
			where T0 : new()
			where T1 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite,
					dense2D<T0>, uint, uint, object, object>> ReadSegmentSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, bool, object,
					object>> TestBoolSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					bool>> ReadBoolSite;
		}
		/// <summary>
		/// Two member reads on an object and one static call taking a Type, two uints and an
		/// object, cached per pair of type arguments.
		/// </summary>
		private static class MemberAccessSites<T0, T1>
			where T0 : new()
			where T1 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					object>> ReadFirstMemberSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					object>> ReadSecondMemberSite;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, System.Type,
				uint, object, uint>> WriteMemberSite;
		}
		/// <summary>
		/// Caches the writer that ProcessColumns calls once per side of each column.
		/// </summary>
		private static class SegmentInvokeSites<T0> where T0 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, System.Type,
				Edge<T0>, object, uint, uint, dense2D<T0>>> WriteNodeSite;
		}
		/// <summary>
		/// Caches the five sites used by FillFromEnumerable, each assigned the first time its null
		/// check runs.
		/// </summary>
		private static class IterationSites<T0> where T0 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					object>> IterateItemSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					object>> ReadKeySite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadCountSite;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, System.Type,
				dense2D<T0>, object, uint, uint>> WriteSegmentRangeSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					System.Collections.IEnumerable>> ConvertEnumerableSite;
		}
		/// <summary>
		/// Call-site delegate of SortSites.SortKeySite: the key comes back through a by-reference
		/// argument, which Func cannot express.
		/// </summary>
		internal delegate void b<T0, T1, T2, T3>(T0 site, T1 source, T2 edge, ref T3 key);

		/// <summary>
		/// Call-site delegate of CallSiteCache.TransferSegmentSite: ten arguments and a result.
		/// </summary>
		internal delegate TResult ExpandDelegate<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(T0 site, T1 type, T2 first, T3 second, T4 source, T5 target, T6 map, T7 flag, T8 scratch, T9 context);

		/// <summary>
		/// Sites used by MergeSortedRange; SortKeySite uses delegate b because its key argument is
		/// passed by reference.
		/// </summary>
		private static class SortSites<T0> where T0 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<b<
				System.Runtime.CompilerServices.CallSite, object,
					Edge<T0>, uint>> SortKeySite;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, System.Type,
				uint, uint, dense2D<T0>, object>> WriteMergeSite;
		}
		/// <summary>
		/// Caches the two uint conversions ApplyWeightedSegments applies to an edge's first and
		/// second node.
		/// </summary>
		private static class PairKeySites<T0, T1>
			where T0 : new()
			where T1 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadFirstIndexSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadSecondIndexSite;
		}
		/// <summary>
		/// Two sites take a Type plus eleven more arguments, among them a TraversalContext, and
		/// return object; two more convert an object to int.
		/// </summary>
		private static class AssemblySites<T0, T1>
			where T0 : new()
			where T1 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<Func<
				System.Runtime.CompilerServices.CallSite, System.Type,
				dense2D<T0>, dense2D<T1>, dense2D<T1>, dense1D<T1>,
					dense2D<T1>, object, int, HashSet<T1>, dense2D<T1>,
					TraversalContext, object, object>> UpdateMatrixSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					int>> ReadIntSite;

			public static System.Runtime.CompilerServices.CallSite<Func<
				System.Runtime.CompilerServices.CallSite, System.Type,
				dense2D<T0>, dense2D<T1>, dense2D<T1>, dense1D<T1>,
					dense2D<T1>, object, int, HashSet<T1>, dense2D<T1>,
					TraversalContext, object, object>> RebuildMatrixSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					int>> ReadSetIntSite;
		}
		/// <summary>
		/// Caches the uint conversion BuildNodeIndex applies to the looked-up column value.
		/// </summary>
		private static class ColumnIndexSites<T0> where T0 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadColumnSite;
		}
		/// <summary>
		/// Sites keyed by both type arguments, so a different T1 gets separate sites for its
		/// HashSet&lt;T1&gt;, dense1D&lt;T1&gt; and dense2D&lt;T1&gt; arguments.
		/// </summary>
		private static class CallSiteCache<T0, T1>
			where T0 : new()
			where T1 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, object>>
				WriteObjectAction;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint, object>> ReadIndexedSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadUintSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite,
					HashSet<T1>, object, object>> ReadSetObjectSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					object>> ReadObjectSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					bool>> TestObjectBoolSite;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite,
					HashSet<T1>, object>> WriteSetObjectAction;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadUintIndexSite;

			public static System.Runtime.CompilerServices.CallSite<
				ExpandDelegate<System.Runtime.CompilerServices.CallSite, System.Type,
					uint, uint, dense2D<T1>, dense2D<T1>, dense1D<T1>,
					bool, dense1D<T1>, TraversalContext, object>> TransferSegmentSite;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, System.Type,
				dense2D<T1>, dense2D<T1>, object, object, uint, dense1D<T1>,
				dense1D<T1>, HashSet<T1>, object>> TransferPairSite;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, System.Type,
				dense2D<T0>, dense2D<T1>, dense1D<T1>, uint, object>> TransferRangeSite;
		}
		/// <summary>
		/// Reads and writes a segment object in dense2D&lt;T1&gt; and converts an object to a uint
		/// offset, cached per pair of type arguments.
		/// </summary>
		private static class SegmentWriteSites<T0, T1>
			where T0 : new()
			where T1 : new()
		{
			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite,
					dense2D<T1>, object, object>> ReadSegmentObjectSite;

			public static System.Runtime.CompilerServices.CallSite<
				Func<System.Runtime.CompilerServices.CallSite, object,
					uint>> ReadUintOffsetSite;

			public static System.Runtime.CompilerServices.CallSite<System.Action<
				System.Runtime.CompilerServices.CallSite, dense2D<T1>,
					uint, object>> WriteSegmentObjectAction;
		}
	}
}
