using System;
using devDept.Meshing;

partial class ElementTable<T0, T1> where T0 : new()
   where T1 : new()
{
    /// <summary>
    /// Compacts Connectivity columns with a as the row map, then uses each entry of a as the target
    /// index for the matching entry of Flags, Links and Values2.
    /// </summary>
    public void CompactRows(dense1D<T1> a)
    {
        var i = this.Connectivity.cols();
        var j = 0u;
        dynamic k;
        uint m;
        // uint.MaxValue marks a row of a that has no target; such rows are skipped in all three
        // loops.
        var n = uint.MaxValue;
        // If the column count did not drop, nothing else is touched.
        if ((this.Connectivity.CompactColumns(a) < i))
        {
            this.Buffer.CompactColumns(a);
            DynamicAlgorithms.ScatterInto(this.Buffer, a);
            DynamicAlgorithms.CopySelected(this.Values, a);
            j = 0u;
            // For example, with a = [0, MaxValue, 1], entry 0 stays, entry 1 is skipped and entry
            // 2 is inserted at index 1.
            for (; j < a.GetRowCount(); (j)++)
            {
                k = a.getAt(j);
                m = k;
                if (m != n)
                {
                    this.Flags.insert(m, this.Flags.getAt(j));
                }
            };
            j = 0u;
            for (; j < a.GetRowCount(); (j)++)
            {
                k = a.getAt(j);
                m = k;
                if (m != n)
                {
                    this.Links.insert(m, this.Links.getAt(j));
                }
            };
            j = 0u;
            for (; j < a.GetRowCount(); (j)++)
            {
                k = a.getAt(j);
                m = k;
                if (m != n)
                {
                    this.Values2.insert(m, this.Values2.getAt(j));
                }
            };
            // Trims all three tables to the new Connectivity column count.
            this.Flags.resize(this.Connectivity.cols());
            this.Links.resize(this.Connectivity.cols());
            this.Values2.resize(this.Connectivity.cols());
        }
    }
    public void Compact()
    {
        var a = new dense1D<T1>();
        this.CompactRows(a);
    }
    public bool TryRelax(Edge<T1> a, vector_fixed<T0> i, MutableScalar j)
    {
        // The edge's two node values are used as Grid column indices.
        uint m = Convert.ToUInt32(a.GetNode(0u));
        uint n = Convert.ToUInt32(a.GetNode(1u));
        return Weights.subdivide(Grid, m, n, 0.5, i, j);
    }
    public void ApplyUpdate(Edge<T1> a, vector_fixed<T0> i)
    {
        uint j = Convert.ToUInt32(a.GetNode(0u));
        uint m = Convert.ToUInt32(a.GetNode(1u));
        var n = 0.5;
        // Accumulates the Grid difference between columns m and j into i, scaled by 0.5, over 3
        // components.
        VectorMath.AccumulateScaledDifference((dynamic)n, this.Grid.data_col(m), Grid, this.Grid.data_col(j), Grid, 0, i, (uint)3);
    }
    public bool TryAppend()
    {
        var i = this.Connectivity;
        var a = this.Buffer;
        var j = NearestNodeFinder.BuildNeighbors(i, a, 2, 5);
        // A negative result from BuildNeighbors means failure and leaves Buffer unchanged.
        if ((j >= 0))
        {
            this.Buffer.insert(a, this.Buffer.GetRowCount());
        }
        return (j >= 0);
    }
}
