using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;
using static devDept.Meshing.Tetramesh;

internal partial class HardConstraintTracker<T0, T1> where T0 : new() where T1 : new()
{
	protected uint setCount;
	public bool UseDynamicComparison;
	protected List<bool> flags = new List<bool>();

	public Edge<T1>.EdgeHashTable NodeComparer = new Edge<T1>.EdgeHashTable(8);
	protected HashSet<Edge<T1>> hardNodes = new HashSet<Edge<T1>>();
	public Edge<T1>.EdgeHashTable EdgeComparer = new Edge<T1>.EdgeHashTable(8);
	protected HashSet<Edge<T1>> hardEdges = new HashSet<Edge<T1>>();

	/// <summary>
	/// call sites of the members that are bound at run time, by name key
	/// </summary>
	private static readonly ConcurrentDictionary<int, CallSite> callSites = new ConcurrentDictionary<int, CallSite>();

	///////////////////////////////////////////////////////////////////
	/// constructor
	/// <param name="a"></param>
	public HardConstraintTracker(bool a)
	{
		// Flags start empty, so every index reads as clear until SetFlag is called.
		setCount = 0;
		UseDynamicComparison = a;
		// Both sets are rebuilt with the comparers so that lookups and rehashing go through the
		// same table objects whose counts AddConstraint maintains.
		hardNodes = new HashSet<Edge<T1>>(NodeComparer);
		hardEdges = new HashSet<Edge<T1>>(EdgeComparer);
	}
	/// <summary>
	/// add the hard nodes of a and one edge per column of i
	/// </summary>
	/// <param name="a"></param>
	/// <param name="i"></param>
	/// <param name="j"></param>
	/// <returns></returns>
	public uint AddHardNodesAndEdges(dense1D<T1> a, dense2D<T1> i, bool j)
	{
		return AddVector(a) + AddMatrix(i, j);
	}
	public void ApplyData(data_type<T0, T1> a, bool i)
	{
		AddHardNodesAndEdges(a.isolated_nodes, a.connectB, i);
	}
	///////////////////////////////////////////////////////////////////
	/// access 
	///
	/// <summary>
	/// clear all node flags and all hard edges & hard faces
	/// </summary>
	public void ResetAll()
	{
		// Flags and both edge sets are cleared together; the comparers' counts are left as they
		// are.
		ClearFlags();
		ClearSets();
	}

	/// <summary>
	/// merge the node flags and the hard edges & hard faces of another set
	/// </summary>
	/// <param name="a"></param>
	public void MergeFrom(ActiveSet<T0, T1> a)
	{
		OrFlags(a);
		Domain.VisitHashSet<T1>(a.hardNodes, new Domain.HashSetCollector<T1>(hardNodes));
		Domain.VisitHashSet<T1>(a.hardEdges, new Domain.HashSetCollector<T1>(hardEdges));
	}
	/// <summary>
	///  clear all node flags
	/// </summary>
	public void ClearFlags()
	{
		flags.Clear();
		setCount = 0;
	}
	public uint GetSetCount()
	{
		return setCount;
	}
	///////////////////////////////////////////////////////////////////
	/// list functions
	/// <summary>
	/// Retrieve if contains a hardnode
	/// </summary>
	/// <param name="a"></param>
	/// <returns></returns>
	public bool contains(uint a)
	{
		// Indices at or past the end count as clear, so asking about an index never throws.
		return (a < flags.Count) && flags[Convert.ToInt32(a)];
	}

