/*
 * Tries to improve the element shells around mesh nodes. It works in place on a caller-supplied
 * node list and on scratch buffers the caller passes in. RemoveCorrectableNodes compacts that
 * list. It drops entries no longer in the mesh and keeps unsplittable nodes. For the rest it
 * gathers candidate points from the node's shell, lets ElementSolver.SelectBest choose one and
 * rebuilds the shell through Mesh.ReplaceElements. CountCorrectableNodes runs the projection form
 * of __correct_node on each node, so accepted moves are applied to the mesh while counting. The
 * late-bound call sites are created on first use and cached in static fields of the closed generic
 * type.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new() {
    /// <summary>
    /// Null until their helper first builds them; after that the same binder is reused on every
    /// call.
    /// </summary>
    private static CallSite<Action<CallSite, dense1D<T1>, uint, object>> keepNodeSite;
    private static CallSite<Action<CallSite, dense1D<T1>, uint, object>> restoreNodeSite;
    private static CallSite<Action<CallSite, Type, uint, uint, dense2D<T1>, dense1D<T1>, object>> gatherCandidatesSite;
    private static CallSite<Action<CallSite, dense1D<T1>, object>> shellKeySite;
    private static CallSite<Action<CallSite, dense1D<T1>, object>> edgeShellKeySite;

    /// <summary>
    /// Builds unnamed argument info; the flags decide whether the runtime binder uses the
    /// compile-time type or the runtime type of that argument.
    /// </summary>
    private static CSharpArgumentInfo Argument(CSharpArgumentInfoFlags flags) {
        return CSharpArgumentInfo.Create(flags, null);
    }

    /// <summary>
    /// Creates the site on first use, then calls the member chosen by nameKey on target with index
    /// and value, discarding any result; only value is bound by its runtime type.
    /// </summary>
    private static void StoreAt(ref CallSite<Action<CallSite, dense1D<T1>, uint, object>> site, int nameKey, dense1D<T1> target, uint index, object value) {
        if (site == null)
            site = CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(nameKey), null, typeof(MeshRefiner4<T0, T1>), new[] { Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.None) }));
        site.Target(site, target, index, value);
    }

    /// <summary>
    /// Same lazy pattern as StoreAt, for a two-argument call that appends value to target.
    /// </summary>
    private static void Append(ref CallSite<Action<CallSite, dense1D<T1>, object>> site, int nameKey, dense1D<T1> target, object value) {
        if (site == null)
            site = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(nameKey), null, typeof(MeshRefiner4<T0, T1>), new[] { Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.None) }));
        site.Target(site, target, value);
    }

    /// <summary>
    /// The IsStaticType flag makes the binder treat typeof(DenseAlgorithms) as the type whose
    /// static member is called, not as an object argument.
    /// </summary>
    private static void GatherCandidates(uint first, uint last, dense2D<T1> points, dense1D<T1> result, object center) {
        if (gatherCandidatesSite == null)
            gatherCandidatesSite = CallSite<Action<CallSite, Type, uint, uint, dense2D<T1>, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100401724), null, typeof(MeshRefiner4<T0, T1>), new[] { Argument(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.None) }));
        gatherCandidatesSite.Target(gatherCandidatesSite, typeof(DenseAlgorithms), first, last, points, result, center);
    }

    /// <summary>
    /// Returns how many entries were removed from nodes. candidates and targets alias
    /// candidateBuffer, so ReplaceElements reuses the candidate storage.
    /// </summary>
    public uint RemoveCorrectableNodes(dense1D<T1> nodes, bool excludeInput, bool destroyCorrected, bool thorough, dense1D<T1> shellBuffer, dense1D<T1> candidateBuffer) {
        dense1D<T1> shell = shellBuffer;
        dense1D<T1> candidates = candidateBuffer;
        dense1D<T1> targets = candidateBuffer;
        // thorough raises the candidate count from 4 to 12, skips the minimum-size scaling and
        // allows repeated passes.
        uint candidateCount = (uint) (thorough ? 12 : 4);
        // At uint.MaxValue the shell-size test below always passes.
        uint maxShellSize = uint.MaxValue;
        uint writeIndex = 0;
        dense2D<T1> candidatePoints = Candidates;
        dense2D<T1> bounds = Bounds;
        dense1D<T0> weights = Weights;
        EpochTagSet tags = Mesh.Flags2;
        double quality = 1e-12;
        double minSize = 1e-12;
        uint selected = 0;
        bool shellFlag = false;
        uint initialCount = nodes.GetRowCount();
        // On empty input, or when ShouldYield is true, the list is left untouched.
        if (nodes.empty() || ShouldYield())
            return 0;
        uint passCount;
        do {
            passCount = nodes.GetRowCount();
            // writeIndex restarts at begin on every pass and grows at most once per index, so
            // writes only land on slots already read.
            for (uint index = writeIndex = nodes.begin(), end = nodes.end(); index != end; ++index) {
                dynamic item = nodes.getAt(index);
                uint node = item;
                // A node that has left the mesh is neither kept nor written back, so it drops out
                // of the list.
                if (Mesh.is_in_mesh(node)) {
                    if (!IsSplittable(node)) {
                        object kept = node;
                        StoreAt(ref keepNodeSite, -100401697, nodes, writeIndex, kept);
                        writeIndex++;
                    } else {
                        // An empty shell counts as corrected.
                        Mesh.get_node_shell(node, shell, ref shellFlag, uint.MaxValue);
                        bool corrected = shell.empty();
                        if (!corrected && shell.GetRowCount() <= maxShellSize) {
                            candidatePoints.clear();
                            candidates.clear();
                            Mesh.PushBack(shell, candidatePoints);
                            object center = node;
                            GatherCandidates(candidatePoints.begin(), candidatePoints.end(), candidatePoints, candidates, center);
                            // The shared tag set is reset before each filter so marks from earlier
                            // nodes or from input tagging do not affect this one.
                            tags.reset(1u);
                            // The filter compacts in place and returns its new end; subtracting
                            // begin gives the new length.
                            candidates.resize(DynamicAlgorithms.CollectMatching<T1>(candidates.begin(), candidates.end(), candidates, tags) - candidates.begin());
                            if (excludeInput) {
                                tags.reset(1u);
                                tags.tag<T1>(nodes.begin(), nodes.end(), nodes);
                                // With excludeInput, every input node is tagged first, and only
                                // the part before the returned partition point is kept.
                                candidates.resize(Domain.PartitionByPredicate<T1>(candidates.begin(), candidates.end(), candidates, tags) - candidates.begin());
                            }
                            if (!thorough) {
                                // For example, an extremum of 0.5 gives a minSize of 0.05, while
                                // 1e-11 is kept as is. In thorough mode minSize stays 1e-12.
                                minSize = Mesh.AccumulateExtremum(shell.begin(), shell.end(), shell);
                                if (minSize > 1e-10)
                                    minSize = 0.1 * minSize;
                            }
                            // SelectBest updates quality by ref, so it is reset for each node.
                            quality = 1e-12;
                            // SelectBest runs first, and the shell rebuild through ReplaceElements is tried
                            // only when a candidate was selected.
                            corrected = ElementSolver.SelectBest(node, candidates, candidateCount, minSize, candidatePoints, bounds, weights, ref quality, ref selected) && Mesh.ReplaceElements(shell, bounds, weights, targets);
                        }
                        // Corrected nodes are dropped from the list; they are only destroyed in
                        // the mesh when destroyCorrected is set.
                        if (corrected) {
                            if (destroyCorrected)
                                Mesh.destroy_node(node);
                        } else {
                            object restored = node;
                            StoreAt(ref restoreNodeSite, -100402127, nodes, writeIndex, restored);
                            writeIndex++;
                        }
                    }
                }
            }
            // Truncates to the entries written this pass.
            nodes.resize(writeIndex - nodes.begin());
        } while (thorough && 20 * (passCount - System.Convert.ToUInt32(nodes.GetRowCount())) > passCount);
        return initialCount - nodes.GetRowCount();
    }
    public uint CountCorrectableNodes(dense1D<T1> nodes) {
        if (nodes.empty() || ShouldYield())
            return 0;
        // Fresh scratch buffers are made per call, shared across all nodes in the loop.
        dense1D<T1> shell = new dense1D<T1>();
        dense1D<T1> localIds = new dense1D<T1>();
        dense1D<T0> values = new dense1D<T0>();
        uint index = default;
        uint count = default;
        count = 0;
        for (index = nodes.begin(); index != nodes.end(); index++) {
            dynamic item = nodes.getAt(index);
            uint node = item;
            // minShift 0 and a tolerance just above 1 are fixed here; a successful call also moves
            // the node.
            if (Mesh.is_in_mesh(node) && IsSplittable(node) && __correct_node(node, 0.0, 1.000000000001, shell, localIds, values))
                count++;
        }
        return count;
    }
    /// <summary>
    /// Keys each shell corner as elementId * nodesPerElement + localId. With 4 vertices, element 7
    /// with local id 2 gives 30. It projects the node and rejects moves shorter than minShift, then
    /// tries the new position and rolls back when values cannot be filled.
    /// </summary>
    public bool __correct_node(uint node, double minShift, double tolerance, dense1D<T1> shellBuffer, dense1D<T1> localIdBuffer, dense1D<T0> valueBuffer) {
        dense1D<T1> shell = shellBuffer;
        dense1D<T1> localIds = localIdBuffer;
        dense1D<T0> values = valueBuffer;
        vector_fixed<T0> original = Mesh.coordinates(node);
        // Starts the projection from a copy of the current position, kept in original for
        // rollback.
        vector_fixed<T0> projected = new vector_fixed<T0>(0, ref original);
        double distance = 0.0;
        uint index = default;
        double extremum = default;
        bool shellFlag = false;
        uint nodesPerElement = System.Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Vertices);
        Mesh.get_node_shell(node, shell, ref shellFlag, uint.MaxValue);
        // This shell extremum scales the acceptance tolerance below.
        extremum = Mesh.AccumulateExtremum(shell.begin(), shell.end(), shell);
        localIds.clear();
        for (index = 0; index < shell.GetRowCount(); index++) {
            dynamic item = shell.getAt(index);
            uint element = item;
            uint localId = Mesh.GetRow(element).local_node_ID(node);
            object key = element * nodesPerElement + localId;
            Append(ref shellKeySite, -100402114, localIds, key);
        }
        ProjectPoint(localIds, ref projected, ref distance);
        // distance is compared against minShift squared, so it is handled as a squared length.
        if (distance < minShift * minShift)
            return false;
        // Writes the projected position before the check; the else branch writes original back.
        Mesh.GetCoordinates(node, projected);
        // The floor keeps the threshold positive; a zero extremum gives 1e-12.
        bool accepted = Mesh.FillVectorValues(shell, values, System.Math.Max(1e-12, tolerance * extremum));
        if (accepted)
            Mesh.CopyNonZeroValues(shell, values);
        else
            Mesh.GetCoordinates(node, original);
        return accepted;
    }
    /// <summary>
    /// Refuses shells that fail MatchesFrom or hold frozen elements. It collects corner keys, the
    /// permuted nodes of every element and each element's node list into Bounds, an instance
    /// collection cleared here. It then hands them to the seven-argument overload and commits
    /// values only on success.
    /// </summary>
    public bool __correct_node(uint node, Edge<T1> edge, double tolerance, dense1D<T1> shellBuffer, dense1D<T1> nodeBuffer, dense1D<T1> localIdBuffer, dense1D<T0> valueBuffer) {
        dense1D<T1> shell = shellBuffer;
        dense1D<T1> oppositeNodes = nodeBuffer;
        TetrahedronElement<T1> element = new TetrahedronElement<T1>();
        dense1D<T1> localIds = localIdBuffer;
        DynamicPredicates<T1> permuted = new DynamicPredicates<T1>();
        dense1D<T0> values = valueBuffer;
        bool shellFlag = false;
        uint nodesPerElement = System.Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Vertices);
        Mesh.get_node_shell(node, shell, ref shellFlag, uint.MaxValue);
        if (!Mesh.MatchesFrom(shell.begin(), shell.end(), shell) || ContainsFrozen(shell))
            return false;
        uint shellSize = shell.GetRowCount();
        Bounds.clear();
        localIds.clear();
        oppositeNodes.clear();
        uint index = default;
        for (index = 0; index < shellSize; index++) {
            dynamic item = shell.getAt(index);
            uint elementId = item;
            element = Mesh.GetRow(elementId);
            uint localId = element.local_node_ID(node);
            // A new holder is made for each element before its permuted nodes are copied in.
            permuted = new DynamicPredicates<T1>();
            element.CopyPermutedNodesFromAlt(localId, permuted);
            object key = elementId * nodesPerElement + localId;
            Append(ref edgeShellKeySite, -100402133, localIds, key);
            VectorMath.push_back<T1, T1>(permuted.nodes(), oppositeNodes);
            Bounds.__push_back(element.nodes(), 1);
        }
        // Sorting puts duplicates next to each other so RemoveConsecutive can drop them; [5,3,5,9]
        // becomes [3,5,5,9] and then [3,5,9].
        DenseAlgorithms.SortRange<T1>(oppositeNodes.begin(), oppositeNodes.end(), oppositeNodes);
        oppositeNodes.resize(DenseAlgorithms.RemoveConsecutive<T1>(oppositeNodes.begin(), oppositeNodes.end(), oppositeNodes) - oppositeNodes.begin());
        bool corrected = __correct_node(node, localIds, oppositeNodes, edge, tolerance, Bounds, values);
        if (corrected)
            Mesh.CopyNonZeroValues(shell, values);
        return corrected;
    }
}
