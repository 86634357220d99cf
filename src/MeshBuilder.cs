/*
 * Keeps at most one coordinate matrix, with either two or three rows, and builds a fresh
 * `GridIndex` around it for every insert or search. `AssignVector` checks its inputs, drops any
 * previous matrix, stores the new one and inserts the vector's values.
 */
using devDept.Meshing;

sealed class MeshBuilder<T> where T : new()
{
    dense2D<T> twoRowMatrix;
    dense2D<T> threeRowMatrix;
    public MeshBuilder()
    {
        twoRowMatrix = null;
        threeRowMatrix = null;
    }
    public void ReleaseMatrices()
    {
        // Wraps each stored matrix once more, then clears both fields, so later inserts do nothing
        // and searches return `uint.MaxValue`.
        new GridIndex<T>(twoRowMatrix, 2U);
        new GridIndex<T>(threeRowMatrix, 3U);
        twoRowMatrix = null;
        threeRowMatrix = null;
    }
    public int AssignVector<V>(dense2D<T> matrix, dense1D<V> vector) where V : new()
    {
        // Returns -1 when the row count is neither 2 nor 3, and -2 when the vector fails
        // `AllTruthyWithOffset` for this column count. Otherwise it returns 0 after inserting.
        uint columnCount = matrix.cols();
        int result = 0;
        if (matrix.rows() != 2U && matrix.rows() != 3U)
        {
            return -1;
        }
        if (!MeshArrayHelpers.AllTruthyWithOffset(vector, columnCount))
        {
            return -2;
        }
        // Releasing first keeps only the new matrix set, so `insert` and `FindIndex` cannot pick
        // up a stale one.
        this.ReleaseMatrices();
        if (matrix.rows() == 2U)
        {
            twoRowMatrix = matrix;
            new GridIndex<T>(matrix, 2U).Contains(vector.GetRowCount());
        }
        else if (matrix.rows() == 3U)
        {
            threeRowMatrix = matrix;
            new GridIndex<T>(matrix, 3U).Contains(vector.GetRowCount());
        }
        if (result == 0)
        {
            this.insert(vector);
        }
        return result;
    }
    public uint insert<V>(dense1D<V> values) where V : new()
    {
        // Works on a copy, reordered with a counter starting at 1, so the caller's vector is left
        // unchanged. Returns the index's insert count, or 0 when no matrix is set.
        UnsignedCounter counter = new UnsignedCounter(1U);
        dense1D<V> ordered = new dense1D<V>();
        uint inserted = 0U;
        ordered.copy(values);
        MeshArrayHelpers.ReorderByFunctor(ordered, counter);
        if (twoRowMatrix != null)
        {
            inserted = new GridIndex<T>(twoRowMatrix, 2U).insert(ordered.begin(), ordered.end(), ordered);
        }
        else if (threeRowMatrix != null)
        {
            inserted = new GridIndex<T>(threeRowMatrix, 3U).insert(ordered.begin(), ordered.end(), ordered);
        }
        return inserted;
    }
    public uint FindIndex(uint key)
    {
        // `uint.MaxValue` is returned when no matrix is set. The two-row matrix is checked first.
        uint index = uint.MaxValue;
        if (twoRowMatrix != null)
        {
            index = new GridIndex<T>(twoRowMatrix, 2U).Search(key);
        }
        else if (threeRowMatrix != null)
        {
            index = new GridIndex<T>(threeRowMatrix, 3U).Search(key);
        }
        return index;
    }
}