	/// <summary>
	/// Add hard nodes, If the list are too few + hard node in [pos]
	/// </summary>
	/// <param name="a"></param>
	/// <returns></returns>
	public bool SetFlag(uint a)
	{
		// setCount rises only when the flag was clear, so setting an index twice leaves the count
		// unchanged and returns false.
		bool i = !contains(a);
		if (i == true)
		{
			// Grow the list on demand: setting index 5 on an empty list adds six false entries (0
			// to 5) and then sets entry 5.
			if (flags.Count <= a)
			{
				for (Int32 j = flags.Count; j < (a + 1); j++)
				{
					flags.Add(false);
				}
			}
			flags[Convert.ToInt32(a)] = true;
			setCount++;
		}
		return i;
	}
	/// <summary>
	/// Batch add
	/// </summary>
	/// <param name="a"></param>
	/// <returns></returns>
	public uint AddVector(dense1D<T1> a)
	{
		uint i = GetSetCount();
		uint j = a.GetRowCount();
		uint m = a.begin(), n = 0;
		while (n < j)
		{
			object p = a.getAt(m);
			InvokeByName(this, -100423130, p);
			n = Convert.ToUInt32(n + 1);
			m = Convert.ToUInt32(m + 1);
		}
		return GetSetCount() - i;
	}
	public uint OrFlags(ActiveSet<T0, T1> a)
	{
		uint i = GetSetCount();
		Int32 j, m, n, s;
		uint p, v;
		s = System.Math.Max(flags.Count, a.flags.Count);
		// Both lists are at least as long as before, so the loop start is never at or above s and
		// no entry is ever removed; flags only grows here.
		for (j = (flags.Count - 1); j >= s; j--)
		{
			flags.RemoveAt(j);
		}
		// Pad with false up to the longer length, so indexing by every position of a.flags below
		// stays in range.
		for (n = flags.Count; n < s; n++)
		{
			flags.Add(false);
		}
		j = 0;
		m = 0;
		p = 0;
		while (p < a.flags.Count)
		{
			// Count only newly set positions, so setCount stays equal to the number of true flags
			// and the return value is the number of flags this call added.
			if (a.flags[m] == true && flags[j] == false)
			{
				flags[j] = true;
				setCount++;
			}
			p = Convert.ToUInt32(p + 1);
			j++;
			m++;
		}
		return GetSetCount() - i;
	}

	/// <summary>
	/// Remove the hard node and match pos is false
	/// </summary>
	/// <param name="a"></param>
	/// <returns></returns>
	public bool ClearFlag(uint a)
	{
		// Only a set flag is cleared and counted down, which keeps setCount from dropping below
		// the number of true flags. The list is never shortened here.
		bool i = contains(a);
		if (i == true)
		{
			flags[Convert.ToInt32(a)] = false;
			setCount--;
		}
		return i;
	}
	/// <summary>
	/// copy the set flags into a
	/// </summary>
	/// <param name="a"></param>
	public void CopyFlagsTo(List<bool> a)
	{
		// Only the shared prefix is copied, and flags are only ever turned on in the target;
		// entries already true in it stay true.
		uint i = Convert.ToUInt32(System.Math.Min(flags.Count, a.Count));
		Int32 j = 0, m = 0;
		uint n = 0;
		while (n < i)
		{
			if (flags[j] == true) a[m] = true;
			n = Convert.ToUInt32(n + 1);
			j++;
			m++;
		}
	}
	public uint GetTrimmedLength()
	{
		// Walks back from the end past trailing false entries. With flags false,true,false,false
		// the result is 2, one past the last set index; all-false or empty gives 0.
		Int32 a, i = a = flags.Count;
		while (i != 0 && !flags[a = a - 1]) i--;
		return Convert.ToUInt32(i);
	}
	///////////////////////////////////////////////////////////////
	/// exact list functions
	///
	/// <summary>
	/// pass the index of every set flag to a
	/// </summary>
	/// <param name="a"></param>
	public void WriteSetIndices(dense1D<T1> a)
	{
		Int32 i = flags.Count, j = 0;
		uint m = 0;
		while (m < i)
		{
			if (flags[j] == true) InvokeByName(a, -100423149, m);
			m = Convert.ToUInt32(m + 1);
			j++;
		}
	}
	public void ExportSetIndices(DynamicAlgorithms.HashSetBuilder a)
	{
		Int32 i = flags.Count, j = 0;
		uint m = 0;
		while (m < i)
		{
			if (flags[j] == true) InvokeByName(a, -100423144, m);
			m = Convert.ToUInt32(m + 1);
			j++;
		}
	}

