/*
 * Provides helpers for dense matrices stored column by column: appending columns to a dense2D,
 * copying entries between dense2D matrices, and adding scaled products into fixed-size matrices.
 * The push_back overloads reserve more column capacity when needed and resize the target. They
 * then copy either one contiguous block or one column at a time, stepping by each matrix's leading
 * dimension. CopyAllEntries reaches CopyEntries through CopyEntriesFrom and CopyEntriesForward.
 * Products pass through DispatchFixedProduct, which returns early on a zero scale or an empty op2
 * before adding op times s·op2 into m.
 */
using System;
using devDept.Meshing;

internal static class MatrixKernels
{
    #region push_back

    /// <summary>
    /// Appends every column of a to the right of i and returns false if i cannot be resized;
    /// nothing is copied when ok is false.
    /// </summary>
    public static bool push_back<V>(dense2D<V> a, dense2D<V> i)
        where V : new()
    {
        uint nrows;
        uint acols = a.cols(), icols = i.cols();
        bool ok;
        uint istart, jstart, dim;
        uint lda = a.ld(), arows = a.rows(), irows = i.rows();

        // i is resized to the larger of the two row counts, and that count is also how many
        // entries are copied per column.
        nrows = Math.Max(arows, irows);
        istart = a.begin();
        dim = 0;

        ok = true;

        // Capacity grows by the larger of the two widths. With icols 3 and acols 2 over a capacity
        // of 4, room for 3+3=6 columns is reserved, so repeated appends do not reallocate every
        // time.
        if ((icols + acols) > i.cols_capacity())
        {
            // Need to expand capacity of columns
            ok = i.reserve(nrows, icols + Math.Max(acols, icols), 1u);
        }

        // Need to resize matrix
        ok &= i.resize(nrows, icols + acols);

        if (ok)
        {
            dim = i.ld();
            // Offset of the first new column: the start of i plus icols columns of dim entries
            // each.
            jstart = i.begin() + dim * (icols);

            // Add content of matrix a to matrix i
            if (lda == nrows && dim == nrows)
            {
                // Both columns are contiguous
                VectorMath.CopyDense2DRange(istart, a, jstart, i, nrows * acols);
            }
            else
            {
                // When either leading dimension differs from nrows, columns are not back to back.
                // Each column of nrows entries is copied on its own, and the two offsets advance
                // by their own leading dimensions.
                uint ii;
                for (ii = 0; ii < acols; ii++)
                {
                    VectorMath.CopyDense2DRange(istart, a, jstart, i, Convert.ToUInt32(nrows));
                    istart += lda;
                    jstart += dim;
                }
            }
        }

        return ok;
    }

    /// <summary>
    /// Appends to j the columns of a whose indices are listed in i, in list order, so an index that
    /// appears twice is appended twice.
    /// </summary>
    public static bool push_back<T, V>(dense2D<T> a, dense1D<V> i, dense2D<T> j)
        where V : new()
        where T : new()
    {
        uint end, nrows;

        var icols = j.cols();
        var rows = a.rows();

        uint dim = i.GetRowCount();

        nrows = Math.Max(rows, j.rows());
        bool ok = true;
        if ((icols + dim) > j.cols_capacity())
        {
            // Need to expand capacity of columns
            j.reserve(nrows, icols + Math.Max(dim, icols), 1u);
        }

        ok = j.resize(nrows, icols + dim);
        if (ok)
        {
            uint pDim = j.ld();
            uint jStart = j.begin() + pDim * icols;

            // Copy the selected columns of a into the new columns of j
            end = dim;
            for (uint col = 0; col < end; col++)
            {
                // Each index is read dynamically and mapped by data_col to the start offset of
                // that column in a's storage.
                dynamic index = i[col];
                VectorMath.CopyDense2DRange<T>((uint)a.data_col(index), a, jStart, j, nrows);
                jStart += pDim;
            }
        }

        return ok;
    }

    #endregion

    #region dense

