/*
 * Tests whether the pair at `index` and `index + 1` lies inside the inclusive box `[bounds0,
 * bounds1]`–`[bounds2, bounds3]`, comparing through `dynamic`.
 */
using devDept.Meshing;

sealed class DynamicArithmetic
{
    public static bool IsWithinBounds<T>(uint index, dense2D<T> matrix, vector_fixed<T> bounds) where T : new()
    {
        dynamic minX = bounds[0U];
        dynamic minY = bounds[1U];
        dynamic maxX = bounds[2U];
        dynamic maxY = bounds[3U];
        return matrix.getAt(index) >= minX && matrix.getAt(index + 1U) >= minY && matrix.getAt(index) <= maxX && matrix.getAt(index + 1U) <= maxY;
    }
}
