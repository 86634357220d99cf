/*
 * Supplies helpers over devDept.Meshing containers: an indexed append into a dense1D and an
 * element-wise in-place subtraction on vector_fixed. The subtraction path runs from CopyVector
 * through CopyRange, which does blocks of four and sends a leftover of two or three to CopyTwo or
 * CopyThree. Arithmetic on the generic T goes through dynamic, and each result is cast back to T.
 * The last two methods only pass starting positions and lengths to other routines.
 */
using System;
using System.Runtime.CompilerServices;

internal static partial class VectorMath{
    
    /// <summary>
    /// Appends source elements chosen by indices to the end of target. It returns whether the
    /// resize succeeded, and leaves target's contents unwritten when it did not.
    /// </summary>
    public static bool push_back<T, V>(devDept.Meshing.dense1D<T> source, devDept.Meshing.dense1D<V> indices, devDept.Meshing.dense1D<T> target) 
        where T : new() 
        where V : new()
    {
        uint targetSize, indexPos, writePos;
        uint count = indices.GetRowCount();
        targetSize = target.GetRowCount();

        // Growth takes the larger of count and the current size. For example, 10 rows plus 3 more
        // with capacity 12 reserves 10 + max(3, 10) = 20.
        if (targetSize + count > target.capacity())
           target.reserve(targetSize + Math.Max(count, targetSize), 1u);

        var resized = target.resize(targetSize + count);

        if (resized)
        {
            dynamic index;
            uint sourceBegin = source.begin();
            writePos = target.begin() + targetSize;
            indexPos = indices.begin();

            // Each index value is an offset from source.begin(). The chosen element is passed to
            // target.insert at consecutive positions starting just past the old rows.
            for (uint z = 0; z < count; z++)
            {
                index = indices.getAt(indexPos);
                target.insert(writePos, source.getAt(sourceBegin + index));
                indexPos++;
                writePos++;
            }
                

        }
        return resized;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyVector<T>(devDept.Meshing.vector_fixed<T> source, devDept.Meshing.vector_fixed<T> target) 
        where T : new()
    {
        // Covers the whole of source, starting at offset 0 in both vectors, so target must hold at
        // least source.size() elements.
        CopyRange<T>(0, source, 0, target, source.size());
    }

    /// <summary>
    /// Subtracts a's elements from b's in place, giving b[w+i] -= a[r+i] for i below ssize. An
    /// ssize of 0 changes nothing.
    /// </summary>
    static void CopyRange<T>(uint read_offset, devDept.Meshing.vector_fixed<T> a, uint write_offset, devDept.Meshing.vector_fixed<T> b, uint ssize) 
        where T : new()
    {
        if (ssize >= 4)
        {
            // For example, ssize 7 gives one block of four with both offsets then advanced by 4,
            // and a remainder of 3 that CopyThree handles.
            uint stop = ssize / 4;
            ssize %= 4;

            for (uint k = 0; k < stop; k++)
            {
                // All four values are read before any write, and dynamic allows subtraction on a
                // generic T.
                dynamic temp0 = a[read_offset];
                dynamic temp1 = a[read_offset + 1];
                dynamic temp2 = a[read_offset + 2];
                dynamic temp3 = a[read_offset + 3];
                b[write_offset] = (T)(b[write_offset] - temp0);
                b[write_offset + 1] = (T)(b[write_offset + 1] - temp1);
                b[write_offset + 2] = (T)(b[write_offset + 2] - temp2);
                b[write_offset + 3] = (T)(b[write_offset + 3] - temp3);
                read_offset += 4;
                write_offset += 4;
            }
        }

        // The remainder here is always 0 to 3. A remainder of 0 matches no branch and returns.
        if (ssize == 1)
        {
            dynamic temp0 = a[read_offset];
            b[write_offset] = (T)(b[write_offset] - temp0);
            return;
        }

        if (ssize == 2)
        {
            CopyTwo(read_offset, a, write_offset, b);
            return;
        }

        if (ssize == 3)
        {
            CopyThree(read_offset, a, write_offset, b);
        }
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyTwo<T>(uint read_offset, devDept.Meshing.vector_fixed<T> a, uint write_offset, devDept.Meshing.vector_fixed<T> b) 
        where T : new()
    {
        dynamic temp0 = a[read_offset];
        dynamic temp1 = a[read_offset + 1];

        b[write_offset] = (T)(b[write_offset] - temp0);
        b[write_offset + 1] = (T)(b[write_offset + 1] - temp1);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyThree<T>(uint read_offset, devDept.Meshing.vector_fixed<T> a, uint write_offset, devDept.Meshing.vector_fixed<T> b) 
        where T : new()
    {
        dynamic temp0 = a[read_offset];
        dynamic temp1 = a[read_offset + 1];
        dynamic temp2 = a[read_offset + 2];

        b[write_offset] = (T)(b[write_offset] - temp0);
        b[write_offset + 1] = (T)(b[write_offset + 1] - temp1);
        b[write_offset + 2] = (T)(b[write_offset + 2] - temp2);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AddScaledRows<T>(T coeff, devDept.Meshing.dense2D<T> read, devDept.Meshing.dense2D<T> write, devDept.Meshing.vector_fixed<T> res)
        where T : new()
    {
        // Both matrices are passed from their begin() position with read.entries() as the length,
        // and res is passed from offset 0.
        AccumulateScaledDifference<T>(coeff, read.begin(), read, write.begin(), write, 0, res, read.entries());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AddScaledVector<T>(T coeff, devDept.Meshing.vector_fixed<T> first, devDept.Meshing.vector_fixed<T> second, devDept.Meshing.vector_fixed<T> res) 
        where T : new()
    {
        // Every vector is passed from offset 0, and first.size() is used as the length.
        ButterflyStages<T>(coeff, 0, first, 0, second, 0, res, first.size());
    }



}
