/*
 * Adds element columns to a set of parallel per-column stores. A four-entry node column goes into
 * Connectivity, and a side column goes into Buffer. A tag and a value are then placed at the same
 * index in Flags and Values2. If any step fails, whatever was taken is released and the
 * no-position value is returned. AddColumns reserves room in every store first, then creates one
 * element per input column.
 */
using System;
using devDept.Meshing;

partial class ElementTable<T0, T1> where T0 : new()
                                   where T1 : new()
{
    public uint create_elfe(uint column, dense1D<T1> source, dynamic tag, double value = 0.0)
    {
        uint index;
        dynamic npos = uint.MaxValue; // dense_idx::NPOS
        uint size;
        vector_fixed<T1> sides;
        dynamic failed;
        source.getAt(column);
        vector_fixed<T1> nodes = new vector_fixed<T1>(column, source, 4u);
        index = Connectivity.AcquireColumnIndex(nodes);
        if (index != npos)
        {
            sides = new vector_fixed<T1>(4u);
            // Every side entry starts as the no-position marker.
            sides.CopyFrom(npos);
            uint bufferIndex = this.Buffer.AcquireColumnIndex(sides);
            if (bufferIndex == npos)
            {
                // Without a Buffer column the Connectivity column is released, so the two stores
                // stay in step.
                this.Connectivity.ReleaseColumn(index);
                index = npos;
            }
        }
        if (index != npos)
        {
            size = this.Flags.GetRowCount();
            // An index within the existing rows gets its tag and value inserted there; an index at
            // or past the end is appended.
            if (index < size)
            {
                this.Flags.insert(index, tag);
                this.Values2.insert(index, (dynamic)value);
            }
            else
            {
                failed = !this.Flags.push_back(tag);
                if (failed || !this.Values2.push_back((dynamic)value))
                {
                    // Trimming both back to the old size undoes a half-done append, such as a tag
                    // pushed but the value not.
                    this.Flags.resize(size);
                    this.Values2.resize(size);
                    this.Connectivity.ReleaseColumn(index);
                    this.Buffer.ReleaseColumn(index);
                    index = npos;
                }
                else if (this.Flags2.size() <= index)
                {
                    // Grows Flags2 to cover the index: with size 3 and index 5, it adds 3 tags.
                    this.Flags2.AddTags(index + 1u - this.Flags2.size());
                }
            }
        }
        if (index != npos)
        {
            this.Links.InsertCurrent(index);
        }
        return index;
    }

    public bool AddColumns(dense2D<T1> columns, uint tag)
    {
        bool ok;
        uint count = columns.cols();
        uint required = (Connectivity.ActiveColumnCount() + count);
        ok = true;
        if (columns.empty())
        {
            return true;
        }

        if (required > Connectivity.cols_capacity())
        {
            // Capacity at least doubles: with capacity 10, 8 active and 5 added, 13 are needed and
            // 20 are reserved.
            uint capacity = Math.Max(required, 2u * Connectivity.cols_capacity());
            // The chain stops at the first failed reserve, and then no columns are added.
            ok = this.Connectivity.ReserveColumn(capacity) && this.Buffer.ReserveColumn(capacity) && this.Flags.reserve(capacity, 1u) && this.Values2.reserve(capacity, 1u) && this.Flags2.Reserve(capacity) && this.Links.reserve(capacity, 1u);
        }
        if (ok == true)
        {
            for (uint col = 0; col < count; col++)
            {
                create_elfe(columns.data_col(col), columns, tag, 0.0);
            }
        }
        return ok;
    }
}
