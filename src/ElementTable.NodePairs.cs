/*
 * Answers membership queries on mesh elements: whether a node, an edge or a larger node set lies
 * in some element, and whether a range of entries all pass a per-entry check. CheckEntry makes a
 * late-bound member call on this instance and caches the call site in a static field on first use.
 * TryFindNodePair, is_in_mesh and NoneFlagged read node indices and check them against
 * Values.GetRowCount(). Lookups use uint.MaxValue as the "not found" result.
 */
using System;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new()
{

    /// <summary>
    /// One cached call site per closed generic type, shared by all instances and built on the first
    /// CheckEntry call.
    /// </summary>
    private static CallSite<Func<CallSite, ElementTable<T0, T1>, object, object>> checkEntrySite;

    /// <summary>
    /// Calls the member named by BinderNames.itd on this instance at run time, passing entry as a
    /// dynamic argument, so the result's type is known only when it runs.
    /// </summary>
    private dynamic CheckEntry(object entry)
    {
        if (checkEntrySite == null)
        {
            checkEntrySite = CallSite<Func<CallSite, ElementTable<T0, T1>, object, object>>.Create(
                Binder.InvokeMember(
                    CSharpBinderFlags.None,
                    BinderNames.itd(-100421996),
                    null,
                    typeof(ElementTable<T0, T1>),
                    new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
        }
        return checkEntrySite.Target(checkEntrySite, this, entry);
    }

    public bool NoneFlagged(
        uint n1,
        uint n2,
        dense1D<T1> curve
        )
    {
        // Half-open range: n1=3, n2=5 checks entries 3 and 4, and n1 == n2 checks nothing and
        // returns true.
        for (; n1 != n2; n1++)
        {
            object n = curve.getAt(n1);
            // Stops at the first entry whose check is false.
            if (!CheckEntry(n))
                return false;
        }
        return true;
    }

    public bool TryFindNodePair(
        Edge<T1> xf_nodes,
        ref uint ret
        )
    {
        uint nn1 = Convert.ToUInt32(xf_nodes.GetNode(0u));
        uint nn2 = Convert.ToUInt32(xf_nodes.GetNode(1u));
        // The sentinel is set before the range test, so an out-of-range node makes the method
        // return false.
        ret = uint.MaxValue;
        if (nn1 < Values.GetRowCount() && nn2 < Values.GetRowCount())
        {
            ret = ResolveShellTarget(xf_nodes);
        }
        return ret != uint.MaxValue;
    }

    public bool HasNodePair(
        Edge<T1> xf_nodes
        )
    {
        // Only success matters, so the found index is discarded.
        uint ret = 0;
        return TryFindNodePair(xf_nodes, ref ret);
    }

    public bool
is_in_mesh(
DynamicPredicates<T1> xf_nodes,
ref uint f,
dense1D<T1> curve)
    {// is there an interpolatable shell containing the face ?

        var nbr_nodes = xf_nodes.nbr_nodes();
        dense1D<T1> _xf_curve = curve;
        bool isFirst = false;
        var px = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.maximal_PX);
        f = uint.MaxValue;
        // check that all nodes are instanciated
        for (uint i = 0; i < nbr_nodes; i++)
            if (xf_nodes.GetNode(i) >= Values.GetRowCount())
                return false;
        //

        if (nbr_nodes == 1) // single node interpolation : copy
        {
            // With one node, the answer is that node's entry in Values.
            f = Convert.ToUInt32(Values.getAt(xf_nodes.GetNode(0)));
        }
        else if (nbr_nodes == 2) // single segment interpolation
        {
            TryFindNodePair(new Edge<T1>(xf_nodes.GetNode(0), xf_nodes.GetNode(1)), ref f);
        }
        else // general case
        {
            // Candidate shells are gathered around the first edge, or around the node when the
            // first two nodes coincide.
            if (xf_nodes.GetNode(0) != xf_nodes.GetNode(1))
            { // start face
                GetShellNeighbors(new Edge<T1>(xf_nodes.GetNode(0), xf_nodes.GetNode(1)), _xf_curve, ref isFirst, uint.MaxValue);
            }
            else
                get_node_shell(xf_nodes.GetNode(0), _xf_curve, ref isFirst, uint.MaxValue);
            var b = _xf_curve.begin();
            for (var s = b; s != _xf_curve.end() && f == uint.MaxValue; s++)
            {
                var t = _xf_curve.getAt(s);
                uint intma = Convert.ToUInt32(t);
                var n = get_nodes(intma);
                uint i;
                // Start at index 2 because the first two nodes already lie in every candidate.
                for (i = 2; i < nbr_nodes; i++)
                { // if all are present then yes
                    uint lp = TetrahedronElement<T1>.local_node_ID(xf_nodes.GetNode(i), n, Connectivity);
                    // A local index at or above maximal_PX means the node is absent from this
                    // shell.
                    if (lp >= px)
                        break; // no interpolation
                }
                // If node 2 of 3 is found, i reaches 3, f takes this shell, and the outer loop
                // stops.
                if (i == nbr_nodes) // success
                    f = intma;
            }
        }

        return f != uint.MaxValue;
    }

    public bool MarkPairNodes(Edge<T1> nodes, dense1D<T1> curve)
    {
        bool isFirst = false;
        GetShellNeighbors(nodes, curve, ref isFirst, uint.MaxValue);
        // Returns true when HasPathTo is false over the gathered range.
        return !HasPathTo(curve.begin(), curve.end(), curve);
    }

    public bool MarkElementNodes(DynamicPredicates<T1> xf_nodes, dense1D<T1> curve)
    {
        FilterCandidates(xf_nodes, curve);
        return !HasPathTo(curve.begin(), curve.end(), curve);
    }
}
