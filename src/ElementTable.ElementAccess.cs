internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new() {
    /// <summary>
    /// Passes 0 as the second argument to the two-argument overload. Because the argument is
    /// dynamic, the overload is chosen at run time.
    /// </summary>
    public bool is_valid_elfe(dynamic a) {
        int i = 0;
        return this.is_valid_elfe(a, i);
    }

    /// <summary>
    /// Gives the same Connectivity.data_col(a) value that GetRowRange writes to i for row a.
    /// </summary>
    public uint get_nodes(uint a) {
        return Connectivity.data_col(a);
    }

    /// <summary>
    /// Both ref outputs come from the same row a: i from Connectivity and j from Buffer.
    /// </summary>
    public void GetRowRange(uint a, ref uint i, ref uint j) {
        i = Connectivity.data_col(a);
        j = Buffer.data_col(a);
    }

    /// <summary>
    /// Copies the four Connectivity entries starting at data_col(a) into j, starting at offset i.
    /// For example, if data_col(a) is 8, the source range runs from 8 to 12. AssignFixed's return
    /// value is passed back as is.
    /// </summary>
    public uint CollectRow(uint a, uint i, devDept.Meshing.vector_fixed<T1> j) {
        return DenseAlgorithms.AssignFixed<T1>(Connectivity.data_col(a), Connectivity.data_col(a) + 4u, Connectivity, i, j);
    }

    /// <summary>
    /// Hands Connectivity, a, i, j and Metric to PartitionNodes and returns its result unchanged.
    /// </summary>
    public uint ScatterDense(devDept.Meshing.dense1D<T1> a, uint i, devDept.Meshing.dense1D<T1> j) {
        return DynamicMeshOps.PartitionNodes<T1>(this.Connectivity, a, i, j, this.Metric);
    }

    /// <summary>
    /// Follows the same pattern as ScatterDense, but values go to a FilteredCollector through
    /// CollectValues.
    /// </summary>
    public uint ScatterWithFunction(devDept.Meshing.dense1D<T1> a, uint i, DynamicAlgorithms.FilteredCollector<T1> j) {
        return DynamicMeshOps.CollectValues<T1>(this.Connectivity, a, i, j, this.Metric);
    }

    /// <summary>
    /// The collector sees only the columns that ListActiveColumns reports, and walks them from
    /// index 0.
    /// </summary>
    public uint ForEachRow(DynamicAlgorithms.FilteredCollector<T1> a) {
        devDept.Meshing.dense1D<uint> i = new devDept.Meshing.dense1D<uint>(this.Connectivity.ListActiveColumns());
        return DynamicMeshOps.CollectIndexedValues<T1>(this.Connectivity, i, (global::System.UInt32)0U, a, this.Metric);
    }

    /// <summary>
    /// Fills the new element's Nodes from row a at offset 0 through CollectRow, and drops
    /// CollectRow's count.
    /// </summary>
    public TetrahedronElement<T1> GetRow(uint a) {
        TetrahedronElement<T1> i = new TetrahedronElement<T1>();
        this.CollectRow(a, (global::System.UInt32)0U, i.Nodes);
        return i;
    }

    public bool PushBack(devDept.Meshing.dense1D<T1> a, devDept.Meshing.dense2D<T1> i) {
        return MatrixKernels.push_back<T1, T1>((devDept.Meshing.dense2D<T1>)this.Connectivity, (devDept.Meshing.dense1D<T1>)a, (devDept.Meshing.dense2D<T1>)i);
    }

    /// <summary>
    /// Buffer is read at (i, a), the reverse of the parameter order. The dynamic result is
    /// converted to uint when it is assigned.
    /// </summary>
    public uint neighbor(uint a, uint i) {
        dynamic j = (object)this.Buffer.functorMethod(i, a);
        uint m = j;
        return m;
    }

    /// <summary>
    /// Writes j at Buffer position (i, a), the same reversed order that neighbor reads.
    /// </summary>
    public void set_neighbor(uint a, uint i, uint j) {
        dynamic m = (object)j;
        this.Buffer.insertAt(i, a, m);
    }

    /// <summary>
    /// Counts the flags across the full Flags range that equal removed_marker(), so the result is
    /// the number of removed entries.
    /// </summary>
    public uint CountColoredNodes() {
        uint a = DenseAlgorithms.CountEqual(this.Flags.begin(), this.Flags.end(), this.Flags, ElementTable<T0, T1>.removed_marker());
        return a;
    }

    public bool is_colored_elfe(uint a) {
        if (a < this.Flags.GetRowCount()) {
            dynamic i = this.Flags.getAt(a);
            if (i > ElementTable<T0, T1>.removed_marker() && i != -1) {
                // A flag counts as coloured only if it exceeds removed_marker() and is not -1; indices at or
                // past the flag row count are reported uncoloured rather than read.
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Wraps Flags in a ColorDataSource so SumWeightedNorms reads per-node colours alongside Grid
    /// and Connectivity.
    /// </summary>
    public double ComputeScore() {
        return DynamicMeshOps.SumWeightedNorms<T0, T1>(this.Grid, this.Connectivity, new ElementTable<T0, T1>.ColorDataSource(this.Flags));
    }

    /// <summary>
    /// No range test comes before this read, unlike is_colored_elfe.
    /// </summary>
    public dynamic color(dynamic a) {
        return this.Flags[a];
    }

    /// <summary>
    /// Recolours in place to a. Removed entries keep their marker, so is_colored_elfe still rejects
    /// them afterwards.
    /// </summary>
    public void ClearColor(uint a) {
        uint i = this.Connectivity.cols();
        uint j = this.Flags.begin();
        uint m = (global::System.UInt32)0U;
        while (m < i) {
            // Entries equal to removed_marker() are left untouched, so only coloured or otherwise marked
            // nodes are overwritten; the walk covers one flag per connectivity column, starting at
            // Flags.begin().
            bool p = this.Flags.getAt((global::System.UInt32)j) != ElementTable<T0, T1>.removed_marker();
            if (p) {
                dynamic n = a;
                this.Flags.insert((global::System.UInt32)j, n);
            }

            m = (global::System.UInt32)(m + 1);
            j = (global::System.UInt32)(j + 1);
        }
    }

    /// <summary>
    /// Node a[k] gets colour i[k], and the loop count comes from a alone. For example, a = {3, 7}
    /// with i = {1, 2} sets Flags[3] to 1 and Flags[7] to 2. An empty a returns before anything is
    /// read.
    /// </summary>
    public void set_colors(devDept.Meshing.dense1D<T1> a, devDept.Meshing.dense1D<T1> i) {
        uint j = a.GetRowCount();
        bool m = j == (global::System.UInt32)0U;
        if (m) {
            return;
        }

        uint n = a.begin();
        uint p = i.begin();
        uint s = (global::System.UInt32)0U;
        while (s < j) {
            dynamic v = a.getAt((global::System.UInt32)n);
            dynamic u = i.getAt((global::System.UInt32)p);
            this.Flags.insert(v, u);
            s = (global::System.UInt32)(s + 1);
            n = (global::System.UInt32)(n + 1);
            p = (global::System.UInt32)(p + 1);
        }
    }

    /// <summary>
    /// Works like the paired overload, but every listed node gets the single colour i. For example,
    /// a = {3, 7} with i = 5 sets both flags to 5.
    /// </summary>
    public void set_colors(devDept.Meshing.dense1D<T1> a, int i) {
        uint j = a.GetRowCount();
        bool m = j == (global::System.UInt32)0U;
        if (m) {
            return;
        }

        uint n = a.begin();
        uint p = (global::System.UInt32)0U;
        while (p < j) {
            dynamic s = a.getAt((global::System.UInt32)n);
            dynamic v = i;
            this.Flags.insert(s, v);
            p = (global::System.UInt32)(p + 1);
            n = (global::System.UInt32)(n + 1);
        }
    }

    public bool HasPathTo(uint a, uint i, devDept.Meshing.dense1D<T1> j) {
        // When the start already equals the target, j is never read.
        if (a == i) {
            return true;
        }

        dynamic m = j.getAt(a);
        // Advances a one step at a time while is_colored_elfe rejects the entry; the result is true only if
        // the walk lands exactly on i, so a start above i never reaches it and indexes j past i.
        while (a != i && !this.is_colored_elfe(m)) {
            a = (global::System.UInt32)(a + 1);
            m = j.getAt(a);
        }

        return a == i;
    }
}
