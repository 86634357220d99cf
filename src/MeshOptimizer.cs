/*
 * Selects mesh elements, edges and nodes from a ConstraintRecoveryMesh and writes each result into
 * a dense1D supplied by the caller, which is cleared first. SelectByQuality keeps valid, unflagged
 * cells whose quality is at most a bound, then sorts them by NodeOrder and cuts them to a count.
 * CollectCandidates takes, for each element, its best-ranked edges outside the border set.
 * GatherFlagged lists the not-yet-marked nodes of the given elements. Members on dense1D and the
 * mesh whose names come from BinderNames are called through call sites that are built lazily and
 * shared per T0, T1 pair.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal sealed class MeshOptimizer<T0, T1> where T0 : new() where T1 : new()
{
	private readonly ConstraintRecoveryMesh<T0, T1> mesh;

	/// <summary>
	/// Edges that CollectCandidates never offers. The one-argument constructor takes the mesh's
	/// added elements for this set.
	/// </summary>
	private readonly ActiveSet<T0, T1> border;

	public MeshOptimizer(ConstraintRecoveryMesh<T0, T1> ne)
	{
		mesh = ne;
		border = ne.get_added_elements();
	}

	public MeshOptimizer(ConstraintRecoveryMesh<T0, T1> ne, ActiveSet<T0, T1> border)
	{
		mesh = ne;
		this.border = border;
	}

	/// <summary>
	/// Collects the indices of cells that are neither flagged nor invalid and whose quality is at
	/// most len. These are sorted by NodeOrder.Less over the mesh nodes, and only the first count
	/// are kept. With count 0, items is only cleared. For example, with count=2 and three matching
	/// cells, all three are sorted and the last one is dropped.
	/// </summary>
	public void SelectByQuality(double len, List<bool> flags, uint count, dense1D<T1> items)
	{
		uint ncells = mesh.GetColumnCount();
		uint num5 = Convert.ToUInt32(flags.Count);
		uint num4 = 0u;
		items.clear();
		if (count == 0)
		{
			return;
		}
		if (num5 > 0)
		{
			num4 = 0u;
		}
		for (uint num = 0u; num < ncells; num++)
		{
			// num4 is advanced in every branch, so it always equals num and flags is read per
			// cell. Cells at or beyond flags.Count are never skipped by a flag.
			if (num < num5 && flags[(int)num4])
			{
				num4++;
			}
			else if (!mesh.is_valid_elfe(num))
			{
				num4++;
			}
			else
			{
				if (mesh.quality(num) <= len)
				{
					object index = num;
					(MeshOptimizer<T0, T1>.SelectCallSites.SelectSite ?? (MeshOptimizer<T0, T1>.SelectCallSites.SelectSite = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Get(-100418042), null, typeof(MeshOptimizer<T0, T1>), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					})))).Target(MeshOptimizer<T0, T1>.SelectCallSites.SelectSite, items, index);
				}
				num4++;
			}
		}
		if (items.empty())
		{
			return;
		}
		NodeOrder<T0> order = new NodeOrder<T0>(mesh.GetNodes());
		// count is clamped to the number of matches, so the final resize never grows items.
		count = Math.Min(count, items.GetRowCount());
		if (4 * count < items.GetRowCount() && items.GetRowCount() > 64)
		{
			DenseAlgorithms.SortWithKeys<T1>(items.begin(), items.end(), items, order.Less);
		}
		else
		{
			DenseAlgorithms.SortWithKeys<T1>(items.begin(), items.end(), items, order.Less);
		}
		items.resize(count);
	}

	/// <summary>
	/// For each element in axis, scores its local edges that are neither already taken nor in
	/// border, sorts them with CandidateComparer, and appends up to sz of them to expand_set as
	/// element * sideCount + local edge. Chosen edges go into hashSet. An edge shared by several
	/// elements is therefore offered only by the first element that picks it.
	/// </summary>
	public void CollectCandidates(dense1D<T1> axis, bool scaled_metric, bool short_edge, int bd_tol_mult, uint sz, dense1D<T1> expand_set)
	{
		List<Tuple<double, uint>> list = new List<Tuple<double, uint>>();
		Edge<T1>.EdgeHashTable comparer = new Edge<T1>.EdgeHashTable(8);
		HashSet<Edge<T1>> hashSet = new HashSet<Edge<T1>>(comparer);
		// num6 is set only when bd_tol_mult is nonzero, so with 0 every candidate scores 0.0.
		double num6 = 0.0;
		uint sideCount = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Edges);
		expand_set.clear();
		uint num = axis.begin();
		while (num != axis.end())
		{
			object value = axis.getAt(num);
			uint num2 = (MeshOptimizer<T0, T1>.InsertCallSites.ConvertIndexSite ?? (MeshOptimizer<T0, T1>.InsertCallSites.ConvertIndexSite = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(MeshOptimizer<T0, T1>))))).Target(MeshOptimizer<T0, T1>.InsertCallSites.ConvertIndexSite, value);
			uint num3 = mesh.get_nodes(num2);
			uint num5 = TetrahedronElement<T1>.GetEdgeCountFor(num3);
			Edge<T1> obj = new Edge<T1>();
			uint num4 = 0u;
			uint num8 = 0u;
			// list is reused across elements and overwritten from index 0, growing only when it is
			// too short. Only its first num4 entries belong to the current element.
			while (num8 < num5)
			{
				TetrahedronElement<T1>.CopyEdgeNodesFromDense<T1>(num8, num3, mesh.Connectivity, 0u, obj.nodes());
				if (!hashSet.Contains(obj) && !border.contains(obj))
				{
					if (bd_tol_mult != 0)
					{
						// The score is length_metric or EvaluateLowerBound, scaled by bd_tol_mult;
						// a bound of 0.5 with a multiplier of 3 gives 1.5.
						num6 = ((!scaled_metric) ? mesh.EvaluateLowerBound(obj) : mesh.length_metric(obj, short_edge));
						num6 *= bd_tol_mult;
					}
					if ((uint)list.Count <= num4)
					{
						list.Insert(Convert.ToInt32(num4), new Tuple<double, uint>(num6, num8));
					}
					else
					{
						list[Convert.ToInt32(num4)] = new Tuple<double, uint>(num6, num8);
					}
					num4++;
				}
				num8++;
			}
			if (num4 > 0)
			{
				list.Sort(0, (int)num4, new CandidateComparer());
				// num5 now counts the picks, at most sz; with sz 0 this element appends nothing.
				num5 = Math.Min(num4, sz);
				// Base of this element's edge slots: if sideCount is 6, local edge 2 of element 3
				// is appended as 20.
				uint num9 = num2 * sideCount;
				for (uint num10 = 0u; num10 < num5; num10++)
				{
					object item = list[Convert.ToInt32(num10)].Item2;
					(MeshOptimizer<T0, T1>.InsertCallSites.CopyNodeSite ?? (MeshOptimizer<T0, T1>.InsertCallSites.CopyNodeSite = CallSite<Action<CallSite, Type, object, uint, FreeColumnMatrix<T1>, int, vector_fixed<T1>>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Get(-100417933), null, typeof(MeshOptimizer<T0, T1>), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
					})))).Target(MeshOptimizer<T0, T1>.InsertCallSites.CopyNodeSite, typeof(TetrahedronElement<T1>), item, num3, mesh.Connectivity, 0, obj.nodes());
					(MeshOptimizer<T0, T1>.InsertCallSites.AppendSite ?? (MeshOptimizer<T0, T1>.InsertCallSites.AppendSite = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Get(-100417928), null, typeof(MeshOptimizer<T0, T1>), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					})))).Target(MeshOptimizer<T0, T1>.InsertCallSites.AppendSite, expand_set, (MeshOptimizer<T0, T1>.InsertCallSites.AddOffsetSite ?? (MeshOptimizer<T0, T1>.InsertCallSites.AddOffsetSite = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshOptimizer<T0, T1>), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					})))).Target(MeshOptimizer<T0, T1>.InsertCallSites.AddOffsetSite, num9, item));
					object obj2 = obj.GetNode(0u);
					object obj3 = obj.GetNode(1u);
					// A new Edge<T1> is built from obj's first two nodes, so the set holds its own
					// instance rather than the reused obj.
					Edge<T1> edge = (MeshOptimizer<T0, T1>.InsertCallSites.CreateNodeSite ?? (MeshOptimizer<T0, T1>.InsertCallSites.CreateNodeSite = CallSite<Func<CallSite, Type, object, object, Edge<T1>>>.Create(Binder.InvokeConstructor(CSharpBinderFlags.None, typeof(MeshOptimizer<T0, T1>), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					})))).Target(MeshOptimizer<T0, T1>.InsertCallSites.CreateNodeSite, typeof(Edge<T1>), obj2, obj3);
					// The slot was already appended above, so a duplicate only skips the counting
					// and rehash step.
					if (!hashSet.Add(edge))
					{
						continue;
					}
					comparer.count++;
					_ = comparer.hashMask;
					// When the comparer asks for a rehash, every edge is copied out, the set is
					// cleared, and all of them are added back through the same comparer.
					if (!comparer.NeedsRehash())
					{
						continue;
					}
					HashSet<Edge<T1>> hashSet2 = new HashSet<Edge<T1>>(hashSet);
					hashSet.Clear();
					HashSet<Edge<T1>>.Enumerator enumerator = hashSet2.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							hashSet.Add(enumerator.Current);
						}
					}
					finally
					{
						((IDisposable)enumerator).Dispose();
					}
				}
			}
			num += 1u;
		}
	}

	/// <summary>
	/// Sizes changed to exactly mesh.num_nodes() entries, keeping the existing flags and padding
	/// with false. It then walks each element's connectivity entries and appends every node not yet
	/// flagged to expand_set, flagging it. Flags that are already true on entry are not cleared, so
	/// those nodes are left out, and each node appears at most once per call.
	/// </summary>
	public void GatherFlagged(dense1D<T1> elements, List<bool> changed, dense1D<T1> expand_set)
	{
		uint num = mesh.num_nodes();
		expand_set.clear();
		for (int num2 = changed.Count - 1; num2 >= num; num2--)
		{
			changed.RemoveAt(num2);
		}
		for (int num3 = changed.Count; (long)num3 < num; num3++)
		{
			changed.Add(item: false);
		}
		uint num4 = elements.begin();
		while (num4 != elements.end())
		{
			object value = elements.getAt(num4);
			// The element entry goes to a mesh member resolved at run time. Its result, converted
			// to uint, is the element's first position in Connectivity and advances by one per
			// node.
			uint num5 = (MeshOptimizer<T0, T1>.MarkCallSites.ConvertHandleSite ?? (MeshOptimizer<T0, T1>.MarkCallSites.ConvertHandleSite = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(MeshOptimizer<T0, T1>))))).Target(MeshOptimizer<T0, T1>.MarkCallSites.ConvertHandleSite, (MeshOptimizer<T0, T1>.MarkCallSites.GetMeshSite ?? (MeshOptimizer<T0, T1>.MarkCallSites.GetMeshSite = CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Get(-100417947), null, typeof(MeshOptimizer<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			})))).Target(MeshOptimizer<T0, T1>.MarkCallSites.GetMeshSite, mesh, value));
			// The node count is taken from the start position, before the loop moves num5.
			uint num6 = TetrahedronElement<T1>.GetNodeCountFor(num5);
			for (uint num7 = 0u; num7 < num6; num7++)
			{
				object value2 = mesh.Connectivity.getAt(num5);
				uint num8 = (MeshOptimizer<T0, T1>.MarkCallSites.ConvertEntrySite ?? (MeshOptimizer<T0, T1>.MarkCallSites.ConvertEntrySite = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(MeshOptimizer<T0, T1>))))).Target(MeshOptimizer<T0, T1>.MarkCallSites.ConvertEntrySite, value2);
				if (!changed[Convert.ToInt32(num8)])
				{
					changed[Convert.ToInt32(num8)] = true;
					object value3 = num8;
					(MeshOptimizer<T0, T1>.MarkCallSites.FlagSite ?? (MeshOptimizer<T0, T1>.MarkCallSites.FlagSite = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Get(-100417966), null, typeof(MeshOptimizer<T0, T1>), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					})))).Target(MeshOptimizer<T0, T1>.MarkCallSites.FlagSite, expand_set, value3);
				}
				num5++;
			}
			num4 += 1u;
		}
	}

	/// <summary>
	/// Sorts expand_set in place with the same NodeOrder.Less order that SelectByQuality uses.
	/// </summary>
	public void SortElements(dense1D<T1> expand_set)
	{
		NodeOrder<T0> order = new NodeOrder<T0>(mesh.GetNodes());
		DenseAlgorithms.SortWithKeys<T1>(expand_set.begin(), expand_set.end(), expand_set, order.Less);
	}

	private static class SelectCallSites
	{
		public static CallSite<Action<CallSite, dense1D<T1>, object>> SelectSite;
	}

	/// <summary>
	/// Sites used by CollectCandidates, each created on first use and then reused.
	/// </summary>
	private static class InsertCallSites
	{
		public static CallSite<Func<CallSite, object, uint>> ConvertIndexSite;

		public static CallSite<Action<CallSite, Type, object, uint, FreeColumnMatrix<T1>, int, vector_fixed<T1>>> CopyNodeSite;

		public static CallSite<Func<CallSite, uint, object, object>> AddOffsetSite;

		public static CallSite<Action<CallSite, dense1D<T1>, object>> AppendSite;

		public static CallSite<Func<CallSite, Type, object, object, Edge<T1>>> CreateNodeSite;
	}

	/// <summary>
	/// Sites used by GatherFlagged, each created on first use and then reused.
	/// </summary>
	private static class MarkCallSites
	{
		public static CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> GetMeshSite;

		public static CallSite<Func<CallSite, object, uint>> ConvertHandleSite;

		public static CallSite<Func<CallSite, object, uint>> ConvertEntrySite;

		public static CallSite<Action<CallSite, dense1D<T1>, object>> FlagSite;
	}
}
