/*
 * Inserts a node on a mesh edge and refines the tetrahedra around it, using uint.MaxValue as the
 * shared failure and "not found" marker. InsertNode collects the elements around the edge, checks
 * them, creates the node, and records corner slots encoded as element * vertex count + local
 * index. It then corrects and replaces those elements, destroying the node if either step fails.
 * FindBoundaryNode decodes the same slot encoding to count listed elements that share one node.
 * RefineLoop traces a path, then alternates front walking with face recovery, sweeping the cells
 * each time the edge's nodes are swapped.
 */
using System;
using System.Collections.Generic;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new()
{
    public uint InsertNode(Edge<T1> node_a, Edge<T1> node_b, double threshold, dense1D<T1> a_elements, dense1D<T1> b_elements, dense1D<T1> d_elements, dense1D<T0> new_node_data)
    {
        uint n_b, new_node;

        bool passed;
        uint b;

        uint lnode4_a = (dynamic)node_a.FrontEntry();
        uint lnode4_b = (dynamic)node_a.BackEntry();

        dense1D<T1> inc_aa_list = a_elements;
        dense1D<T1> inc_bb_list = b_elements; dense1D<T1> out_list = d_elements;
        dense1D<T0> cache_nodes_new = new_node_data;
        TetrahedronElement<T1> node = new TetrahedronElement<T1>();

        vector_fixed<T0> xcoords = new vector_fixed<T0>(3);

        bool new_node_inserted = false;

        dynamic boundary = uint.MaxValue;

        uint num4 = System.Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Vertices);

        // Insertion is refused if node_b already uses either endpoint of node_a.
        if (node_b.local_node_ID(lnode4_a) != boundary || node_b.local_node_ID(lnode4_b) != boundary) return boundary;

        Mesh.GetShellPair(node_a, inc_aa_list, inc_bb_list, ref new_node_inserted, uint.MaxValue);

        // Every element gathered around the edge must pass MatchesFrom and none may be frozen;
        // otherwise nothing is created.
        passed = Mesh.MatchesFrom(inc_aa_list.begin(), inc_aa_list.end(), inc_aa_list) && !ContainsFrozen(inc_aa_list);

        if (!passed) return boundary;

        node_a.BuildMatrixRows<T0>(Criterion, xcoords);

        new_node = Mesh.push_back_nodes(xcoords, new MutableScalar());

        // If the node cannot be stored, the method returns before any element lists change.
        if (new_node == boundary) return boundary;

        BuildStrip(node_a, inc_bb_list, new_node, Bounds);

        n_b = inc_aa_list.GetRowCount();

        out_list.clear();

        // Each element adds two slots, one per edge endpoint; for example, element 5 with 4
        // vertices and local index 2 gives slot 22.
        for (b = 0; b < n_b; b++)
        {
            uint plex_type = (dynamic)inc_aa_list.getAt(b);
            node = Mesh.GetRow(plex_type);

            uint local_node_a = node.local_node_ID(lnode4_a);
            dynamic index = plex_type * num4 + local_node_a;
            out_list.push_back(index);

            uint local_node_b = node.local_node_ID(lnode4_b);
            dynamic index1 = plex_type * num4 + local_node_b;
            out_list.push_back(index1);
        }

        dynamic first_node = lnode4_a;
        dynamic second_node = lnode4_b;

        inc_bb_list.insert(first_node, second_node);

        passed = __correct_node(new_node, out_list, inc_bb_list, node_b, threshold, Bounds, cache_nodes_new);

        if (passed)
            passed = Mesh.ReplaceElements(inc_aa_list, Bounds, cache_nodes_new, LabelBuffer);

        // Either failure removes the node created above, so the caller gets uint.MaxValue and no
        // leftover node.
        if (!passed)
        {
            Mesh.destroy_node(new_node);
            new_node = uint.MaxValue;
        }

        return new_node;
    }

    public uint FindBoundaryNode(dense1D<T1> a_elements, ref uint boundary_node)
    {
        uint b, plex_type, nodes, num4;
        uint n_b = a_elements.GetRowCount();
        dynamic invalid = uint.MaxValue;

        num4 = System.Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Vertices);

        boundary_node = invalid;

        // With fewer than two entries there is no pair to compare, so the result is 0 and
        // boundary_node stays invalid.
        if (n_b < 2) return 0;

        // Dividing a slot by the vertex count recovers its element; for example, slot 22 / 4 gives
        // element 5.
        uint first_type = (dynamic)a_elements.front() / num4;
        plex_type = (dynamic)a_elements.getAt(1) / num4;

        uint local_boundary = Mesh.find_boundary(plex_type, first_type);
        nodes = Mesh.get_nodes(plex_type);

        boundary_node = (dynamic)Mesh.Connectivity.getAt(nodes + local_boundary);

        // The loop counts how many consecutive entries from index 2 onward contain boundary_node.
        // With 5 entries and a break at index 4, it returns 2; with no break, it returns 3.
        for (b = 2; b < n_b; b++)
        {
            plex_type = (dynamic)a_elements.getAt(b) / num4;
            nodes = Mesh.get_nodes(plex_type);

            if (TetrahedronElement<T1>.local_node_ID(boundary_node, nodes, Mesh.Connectivity) == invalid) break;
        }

        return b - 2;
    }

    public int RefineLoop(Edge<T1> node_a, double threshold, dense1D<T1> inc_aa_list, List<DynamicPredicates<T1>> candidates, bool discriminate_boundaries, dense1D<T1> acc_list)
    {
        uint last_size;
        bool swapped = false;
        int error = 0;

        error = TracePath(node_a, threshold, inc_aa_list, acc_list);

        // A result of 2 or a negative value from TracePath ends refinement before candidates are
        // searched.
        if (error == 2) return 2;
        if (error < 0) return error;

        error = FindCandidates(node_a, inc_aa_list, candidates);

        last_size = 0;

        while (error == 0)
        {
            error = WalkFront(node_a, threshold, inc_aa_list);

            // The loop stops on error, when the list stops growing, or after one walk if
            // boundaries are not discriminated.
            if (error != 0 || inc_aa_list.GetRowCount() == last_size || !discriminate_boundaries) break;

            last_size = inc_aa_list.GetRowCount();

            error = RecoverFaces(node_a, inc_aa_list);

            if (error != 0) break;

            node_a.SwapNodes();
            SweepCells(inc_aa_list);
            swapped = !swapped;

            error = RecoverFaces(node_a, inc_aa_list);

            if (inc_aa_list.GetRowCount() == last_size) break;

            last_size = inc_aa_list.GetRowCount();
        }

        // After an odd number of swaps, one more sweep makes the total number of sweeps of
        // inc_aa_list even.
        if (swapped)
            SweepCells(inc_aa_list);

        return error;
    }
}
