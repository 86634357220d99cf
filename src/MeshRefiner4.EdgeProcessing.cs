/*
 * Marks removed edges and triangles, and refines the candidate edges around one edge by inserting
 * nodes up to a budget. PropagateRemovedElements spreads removal from nodes to the edges that
 * touch them, then from edges to the triangles they bound. ProcessEdge works in stages. It
 * collects nearby nodes, rejects the call when one of them blocks the edge, and drops constrained
 * candidates. It then runs a solver step on the pending nodes until they stop shrinking, expands
 * and sorts the candidates, and inserts nodes. Members whose names come from BinderNames.itd are
 * reached through cached dynamic call sites in SolverStepSites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// Each field is created once, when the class is first used, and caches its runtime binding
    /// across calls. In every site the first argument flag describes the receiver, and each flag of
    /// None binds that argument by its runtime type.
    /// </summary>
    private static class SolverStepSites
    {
        /// <summary>
        /// Both sites invoke a member on the mesh with one entry of the edge; ProcessEdge passes
        /// the front entry here and the back entry to the second site.
        /// </summary>
        public static readonly CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> ApplyIndexedValueSite1 =
            CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>>.Create(
                MemberBinder(CSharpBinderFlags.None, -100401632,
                    CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None));

        public static readonly CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> ApplyIndexedValueSite2 =
            CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>>.Create(
                MemberBinder(CSharpBinderFlags.None, -100401619,
                    CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None));

        /// <summary>
        /// Writes a value at a uint position of a dense1D and discards the result; ProcessEdge uses
        /// it to compact the buffer in place.
        /// </summary>
        public static readonly CallSite<Action<CallSite, dense1D<T1>, uint, object>> Dense1DUintWriteSite1 =
            CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(
                MemberBinder(CSharpBinderFlags.ResultDiscarded, -100401638,
                    CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None));

        public static readonly CallSite<Action<CallSite, dense1D<T1>, object>> Dense1DWriteSite1 =
            CallSite<Action<CallSite, dense1D<T1>, object>>.Create(
                MemberBinder(CSharpBinderFlags.ResultDiscarded, -100401657,
                    CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None));

        /// <summary>
        /// Runs one solver step on this refiner for a pending buffer entry, and the caller tests
        /// its result for truth. There are eight argument flags, one per delegate parameter after
        /// the CallSite.
        /// </summary>
        public static readonly CallSite<Func<CallSite, MeshRefiner4<T0, T1>, object, Edge<T1>, double, dense1D<T1>, dense1D<T1>, dense1D<T1>, dense1D<T0>, object>> SolverStepSite1 =
            CallSite<Func<CallSite, MeshRefiner4<T0, T1>, object, Edge<T1>, double, dense1D<T1>, dense1D<T1>, dense1D<T1>, dense1D<T0>, object>>.Create(
                MemberBinder(CSharpBinderFlags.None, -100401652,
                    CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None,
                    CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.UseCompileTimeType,
                    CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.UseCompileTimeType,
                    CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.UseCompileTimeType));

        public static readonly CallSite<Action<CallSite, dense1D<T1>, uint, object>> Dense1DUintWriteSite2 =
            CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(
                MemberBinder(CSharpBinderFlags.ResultDiscarded, -100401543,
                    CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None));

        public static readonly CallSite<Action<CallSite, dense1D<T1>, object>> Dense1DWriteSite2 =
            CallSite<Action<CallSite, dense1D<T1>, object>>.Create(
                MemberBinder(CSharpBinderFlags.ResultDiscarded, -100401562,
                    CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None));
    }

    /// <summary>
    /// Builds an InvokeMember binder whose member name comes from nameKey and whose accessibility
    /// context is this class. It creates one CSharpArgumentInfo per flag, so callers must pass
    /// exactly one flag per delegate argument, receiver included.
    /// </summary>
    private static CallSiteBinder MemberBinder(CSharpBinderFlags flags, int nameKey, params CSharpArgumentInfoFlags[] argumentFlags)
    {
        return Binder.InvokeMember(flags, BinderNames.itd(nameKey), null, typeof(MeshRefiner4<T0, T1>),
            argumentFlags.Select(f => CSharpArgumentInfo.Create(f, null)).ToArray());
    }

    /// <summary>
    /// Marks every edge touching a removed node, and every triangle bounded by a removed edge, as removed.
    /// </summary>
    public void PropagateRemovedElements()
    {
        Edge<T1> edge;
        uint i, j;
        DynamicPredicates<T1> triangle;
        HashSet<Edge<T1>> edges = Mesh.get_added_elements().GetHardNodes();
        HashSet<DynamicPredicates<T1>> triangles = Mesh.get_added_elements().GetFaces();
        triangle = new DynamicPredicates<T1>();
        edge = new Edge<T1>();

        // First pass: an edge is marked as soon as either endpoint is removed, and the break keeps
        // it from being added twice.
        if (Mesh.RemovedElements.GetSetCount() > 0u)
        {
            foreach (Edge<T1> current in edges)
            {
                edge = current;
                for (i = 0u; i < 2u; i++)
                {
                    uint node = (dynamic)edge.GetNode(i);
                    if (Mesh.RemovedElements.contains(node))
                    {
                        Mesh.RemovedElements.AddConstraint(edge, true);
                        break;
                    }
                }
            }
        }

        // This runs after the edge pass, so edges marked there can also mark the triangles they
        // bound.
        if (Mesh.RemovedElements.GetHardNodes().Count != 0)
        {
            foreach (DynamicPredicates<T1> current in triangles)
            {
                triangle = current;
                // Each of the three sides is filled into a fresh edge and looked up, and the first
                // removed side marks the triangle.
                for (j = 0u; j < 3u; j++)
                {
                    edge = new Edge<T1>();
                    triangle.FillBoundary(j, edge);
                    if (Mesh.RemovedElements.contains(edge))
                    {
                        Mesh.RemovedElements.add(triangle, true);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refines the candidate edges around the given edge and inserts up to <paramref name="remaining"/> nodes.
    /// Returns 1 when nothing is left to refine, 0 when the node budget is used up and a negative code on failure.
    /// </summary>
    public int ProcessEdge(Edge<T1> edge, double radius, List<Edge<T1>> candidates, ref uint remaining,
        dense1D<T1> inserted, dense1D<T1> blocking, List<Edge<T1>> degenerate, dense1D<T1> buffer,
        dense1D<T1> work1, dense1D<T1> work2, dense1D<T1> work3, dense1D<T0> nodeCoordinates)
    {
        // Flags2 is the mesh's shared tag set; ProcessEdge resets and retags it on every call that
        // gets past the empty-candidate check.
        EpochTagSet tags = Mesh.Flags2;
        double quality;
        uint read, write, count;
        uint readIndex, writeIndex, total;

        object front = edge.FrontEntry();
        object back = edge.BackEntry();
        dynamic frontResult = SolverStepSites.ApplyIndexedValueSite1.Target(SolverStepSites.ApplyIndexedValueSite1, Mesh, front);
        _ = !(frontResult && (dynamic)SolverStepSites.ApplyIndexedValueSite2.Target(SolverStepSites.ApplyIndexedValueSite2, Mesh, back));

        // Both output lists are cleared first, so they hold only this call's findings, even on the
        // early return.
        blocking.clear();
        degenerate.Clear();
        if (candidates.Count == 0)
            return 1;

        // The edge's nodes are tagged before collecting because the collector is given this tag
        // set.
        tags.reset(1u);
        tags.tag<T1>(0u, edge.nodes().end(), edge.nodes());
        buffer.clear();
        DynamicMeshOps.ProcessNodeRange<T1>(0, candidates.Count, candidates, DynamicAlgorithms.FilteredCollector<T1>.Create(buffer, tags));

        // Compacts the buffer in place: kept nodes are rewritten at write, and the resize at the
        // end trims the rest. For example, 5 entries with 2 kept leaves 2.
        read = write = buffer.begin();
        count = buffer.GetRowCount();
        for (uint k = 0u; k < count; k++, read++)
        {
            dynamic entry = buffer.getAt(read);
            uint node = entry;
            // Keeps a node unless its value is greater than radius squared. With radius 2 the
            // threshold is 4, so 3.5 and 4 are kept and 4.1 is dropped.
            if (!(edge.ComputeParameter<T0>(Criterion, Mesh.coordinates(node)) > radius * radius))
            {
                if (IsSplittable(node))
                {
                    entry = node;
                    SolverStepSites.Dense1DUintWriteSite1.Target(SolverStepSites.Dense1DUintWriteSite1, buffer, write, (object)entry);
                    write++;
                }
                else
                {
                    // A node that can't be split blocks the edge when its parameter lies in [0, 1]
                    // and its quality is under 1e-12. Negative qualities count here, unlike the
                    // absolute test further down.
                    double parameter = edge.EvaluateTerm<T0>(Criterion, Mesh.coordinates(node));
                    quality = new DynamicPredicates<T1>(edge, node).geometric_quality<T0>(Criterion);
                    if (parameter >= 0d && parameter <= 1d && quality < 1e-12)
                        SolverStepSites.Dense1DWriteSite1.Target(SolverStepSites.Dense1DWriteSite1, blocking, (object)node);
                }
            }
        }
        buffer.resize(write - buffer.begin());

        // Blocking nodes are checked before constrained candidates, so -11 takes precedence over
        // -20.
        if (!blocking.empty())
            return -11;

        readIndex = writeIndex = 0u;
        total = Convert.ToUInt32(candidates.Count);
        // Removes constrained candidates, keeping the order of the rest, and records the
        // constrained ones whose quality is within 1e-12 of zero.
        for (uint k = 0u; k < total; k++, readIndex++)
        {
            Edge<T1> candidate = candidates[Convert.ToInt32(readIndex)];
            if (!Mesh.is_constrained(candidate))
            {
                candidates[Convert.ToInt32(writeIndex)] = candidate;
                writeIndex++;
            }
            else
            {
                quality = new TetrahedronElement<T1>(edge, candidate).geometric_quality<T0>(Criterion);
                if (Math.Abs(quality) < 1e-12)
                    degenerate.Add(candidate);
            }
        }
        for (int r = candidates.Count - 1; r >= writeIndex; r--)
            candidates.RemoveAt(r);

        if (degenerate.Count > 0)
            return -20;

        bool shrunk = false;
        // Each pass runs the solver step on every pending node and keeps only those that return
        // false. For example, 4 pending with 2 resolved leaves 2 and sets shrunk; a following pass
        // that resolves none ends the loop.
        while (!buffer.empty())
        {
            count = buffer.GetRowCount();
            read = write = buffer.begin();
            for (uint k = 0u; k < count; k++, read++)
            {
                object pending = buffer.getAt(read);
                dynamic stepResult = SolverStepSites.SolverStepSite1.Target(SolverStepSites.SolverStepSite1, this, pending, edge, radius, work1, work2, work3, nodeCoordinates);
                if (!stepResult)
                {
                    SolverStepSites.Dense1DUintWriteSite2.Target(SolverStepSites.Dense1DUintWriteSite2, buffer, write, pending);
                    write++;
                }
            }
            buffer.resize(write - buffer.begin());

            // Stops once a pass removes nothing; otherwise the loop would repeat forever on the
            // same entries.
            if (buffer.GetRowCount() >= count)
                break;

            shrunk = true;
        }

        // Nodes the solver couldn't resolve make the call fail with -1.
        if (!buffer.empty())
            return -1;

        // Candidates are rechecked against the edge and radius only after at least one pass has
        // resolved nodes.
        if (shrunk)
        {
            readIndex = writeIndex = 0u;
            total = Convert.ToUInt32(candidates.Count);
            for (uint k = 0u; k < total; k++, readIndex++)
            {
                if (edge.TestContainment<T0>(Criterion, candidates[(int)readIndex], radius, false))
                {
                    candidates[(int)writeIndex] = candidates[(int)readIndex];
                    writeIndex++;
                }
            }
            for (int r = candidates.Count - 1; r >= writeIndex; r--)
                candidates.RemoveAt(r);
        }

        if (candidates.Count == 0)
            return 1;

        SortByDistance(candidates, false);
        // The small-set flag depends on total, which counts the candidates before the constrained
        // filter, or after it when the recheck above ran; 10 candidates give true.
        Tuple<uint, bool> expansion = ExpandAllFrom(candidates, edge, radius, total < 16u);

        if (candidates.Count == 0)
            return 1;

        if (!expansion.Item2)
            return -9;

        if (remaining == 0u)
            return 0;

        readIndex = writeIndex = 0u;
        // Inserts candidates in sorted order until the budget runs out. Successful ones are
        // appended to inserted and dropped from the list, and failures (uint.MaxValue) are kept.
        // For example, with 5 candidates and a budget of 2, c0 fails, c1 and c2 succeed, and c3
        // and c4 are never tried, leaving c0, c3, c4.
        for (; readIndex < candidates.Count && remaining > 0u; readIndex++)
        {
            uint node = InsertNode(candidates[(int)readIndex], edge, radius, work1, work2, work3, nodeCoordinates);
            if (node != uint.MaxValue)
            {
                SolverStepSites.Dense1DWriteSite2.Target(SolverStepSites.Dense1DWriteSite2, inserted, (object)node);
                remaining = remaining - 1u;
            }
            else
            {
                candidates[(int)writeIndex] = candidates[(int)readIndex];
                writeIndex++;
            }
        }
        // Candidates never tried because the budget ran out are kept after the failed ones.
        for (; readIndex < candidates.Count; readIndex++)
        {
            candidates[(int)writeIndex] = candidates[(int)readIndex];
            writeIndex++;
        }
        for (int r = candidates.Count - 1; r >= writeIndex; r--)
            candidates.RemoveAt(r);

        // Expands the remaining candidates again and then chooses the return code: 1 if none are
        // left, 0 if the budget is used up, otherwise -1.
        expansion = ExpandAllFrom(candidates, edge, radius, total < 16u);

        if (candidates.Count == 0)
            return 1;

        if (remaining == 0u)
            return 0;

        return -1;
    }
}
