/*
 * Runs the tetrahedral meshing stages of this mesh class. It estimates the node count from
 * gradation and checks that it fits, stores a surface mesh, and passes boundary velocities to the
 * active solver. It also refines collected nodes, runs refiners over the boundary and edge
 * connectivity, and smooths around boundary seeds until quality converges. Finally it records
 * which faces, edges and nodes were not enforced and reports them as errors or warnings. The
 * stages share Settings, Context, AddedElements, RemovedElements and Flags2, and most of them
 * check IsCancelled before doing their main work.
 */
using System;

using devDept.Meshing;
using static devDept.Meshing.Tetramesh;

internal sealed partial class ConstraintRecoveryMesh<T0, T1> : DynamicVectorOps<T0, T1>
    where T0 : new()
    where T1 : new()
{

    // **********************
    // TETRAMESH
    // **********************

    #region TETRAMESH

    public void GenerateMesh(uint aux)
    {
        // Estimates the node count in up to two passes. Each pass takes the gradation iteration
        // count, widens it, and converts it to nodes through the tetrahedron reference ratio plus
        // half the added nodes, clamped to nodes_limit. Each estimate, with aux added, is checked
        // by IsInsertable against the free nodes plus the iterations.
        uint iter, nd_est;
        MutableScalar fcn;
        bool done;
        // added_nodes is the number of set entries in AddedElements, and free_nodes is the total
        // count minus the colored nodes.
        uint added_nodes = AddedElements.GetSetCount();
        uint free_nodes = Count() - CountColoredNodes();
        fcn = new MutableScalar(Settings.target_metric);	// Target mesh size

        // HEURISTICS TO GUESS INITIAL MESH SIZE
        // *************************************
        iter = 0; // No iterations performed so far
        // Cancellation here returns before any estimate is made, so no memory error is reported.
        if (IsCancelled())
            return;

        // Get number of nodes (and iterations) required for the process
        ApplyGradation(Settings.max_gradation, fcn, ref iter);
        // Adds a 20% margin and truncates, so 100 iterations from gradation become 120.
        iter = (uint)(1.2 * iter);

        // With iter 120 and 10 added nodes, the estimate is the ceiling of 120 times the reference
        // ratio plus 5.
        nd_est = (uint)Math.Ceiling(iter * TetrahedronElement<T1>.GetReferenceRatio() + 0.5 * added_nodes);
        // After clamping, iter is recomputed from the clamped estimate so the iteration count
        // stays consistent with nodes_limit.
        if (nd_est > Settings.nodes_limit)
        {
            nd_est = Settings.nodes_limit;
            iter = (uint)(nd_est / TetrahedronElement<T1>.GetReferenceRatio());
        }
        done = IsInsertable(nd_est + aux, free_nodes + iter);
        // The retry runs only when the first check failed, max_gradation was finite, and the
        // target size is positive and finite. It reruns gradation with no gradation limit.
        if (!done && Settings.max_gradation < double.MaxValue && fcn.IsPositiveFinite())
        {
            ApplyGradation(double.MaxValue, fcn, ref iter);
            iter = (uint)(1.2 * iter);
            // Here the cast truncates the estimate instead of taking its ceiling as the first pass
            // does.
            nd_est = (uint)(iter * TetrahedronElement<T1>.GetReferenceRatio() + 0.5 * added_nodes);
            if (nd_est > Settings.nodes_limit)
            {
                nd_est = Settings.nodes_limit;
                iter = (uint)(nd_est / TetrahedronElement<T1>.GetReferenceRatio());
            }
            done = IsInsertable(nd_est + aux, free_nodes + iter);
        }
        // When neither pass fits, a system memory error is reported through Context and the method
        // then returns normally.
        if (!done)
        {
            // Builds a location string from the current stack frame's file name followed by its
            // line number plus two.
            var st = new System.Diagnostics.StackTrace(true);
            var sf = st.GetFrame(0);
            var line = sf.GetFileLineNumber() + 2;
            string str = "" +
                sf.GetFileName() + "" +
                line.ToString() + "";
            Context.ReportError(data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, "", str);
        }
    }

    /// <summary>
    /// Creates a new GradationRefiner bound to this mesh on each call; the iteration count comes
    /// back through the ref parameter.
    /// </summary>
    public void ApplyGradation(double max_gradation, MutableScalar callback, ref uint iterations)
    {
        GradationRefiner<T0, T1> estimator = new GradationRefiner<T0, T1>(this);
        estimator.Estimate(max_gradation, callback, ref iterations);
    }

    public bool TryFactorize(dense2D<T1> X)
    {
        // Returns false without storing anything when cancelled or when X has no data.
        if (IsCancelled() || X.empty())
            return false;
        // Holds one boxed zero per column of X, and store_surface_mesh's result becomes the return
        // value.
        dense1D<object> isolated_nodes = new dense1D<object>(X.cols(), (object)0u);
        return store_surface_mesh(X, isolated_nodes);
    }

    public void SubmitSystem()
    {
        // Does nothing when cancelled or when no solver is active.
        if (IsCancelled() || GetActiveSolver() == null)
            return;
        dense1D<T1> Vel = new dense1D<T1>();
        // Vel is filled with the index map and compacted before being sent with a new dense2D
        // built from Grid.
        FillIndexMap(Vel);
        CompactColoredNodes(Vel);
        GetActiveSolver().set_boundary_velocity(new dense2D<T0>((dense2D<T0>)Grid), Vel);
    }

    public uint RefineNodes(UpdateProgressDelegate prgCallback)
    {
        if (IsCancelled())
            return 0;
        MutableScalar fcn = new MutableScalar(Settings.target_metric);	// Target mesh size
        dense1D<T1> newConnectC = new dense1D<T1>();

        // Collects the matching nodes into newConnectC, passing false as the first argument, and
        // then compacts them.
        CollectMatching(false, newConnectC.begin(), ref newConnectC);
        CompactColoredNodes(newConnectC);
        if (newConnectC.empty())
            return 0;
        // The row count is taken before either branch, so both branches return the number of
        // collected nodes whatever assembly or simplification later does to newConnectC.
        uint iter = newConnectC.GetRowCount();

        // With a positive finite target size, the metric is set to it and elements are
        // assembled directly. Otherwise nodes and edges are saved through the parallel runner,
        // with progress reported through the callback.
        if (fcn.IsPositiveFinite())
        {
            // Gives every node in newConnectC a weight equal to the target size, and those weights
            // are used by the TETRA4 assembly together with max_gradation.
            get_weights().Fill<T1>(newConnectC, (double)fcn);
            ElementAssembler.Assemble<T0, T1>(get_grid(), get_connectivity(), element_type.CM2_TETRA4, newConnectC, false, 0, Settings.max_gradation, get_weights());
            return iter;
        }
        ParallelRunner.SimplifyMesh<T0, T1>(newConnectC, this, prgCallback);
        return iter;
    }

    public void ApplyConnectivity(data_type<T0, T1> Mesh)
    {
        // The refiner is built with a node budget of zero, and it is constructed before the error
        // checks, so it exists even when the method returns early.
        MeshRefiner4<T0, T1> post = new MeshRefiner4<T0, T1>(this, 0u, Context.GetOption(Convert.ToInt32(OptionKind.Quality)));
        dense1D<T1> connectC_part = new dense1D<T1>();

        // License, data and mode errors stop the refinement step.
        if (Mesh.error_code == data_type<T0, T1>.error_type.CM2_LICENSE_ERROR
            || Mesh.error_code == data_type<T0, T1>.error_type.CM2_DATA_ERROR
            || Mesh.error_code == data_type<T0, T1>.error_type.CM2_MODE_ERROR)
            return;

        if (IsCancelled())
            return;
        post.Refine(Mesh.connectB, Mesh.connectE, Mesh.isolated_nodes, connectC_part);
    }

    public void CollectResults(data_type<T0, T1> Mesh, dense1D<T1> connectC_part)
    {
        // The refiner's node budget is whatever nodes_limit leaves after the assigned nodes.
        uint aux_MAX_NODE_INDEX = CountAssigned();
        // Math.Min prevents unsigned underflow: with a limit of 1000, 300 assigned nodes gives 700
        // and 1200 assigned nodes gives 0.
        uint mesh_nodes = Settings.nodes_limit - Math.Min(Settings.nodes_limit, aux_MAX_NODE_INDEX);
        MeshRefiner4<T0, T1> post = new MeshRefiner4<T0, T1>(this, mesh_nodes, Context.GetOption(Convert.ToInt32(OptionKind.Quality)));

        // Cleared before the early returns, so on an error or cancellation the caller receives an
        // empty connectC_part.
        connectC_part.clear();
        if (Mesh.error_code == data_type<T0, T1>.error_type.CM2_LICENSE_ERROR
        || Mesh.error_code == data_type<T0, T1>.error_type.CM2_DATA_ERROR
        || Mesh.error_code == data_type<T0, T1>.error_type.CM2_MODE_ERROR)
            return;

        if (IsCancelled())
            return;
        post.Refine(Mesh.connectB, Mesh.connectE, Mesh.isolated_nodes, connectC_part);
    }

    public void OptimizeBoundary(data_type<T0, T1> Mesh)
    {
        dense1D<T1> newPos;
        dense1D<T1> seeds = new dense1D<T1>();
        dense1D<T1> aux_nn = new dense1D<T1>();
        newPos = new dense1D<T1>();
        uint b, c;
        DynamicPredicates<T1> fb;
        MeshRefiner2<T0, T1> smoother;
        dense1D<T1> newNodeGuesses;
        dense1D<T1> rejected = new dense1D<T1>();
        // The smoother and polish objects are created before the cancellation check.
        smoother = new MeshRefiner2<T0, T1>(this, Context.StartBatch(0d, 0u), false, false, false);
        ContourMeshBuilder<T0, T1> polish = new ContourMeshBuilder<T0, T1>(this, Context.GetOption(Convert.ToInt32(OptionKind.Quality)));
        newNodeGuesses = new dense1D<T1>();
        double curr_quality;
        uint hint = 0;
        if (IsCancelled())
            return;

        // Flags2 is reset with 1 before FilteredCollector uses it while gathering seeds.
        Flags2.reset(1u);
        for (b = 0; b < Mesh.connectB.cols(); b++)
        {
            fb = new DynamicPredicates<T1>(Mesh.connectB.data_col(b), Mesh.connectB);
            // Only faces of connectB that is_in_mesh rejects add their nodes to seeds, and hint
            // carries over from one face to the next.
            if (!is_in_mesh(fb, ref hint, newNodeGuesses))
                Domain.VisitVectorRange<T1>(0u, fb.nodes().end(), fb.nodes(), new DynamicAlgorithms.FilteredCollector<T1>(seeds, Flags2));
        }
        smoother.SetMetricTolerance(1d);
        // seeds stays fixed while newPos is rebuilt on every pass, and the loop repeats until
        // SearchCandidates returns a quality of 2 or less.
        do
        {
            uint accepted = 0;
            uint tried = 0;
            bool on_boundary = false;
            newPos.clear();
            for (c = seeds.begin(); c != seeds.end(); c++)
            {
                dynamic p = seeds.getAt(c);
                uint vtx_neighbour_index = p;
                // Collects the shell of each seed node into aux_nn and appends it to newPos.
                get_node_shell(vtx_neighbour_index, aux_nn, ref on_boundary, uint.MaxValue);
                DenseAlgorithms.AppendEach<T1>(aux_nn.begin(), aux_nn.end(), aux_nn, newPos.begin(), newPos);
            }
            // Flags2 is reset again so CollectMatching can filter newPos. newPos is then shrunk to
            // the filtered range, whose length is the returned end minus begin.
            Flags2.reset(1u);
            newPos.resize(DynamicAlgorithms.CollectMatching<T1>(newPos.begin(), newPos.end(), newPos, Flags2) - newPos.begin());
            // accepted and tried start at zero on every pass.
            curr_quality = smoother.SearchCandidates(newPos, 0d, double.MaxValue, 5u, false, false, 1.05, 1.05, rejected, ref accepted, ref tried, newNodeGuesses);
        } while (curr_quality > 2d);
        // Compacts the mesh after smoothing and then builds the contour mesh over the boundary
        // faces.
        Compact();
        polish.BuildContourMesh(Mesh.connectB);
    }

    public void ReportDiscardedEntities(data_type<T0, T1> Mesh)
    {
        uint b, e;
        DynamicPredicates<T1> fb;
        uint open_faces;
        dense1D<T1> isolated_nodes;
        Edge<T1> eb;
        uint ntets = Mesh.connectB.cols();
        uint nedges = Mesh.connectE.cols();
        open_faces = 0;
        isolated_nodes = new dense1D<T1>();

        // A system memory error is skipped here as well, in addition to the errors
        // ApplyConnectivity and CollectResults skip.
        if (Mesh.error_code == data_type<T0, T1>.error_type.CM2_LICENSE_ERROR
            || Mesh.error_code == data_type<T0, T1>.error_type.CM2_DATA_ERROR
            || Mesh.error_code == data_type<T0, T1>.error_type.CM2_MODE_ERROR
            || Mesh.error_code == data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR)
            return;

        // The four ID lists are cleared first so that repeated calls do not accumulate entries.
        Mesh.pathological_boundary_IDs.clear();
        Mesh.unenforced_boundary_IDs.clear();
        Mesh.unenforced_edge_IDs.clear();
        Mesh.unenforced_node_IDs.clear();

        for (b = 0; b < ntets; b++)
        {
            fb = new DynamicPredicates<T1>(Mesh.connectB.data_col(b), Mesh.connectB);
            // Faces that are not closed are skipped entirely and appear in none of the lists.
            if (!fb.IsClosed())
                continue;
            // A closed face whose nodes fail MarkElementNodes is listed as unenforced. It adds to
            // open_faces only when isolated_nodes is empty and the face is not in RemovedElements.
            if (!MarkElementNodes(fb, isolated_nodes))
            {
                Mesh.unenforced_boundary_IDs.push_back((dynamic)b);
                if (isolated_nodes.empty() && !RemovedElements.contains(fb))
                    ++open_faces;
            }
            // Independently of enforcement, any closed face contained in RemovedElements is listed
            // as pathological.
            if (RemovedElements.contains(fb))
                Mesh.pathological_boundary_IDs.push_back((dynamic)b);
        }

        for (e = 0; e < nedges; e++)
        {
            eb = new Edge<T1>(Mesh.connectE.data_col(e), (dense1D<T1>)Mesh.connectE);
            // Only degenerate edges are checked, and one is listed as unenforced when
            // MarkPairNodes fails for it.
            if (eb.IsDegenerate() && !MarkPairNodes(eb, isolated_nodes))
                Mesh.unenforced_edge_IDs.push_back((dynamic)e);
        }

        // Checks node indices 0 to the trimmed length minus one, listing those present in
        // AddedElements but not in the mesh.
        for (uint nnodes = AddedElements.GetTrimmedLength(), i = 0; i < nnodes; i++)
        {
            if (AddedElements.contains(i) && !is_in_mesh(i))
                Mesh.unenforced_node_IDs.push_back((dynamic)i);
        }

        // Strict mode turns the removed nodes, hard nodes and faces into errors, and the matching
        // warnings below are issued whether or not strict mode is on.
        if (Settings.strict_constraints_flag)
        {
            if (RemovedElements.GetSetCount() > 0)
            {
                var st = new System.Diagnostics.StackTrace(true);
                var sf = st.GetFrame(0);
                var line = sf.GetFileLineNumber() + 2;
                string str = "" +
                    sf.GetFileName() + "" +
                    line.ToString() + "";
                Context.ReportError(data_type<T0, T1>.error_type.CM2_NODE_ERROR, "", str);
            }
            if (RemovedElements.GetHardNodes().Count != 0)
            {
                var st = new System.Diagnostics.StackTrace(true);
                var sf = st.GetFrame(0);
                var line = sf.GetFileLineNumber() + 2;
                string str = "" +
                    sf.GetFileName() + "" +
                    line.ToString() + "";
                Context.ReportError(data_type<T0, T1>.error_type.CM2_EDGE_ERROR, "", str);
            }
            if (RemovedElements.GetFaces().Count != 0)
            {
                var st = new System.Diagnostics.StackTrace(true);
                var sf = st.GetFrame(0);
                var line = sf.GetFileLineNumber() + 2;
                string str = "" +
                    sf.GetFileName() + "" +
                    line.ToString() + "";
                Context.ReportError(data_type<T0, T1>.error_type.CM2_FACE_ERROR, "", str);
            }
        }

        if (RemovedElements.GetSetCount() > 0)
        {
            var st = new System.Diagnostics.StackTrace(true);
            var sf = st.GetFrame(0);
            var line = sf.GetFileLineNumber() + 2;
            string str = "" +
                sf.GetFileName() + "" +
                line.ToString() + "";
            Context.make_warning(data_type<T0, T1>.warning_type.CM2_NODE_DISCARDED, "", str);
        }
        if (RemovedElements.GetHardNodes().Count != 0)
        {
            var st = new System.Diagnostics.StackTrace(true);
            var sf = st.GetFrame(0);
            var line = sf.GetFileLineNumber() + 2;
            string str = "" +
                sf.GetFileName() + "" +
                line.ToString() + "";
            Context.make_warning(data_type<T0, T1>.warning_type.CM2_EDGE_DISCARDED, "", str);
        }
        if (RemovedElements.GetFaces().Count != 0)
        {
            // This warning carries no location string, unlike the others.
            Context.make_warning(data_type<T0, T1>.warning_type.CM2_FACE_DISCARDED, "", "");
        }

        // The zero-volume boundary warning is issued only when no open faces were counted. Both
        // branches issue the same three unenforced-entity warnings.
        if (open_faces == 0)
        {
            if (!Mesh.connectB.empty() && Mesh.volume == 0)
            {
                var st1 = new System.Diagnostics.StackTrace(true);
                var sf1 = st1.GetFrame(0);
                var line1 = sf1.GetFileLineNumber() + 2;
                string str1 = "" +
                    sf1.GetFileName() + "" +
                    line1.ToString() + "";
                Context.make_warning(data_type<T0, T1>.warning_type.CM2_BOUNDARY_WARNING, "", str1);
            }
            if (!Mesh.unenforced_boundary_IDs.empty())
            {
                var st2 = new System.Diagnostics.StackTrace(true);
                var sf2 = st2.GetFrame(0);
                var line2 = sf2.GetFileLineNumber() + 2;
                string str2 = "" +
                    sf2.GetFileName() + "" +
                    line2.ToString() + "";
                Context.make_warning(data_type<T0, T1>.warning_type.CM2_FACE_DISCARDED, "", str2);
            }
            if (!Mesh.unenforced_edge_IDs.empty())
            {
                var st3 = new System.Diagnostics.StackTrace(true);
                var sf3 = st3.GetFrame(0);
                var line3 = sf3.GetFileLineNumber() + 2;
                string str3 = "" +
                    sf3.GetFileName() + "" +
                    line3.ToString() + "";
                Context.make_warning(data_type<T0, T1>.warning_type.CM2_EDGE_DISCARDED, "", str3);
            }
            if (!Mesh.unenforced_node_IDs.empty())
            {
                var st4 = new System.Diagnostics.StackTrace(true);
                var sf4 = st4.GetFrame(0);
                var line4 = sf4.GetFileLineNumber() + 2;
                string str4 = "" +
                    sf4.GetFileName() + "" +
                    line4.ToString() + "";
                Context.make_warning(data_type<T0, T1>.warning_type.CM2_NODE_DISCARDED, "", str4);
            }
        }
        else
        {
            if (!Mesh.unenforced_boundary_IDs.empty())
            {
                var st2 = new System.Diagnostics.StackTrace(true);
                var sf2 = st2.GetFrame(0);
                var line2 = sf2.GetFileLineNumber() + 2;
                string str2 = "" +
                    sf2.GetFileName() + "" +
                    line2.ToString() + "";
                Context.make_warning(data_type<T0, T1>.warning_type.CM2_FACE_DISCARDED, "", str2);
            }
            if (!Mesh.unenforced_edge_IDs.empty())
            {
                var st3 = new System.Diagnostics.StackTrace(true);
                var sf3 = st3.GetFrame(0);
                var line3 = sf3.GetFileLineNumber() + 2;
                string str3 = "" +
                    sf3.GetFileName() + "" +
                    line3.ToString() + "";
                Context.make_warning(data_type<T0, T1>.warning_type.CM2_EDGE_DISCARDED, "", str3);
            }
            if (!Mesh.unenforced_node_IDs.empty())
            {
                var st4 = new System.Diagnostics.StackTrace(true);
                var sf4 = st4.GetFrame(0);
                var line4 = sf4.GetFileLineNumber() + 2;
                string str4 = "" +
                    sf4.GetFileName() + "" +
                    line4.ToString() + "";
                Context.make_warning(data_type<T0, T1>.warning_type.CM2_NODE_DISCARDED, "", str4);
            }
        }

        // A non-empty boundary with boundary_sgn of zero adds a boundary warning, which can come
        // on top of the zero-volume one.
        if (!Mesh.connectB.empty() && Mesh.boundary_sgn == 0)
        {
            var st5 = new System.Diagnostics.StackTrace(true);
            var sf5 = st5.GetFrame(0);
            var line5 = sf5.GetFileLineNumber() + 2;
            string str5 = "" +
                sf5.GetFileName() + "" +
                line5.ToString() + "";
            Context.make_warning(data_type<T0, T1>.warning_type.CM2_BOUNDARY_WARNING, "", str5);
        }
    }

    #endregion

}
