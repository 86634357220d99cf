/*
 * Carves a region of columns out of a tetrahedral mesh and returns the faces that bound it.
 * BuildContourMesh runs the whole process. First, InitializeFacets adds missing surface triangles
 * to the mesh's added set, gives each a count of 2, and collects cavity edges, pending nodes and
 * boundary nodes. Next, a breadth-first flood from the mesh's results clears columns through
 * ClearColumnMark. Then three passes clear further groups of open columns around edges or facets
 * when IsClosedLoop accepts them and, in the later two, when ComputeLoopCost is negative. The open
 * list and facetCounts are the shared state every helper reads or updates; the faces between
 * cleared and open columns become Output, which is merged into the mesh before every set is
 * cleared.
 */
using System;
using System.Collections.Generic;
using devDept.Meshing;

sealed partial class ContourMeshBuilder<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// The mesh being carved; the constructor caches its grid, connectivity, neighbor buffer and
    /// values in the fields below, and its added-elements set receives the result.
    /// </summary>
    public ConstraintRecoveryMesh<T0, T1> Mesh;

    /// <summary>
    /// reference to the error handler object
    /// </summary>
    private BatchControl<T0, T1> batchControl;

    /// <summary>
    /// Node coordinates, read only to measure edge lengths in ComputeEdgeWeight.
    /// </summary>
    private FreeColumnMatrix<T0> grid;

    /// <summary>
    /// Column connectivity: data_col(column) gives the offset of a column's four node entries,
    /// which CopyFaceIndices reads to build the face on a given side.
    /// </summary>
    public FreeColumnMatrix<T1> ElementData;

    /// <summary>
    /// Column adjacency: functorMethod(side, column) yields the column across that side, and
    /// uint.MaxValue when there is none.
    /// </summary>
    private FreeColumnMatrix<T1> neighbors;

    /// <summary>
    /// Turns each entry of the mesh's results into the column that starts the flood.
    /// </summary>
    private dense1D<T1> values;

    /// <summary>
    /// Count per tracked face, keyed through facetComparer. InitializeFacets sets each to 2, and
    /// ClearColumnMark lowers it by one for each cleared column that has the face; IsClosedLoop and
    /// IsBoundaryColumn reject a face whose count is 1 or less.
    /// </summary>
    private Dictionary<DynamicPredicates<T1>, T1> facetCounts;

    /// <summary>
    /// Shared with facetCounts; its Count is raised once per entry added, and Grow decides when
    /// that dictionary is rebuilt.
    /// </summary>
    private DynamicPredicates<T1>.HashTableComparer facetComparer = new DynamicPredicates<T1>.HashTableComparer(8);

    /// <summary>
    /// Set to store edges of the cavity
    /// </summary>
    private HashSet<Edge<T1>> cavityEdges = new HashSet<Edge<T1>>(new Edge<T1>.EdgeHashTable(8));

    /// <summary>
    /// Set to store nodes of the cavity
    /// </summary>
    public HashSet<object> PendingNodes = new HashSet<object>();

    /// <summary>
    /// Filled from the mesh's removed elements. Columns around these nodes are flood seeds, a face
    /// with all three nodes here stops the flood, and the first pass skips any edge with a node
    /// here.
    /// </summary>
    public HashSet<object> BoundaryNodes = new HashSet<object>();

    /// <summary>
    /// Faces between cleared and open columns, gathered at the end of BuildContourMesh and merged
    /// by FinalizeResult.
    /// </summary>
    public ActiveSet<T0, T1> Output = new ActiveSet<T0, T1>(new TetrahedronElement<T1>(), true);

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="mesh">the mesh to work on</param>
    /// <param name="control">the error handler object to provide error logging and feedback</param>
    public ContourMeshBuilder(ConstraintRecoveryMesh<T0, T1> mesh, BatchControl<T0, T1> control) { Mesh = mesh; batchControl = control; grid = mesh.Grid; ElementData = mesh.Connectivity; neighbors = mesh.Buffer; values = mesh.Values; }

    /// <summary>
    /// Counts the number of nodes in the node vector that exist in the pending node set
    /// </summary>
    /// <param name="nodes">vector to check</param>
    /// <returns>number of nodes</returns>
    public uint CountPendingNodes(vector_fixed<T1> nodes)
    {
        // Callers compare the result with the node count of what they pass: 3 means every node of
        // a face is pending, 2 every node of an edge.
        uint count = (uint)(0);
        for (uint index = (uint)(0); index != nodes.end(); ++index)
        {
            if (PendingNodes.Contains(nodes[index])) { ++count; }
        }
        return count;
    }

    /// <summary>
    /// Counts the number of nodes in the node vector that exist in the boundary node set
    /// </summary>
    /// <param name="nodes">vector to check</param>
    /// <returns>number of nodes</returns>
    public uint CountBoundaryNodes(vector_fixed<T1> nodes)
    {
        // Same scan as CountPendingNodes but against BoundaryNodes; ApplyFirstPass needs 0 here,
        // meaning neither end of an edge is a boundary node.
        uint count = (uint)(0);
        for (uint index = (uint)(0); index != nodes.end(); ++index)
        {
            if (BoundaryNodes.Contains(nodes[index])) { ++count; }
        }
        return count;
    }

    /// <summary>
    /// Redirect call to error logging object
    /// </summary>
    private bool CheckStatus() { return batchControl.HasError(); }

    /// <summary>
    /// Redirect call to error logging object
    /// </summary>
    private bool HasErrors() { return batchControl.IsInterrupted(); }

    /// <summary>
    /// Redirect call to error logging object
    /// </summary>
    /// <param name="level">importance of message</param>
    /// <param name="message">message content</param>
    public void Report(uint level, string message) { batchControl.WriteLog(level, message); }

    /// <summary>
    /// Redirect call to error logging object
    /// </summary>
    /// <typeparam name="Arg">type of argument</typeparam>
    /// <param name="level">importance of message</param>
    /// <param name="message">message content</param>
    /// <param name="argument">erroneous argument</param>
    private void Report<Arg>(uint level, string message, Arg argument) { batchControl.WriteLog<Arg>(level, message, argument); }

    /// <summary>
    /// Redirect call to error logging object
    /// </summary>
    /// <typeparam name="Arg1">type of the first argument</typeparam>
    /// <typeparam name="Arg2">type of the second argument</typeparam>
    /// <param name="level">importance of message</param>
    /// <param name="message">message content</param>
    /// <param name="first">erroneous argument</param>
    /// <param name="second">erroneous argument</param>
    private void Report<Arg1, Arg2>(uint level, string message, Arg1 first, Arg2 second) { batchControl.WriteLog<Arg1, Arg2>(level, message, first, second); }

    /// <summary>
    /// The surface's columns are triangles; the build floods from the results, runs the passes,
    /// extracts the faces of the cleared region, merges them into the mesh and resets all state.
    /// </summary>
    public void BuildContourMesh(dense2D<T1> surface)
    {
        uint column;
        DynamicPredicates<T1> facet;
        uint count;
        List<bool> open;
        uint start;
        uint neighbor;
        uint columnCount = ElementData.cols();
        Queue<uint> queue;
        dense1D<T1> results = Mesh.GetResults();
        uint side, outerSide;
        List<bool> visited;
        uint resultIndex, visitIndex, openIndex;

        start = (uint)(0);
        facet = new DynamicPredicates<T1>();
        HashSet<object> seeds = new HashSet<object>();
        queue = new Queue<uint>();

        // visited keeps the flood from handling a column twice; open stays true until
        // ClearColumnMark clears the column, and every later step reads it.
        visited = new List<bool>((int)columnCount);
        for (visitIndex = (uint)(0); visitIndex < columnCount; visitIndex++)
        {
            visited.Add(false);
        }
        open = new List<bool>((int)columnCount);
        for (openIndex = (uint)(0); openIndex < columnCount; openIndex++)
        {
            open.Add(true);
        }

        count = (uint)(0);
        uint sideCount = System.Convert.ToUInt32((object)TetrahedronElement<T1>.SideCount.Four);

        // Must run before FillSeedSet, which reads the node sets filled here.
        InitializeFacets(surface);
        Report((uint)(2), "Starting Face Extrusion");
        Report((uint)(2), "There are: " + cavityEdges.Count + " edges in the cavity.");
        Report((uint)(2), "There are: " + PendingNodes.Count + " nodes in the cavity.");
        Report((uint)(2), "There are: " + BoundaryNodes.Count + " tris in the cavity.");
        Report((uint)(2), "There are: " + (surface.cols() - Mesh.get_added_elements().GetFaces().Count) + " surface tris before any layering.");
        FillSeedSet(seeds);
        // Each result is an index into values, whose entry is a column to queue; a column queued
        // twice is handled once because visited is checked on dequeue.
        for (resultIndex = (uint)(0); resultIndex < System.Convert.ToUInt32(results.GetRowCount()); ++resultIndex)
        {
            dynamic result = results.getAt(resultIndex);
            uint valueIndex = result;
            dynamic value = values.getAt(valueIndex);
            column = value;
            queue.Enqueue(column);
        }
        while (queue.Count > 0)
        {
            column = queue.Peek();
            queue.Dequeue();
            if (!visited[(int)column])
            {
                visited[(int)column] = true;
                start = ElementData.data_col(column);
                // When ScanMatrixForward over the column's four node entries returns true, a seed
                // column or one failing IsBoundaryColumn is skipped: it stays visited but open and
                // is not expanded.
                if (Mesh.ScanMatrixForward(start, start + (uint)(4), ElementData))
                {
                    object seed = column;
                    if (seeds.Contains(seed) || !IsBoundaryColumn(column)) { continue; }
                }
                for (side = (uint)(0); side < sideCount; side++)
                {
                    facet = new DynamicPredicates<T1>();
                    TetrahedronElement<T1>.CopyFaceIndices(side, start, ElementData, (uint)(0), facet.nodes());
                    // The flood crosses only unconstrained faces that do not have all three nodes
                    // pending or all three boundary, so constrained faces and faces lying wholly
                    // on those node sets bound it.
                    if (!Mesh.is_constrained(facet) && CountPendingNodes(facet.nodes()) != (uint)(3) && CountBoundaryNodes(facet.nodes()) != (uint)(3))
                    {
                        dynamic adjacent = neighbors.functorMethod(side, column);
                        neighbor = adjacent;
                        if (neighbor != uint.MaxValue && !visited[(int)neighbor]) { queue.Enqueue(neighbor); }
                    }
                }
                // Every column reached and not skipped is cleared, lowering the counts of its
                // tracked faces.
                ClearColumnMark(column, open);
                count++;
            }
        }
        // The first pass repeats until it clears nothing; then the second and third alternate
        // until a round of both clears nothing. These loops end because a nonzero count means at
        // least one open column was cleared, and nothing here reopens a column.
        do { count = ApplyFirstPass(open); } while (count > 0);
        do { count = ApplySecondPass(open); count += ApplyThirdPass(open); } while (count > 0);

        column = (uint)(0);
        // Gathers each unconstrained face between a cleared column and an open neighbor, the
        // surface of the cleared region; sides with no neighbor are left out.
        for (; column < columnCount; ++column)
        {
            if (!open[(int)column])
            {
                start = ElementData.data_col(column);
                for (outerSide = (uint)(0); outerSide < sideCount; outerSide++)
                {
                    dynamic adjacent = neighbors.functorMethod(outerSide, column);
                    neighbor = adjacent;
                    if (neighbor != uint.MaxValue && open[(int)neighbor])
                    {
                        facet = new DynamicPredicates<T1>();
                        TetrahedronElement<T1>.CopyFaceIndices(outerSide, start, ElementData, (uint)(0), facet.nodes());
                        if (!Mesh.is_constrained(facet)) { Output.@add(facet, false); }
                    }
                }
            }
        }
        System.Console.WriteLine("Number of hexes to add: " + Output.GetFaces().Count);
        // Merging must come before ResetState, which also empties Output.
        FinalizeResult();
        ResetState();
    }

    /// <summary>
    /// Rebuilds the per-build state from the surface: clears the sets, adds surface triangles not
    /// yet in the mesh, counts each added face, finds the cavity edges, and fills both node sets.
    /// </summary>
    public void InitializeFacets(dense2D<T1> surface)
    {
        dense2D<T1> facets = new dense2D<T1>();
        DynamicPredicates<T1> triangle;
        uint column, side, index;
        Edge<T1> edge;
        dense2D<T1> adjacency = new dense2D<T1>();
        HashSet<DynamicPredicates<T1>> activeFacets;
        dense1D<T1> found = new dense1D<T1>();
        triangle = new DynamicPredicates<T1>();
        dynamic missing = uint.MaxValue;
        uint vertexCount = System.Convert.ToUInt32((object)DynamicPredicates<T1>.VertexCount2.Three);

        // A new dictionary each call, sharing facetComparer.
        facetCounts = new Dictionary<DynamicPredicates<T1>, T1>(facetComparer);
        cavityEdges.Clear();
        PendingNodes.Clear();
        BoundaryNodes.Clear();
        facetCounts.Clear();

        for (index = (uint)(0); index < surface.cols(); ++index)
        {
            uint position = (uint)(0);
            triangle = new DynamicPredicates<T1>(surface.data_col(index), surface);
            // Only triangles that is_in_mesh reports absent are added; position and found are
            // filled by that call.
            if (!Mesh.is_in_mesh(triangle, ref position, found))
            {
                Mesh.get_added_elements().add(triangle);
            }
        }
        activeFacets = Mesh.get_added_elements().GetFaces();
        foreach (DynamicPredicates<T1> active in activeFacets)
        {
            // Each added face starts at 2, so IsClosedLoop and IsBoundaryColumn accept it until a
            // column having that face is cleared.
            dynamic initialCount = (uint)(2);
            facetCounts.Add(active, initialCount);
            facetComparer.Count++;
            // When Grow reports true, every pair is copied out and added back, so each key is
            // stored again after the comparer has grown.
            if (facetComparer.Grow())
            {
                var copy = new Dictionary<DynamicPredicates<T1>, T1>(facetCounts);
                facetCounts.Clear();
                foreach (var pair in copy)
                {
                    facetCounts.Add(pair.Key, pair.Value);
                }
            }
        }
        // facets becomes a matrix with one triangle column per added face.
        DynamicMeshOps.ReserveFromNodeGroups<T0, T1>(activeFacets, facets);

        Domain.CountElementsOfType<T1>(facets, element_type.CM2_FACET3, true, adjacency);
        for (column = (uint)(0); column < facets.cols(); ++column)
        {
            uint start = facets.data_col(column);
            for (side = (uint)(0); side < vertexCount; ++side)
            {
                // A side whose adjacency entry equals missing is taken as having no neighboring
                // triangle; its edge goes into cavityEdges and both its nodes into PendingNodes,
                // with repeats absorbed by the sets.
                if (adjacency.functorMethod(side, column) == missing)
                {
                    edge = new Edge<T1>();
                    DynamicPredicates<T1>.WriteTriangleIndices(side, start, facets, (uint)(0), edge.nodes());
                    cavityEdges.Add(edge);
                    PendingNodes.Add(edge.GetNode((uint)(0)));
                    PendingNodes.Add(edge.GetNode((uint)(1)));
                }
            }
        }
        // facets is cleared before each reuse so earlier columns are not written again.
        facets.clear();
        DynamicMeshOps.ReserveFromNodeGroups<T0, T1>(Mesh.get_removed_elements().GetFaces(), facets);
        DynamicMeshOps.WriteColumnsTo<T1>(facets, DynamicAlgorithms.HashSetBuilder.Wrap(BoundaryNodes), new DynamicPredicates<T1>());
        facets.clear();
        DynamicMeshOps.ReserveFromNodeSets<T0, T1>(Mesh.get_removed_elements().GetHardNodes(), facets);
        DynamicMeshOps.WriteColumnsTo<T1>(facets, DynamicAlgorithms.HashSetBuilder.Wrap(BoundaryNodes), new Edge<T1>());
        // BoundaryNodes now holds the nodes of the removed set's faces, those of its hard nodes,
        // and its exported set indices.
        Mesh.get_removed_elements().ExportSetIndices(DynamicAlgorithms.HashSetBuilder.Wrap(BoundaryNodes));
    }

    /// <summary>
    /// Clears a bunch of item sets
    /// </summary>
    public void ResetState()
    {
        facetCounts.Clear();
        cavityEdges.Clear();
        PendingNodes.Clear();
        BoundaryNodes.Clear();
        Output.ResetSets();
    }

    /// <summary>
    /// Refills seeds with the columns get_node_shell reports around each pending node and each
    /// boundary node.
    /// </summary>
    public void FillSeedSet(HashSet<object> seeds)
    {
        dense1D<T1> found = new dense1D<T1>();
        bool flag = false;
        seeds.Clear();
        foreach (dynamic node in PendingNodes)
        {
            Mesh.get_node_shell(Convert.ToUInt32(node), found, ref flag);
            Domain.VisitDenseRange<T1>(found.begin(), found.end(), found, DynamicAlgorithms.HashSetBuilder.Wrap(seeds));
        }
        foreach (dynamic node in BoundaryNodes)
        {
            Mesh.get_node_shell(Convert.ToUInt32(node), found, ref flag);
            Domain.VisitDenseRange<T1>(found.begin(), found.end(), found, DynamicAlgorithms.HashSetBuilder.Wrap(seeds));
        }
    }

    /// <summary>
    /// Before any clearing, collects the unconstrained surface edges of the cleared region, then
    /// clears the open columns around each edge with no boundary node and not both nodes pending,
    /// if IsClosedLoop accepts them. No cost test is made. Edges exposed by this round wait for the
    /// next call, which BuildContourMesh makes. Returns the number of columns cleared.
    /// </summary>
    public uint ApplyFirstPass(List<bool> open)
    {
        Edge<T1> edge;
        dense1D<T1> loop;
        uint count;
        List<Edge<T1>> edges = new List<Edge<T1>>();

        loop = new dense1D<T1>();
        dense1D<T1> rest = new dense1D<T1>();

        edge = new Edge<T1>();
        count = (uint)(0);

        CollectBoundaryEdges(open, edges);
        foreach (Edge<T1> candidate in edges)
        {
            edge = new Edge<T1>();
            edge = candidate;
            // On an unsigned count, <= 0 means exactly zero boundary nodes.
            if (CountBoundaryNodes(edge.nodes()) <= (uint)(0) && CountPendingNodes(edge.nodes()) != (uint)(2))
            {
                // loop receives the open columns around the edge, sorted, as IsClosedLoop and
                // ClearLoopColumns expect.
                SplitEdgeNodes(edge, open, loop, rest);
                if (IsClosedLoop(loop)) { count += ClearLoopColumns(loop, open); }
            }
        }
        return count;
    }

    /// <summary>
    /// Like ApplyFirstPass but with no node filter on the edges, and a loop is cleared only when
    /// ComputeLoopCost is negative.
    /// </summary>
    public uint ApplySecondPass(List<bool> open)
    {
        dense1D<T1> loop;
        Edge<T1> edge;
        uint count;
        List<Edge<T1>> edges = new List<Edge<T1>>();

        loop = new dense1D<T1>();
        dense1D<T1> rest = new dense1D<T1>();

        edge = new Edge<T1>();
        count = (uint)(0);

        CollectBoundaryEdges(open, edges);
        foreach (Edge<T1> candidate in edges)
        {
            edge = new Edge<T1>();
            edge = candidate;
            SplitEdgeNodes(edge, open, loop, rest);
            if (IsClosedLoop(loop) && ComputeLoopCost(loop, open) < (double)(0)) { count += ClearLoopColumns(loop, open); }
        }
        return count;
    }

    /// <summary>
    /// Works per surface facet. For each choice of one facet edge to skip, it joins the open shells
    /// of the other unconstrained edges into one loop and clears it on the first choice that passes
    /// IsClosedLoop with negative cost.
    /// </summary>
    public uint ApplyThirdPass(List<bool> open)
    {
        dense1D<T1> loop;
        uint vertex;
        dense1D<T1> kept;
        Edge<T1> edge;
        uint skipped;
        DynamicPredicates<T1> facet;
        uint count;
        List<DynamicPredicates<T1>> facets = new List<DynamicPredicates<T1>>();

        loop = new dense1D<T1>();
        kept = new dense1D<T1>();
        dense1D<T1> rest = new dense1D<T1>();

        facet = new DynamicPredicates<T1>();
        edge = new Edge<T1>();
        count = (uint)(0);
        uint vertexCount = System.Convert.ToUInt32((object)DynamicPredicates<T1>.VertexCount2.Three);

        CollectBoundaryFacets(open, facets);
        foreach (DynamicPredicates<T1> candidate in facets)
        {
            facet = new DynamicPredicates<T1>();
            facet = candidate;
            for (skipped = (uint)(0); skipped < (uint)(3); ++skipped)
            {
                loop.clear();
                for (vertex = (uint)(0); vertex < vertexCount; ++vertex)
                {
                    edge = new Edge<T1>();
                    facet.FillBoundary(vertex, edge);
                    if (vertex != skipped && !Mesh.is_constrained(edge))
                    {
                        SplitEdgeNodes(edge, open, kept, rest);
                        DenseAlgorithms.AppendEach<T1>(kept.begin(), kept.end(), kept, loop.begin(), loop);
                    }
                }
                // Sorting, RemoveConsecutive and resize drop columns found in both edges' shells,
                // leaving the sorted, unique list ContainsSorted needs.
                DenseAlgorithms.SortRange<T1>(loop.begin(), loop.end(), loop);
                loop.resize(DenseAlgorithms.RemoveConsecutive<T1>(loop.begin(), loop.end(), loop) - loop.begin());
                if (IsClosedLoop(loop) && ComputeLoopCost(loop, open) < (double)(0))
                {
                    count += ClearLoopColumns(loop, open);
                    // At most one loop is cleared per facet on each call.
                    break;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Accepts loop (sorted columns) only if none of its columns' tracked faces lies between two
    /// loop columns and each such face still has a count above 1. It stops at the first failure;
    /// untracked faces are ignored and an empty loop returns true. For example, loop {4, 9} fails
    /// if column 4 has a tracked face whose neighbor is 9.
    /// </summary>
    public bool IsClosedLoop(dense1D<T1> loop)
    {
        bool closed;
        uint side;
        DynamicPredicates<T1> facet;
        uint position;
        uint start = (uint)(0);
        facet = new DynamicPredicates<T1>();
        closed = true;

        uint sideCount = System.Convert.ToUInt32((object)TetrahedronElement<T1>.SideCount.Four);
        for (position = loop.begin(); closed && position != loop.end(); ++position)
        {
            dynamic entry = loop.getAt(position);
            uint column = entry;
            start = ElementData.data_col(column);
            for (side = (uint)(0); closed && side < sideCount; ++side)
            {
                facet = new DynamicPredicates<T1>();
                TetrahedronElement<T1>.CopyFaceIndices(side, start, ElementData, (uint)(0), facet.nodes());
                if (facetCounts.ContainsKey(facet))
                {
                    dynamic neighbor = neighbors.functorMethod(side, column);
                    if (DenseAlgorithms.ContainsSorted(loop.begin(), loop.end(), loop, neighbor)) { closed = false; }
                    else
                    {
                        dynamic zero = (uint)(0);
                        T1 facetCount = zero;
                        facetCounts.TryGetValue(facet, out facetCount);
                        dynamic current = facetCount;
                        // Count 2 passes; once a column having this face has been cleared the
                        // count is 1 and the loop fails.
                        closed = current > 1;
                    }
                }
            }
        }
        return closed;
    }

    /// <summary>
    /// True unless one of the column's tracked faces that has a neighbor has a count of 1 or less;
    /// untracked faces and sides without a neighbor do not affect it.
    /// </summary>
    public bool IsBoundaryColumn(uint column)
    {
        uint side;
        DynamicPredicates<T1> facet;
        uint start = ElementData.data_col(column);
        facet = new DynamicPredicates<T1>();
        bool boundary = true;

        uint sideCount = System.Convert.ToUInt32((object)TetrahedronElement<T1>.SideCount.Four);
        dynamic missing = uint.MaxValue;
        for (side = (uint)(0); boundary && side < sideCount; ++side)
        {
            dynamic adjacent = neighbors.functorMethod(side, column);
            uint neighbor = adjacent;
            if (neighbor != missing)
            {
                facet = new DynamicPredicates<T1>();
                TetrahedronElement<T1>.CopyFaceIndices(side, start, ElementData, (uint)(0), facet.nodes());
                if (facetCounts.ContainsKey(facet))
                {
                    dynamic zero = (uint)(0);
                    T1 facetCount = zero;
                    facetCounts.TryGetValue(facet, out facetCount);
                    dynamic current = facetCount;
                    boundary = current > 1;
                }
            }
        }
        return boundary;
    }

    /// <summary>
    /// Compares a weighted sum over the edges of loop's outer faces before and after clearing loop.
    /// Each face of a loop column whose neighbor is outside loop adds its three edges; this
    /// includes sides with no neighbor, since uint.MaxValue is not in loop. ChainEdges then removes
    /// repeats. A negative result means clearing would lower the sum; no outer faces gives 0.
    /// </summary>
    public double ComputeLoopCost(dense1D<T1> loop, List<bool> open)
    {
        Edge<T1> edge;
        List<Edge<T1>> edges;
        uint index;
        double cost;
        uint side, position, vertex;
        DynamicPredicates<T1> facet;
        uint start = (uint)(0);

        uint sideCount = System.Convert.ToUInt32((object)TetrahedronElement<T1>.SideCount.Four);
        uint vertexCount = System.Convert.ToUInt32((object)DynamicPredicates<T1>.VertexCount2.Three);

        edges = new List<Edge<T1>>();
        index = (uint)(0);
        facet = new DynamicPredicates<T1>();
        edge = new Edge<T1>();
        cost = (double)(0);
        for (position = loop.begin(); position != loop.end(); ++position)
        {
            dynamic entry = loop.getAt(position);
            uint column = entry;
            start = ElementData.data_col(column);
            for (side = (uint)(0); side < sideCount; ++side)
            {
                dynamic neighbor = neighbors.functorMethod(side, column);
                if (!DenseAlgorithms.ContainsSorted(loop.begin(), loop.end(), loop, neighbor))
                {
                    facet = new DynamicPredicates<T1>();
                    TetrahedronElement<T1>.CopyFaceIndices(side, start, ElementData, (uint)(0), facet.nodes());
                    for (vertex = (uint)(0); vertex < vertexCount; ++vertex)
                    {
                        edge = new Edge<T1>();
                        facet.FillBoundary(vertex, edge);
                        edges.Add(edge);
                    }
                }
            }
        }
        if (edges.Count == (uint)(0)) { return (double)(0); }
        ChainEdges(edges);
        index = (uint)(0);

        // The two weights sum to 1, so the factor scaling length runs from about 0.2 at weight 0
        // to 1 at weight 1; weight 0.5 gives 0.6.
        const double baseWeight = 0.19999999999999996;
        const double scaledWeight = 0.8;
        double weight = 0;
        double length = 0;
        for (; (ulong)(index) < (ulong)(edges.Count); ++index)
        {
            edge = edges[(int)index];
            // Each edge's term is subtracted with nothing excluded (the present state), then added
            // back with loop treated as cleared; weight and length are overwritten by every call.
            ComputeEdgeWeight(edge, open, new dense1D<T1>(), ref weight, ref length);
            cost -= length * (baseWeight + (scaledWeight * weight));
            ComputeEdgeWeight(edge, open, loop, ref weight, ref length);
            cost += length * (baseWeight + (scaledWeight * weight));
        }
        return cost;
    }

    /// <summary>
    /// Length of the edge, and how sharply the region's boundary bends along it: of the columns
    /// around the edge, those still open and not in loop are inside, and weight is 0 when they
    /// fill half of the shell, as on a flat boundary, rising to 1 as they fill all of it or none.
    /// loop must be sorted.
    /// </summary>
    private void ComputeEdgeWeight(Edge<T1> edge, List<bool> open, dense1D<T1> loop, ref double weight, ref double length)
    {
        dense1D<T1> shell = new dense1D<T1>();
        bool closed = false;
        uint inside = (uint)(0);
        length = edge.ComputeNormSquared<T0>(grid);
        Mesh.GetShellNeighbors(edge, shell, ref closed, uint.MaxValue);
        for (uint position = shell.begin(); position != shell.end(); ++position)
        {
            dynamic entry = shell.getAt(position);
            uint column = entry;
            // Shell entries not below open.Count, such as uint.MaxValue, are never counted as
            // inside.
            if (column < (uint)(open.Count) && open[(int)column] && !DenseAlgorithms.ContainsSorted(loop.begin(), loop.end(), loop, entry)) { ++inside; }
        }
        // Example: a shell of 6 columns with 3 inside gives |6/6 - 1| = 0; with 0 or 6 inside it
        // gives 1; with 2 inside, |4/6 - 1| is about 0.33. An empty shell gives 0.
        weight = shell.empty() ? (double)(0) : Math.Abs(2.0 * inside / shell.GetRowCount() - 1.0);
    }

    /// <summary>
    /// Clears an open column: lowers the count of each of its tracked faces by one, then marks it
    /// closed. For a column already closed it returns false and changes nothing, so counts are
    /// never lowered twice for one column, and callers count only true results.
    /// </summary>
    public bool ClearColumnMark(uint column, List<bool> open)
    {
        DynamicPredicates<T1> facet;
        uint side;
        uint start = ElementData.data_col(column);
        facet = new DynamicPredicates<T1>();

        uint sideCount = System.Convert.ToUInt32((object)TetrahedronElement<T1>.SideCount.Four);
        if (!open[(int)column]) { return false; }
        for (side = (uint)(0); side < sideCount; ++side)
        {
            facet = new DynamicPredicates<T1>();
            TetrahedronElement<T1>.CopyFaceIndices(side, start, ElementData, (uint)(0), facet.nodes());
            if (facetCounts.ContainsKey(facet))
            {
                dynamic zero = (uint)(0);
                T1 facetCount = zero;
                facetCounts.TryGetValue(facet, out facetCount);
                dynamic current = facetCount;
                facetCounts[facet] = current - 1;
            }
        }
        open[(int)column] = false;
        return true;
    }

    /// <summary>
    /// Returns how many loop columns were actually cleared; columns already closed add nothing.
    /// </summary>
    public uint ClearLoopColumns(dense1D<T1> loop, List<bool> open)
    {
        uint column, count = (uint)(0);
        for (uint position = loop.begin(); position != loop.end(); ++position)
        {
            dynamic entry = loop.getAt(position);
            column = entry;
            if (ClearColumnMark(column, open)) { ++count; }
        }
        return count;
    }

    /// <summary>
    /// Moves the gathered faces into the mesh's added set, then empties Output.
    /// </summary>
    public void FinalizeResult()
    {
        Mesh.get_added_elements().MergeFrom2(Output);
        Output.ResetSets();
    }

    /// <summary>
    /// Takes the columns around edge from GetShellNeighbors and splits them: open columns stay in
    /// kept and closed ones go to removed, both sorted on return.
    /// </summary>
    public void SplitEdgeNodes(Edge<T1> edge, List<bool> open, dense1D<T1> kept, dense1D<T1> removed)
    {
        uint position = (uint)(0);
        uint write = (uint)(0);

        uint column;
        dynamic entry, keptValue, removedValue;
        bool shell = false;

        removed.clear();
        Mesh.GetShellNeighbors(edge, kept, ref shell, uint.MaxValue);

        position = write = kept.begin();
        for (; position != kept.end(); ++position)
        {
            entry = kept.getAt(position);
            column = entry;

            if (open[(int)column])
            {
                keptValue = column; kept.insert(write, keptValue);
                ++write;
            }
            else
            {
                removedValue = column; removed.push_back(removedValue);
            }
        }
        // kept is cut to the open columns written from its front.
        kept.resize(write - kept.begin());
        DenseAlgorithms.SortRange<T1>(kept.begin(), kept.end(), kept);
        DenseAlgorithms.SortRange<T1>(removed.begin(), removed.end(), removed);
    }

    /// <summary>
    /// Lists each unconstrained face between a cleared column and an open neighbor, the same test
    /// BuildContourMesh uses for Output; the list is cleared first.
    /// </summary>
    public void CollectBoundaryFacets(List<bool> open, List<DynamicPredicates<T1>> facets)
    {
        uint column, side;
        DynamicPredicates<T1> facet;
        uint neighbor, start;
        uint columnCount = ElementData.cols();
        start = (uint)(0);
        facet = new DynamicPredicates<T1>();
        neighbor = (uint)(0);

        uint sideCount = System.Convert.ToUInt32((object)TetrahedronElement<T1>.SideCount.Four);
        facets.Clear();
        for (column = (uint)(0); column < columnCount; ++column)
        {
            if (!open[(int)column])
            {
                start = ElementData.data_col(column);
                for (side = (uint)(0); side < sideCount; ++side)
                {
                    dynamic adjacent = neighbors.functorMethod(side, column);
                    neighbor = adjacent;
                    if (neighbor != uint.MaxValue && open[(int)neighbor])
                    {
                        facet = new DynamicPredicates<T1>();
                        TetrahedronElement<T1>.CopyFaceIndices(side, start, ElementData, (uint)(0), facet.nodes());
                        if (!Mesh.is_constrained(facet)) { facets.Add(facet); }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The unconstrained edges of those faces, passed through ChainEdges so an edge shared by
    /// neighboring faces is listed once.
    /// </summary>
    public void CollectBoundaryEdges(List<bool> open, List<Edge<T1>> edges)
    {
        Edge<T1> edge;
        uint vertex;
        DynamicPredicates<T1> facet;
        List<DynamicPredicates<T1>> facets = new List<DynamicPredicates<T1>>();
        facet = new DynamicPredicates<T1>();
        edge = new Edge<T1>();

        uint vertexCount = System.Convert.ToUInt32((object)DynamicPredicates<T1>.VertexCount2.Three);
        edges.Clear();
        CollectBoundaryFacets(open, facets);
        foreach (DynamicPredicates<T1> candidate in facets)
        {
            facet = new DynamicPredicates<T1>();
            facet = candidate;
            for (vertex = (uint)(0); vertex < vertexCount; ++vertex)
            {
                edge = new Edge<T1>();
                facet.FillBoundary(vertex, edge);
                if (!Mesh.is_constrained(edge)) { edges.Add(edge); }
            }
        }
        ChainEdges(edges);
    }

    /// <summary>
    /// small function to sort edges into ascending order
    /// </summary>
    /// <param name="edges">vector of edges</param>
    public void ChainEdges(List<Edge<T1>> edges)
    {
        List<Tuple<uint, uint>> pairs;
        uint index, position, pairIndex;
        uint total = (uint)(edges.Count);
        index = (uint)(0);
        pairIndex = (uint)(0);
        pairs = new List<Tuple<uint, uint>>();
        pairs.Capacity = (int)total;
        position = (uint)(0);
        // Each edge becomes a pair with the smaller node first, so (5,2) and (2,5) both give (2,5)
        // and can be matched as duplicates after sorting.
        for (index = (uint)(0); index < total; ++index)
        {
            if ((dynamic)edges[(int)position].GetNode((uint)(0)) < edges[(int)position].GetNode((uint)(1))) { pairs.Add(new Tuple<uint, uint>((dynamic)edges[(int)position].GetNode((uint)(0)), (dynamic)edges[(int)position].GetNode((uint)(1)))); }
            else { pairs.Add(new Tuple<uint, uint>((dynamic)edges[(int)position].GetNode((uint)(1)), (dynamic)edges[(int)position].GetNode((uint)(0)))); }
            ++position;
        }
        pairs.Sort(new TupleComparer());
        // After the sort, the pair list is trimmed at the position returned for its range.
        int unique = (int)Domain.RemoveDuplicatePairs((uint)(0), (uint)(pairs.Count), pairs);
        pairs.RemoveRange(unique, pairs.Count - unique);
        edges.Clear();
        total = (uint)(pairs.Count);
        pairIndex = (uint)(0);
        for (index = (uint)(0); index < total; ++index)
        {
            // edges is rebuilt from the remaining pairs, so its earlier order and orientation are
            // lost; each rebuilt edge has its smaller node first.
            edges.Add(new Edge<T1>(System.Convert.ToUInt32(pairs[(int)pairIndex].Item1), System.Convert.ToUInt32(pairs[(int)pairIndex].Item2)));
            ++pairIndex;
        }
    }
}
