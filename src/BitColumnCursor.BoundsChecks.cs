using devDept.Meshing;

internal sealed partial class BitColumnCursor<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// Checks whether the point stored from the given offset of the dense matrix lies inside the box.
    /// </summary>
    private bool IsInsideDenseBox(uint start, dense2D<T0> points, vector_fixed<T0> boxMin, vector_fixed<T0> boxMax)
    {
        // The coordinates for this point are read from Length consecutive entries starting at
        // start; the check is inclusive on both sides.
        bool inside = true;
        uint index = start;
        for (uint k = 0u; k < Length; k++)
        {
            inside &= (dynamic)points.getAt(index) >= boxMin[k];
            index++;
        }
        // The upper-bound pass runs only when every lower bound holds, so a point below the box
        // skips the second read.
        if (inside)
        {
            index = start;
            for (uint k = 0u; k < Length; k++)
            {
                inside &= (dynamic)points.getAt(index) <= boxMax[k];
                index++;
            }
        }
        return inside;
    }

    /// <summary>
    /// Checks whether the two boxes overlap.
    /// </summary>
    private bool IsInsideBounds(vector_fixed<T1> boxMin, vector_fixed<T1> boxMax, vector_fixed<T1> queryMin, vector_fixed<T1> queryMax)
    {
        bool inside = true;
        for (uint k = 0u; k < Length; k++)
        {
            // Boxes count as overlapping when they only touch, because both tests use <= on every
            // axis.
            inside &= (dynamic)boxMin[k] <= queryMax[k];
        }
        if (inside)
        {
            for (uint k = 0u; k < Length; k++)
            {
                inside &= (dynamic)queryMin[k] <= boxMax[k];
            }
        }
        return inside;
    }

    /// <summary>
    /// Checks whether the cell of the given level overlaps the query box.
    /// </summary>
    private bool CheckSplitLow(uint level, vector_fixed<T1> cellMin, vector_fixed<T1> queryMin, vector_fixed<T1> queryMax)
    {
        // Cell side length is 2 to the level, so level 3 gives a side of 8; level must stay below
        // 31 to keep the shift within int.
        int size = 1 << (int)level;
        // The cell's upper corner starts as a copy of its lower corner and is then moved by the
        // side length.
        vector_fixed<T1> cellMax = new vector_fixed<T1>(0u, ref cellMin);
        dynamic extent = (uint)size;
        VectorMath2.AddScalarToVector(extent, cellMax);
        return IsInsideBounds(cellMin, cellMax, queryMin, queryMax);
    }

    /// <summary>
    /// Checks whether the inner box lies inside the outer box.
    /// </summary>
    private bool IsWithinRange(vector_fixed<T1> innerMin, vector_fixed<T1> innerMax, vector_fixed<T1> outerMin, vector_fixed<T1> outerMax)
    {
        bool inside = true;
        for (uint k = 0u; k < Length; k++)
        {
            // Containment is inclusive, so a cell that shares a face with the query box still
            // counts as inside it.
            inside &= (dynamic)outerMin[k] <= innerMin[k];
        }
        if (inside)
        {
            for (uint k = 0u; k < Length; k++)
            {
                inside &= (dynamic)innerMax[k] <= outerMax[k];
            }
        }
        return inside;
    }

    /// <summary>
    /// Checks whether the cell of the given level lies inside the query box.
    /// </summary>
    private bool CheckSplitHigh(uint level, vector_fixed<T1> cellMin, vector_fixed<T1> queryMin, vector_fixed<T1> queryMax)
    {
        int size = 1 << (int)level;
        vector_fixed<T1> cellMax = new vector_fixed<T1>(0u, ref cellMin);
        dynamic extent = (uint)size;
        VectorMath2.AddScalarToVector(extent, cellMax);
        return IsWithinRange(cellMin, cellMax, queryMin, queryMax);
    }

    /// <summary>
    /// Checks whether the given box lies inside the cell of the given level.
    /// </summary>
    private bool CheckSplitAlt(vector_fixed<T1> boxMin, vector_fixed<T1> boxMax, uint level, vector_fixed<T1> cellMin)
    {
        int size = 1 << (int)level;
        vector_fixed<T1> cellMax = new vector_fixed<T1>(0u, ref cellMin);
        dynamic extent = (uint)size;
        VectorMath2.AddScalarToVector(extent, cellMax);
        return IsWithinRange(boxMin, boxMax, cellMin, cellMax);
    }

    /// <summary>
    /// Walks down from the given node, following the point's bits, until no child index can be read.
    /// </summary>
    private void ReadLastIndex(vector_fixed<T1> point, ref uint node, ref uint level, ref uint lastNode)
    {
        uint childBase = 0u;
        lastNode = node;
        // The loop continues only while IsLeaf returns false, and each step drops one
        // level before packing the point's bits at that level.
        while (!IsLeaf(node, ref childBase))
        {
            level = level - 1u;
            uint offset = PackBits(point, level);
            // lastNode keeps the parent of the node about to be read, so the caller gets both the
            // final node and the one above it.
            lastNode = node;
            node = (uint)(dynamic)_store.getAt(childBase + offset);
        }
    }
}
