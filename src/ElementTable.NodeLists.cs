/*
 * Maps mesh nodes to the elements that touch them. Node coordinates are kept as columns of Grid,
 * and per-node weights are kept in Weights. Values holds one element index per node, with
 * uint.MaxValue meaning no element. The rebuild methods walk Connectivity one element at a time,
 * stepping by ElementSize.Nodes, and write the element index into each of its nodes' slots. The
 * node-list helpers then filter node indices through that map and the weight signs.
 */
using System;
using devDept.Meshing;

internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new() {

    public vector_fixed<T0> coordinates(uint mid) {
        return new vector_fixed<T0>(Grid.data_col(mid), Grid, Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
    }

    public void SetCoordinates(uint mid, vector_fixed<T0> val) {
        DenseAlgorithms.AssignFixed<T0>(Grid.data_col(mid), (Grid.data_col(mid) + Convert.ToUInt32(ElementSize.Dimension)), Grid, 0, val);
    }

    public void GetCoordinates(uint mid, vector_fixed<T0> val) {
        DenseAlgorithms.AppendFixed<T0>(0, Convert.ToUInt32(ElementSize.Dimension), val, Grid.data_col(mid), Grid);
    }

    public void GetValue(uint mid, MutableScalar val) {
        this.Weights.get_val(mid, val);
    }

    public void SetValue(uint mid, MutableScalar val) {
        this.Weights.set_val(mid, (double)val);
    }

    public bool is_in_mesh(uint mid) {
        dynamic tn_mid = this.Values.getAt(mid);
        // A node counts as in the mesh only when its index is inside Values and its slot holds an
        // element rather than uint.MaxValue.
        return mid < this.Values.GetRowCount() && tn_mid != uint.MaxValue;
    }

    public bool MatchesValue(uint mid, bool in_value) {
        // The weight's sign must equal in_value, so passing false selects nodes whose weight is
        // not positive.
        return is_in_mesh(mid) && this.Weights.IsPositiveAt(mid) == in_value;
    }

    public void FillIndexMap(dense1D<T1> cs_1) {

        for (uint m = 0, N = this.Grid.cols(); m < N; ++m) {

            if (!is_in_mesh(m)) continue;

            cs_1.push_back((dynamic)m);
        }
    }

    public void CollectMatching(bool in_value, uint idx_start, ref dense1D<T1> cs_1) {

        for (uint m = 0, N = this.Grid.cols(); m < N; ++m) {

            if (!MatchesValue(m, in_value)) continue;

            cs_1.push_back((dynamic)m);
            ++idx_start;
        }
    }

    /// <summary>
    /// Filters the range [pos_cal, idx_start) of cs_1 in place while keeping order, and returns the
    /// new end of the kept entries. For example, with entries 3, 5, 7 and only 5 failing
    /// MatchesValue, 3 and 7 are inserted at positions pos_cal and pos_cal+1, and the method
    /// returns pos_cal+2.
    /// </summary>
    public uint CompactMatching(uint pos_cal, uint idx_start, dense1D<T1> cs_1, bool in_value) {

        uint idx_pos = pos_cal;
        while (pos_cal < idx_start) {
            uint idx = (dynamic)cs_1.getAt(pos_cal);
            ++pos_cal;

            if (!MatchesValue(idx, in_value)) continue;

            cs_1.insert(idx_pos, (dynamic)idx);
            ++idx_pos;
        }

        return idx_pos;
    }

    public void CompactColoredNodes(dense1D<T1> cs_1) {

        uint first, last = cs_1.end();
        first = cs_1.begin();
        uint next = first;

        while (next < last) {

            uint idx = (dynamic)cs_1.getAt(next);
            ++next;

            uint idx_tn = (dynamic)this.Values.getAt(idx);

            // A node is kept only if it has an element and that element is colored; the cs_1
            // entries after the returned count are dropped by the resize.
            if (idx_tn != uint.MaxValue && is_colored_elfe(idx_tn)) {
                cs_1.insert(first, (dynamic)idx);
                ++first;
            }
        }

        cs_1.resize(first - cs_1.begin());
        return;
    }

    /// <summary>
    /// For each element column, writes the element index into the tn slot of each of its nodes.
    /// When several elements share a node, the element with the highest index keeps the slot.
    /// </summary>
    public static void RebuildNodeLists(FreeColumnMatrix<T1> conn_col_1, dense1D<dynamic> tn_1, dense1D<T1> cs_1) {

        uint first, C, P, it = tn_1.begin();
        first = conn_col_1.begin();
        var N = conn_col_1.cols();
        var xc_bottom_types_dumop_idx_0 = Convert.ToUInt32(ElementSize.Nodes);

        for (uint i = 0; i < N; ++i) {

            dynamic flag = tn_1.getAt(it);
            // Elements with flag -1 are skipped, and so are those not above removed_marker().
            if (flag > removed_marker() && flag != -1) {
                for (C = TetrahedronElement<T1>.GetNodeCountFor(first), P = 0; P < C; ++P) {
                    dynamic idx = conn_col_1.getAt(first + P);
                    cs_1.insert(idx, (dynamic)i);
                }
            }
            ++it;
            // Connectivity columns have a fixed stride, so the start of the next element is always
            // ElementSize.Nodes further on, even when an element uses fewer nodes.
            first += xc_bottom_types_dumop_idx_0;
        }

        return;
    }

    public void RebuildLists() {
        RebuildNodeLists(this.Connectivity, this.Flags, this.Values);
    }

    public void RebuildColors() {

        uint first, C, P, it = this.Flags.begin();
        first = this.Connectivity.begin();
        var N = this.Connectivity.cols();
        var p = this.Grid.cols();
        dynamic MAX = uint.MaxValue;
        var xc_bottom_types_dumop_idx_0 = Convert.ToUInt32(ElementSize.Nodes);

        // Resets every node slot to uint.MaxValue, so a node that no element reaches stays marked
        // as outside the mesh.
        this.Values.clear();
        this.Values.reinit(p, MAX);
        for (uint i = 0; i < N; ++i) {

            dynamic flag = this.Flags.getAt(it);
            if (flag != removed_marker()) {
                for (C = TetrahedronElement<T1>.GetNodeCountFor(first), P = 0; P < C; ++P) {
                    dynamic idx = this.Connectivity.getAt(first + P);
                    this.Values.insert(idx, (dynamic)i);
                }
            }
            ++it;
            first += xc_bottom_types_dumop_idx_0;
        }

        // A second pass over the refilled map. Elements that are above removed_marker() and not
        // flagged -1 overwrite the slots set by the looser first pass.
        RebuildLists();
    }

    public void ColorNodeNeighbours(uint idx_cell) {
        uint nds = get_nodes(idx_cell);
        uint N = TetrahedronElement<T1>.GetNodeCountFor(nds);
        for (uint m = 0; m < N; ++m) {

            dynamic a = Connectivity.getAt(nds);
            dynamic b = idx_cell;
            this.Values.insert(a, b);

            ++nds;
        }
    }

    /// <summary>
    /// Start and end are positions in cs_1, whose entries are element indices. Each of those
    /// elements claims all of its nodes in Values.
    /// </summary>
    public void ColorNodeRange(uint start, uint end, dense1D<T1> cs_1) {
        while (start != end) {

            dynamic a = cs_1.getAt(start);
            uint id = a;
            ++start;

            this.ColorNodeNeighbours(id);
        }
    }

    public uint GetColumnCount() {
        return this.Connectivity.cols();
    }

    public uint GetColumnCapacity() {
        return this.Connectivity.cols_capacity();
    }
}
