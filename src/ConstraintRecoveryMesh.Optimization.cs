/*
 * Improves a tetrahedral mesh in place. OptimizeShells repeatedly visits each node listed in
 * Residuals, ranks the nodes around it by edge norm, and tries to remesh the shell around each
 * candidate edge, stopping once a full pass replaces nothing. OptimizeNodes and RunSmoothing pass
 * mesh settings to MeshRefiner2 passes, and ComputeMinQuality scores a cell set by its worst
 * transformed quality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using devDept.Meshing;

internal sealed partial class ConstraintRecoveryMesh<T0, T1>
    : DynamicVectorOps<T0, T1>
    where T0 : new() where T1 : new() {
/// <summary>
/// The do-while repeats whole passes over Residuals as long as some ReplaceElements call in the
/// pass succeeded; the parameter a is compared against node values when scoring new edges.
/// </summary>
public void OptimizeShells(uint a)
{
    dense1D<T1> affected_comp;
    Edge<T1> edge;
    List<Tuple<double, uint>> quality_comps;
    uint affected_comp_it;
    double quality;
    uint comp;
    dense1D<T1> node_shell;
    dense2D<T1> new_edges;
    uint tNode, edge_it;
    BitArray blackList;
    uint node;
    bool improved, above_level;
    dense2D<T1> new_cells;
    dense1D<T0> newNodes;
    uint blocker;
    bool lastIter;
    dynamic shell_node, comp_node;
    MeshRefiner<T1> refiner = new MeshRefiner<T1>();
    CellCache<T0, T1> cache = new CellCache<T0, T1>(this, 1d, false);
    node_shell = new dense1D<T1>();
    dense1D<T1> replaced = new dense1D<T1>();
    affected_comp = new dense1D<T1>();
    new_cells = new dense2D<T1>();
    new_edges = new dense2D<T1>();
    newNodes = new dense1D<T0>();
    quality_comps = new List<Tuple<double, uint>>();
    edge = new Edge<T1>();
    blackList = new BitArray(32);
    BoundsBox bounds = new BoundsBox();
    ActiveSet<T0, T1> active = new ActiveSet<T0, T1>(
        new TetrahedronElement<T1>(), true);
    blocker = 0u;
    double edge_quality;
    uint other;
    dynamic comp_value, first_node, second_node;
    double tolerance;
    bool shell_flag = false;
    do {
        lastIter = false;
        for (tNode = 0u; tNode < Residuals.GetRowCount(); tNode++) {
            shell_node = Residuals.getAt(tNode);
            edge.SetNode(0, shell_node);
            node = shell_node;
            // node_shell is refilled for each residual node and reused by the scatter, by
            // GetShellPair and by the final ReplaceElements call.
            get_node_shell(node, node_shell, ref shell_flag, uint.MaxValue);
            // Flags2 is reset and retagged with the current Residuals entries before the filtered
            // collector reads it.
            Flags2.reset(1u);
            Flags2.tag<T1>(Residuals.begin(), Residuals.end(),
                Residuals);
            affected_comp.clear();
            ScatterWithFunction(node_shell,
                affected_comp.begin(), DynamicAlgorithms.FilteredCollector<T1>.Create(affected_comp,
                Flags2));
            quality_comps.Clear();
            for (affected_comp_it = affected_comp.begin();
                (affected_comp_it != affected_comp.end());
                affected_comp_it++) {
                comp_value = affected_comp.getAt
                    (affected_comp_it);
                above_level = (affected_comp_it >= a);
                if (above_level && !is_constrained(comp_value)) {
                }
                comp_node = affected_comp.getAt
                    (affected_comp_it);
                edge.SetNode(1, comp_node);
                quality = edge.ComputeNorm<T0>(Grid);
                // The norm is stored negated; the improvement test below negates Item1 again to
                // recover the candidate's original norm.
                quality_comps.Add(new Tuple<double, uint>(
                    (-quality), comp_node));
            }
            quality_comps.Sort(new CandidateComparer());
            for (comp = 0u; comp != quality_comps.Count;
                comp++) {
                // edge now holds the pair (node, other), and other is reused as the second
                // endpoint for every refinement attempt.
                edge = new Edge<T1>(node,
                    other = quality_comps[(int)comp].Item2);
                GetShellPair(edge, node_shell, affected_comp,
                    ref shell_flag, uint.MaxValue);
                blackList.SetAll(false);
                improved = false;
                // Each attempt either stops with improved false when blocker comes back as
                // uint.MaxValue, or blacklists the blocker so the next attempt excludes it.
                while (!improved) {
                    // Reset on every attempt because RefineWithExclusions receives tolerance by
                    // ref.
                    tolerance = 1e-12;
                    refiner.RefineWithExclusions<T0>(node, other,
                        affected_comp, cache, bounds, blackList,
                        active, ref blocker, new_cells, new_edges,
                        newNodes, ref tolerance);
                    if (blocker == uint.MaxValue) {
                        break;
                    }
                    blackList.Set((int)blocker, true);
                    quality = 0d;
                    for (edge_it = 0u; edge_it < new_edges.cols();
                        edge_it++) {
                        edge = new Edge<T1>(new_edges.data_col(edge_it),
                            new_edges);
                        first_node = edge.GetNode(0u);
                        second_node = edge.GetNode(1u);
                        // Only new edges with at least one endpoint value at or above a count
                        // toward the worst new norm.
                        if (first_node >= a || second_node >= a) {
                            edge_quality = edge.ComputeNorm<T0>(Grid);
                            quality = Math.Max(quality, edge_quality);
                        }
                    }
                    // The worst new norm must be strictly below the candidate's norm scaled by
                    // 0.999999999999. For example, with a candidate norm of 2.0, the worst new
                    // norm must be below 1.999999999998, so a tie does not count as an
                    // improvement.
                    improved = quality < 0.999999999999 *
                        -quality_comps[(int)comp].Item1;
                }
                // A successful replacement sets lastIter, which forces another full pass over
                // Residuals.
                if (improved && ReplaceElements(node_shell, new_cells,
                    newNodes, replaced))
                {
                    lastIter = true;
                }
            }
        }
    }
    while (lastIter);
}
/// <summary>
/// nodesLimit is computed before the early return and is shared by reference across both Refine
/// calls. The second pass runs only when optim_level exceeds 2, the minimum quality is below 0.01
/// and also below i/10. For example, with i = 0.05 the threshold is 0.005, so a quality of 0.004
/// triggers the pass and 0.008 does not.
/// </summary>
public void OptimizeNodes(bool a, double i)
{
    MeshRefiner2<T0, T1> A;
    A = new MeshRefiner2<T0, T1>(this, Context.GetOption(
        Convert.ToInt32(MetricSource.Volume)), true, a, true);
    uint nodesLimit;
    nodesLimit = ExcessOver(Settings.nodes_limit);

    if (Settings.optim_level == 0u || IsCancelled()) {
        return;
    }

    A.SetMetricTolerance(Settings.shape_quality_weight);
    A.Refine(Settings.optim_level, ref nodesLimit,
        Settings.node_smoothing_flag,
        Settings.node_inserting_flag,
        Settings.node_removing_flag,
        Settings.shell_remeshing_flag,
        Settings.no_clamped_edges_flag, 1u);

    double qual;
    qual = min_quality();
    bool normalSurf;
    normalSurf = qual < 1.0/100.0 && qual <
        1.0 / 10.0 * i;
    if (Settings.optim_level > 2u && normalSurf &&
        !IsCancelled()) {
        Rebuild();
        A.Refine(Settings.optim_level - 2u,
            ref nodesLimit,
            Settings.node_smoothing_flag,
            Settings.node_inserting_flag,
            Settings.node_removing_flag,
            Settings.shell_remeshing_flag,
            Settings.no_clamped_edges_flag, 1u);
    }
}
/// <summary>
/// Runs a single pass with a zero node budget. The only flag set true is the slot that
/// OptimizeNodes fills with shell_remeshing_flag.
/// </summary>
public void RunSmoothing(uint level)
{
    if (IsCancelled()) {
        return;
    }
    MeshRefiner2<T0, T1> A = new MeshRefiner2<T0, T1>(this,
        Context.StartBatch(0d, 0u), false, false,
        false);
    uint nodesLimit = 0u;
    A.SetMetricTolerance(1d);
    A.Refine(level, ref nodesLimit, false, false,
        false, true, false, 1u);
}
/// <summary>
/// Returns 0 for an empty cell set. Otherwise it returns the smallest transformed value among cells
/// that pass AnyDifferentAtDense, capped at 1.0.
/// </summary>
public double ComputeMinQuality(dense2D<T0> NodesArr,
    dense2D<T1> cells)
{
    uint col;
    double maxSpU;
    uint cell;
    double res;
    double newaspu, func;
    uint nodesColCount;
    nodesColCount = cells.cols();
    maxSpU = 1.0;
    if (cells.empty())
    {
        return 0.0;
    }
    for (col = 0; col < nodesColCount; col++)
    {
        cell = cells.data_col(col);
        if (DynamicPredicates<T1>.AnyDifferentAtDense(cell, cells))
        {
            res = DynamicPredicates<T1>.geometric_quality<T0>(NodesArr,
                cell, cells);
            newaspu =
                (Math.Sqrt(2.0)
                * res);
            // func = √2·q / (1 + √2·q − q). For q = 1 this gives 1.4142/1.4142 = 1. For q = 0.5 it
            // gives 0.7071/1.2071 ≈ 0.586.
            func = ((newaspu) / ((1.0 + newaspu) - res));
            if (func < maxSpU)
            {
                maxSpU = func;
            }
        }
    }
    return maxSpU;
}
}