	///////////////////////////////////////////////////////////////////
	/// soft list functions
	///
	/// <summary>
	/// the set of hard nodes
	/// </summary>
	/// <returns></returns>
	public HashSet<Edge<T1>> GetHardNodes()
	{
		return hardNodes;
	}
	/// <summary>
	///  total number of entries in both sets
	/// </summary>
	/// <returns></returns>
	public uint GetTotalCount()
	{
		return (uint)(hardNodes.Count + hardEdges.Count);
	}
	public bool contains(Edge<T1> a)
	{

		// With dynamic comparison on, both end nodes must pass their runtime-bound test before the
		// set is consulted; a failing node gives false even if the edge is stored.
		if (UseDynamicComparison == true)
		{
			T1 i = a.GetNode(0);
			T1 j = a.GetNode(1);

			if (!InvokeTest(-100423163, i) || !InvokeTest(-100423054, j)) return false; // look up list as well
		}
		return hardNodes.Contains(a);
	}
	public bool HasHardEdge(Edge<T1> a)
	{
		if (UseDynamicComparison == true)
		{
			T1 i = a.GetNode(0);
			T1 j = a.GetNode(1);

			if (!InvokeTest(-100423041, i) || !InvokeTest(-100423068, j)) return false; // look up list as well
		}
		return hardEdges.Contains(a);
	}

	/// <summary>
	/// add a softedge, If the list are too few + softedge in [pos]
	/// </summary>
	/// <param name="a"></param>
	/// <param name="i"></param>
	/// <returns></returns>
	public bool AddConstraint(Edge<T1> a, bool i = true)
	{
		uint n = GetTotalCount();
		Tuple<Edge<T1>, bool> j = new Tuple<Edge<T1>, bool>(new Edge<T1>(), false);
		if (UseDynamicComparison == true)
		{
			T1 s = a.GetNode(0);
			InvokeByName(this, -100423087, s);

			T1 v = a.GetNode(1);
			InvokeByName(this, -100423074, v);
		}
		// Edges for which IsDegenerate returns false are rejected here, before either set is
		// touched.
		if (!a.IsDegenerate()) return false;
		// new edge insertion
		j = new Tuple<Edge<T1>, bool>(a, hardNodes.Add(a));

		// The comparer keeps its own count alongside the set; it is raised only for a real
		// insertion so that NeedsRehash sees the set's size.
		if (j.Item2)
		{
			NodeComparer.count = Convert.ToInt32(NodeComparer.count + 1);

			if (NodeComparer.NeedsRehash()) // rehash
			{
				// The rehash rebuilds the set from a copy so every entry is hashed again under the
				// comparer's current state.
				var oldTSet = new HashSet<Edge<T1>>(hardNodes);
				hardNodes.Clear();
				foreach (var item in oldTSet) hardNodes.Add(item);
			}
		}
		// An edge goes into hardEdges only when it was already in hardNodes, i is true, and the
		// comparer's last item starts at this edge's second node.
		if (i == true && j.Item2 == false && EqualityComparer<T1>.Default.Equals(NodeComparer.lastItem.GetNode(0), a.GetNode(1)) && hardEdges.Add(a))
		{
			EdgeComparer.count = Convert.ToInt32(EdgeComparer.count + 1);

			if (EdgeComparer.NeedsRehash()) // rehash
			{
				var oldTSet = new HashSet<Edge<T1>>(hardEdges);
				hardEdges.Clear();
				foreach (var item in oldTSet) hardEdges.Add(item);
			}
		}

		// True only if this call grew one of the two sets; re-adding a known edge returns false.
		return GetTotalCount() > n;
	}
	/// <summary>
	/// add one edge per column of a
	/// </summary>
	/// <param name="a"></param>
	/// <param name="i"></param>
	/// <returns></returns>
	public uint AddMatrix(dense2D<T1> a, bool i)
	{
		uint i0, j0b;
		uint j = GetTotalCount();
		uint m = a.cols();
		uint n = a.ld();
		i0 = a.data();
		j0b = 0;
		while (j0b < m)
		{
			AddConstraint(new Edge<T1>(i0, (dense1D<T1>)a), i);
			j0b = Convert.ToUInt32(j0b + 1);
			// Each column starts ld() entries after the previous one, so with ld 4 and start 0 the
			// columns begin at 0, 4, 8.
			i0 = i0 + n;
		}
		return GetTotalCount() - j;
	}
	/// <summary>
	/// reset: clear all hard edges&&faces
	/// </summary>
	public void ClearSets()
	{
		if (hardNodes != null) hardNodes.Clear();
		if (hardEdges != null) hardEdges.Clear();
	}

