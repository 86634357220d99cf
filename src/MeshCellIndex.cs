/*
 * Builds a hash index over cells read from a dense2D table. Each cell has one packed number, which
 * SplitIndex turns into a column and a row. MatchesKey writes that cell's key values into a
 * fixed-size buffer, and the buffer's hash is stored in a CuckooTable next to the packed number.
 * FillCells and InsertVector add entries, while MatchesAt and boundary_comp_second re-read a
 * stored number to rebuild or compare its key. data must be set, by the second constructor or
 * ContainsCell, before any method reads it.
 */
using System;
using devDept.Meshing;

internal sealed partial class MeshCellIndex<KeyType> where KeyType : new()
{
    private dense2D<KeyType> data;
    private dynamic m_key;
    public CuckooTable<KeyType> buckets;
    private dynamic m_C;

    public MeshCellIndex(object key, object C)
    {
        data = null;
        buckets = new CuckooTable<KeyType>(16u);
        m_C = C;
        m_key = key;
    }

    public MeshCellIndex(dense2D<KeyType> data, object key, object C, uint size_hint = 16u)
    {
        this.data = data;
        m_key = key;
        buckets = new CuckooTable<KeyType>(size_hint);
        m_C = C;
    }

    public bool ContainsCell(dense2D<KeyType> a, uint i)
    {
        data = a;
        dynamic no_key = uint.MaxValue;
        m_C.@null().insert(no_key);
        return buckets.Initialize(i);
    }

    public object CreateCell()
    {
        Type type = m_C.@null();
        if (type == typeof(Edge<KeyType>))
        {
            return new Edge<KeyType>();
        }
        if (type == typeof(DynamicPredicates<KeyType>))
        {
            return new DynamicPredicates<KeyType>();
        }
        if (type == typeof(TetrahedronElement<KeyType>))
        {
            return new TetrahedronElement<KeyType>();
        }
        // Any type outside the three listed yields null.
        return null;
    }

    public uint CountCells()
    {
        return buckets.GetBucketCount();
    }

    public void ClearCells()
    {
        dynamic no_key = uint.MaxValue;
        m_C.@null().insert(no_key);
        buckets.Clear();
    }

    public void FillCells(uint a, uint i)
    {
        // Every column below a is scanned, each starting at row i, so rows before i are skipped in
        // all of them.
        for (uint j = 0u; j < a; j++)
        {
            InsertColumn<KeyType>(j, i);
        }
    }

    public void InsertVector(uint a)
    {
        vector_fixed<KeyType> key_data = new vector_fixed<KeyType>(m_C.@null().size());
        uint poz = 0u;
        uint sz = 0u;
        SplitIndex(a, ref poz, ref sz);
        if (MatchesKey(data.data_col(poz), data, sz, key_data))
        {
            // The packed number a itself is stored, so a later MatchesAt(a, ...) unpacks to the
            // same column and row.
            buckets.insert(HashKey<KeyType>(key_data), a);
        }
    }

    public void boundary_comp_first(uint a)
    {
        bool found = this.MatchesAt(a, m_C.@null());
    }

    public int boundary_comp_second(uint a)
    {
        dynamic cell = CreateCell();
        int result = 0;
        if (MatchesAt(a, cell.@null()))
        {
            Type type = m_C.@null();
            if (type == typeof(Edge<KeyType>))
            {
                result = Edge<KeyType>.EdgeOrder.functorMethod(m_C, cell);
            }
            else if (type == typeof(DynamicPredicates<KeyType>))
            {
                result = DynamicPredicates<KeyType>.TriangleOrder.functorMethod(m_C, cell);
            }
        }
        // Stays 0 when the stored key does not match, or when the type has no order functor here,
        // such as TetrahedronElement.
        return result;
    }

    public Tuple<CuckooTable<KeyType>.Cursor, CuckooTable<KeyType>.Cursor> GetBucketPair(uint a)
    {
        return buckets.GetBucketCursors(a);
    }

    public void ResetIndex(ref uint a)
    {
        // EmptyMarker is the table's value for no entry, and IsValidIndex tests against that same
        // marker.
        a = CuckooTable<KeyType>.EmptyMarker();
    }

    public static bool IsValidIndex(uint a)
    {
        return a != CuckooTable<KeyType>.EmptyMarker();
    }

    public void SplitIndex(uint a, ref uint i, ref uint j)
    {
        // For example, with rows() of 3, a = 7 gives column i = 2 and row j = 1.
        i = a / m_key.rows();
        j = a % m_key.rows();
    }

    public uint ComputeSlot(uint a, uint i)
    {
        bool in_column = i < m_key.cols();
        bool in_range = a * m_key.cols() + i > -1;
        // Inverse of SplitIndex while i stays below rows(): with rows() of 3, (2, 1) packs back to
        // 7.
        return a * m_key.rows() + i;
    }

    private static ulong HashKey<T>(vector_fixed<T> a) where T : new()
    {
        return DynamicAlgorithms.HashRange<T>(0u, a, a.size());
    }

    private bool MatchesKey(uint a, dense2D<KeyType> i, uint j, vector_fixed<KeyType> m)
    {
        dynamic no_key = uint.MaxValue;
        // The last buffer entry is set to uint.MaxValue before filling, so a writer that leaves it
        // untouched keeps that marker there.
        m[m.size() - 1u] = no_key;
        Type type = m_key.@null();
        if (type == typeof(DynamicPredicates<KeyType>))
        {
            return DynamicPredicates<KeyType>.WriteTriangleIndices(j, a, i, 0u, m) != 0u;
        }
        // Types other than triangles and tetrahedra, including Edge, never match, so nothing is
        // written for them.
        return type == typeof(TetrahedronElement<KeyType>) && TetrahedronElement<KeyType>.CopyFaceIndices(j, a, i, 0u, m) != 0u;
    }

    internal bool MatchesAt(uint a, vector_fixed<KeyType> i)
    {
        uint poz = 0u;
        uint sz = 0u;
        SplitIndex(a, ref poz, ref sz);
        return MatchesKey(data.data_col(poz), data, sz, i);
    }

    private void InsertColumn<T>(uint a, uint i) where T : new()
    {
        uint column = data.data_col(a);
        // The row limit is taken per column from m_key.size, not from rows().
        uint count = m_key.size(column);
        vector_fixed<KeyType> key_data = new vector_fixed<KeyType>(m_C.@null().size());
        for (uint row = i; row < count; row++)
        {
            if (MatchesKey(column, data, row, key_data))
            {
                // Each entry stores the packed slot, so SplitIndex can recover the column and row
                // later.
                buckets.insert(HashKey<KeyType>(key_data), ComputeSlot(a, row));
            }
        }
    }

    private bool KeyEquals(uint a, dense2D<KeyType> i, uint j, vector_fixed<KeyType> m)
    {
        return MatchesKey(a, i, j, m);
    }

    private bool KeyEquals(uint a, vector_fixed<KeyType> i)
    {
        return MatchesAt(a, i);
    }
}
