using System;
using System.Collections.Generic;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1>
    where T0 : new()
    where T1 : new()
{
    /**
     * @brief   Perturbs the position of a specified node within a mesh to improve its geometric qualities.
     *
     *  @details	This function iteratively adjusts the position of a mesh node to increase the minimum
     *              signed quality of the surrounding elements. Candidate positions are drawn at random inside
     *              a region around the best position found so far. The region grows after a successful step
     *              and shrinks after a failed one.
     *
     *  @param id Identifier of the node to perturb.
     *  @param boundary_nodes Encoded element faces around the node (element index times faces per element plus face index).
     *  @param adjacent_nodes Nodes connected to the node being perturbed.
     *  @param parameter_map Edge whose end nodes are skipped among the adjacent nodes.
     *  @param scaling Scaling factor; its square is the smallest accepted objective value.
     *  @param adjacent_triangles Elements adjacent to the node, checked after the move.
     *  @param translate Values passed to the local quality check.
     *  @return Boolean value indicating whether the node was moved.
     */
    public bool __correct_node(uint id, dense1D<T1> boundary_nodes, dense1D<T1> adjacent_nodes, Edge<T1> parameter_map, double scaling,
        dense2D<T1> adjacent_triangles, dense1D<T0> translate)
    {
        /** @step 1. Retrieve the end nodes of the edge */
        dynamic front_entry = parameter_map.FrontEntry();
        uint front_node = front_entry;
        dynamic back_entry = parameter_map.BackEntry();
        uint back_node = back_entry;

        /** @step 2. Initializations */
        int number_of_dims = 40;
        vector_fixed<T0> given_node_value = Mesh.coordinates(id);
        // Objective values are squared areas, so the threshold is the square of scaling.
        double denominator_alpha = scaling * scaling;
        vector_fixed<T0> new_node_value = new vector_fixed<T0>(0u, ref given_node_value);
        vector_fixed<T0> best_node_value = new vector_fixed<T0>(0u, ref given_node_value);
        vector_fixed<T0> step = new vector_fixed<T0>(3u);
        vector_fixed<T0> ellipsoid = new vector_fixed<T0>(3u);
        Edge<T1> node_policy = new Edge<T1>(id, uint.MaxValue);
        DynamicPredicates<T1> double_signed_area = new DynamicPredicates<T1>();
        double old_objective_value = 0;

        /** @step 2a. On-the-fly assignments and calculations */
        double best_objective_value = 0;
        double alpha = 0.5;
        // The loop pre-decrements this count, so at most 39 candidates are tried.
        uint iter = (uint)number_of_dims;
        uint faces_per_element = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Tetrahedron);

        /** @step 3. Compute the global minimum over the boundary faces */
        ProjectPoint(boundary_nodes, ref new_node_value, ref old_objective_value);

        /** @step 3a. Escape the algo */
        if (old_objective_value < denominator_alpha)
            return false;

        /** @step 3b. Size of the search region */
        double quadrature_signed_area = Math.Sqrt(old_objective_value);

        /** @step 4. Initialize the best node value with the new node value */
        best_node_value.CopyFrom(new_node_value);

        if (!adjacent_nodes.empty())
        {
            /** @step 4.a. Search for the new node position */
            while ((iter = (iter - 1)) != 0)
            {
                /** @sstep 4.a.i. Place the node at the candidate position */
                Mesh.GetCoordinates(id, new_node_value);

                /** @sstep 4.a.ii. Search for the minimum value over the adjacent nodes */
                double minimum_signed_area = double.MaxValue;
                double proposed_objective_value;
                // The scan stops as soon as the running minimum drops below the best value,
                // because such a candidate can no longer win. Later loops inherit the same early
                // exit.
                for (uint node_offset = adjacent_nodes.begin(); node_offset != adjacent_nodes.end() && minimum_signed_area >= best_objective_value; ++node_offset)
                {
                    /** 4.a.ii.1# Skip the end nodes of the edge */
                    dynamic adjacent_node = adjacent_nodes.getAt(node_offset);
                    if (!(front_node == adjacent_node || back_node == adjacent_node))
                    {
                        /** 4.a.ii.2# Get the proposed value and update the minimum */
                        node_policy.SetNode(1, adjacent_node);
                        proposed_objective_value = node_policy.ComputeSegmentParameters<T0>(Criterion, parameter_map, step);
                        minimum_signed_area = Math.Min(minimum_signed_area, proposed_objective_value);
                    }
                }

                /** 4.a.iii. Search for the minimum signed area over the boundary faces */
                for (uint boundary_offset = boundary_nodes.begin(); boundary_offset != boundary_nodes.end() && minimum_signed_area >= best_objective_value; ++boundary_offset)
                {
                    /** 4.a.iii.1# Decode element and face */
                    dynamic face_entry = boundary_nodes.getAt(boundary_offset);
                    uint face_code = face_entry;
                    // A face code packs the element and the face together. With four faces per
                    // element, code 30 gives element 7 and face 2.
                    uint element_id = face_code / faces_per_element;
                    uint face_id = face_code % faces_per_element;

                    /** 4.a.iii.2# Retrieve the face node positions */
                    Mesh.GetRow(element_id).CopyPermutedNodesFromAlt(face_id, double_signed_area);

                    /** 4.a.iii.3# Retrieve the signed area, square it keeping the sign and update the minimum */
                    double signed_area = FaceVolume(double_signed_area, new_node_value, false);
                    // Squaring keeps the value in the same units as scaling squared, and the sign
                    // is restored so inverted faces stay negative. For example, an area of -0.3
                    // gives -0.09 and an area of 0.3 gives 0.09.
                    proposed_objective_value = signed_area * signed_area;
                    if (signed_area < 0)
                        proposed_objective_value = -proposed_objective_value;

                    minimum_signed_area = Math.Min(minimum_signed_area, proposed_objective_value);
                }

                /** 4.a.iv. Update the best node position and the region within which the search is done */
                if (minimum_signed_area > best_objective_value)
                {
                    /** 4.a.iv.1# Update the best node position */
                    best_objective_value = minimum_signed_area;                   /* Update the best value */
                    best_node_value.CopyFrom(new_node_value);                     /* Update the best node position */
                    // A success grows the region and a failure shrinks it. From 0.5, one success
                    // gives 0.75 and one failure gives 0.4.
                    alpha *= 1.5;                                       /* Update the alpha value */
                }
                else
                    alpha *= 0.8;                                       /* Update the alpha value */

                /** 4.a.v. Stop once the value is close enough to the global minimum and large enough */
                if ((best_objective_value > (0.8 * old_objective_value)) && (best_objective_value > (2.0 * denominator_alpha)))
                    break;

                /** 4.a.vi. Compute a random step and the next starting point */
                dynamic zero = 0.0;
                ellipsoid.initialize(zero);
                dynamic lower = -1.0;
                dynamic upper = 1.0;
                Domain.InterpolateValues(ellipsoid, lower, upper, Generator);
                // Each candidate starts from the best position found so far, not from the last
                // candidate tried.
                new_node_value = new vector_fixed<T0>(0u, ref best_node_value);
                // The random offset in [-1, 1] per axis is scaled by alpha times the square root
                // of the starting value, so the step is in length units. For example, alpha 0.5
                // and a starting value of 0.04 give offsets up to 0.1.
                VectorMath.CopyFixedVector<T0>(alpha * quadrature_signed_area, 0u, ellipsoid, 0u, new_node_value);
            }
        }
        else
            /** 4.b. Without adjacent nodes, take the global minimum */
            best_objective_value = old_objective_value;

        /** @step 5. Check if the value is improved and fix the node */
        bool result = best_objective_value > denominator_alpha;
        // The move is kept only if the best value clears the threshold and the check over the
        // adjacent elements passes.
        if (result)
        {
            Mesh.GetCoordinates(id, best_node_value);
            result = Mesh.FillColumnValues(adjacent_triangles, translate, 1E-12);
        }
        if (!result)
        {
            // On any failure the original coordinates are written back, so a rejected move leaves
            // the node where it started.
            Mesh.GetCoordinates(id, given_node_value);
        }

        /** @step 6. Return the result */
        return result;
    }

    // Helper functions

    /**
     *  @brief	To compute the global minima of the function
     *              @details	This function collects the boundary faces and lets the solver compute the global minima.
     *  @param	boundary_nodes	Encoded boundary faces	Input
     *  @param  new_node_value Position of the new node value	Output
     *  @param	global_min		Global minima	Output
     *  @retval	void	No return value
     */
    public void ProjectPoint(dense1D<T1> boundary_nodes, ref vector_fixed<T0> new_node_value, ref double global_min)
    {
        /** @step 1. Collect the faces */
        uint face_count = boundary_nodes.GetRowCount();
        // A solver with tolerance 0.01 computes the starting position and value from all the faces
        // at once.
        Solver<T0> solver = new Solver<T0>(0.01);
        List<DynamicPredicates<T1>> faces = new List<DynamicPredicates<T1>>();
        uint faces_per_element = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Tetrahedron);
        // The list is sized to the face count up front because every face code adds exactly one
        // entry.
        faces.Capacity = Convert.ToInt32(face_count);
        for (uint face_offset = 0; face_offset < face_count; face_offset++)
        {
            DynamicPredicates<T1> face = new DynamicPredicates<T1>();
            dynamic face_entry = boundary_nodes.getAt(face_offset);
            uint face_code = face_entry;
            uint element_id = face_code / faces_per_element;
            uint face_id = face_code % faces_per_element;
            Mesh.GetRow(element_id).CopyPermutedNodesFromAlt(face_id, face);
            faces.Add(face);
        }

        /** @step 2. Compute the global minima */
        solver.Solve<T1>(Criterion, faces, ref new_node_value, ref global_min);
    }

    public int BuildStrip(Edge<T1> edge, dense1D<T1> tri_nodes,
        uint adjacent_nodes_near, dense2D<T1> triangle_collection)
    {
        // End nodes of the edge and size of the node ring
        dynamic front_entry = edge.FrontEntry();
        uint front_node = front_entry;
        dynamic back_entry = edge.BackEntry();
        uint back_node = back_entry;
        uint adjacent_triangles_near = tri_nodes.GetRowCount();

        //Initialize 2D relationship for the elements
        triangle_collection.clear();
        // Each ring entry produces two elements of four nodes, so there are four rows and twice as
        // many columns as ring entries. If resizing fails, -199 is returned before the ring is
        // changed.
        if (!triangle_collection.resize(4u, 2u * adjacent_triangles_near))
            return -199;

        // Appending the first ring node closes the ring, so that reading at offset plus one is
        // valid for the last entry.
        if (!tri_nodes.push_back(tri_nodes.front()))
            return -199;
        uint boundary_nextNearest = triangle_collection.begin();
        uint boundary_near = tri_nodes.begin();

        // Each consecutive ring pair (a, b) yields two elements, (apex, front, a, b) and (back,
        // apex, a, b). In the second, the apex and the edge end are swapped.
        for (uint oneInstance = 0; oneInstance < adjacent_triangles_near; ++oneInstance)
        {
            dynamic apex = adjacent_nodes_near;
            dynamic front = front_node;
            // Each insert is followed by an advance of the write offset, so the eight writes per
            // pass fill consecutive slots in order.
            triangle_collection.insert(boundary_nextNearest, apex); ++boundary_nextNearest;
            triangle_collection.insert(boundary_nextNearest, front); ++boundary_nextNearest;
            triangle_collection.insert(boundary_nextNearest, tri_nodes.getAt(boundary_near)); ++boundary_nextNearest;
            triangle_collection.insert(boundary_nextNearest, tri_nodes.getAt(boundary_near + 1)); ++boundary_nextNearest;

            // The edge end comes first here, while the first element of the pair puts the apex
            // first.
            dynamic back = back_node;
            dynamic apex_again = adjacent_nodes_near;
            triangle_collection.insert(boundary_nextNearest, back); ++boundary_nextNearest;
            triangle_collection.insert(boundary_nextNearest, apex_again); ++boundary_nextNearest;
            triangle_collection.insert(boundary_nextNearest, tri_nodes.getAt(boundary_near)); ++boundary_nextNearest;
            triangle_collection.insert(boundary_nextNearest, tri_nodes.getAt(boundary_near + 1)); ++boundary_nextNearest;

            ++boundary_near;
        }

        // This removes the closing node appended above, so on success the caller gets the ring
        // back at its original length.
        tri_nodes.pop_back();
        return 0;
    }
}