    /// <summary>
    /// Copies s into m with one flat copy of s.entries() values when both have contiguous storage.
    /// </summary>
    public static void CopyEntries<T>(dense2D<T> s, dense2D<T> m) where T : new()
    {
        // Use a simple memory copy if both matrices are fully contiguous
        if (s.has_contiguous_storage() && m.has_contiguous_storage())
        {
            VectorMath.CopyDense1D<T>(s, m, s.entries());

            return;
        }

        // Otherwise walks the storage of s one segment at a time. A matching cursor in m advances
        // in step, so the loop length is set by s alone.
        dense2D<T>.segment_type end = s.seg_end(),
                                temp1 = s.seg_begin(),
                                temp2 = m.seg_begin();
        while (temp1.lessThan(end))
        {
            VectorMath.CopySegment<T>(temp1, temp2);
            temp1.plusPlus();
            temp2.plusPlus();
        }
    }

    public static void CopyEntriesForward<T>(dense2D<T> a, dense2D<T> i) where T : new()
    {
        CopyEntries(a, i);
    }

    public static void CopyEntriesFrom<T>(dense2D<T> res, uint factor, dense2D<T> a) where T : new()
    {
        CopyEntriesForward(res, a);
    }
    #endregion

    #region others

    /// <summary>
    /// An empty a leaves i unchanged; otherwise i gets a copy of a's entries.
    /// </summary>
    public static void CopyAllEntries<T>(dense2D<T> a, dense2D<T> i) where T : new()
    {
        if (a.empty())
            return;
        CopyEntriesFrom(a, 0, i);
    }

    public static void DispatchFixedProduct<T>(object op, matrix_fixed<T> s, matrix_fixed<T> op2, matrix_fixed<T> m, uint rows, int cols)
        where T : new()
    {
        dynamic scale = op;
        // A zero scale or an empty op2 adds nothing, so m is left as it is.
        if (scale == 0 || op2.empty())
            return;

        // Small products, for example 2 x 4 x 4 = 32, update every entry of m too, since s and
        // op2 need not be symmetric.
        MultiplyFixedGeneral(scale, s, op2, m);
    }

    public static void MultiplyFixedDefault<T>(matrix_fixed<T> s, matrix_fixed<T> op2, matrix_fixed<T> m, uint rows, int cols)
        where T : new()
    {
        // A scale of 1 gives m += s·op2.
        DispatchFixedProduct<T>(1, s, op2, m, rows, cols);
    }

    /// <summary>
    /// Adds op times s·op2 to m entry by entry. For a 2×4 s and a 4×4 op2, each of the 8 entries of
    /// m gains op times a 4-term dot product.
    /// </summary>
    public static void MultiplyFixedGeneral<T>(T op, matrix_fixed<T> s, matrix_fixed<T> op2, matrix_fixed<T> m)
        where T : new()
    {
        uint dim = s.cols();
        uint rows = s.rows();
        uint cols = op2.cols();

        for (uint col = 0; col < cols; col++)
        {
            for (uint row = 0; row < rows; row++)
            {
                // Sums build up in double whatever T is, then are scaled by op.
                double sum = 0;
                for (uint k = 0; k < dim; k++)
                    sum += (dynamic)s.functorMethod(row, k) *
                        (dynamic)op2.functorMethod(k, col);
                m.insertAt(row, col, m.functorMethod(row, col) + (dynamic)op * sum);
            }
        }
    }

    /// <summary>
    /// Same sum as MultiplyFixedGeneral but only where row ≤ col, so just the upper triangle of m,
    /// diagonal included, changes.
    /// </summary>
    public static void MultiplySymmetricFixed<T>(T op, matrix_fixed<T> s, matrix_fixed<T> op2, matrix_fixed<T> m)
        where T : new()
    {
        uint dim;
        double sum;

        dim = s.cols();
        uint cols = op2.cols();
        for (uint col = 0; col < cols; col++)
            for (uint row = 0; row <= col; row++)
            {
                sum = 0;
                for (uint k = 0; k < dim; k++)
                    sum += (dynamic)s.functorMethod(row, k) *
                        (dynamic)op2.functorMethod(k, col);
                m.insertAt(row, col, m.functorMethod(row, col) + (dynamic)op * sum);
            }

    }
    #endregion
}
