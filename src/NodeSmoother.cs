using System;
using devDept.Meshing;

/**
* Internal use only!
*/
internal sealed partial class NodeSmoother<TNode, TFace> where TNode : new() where TFace : new() {
    public ConstraintRecoveryMesh<TNode, TFace> Mesh;
    public readonly FreeColumnMatrix<TNode> Nodes;
    public ResizableVector<TNode> Elements;
    private bool createShells;
    private BoundaryTracker<TFace> nC;
    public readonly bool UsesNormals;
    public readonly bool UsesSurfaceConstraint;
    public bool HasSnapshot;
    public bool IsFrozen;
    public CachedLocator<TNode, TFace> Neighborhood;
    public UniqueVector<TFace> ShellIndex = new UniqueVector<TFace>();
    public dense1D<TFace> SnapshotFirst = new dense1D<TFace>();
    public dense1D<TFace> SnapshotSecond = new dense1D<TFace>();
    public dense2D<TFace> NodeCoordinates = new dense2D<TFace>();
    public dense1D<TNode> NodeWeights = new dense1D<TNode>();
    public dense1D<TNode> NeighborIndices = new dense1D<TNode>();
    public dense2D<TFace> EdgeTable = new dense2D<TFace>();
    public dense1D<TFace> EdgeWeights = new dense1D<TFace>();

    public NodeSmoother(ConstraintRecoveryMesh<TNode, TFace> m_ex_base, bool surfaces, bool volumes, bool createShells_ = true) {
        Mesh = m_ex_base;
        Nodes = m_ex_base.get_grid();
        Elements = m_ex_base.get_weights();
        createShells = createShells_;
        nC = new BoundaryTracker<TFace>(0.707, 2.0, new SegmentSampler(3));
        UsesNormals = surfaces;
        UsesSurfaceConstraint = volumes && surfaces;
        HasSnapshot = false;
        IsFrozen = false;
        NodeCoordinates = new dense2D<TFace>();
        Neighborhood = new CachedLocator<TNode, TFace>(Nodes, Elements);

        NodeCoordinates.reserve(Convert.ToUInt32(TetrahedronElement<TFace>.SideCount.Tetrahedron), 128, 1);
        NodeWeights.reserve(128, 1);
        EdgeTable.reserve(2, 128, 1);
        EdgeWeights.reserve(128, 1);
    }

    /**
    * Calculates for a range of nodes the maximum relocation factor.
    * The return value is a factor greater or equal 1.
    */
    public double ComputeMaxDisplacement(uint n, uint num, dense1D<TFace> LNodes, double node_offset) {
        double f;
        dense1D<TFace> resi = new dense1D<TFace>();
        // The factor starts at 1 so the result is never below 1, including for an empty range.
        double factor = 1;

        resi.reserve(64, 1);

        // The loop stops when n equals num, so num is exclusive and must not be less than n.
        for (; n != num; n++) {
            dynamic node = LNodes.getAt(n);

            GetFaceShells(node, resi);

            f = this.smooth_node(node, node_offset, resi);

            factor = Math.Max(factor, f);
        }

        return factor;
    }

    /**
    * Relocates a node based on its connected nodes and restores it
    * when the boundary check does not allow the new position.
    */
    public double smooth_node(uint n, double node_offset, dense1D<TFace> LNodes) {
        uint L = LNodes.GetRowCount();
        double factor;
        BitColumnCursor<TNode, TFace> feParam = Mesh.GetInsertedIndices();
        vector_fixed<TNode> normal0;
        MutableScalar offset0;
        bool allowedNodeCorrection = !feParam.empty();
        vector_fixed<TNode> normal_ = new vector_fixed<TNode>(3);
        MutableScalar bds_offset = new MutableScalar();

        // A node with no connected nodes is not moved and reports the neutral factor 1.
        if (L == 0)
            return 1;

        NodeCoordinates.clear();
        NodeWeights.clear();
        NeighborIndices.clear();
        EdgeTable.clear();
        EdgeWeights.clear();

        // Every scratch buffer is sized from the neighbour count L; if any reservation fails the
        // node is left untouched and 0 is returned, which callers can tell apart from the 1 of an
        // empty shell.
        if (!NodeCoordinates.reserve(Convert.ToUInt32(TetrahedronElement<TFace>.SideCount.Tetrahedron), L, 1)
            || !NodeWeights.reserve(Convert.ToUInt32(L), 1)
            || !NeighborIndices.reserve(Convert.ToUInt32(L), 1)
            || !EdgeTable.reserve(2, 3 * (L / 2), 1)
            || !EdgeWeights.reserve(Convert.ToUInt32(3 * (L / 2)), 1))
            return 0;

        Mesh.PushBack(LNodes, NodeCoordinates);

        // Without normals, and likewise when frozen, the caller's offset is ignored and 1.0 is
        // used.
        if (!UsesNormals)
            node_offset = 1.0;

        if (IsFrozen)
            node_offset = 1.0;

        factor = ComputeRelocation(n, node_offset, LNodes, ref normal_, ref bds_offset, NeighborIndices);

        // Coordinates and values are written only when the relocation factor exceeds 1; otherwise
        // the mesh is not changed.
        if (factor > 1) {
            normal0 = new vector_fixed<TNode>(3);
            offset0 = new MutableScalar(0.0);

            // normal0 is filled with the current coordinates before the new position is written,
            // so the undo step below can put them back.
            Mesh.SetCoordinates(n, normal0);
            Mesh.GetCoordinates(n, normal_);

            if (UsesNormals) {
                Mesh.GetValue(n, offset0);
                Mesh.SetValue(n, bds_offset);
            }

            Mesh.CopyNonZeroValues(LNodes, NeighborIndices);

            // The boundary check runs only when the mesh has inserted indices; with none, every
            // move is kept.
            if (allowedNodeCorrection && !nC.IsCoveredAt<TNode>(n, Elements, feParam)) {
                /* Undo step - restore old node coordinates */
                Mesh.GetCoordinates(n, normal0);

                if (UsesNormals)
                    Mesh.SetValue(n, offset0);

                Mesh.FindMinimumOverRange(LNodes.begin(), LNodes.end(), LNodes);

                // After an undo the factor is reset to 1 so the rejected move is not counted by
                // the caller.
                factor = 1;
            }
        }

        return factor;
    }

