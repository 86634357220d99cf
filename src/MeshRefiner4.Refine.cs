/*
 * Refines a tetrahedral mesh by repeatedly working through pending boundary entries and edges
 * until none remain, progress stalls or a yield is requested. Refine builds its work lists with
 * CollectMeshElements. Each pass then runs RefineTriangles and InsertPoints and counts how many
 * entries they consumed; those counts drive stall detection, region filling and local optimization
 * of element shells around the remaining work. Ids of inserted nodes collect in new_nodes, which
 * is sorted, deduplicated and optimized again once the loop ends. Mesh.level is set to 2 while the
 * work runs and restored afterwards.
 */
using System;
using System.Collections.Generic;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// connectivity, neighbors and indices are only handed to CollectMeshElements and
    /// AssembleLoads. new_nodes is cleared on entry and returns the ids of nodes inserted by this
    /// call, sorted and without repeats.
    /// </summary>
    public void Refine(dense2D<T1> connectivity, dense2D<T1> neighbors, dense1D<T1> indices, dense1D<T1> new_nodes)
    {
        // Restored just before returning, so callers see their own level again; the early return
        // below happens before the level is changed.
        uint saved_level = Mesh.level;
        List<DynamicPredicates<T1>> list_boundary = new List<DynamicPredicates<T1>>(); List<Edge<T1>> list_vedges = new List<Edge<T1>>();
        dense1D<T1> boundaries = new dense1D<T1>(); dense1D<T1> shell = new dense1D<T1>(); dense1D<T1> shell1 = new dense1D<T1>(); dense1D<T1> accepted = new dense1D<T1>(); dense1D<T1> temp1 = new dense1D<T1>(); dense1D<T1> temp2 = new dense1D<T1>(); dense1D<T1> shell2 = new dense1D<T1>();
        MeshOptimizer<T0, T1> optimizer = new MeshOptimizer<T0, T1>(Mesh);

        // The *_done values are cursors into the work lists: entries before them are finished, so
        // later loops start there. stall counts consecutive passes that removed nothing.
        uint vedges_count = 0, boundary_count = 0, vedges_removed = 0, boundary_removed = 0, vedges_done = 0, boundary_done = 0, timeptr = 0, stall = 0, improvements = 0, no_shrink = 0, flat_boundary = 0, start_advancing, removed;
        bool all_better = false, better = false;
        // Once stall reaches this value the main loop exits at its next check.
        uint max_num_test = 12;
        const uint M1 = 32;

        //Initialization
        new_nodes.clear();
        // Cleared before the early return too, so a call with no work still leaves new_nodes and
        // the removed sets empty.
        Mesh.RemovedElements.ResetSets();
        firstNewNode = Mesh.num_nodes();

        CollectMeshElements(connectivity, neighbors, indices, true, list_boundary, list_vedges, boundaries);
        if (list_boundary.Count == 0 && list_vedges.Count == 0 && boundaries.empty()) return;

        // Its total is the number of entries in both work lists, and it advances by the number
        // each pass removes.
        BatchControl<T0, T1> buffer_scaler = Progress.StartBatch(1.0, Convert.ToUInt32(list_vedges.Count + list_boundary.Count));
        // The refiner reports through this zero-weight batch, so its work does not move the
        // visible progress.
        BatchControl<T0, T1> buffer = Progress.StartBatch(0.0, 0);

        MeshRefiner2<T0, T1> refiner = new MeshRefiner2<T0, T1>(Mesh, buffer, false, false, false);
        refiner.SetMetricTolerance(1.0);
        refiner.ApplySeedMask(Accepted);

        Generator.AssignUint(1);
        Mesh.level = 2;
        flat_boundary = boundaries.GetRowCount();
        // A negative result from AssembleLoads is reported as a memory error. The message joins
        // the source file and line taken from a stack trace with fixed text from BinderNames.
        if (!boundaries.empty() && AssembleLoads(connectivity, neighbors, indices, accepted) < 0)
        {
            string file_full_path = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName(); int line_number = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber() + 2; string s2 = BinderNames.Get(-100408843) + file_full_path + BinderNames.Get(-100408858) + line_number + BinderNames.Get(-100408874);
            Progress.ReportError(devDept.Meshing.Tetramesh.data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, BinderNames.Get(-100402749), s2);
        }

        // Grows by 2 each pass (4, 6, 8, 10 …). After the pass where it would exceed M1 (34 after
        // fifteen passes) it is pinned at uint.MaxValue.
        start_advancing = 4;
        while (true)
        {
            if (ShouldYield()) break;

            // Region filling runs on every thirteenth pass, or on the pass right after one that
            // removed nothing.
            if (!boundaries.empty() && (timeptr % 13 == 0 || better))
            {
                int region = 0; removed = FillRegion(boundaries, accepted, ref region);
                if (removed > 0)
                {
                    // The lists are rebuilt, so both cursors go back to 0 below.
                    CollectMeshElements(connectivity, neighbors, indices, true, list_boundary, list_vedges, boundaries);
                    if (boundaries.GetRowCount() < flat_boundary)
                    {
                        flat_boundary = boundaries.GetRowCount();
                        no_shrink = 0;
                    }
                    else if (stall > 0)
                    {
                        // The post-increment tests the old value, so counts 0 to 4 pass and the
                        // sixth refill without shrinking while stalled forces the loop to stop.
                        if (no_shrink++ > 4) stall = max_num_test;
                    }
                    vedges_done = boundary_done = 0;
                    // The removed sets hash their entries, so they hold no repeats to drop.
                }
            }

            vedges_count = Convert.ToUInt32(list_vedges.Count);
            boundary_count = Convert.ToUInt32(list_boundary.Count);
            RefineTriangles(list_boundary, ref boundary_done, start_advancing, new_nodes);
            // Work consumed this pass is measured as the shrink in list size, not as new nodes
            // created.
            boundary_removed = boundary_count - Convert.ToUInt32(list_boundary.Count);
            buffer_scaler.Advance(boundary_removed);

            // The node limit is checked both before and after InsertPoints, and only while edges
            // remain to be processed.
            if (list_vedges.Count > 0 && new_nodes.GetRowCount() >= resolution) { string file_full_path = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName(); int line_number = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber() + 2; string s2 = BinderNames.Get(-100408843) + file_full_path + BinderNames.Get(-100408858) + line_number + BinderNames.Get(-100408874); Progress.ReportError(devDept.Meshing.Tetramesh.data_type<T0, T1>.error_type.CM2_NODES_LIMIT_ERROR, BinderNames.Get(-100403152), s2); }

            InsertPoints(list_vedges, ref vedges_done, start_advancing, new_nodes);
            vedges_removed = vedges_count - Convert.ToUInt32(list_vedges.Count);
            buffer_scaler.Advance(vedges_removed);

            if (list_vedges.Count == 0 && list_boundary.Count == 0) break;

            if (list_vedges.Count > 0 && new_nodes.GetRowCount() >= resolution) { string file_full_path = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName(); int line_number = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber() + 2; string s2 = BinderNames.Get(-100408843) + file_full_path + BinderNames.Get(-100408858) + line_number + BinderNames.Get(-100408874); Progress.ReportError(devDept.Meshing.Tetramesh.data_type<T0, T1>.error_type.CM2_NODES_LIMIT_ERROR, BinderNames.Get(-100403152), s2); }

            // Every remaining entry was visited without finishing all of them. With no boundary
            // nodes left there is nothing else to try; otherwise the cursors reset so the next
            // pass rescans the whole lists.
            if (Convert.ToUInt32(list_vedges.Count) == vedges_done && Convert.ToUInt32(list_boundary.Count) == boundary_done)
            {
                if (boundaries.empty()) break;
                boundary_done = vedges_done = boundary_removed = vedges_removed = 0;
            }

            if (stall >= max_num_test) break;

            // Only from the fourth pass (start_advancing reaches 10) are progress flags updated;
            // before then all_better stays false.
            if (start_advancing >= 10)
            {
                // all_better is set when less than a fifth of the pending entries was consumed.
                // Example: 2 removed out of 20 pending gives 10 < 20, so it is true.
                all_better = 5 * (vedges_removed + boundary_removed) < vedges_count - vedges_done + (boundary_count - boundary_done);
                if (all_better) improvements++;
                better = vedges_removed + boundary_removed == 0;
                stall = better ? stall + 1 : 0;
            }

            // Correctable new nodes are removed on every third pass (timeptr 2, 5, 8 …).
            if ((timeptr % 3) == 2) removed = RemoveCorrectableNodes(new_nodes, false, true, false, temp1, temp2);

            if (all_better)
            {
                // The flood radius grows linearly with the number of slow passes counted so far.
                double scale = 1e-12 * improvements;
                EpochTagSet tags = Mesh.Flags2;
                List<Edge<T1>> edges_list = new List<Edge<T1>>(); HashSet<Edge<T1>> edge_set = new HashSet<Edge<T1>>(new Edge<T1>.EdgeHashTable(8)); Edge<T1> edge = new Edge<T1>();
                uint moved = 0, found_count = 0;
                bool shell_changed = false, overlap = false;
                dynamic mode = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
                // Runs on the 4th, 9th, 14th … slow pass. It does up to four remove-and-search
                // rounds and stops once found plus removed is at most a tenth of the shell size.
                if ((improvements % 5) == 4)
                {
                    MeshArrayHelpers.ReorderByFunctor(new_nodes, Generator);
                    for (uint pass = 0; pass < 4; pass++)
                    {
                        removed = RemoveCorrectableNodes(new_nodes, false, true, false, temp1, temp2);
                        refiner.RunSearch(0.01, Mesh.Count() / 16, 0.0, double.MaxValue, 5, false, false, 1.2, 1.2, shell, shell2, ref moved, ref found_count, temp1);
                        CountCorrectableNodes(new_nodes);
                        if (10 * Convert.ToInt32(found_count + removed) <= shell.GetRowCount()) break;
                    }
                }

                // The shell is rebuilt from scratch around the work still pending past each
                // cursor.
                shell.clear();

                for (int i = (int)boundary_done; i < list_boundary.Count; ++i)
                {
                    // When FindOverlap returns false, the three side edges are flooded. When it
                    // returns true but overlap stays false, the boundary edges are collected and
                    // their shells are added through ApplyShellUpdate.
                    if (!FindOverlap(list_boundary[i], ref overlap))
                    {
                        for (uint side = 0; side < 3; side++)
                        {
                            edge = new Edge<T1>();
                            list_boundary[i].FillBoundary(side, edge);
                            dynamic front = edge.FrontEntry(), back = edge.BackEntry();
                            // Only edges with both ends in the mesh are flooded, and edge_set
                            // ensures each shared edge is flooded once.
                            if (!(!Mesh.is_in_mesh(front) || !Mesh.is_in_mesh(back)) && edge_set.Add(edge))
                            {
                                FloodRegion(edge, scale * edge.ComputeNormSquared<T0>(Criterion), shell2, true);
                                ToElements(mode, shell2);
                                VectorMath.push_back(shell2, shell);
                            }
                        }
                    }
                    else if (!overlap)
                    {
                        CollectBoundary(list_boundary[i], scale * list_boundary[i].MeasureDistance<T0>(Criterion), edges_list);
                        foreach (Edge<T1> ik in edges_list) Mesh.ApplyShellUpdate(ik, shell, new dense1D<T1>(), ref shell_changed, uint.MaxValue);
                    }
                }

                for (int k = (int)vedges_done; k < list_vedges.Count; ++k)
                {
                    dynamic first = list_vedges[k].GetNode(0), second = list_vedges[k].GetNode(1);
                    if (!(!Mesh.is_in_mesh(first) || !Mesh.is_in_mesh(second)))
                    {
                        FloodRegion(list_vedges[k], scale * list_vedges[k].ComputeNormSquared<T0>(Criterion), shell2, true);
                        ToElements(mode, shell2);
                        VectorMath.push_back(shell2, shell);
                    }
                }

                for (uint it = boundaries.begin(); it != boundaries.end(); ++it)
                {
                    TetrahedronElement<T1> element = new TetrahedronElement<T1>();
                    dynamic node = boundaries.getAt(it);
                    // Boundary nodes that are not in the mesh are located by point search, and the
                    // shells of all four corners of the containing cell are added.
                    if (!Mesh.is_in_mesh(node))
                    {
                        // Point location uses a tolerance of 1e-12 and returns uint.MaxValue when
                        // no containing element is found.
                        uint found = Mesh.Connectivity2.FindElementIndex(Mesh.coordinates(node), 1e-12, false, Mesh.Controller);
                        if (found != uint.MaxValue)
                        {
                            element = Mesh.GetRow(found);
                            for (uint corner = 0; corner < 4; corner++)
                            {
                                Mesh.get_node_shell(element.GetNodeId(corner), Inserted, ref shell_changed, uint.MaxValue);
                                shell.push_back(Inserted, true);
                            }
                        }
                    }
                }

                // The tag set is cleared before CollectMatching compacts the shell through it;
                // resize cuts the shell to the returned end.
                tags.reset(1);
                shell.resize(DynamicAlgorithms.CollectMatching(shell.begin(), shell.end(), shell, tags) - shell.begin());
                uint pos = 0;
                uint end_pos = shell.GetRowCount();
                // Grows the shell by one ring of neighbours per layer, for min(6, improvements /
                // 3) layers. Example: with improvements = 7, layers 1 and 2 run. Each layer scans
                // only the cells added by the previous one (pos to end_pos).
                for (uint layer = 1; 3 * layer <= improvements && layer <= 6; layer++)
                {
                    while (pos < end_pos)
                    {
                        dynamic cell = shell.getAt(pos);
                        uint cell_id = cell;
                        pos++;
                        TetrahedronElement<T1> tet = Mesh.GetRow(cell_id);
                        DynamicPredicates<T1> face = new DynamicPredicates<T1>();
                        for (uint f = 0; f < 4; f++)
                        {
                            uint neighbor_id = Mesh.neighbor(cell_id, f);
                            // uint.MaxValue means there is no neighbour across face f. A tagged
                            // neighbour is already in the shell, so each cell is added only once.
                            if (neighbor_id != uint.MaxValue && !tags.is_tagged(neighbor_id))
                            {
                                face = new DynamicPredicates<T1>();
                                tet.CopyPermutedNodesFromAlt(f, face);
                                // Growth never crosses a constrained face.
                                if (!Mesh.is_constrained(face))
                                {
                                    tags.tag(neighbor_id);
                                    dynamic neighbor_value = neighbor_id;
                                    shell.push_back(neighbor_value);
                                }
                            }
                        }
                    }
                    end_pos = shell.GetRowCount();
                }

                optimizer.SortElements(shell);
                tags.reset(1);
                // Only nodes in Mesh.GetResults are tagged, so the filtered scatter below keeps
                // just those nodes from the shell's elements.
                tags.tag(Mesh.GetResults().begin(), Mesh.GetResults().end(), Mesh.GetResults());
                shell1.clear();
                Mesh.ScatterWithFunction(shell, shell.begin(), DynamicAlgorithms.FilteredCollector<T1>.Create(shell1, tags));
                KeepValidNodes(shell1);
                // Up to six search, remove and compact rounds, ending early once found plus
                // removed is at most a tenth of the shell size.
                for (uint pass = 0; pass < 6; pass++)
                {
                    refiner.SearchCandidates(shell, 0.0, double.MaxValue, 5, false, false, 1.1, 1.1, shell2, ref moved, ref found_count, temp1);
                    removed = RemoveCorrectableNodes(shell1, false, true, false, temp1, temp2);
                    Mesh.Compact(shell);
                    CountCorrectableNodes(shell1);
                    if (10 * (found_count + removed) <= shell.GetRowCount()) break;
                }
            }

            // Runs when stall is 1, 6, 11 …, right after progress first stops. One candidate point
            // is computed per pending entry, giving three coordinate rows and one column per
            // point.
            if (stall % 5 == 1)
            {
                dense2D<T0> points = new dense2D<T0>();
                vector_fixed<T0> point = new vector_fixed<T0>(3);
                points.reserve(3, Convert.ToUInt32(list_boundary.Count + list_vedges.Count), 1);
                for (int k = (int)boundary_done; k < list_boundary.Count; k++)
                {
                    list_boundary[k].ComputeGradient<T0>(Criterion, point);
                    points.__push_back(point, 1);
                }
                for (int k = (int)vedges_done; k < list_vedges.Count; k++)
                {
                    list_vedges[k].BuildMatrixRows<T0>(Criterion, point);
                    points.__push_back(point, 1);
                }
                shell1.clear();
                uint reference_dim = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
                for (uint c = 0; c < points.cols(); c++)
                {
                    uint node_id = Mesh.push_back_nodes(new vector_fixed<T0>(points.data_col(c), points, reference_dim), new MutableScalar());
                    // A failed node allocation ends insertion for this batch; points already
                    // inserted are kept.
                    if (node_id == uint.MaxValue) break;
                    if (Mesh.insert(node_id, false))
                    {
                        dynamic node_value = node_id;
                        shell1.push_back(node_value);
                    }
                    else Mesh.destroy_node(node_id);
                }
                CountCorrectableNodes(shell1);
                new_nodes.push_back(shell1, true);
            }

            for (int k = (int)boundary_done; k < list_boundary.Count; k++) list_boundary[k].FlipEdges();

            // When stall is 3, 7, 11 …, the pending tails of both lists are reordered by Generator
            // keys and the boundary entries get an extra FlipEdge.
            if ((stall & 3) == 3)
            {
                ListAlgorithms.SortByKey(Convert.ToInt32(vedges_done), list_vedges.Count, list_vedges, Generator);
                ListAlgorithms.SortByKey(Convert.ToInt32(boundary_done), list_boundary.Count, list_boundary, Generator);
                for (int k = (int)boundary_done; k < list_boundary.Count; k++) list_boundary[k].FlipEdge();
            }

            if (start_advancing < uint.MaxValue)
            {
                start_advancing += 2;
                if (start_advancing > M1) start_advancing = uint.MaxValue;
            }

            timeptr++;
        }

        // Sorting first lets RemoveConsecutive drop every duplicate id.
        DenseAlgorithms.SortRange(new_nodes.begin(), new_nodes.end(), new_nodes);
        new_nodes.resize(DenseAlgorithms.RemoveConsecutive(new_nodes.begin(), new_nodes.end(), new_nodes) - new_nodes.begin());

        // Keeps optimizing until a round removes at most 1/30 of the remaining nodes. Example:
        // with 300 nodes, removing 10 gives 300 <= 300, so the loop stops.
        while (!new_nodes.empty())
        {
            uint moved_nodes = 0; uint found_nodes = 0;
            refiner.RunSearch(0.01, Mesh.Count() / 16, 0.0, double.MaxValue, 5, false, false,
                  1.2, 1.2, shell, shell2, ref moved_nodes, ref found_nodes, temp1);
            CountCorrectableNodes(new_nodes);
            removed = RemoveCorrectableNodes(new_nodes, false, true, true, temp1, temp2);
            if (30 * removed <= new_nodes.GetRowCount()) break;
        }

        // The removed elements are passed on before Compact renumbers the elements.
        PropagateRemovedElements();

        // Compact renumbers elements only, so the collected node ids stay valid.
        Mesh.Compact();

        Mesh.level = saved_level;
        Progress.EndStage(2);
    }
}
