/*
 * Multiplies two or three consecutive elements of a container, starting at index i, by the scalar
 * a, in place. Each method casts a to dynamic because a generic T has no multiply operator at
 * compile time.
 */
using System.Runtime.CompilerServices;

internal static partial class VectorMath2
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ScaleSegmentPair<T>(T a, uint i, devDept.Meshing.dense2D<T>.segment_type j) where T : new()
    {
        // The * operator binds at run time to T's own operator, so a T without one fails only when
        // called.
        dynamic m = a;
        j[i] *= m;
        j[i + 1] *= m;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ScaleVectorPair<T>(T a, uint i, devDept.Meshing.dense1D<T> j) where T : new()
    {
        dynamic m = a;
        // The product is dynamic, so insert receives a value converted back to T at run time.
        j.insert(i, j.getAt(i) * m);
        j.insert(i + 1, j.getAt(i + 1) * m);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ScaleFixedPair<T>(T a, uint i, devDept.Meshing.vector_fixed<T> j) where T : new()
    {
        dynamic m = a;
        // Through a dynamic local the product stays dynamic, and assigning it converts back to T
        // at run time.
        dynamic ti = j[i];
        j[i] = ti * m;
        ti = j[i + 1];
        j[i + 1] = ti * m;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ScaleSegmentTriple<T>(T a, uint i, devDept.Meshing.dense2D<T>.segment_type j) where T : new()
    {
        dynamic m = a;
        dynamic ti = j.at_Index(i);
        ti *= m;
        dynamic ti1 = j.at_Index(i + 1);
        ti1 *= m;
        dynamic ti2 = j.at_Index(i + 2);
        ti2 *= m;

        // Writes start only after all three values have been read and scaled.
        j.insert_at(i, ti);
        j.insert_at(i + 1, ti1);
        j.insert_at(i + 2, ti2);
    }
}
