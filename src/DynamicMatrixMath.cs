/*
 * Determinants of small matrices are computed through dynamic dispatch, with ReadDynamicValue
 * choosing the 1x1, 2x2 or 3x3 formula by the height MIN_HEIGHT reports.
 */
using System;

internal static partial class DynamicMatrixMath {
    /// <summary>
    /// Expands along the first column; b, c and d cache entries that each appear in two cofactors.
    /// </summary>
    public static T Determinant3x3<T>(devDept.Meshing.matrix_fixed<T> a) where T : new() {
        dynamic b = a.functorMethod(1, 1);
        dynamic c = a.functorMethod(0, 1);
        dynamic d = a.functorMethod(2, 1);
        return a.functorMethod(0, 0) * (b * a.functorMethod(2, 2) - d * a.functorMethod(1, 2))
             - a.functorMethod(1, 0) * (c * a.functorMethod(2, 2) - d * a.functorMethod(0, 2))
             + a.functorMethod(2, 0) * (c * a.functorMethod(1, 2) - b * a.functorMethod(0, 2));
    }

    /// <summary>
    /// Raises i to a's row count if larger, never lowering it; when begin() is not below end(), i
    /// is left as given.
    /// </summary>
    public static void FindMaxExtent<T>(devDept.Meshing.dense2D<T> a, ref uint i) where T : new() {
        for (uint j = a.begin(); j < a.end(); j++) {
            uint k = MeasureExtent<T>(a);
            i = Math.Max(i, k);
        }
    }

    /// <summary>
    /// The extent of a matrix is the length of its columns.
    /// </summary>
    public static uint MeasureExtent<T>(devDept.Meshing.dense2D<T> a) where T : new() {
        return a.rows();
    }

    /// <summary>
    /// For [[1,2],[3,4]] this gives 1*4 - 3*2 = -2.
    /// </summary>
    public static T Determinant2x2<T>(dynamic a) where T : new() {
        return a(0, 0) * a(1, 1) - a(1, 0) * a(0, 1);
    }

    public static T ReadDynamicValue<T>(dynamic a) where T : new() {
        uint b = a.MIN_HEIGHT();
        dynamic c = null;

        // Heights other than 1, 2 or 3 leave c null.
        if (b == 1)
            c = a.MIN_RADIUS(0, 0);
        else if (b == 2)
            c = Determinant2x2<T>(a);
        else if (b == 3)
            c = Determinant3x3<T>(a);

        return c;
    }
}
