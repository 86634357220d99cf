/*
 * Checks, column by column, that each active grid column's node shell has a row count consistent
 * with the number of distinct entries it references. A column is examined only when its Values
 * entry is not uint.MaxValue and its index is absent from the caller's list, and the first failing
 * column stops the scan. ColorDataSource answers per-index presence and equality queries over a
 * list of entries. ColumnLinks is a uint list carrying a counter that can be inserted at a
 * position or written across the list.
 */
using System;
using devDept.Meshing;
internal partial class ElementTable<T0, T1>
    where T0 : new()
    where T1 : new()
{
    /// <summary>
    /// Returns true when every examined column passes, including when no column is examined. A
    /// false flag from get_node_shell, too few rows or a failed count rule returns false at once.
    /// The two buffers are reused for every column.
    /// </summary>
    public bool TryBuildBasis(dense1D<T1> a)
    {
        dense1D<T1> i;
        bool j;
        uint m;
        uint n;
        dense1D<T1> p;
        dynamic s;
        uint v;
        uint x;
        uint @as = this.Grid.cols();
        j = true;
        bool by = false;
        i = new dense1D<T1>();
        p = new dense1D<T1>();
        uint @do;
        dynamic @if = uint.MaxValue;
        // x is the element dimension, and a shell needs at least x + 1 rows to pass.
        x = Convert.ToUInt32(ElementSize.Dimension);
        for (m = 0u;m < @as;m++)
        {
            dynamic @in = this.Values.getAt(m);
            @do = @in;
            if (!(@do == @if))
            {
                s = m;
                // Indices listed in a are skipped, since FindFirstEqual yields a.end() only when s
                // is not present.
                if (!(DenseAlgorithms.FindFirstEqual(a,(int)a.begin(),(int)a.end(),s) != a.end()))
                {
                    this.get_node_shell(m,p,ref by,uint.MaxValue);
                    j = by;
                    if (!j)
                        break;
                    n = p.GetRowCount();
                    j = n >= x + 1u;
                    if (!j)
                        break;
                    // i is emptied, filled from p, sorted and stripped of adjacent repeats, so v
                    // counts the distinct entries of the shell.
                    i.clear();
                    this.ScatterDense(p,i.begin(),i);
                    DenseAlgorithms.SortRange<T1>(i.begin(),i.end(),i);
                    i.resize(DenseAlgorithms.RemoveConsecutive<T1>(i.begin(),i.end(),i) - i.begin());
                    v = i.GetRowCount();
                    // For dimension 3 the row count must equal 2v - 6, so v = 6 distinct entries
                    // needs n = 6. Otherwise it must equal v - 1, so v = 5 needs n = 4.
                    if (x == 3u)
                    {
                        j &= n == 2u * v - 6u;
                    }
                    else
                    {
                        j &= n == v - 1u;
                    }
                    if (!j)
                        break;
                }
            }
        }
        return j;
    }
    public void Reset(bool a)
    {
    }
    double Evaluate(uint a)
    {
        var i = this;
        return i.EvaluateColumn(a);
    }
    double Evaluate(TetrahedronElement<T1> a)
    {
        var i = this;
        return i.EvaluateAt(a);
    }
    internal bool Contains(uint a)
    {
        var i = this;
        return i.IsSegmentUniform(a);
    }
    internal bool Contains(uint a,uint i,dense1D<T1> j)
    {
        var m = this;
        return m.NoneFlagged(a,i,j);
    }
    internal static bool Contains(dense2D<T1> a)
    {
        return ElementTable<T0,T1>.IsUniformGrid(a);
    }
    internal sealed class ColorDataSource
    {
        readonly dense1D<object> Items;
        public ColorDataSource(dense1D<object> a)
        {
            this.Items = a;
        }
        public bool HasValueAt(uint a)
        {
            ElementTable<T0,T1>.removed_marker();
            bool m = a < this.Items.GetRowCount();
            if (m)
            {
                dynamic item = this.Items.getAt(a);
                // An entry counts only if it is above removed_marker() and is not -1; an index past the end
                // gives false.
                m = item > ElementTable<T0,T1>.removed_marker() && item != -1;
            }
            return m;
        }
        /// <summary>
        /// i is converted with Convert.ToInt32, which throws OverflowException for values above
        /// int.MaxValue.
        /// </summary>
        public bool HasValueEqualTo(uint a,uint i)
        {
            dynamic j = this.Items.getAt(a);
            return ((bool)(j == Convert.ToInt32(i)));
        }
        /// <summary>
        /// Both overloads forward, so this object can act as a one- or two-argument predicate.
        /// </summary>
        public bool functorMethod(uint a)
        {
            return this.HasValueAt(a);
        }
        public bool functorMethod(uint a,uint i)
        {
            return this.HasValueEqualTo(a,i);
        }
    }
    internal sealed class ColumnLinks : dense1D<uint>
    {
        /// <summary>
        /// Starts at 0 and changes only through SetCounter, SetCounterAndSync and NextCounter.
        /// </summary>
        uint counter;
        public ColumnLinks()
        {
            this.counter = 0u;
        }
        /// <summary>
        /// A position equal to the current count appends, and any other position inserts at a.
        /// </summary>
        public void InsertOrAppend(uint a,uint i)
        {
            if (a == this.GetRowCount())
            {
                this.push_back(i);
            }
            else
            {
                this.insert(a,i);
            }
        }
        public void InsertCurrent(uint a)
        {
            this.InsertOrAppend(a,this.counter);
        }
        /// <summary>
        /// The counter is set first so SyncCounter passes the new value, together with this list,
        /// to FillDense1D.
        /// </summary>
        public void SetCounterAndSync(uint a)
        {
            this.counter = a;
            this.SyncCounter();
        }
        public void SyncCounter()
        {
            VectorMath2.FillDense1D<uint, uint>(this.counter,this);
        }
        /// <summary>
        /// Increments before returning, so a counter of 4 becomes 5 and 5 is returned.
        /// </summary>
        public uint NextCounter()
        {
            ColumnLinks i = this;
            i.counter = this.counter + 1u;
            return i.counter;
        }
        public void SetCounter(uint a)
        {
            this.counter = a;
        }
        public uint GetCounter()
        {
            return this.counter;
        }
    }
}
