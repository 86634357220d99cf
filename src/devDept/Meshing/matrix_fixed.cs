/*
 * Stores a rows-by-cols matrix in column-major order in the flat array of vector_fixed, so entry
 * (i, j) sits at index i + j * rows. Shape queries such as rows, cols, ld and dim come from the
 * two stored counts. Element access goes through the inherited indexer. Columns can be walked as
 * segments: a segment_type cursor holds the flat offset of a column start and moves by whole
 * columns, and seg_begin, seg and seg_end create it at column 0, column j or column cols.
 */
namespace devDept.Meshing
{
    public class matrix_fixed<T> : vector_fixed<T>
        where T : new()
    {
        /// <summary>
        /// Row count, which is also the stride between consecutive column starts in the flat
        /// storage.
        /// </summary>
        private uint n_rows;
        private uint n_cols;
        public matrix_fixed() : base() { }
        /// <summary>
        /// The base allocates rows * cols entries; in an unchecked context that uint product wraps
        /// rather than throws if it exceeds the uint range.
        /// </summary>
        public matrix_fixed(uint rows, uint cols) : base(rows * cols)
        {
            n_rows = rows;
            n_cols = cols;
        }
        public matrix_fixed(matrix_fixed<T> A) : base(A.n_rows * A.n_cols)
        {
            n_rows = A.n_rows;
            n_cols = A.n_cols;
        }
        public matrix_fixed(T val, uint rows, uint cols) : base(rows * cols)
        {
            // initialize fills by the array length, so it works before the row and column counts
            // are set; for example, val 0 with 2 rows and 3 cols fills six entries.
            initialize(val);
            n_rows = rows;
            n_cols = cols;
        }
        public matrix_fixed<T> CopyFrom(matrix_fixed<T> x)
        {
            VectorMath.CopyVectorRangeConverted<T, T>(0, x, 0, this, n_rows * n_cols);
            return this;
        }
        public uint first_index()
        {
            return 0;
        }
        /// <summary>
        /// Returns the column count, which marks one past the last column index rather than one
        /// past the last flat entry.
        /// </summary>
        public uint past_index()
        {
            return n_cols;
        }
        public uint rows()
        {
            return n_rows;
        }
        public uint cols()
        {
            return n_cols;
        }
        /// <summary>
        /// Leading dimension of column-major storage, the step from (i, j) to (i, j + 1), which
        /// equals the row count; this hides the base ld, which returns the total length.
        /// </summary>
        public uint ld()
        {
            return n_rows;
        }
        /// <summary>
        /// Smaller of rows and cols, which is the length of the main diagonal; a 3x5 matrix gives
        /// 3.
        /// </summary>
        public uint dim()
        {
            return n_rows >= n_cols ? n_cols : n_rows;
        }
        public uint segments_entries()
        {
            return entries();
        }
        public bool is_valid_col(uint j)
        {
            return j < n_cols;
        }
        /// <summary>
        /// Flat offset of the start of column j; with 4 rows, j = 2 gives 8.
        /// </summary>
        public uint col(uint j)
        {
            return data_col(j);
        }
        public uint segments()
        {
            return n_cols;
        }

        /// <summary>
        /// Cursor over one column: o_pindex is the flat offset of the column's first entry and
        /// o_sindex is the column number, and both advance together so that o_pindex stays equal to
        /// o_sindex * rows.
        /// </summary>
        public class segment_type
        {
            private matrix_fixed<T> o_sobjptr;
            private uint o_pindex;
            private uint o_sindex;


            public segment_type()
            {
                o_pindex = 0;
                o_sindex = 0;
            }


            /// <summary>
            /// The starting offset is j * rows; with j equal to cols the cursor points just past
            /// the last column, which is how seg_end uses it.
            /// </summary>
            public segment_type(matrix_fixed<T> A, uint j)
            {
                o_sobjptr = A;
                o_pindex = j * A.n_rows;
                o_sindex = j;
            }


            public uint index()
            {
                return o_sindex;
            }


            public uint index_begin()
            {
                return 0;
            }


            public void next()
            {
                o_pindex += o_sobjptr.n_rows;
                ++o_sindex;
            }


            /// <summary>
            /// Skips s columns at once; from column 1 of a 4-row matrix, next(2) moves to column 3
            /// at offset 12.
            /// </summary>
            public void next(uint s)
            {
                o_pindex += s * o_sobjptr.n_rows;
                o_sindex += s;
            }


            public T data()
            {
                return o_sobjptr[o_pindex];
            }


            public T cdata()
            {
                return o_sobjptr[o_pindex];
            }


            public T begin()
            {
                return o_sobjptr[o_pindex];
            }


            public T cbegin()
            {
                return o_sobjptr[o_pindex];
            }


            /// <summary>
            /// Reads the entry one column length past the cursor's start, which is the first entry
            /// of the following column.
            /// </summary>
            public T end()
            {
                return o_sobjptr[o_pindex + o_sobjptr.n_rows];
            }


            public T cend()
            {
                return o_sobjptr[o_pindex + o_sobjptr.n_rows];
            }


            public uint size()
            {
                return o_sobjptr.n_rows;
            }


            /// <summary>
            /// Checks whether the whole matrix has zero entries, not only this column.
            /// </summary>
            public bool empty()
            {
                return (o_sobjptr.n_rows * o_sobjptr.n_cols) == 0;
            }


            public T front()
            {
                return o_sobjptr[o_pindex];
            }


            /// <summary>
            /// Last entry of the column; with 3 rows and the cursor at column 2, this reads offset
            /// 6 + 3 - 1 = 8.
            /// </summary>
            public T back()
            {
                return o_sobjptr[o_pindex + o_sobjptr.n_rows - 1];
            }


            /// <summary>
            /// i is a row number inside the column and is added to the column's start offset; it is
            /// not checked against the row count, so a large i reads into later columns.
            /// </summary>
            public T this[uint i]
            {
                get
                {
                    return o_sobjptr[(o_pindex + i)];
                }
            }
            public segment_type Dereference()
            {
                return this;
            }
            public segment_type Indirection()
            {
                return this;
            }
        }
        public segment_type seg_begin()
        {
            return new segment_type(this, 0);
        }
        public segment_type cseg_begin()
        {
            return new segment_type(this, 0);
        }
        public segment_type seg_end()
        {
            return new segment_type(this, cols());
        }
        public segment_type cseg_end()
        {
            return new segment_type(this, cols());
        }
        public segment_type seg(uint j)
        {
            return new segment_type(this, j);
        }
        public uint data_col(uint j)
        {
            return (j * n_rows);
        }
        /// <summary>
        /// Reads entry (i, j) by its column-major index; with 3 rows, (1, 2) maps to 1 + 2 * 3 = 7.
        /// </summary>
        public T functorMethod(uint i, uint j)
        {
            return this[i + j * n_rows];
        }
        /// <summary>
        /// Writes entry (i, j) at the same column-major index that functorMethod reads.
        /// </summary>
        public void insertAt(uint i, uint j, T val)
        {
            this[i + j * n_rows] = val;
        }
        public static bool is_unit_diagonal()
        {
            return false;
        }
        /// <summary>
        /// Entries are packed column by column with no gap between columns, so the flat array
        /// covers the matrix exactly.
        /// </summary>
        public static bool has_contiguous_storage()
        {
            return true;
        }
    }
}
