/*
 * Walks each column of a dense connectivity matrix as one element and, for each of its edges,
 * copies the edge's end nodes into one reused scratch edge, then hands that edge and its block of
 * per-edge node slots to RegisterNode. The element kind is found at run time by dynamically bound
 * member calls whose results are compared with three element types, which choose the edge and
 * vertex counts and the node-copy routine. RegisterNode looks the edge up in the id map, passes
 * the slot range and id to a dynamically bound call on DenseAlgorithms, and reverses the range
 * when the stored edge runs the other way. ProcessColumns separately feeds each source column to
 * InterpolateQuad.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

internal static partial class ContourExtractor
{
	/// <summary>
	/// Per-V caches of call sites, one for each kind comparison in SweepGrid, each created on first
	/// use and reused afterwards for that V.
	/// </summary>
	private static class MemberAccessSites<V>
	{
		public static CallSite<Func<CallSite, object, object>> MemberSite;

		public static CallSite<Func<CallSite, object, object>> MemberValueSite;

		public static CallSite<Func<CallSite, object, object>> PropertySite;

		public static CallSite<Func<CallSite, object, object>> PropertyValueSite;

		public static CallSite<Func<CallSite, object, object>> FieldSite;

		public static CallSite<Func<CallSite, object, object>> FieldValueSite;
	}

	private static class DenseAllocationSites<V> where V : new()
	{
		public static CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, object>> BlockAllocateSite;
	}

	/// <summary>
	/// Binds only when the cached site is null, storing it through the ref so later calls reuse it;
	/// the member name comes from the numeric id and it is invoked on target with no arguments.
	/// </summary>
	private static object InvokeByName(ref CallSite<Func<CallSite, object, object>> site, int nameId, object target)
	{
		if (site == null)
		{
			site = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.GetString(nameId), null, typeof(ContourExtractor), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		return site.Target(site, target);
	}

	public static void SweepGrid<V>(Dictionary<Edge<V>, uint> nodeIds, uint nodesPerEdge, dense2D<V> connectivity, object elementKind) where V : new()
	{
		Edge<V> edge = new Edge<V>();
		uint columnStart = 0u;
		uint edgeCount = 0u;
		uint vertexCount = 0u;
		// If no type matches, edgeCount stays 0 and the edge loop does nothing for any column.
		if ((dynamic)InvokeByName(ref MemberAccessSites<V>.MemberSite, -100425720, elementKind) == typeof(TetrahedronElement<V>))
		{
			edgeCount = Convert.ToUInt32(TetrahedronElement<V>.SideCount.Edges);
			vertexCount = Convert.ToUInt32(TetrahedronElement<V>.SideCount.Vertices);
		}
		else if ((dynamic)InvokeByName(ref MemberAccessSites<V>.MemberValueSite, -100425611, elementKind) == typeof(Edge<V>))
		{
			edgeCount = Convert.ToUInt32(Edge<V>.SideCount.Edges);
			vertexCount = Convert.ToUInt32(Edge<V>.SideCount.Vertices);
		}
		else if ((dynamic)InvokeByName(ref MemberAccessSites<V>.PropertySite, -100425630, elementKind) == typeof(DynamicPredicates<V>))
		{
			edgeCount = Convert.ToUInt32(DynamicPredicates<V>.VertexCount2.Edges);
			vertexCount = Convert.ToUInt32(DynamicPredicates<V>.VertexCount2.Vertices);
		}
		uint column = 0u;
		uint columnCount = column + connectivity.cols();
		while (column < columnCount)
		{
			columnStart = connectivity.data_col(column);
			uint edgeIndex = 0u;
			while (edgeIndex < edgeCount)
			{
				if ((dynamic)InvokeByName(ref MemberAccessSites<V>.PropertyValueSite, -100425617, elementKind) == typeof(TetrahedronElement<V>))
				{
					TetrahedronElement<V>.CopyEdgeNodesFromDense<V>(edgeIndex, columnStart, connectivity, 0u, edge.nodes());
				}
				else if ((dynamic)InvokeByName(ref MemberAccessSites<V>.FieldSite, -100425644, elementKind) == typeof(Edge<V>))
				{
					Edge<V>.CopyNodePair(edgeIndex, columnStart, connectivity, 0u, edge.nodes());
				}
				else if ((dynamic)InvokeByName(ref MemberAccessSites<V>.FieldValueSite, -100425663, elementKind) == typeof(DynamicPredicates<V>))
				{
					DynamicPredicates<V>.ReadVertexIndex(edgeIndex, columnStart, connectivity, 0u, edge.nodes());
				}
				// Edge node slots start after the element's vertex entries; for example
				// vertexCount 4, nodesPerEdge 2 and edgeIndex 3 give columnStart + 4 + 6.
				RegisterNode(edge, nodeIds, nodesPerEdge, columnStart + vertexCount + edgeIndex * nodesPerEdge, connectivity);
				edgeIndex++;
			}
			column++;
		}
	}

	public static void RegisterNode<V>(Edge<V> edge, Dictionary<Edge<V>, uint> nodeIds, uint count, uint first, dense2D<V> connectivity) where V : new()
	{
		uint nodeId = 0u;
		// An edge not in the map leaves nodeId at 0.
		nodeIds.TryGetValue(edge, out nodeId);
		new Edge<V>.EdgeIsGreater();
		// The map's comparer keeps the stored edge that the lookup matched; the ids run along it.
		bool reversed = !Edge<V>.EdgeIsGreater.functorMethod(((Edge<V>.EdgeHashTable)nodeIds.Comparer).lastItem, edge);
		object boxedId = nodeId;
		// The binding is created once per V and reused.
		if (DenseAllocationSites<V>.BlockAllocateSite == null)
		{
			DenseAllocationSites<V>.BlockAllocateSite = CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.GetString(-100425650), null, typeof(ContourExtractor), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		DenseAllocationSites<V>.BlockAllocateSite.Target(DenseAllocationSites<V>.BlockAllocateSite, typeof(DenseAlgorithms), first, first + count, connectivity, boxedId);
		// Reversing matters only with more than one slot, since a single slot reads the same
		// either way.
		if ((count > 1) & reversed)
		{
			DenseAlgorithms.ReverseRangeChecked<V>(first, first + count, connectivity);
		}
	}

	public static void ProcessColumns<T, V>(dense2D<T> target, dense2D<V> source, uint order, uint nodeCount, uint offset, ResizableVector<T> buffer) where T : new() where V : new()
	{
		uint columnCount = source.cols();
		// The side is the truncated square root, so nodeCount 9 and 10 both give 3.
		uint side = (uint)Math.Sqrt(nodeCount);
		uint columnStart = 0u;
		for (uint column = 0u; column < columnCount; column++)
		{
			columnStart = source.data_col(column);
			// Each column's output begins nodeCount entries after the previous one; column 2 with
			// nodeCount 9 starts at offset + 18.
			InterpolateQuad<T, V>(target, columnStart, source, order, side, offset + column * nodeCount, buffer);
		}
	}
}
