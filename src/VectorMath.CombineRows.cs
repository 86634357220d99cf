/*
 * Both methods linearly interpolate three consecutive elements, taking start values from one
 * source and end values from another, and write the results into three consecutive target slots.
 * They differ only in how they read the sources.
 */
using System.Runtime.CompilerServices;

static partial class VectorMath
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CombineDenseRows<T>(T factor, uint fromIndex, devDept.Meshing.dense2D<T> from, uint toIndex, devDept.Meshing.dense2D<T> to, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
    {
        // With dynamic, the +, - and * on T are resolved at runtime.
        dynamic x = from.getAt(fromIndex);
        dynamic y = from.getAt(fromIndex + 1);
        dynamic z = from.getAt(fromIndex + 2);
        // For example, factor 0.25, x 2 and an end value of 6 give 2 + 0.25 * 4 = 3. A factor of 0
        // copies the start value and 1 gives the end value.
        target[targetIndex] = x + factor * (to.getAt(toIndex) - x);
        target[targetIndex + 1] = y + factor * (to.getAt(toIndex + 1) - y);
        target[targetIndex + 2] = z + factor * (to.getAt(toIndex + 2) - z);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CombineVectorRows<T>(T factor, uint fromIndex, devDept.Meshing.vector_fixed<T> from, uint toIndex, devDept.Meshing.vector_fixed<T> to, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
    {
        // All three start values are read before any write, so a target range that overlaps from
        // still uses the original values.
        dynamic x = from[fromIndex];
        dynamic y = from[fromIndex + 1];
        dynamic z = from[fromIndex + 2];
        target[targetIndex] = x + factor * (to[toIndex] - x);
        target[targetIndex + 1] = y + factor * (to[toIndex + 1] - y);
        target[targetIndex + 2] = z + factor * (to[toIndex + 2] - z);
    }
}