	public void RemoveConstraint(Edge<T1> a)
	{
		// Removes from both sets without touching the comparers' own counts.
		hardNodes.Remove(a);
		hardEdges.Remove(a);
	}

	public HashSet<Edge<T1>> GetNodeSet()
	{
		return hardNodes;
	}

	/// <summary>
	/// add one edge per column of a
	/// </summary>
	/// <param name="a"></param>
	/// <param name="i"></param>
	/// <returns></returns>
	public uint AddDenseMatrix(dense2D<T1> a, bool i)
	{
		return AddMatrix(a, i);
	}

	///////////////////////////////////////////////////////////////////
	/// io 
	/// <summary>
	/// from member to output struct
	/// </summary>
	/// <param name="a"></param>
	public void WriteInCounts(data_type<T0, T1> a)
	{
		a.hard_nodes_in = setCount;
		// The edge counts written here come from hardNodes only; hardEdges is not counted.
		a.hard_edges_in = Convert.ToUInt32(hardNodes.Count);
	}
	/// <summary>
	/// from member to output struct
	/// </summary>
	/// <param name="a"></param>
	public void WriteOutCounts(data_type<T0, T1> a)
	{
		a.hard_nodes_out = setCount;
		a.hard_edges_out = Convert.ToUInt32(hardNodes.Count);
	}

	///////////////////////////////////////////////////////////////////
	/// members bound at run time
	///
	private static CSharpArgumentInfo[] TargetAndArgument()
	{
		return new CSharpArgumentInfo[]
		{
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
		};
	}

	/// <summary>
	/// call the member named by the key on target with arg, result discarded
	/// </summary>
	private static void InvokeByName<TTarget>(TTarget target, int nameKey, object arg)
	{
		// Call sites are cached per key for the life of the process, so each member name is bound
		// once and reused by all instances of this closed generic type.
		CallSite<Action<CallSite, TTarget, object>> site = (CallSite<Action<CallSite, TTarget, object>>)callSites.GetOrAdd(nameKey, k =>
			CallSite<Action<CallSite, TTarget, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(k), null, typeof(HardConstraintTracker<T0, T1>), TargetAndArgument())));
		site.Target(site, target, arg);
	}

	/// <summary>
	/// call the member named by the key on this with arg and return its result
	/// </summary>
	private bool InvokeTest(int nameKey, object arg)
	{
		CallSite<Func<CallSite, HardConstraintTracker<T0, T1>, object, object>> site = (CallSite<Func<CallSite, HardConstraintTracker<T0, T1>, object, object>>)callSites.GetOrAdd(nameKey, k =>
			CallSite<Func<CallSite, HardConstraintTracker<T0, T1>, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(k), null, typeof(HardConstraintTracker<T0, T1>), TargetAndArgument())));
		// The bound member must return a bool at run time, or this cast throws.
		return (bool)site.Target(site, this, arg);
	}
}
