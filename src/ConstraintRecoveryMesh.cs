/*
 * Runs one tetrahedral meshing job on a data_type record z in one of three modes chosen by
 * Settings.basic_mode: MeshTetrahedra meshes a boundary, Regularize improves the mesh held in
 * z.connectM, and ConvexHullMesh meshes the hull of the points. ExecuteMesh and RunSimpleMode
 * adjust Settings, split a progress tree over the ProgressStage values and create the Context that
 * carries progress, cancellation, errors and warnings for the run. They then dispatch and copy
 * Context's codes and messages back into z. Each mode loads nodes and connectivity into the
 * inherited mesh structures, marks its stages done on Context and appends the result to z. Context
 * is null outside a run, so the stage methods and the private helpers may only be called from
 * inside ExecuteMesh or RunSimpleMode.
 */
using System;
using System.Diagnostics;
using System.Text;
using devDept.Meshing;
using static devDept.Meshing.Tetramesh;

internal sealed partial class ConstraintRecoveryMesh<T0, T1> : DynamicVectorOps<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// Each value is the index of a child in the progress tree built by BuildSmoothingWeights, and
    /// is passed to Context.MarkStageDone and Context.GetOption to address that stage.
    /// </summary>
    private enum ProgressStage
    {
        Start = 0,
        Front = 1,
        Recovery = 2,
        Refinement = 3,
        Optimization = 4
    }

    /// <summary>
    /// When true together with Settings.refine_flag, MeshTetrahedra renumbers the input nodes and
    /// node sets before the run and maps them back afterwards.
    /// </summary>
    public bool RefineAllowed;
    /// <summary>
    /// When false, MeshTetrahedra passes uint.MaxValue to ResetRegion instead of the input point
    /// count, and passes false as its third argument.
    /// </summary>
    public bool ReportSteps;

    /// <summary>
    /// Created at the start of ExecuteMesh or RunSimpleMode and set to null at their end, so it
    /// holds state for one run only.
    /// </summary>
    protected BatchControl<T0, T1> Context;

    /// <summary>
    /// HasTopologyPasses on this holder enables the post-processing stage and the constrained
    /// smoothing pass in MeshTetrahedra.
    /// </summary>
    public readonly DynamicBindingSites.SiteHolders Options = new DynamicBindingSites.SiteHolders();

    public settings_type Settings = new settings_type();

    /// <summary>
    /// Forwards every argument to the base class and also keeps options in Options, replacing the
    /// holder the field initializer created.
    /// </summary>
    public ConstraintRecoveryMesh(SegmentSampler sampler, ElementList<T1> elements, Evaluator<T1> nodeEvaluator,
                ResizableVector<T0> vector, AdvancingFrontMesher<T0, T1> mesher, FaceRegistry<T1> faces, DynamicBindingSites.SiteHolders options) :
        base(sampler, elements, nodeEvaluator, vector, mesher, faces, options)
    {
        Options = options;
        RefineAllowed = true;
        ReportSteps = true;
    }

    /// <summary>
    /// Options keeps the empty holder from its field initializer here.
    /// </summary>
    public ConstraintRecoveryMesh()
    {
        RefineAllowed = true;
        ReportSteps = true;
    }

    /// <summary>
    /// Like IsCancelled and ReportStage, this reads Context and so works only while a run is in
    /// progress.
    /// </summary>
    private bool HasFailed()
    {
        return Context.HasError();
    }
    private bool IsCancelled()
    {
        return Context.IsInterrupted();
    }
    private void ReportStage(uint a, string i)
    {
        Context.WriteLog(a, i);
    }

    /// <summary>
    /// Context is created only after Settings has been adjusted, so it sees the clamped values. The
    /// codes and messages already in z seed it and are written back to z once the mode has run.
    /// </summary>
    public void ExecuteMesh(data_type<T0, T1> z, AdvancingFrontMesher<T0, T1> mesher, UpdateProgressDelegate pBar,
    string[] progressTexts, StringBuilder mf)
    {
        // save in case it gets modified
        settings_type original_tetramesh_settings = Settings;

        // Only ExecuteMesh resets z; RunSimpleMode works on z as given.
        z.ResetToDefaults();

        Reset();

        // The weight is clamped to [0, 1]; for example -0.3 becomes 0.0 and 1.7 becomes 1.0.
        if (Settings.shape_quality_weight < 0.0) // make sure we don't allow negative weighting factors for the shape quality
            Settings.shape_quality_weight = 0.0;
        if (Settings.shape_quality_weight > 1.0) // make sure we don't allow too large weighting factors for the shape quality
            Settings.shape_quality_weight = 1.0;

        // A default background mesh and a user background mesh each make the target metric unused,
        // so it is zeroed in both cases.
        if (Settings.use_default_background_mesh_flag == true)
            Settings.target_metric = 0.0;  // this does not make sense, so ignore it

        if (!z.background_mesh.empty())
            Settings.target_metric = 0.0;  // this does not make sense, so ignore it

        if (Settings.basic_mode == settings_type.basic_mode_type.MESH_MODE && Settings.refine_flag == false) // we don't add anytthing unless asked
            Settings.node_inserting_flag = false;

        if (Settings.basic_mode == settings_type.basic_mode_type.CONVEX_HULL_MODE) // we don't compute the shape qualities for the convexhull
            Settings.compute_Qh_flag = false;

        // The tree spans progress_start to progress_start + progress_range, and
        // BuildSmoothingWeights divides it among the stages.
        WeightedTree progress_handler = new WeightedTree(1, Settings.progress_start, Settings.progress_range);

        BuildSmoothingWeights(progress_handler);

        Context = new BatchControl<T0, T1>(Settings, progress_handler, z.error_code, z.warning_code, z.msg1, z.msg2, pBar);

        // A mode not listed here runs nothing, but its Context codes are still copied back into z
        // below.
        switch (Settings.basic_mode)
        {
            case settings_type.basic_mode_type.MESH_MODE:
                {
                    MeshTetrahedra(z, mesher, pBar, progressTexts, mf);
                    break;
                }
            case settings_type.basic_mode_type.REGULARIZE_MODE:
                {
                    Regularize(z);
                    break;
                }
            case settings_type.basic_mode_type.CONVEX_HULL_MODE:
                {
                    ConvexHullMesh(z);
                    break;
                }
        }

        // These writes come after the mode returns, so any error or warning raised during the run
        // reaches the caller through z.
        z.error_code = Context.GetErrorCode();
        z.warning_code = Context.GetWarningCode();
        z.msg1 = Context.message;
        z.msg2 = Context.details;

        // Settings is assigned back the value saved on entry before Context is marked done and
        // dropped.
        Settings = original_tetramesh_settings;
        Context.MarkDone(true);
        Context = null;
    }

    /// <summary>
    /// Prepares Settings and Context the same way ExecuteMesh does, but clamps the shape weight to
    /// [0.01, 0.99] and only runs the convex hull mode. Mesh and regularize modes do no work here,
    /// yet they still copy the codes and messages back to z.
    /// </summary>
    public void RunSimpleMode(data_type<T0, T1> z, UpdateProgressDelegate pBar)
    {
        // save in case it gets modified
        settings_type original_tetramesh_settings = Settings;

        Reset();

        if (Settings.shape_quality_weight < 0.01) // make sure we don't allow too small weighting factors for the shape quality
            Settings.shape_quality_weight = 0.01;
        if (Settings.shape_quality_weight > 0.99) // make sure we don't allow too large weighting factors for the shape quality
            Settings.shape_quality_weight = 0.99;

        if (Settings.use_default_background_mesh_flag == true)
            Settings.target_metric = 0.0;  // this does not make sense, so ignore it

        if (!z.background_mesh.empty())
            Settings.target_metric = 0.0;  // this does not make sense, so ignore it

        if (Settings.basic_mode == settings_type.basic_mode_type.MESH_MODE && Settings.refine_flag == false) // we don't add anytthing unless asked
            Settings.node_inserting_flag = false;

        if (Settings.basic_mode == settings_type.basic_mode_type.CONVEX_HULL_MODE) // we don't compute the shape qualities for the convexhull
            Settings.compute_Qh_flag = false;

        WeightedTree progress_handler = new WeightedTree(1, Settings.progress_start, Settings.progress_range);

        BuildSmoothingWeights(progress_handler);

        Context = new BatchControl<T0, T1>(Settings, progress_handler, z.error_code, z.warning_code, z.msg1, z.msg2, pBar);

        switch (Settings.basic_mode)
        {
            case settings_type.basic_mode_type.CONVEX_HULL_MODE:
                {
                    ConvexHullMesh(z);
                    break;
                }
            case settings_type.basic_mode_type.MESH_MODE:
                break;
            case settings_type.basic_mode_type.REGULARIZE_MODE:
                break;
        }

        z.error_code = Context.GetErrorCode();
        z.warning_code = Context.GetWarningCode();
        z.msg1 = Context.message;
        z.msg2 = Context.details;

        Settings = original_tetramesh_settings;
        Context.MarkDone(true);
        Context = null;
    }

    /// <summary>
    /// Gives the progress tree one child per ProgressStage, in stage order, weighted by the share
    /// of the run each stage takes. A stage the settings switch off gets no weight, so the
    /// progress is spread over the stages that run.
    /// </summary>
    private void BuildSmoothingWeights(WeightedTree progress)
    {
        dense1D<double> weights = new dense1D<double>(5u, 0.0);
        double total;
        weights.insert(Convert.ToUInt32(ProgressStage.Start), 0.05);
        weights.insert(Convert.ToUInt32(ProgressStage.Front), 0.35);
        weights.insert(Convert.ToUInt32(ProgressStage.Recovery), 0.15);
        weights.insert(Convert.ToUInt32(ProgressStage.Refinement), Settings.refine_flag ? 0.25 : 0.0);
        weights.insert(Convert.ToUInt32(ProgressStage.Optimization), Settings.optim_level > 0 ? 0.20 : 0.0);
        // The first three weights are fixed, so the total is at least 0.55 and the division never
        // divides by zero. With refinement and optimization off, Front gets 0.35 / 0.55, about
        // 0.636. With both on, the total is 1.0 and the weights stay as written.
        total = 0.0;
        for (uint k = 0; k < weights.GetRowCount(); k++)
            total += weights.getAt(k);
        for (uint k = 0; k < weights.GetRowCount(); k++)
            weights.insert(k, weights.getAt(k) / total);
        progress.AddChildren(weights);
    }

    /// <summary>
    /// Maps every node number held in the node tables of z through lookup. A number at or past
    /// the end of lookup, such as a node created by the run, is kept.
    /// </summary>
    public void RegisterMeshSets(data_type<T0, T1> z, dense1D<T1> lookup)
    {
        // MeshTetrahedra calls this twice: before meshing with set_indices, and after meshing with
        // node_indices, so the numbering given to the mesher is mapped back for the caller.
        DynamicAlgorithms.ScatterRows<T1, T1>(z.connectB, lookup);
        DynamicAlgorithms.ScatterRows<T1, T1>(z.connectE, lookup);
        DynamicAlgorithms.ScatterRows<T1, T1>(z.connectM, lookup);
        DynamicAlgorithms.ScatterRows<T1, T1>(z.background_mesh, lookup);
        DynamicAlgorithms.CopySelected<T1>(z.isolated_nodes, lookup);
        DynamicAlgorithms.CopySelected<T1>(z.repulsive_points, lookup);
        DynamicAlgorithms.CopySelected<T1>(z.unenforced_node_IDs, lookup);
    }

    /// <summary>
    /// Reorders the per-node values: entry i takes the value that was at lookup[i], for every i
    /// below both sizes. Later entries, and those whose lookup is out of range, are kept.
    /// </summary>
    public void ValidateInputs(dense1D<T0> values, dense1D<T1> lookup)
    {
        // Only the first min(values, lookup) entries are touched; an empty values or lookup
        // returns at once.
        uint count = Math.Min(values.GetRowCount(), lookup.GetRowCount());
        dense1D<T0> source = new dense1D<T0>();
        // The values are read from a copy, so an entry already moved is never read again.
        if (count == 0 || !source.copy(values))
            return;
        for (uint i = 0; i < count; i++)
        {
            // The lookup entry is read as dynamic so it can be compared with a row count whatever
            // T1 is. For example values [a, b, c] with lookup [2, 0] becomes [c, a, c]: entry 0
            // takes old entry 2, entry 1 takes old entry 0, and entry 2 is kept.
            dynamic from = lookup.getAt(i);
            if (from < source.GetRowCount())
                values.insert(i, source.getAt((uint)from));
        }
    }

    /// <summary>
    /// Meshes the volume bounded by z.connectB through the stages Start, Front, Recovery,
    /// Refinement and Optimization, then writes nodes, elements, times and quality into z.
    /// Volume-dependent work runs only when the computed volume is positive, and a cancelled run
    /// skips the remaining stages but still marks them done so progress reaches its end.
    /// </summary>
    public void MeshTetrahedra(data_type<T0, T1> z, AdvancingFrontMesher<T0, T1> mesher, UpdateProgressDelegate pBar,
        string[] progressTexts, StringBuilder mf)
    {
        dense1D<T1> new_point_indices;
        Stopwatch sw;
        uint numberOfPoints = z.pos.cols();
        dense1D<T1> node_indices, set_indices;
        bool boundarySurfaceChanged;
        // Decides whether nodes are renumbered on entry and renumbered back at the end of the
        // method.
        bool user_background_mesh_for_post_processing_flag = RefineAllowed && Settings.refine_flag;

        new_point_indices = new dense1D<T1>();
        node_indices = new dense1D<T1>();
        set_indices = new dense1D<T1>();
        sw = new Stopwatch();

        bool modif2Input = false;
        boundarySurfaceChanged = false;
        // With no boundary faces, nothing is marked done and z is left as ResetToDefaults and
        // Reset made it.
        if (z.connectB.empty())
            return;

        // Tell the user what we are doing
        ReportStage(0, BinderNames.itd(-100408640));
        if (mf != null)
            mf.AppendLine(BinderNames.itd(-100409031));
        if (progressTexts != null)
            Context.SetProgressText(progressTexts[0]);

        sw.Start();

        // Any one of refinement, optimization, topology passes or quality histogram makes the
        // metric field, the unenforced filtering and the refinement of nodes below run.
        bool post_processing_flag = Settings.refine_flag || Settings.optim_level > 0 ||
                Options.HasTopologyPasses() || Settings.compute_Qh_flag;

        // In this branch the nodes are loaded through RebuildNodeArrays and ApplyNodeMetrics,
        // which fill node_indices and set_indices. The node sets and the metrics are then remapped
        // to match before meshing.
        if (user_background_mesh_for_post_processing_flag)
        {
            // If the mesh in connectM overlaps the background mesh, connectM is cleared first.
            if (z.connectM.reserved_overlaps(z.background_mesh))
                z.connectM.clear_hard();

            RebuildNodeArrays(z, numberOfPoints, node_indices, set_indices);
            ApplyNodeMetrics(z.pos, node_indices);
            RegisterMeshSets(z, set_indices);
            ValidateInputs(z.metrics, node_indices);
        }
        else
        {
            ValidatePositions(z.pos);
        }

        CheckNodesLimit(z, true);

        if (post_processing_flag)
        {
            BuildMetricField(z);
            // The result is kept, because a changed boundary surface later triggers SubmitSystem
            // and a final FindMinimumCost pass.
            boundarySurfaceChanged = TryFactorize(z.background_mesh);
        }

        Context.MarkStageDone(0, true);

        if (IsCancelled() == false)
        {
            ReportStage(0, BinderNames.itd(-100409069));
            if (mf != null)
                mf.AppendLine(BinderNames.itd(-100409088));
            if (progressTexts != null)
                Context.SetProgressText(progressTexts[1]);

            // The front is built unconstrained; the topology smoothing that follows switches the
            // evaluator to constrained mode and resets colors to 0 before and to the invalid
            // marker after.
            evaluator.SetConstrained(false);
            Refine(z.min_box, z.max_box, 3.0, 0.01, Context.GetOption(1));

            if (Options.HasTopologyPasses())
            {
                evaluator.SetConstrained(true);
                ClearColor(0);
                RunSmoothing(6);
                ClearColor((uint)ElementTable<T0, T1>.invalid_marker());
            }
        }

        // Marked done even when the run was cancelled, so the progress tree still advances.
        Context.MarkStageDone(Convert.ToInt32(ProgressStage.Front), true);

        CollectResults(z, new_point_indices);

        Context.MarkStageDone(Convert.ToInt32(ProgressStage.Recovery), true);

        if (!IsCancelled())
        {
            // The subdomain count is recomputed after any boundary repair below, since
            // OptimizeBoundary can change it.
            z.subdomains = SplitRange(Settings.subdomains_forcing, ref z.boundary_sgn);
            z.volume = ComputeScore() / 6.0;
        }

        // Without strict constraints, a mesh with no subdomain or with removed boundary faces gets
        // its boundary optimized; modif2Input then makes the volume be recomputed.
        if (Settings.strict_constraints_flag == false)
        {
            if (z.subdomains == 0 || RemovedElements.GetFaces().Count != 0)
            {
                modif2Input = true;
                OptimizeBoundary(z);
                z.subdomains = SplitRange(Settings.subdomains_forcing, ref z.boundary_sgn);
            }
        }

        RebuildLists();
        ReportDiscardedEntities(z);

        if (modif2Input)
        {
            z.volume = ComputeScore() / 6.0;
        }

        // A zero or negative volume skips the quality estimate, post-processing, refinement,
        // optimization and the Qmin checks.
        if (z.volume > 0)
        {
            z.best_achievable_min_quality = ComputeMinQuality(Grid, z.connectB);
        }

        if (post_processing_flag && z.volume > 0)
        {
            bool strict_and_topo = Options.HasTopologyPasses();
            if (z.unenforced_boundary_IDs.GetRowCount() + z.unenforced_edge_IDs.GetRowCount() > 0)
                FilterUnenforced(z);
            if (boundarySurfaceChanged)
                SubmitSystem();
            uint refined_nodes = RefineNodes(pBar);
            // The cost pass runs only with topology passes on, and only if something is
            // unenforced, nodes were refined, or the boundary surface changed.
            if (strict_and_topo && (z.unenforced_boundary_IDs.GetRowCount() + z.unenforced_edge_IDs.GetRowCount() + refined_nodes != 0 || boundarySurfaceChanged))
                FindMinimumCost(true);
        }

        CompactColoredNodes(new_point_indices);
        // The new points go into the node index of Connectivity2 before their count becomes the
        // Steiner node count.
        Connectivity2.CountTrue(new_point_indices.begin(), new_point_indices.end(), new_point_indices);
        // Counted after CompactColoredNodes, so the count reflects the compacted index list.
        z.Steiner_nodes = new_point_indices.GetRowCount();
        AddUniqueIndices(z.repulsive_points);

        if (Settings.refine_flag || Settings.optim_level > 0)
            RunSmoothing(1);

        // A default background mesh is built only when the caller gave none and asked for one.
        if (z.background_mesh.empty() && Settings.use_default_background_mesh_flag)
            Initialize();

        z.front_time = sw.Elapsed.TotalSeconds;

        // Stopwatch.Start resumes without resetting, so refine_time and optim_time are cumulative
        // from the start of meshing. For example, 2 s of front and 3 s of refinement give a
        // refine_time of 5 s.
        sw.Start();
        if (z.volume > 0 && Settings.refine_flag && !IsCancelled())
        {
            ReportStage(0, BinderNames.itd(-100408970));
            if (mf != null)
                mf.AppendLine(BinderNames.itd(-100408982));
            if (progressTexts != null)
                Context.SetProgressText(progressTexts[2]);

            // The argument is the input point count minus the number of added element sets.
            GenerateMesh(numberOfPoints - AddedElements.GetSetCount());

            // Level 1 is used when no embedded edges were given and level 2 when there are some.
            level = Convert.ToUInt32(z.connectE.empty() ? 1 : 2);

            RefineToNodeLimit(mesher, new_point_indices);
        }

        Context.MarkStageDone(Convert.ToInt32(ProgressStage.Refinement), true);
        z.refine_time = sw.Elapsed.TotalSeconds;

        sw.Start();
        if (z.volume > 0 && Settings.optim_level > 0 && IsCancelled() == false)
        {
            ReportStage(0, BinderNames.itd(-100408993));
            if (mf != null)
                mf.AppendLine(BinderNames.itd(-100408905));
            if (progressTexts != null)
                Context.SetProgressText(progressTexts[3]);

            OptimizeNodes(!IsDefaultSolver(), z.best_achievable_min_quality);
        }

        Context.MarkStageDone(Convert.ToInt32(ProgressStage.Optimization), true);
        z.optim_time = sw.Elapsed.TotalSeconds;

        // The closing message is reported only if no error has been raised.
        if (HasFailed() == false)
        {
            ReportStage(0, BinderNames.itd(-100408920));
            if (mf != null)
                mf.AppendLine(BinderNames.itd(-100408958));
            if (progressTexts != null)
                Context.SetProgressText(progressTexts[4]);
        }

        if (z.volume > 0)
        {
            z.Qmin = min_quality();
            // A value below 1e-12 raises a degenerate-element error and also, through the next
            // check, a shape-quality warning.
            if (z.Qmin < 1e-12)
            {
                // Frame 0 is this method; the file name is null without debug symbols, and string
                // concatenation then inserts nothing.
                var myDebug = new StackTrace(true).GetFrame(0);
                string lastFileName = myDebug.GetFileName();
                int lastLineNumber = myDebug.GetFileLineNumber() + 2;
                string msg1 = BinderNames.itd(-100408843) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
                Context.ReportError(data_type<T0, T1>.error_type.CM2_DEGENERATED_ELEMENT, BinderNames.itd(-100408867), msg1);
            }

            if (z.Qmin < 1e-2)
            {
                var myDebug2 = new StackTrace(true).GetFrame(0);
                string lastFileName2 = myDebug2.GetFileName();
                int lastLineNumber2 = myDebug2.GetFileLineNumber() + 2;
                string msg2 = BinderNames.itd(-100408843) + lastFileName2 + BinderNames.itd(-100408858) + lastLineNumber2.ToString() + BinderNames.itd(-100408874);
                Context.make_warning(data_type<T0, T1>.warning_type.CM2_SHAPE_QUALITY_WARNING, BinderNames.itd(-100409285), msg2);
            }
        }

        // On any error the mesh is cleared and Qmin is zeroed, so the caller does not receive a
        // partial mesh.
        if (HasFailed())
        {
            Clear();
            z.Qmin = 0.0;
        }

        ResetRegion(ReportSteps ? numberOfPoints : uint.MaxValue, true, ReportSteps);

        if (Settings.compute_Qh_flag && !IsCancelled())
        {
            FillHistogram(z.histo_Qh);
        }

        // ApplyNumbering swaps two nodes in every element, so it is applied only when the default
        // numbering is turned off.
        if (Settings.default_numbering_flag == false)
        {
            ApplyNumbering();
        }

        // A false return is reported as a memory error; the method still goes on to recover
        // constraints and map indices back.
        if (!appendTetraMeshTo(z, numberOfPoints))
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg2 = BinderNames.itd(-100409321) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, BinderNames.itd(-100409228), msg2);
        }

        RecoverConstraints(z);

        // The remap uses the two index arrays in the reverse order from entry, returning metrics
        // and node sets to the caller's numbering.
        if (user_background_mesh_for_post_processing_flag)
        {
            ValidateInputs(z.metrics, set_indices);
            RegisterMeshSets(z, node_indices);
        }
    }

    /// <summary>
    /// Improves the existing tetrahedral mesh in z.connectM. It loads its nodes and elements,
    /// extracts the boundary, builds metrics from the mesh edges and optimizes the nodes, writing
    /// quality before (Qmin_in) and after (Qmin) into z. Only the Start and Optimization stages are
    /// marked done here.
    /// </summary>
    public void Regularize(data_type<T0, T1> z)
    {
        dense2D<T1> cm;
        Stopwatch sw;
        bool modif2Input;

        uint numberOfPoints = z.pos.cols();

        sw = new Stopwatch();

        if (z.connectM.empty())
            return;

        // Tell the user what we are doing
        ReportStage(0, BinderNames.itd(-100408640));

        ValidatePositions(z.pos);
        ValidateConnectivity(z.connectM);

        z.volume = ComputeScore() / 6.0;

        // A negative volume is handled by swapping two nodes in every element through
        // ApplyNumbering and negating the stored volume. modif2Input then makes ApplyNumbering run
        // again before output, so the two swaps cancel and z keeps the input's element order.
        modif2Input = z.volume < 0;
        if (modif2Input)
        {
            ApplyNumbering();

            z.volume = -z.volume;
        }

        RebuildColors();

        // A false return is reported as a data error, and the run continues.
        if (!TryAppend())
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg1 = BinderNames.itd(-100409262) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_DATA_ERROR, BinderNames.itd(-100409166), msg1);
        }

        CheckNodesLimit(z, false);

        if (!IsCancelled())
        {
            cm = new dense2D<T1>();
            // With colors, the boundary extraction also collects the interfaces between
            // differently colored elements into cm; without colors, only the outer boundary is
            // collected.
            if (!z.colors.empty())
            {
                VectorMath.CopyDense1D<object>(z.colors, Flags);
                NearestNodeFinder.AppendBoundaryAndInterfaces<T1>(Connectivity, Buffer, z.colors, false, cm, Metric);
            }
            else
            {
                NearestNodeFinder.AppendBoundary<T1>(Connectivity, Buffer, cm, Metric);
            }

            // Shell nodes from connectB are collected only when GetNearestLimit on the extracted
            // faces is positive.
            if (GetNearestLimit(cm, false) > 0)
            {
                CollectShellNodes(z.connectB);
            }

            AddedElements.WriteHardFacesIn(z);
        }

        BuildMetricFieldFromCache(z);

        if (TryFactorize(z.background_mesh))
            SubmitSystem();

        if (!IsCancelled())
        {
            Rebuild();
            AddUniqueIndices(z.repulsive_points);
        }

        // This quality is measured before optimization, so it can be compared with Qmin below.
        z.Qmin_in = FindMinimumCost(true);
        z.best_achievable_min_quality = ComputeMinQuality(Grid, z.connectB);

        Context.MarkStageDone(Convert.ToInt32(ProgressStage.Start), true);

        sw.Start();
        if (Settings.optim_level > 0 && IsCancelled() == false)
        {
            ReportStage(0, BinderNames.itd(-100408993));

            OptimizeNodes(!IsDefaultSolver(), z.best_achievable_min_quality);
        }

        Context.MarkStageDone(Convert.ToInt32(ProgressStage.Optimization), true);
        z.optim_time = sw.Elapsed.TotalSeconds;

        if (HasFailed() == false)
        {
            ReportStage(0, BinderNames.itd(-100408920));
        }

        // Unlike MeshTetrahedra, the quality checks here do not depend on the volume being
        // positive.
        z.Qmin = min_quality();

        if (z.Qmin < 1e-12)
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg1 = BinderNames.itd(-100408843) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_DEGENERATED_ELEMENT, BinderNames.itd(-100408867), msg1);
        }

        if (z.Qmin < 1e-2)
        {
            var myDebug2 = new StackTrace(true).GetFrame(0);
            string lastFileName2 = myDebug2.GetFileName();
            int lastLineNumber2 = myDebug2.GetFileLineNumber() + 2;
            string msg2 = BinderNames.itd(-100408843) + lastFileName2 + BinderNames.itd(-100408858) + lastLineNumber2.ToString() + BinderNames.itd(-100408874);
            Context.make_warning(data_type<T0, T1>.warning_type.CM2_SHAPE_QUALITY_WARNING, BinderNames.itd(-100409285), msg2);
        }

        ResetRegion(numberOfPoints, true, true);

        if (Settings.compute_Qh_flag && !IsCancelled())
        {
            FillHistogram(z.histo_Qh);
        }

        if (modif2Input || Settings.default_numbering_flag == false)
        {
            ApplyNumbering();
        }

        // Passes 0 where the other modes pass the input point count.
        if (!appendTetraMeshTo(z, 0))
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg2 = BinderNames.itd(-100409321) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, BinderNames.itd(-100409228), msg2);
        }
    }

    /// <summary>
    /// Builds the convex hull mesh of the points in z.pos. With strict constraints it also enforces
    /// the given connectivity, then optionally smooths and appends the result to z. Node and edge
    /// errors are cleared in this mode, so they do not count as failures.
    /// </summary>
    public void ConvexHullMesh(data_type<T0, T1> z)
    {
        uint numberOfPoints = z.pos.cols();

        Stopwatch sw = new Stopwatch();
        sw.Start();

        ValidatePositions(z.pos);

        CheckNodesLimit(z, false);

        Context.MarkStageDone(Convert.ToInt32(ProgressStage.Start), true);
        // Uses the Front option from Context and the factors 10.0 and 0.0, where MeshTetrahedra
        // uses 3.0 and 0.01.
        Refine(z.min_box, z.max_box, 10.0, 0.0, Context.GetOption(Convert.ToInt32(ProgressStage.Front)));

        if (Settings.strict_constraints_flag == true && !IsCancelled())
        {
            ApplyConnectivity(z);
            OptimizeShells(numberOfPoints);
        }

        ResetNodeShells();

        z.volume = ComputeScore() / 6.0;

        RebuildLists();
        ReportDiscardedEntities(z);

        // Only these two codes are cleared; any other error stays and leads to the cleanup below.
        if (Context.GetErrorCode() == data_type<T0, T1>.error_type.CM2_NODE_ERROR ||
            Context.GetErrorCode() == data_type<T0, T1>.error_type.CM2_EDGE_ERROR)
            Context.ClearError();

        z.front_time = sw.Elapsed.TotalSeconds;

        Context.MarkStageDone(Convert.ToInt32(ProgressStage.Front), true);

        sw.Start();
        if (Settings.optim_level > 0 && IsCancelled() == false)
        {
            ReportStage(0, BinderNames.itd(-100408993));

            // Here optim_level is used directly as the smoothing argument, where MeshTetrahedra
            // passes a fixed 1.
            RunSmoothing(Settings.optim_level);
        }

        Context.MarkStageDone(Convert.ToInt32(ProgressStage.Optimization), true);
        z.optim_time = sw.Elapsed.TotalSeconds;

        if (HasFailed() == false)
        {
            ReportStage(0, BinderNames.itd(-100408920));
        }

        // On failure, the mesh is cleared and the volume is zeroed; Qmin is still read afterwards
        // from the cleared mesh.
        if (HasFailed())
        {
            Clear();
            z.volume = 0.0;
        }

        ResetRegion(numberOfPoints, true, true);

        z.Qmin = min_quality();

        if (!appendTetraMeshTo(z, numberOfPoints))
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg2 = BinderNames.itd(-100409321) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, BinderNames.itd(-100409228), msg2);
        }
    }

    /// <summary>
    /// A failed push is reported as a memory error, and the caller's stage goes on.
    /// </summary>
    public void ValidatePositions(dense2D<T0> pos)
    {
        if (!push_back_nodes(pos))
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg1 = BinderNames.itd(-100409321) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, BinderNames.itd(-100409228), msg1);
        }
    }

    /// <summary>
    /// Same as ValidatePositions, but pushes the nodes with an empty vector and fills node_indices.
    /// </summary>
    public void ApplyNodeMetrics(dense2D<T0> pos, dense1D<T1> node_indices)
    {
        if (!push_back_nodes(pos, new ResizableVector<T0>(), node_indices))
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg1 = BinderNames.itd(-100409321) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, BinderNames.itd(-100409228), msg1);
        }
    }

    public void ValidateConnectivity(dense2D<T1> connect)
    {
        if (!AddColumns(connect, 0))
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg1 = BinderNames.itd(-100409321) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, BinderNames.itd(-100409228), msg1);
        }
    }

    /// <summary>
    /// Skipped entirely once the run is cancelled. The limit is exceeded only when hard_nodes_in is
    /// strictly greater, so a count equal to nodes_limit passes.
    /// </summary>
    public void CheckNodesLimit(data_type<T0, T1> z, bool do_TetGen)
    {
        if (IsCancelled())
        {
            return;
        }

        push_added_element(z, do_TetGen);

        if (z.hard_nodes_in > Settings.nodes_limit)
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg1 = BinderNames.itd(-100408843) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_NODES_LIMIT_ERROR, BinderNames.itd(-100409197), msg1);
        }
    }

    /// <summary>
    /// Rebuilds Weights with one entry per grid column. It fills it first from the metrics the
    /// assembler derives from the target metric and then from z.metrics, so the values from z are
    /// applied last. It returns early on cancellation or if the resize fails.
    /// </summary>
    public void BuildMetricField(data_type<T0, T1> z)
    {
        dense1D<T0> metrics_from_targetmetric;
        FacetAssembler assembler = new FacetAssembler(4.0);
        metrics_from_targetmetric = new dense1D<T0>();

        if (IsCancelled())
        {
            return;
        }

        Weights.clear();
        if (!Weights.resize(Grid.cols()))
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg2 = BinderNames.itd(-100409321) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, BinderNames.itd(-100409228), msg2);
            return;
        }

        assembler.AssembleTetraMesh<T0, T1>(Grid, z, metrics_from_targetmetric);

        Weights.CopyPositiveTo(metrics_from_targetmetric, Weights);
        Weights.CopyPositiveTo(z.metrics, Weights);
    }

    /// <summary>
    /// Builds a copy of z that holds only the boundary faces and edges not listed as unenforced.
    /// The metric field and the best achievable quality are then recomputed from that copy, so
    /// unenforced entities do not limit the quality target.
    /// </summary>
    public void FilterUnenforced(data_type<T0, T1> z)
    {
        dense1D<T1> unenforced_boundary_IDs = z.unenforced_boundary_IDs;
        dense1D<T1> unenforced_edge_IDs = z.unenforced_edge_IDs;
        data_type<T0, T1> enforced = new data_type<T0, T1>(z);
        dense1D<T1> kept_IDs = new dense1D<T1>();

        if (IsCancelled())
        {
            return;
        }

        enforced.connectB.clear_hard();
        enforced.connectE.clear_hard();

        // The allocation test uses the smaller of the two column counts; kept_IDs is then resized
        // separately for faces and for edges.
        bool allocated = kept_IDs.resize(Math.Min(z.connectB.cols(), z.connectE.cols()));
        if (!allocated)
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg2 = BinderNames.itd(-100409321) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, BinderNames.itd(-100409228), msg2);
            return;
        }

        kept_IDs.resize(z.connectB.cols());
        // kept_IDs starts as the ordered column indices 0..n-1, is passed with the unenforced IDs
        // to MergeSortedRanges and cut to the length it returns. MatrixKernels.push_back then
        // copies those columns into the filtered copy.
        DenseAlgorithms.FillIndexed<T1>(kept_IDs, 0, kept_IDs.GetRowCount());
        kept_IDs.resize(DynamicAlgorithms.MergeSortedRanges<T1>(kept_IDs.begin(), kept_IDs.end(), kept_IDs, unenforced_boundary_IDs.begin(), unenforced_boundary_IDs.end(), unenforced_boundary_IDs) - kept_IDs.begin());
        MatrixKernels.push_back<T1, T1>(z.connectB, kept_IDs, enforced.connectB);

        kept_IDs.resize(z.connectE.cols());
        DenseAlgorithms.FillIndexed<T1>(kept_IDs, 0, kept_IDs.GetRowCount());
        kept_IDs.resize(DynamicAlgorithms.MergeSortedRanges<T1>(kept_IDs.begin(), kept_IDs.end(), kept_IDs, unenforced_edge_IDs.begin(), unenforced_edge_IDs.end(), unenforced_edge_IDs) - kept_IDs.begin());
        MatrixKernels.push_back<T1, T1>(z.connectE, kept_IDs, enforced.connectE);

        BuildMetricField(enforced);
        z.best_achievable_min_quality = ComputeMinQuality(Grid, enforced.connectB);
    }

    /// <summary>
    /// Same as BuildMetricField, except that the metrics come from the edge pairs of the current
    /// mesh instead of from the tetra mesh in z; it is used by Regularize.
    /// </summary>
    public void BuildMetricFieldFromCache(data_type<T0, T1> z)
    {
        dense1D<T0> metrics_from_targetmetric;
        PairEnumerator<T0, T1> pairs = mesh(true);
        metrics_from_targetmetric = new dense1D<T0>();

        if (IsCancelled())
        {
            return;
        }

        Weights.clear();
        if (!Weights.resize(Grid.cols()))
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg2 = BinderNames.itd(-100409321) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.ReportError(data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, BinderNames.itd(-100409228), msg2);
            return;
        }

        FacetAssembler.AssembleEdgeSet<T0, T1>(Grid, pairs, metrics_from_targetmetric);

        Weights.CopyPositiveTo(metrics_from_targetmetric, Weights);
        Weights.CopyPositiveTo(z.metrics, Weights);
    }

    /// <summary>
    /// Gives the mesher the node budget from ExcessOver(nodes_limit) and the indices of the new
    /// points, then runs the refinement loop under the Refinement progress option. If the mesher's
    /// limit is 0 afterwards, a nodes-limit warning is raised, not an error.
    /// </summary>
    public void RefineToNodeLimit(AdvancingFrontMesher<T0, T1> mesher, dense1D<T1> new_point_indices)
    {
        if (IsCancelled())
        {
            return;
        }

        mesher.SetNodesLimit(ExcessOver(Settings.nodes_limit));
        mesher.CollectUniqueObjects(new_point_indices);

        RunRefinementLoop(mesher, Context.GetOption(Convert.ToInt32(ProgressStage.Refinement)));

        if (mesher.GetNodesLimit() == 0)
        {
            var myDebug = new StackTrace(true).GetFrame(0);
            string lastFileName = myDebug.GetFileName();
            int lastLineNumber = myDebug.GetFileLineNumber() + 2;
            string msg2 = BinderNames.itd(-100409204) + lastFileName + BinderNames.itd(-100408858) + lastLineNumber.ToString() + BinderNames.itd(-100408874);
            Context.make_warning(data_type<T0, T1>.warning_type.CM2_NODES_LIMIT_WARNING, BinderNames.itd(-100409135), msg2);
        }
    }

    /// <summary>
    /// Treats Connectivity and Buffer as groups of four entries per element and swaps the second
    /// and third entry of each group; for example (a, b, c, d) becomes (a, c, b, d). Two calls
    /// restore the original order, which Regularize relies on. Both loops use Connectivity's column
    /// count.
    /// </summary>
    public void ApplyNumbering()
    {
        uint numElements = Connectivity.cols();
        uint i = Connectivity.begin();
        uint j = Buffer.begin();
        for (uint ii = 0; ii < numElements; ++ii)
        {
            DenseAlgorithms.SwapElements(i + 1, i + 2, Connectivity);

            i = i + 4;
        }

        for (uint ii = 0; ii < numElements; ++ii)
        {
            DenseAlgorithms.SwapElements(j + 1, j + 2, Buffer);

            j = j + 4;
        }
    }
}
