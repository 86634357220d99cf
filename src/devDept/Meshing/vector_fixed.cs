/*
 * Wraps a plain T array as a fixed-length vector with uint indexing, used on its own and as the
 * flat storage under matrix_fixed. The array is allocated in a constructor, and its Length is the
 * value behind size, entries, end and ld. Fills and range copies are handed to VectorMath and
 * VectorMath2 helpers with this object as the destination. The indexer, front, back and copy read
 * and write the array directly.
 */
using System;
using System.Runtime.InteropServices;

namespace devDept.Meshing
{
    public partial class vector_fixed<T>
        where T : new()
    {
        /// <summary>
        /// Backing store; the indexer reads and writes it directly, and every length query returns
        /// its Length.
        /// </summary>
        private T[] o_vdata;
        public vector_fixed() : base() { }
        public vector_fixed(T v0, T v1)
        {
            o_vdata = ArrayHelpers.CreateArray<T>(2);
            o_vdata[0] = v0;
            o_vdata[1] = v1;
        }
        public vector_fixed(uint size)
        {
            o_vdata = ArrayHelpers.CreateArray<T>(size);
        }
        public vector_fixed(T v0, T v1, T v2)
        {
            o_vdata = ArrayHelpers.CreateArray<T>(3);
            o_vdata[0] = v0;
            o_vdata[1] = v1;
            o_vdata[2] = v2;
        }
        public vector_fixed(T v0, T v1, T v2, T v3)
        {
            o_vdata = ArrayHelpers.CreateArray<T>(4);
            o_vdata[0] = v0;
            o_vdata[1] = v1;
            o_vdata[2] = v2;
            o_vdata[3] = v3;
        }
        public vector_fixed(T v0, T v1, T v2, T v3, T v4)
        {
            o_vdata = ArrayHelpers.CreateArray<T>(5);
            o_vdata[0] = v0;
            o_vdata[1] = v1;
            o_vdata[2] = v2;
            o_vdata[3] = v3;
            o_vdata[4] = v4;
        }
        public vector_fixed(T v0, T v1, T v2, T v3, T v4, T v5)
        {
            o_vdata = ArrayHelpers.CreateArray<T>(6);
            o_vdata[0] = v0;
            o_vdata[1] = v1;
            o_vdata[2] = v2;
            o_vdata[3] = v3;
            o_vdata[4] = v4;
            o_vdata[5] = v5;
        }
        public vector_fixed(T v0, T v1, T v2, T v3, T v4, T v5, T v6, T v7)
        {
            o_vdata = ArrayHelpers.CreateArray<T>(8);
            o_vdata[0] = v0;
            o_vdata[1] = v1;
            o_vdata[2] = v2;
            o_vdata[3] = v3;
            o_vdata[4] = v4;
            o_vdata[5] = v5;
            o_vdata[6] = v6;
            o_vdata[7] = v7;
        }
        /// <summary>
        /// Allocates V's full size but copies only the entries from index onward; entries before
        /// index are not taken from V.
        /// </summary>
        public vector_fixed(uint index, ref vector_fixed<T> V)
        {
            o_vdata = ArrayHelpers.CreateArray<T>(V.size());
            for (uint i = index; i < o_vdata.Length; ++i)
            {
                o_vdata[i] = V.o_vdata[i];
            }
        }
        /// <summary>
        /// Allocates size entries and passes index as V's start position and 0 as this vector's
        /// start to the copy helper.
        /// </summary>
        public vector_fixed(uint index, dense1D<T> V, uint size)
        {
            o_vdata = ArrayHelpers.CreateArray<T>(size);
            VectorMath.CopyDense1DToVector<T, T>(index, V, 0, this, size);
        }
        public vector_fixed(uint index, matrix_fixed<T> V, uint size)
        {
            o_vdata = ArrayHelpers.CreateArray<T>(size);
            VectorMath.CopyVectorRangeConverted<T, T>(index, V, 0, this, size);
        }
        public vector_fixed(T p) { }
        public void initialize(T v)
        {
            // Passes the full array length as the fill count, so the fill covers the whole vector.
            VectorMath2.FillVectorRange<T, T>(v, this, (uint)o_vdata.Length);
        }
        public uint end()
        {
            return (uint)o_vdata.Length;
        }
        /// <summary>
        /// The index is a uint; an index at or past the length throws IndexOutOfRangeException from
        /// the array access.
        /// </summary>
        public T this[uint i]
        {
            get
            {
                return o_vdata[i];
            }
            set
            {
                o_vdata[i] = value;
            }
        }


        public T front()
        {
            return o_vdata[0];
        }


        /// <summary>
        /// Last entry; on an empty vector Length - 1 is -1, so the array access throws.
        /// </summary>
        public T back()
        {
            return o_vdata[o_vdata.Length - 1];
        }
        public void CopyFrom(T v)
        {
            VectorMath2.FillVectorRange<T, T>(v, this, (uint)o_vdata.Length);
        }
        /// <summary>
        /// The count is this vector's length, so x needs at least that many entries; returns this
        /// so calls can be chained.
        /// </summary>
        public vector_fixed<T> CopyFrom(vector_fixed<T> x)
        {
            VectorMath.CopyVectorRangeConverted<T, T>(0, x, 0, this, (uint)o_vdata.Length);
            return this;
        }
        public uint entries()
        {
            return (uint)o_vdata.Length;
        }
        public uint size()
        {
            return (uint)o_vdata.Length;
        }
        public uint ld()
        {
            return (uint)o_vdata.Length;
        }
        /// <summary>
        /// Marshal.SizeOf measures T's marshalled layout, which can differ from its managed size;
        /// for example, 4 doubles give 4 * 8 = 32 bytes.
        /// </summary>
        public uint size_of()
        {
            int sizeOfT = Marshal.SizeOf(typeof(T));
            return (uint)o_vdata.Length * Convert.ToUInt32(sizeOfT);
        }


        public bool empty()
        {
            return (o_vdata.Length == 0);
        }


        /// <summary>
        /// Copies element by element for this vector's length, reading V at the same indices, so V
        /// must be at least as long or the read throws; on completion it returns true.
        /// </summary>
        public bool copy(ref vector_fixed<T> V)
        {
            for (uint i = 0; i < o_vdata.Length; ++i)
            {
                o_vdata[i] = V.o_vdata[i];
            }
            return true;
        }
    }
}