    /**
    * Looks for a better place for node n: the mean of the other nodes of its shell elements
    * (NodeCoordinates), reached by node_offset times a step of 1, 1/2, 1/4 or 1/8 of the way. The
    * first step after which every shell element beats the shell's worst quality is returned in
    * position, with the metric value there in value and the shell qualities in qualities; the
    * result is the ratio of the new worst quality to the old one (1 plus their difference when the
    * old one is not positive). The node is put back where it was, and 1 is returned when no step
    * improves.
    */
    private double ComputeRelocation(uint n, double node_offset, dense1D<TFace> LNodes, ref vector_fixed<TNode> position, ref MutableScalar value, dense1D<TNode> qualities) {
        uint dimension = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
        vector_fixed<TNode> original = new vector_fixed<TNode>(dimension);
        double[] target = new double[dimension];
        uint count = 0;
        double worst = Mesh.AccumulateExtremum(LNodes.begin(), LNodes.end(), LNodes);

        Mesh.SetCoordinates(n, original);
        for (uint k = NodeCoordinates.begin(); k != NodeCoordinates.end(); k++) {
            uint node = (dynamic)NodeCoordinates.getAt(k);
            if (node == n)
                continue;
            vector_fixed<TNode> point = Mesh.coordinates(node);
            for (uint d = 0; d < dimension; d++)
                target[d] += Convert.ToDouble((object)point[d]);
            count++;
        }
        if (count == 0)
            return 1;

        vector_fixed<TNode> goal = new vector_fixed<TNode>(dimension);
        for (uint d = 0; d < dimension; d++)
            goal[d] = (dynamic)(target[d] / count);
        // The metric along the way is interpolated inside the shell when the goal can be located
        // there; otherwise the node keeps its value.
        Neighborhood.Initialize(n, NodeCoordinates);
        bool located = Neighborhood.TryLocate(goal);

        for (double fraction = node_offset; fraction > 0.1 * node_offset; fraction *= 0.5) {
            for (uint d = 0; d < dimension; d++)
                position[d] = (dynamic)((dynamic)original[d] + fraction * ((dynamic)goal[d] - original[d]));
            if (!(located && Neighborhood.TryStep(fraction, value)))
                Mesh.GetValue(n, value);

            Mesh.GetCoordinates(n, position);
            bool better = Mesh.FillVectorValues(LNodes, qualities, worst);
            Mesh.GetCoordinates(n, original);
            if (better) {
                double least = double.MaxValue;
                for (uint k = qualities.begin(); k != qualities.end(); k++)
                    least = Math.Min(least, (dynamic)qualities.getAt(k));
                // An inverted shell has no ratio; its gain in quality is added to 1 instead.
                return worst > 0 ? least / worst : 1 + (least - worst);
            }
        }
        return 1;
    }

    /**
    * Stores node shells for the given nodes.
    */
    public void TakeSnapshot(dense1D<TFace> ns, uint count) {
        // Any earlier snapshot is discarded first, so only the latest set of nodes can be looked
        // up.
        ShellIndex.ClearAll();
        DenseAlgorithms.AppendEach<TFace>(ns.begin(), ns.end(), ns, ShellIndex.begin(), ShellIndex);
        Mesh.BuildPathSums(ShellIndex, count, SnapshotFirst, SnapshotSecond);

        HasSnapshot = true;
    }

    /**
    * Removes stored node shells.
    */
    public void ClearSnapshot() {
        ShellIndex.ClearAll();
        SnapshotFirst.clear();
        SnapshotSecond.clear();
        HasSnapshot = false;
    }

    /**
    * Gets all connected nodes for a node
    */
    public void FillNodeShell(uint n, dense1D<TFace> LNodes) {
        LNodes.clear();

        // With a snapshot, shells come from stored ranges: entries rStart up to rEnd of
        // SnapshotSecond belong to position found in ShellIndex.
        if (HasSnapshot) {
            dynamic key = n;
            uint found = ShellIndex.index(key);

            // A node missing from the snapshot gets an empty shell, not a live lookup.
            if (found == uint.MaxValue)
                return;

            dynamic rStart = SnapshotFirst.getAt(found);
            dynamic rEnd = SnapshotFirst.getAt(found + 1);

            DenseAlgorithms.AppendEach(SnapshotSecond.begin() + rStart, SnapshotSecond.begin() + rEnd, SnapshotSecond, LNodes.begin(), LNodes);
        } else {
            bool shellsOK = false;
            Mesh.get_node_shell(n, LNodes, ref shellsOK, uint.MaxValue);

            // On a failed live lookup the list is cleared so callers see an empty shell rather
            // than a partial one.
            if (shellsOK == false) {
                LNodes.clear();
                return;
            }
        }
    }

    private void GetFaceShells(uint n, dense1D<TFace> LNodes) {
        NodeSmoother<TNode, TFace> self = this;
        self.FillNodeShell(n, LNodes);
    }
}
