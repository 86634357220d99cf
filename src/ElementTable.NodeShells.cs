/*
 * Gathers node shells for this element table and narrows them down. Values maps an index to an
 * assignment, and UInt32.MaxValue marks an unassigned entry. The shell methods look up a start
 * element in Values unless the caller passes one, then hand the work to NearestNodeFinder with the
 * shared Connectivity, Buffer, Scratch, Flags2 and Metric members. FilterCandidates and
 * SearchShell build on GetShellNeighbors: they compact the shell around the predicate's first
 * boundary edge, then test the faces of the first remaining candidate for orientation.
 */
using System;
using devDept.Meshing;

internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new()
{
    public int CollectShellNodes(dense2D<T1> a)
    {
        // The output is cleared, then filled from both the regular and the hard face groups; the
        // method returns 1 in every case.
        a.clear();
        DynamicMeshOps.ReserveFromNodeGroups<T0, T1>(AddedElements.GetFaces(), a);
        DynamicMeshOps.ReserveFromNodeGroups<T0, T1>(AddedElements.GetHardFaces(), a);
        return 1;
    }
    public BitColumnCursor<T0, T1> GetInsertedIndices()
    {
        return Adjacency;
    }
    public UInt32 AddUniqueIndices(dense1D<T1> a)
    {
        UInt32 i = Adjacency.Size();
        if (a.empty())
            return 0;
        Adjacency.IsMember(i + a.GetRowCount());
        dense1D<T1> j = new dense1D<T1>();
        j.copy(a);
        // Sorting and then removing consecutive repeats removes duplicates: [5,2,5,3] sorts to
        // [2,3,5,5], and the copy is cut to [2,3,5].
        DenseAlgorithms.SortRange(j.begin(), j.end(), j);
        j.resize(DenseAlgorithms.RemoveConsecutive(j.begin(), j.end(), j) - j.begin());
        for (UInt32 k = j.begin(); k != j.end(); k++)
        {
            dynamic l = j.getAt(k);
            UInt32 m = (UInt32)l;
            dynamic n = Values.getAt(m);
            // Only indices whose Values entry is unassigned and whose weight is positive are
            // inserted.
            if (n == UInt32.MaxValue && Weights.IsPositiveAt(m))
                Adjacency.insert(m);
        }
        // The count of new entries is the growth of Adjacency, so indices that were already
        // present do not add to it.
        return Adjacency.Size() - i;
    }
    public UInt32 CountAssigned()
    {
        // Total rows minus the rows equal to MaxValue gives the assigned count.
        return Values.GetRowCount() - DenseAlgorithms.CountEqual<UInt32, T1>(Values.begin(), Values.end(), Values, UInt32.MaxValue);
    }
    public UInt32 ExcessOver(UInt32 a)
    {
        // MaxValue is passed straight through as the result. Otherwise the result is a minus
        // min(assigned, a), which cannot underflow: a=10 with 4 assigned gives 6, and with 12
        // assigned gives 0.
        Boolean n = a != UInt32.MaxValue;
        Boolean i = n;
        if (i)
        {
            UInt32 j = CountAssigned();
            UInt32 k = System.Math.Min(j, a);
            UInt32 l = a - k;
            return l;
        }
        UInt32 m;
        m = UInt32.MaxValue;
        return m;
    }
    public void copy_node_shell(UInt32 a, dense1D<T1> i, ref Boolean j, UInt32 m = UInt32.MaxValue)
    {
        // The flag and Scratch are reset on every call. If m is still MaxValue after the Values
        // lookup, nothing is copied and i keeps its contents.
        j = false;
        Scratch.clear();
        if (m == UInt32.MaxValue)
        {
            dynamic n = Values.getAt(a);
            m = (UInt32)n;
        }
        Boolean o = m != UInt32.MaxValue;
        if (o)
        {
            NearestNodeFinder.CopyShell(a, m, Connectivity, Buffer, i, ref j, Scratch, Flags2, Metric);
        }
    }
    public void get_node_shell(UInt32 a, dense1D<T1> i, ref Boolean j, UInt32 m = UInt32.MaxValue)
    {
        // Unlike copy_node_shell, this clears i before copying into it.
        i.clear();
        copy_node_shell(a, i, ref j, m);
    }
    public UInt32 ResolveShellTarget(Edge<T1> a)
    {
        dynamic i = a.GetNode(0);
        UInt32 m = (UInt32)i;
        dynamic n = a.GetNode(1);
        UInt32 o = (UInt32)n;
        i = Values.getAt(m);
        UInt32 p = (UInt32)i;
        dynamic q = Values.getAt(o);
        // ResolveTarget runs when ZeroTest is not set or the two endpoints map to different
        // values; otherwise the first node's value is returned.
        Boolean r = !ZeroTest<T1>.IsSet();
        if (r || q != p)
            NearestNodeFinder.ResolveTarget(m, o, ref p, Connectivity, Buffer, Scratch, Flags2, Metric);
        return p;
    }
    public void ApplyShellUpdate(Edge<T1> a, dense1D<T1> i, dense1D<T1> j, ref Boolean m, UInt32 n)
    {
        dynamic o = a.GetNode(0);
        UInt32 p = (UInt32)o;
        dynamic q = a.GetNode(1);
        UInt32 r = (UInt32)q;
        if (n == UInt32.MaxValue)
        {
            dynamic s = Values.getAt(p);
            n = (UInt32)s;
        }
        NearestNodeFinder.CollectShell(p, r, n, Connectivity, Buffer, i, j, ref m, Scratch, Flags2, Metric);
    }
    public void GetShellNeighbors(Edge<T1> a, dense1D<T1> i, ref Boolean j, UInt32 m)
    {
        i.clear();
        // A throwaway vector takes the second output of ApplyShellUpdate.
        dense1D<T1> n = new dense1D<T1>();
        ApplyShellUpdate(a, i, n, ref j, m);
    }
    public void GetShellPair(Edge<T1> a, dense1D<T1> i, dense1D<T1> j, ref Boolean m, UInt32 n)
    {
        i.clear();
        j.clear();
        ApplyShellUpdate(a, i, j, ref m, n);
    }
    public void FilterCandidates(DynamicPredicates<T1> a, dense1D<T1> i)
    {
        Edge<T1> n = new Edge<T1>
        ();
        Boolean o = false;
        // p is the face count; an element is kept when fewer than p of its faces match the
        // predicate.
        UInt32 p = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
        a.FillBoundary(0, n);
        GetShellNeighbors(n, i, ref o, UInt32.MaxValue);
        UInt32 r = i.begin();
        UInt32 s = i.begin();
        // r reads each entry and s marks the next write slot, so kept entries are placed at s and
        // the final resize cuts the vector to the kept count.
        for (; r != i.end(); r++)
        {
            dynamic t = i.getAt(r);
            UInt32 u = (UInt32)t;
            UInt32 v = get_nodes(u);
            Boolean w = TetrahedronElement<T1>.FaceMatchCount(a, v, Connectivity) < p;
            Boolean x = w;
            if (x)
            {
                Boolean y = s < r;
                Boolean z = y;
                if (z)
                {
                    i.insert(s, i.getAt(r));
                }
                s++;
            }
        }
        i.resize(s - i.begin());
    }
    public UInt32 FindFirstShell(DynamicPredicates<T1> a, dense1D<T1> i)
    {
        // Only the first result is returned; the second is dropped.
        UInt32 j = 0;
        UInt32 m = 0;
        SearchShell(a, ref j, ref m, i);
        return j;
    }
    public void SearchShell(DynamicPredicates<T1> a, ref UInt32 i, ref UInt32 j, dense1D<T1> m)
    {
        dense1D<T1> n = m;
        Int32 p = 0;
        DynamicPredicates<T1> q = new DynamicPredicates<T1>
        ();
        UInt32 r = UInt32.MaxValue;
        UInt32 s = Convert.ToUInt32(ElementSize.Faces);
        UInt32 x;
        // Both outputs stay MaxValue if there are no candidates or no face gives a nonzero order.
        i = j = r;
        FilterCandidates(a, n);
        if (n.empty())
            return;
        dynamic pp = n.getAt(0);
        UInt32 qp = (UInt32)pp;
        x = Connectivity.data_col(qp);
        // Each face of the first candidate is compared with the predicate. Order 1 makes that
        // candidate i and the second candidate j; order -1 swaps them.
        for (UInt32 rp = 0; rp < s; rp++)
        {
            TetrahedronElement<T1>.CopyFaceIndices(rp, x, Connectivity, 0, q.nodes());
            p = DynamicPredicates<T1>.TriangleOrder.functorMethod(a, q);
            if (p == 1)
            {
                i = qp;
                dynamic up = n.getAt(1);
                j = (UInt32)up;
                return;
            }
            if (p == -1)
            {
                dynamic ep = n.getAt(1);
                i = (UInt32)ep;
                j = qp;
                return;
            }
        }
    }
}
