/*
 * Improves a tetrahedral mesh level by level through edge removal, edge split, edge collapse, node
 * smoothing and node insertion, all under a node budget passed by reference. Refine drives
 * everything: each pass selects elements through Projector, then runs RunSearch, SearchCandidates,
 * EvaluateCandidates and TryRelocateNode, which tries TryEdgeRemoval, TryEdgeSplit and
 * TryEdgeCollapse on one edge; insertions go through ApplyNodeCandidates or RelaxNeighbors, both
 * ending in CommitMoves. A per-element FrozenMask and a per-node ColoredMask, built by UpdateFlags
 * before the level loop, gate which elements and nodes may change, and nodes created in one pass
 * stay coloured through the next pass. Each sweep draws a new counter from the mesh's links and
 * only processes elements whose link value is still below it; CompactNodes drops the rest from
 * selections. The scratch buffers held as fields are shared by all these methods, so one call
 * overwrites another's contents and calls must not run concurrently.
 */
using System;
using System.Collections.Generic;
using devDept.Meshing;

internal sealed partial class MeshRefiner2<T0, T1> where T0 : new() where T1 : new() {
    /// <summary>
    /// The mesh that every operation reads and edits; the helpers built in the constructor wrap
    /// this same object.
    /// </summary>
    public ConstraintRecoveryMesh<T0, T1> Mesh;
    /// <summary>
    /// Supplies progress batches, the cancellation flag polled through IsCancelled, the error state
    /// and the log.
    /// </summary>
    public BatchControl<T0, T1> Driver;
    /// <summary>
    /// Chooses between the adaptive and non-adaptive paths through IsPartiallyAdaptive and blends
    /// values through BlendValue; Refine reads its mix ratio as the refinement target.
    /// </summary>
    public CellCache<T0, T1> Metric;
    public MeshSource<T0, T1> Journal;
    /// <summary>
    /// Weights, Penalty and Damping are combined into Topology by the constructor, and SetSmoothing
    /// retunes all three.
    /// </summary>
    public WindowedSeries<T0> Weights;
    public MeshWeightTracker<T0, T1> Penalty;
    public PowerWeighting<T0, T1> Damping;
    public ValueWeighting<T0, T1> Topology;
    /// <summary>
    /// Per-element flags merged into FrozenMask by SyncFrozenMask; nothing is merged while it is
    /// null.
    /// </summary>
    public List<bool> SeedMask = new List<bool>();
    /// <summary>
    /// Per-node flags merged into ColoredMask by UpdateFlags when not null; it is readonly and the
    /// constructor assigns null.
    /// </summary>
    public readonly List<bool> ReferenceMask;
    /// <summary>
    /// Per-element flags: an element whose entry is true stops TryRelocateNode, TryEdgeCollapse and
    /// CommitMoves, is skipped by RelaxNeighbors, and has its nodes coloured by UpdateFlags.
    /// Indices past the end count as false.
    /// </summary>
    public List<bool> FrozenMask = new List<bool>();
    /// <summary>
    /// Per-node flags: a coloured node is not smoothed and is never removed by a collapse. Refine
    /// colours the nodes made in each pass and clears them one pass later; indices past the end
    /// count as false.
    /// </summary>
    public List<bool> ColoredMask = new List<bool>();
    /// <summary>
    /// A fresh copy of ColoredMask made for each ScoreProjection call and handed to GatherFlagged.
    /// </summary>
    public List<bool> ResultMask;
    public MeshOptimizer<T0, T1> Projector;
    public NodeSmoother<T0, T1> Scorer;
    /// <summary>
    /// Produces the ring triangulations tried by TryEdgeRemoval; its GetMaxDepth also caps the
    /// shell size for which removal is tried.
    /// </summary>
    public MeshRefiner<T1> Candidates = new MeshRefiner<T1>();
    private RelaxationState solverState;
    public RelaxationContext<T0, T1> Relaxer;
    public CandidateSearch<T0, T1> Optimizer;
    /// <summary>
    /// Scratch buffers reused across calls: CurrentMesh holds the element rows about to be replaced
    /// and CandidateMesh their replacement, both given to Topology.replace_mesh; ScratchMesh and
    /// SpareIndices collect trial elements and their qualities.
    /// </summary>
    public dense2D<T1> CurrentMesh = new dense2D<T1>();
    public dense2D<T1> CandidateMesh = new dense2D<T1>();
    public dense2D<T1> PendingMesh = new dense2D<T1>();
    public dense2D<T1> ScratchMesh = new dense2D<T1>();
    public dense2D<T1> BackupMesh = new dense2D<T1>();
    /// <summary>
    /// NodeBuffer holds the elements being replaced (an edge shell, a collapse cavity or a single
    /// element) and SnapNodes the ring around the current edge.
    /// </summary>
    public dense1D<T1> NodeBuffer = new dense1D<T1>();
    public dense1D<T1> TempNodes = new dense1D<T1>();
    public dense1D<T1> AltNodes = new dense1D<T1>();
    public dense1D<T1> SnapNodes = new dense1D<T1>();
    public dense1D<T1> ScratchNodesA = new dense1D<T1>();
    public dense1D<T1> ScratchNodesB = new dense1D<T1>();
    public dense1D<T1> ScratchNodesC = new dense1D<T1>();
    public dense1D<T1> ScratchNodesD = new dense1D<T1>();
    public dense1D<T1> ScratchNodesE = new dense1D<T1>();
    /// <summary>
    /// Qualities of the replacement chosen in TryRelocateNode, passed to ReplaceElements with
    /// CandidateMesh.
    /// </summary>
    public dense1D<T0> CellIndices = new dense1D<T0>();
    public dense1D<T0> SpareIndices = new dense1D<T0>();
    private bool alignEnabled;
    /// <summary>
    /// True only when both align and optimize were given; it lets TryLocate supply the size of
    /// nodes created by TryEdgeCollapse and CommitMoves.
    /// </summary>
    public bool ExtendedCheck;
    /// <summary>
    /// When set, Refine attaches Journal to the mesh and turns on SetSmoothing before the level
    /// loop.
    /// </summary>
    public bool PreRefine;
    public TetrahedronElement<T1> Workspace = new TetrahedronElement<T1>();
    /// <summary>
    /// Every helper is built on the same mesh: Topology combines Weights, Penalty and Damping,
    /// while Relaxer and Optimizer share Metric with this class.
    /// </summary>
    public MeshRefiner2(ConstraintRecoveryMesh<T0, T1> desc, BatchControl<T0, T1> mesh, bool align, bool optimize, bool boundary) {
        Mesh = desc;
        Driver = mesh;
        Metric = new CellCache<T0, T1>(desc, 1.0, false);
        Journal = new MeshSource<T0, T1>();
        Weights = new WindowedSeries<T0>(1.0, 0u);
        Penalty = new MeshWeightTracker<T0, T1>(Journal);
        Damping = new PowerWeighting<T0, T1>(desc, 1.0);
        Topology = new ValueWeighting<T0, T1>(Weights, Penalty, Damping);
        // Overrides the field initializer, so SyncFrozenMask merges no seed flags until
        // ApplySeedMask is called.
        SeedMask = null;
        ReferenceMask = null;
        Projector = new MeshOptimizer<T0, T1>(desc);
        Scorer = new NodeSmoother<T0, T1>(desc, align, optimize, true);
        solverState = new RelaxationState();
        Relaxer = new RelaxationContext<T0, T1>(desc, solverState, Metric);
        Optimizer = new CandidateSearch<T0, T1>(desc, Metric, Topology);
        alignEnabled = align;
        ExtendedCheck = align && optimize;
        PreRefine = boundary;
    }
    /// <summary>
    /// The value becomes Metric's mix ratio, which Refine reads as its target; exactly 1.0 there
    /// opens splits and collapses to every ratio in the first search.
    /// </summary>
    public void SetMetricTolerance(double policy) {
        Metric.SetMixRatio(policy);
    }
    /// <summary>
    /// The list is stored by reference, so later changes made by the caller show up at the next
    /// SyncFrozenMask; it is also forwarded to the mesh as visited flags.
    /// </summary>
    public void ApplySeedMask(List<bool> f) {
        SeedMask = f;
        Mesh.SetVisitedFlags(f);
    }
    /// <summary>
    /// Runs levels iter through min(10, qual), each with up to three passes (four on the last
    /// level), then an optional final sweep. refine enables ScoreProjection, swap enables
    /// insertions and splits, smooth enables collapses, multiscale enables removal and node
    /// smoothing, and optimize enables the final sweep. max_points is consumed by insertions and
    /// returns what is left, or zero when swap is off.
    /// </summary>
    public void Refine(uint qual, ref uint max_points, bool refine, bool swap, bool smooth, bool multiscale, bool optimize, uint iter) {
        // The level count is capped at 10; e.g. qual 4 with iter 2 runs levels 2, 3 and 4.
        uint max_level = Math.Min(10u, qual);
        uint passes = 3u;
        uint n_elements = Mesh.CountColoredNodes();
        double target = Metric.GetMixRatio();
        dense1D<T1> upper = new dense1D<T1>();
        dense1D<T1> pool = new dense1D<T1>();
        dense1D<T1> pool1 = new dense1D<T1>();
        dense1D<T1> insert_pool = new dense1D<T1>();
        dense1D<T1> modif_pool = new dense1D<T1>();
        dense1D<T1> culling_pool = new dense1D<T1>();
        double errors = double.MaxValue;
        double error_kal = 0.0;
        double error_vor = 0.0;
        double error_swap = 0.0;
        double m_inv = 0.0;
        double threshold = 0.0;
        double growth = 0.0;
        double shrink = 0.0;
        double quality = 0.0;
        double pairs = 0.0;
        double size_diff = 0.0;
        double m = 0.0;
        uint culling = 0u;
        uint lev_end = passes;
        uint n = 0u;
        uint ref_iter = 0u;
        uint sup = 0u;
        uint moved = 0u;
        // Shell-size limit for edge removal in the first search of each pass; zeroed below when
        // multiscale is off, which turns removal off there.
        uint lvl_points = 5u;
        uint in04;
        uint before_count;
        bool has_points_modified;
        bool multi_pass;
        BatchControl<T0, T1> batch;
        if (IsCancelled())
            return;
        // iter is clamped into [1, max_level]; with max_level 0 it still becomes 1, and the
        // product check below returns before any work.
        iter = Math.Min(iter, max_level);
        iter = Math.Max(iter, 1u);
        // Splits, insertions and the final sweep all create nodes, so they need a nonzero budget.
        swap &= (max_points != 0u);
        optimize &= (max_points != 0u);
        multi_pass = swap || smooth || multiscale;
        // Returns when qual is 0 or the mesh reports no coloured nodes.
        if ((max_level * n_elements) == 0u)
            return;
        if ((n_elements == 1u) && !optimize)
            return;
        if ((!refine) && (!multi_pass) && (!optimize))
            return;
        if (!swap) {
            max_points = 0u;
        }
        if (!multiscale) {
            lvl_points = 0u;
        }
        // Total progress steps are passes times the number of levels, e.g. (4 + 1 - 2) * 3 = 9.
        batch = Driver.StartBatch(1.0, (max_level + 1u - iter) * passes);
        // Both masks must exist before the first selection, because every search and every
        // relocation reads them.
        UpdateFlags();
        if (PreRefine) {
            Journal.Attach(Mesh);
            SetSmoothing(true, target);
        }

        for (in04 = iter; in04 <= max_level; in04++) {
            if (IsCancelled())
                break;
            n = Mesh.CountColoredNodes();
            // Limits tighten as the level rises; e.g. level 3 with n = 1000 gives threshold = 1 +
            // 9/9 = 2, ref_iter = floor(0.01 * 4 * 1000) = 40 (kept between 8 * 3 = 24 and n),
            // errors = 1.4, error_kal of about 0.714, error_vor = 0.03 and error_swap = 0.12.
            m_inv = 1.0 / in04;
            threshold = 1.0 + 9.0 * (m_inv * m_inv);
            ref_iter = Convert.ToUInt32(Math.Floor(0.01 * Math.Pow(2.0, in04 - 1u) * n));
            ref_iter = Math.Max(ref_iter, 8u * in04);
            ref_iter = Math.Min(ref_iter, n);
            errors = 1.0 + 1.2 * m_inv;
            error_kal = 1.0 / errors;
            error_vor = Math.Min(0.01 * in04, 0.05);
            error_swap = 4.0 * error_vor;
            // With a target of exactly 1.0 every positive ratio passes the split limit (errors 0)
            // and every ratio passes the collapse limit (error_kal at its maximum).
            if (target == 1.0) {
                errors = 0.0;
                error_kal = double.MaxValue;
            }
            // A disabled operation gets a limit no ratio can pass: refine_limit at the maximum
            // stops splits, and smooth_limit 0 stops collapses.
            if (!swap) {
                errors = double.MaxValue;
            }
            if (!smooth) {
                error_kal = 0.0;
            }
            // growth is the tolerance a gain must exceed in the first search, and shrink scales
            // the shell's extremum into the quality new elements must beat.
            growth = 1.001;
            shrink = 0.25;
            culling = 0u;
            // culling counts the passes made in this level; lev_end can grow by one on the last
            // level.
            lev_end = passes;
            do {
                // pairs and size_diff collect the largest factors reported in this pass, and their
                // maximum m decides whether another pass runs.
                pairs = size_diff = 1.0;
                insert_pool.clear();
                modif_pool.clear();
                if (multi_pass) {
                    // First search: up to ref_iter elements selected with threshold 1.0; sup
                    // receives the number of accepted relocations.
                    pairs = RunSearch(1.0, ref_iter, error_kal, errors, lvl_points, optimize, swap, shrink, growth, pool, upper, ref max_points, ref sup, insert_pool);
                }

                if (multi_pass) {
                    // Second search: elements selected with threshold error_vor, tolerance 1e-12
                    // so that any gain counts, and scales 1 + 1/level; with multiscale on, removal
                    // is limited only by Candidates.GetMaxDepth.
                    m = RunSearch(error_vor, ref_iter, smooth ? double.MaxValue : 0.0, swap ? 0.0 : double.MaxValue, lvl_points == 0u ? 0u : uint.MaxValue, false, swap, 1.0 + m_inv, 1E-12, pool, upper, ref max_points, ref sup, modif_pool);
                    pairs = Math.Max(pairs, m);
                    if (multiscale) {
                        // Smoothing acts on pool, which still holds the selection left by the
                        // second search.
                        m = SmoothNodes(pool, 1.0 + m_inv, 1E-12, ref moved);
                        pairs = Math.Max(pairs, m);
                    }
                    // First pass: nodes go on the longest edges of the selection.
                    // ApplyNodeCandidates takes the budget by value, so the rows it adds to
                    // modif_pool are subtracted here.
                    if (swap && (culling == 0u)) {
                        before_count = modif_pool.GetRowCount();
                        ApplyNodeCandidates(pool, max_points, modif_pool, false);
                        max_points -= modif_pool.GetRowCount() - before_count;
                    }
                    // Second pass: only elements far below error_vor are kept (below 0.0015 at
                    // level 3), and centroids are inserted into their unfrozen neighbours whose
                    // quality is at least error_vor.
                    if (swap && (culling == 1u)) {
                        CompactSelection(0.05 * error_vor, pool);
                        RelaxNeighbors(pool, error_vor, ref max_points, modif_pool);
                    }
                }

                // Still in the first pass, a wider selection below error_swap (four times
                // error_vor), filtered by FilterNodes, also gets longest-edge insertions.
                if (swap && (culling == 0u)) {
                    Projector.SelectByQuality(error_swap, FrozenMask, ref_iter, pool);
                    FilterNodes(pool);
                    before_count = modif_pool.GetRowCount();
                    ApplyNodeCandidates(pool, max_points, modif_pool, false);
                    max_points -= modif_pool.GetRowCount() - before_count;
                }

                // Largest factor Scorer reports over the nodes changed in this pass.
                m = Scorer.ComputeMaxDisplacement(modif_pool.begin(), modif_pool.end(), modif_pool, 1.0);
                size_diff = Math.Max(size_diff, m);

                has_points_modified = !modif_pool.empty();

                // Colours from the previous pass are lifted before projection scoring and this
                // pass's nodes are coloured after it, so ScoreProjection sees neither set. The
                // swap then keeps this pass's nodes in culling_pool for lifting in the next pass
                // and leaves modif_pool empty.
                ClearColored(culling_pool);
                culling_pool.clear();
                if (refine) {
                    m = ScoreProjection(ref_iter, target, pool, pool1);
                    size_diff = Math.Max(size_diff, m);
                }
                MarkColored(modif_pool);

                dense1D<T1> swap_dense1D = culling_pool;
                culling_pool = modif_pool;
                modif_pool = swap_dense1D;

                quality = Mesh.min_quality();
                m = Math.Max(pairs, size_diff);
                batch.Advance(1u);

                // A very poor worst element (below 0.01) together with any factor above 1 also
                // counts as progress.
                has_points_modified = has_points_modified || (quality < 0.01) && (m > 1.0);

                // On the last level, progress in the third pass earns one extra pass; the fourth
                // pass cannot extend again because culling + 1 is then 4.
                if (has_points_modified && in04 == max_level && culling + 1u == passes)
                {
                    lev_end = passes + 1u;
                }

                has_points_modified = has_points_modified || (m > threshold);

                // culling is incremented only when the earlier terms hold; the loop ends on no
                // progress, on cancellation or on reaching lev_end.
                has_points_modified = has_points_modified && (!IsCancelled()) && ((culling = culling + 1u) < lev_end);
            } while (has_points_modified);

            // When the selection already matched the coloured-node count and the last factor is
            // below the threshold, setting in04 to max_level ends the level loop, and the progress
            // call reports every step done.
            if (ref_iter == n && m < threshold) {
                in04 = max_level;
            }
            // Progress is counted in units of passes per level, which matches the total given to
            // StartBatch above.
            batch.SetStepsDone((in04 + 1u - iter) * passes);
        }

        // Lifts the colours of the last pass's nodes, which the final swap left in culling_pool.
        ClearColored(culling_pool);

        // Final sweep: removal is off (max_points_ 0), collapse is off (smooth_limit 0) and splits
        // need a ratio above the maximum, so the only change left is the forced split
        // TryRelocateNode makes when ScanVectorForward holds for an edge. It repeats until a sweep
        // relocates nothing, and with no budget RunSearch returns at once with sup at zero.
        if (optimize) {
            insert_pool.clear();
            do
            {
                pairs = RunSearch(1.0, uint.MaxValue, 0.0, double.MaxValue, 0u, true, true, 1.0E-12, 1.0E-12, pool, upper, ref max_points, ref sup, insert_pool);
            }
            while (sup > 0u);

            // Forced longest-edge insertion follows; an element with no eligible edge gets a
            // centroid node instead.
            FilterNodes( pool );
            before_count = insert_pool.GetRowCount();
            ApplyNodeCandidates(pool, max_points, insert_pool, true);
            max_points -= insert_pool.GetRowCount() - before_count;

            size_diff = Scorer.ComputeMaxDisplacement(insert_pool.begin(), insert_pool.end(), insert_pool, target);
        }
        // Detach runs whether or not PreRefine attached the journal.
        Journal.Detach();
        Driver.EndStage(1u);
    }
    /// <summary>
    /// Fills selection through Projector.SelectByQuality with threshold, FrozenMask and count, then
    /// evaluates the candidate edges of those elements. It returns the largest accepted gain, or
    /// 1.0 when nothing can run, and moved gets the number of accepted relocations.
    /// </summary>
    public double RunSearch(double threshold, uint count, double smooth_limit, double refine_limit, uint max_points_, bool swap, bool evol, double scales, double tolerance, dense1D<T1> selection, dense1D<T1> candidates, ref uint budget, ref uint moved, dense1D<T1> modified) {
        selection.clear();
        candidates.clear();
        moved = 0u;
        // Without budget no node may be created, so splits (refine_limit at the maximum, evol off)
        // and the forced split (swap off) are disabled.
        if (budget == 0u) {
            refine_limit = double.MaxValue;
            swap = false;
            evol = false;
        }
        // With no collapse limit, no removal size and no splitting, no operation can succeed.
        if (smooth_limit <= 0.0 && max_points_ == 0u && !evol) {
            return 1.0;
        }
        Projector.SelectByQuality(threshold, FrozenMask, count, selection);
        return SearchCandidates(selection, smooth_limit, refine_limit, max_points_, swap, evol, scales, tolerance, candidates, ref budget, ref moved, modified);
    }
    /// <summary>
    /// Turns the selected elements into candidate edges and evaluates them; afterwards the elements
    /// whose link value has reached the current counter are dropped from selection.
    /// </summary>
    public double SearchCandidates(dense1D<T1> selection, double smooth_limit, double refine_limit, uint max_points_, bool swap, bool evol, double scales, double tolerance, dense1D<T1> candidates, ref uint budget, ref uint moved, dense1D<T1> modified) {
        bool is_rolling = true;
        int delta_dir = 1;
        uint exclude_nbr = uint.MaxValue;
        candidates.clear();
        moved = 0u;
        // The same budget guard as in RunSearch, so direct callers get it too.
        if (budget == 0u) {
            refine_limit = double.MaxValue;
            swap = false;
            evol = false;
        }
        if (selection.empty()) {
            return 1.0;
        }
        if ((smooth_limit <= 0.0 && max_points_ == 0u) && !evol) {
            return 1.0;
        }
        // Without collapses the collection is non-rolling in direction -1; with collapses but
        // neither removal nor splits it is non-rolling in direction +1; otherwise it is rolling in
        // direction +1.
        if (smooth_limit <= 0.0) {
            is_rolling = false;
            delta_dir = -1;
        } else if (max_points_ == 0u && !evol) {
            is_rolling = false;
            delta_dir = 1;
        }
        Projector.CollectCandidates(selection, Metric.IsPartiallyAdaptive(), is_rolling, delta_dir, exclude_nbr, candidates);
        double result = EvaluateCandidates(candidates, smooth_limit, refine_limit, max_points_, swap, evol, scales, tolerance, ref budget, ref moved, modified);
        CompactNodes(selection);
        return result;
    }
    /// <summary>
    /// Calls TryRelocateNode once per candidate whose element is still below the counter drawn
    /// here, returns the largest gain (at least 1.0), and leaves in candidates only the entries
    /// whose element is still below that counter.
    /// </summary>
    public double EvaluateCandidates(dense1D<T1> candidates, double smooth_limit, double refine_limit, uint max_points_, bool swap, bool evol, double scales, double tolerance, ref uint budget, ref uint moved, dense1D<T1> modified) {
        uint i = 0u;
        uint j = 0u;
        ElementTable<T0, T1>.ColumnLinks links = Mesh.get_links();
        double result = 1.0;
        double d = 0.0;
        uint edge_count = 0u;
        uint element = 0u;
        uint counter = 0u;

        result = 1.0;
        // Candidates encode element * edge_count + edge; with six edges, 27 decodes to element 4,
        // edge 3.
        edge_count = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Edges);
        moved = 0u;
        if (budget == 0u) {
            refine_limit = double.MaxValue;
            swap = false;
            evol = false;
        }
        if ((smooth_limit <= 0.0 && max_points_ == 0u) && !evol) {
            return 1.0;
        }
        if (IsCancelled()) {
            return 1.0;
        }
        // A fresh counter is drawn for each sweep, and candidates whose element's link entry has
        // reached it are skipped.
        counter = links.NextCounter();
        for (i = candidates.begin(); i != candidates.end(); i++) {
            dynamic index = candidates.getAt(i);
            element = index / edge_count;
            uint edge = index % edge_count;
            if (links[element] < counter && TryRelocateNode(element, edge, smooth_limit, refine_limit, max_points_, swap, evol, scales, tolerance, ref budget, modified, ref d)) {
                result = Math.Max(result, d);
                moved++;
            }
        }
        // In-place compaction with read cursor i and write cursor j; the resize cuts the list to
        // the kept count.
        j = (i = candidates.begin());
        while (i != candidates.end()) {
            dynamic index = candidates.getAt(i);
            element = index / edge_count;
            if (links[element] < counter) {
                candidates.insert(j, candidates.getAt(i));
                j++;
            }
            i++;
        }
        candidates.resize(j - candidates.begin());
        return result;
    }
    /// <summary>
    /// Selects up to hrz_res elements with threshold 1.0, gathers through a fresh copy of
    /// ColoredMask, and returns Scorer's largest factor over the gathered entries for
    /// scalar_product. It returns 1.0 when hrz_res is 0 or the run is cancelled.
    /// </summary>
    public double ScoreProjection(uint hrz_res, double scalar_product, dense1D<T1> local, dense1D<T1> ext) {
        local.clear();
        ext.clear();
        if ((hrz_res == 0u) || IsCancelled()) {
            return 1.0;
        }
        Projector.SelectByQuality(1.0, FrozenMask, hrz_res, local);
        ResultMask = new List<bool>(ColoredMask);
        Projector.GatherFlagged(local, ResultMask, ext);
        return Scorer.ComputeMaxDisplacement(ext.begin(), ext.end(), ext, scalar_product);
    }
    /// <summary>
    /// Stops at the first coloured entry; an empty list gives false.
    /// </summary>
    private bool AnyColored(dense1D<T1> nodes)
    {
        bool is_block = false;
        for (uint i = nodes.begin(); (!is_block) && (i != nodes.end()); i++)
            is_block = IsColored( (dynamic)nodes.getAt( i ) );
        return is_block;
    }
    /// <summary>
    /// Tries removal, split and collapse on local edge `edge` of element and keeps the best result
    /// whose gain exceeds tolerance by replacing the shell, or the collapse cavity. gain comes back
    /// as that result's value relative to scale, or as tolerance when nothing was found. Nodes
    /// created but not kept are destroyed, and budget loses one when a created node stays and gains
    /// one for each edge end that left the mesh.
    /// </summary>
    public bool TryRelocateNode(uint element, uint edge, double smooth_limit, double refine_limit, uint max_points_, bool swap, bool evol, double scales, double tolerance, ref uint budget, dense1D<T1> modified, ref double gain)
    {
        TetrahedronElement<T1> tet = Mesh.GetRow(element);
        Edge<T1> edge_nodes = new Edge<T1>();
        uint new_node = uint.MaxValue;
        uint new_node2 = uint.MaxValue;
        double ratio = 1.0;
        double balance = 1.0;
        double extent;
        double min_gain;
        double scale;
        double best;
        bool inserted = false;
        bool valid = false;
        tet.CopyFaceNodesTo(edge, 0u, edge_nodes.nodes());
        uint first = (dynamic)edge_nodes.GetNode(0u);
        uint second = (dynamic)edge_nodes.GetNode(1u);
        gain = tolerance;
        // Removal is tried only for shells no larger than both max_points_ and the deepest
        // configuration Candidates supports.
        max_points_ = Math.Min(max_points_, Candidates.GetMaxDepth());
        // NodeBuffer receives the edge's shell elements and SnapNodes the ring of nodes around the
        // edge.
        Mesh.GetShellPair(edge_nodes, NodeBuffer, SnapNodes, ref valid, element);
        if (!valid)
        {
            return false;
        }
        if (AnyFrozen(NodeBuffer))
        {
            return false;
        }
        extent = Mesh.AccumulateExtremum(NodeBuffer.begin(), NodeBuffer.end(), NodeBuffer);
        if (Metric.IsPartiallyAdaptive())
        {
            ratio = Mesh.length_metric(edge_nodes, false);
        }
        else
        {
            ratio = Mesh.EvaluateUpperBound(edge_nodes);
        }
        // A degenerate shell, or an edge with no usable ratio, is left alone.
        if (extent < 1E-12 || ratio == double.MaxValue || ratio == 0.0)
        {
            return false;
        }
        // balance folds ratio into (0, 1]: ratios 2.5 and 0.4 both give 0.4.
        balance = Math.Min(ratio, 1.0 / ratio);
        scale = Metric.BlendValue(balance, extent);
        // best starts at tolerance times scale, so a removal or split must beat tolerance once
        // divided by scale; both floors keep the limits positive.
        best = Math.Max(tolerance * scale, 1E-12);
        min_gain = Math.Max(scales * extent, 1E-12);
        CurrentMesh.clear();
        CandidateMesh.clear();
        // CurrentMesh holds the shell's rows, which a removal or split replaces, and becomes
        // Topology's reference.
        Mesh.PushBack(NodeBuffer, CurrentMesh);
        Topology.set_ref(CurrentMesh);
        if (NodeBuffer.GetRowCount() <= max_points_)
        {
            TryEdgeRemoval(edge_nodes, SnapNodes, min_gain, CandidateMesh, CellIndices, ref best);
        }
        // When swap is on and ScanVectorForward holds for the edge's nodes, collapse is ruled out
        // and a split passes at any positive ratio with almost any quality, still subject to the
        // final gain test.
        if (swap && Mesh.ScanVectorForward(0u, edge_nodes.nodes().end(), edge_nodes.nodes()))
        {
            refine_limit = smooth_limit = 0.0;
            best = min_gain = 1E-12;
        }
        if (evol && ratio > refine_limit)
        {
            TryEdgeSplit(edge_nodes, min_gain, CurrentMesh, CandidateMesh, CellIndices, ref best, ref new_node);
        }
        // gain is now on the same footing as a collapse value, so the collapse below replaces this
        // result only by beating it.
        if (!CandidateMesh.empty())
        {
            gain = best / scale;
        }
        if (ratio < smooth_limit)
        {
            // Collapse tries splits + 1 positions; e.g. scale 0.3 gives floor(3.33) = 3 and
            // positions at 0, 1/3, 2/3 and 1 along the edge.
            uint splits = (uint)(1.0 / scale);
            splits = Math.Min(splits, 6u);
            splits = Math.Max(splits, 1u);
            inserted = TryEdgeCollapse(element, edge, balance, scales, splits, evol, AltNodes, PendingMesh, CandidateMesh, CellIndices, ref gain, ref new_node2);
        }
        bool accepted = gain > tolerance;
        if (accepted)
        {
            // A winning collapse replaces its whole cavity, not only the edge shell, so the rows
            // and elements to replace switch to the cavity's.
            if (inserted)
            {
                CurrentMesh.clear();
                NodeBuffer.clear();
                CurrentMesh.push_back(PendingMesh);
                NodeBuffer.push_back(AltNodes, true);
            }
            // ReplaceElements can still refuse; Topology is updated only when the mesh changed.
            accepted = Mesh.ReplaceElements(NodeBuffer, CandidateMesh, CellIndices, TempNodes);
            if (accepted)
            {
                Topology.replace_mesh(CurrentMesh, CandidateMesh);
            }
        }
        // A created node that did not end up in the mesh is dropped from Topology and destroyed.
        if (new_node != uint.MaxValue && !Mesh.is_in_mesh(new_node))
        {
            Topology.remove_node(new_node);
            Mesh.destroy_node(new_node);
            new_node = uint.MaxValue;
        }
        if (new_node2 != uint.MaxValue && !Mesh.is_in_mesh(new_node2))
        {
            Topology.remove_node(new_node2);
            Mesh.destroy_node(new_node2);
            new_node2 = uint.MaxValue;
        }
        // Budget example: a collapse onto an inner point spends one node and frees both ends, a
        // net gain of one. uint.MaxValue means unlimited and is never changed.
        if ((new_node != uint.MaxValue || new_node2 != uint.MaxValue) && budget != uint.MaxValue)
        {
            budget--;
        }
        if (new_node != uint.MaxValue)
        {
            modified.push_back((dynamic)new_node);
        }
        if (new_node2 != uint.MaxValue)
        {
            modified.push_back((dynamic)new_node2);
        }
        // Ends that left the mesh are only removed from Topology here; they are not destroyed.
        if (!Mesh.is_in_mesh(first))
        {
            Topology.remove_node(first);
            if (budget != uint.MaxValue)
            {
                budget++;
            }
        }
        if (!Mesh.is_in_mesh(second))
        {
            Topology.remove_node(second);
            if (budget != uint.MaxValue)
            {
                budget++;
            }
        }
        return accepted;
    }
    /// <summary>
    /// Edge removal: every triangulation of the ring around the edge is joined to both edge ends,
    /// and the best one whose elements all beat threshold replaces elements and qualities when its
    /// weighted value beats best.
    /// </summary>
    private void TryEdgeRemoval(Edge<T1> edge, dense1D<T1> ring, double threshold, dense2D<T1> elements, dense1D<T0> qualities, ref double best)
    {
        uint first = (dynamic)edge.GetNode(0u);
        uint second = (dynamic)edge.GetNode(1u);
        uint config = uint.MaxValue;
        // quality starts at threshold; config left at uint.MaxValue means no configuration came
        // back.
        double quality = threshold;
        Candidates.Refine<T0>(first, second, ring, Metric, Topology, ref config, ScratchMesh, BackupMesh, SpareIndices, ref quality);
        if (config == uint.MaxValue || !(quality > best))
        {
            return;
        }
        // The winner is copied out of ScratchMesh and SpareIndices because later trials reuse
        // those buffers.
        best = quality;
        elements.clear();
        elements.push_back(ScratchMesh);
        qualities.clear();
        qualities.push_back(SpareIndices, true);
    }

    /// <summary>
    /// Edge split: a node is created on the edge and every shell element is cut in two, one half
    /// per edge end. The split replaces elements and qualities when all halves beat threshold and
    /// its weighted value beats best. The node is always returned in node, so that the caller
    /// removes it when the split is not kept.
    /// </summary>
    private void TryEdgeSplit(Edge<T1> edge, double threshold, dense2D<T1> shell, dense2D<T1> elements, dense1D<T0> qualities, ref double best, ref uint node)
    {
        vector_fixed<T0> point = new vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
        MutableScalar size = new MutableScalar();
        uint first = (dynamic)edge.GetNode(0u);
        uint second = (dynamic)edge.GetNode(1u);
        double quality = double.MaxValue;
        double edge_quality = 1.0;
        double value;
        // In adaptive mode TryRelax gives the point and its size, and a failure returns before any
        // node exists; otherwise ApplyUpdate places the point and the size is 0.
        if (Metric.IsPartiallyAdaptive())
        {
            if (!Mesh.TryRelax(edge, point, size))
            {
                return;
            }
        }
        else
        {
            Mesh.ApplyUpdate(edge, point);
            size.CopyFrom(0.0);
        }
        node = Mesh.push_back_nodes(point, size);
        if (node == uint.MaxValue)
        {
            return;
        }
        Topology.add_node(node);
        ScratchMesh.clear();
        SpareIndices.clear();
        // Stops at the first half whose quality is not above threshold; a shell of 5 elements
        // gives 10 halves when all pass.
        for (uint c = 0u; c < shell.cols() && quality > threshold; c++)
        {
            for (uint end = 0u; end < 2u && quality > threshold; end++)
            {
                // The half next to one end keeps that end and takes the new node in place of the
                // other one.
                TetrahedronElement<T1> half = new TetrahedronElement<T1>(shell.data_col(c), shell);
                half.SetNodeValue(half.local_node_ID(end == 0u ? second : first), node);
                double element_quality = Mesh.EvaluateAt(half);
                ScratchMesh.__push_back(half.nodes(), 1u);
                SpareIndices.push_back((dynamic)element_quality);
                quality = Math.Min(quality, element_quality);
            }
        }
        if (!(quality > threshold))
        {
            return;
        }
        // edge_quality stays 1 outside adaptive mode; in adaptive mode it is the worse metric
        // value of the two half-edges.
        if (Metric.IsPartiallyAdaptive())
        {
            edge_quality = Math.Min(Metric.EvaluateAdaptive(new Edge<T1>(first, node), true), Metric.EvaluateAdaptive(new Edge<T1>(node, second), true));
        }
        value = Metric.BlendValue(edge_quality, quality) * Topology.NodeWeight(ScratchMesh);
        if (!(value > best))
        {
            return;
        }
        best = value;
        elements.clear();
        elements.push_back(ScratchMesh);
        qualities.clear();
        qualities.push_back(SpareIndices, true);
    }

    /// <summary>
    /// Edge collapse: the two ends of edge `edge` of element are merged into one node placed at
    /// one of splits + 1 even steps from the first end to the second. The ends themselves are
    /// reused; the inner steps need a new node and are tried only with evol. The cavity is the
    /// union of the shells of both ends (cavity, with its elements in cavity_mesh), so its
    /// boundary stays as it is. The best collapse whose elements all beat scales times the
    /// cavity's worst quality replaces elements and qualities when its value, relative to the
    /// cavity, beats gain. Returns true when it did; node gets the new node kept, if any.
    /// </summary>
    private bool TryEdgeCollapse(uint element, uint edge, double balance, double scales, uint splits, bool evol, dense1D<T1> cavity, dense2D<T1> cavity_mesh, dense2D<T1> elements, dense1D<T0> qualities, ref double gain, ref uint node)
    {
        Edge<T1> edge_nodes = new Edge<T1>();
        Mesh.GetRow(element).CopyFaceNodesFrom(edge, edge_nodes);
        uint first = (dynamic)edge_nodes.GetNode(0u);
        uint second = (dynamic)edge_nodes.GetNode(1u);
        vector_fixed<T0> from = Mesh.coordinates(first);
        vector_fixed<T0> to = Mesh.coordinates(second);
        vector_fixed<T0> point = new vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
        MutableScalar size = new MutableScalar();
        bool valid = false;
        bool found = false;
        double extent, scale, threshold;
        cavity.clear();
        Mesh.get_node_shell(first, cavity, ref valid, uint.MaxValue);
        if (!valid)
        {
            return false;
        }
        Mesh.get_node_shell(second, TempNodes, ref valid, uint.MaxValue);
        if (!valid)
        {
            return false;
        }
        // The cavity is every element around either end; sorting and dropping consecutive repeats
        // leaves each element once.
        cavity.push_back(TempNodes, true);
        DenseAlgorithms.SortRange<T1>(cavity.begin(), cavity.end(), cavity);
        cavity.resize(DenseAlgorithms.RemoveConsecutive<T1>(cavity.begin(), cavity.end(), cavity) - cavity.begin());
        if (AnyFrozen(cavity))
        {
            return false;
        }
        extent = Mesh.AccumulateExtremum(cavity.begin(), cavity.end(), cavity);
        scale = Metric.BlendValue(balance, extent);
        threshold = Math.Max(scales * extent, 1E-12);
        // value is divided by scale, so a near-zero scale is refused first.
        if (scale < 1E-12)
        {
            return false;
        }
        cavity_mesh.clear();
        Mesh.PushBack(cavity, cavity_mesh);
        Topology.set_ref(cavity_mesh);
        for (uint step = 0u; step <= splits; step++)
        {
            // Step 0 keeps the first end, step splits keeps the second, and inner steps need a new
            // node; e.g. splits 2 tries first, then the midpoint, then second.
            uint kept = step == 0u ? first : step == splits ? second : uint.MaxValue;
            // A collapse onto an end removes the other end, and an inner step removes both; a
            // constrained or coloured node is never removed.
            if ((kept != first && (Mesh.is_constrained(first) || IsColored(first))) || (kept != second && (Mesh.is_constrained(second) || IsColored(second))))
            {
                continue;
            }
            if (kept == uint.MaxValue)
            {
                if (!evol)
                {
                    continue;
                }
                // Linear placement with t = step / splits, so step 1 of 3 lies one third of the
                // way from first to second.
                double t = (double)step / splits;
                for (uint d = 0u; d < point.size(); d++)
                {
                    point[d] = (dynamic)((1.0 - t) * (dynamic)from[d] + t * (dynamic)to[d]);
                }
                // Without ExtendedCheck, or when TryLocate fails, the new node's size is 0.
                if (!(ExtendedCheck && Mesh.TryLocate(point, size)))
                {
                    size.CopyFrom(0.0);
                }
                kept = Mesh.push_back_nodes(point, size);
                if (kept == uint.MaxValue)
                {
                    continue;
                }
                Topology.add_node(kept);
            }
            double quality = double.MaxValue;
            ScratchMesh.clear();
            SpareIndices.clear();
            for (uint c = 0u; c < cavity_mesh.cols() && quality > threshold; c++)
            {
                TetrahedronElement<T1> tet = new TetrahedronElement<T1>(cavity_mesh.data_col(c), cavity_mesh);
                uint a = tet.local_node_ID(first);
                uint b = tet.local_node_ID(second);
                // Elements holding the whole edge vanish with it.
                if (a != uint.MaxValue && b != uint.MaxValue)
                {
                    continue;
                }
                if (a != uint.MaxValue)
                {
                    tet.SetNodeValue(a, kept);
                }
                if (b != uint.MaxValue)
                {
                    tet.SetNodeValue(b, kept);
                }
                double element_quality = Mesh.EvaluateAt(tet);
                ScratchMesh.__push_back(tet.nodes(), 1u);
                SpareIndices.push_back((dynamic)element_quality);
                quality = Math.Min(quality, element_quality);
            }
            // value is 0 when any element fails threshold, so that step can never beat gain.
            double value = quality > threshold ? Metric.BlendValue(1.0, quality) * Topology.NodeWeight(ScratchMesh) / scale : 0.0;
            if (value > gain)
            {
                gain = value;
                found = true;
                elements.clear();
                elements.push_back(ScratchMesh);
                qualities.clear();
                qualities.push_back(SpareIndices, true);
                // An inner node kept at an earlier step is destroyed when a later step wins, so at
                // most one created node survives.
                if (node != uint.MaxValue && node != kept)
                {
                    Topology.remove_node(node);
                    Mesh.destroy_node(node);
                }
                node = kept != first && kept != second ? kept : uint.MaxValue;
            }
            else if (kept != first && kept != second)
            {
                Topology.remove_node(kept);
                Mesh.destroy_node(kept);
            }
        }
        return found;
    }

    /// <summary>
    /// Smooths every node of the elements once, coloured nodes excepted, and returns the largest
    /// relocation factor (at least 1); moved counts the nodes whose factor exceeds 1 + tolerance.
    /// </summary>
    private double SmoothNodes(dense1D<T1> elements, double offset, double tolerance, ref uint moved)
    {
        double factor = 1.0;
        uint node_count = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Vertices);
        moved = 0u;
        ScratchNodesA.clear();
        for (uint k = elements.begin(); k != elements.end(); k++)
        {
            // get_nodes gives the element's first offset in Connectivity, and its node_count
            // vertex ids follow it.
            uint first = Mesh.get_nodes((dynamic)elements.getAt(k));
            for (uint v = 0u; v < node_count; v++)
            {
                ScratchNodesA.push_back(Mesh.Connectivity.getAt(first + v));
            }
        }
        // Each node is smoothed once, however many of the elements share it.
        DenseAlgorithms.SortRange<T1>(ScratchNodesA.begin(), ScratchNodesA.end(), ScratchNodesA);
        ScratchNodesA.resize(DenseAlgorithms.RemoveConsecutive<T1>(ScratchNodesA.begin(), ScratchNodesA.end(), ScratchNodesA) - ScratchNodesA.begin());
        for (uint k = ScratchNodesA.begin(); k != ScratchNodesA.end(); k++)
        {
            uint node = (dynamic)ScratchNodesA.getAt(k);
            if (IsCancelled())
            {
                break;
            }
            if (IsColored(node) || !Mesh.is_in_mesh(node))
            {
                continue;
            }
            // The node's shell is gathered into ScratchNodesB, and smooth_node returns the node's
            // relocation factor.
            Scorer.FillNodeShell(node, ScratchNodesB);
            double f = Scorer.smooth_node(node, offset, ScratchNodesB);
            if (f > 1.0 + tolerance)
            {
                moved++;
            }
            factor = Math.Max(factor, f);
        }
        return factor;
    }

    /// <summary>
    /// True on the first element flagged in FrozenMask; an empty list gives false.
    /// </summary>
    private bool AnyFrozen(dense1D<T1> elements)
    {
        bool is_block = false;
        for (uint i = elements.begin(); (!is_block) && (i != elements.end()); i++)
            is_block = __is_frozen( (dynamic)elements.getAt( i ) );
        return is_block;
    }
    private bool __is_frozen(uint element)
    {
        return element < FrozenMask.Count && FrozenMask[Convert.ToInt32(element)];
    }
    private bool IsColored(uint node)
    {
        return node < ColoredMask.Count && ColoredMask[Convert.ToInt32(node)];
    }
    /// <summary>
    /// Builds three elements, each joining node_a and node_b (the nodes at local index face of
    /// element and other_face of other) with two consecutive nodes of element's permuted face,
    /// cycling 0-1, 1-2 and 2-0. Each element and its quality are appended, and the method returns
    /// true only when all three beat threshold; otherwise both lists go back to their sizes on
    /// entry.
    /// </summary>
    public bool TryInsertElement(uint element, uint face, uint other, uint other_face, double threshold, dense2D<T1> elements, dense1D<T0> values)
    {
        uint cols = elements.cols();
        uint count = values.GetRowCount();
        TetrahedronElement<T1> first = Mesh.GetRow(element);
        TetrahedronElement<T1> second = Mesh.GetRow(other);
        uint node_a = first.GetNodeId(face);
        uint node_b = second.GetNodeId(other_face);
        TetrahedronElement<T1> candidate = new TetrahedronElement<T1>();
        DynamicPredicates<T1> face_nodes = new DynamicPredicates<T1>();
        double quality;
        bool valid = true;
        // Refused when another face of element leads to a neighbour sharing a face with other
        // (find_boundary below 4); a missing neighbour is accepted.
        for (uint k = 0u; valid && k < 4u; k++)
        {
            if (k != face)
            {
                uint neighbor = Mesh.neighbor(element, k);
                valid = neighbor == uint.MaxValue || !(Mesh.find_boundary(other, neighbor) < 4u);
            }
        }
        if (!valid)
        {
            return false;
        }
        first.CopyPermutedNodesFromAlt(face, face_nodes);
        candidate.SetNodeValue(0u, node_a);
        candidate.SetNodeValue(1u, node_b);
        candidate.SetNodeValue(2u, face_nodes.GetNode(0u));
        candidate.SetNodeValue(3u, face_nodes.GetNode(1u));
        quality = Mesh.EvaluateAt(candidate);
        elements.__push_back(candidate.nodes(), 1u);
        values.push_back((dynamic)quality);
        valid = quality > threshold;
        if (valid)
        {
            candidate.SetNodeValue(0u, node_a);
            candidate.SetNodeValue(1u, node_b);
            candidate.SetNodeValue(2u, face_nodes.GetNode(1u));
            candidate.SetNodeValue(3u, face_nodes.GetNode(2u));
            quality = Mesh.EvaluateAt(candidate);
            elements.__push_back(candidate.nodes(), 1u);
            values.push_back((dynamic)quality);
            valid = quality > threshold;
        }
        if (valid)
        {
            candidate.SetNodeValue(0u, node_a);
            candidate.SetNodeValue(1u, node_b);
            candidate.SetNodeValue(2u, face_nodes.GetNode(2u));
            candidate.SetNodeValue(3u, face_nodes.GetNode(0u));
            quality = Mesh.EvaluateAt(candidate);
            elements.__push_back(candidate.nodes(), 1u);
            values.push_back((dynamic)quality);
            valid = quality > threshold;
        }
        // elements returns to the column count read on entry and values to its row count, dropping
        // the partial set.
        if (!valid)
        {
            elements.resize(elements.rows(), cols);
            values.resize(count);
        }
        return valid;
    }
    /// <summary>
    /// Picks, for each element, the longest unconstrained edge above a limit and inserts a node on
    /// it through CommitMoves. budget is a local copy, so callers measure use by the growth of
    /// modified. Elements no longer below the link counter are then dropped from elements.
    /// </summary>
    public void ApplyNodeCandidates(dense1D<T1> elements, uint budget, dense1D<T1> modified, bool force)
    {
        List<Tuple<uint, uint>> moves = new List<Tuple<uint, uint>>();
        Edge<T1> edge;
        vector_fixed<T0> lengths = new vector_fixed<T0>(6u);
        uint edge_count = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Edges);
        double limit;
        if (budget == 0u || elements.empty())
        {
            return;
        }
        if (IsCancelled())
        {
            return;
        }
        for (uint k = elements.begin(); k != elements.end(); k++)
        {
            uint element = (dynamic)elements.getAt(k);
            uint nodes = Mesh.get_nodes(element);
            for (uint s = 0u; s < edge_count; s++)
            {
                edge = new Edge<T1>();
                TetrahedronElement<T1>.CopyEdgeNodesFromDense<T1>(s, nodes, Mesh.Connectivity, 0u, edge.nodes());
                // Lengths come from the metric in adaptive mode and from EvaluateLowerBound
                // otherwise.
                if (Metric.IsPartiallyAdaptive())
                {
                    lengths[s] = (dynamic)Mesh.length_metric(edge, false);
                }
                else
                {
                    lengths[s] = (dynamic)Mesh.EvaluateLowerBound(edge);
                }
            }
            // Without force the limit is the value LastElement gives for the six lengths, halved
            // in adaptive mode or quartered otherwise; e.g. 2.0 gives 1.0 or 0.5. With force the
            // limit is 0.
            if (!force)
            {
                limit = (dynamic)VectorMath2.LastElement<T0>(lengths);
                if (Metric.IsPartiallyAdaptive())
                {
                    limit *= 0.5;
                }
                else
                {
                    limit *= 0.25;
                }
            }
            else
            {
                limit = 0.0;
            }
            uint best = uint.MaxValue;
            // The running limit rises with each pick, so best ends at the longest unconstrained
            // edge above the starting limit, the earliest one on ties.
            for (uint v = 0u; v < edge_count; v++)
            {
                edge = new Edge<T1>();
                TetrahedronElement<T1>.CopyEdgeNodesFromDense<T1>(v, nodes, Mesh.Connectivity, 0u, edge.nodes());
                dynamic length = lengths[v];
                if (length > limit && !Mesh.is_constrained(edge))
                {
                    limit = length;
                    best = v;
                }
            }
            // With force an element with no eligible edge is still queued with uint.MaxValue,
            // which CommitMoves turns into a centroid insertion.
            if (!force && best == uint.MaxValue)
            {
                continue;
            }
            moves.Add(new Tuple<uint, uint>(element, best));
        }
        CommitMoves(moves, ref budget, modified);
        CompactNodes(elements);
    }
    /// <summary>
    /// Inserts one node per move while budget lasts, on the given edge or at the element centroid
    /// when the edge is uint.MaxValue. Each accepted node decrements budget, is appended to
    /// modified and replaces the affected elements in Topology; a node FindAndCopyResults rejects
    /// is destroyed. The loop stops early on a zero budget or on a failed node creation.
    /// </summary>
    public void CommitMoves(List<Tuple<uint, uint>> moves, ref uint budget, dense1D<T1> modified)
    {
        ElementTable<T0, T1>.ColumnLinks links = Mesh.get_links();
        vector_fixed<T0> weights = new vector_fixed<T0>(3u);
        weights.initialize((dynamic)0.25);
        TetrahedronElement<T1> tet = new TetrahedronElement<T1>();
        Edge<T1> edge = new Edge<T1>();
        vector_fixed<T0> point = new vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
        MutableScalar size = new MutableScalar();
        MutableScalar located = new MutableScalar();
        uint element = 0u;
        uint edge_index = 0u;
        bool valid = true;
        bool boundary = false;
        uint counter;
        if (moves.Count == 0)
        {
            return;
        }
        if (IsCancelled())
        {
            return;
        }
        // Moves whose element's link entry has reached the counter drawn here are skipped.
        counter = links.NextCounter();
        // This sets the mesh level to 2 before any insertion is made through push_back_nodes.
        Mesh.level = 2u;
        foreach (Tuple<uint, uint> move in moves)
        {
            if (budget == 0u)
            {
                return;
            }
            element = move.Item1;
            edge_index = move.Item2;
            if (links[element] < counter)
            {
                tet = Mesh.GetRow(element);
                valid = true;
                // Edge move: the point comes from TryRelax in adaptive mode (which can fail) or
                // from ApplyUpdate with size 0, and NodeBuffer becomes the elements around the
                // edge.
                if (edge_index != uint.MaxValue)
                {
                    tet.CopyFaceNodesFrom(edge_index, edge);
                    if (Metric.IsPartiallyAdaptive())
                    {
                        valid = Mesh.TryRelax(edge, point, size);
                    }
                    else
                    {
                        Mesh.ApplyUpdate(edge, point);
                        size.CopyFrom(0.0);
                    }
                    Mesh.GetShellNeighbors(edge, NodeBuffer, ref boundary, element);
                }
                else
                {
                    // Centroid move: in adaptive mode the element's weights test decides validity;
                    // NodeBuffer is the element alone.
                    DynamicMeshOps.ComputeCentroidOfNodes<T0, T1>(Mesh.get_grid(), tet, point);
                    if (Metric.IsPartiallyAdaptive())
                    {
                        if (weights.size() == 3u)
                        {
                            valid = Mesh.get_weights().TestQuad(weights, tet.GetNodeId(0u), tet.GetNodeId(1u), tet.GetNodeId(2u), tet.GetNodeId(3u), size);
                        }
                        else
                        {
                            valid = Mesh.get_weights().TestTriangle(weights, tet.GetNodeId(0u), tet.GetNodeId(1u), tet.GetNodeId(2u), tet.GetNodeId(3u), size);
                        }
                    }
                    NodeBuffer.clear();
                    NodeBuffer.push_back((dynamic)element);
                }
                if (valid && !AnyFrozen(NodeBuffer))
                {
                    // With ExtendedCheck, a located size overrides the size computed above.
                    if (ExtendedCheck && Mesh.TryLocate(point, located))
                    {
                        size.CopyFrom(located);
                    }
                    uint node = Mesh.push_back_nodes(point, size);
                    if (node == uint.MaxValue)
                    {
                        return;
                    }
                    // On success Topology swaps CurrentMesh for the rows of NodeBuffer as read
                    // after this call.
                    if (Mesh.FindAndCopyResults(node, NodeBuffer, CurrentMesh, 1E-12))
                    {
                        budget--;
                        modified.push_back((dynamic)node);
                        CandidateMesh.clear();
                        Mesh.PushBack(NodeBuffer, CandidateMesh);
                        Topology.add_node(node);
                        Topology.replace_mesh(CurrentMesh, CandidateMesh);
                    }
                    else
                    {
                        Mesh.destroy_node(node);
                    }
                }
            }
        }
    }
    /// <summary>
    /// For each face of each element, queues a centroid insertion in the neighbour when that
    /// neighbour is unfrozen, its quality is at least threshold and the shared face is not
    /// constrained. The moves then go through CommitMoves with the caller's budget, and elements
    /// past the link counter are dropped.
    /// </summary>
    public void RelaxNeighbors(dense1D<T1> elements, double threshold, ref uint budget, dense1D<T1> modified)
    {
        List<Tuple<uint, uint>> moves = new List<Tuple<uint, uint>>();
        DynamicPredicates<T1> face = new DynamicPredicates<T1>();
        uint begin = 0u;
        uint cursor = 0u;
        uint face_count = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
        if (budget == 0u)
        {
            return;
        }
        if (IsCancelled())
        {
            return;
        }
        for (uint k = elements.begin(); k != elements.end(); k++)
        {
            uint element = (dynamic)elements.getAt(k);
            // begin is used as the element's offset into Connectivity and cursor as its offset
            // into Mesh.Buffer, where neighbour s is read as cursor advances with s.
            Mesh.GetRowRange(element, ref begin, ref cursor);
            for (uint s = 0u; s < face_count; s++, cursor++)
            {
                uint neighbor = (dynamic)Mesh.Buffer.getAt(cursor);
                if (neighbor != uint.MaxValue)
                {
                    // Neighbours beyond the end of FrozenMask count as unfrozen.
                    if (neighbor >= Convert.ToUInt32(FrozenMask.Count) || !FrozenMask[Convert.ToInt32(neighbor)])
                    {
                        if (!(Mesh.quality(neighbor) < threshold))
                        {
                            TetrahedronElement<T1>.CopyFaceIndices(s, begin, Mesh.Connectivity, 0u, face.nodes());
                            if (!Mesh.is_constrained(face))
                            {
                                moves.Add(new Tuple<uint, uint>(neighbor, uint.MaxValue));
                            }
                        }
                    }
                }
            }
        }
        CommitMoves(moves, ref budget, modified);
        CompactNodes(elements);
    }
    /// <summary>
    /// true sets the window to (0.9, 4), the exponents to m and 2.5 * m (m 0.8 gives 0.8 and 2.0)
    /// and the rate to 0.4; false restores the window (1.0, 0) the constructor used, zero exponents
    /// and rate 1.0.
    /// </summary>
    public void SetSmoothing(bool c, double m) {
        if (c) {
            Weights.Initialize(0.9, 4u);
            Penalty.SetExponents(m, 2.5 * m);
            Damping.SetRate(0.4);
        } else {
            Weights.Initialize(1.0, 0u);
            Penalty.SetExponents(0.0, 0.0);
            Damping.SetRate(1.0);
        }
    }
    /// <summary>
    /// Product of the window value at p, Penalty's current ratio and Damping's reference weight.
    /// </summary>
    public double ComputeWeight(uint p) {
        return Weights.ValueAt(p) * (Penalty.CurrentRatio() * Damping.ReferenceWeight());
    }
    /// <summary>
    /// Keeps, in order, the elements of h whose quality is below e and drops the rest.
    /// </summary>
    public void CompactSelection(double e, dense1D<T1> h) {
        uint i, j;
        for (i = j = h.begin(); i < h.end(); i++) {
            if (Mesh.quality((dynamic)h.getAt(i)) < e) {
                h.insert(j, h.getAt(i));
                j++;
            }
        }
        h.resize(j - h.begin());
    }
    /// <summary>
    /// Keeps, in order, the entries whose link value is below the mesh's current counter.
    /// </summary>
    public void CompactNodes(dense1D<T1> p) {
        ElementTable<T0, T1>.ColumnLinks zz = Mesh.get_links();
        uint zx = zz.GetCounter();
        uint read, write;
        for (read = write = p.begin(); read < p.end(); read++) {
            if (zz.getAt((dynamic)p.getAt(read)) < zx) {
                p.insert(write, p.getAt(read));
                write++;
            }
        }
        p.resize(write - p.begin());
    }
    /// <summary>
    /// Keeps the elements for which ScanMatrixForward holds over their node range in Connectivity.
    /// </summary>
    public void FilterNodes(dense1D<T1> nodes) {
        uint cell_size = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Vertices);
        uint read, write;

        for (read = write = nodes.begin(); read < nodes.end(); read++) {
            uint first = Mesh.get_nodes((dynamic)nodes.getAt(read));

            if (Mesh.ScanMatrixForward(first, first + cell_size, Mesh.Connectivity)) {
                nodes.insert(write, nodes.getAt(read));
                write++;
            }
        }

        nodes.resize(write - nodes.begin());
    }
    /// <summary>
    /// Rebuilds l with one entry per mesh column: a valid element not coloured by the mesh is set,
    /// a valid coloured one keeps its SeedMask value, and an invalid one is cleared.
    /// </summary>
    public void SyncFrozenMask(List<bool> l) {
        uint uint9 = Mesh.GetColumnCount();

        l.Clear();
        l.Capacity = Convert.ToInt32(Mesh.GetColumnCapacity());
        while (l.Count > uint9) {
            l.RemoveAt(l.Count - 1);
        }
        while (l.Count < uint9) {
            l.Add(false);
        }
        if (SeedMask != null) {
            DenseAlgorithms.AppendBools(0, Math.Min(SeedMask.Count, l.Count), SeedMask, 0, l);
        }
        for (uint uint10 = 0u; uint10 < uint9; uint10++) {
            l[Convert.ToInt32(uint10)] = (Mesh.is_valid_elfe(uint10) && (!Mesh.is_colored_elfe(uint10) || l[Convert.ToInt32(uint10)]));
        }
    }
    /// <summary>
    /// Refreshes FrozenMask, then rebuilds ColoredMask from all-false: every node of a flagged
    /// valid element is coloured, and the mesh's added elements copy their flags in last. Refine
    /// calls it once, before any search.
    /// </summary>
    public void UpdateFlags() {
        uint num = Mesh.GetColumnCount();
        uint num2 = 0u;
        uint node_count = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Vertices);
        SyncFrozenMask(FrozenMask);
        ColoredMask.Clear();
        while (ColoredMask.Count > Mesh.num_nodes()) {
            ColoredMask.RemoveAt(ColoredMask.Count - 1);
        }
        while (ColoredMask.Count < Mesh.num_nodes()) {
            ColoredMask.Add(item: false);
        }
        if (ReferenceMask != null) {
            DenseAlgorithms.AppendBools(0, Math.Min(ReferenceMask.Count, ColoredMask.Count), ReferenceMask, 0, ColoredMask);
        }
        for (uint num3 = 0u; num3 < num; num3++) {
            // num2, filled by is_valid_elfe, is read as the element's first offset in Connectivity
            // and stepped through its node_count vertex ids.
            if (FrozenMask[Convert.ToInt32(num3)] && Mesh.is_valid_elfe(num3, ref num2)) {
                for (uint num4 = 0u; num4 < node_count; num4++) {
                    dynamic item = Mesh.Connectivity.getAt(num2);
                    ColoredMask[Convert.ToInt32(item)] = true;
                    num2++;
                }
            }
        }
        Mesh.get_added_elements().CopyFlagsTo(ColoredMask);
    }
    /// <summary>
    /// ColoredMask is first trimmed or padded with false to the node count, so nodes created since
    /// the last resize start uncoloured, and then each listed node is coloured.
    /// </summary>
    public void MarkColored(dense1D<T1> oui54)
    {
        while (ColoredMask.Count > Mesh.num_nodes())
            ColoredMask.RemoveAt( ColoredMask.Count - 1 );
        while (ColoredMask.Count < Mesh.num_nodes())
            ColoredMask.Add( item: false );
        for (uint i = oui54.begin(); i != oui54.end(); i++)
        {
            dynamic slr = oui54.getAt( i );
            ColoredMask[System.Convert.ToInt32( slr )] = true;
        }
    }
    /// <summary>
    /// Same resizing as MarkColored, then each listed node is uncoloured.
    /// </summary>
    public void ClearColored(dense1D<T1> req03_7115)
    {
        while (ColoredMask.Count > Mesh.num_nodes())
            ColoredMask.RemoveAt( ColoredMask.Count - 1 );
        while (ColoredMask.Count < Mesh.num_nodes())
            ColoredMask.Insert( ColoredMask.Count, item: false );
        for (uint i = req03_7115.begin(); i != req03_7115.end(); i++)
        {
            dynamic slr = req03_7115.getAt( i );
            ColoredMask[System.Convert.ToInt32( slr )] = false;
        }
    }
    /// <summary>
    /// Reports Driver's error state; the loops poll IsCancelled instead.
    /// </summary>
    private bool IsSuspended() {
        return Driver.HasError();
    }
    public bool IsCancelled() {
        return Driver.IsInterrupted();
    }
    private void Report(uint o, string i) {
        Driver.WriteLog(o, i);
    }
    /// <summary>
    /// Exposes the ColoredMask test, so nodes beyond the mask count as unconstrained.
    /// </summary>
    internal bool IsConstrainedNode(uint node) {
        return IsColored(node);
    }
}
