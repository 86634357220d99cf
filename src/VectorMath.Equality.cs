/*
 * Computes dot products and equality checks over short runs of consecutive elements, reading three
 * (or two) values from a given start offset in each container, and appends whole containers to the
 * end of a dense1D. Element arithmetic and comparison go through dynamic, so operators are
 * resolved at runtime for the concrete T. Both push_back overloads grow capacity if needed,
 * resize, then copy the source after the existing elements.
 */
using System;
using System.Runtime.CompilerServices;

internal static partial class VectorMath
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T DotProduct2<T>(uint first, devDept.Meshing.vector_fixed<T> left, uint second, devDept.Meshing.vector_fixed<T> right) where T : new()
    {
        // The new() constraint gives T no operators, so values go through dynamic; for left
        // (1,2,3) and right (4,5,6) the result is 4+10+18 = 32.
        dynamic x = left[first];
        dynamic y = left[first + 1u];
        dynamic z = left[first + 2u];
        return (T)(x * right[second] + y * right[second + 1u] + z * right[second + 2u]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SegmentDotProduct2<T>(uint first, devDept.Meshing.dense2D<T>.segment_type segment, uint second, devDept.Meshing.vector_fixed<T> right) where T : new()
    {
        dynamic x = segment.at_Index(first);
        dynamic y = segment.at_Index(first + 1u);
        dynamic z = segment.at_Index(first + 2u);
        return (T)(x * right[second] + y * right[second + 1u] + z * right[second + 2u]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AreLeadingPairsEqual<T>(uint first, devDept.Meshing.vector_fixed<T> vector, uint second, devDept.Meshing.dense2D<T> matrix) where T : new()
    {
        dynamic x = vector[first];
        dynamic y = vector[first + 1u];
        // Only two elements are compared, and && short-circuits, so matrix[second + 1u] is not
        // read when the first pair differs.
        return (bool)(x == matrix[second] && y == matrix[second + 1u]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AreTriplesEqual<T>(uint first, devDept.Meshing.vector_fixed<T> vector, uint second, devDept.Meshing.dense2D<T> matrix) where T : new()
    {
        dynamic x = vector[first];
        dynamic y = vector[first + 1u];
        dynamic z = vector[first + 2u];
        return (bool)(x == matrix.getAt(second) && (y == matrix.getAt(second + 1u) && z == matrix.getAt(second + 2u)));
    }

    public static bool push_back<T>(devDept.Meshing.dense1D<T> source, devDept.Meshing.dense1D<T> target) where T : new()
    {
        uint sourceCount = source.GetRowCount();
        uint targetCount = target.GetRowCount();
        bool ok;
        uint sourceStart = source.begin();
        ok = true;
        // An empty source leaves the target untouched and counts as success.
        if (sourceCount == 0u)
        {
            return true;
        }
        // With targetCount 4, sourceCount 3 and capacity 5, 7 > 5 so reserve asks for 4 + max(3,4)
        // = 8.
        if (sourceCount + targetCount > target.capacity())
        {
            ok = target.reserve(targetCount + Math.Max(sourceCount, targetCount), 1u);
        }
        // The reserve result is combined with the resize result, so a failure in either skips the
        // copy and returns false.
        ok &= target.resize(sourceCount + targetCount);
        if (ok)
        {
            // The copy starts after the old elements, so they keep their positions.
            uint targetStart = target.begin() + targetCount;
            CopyDense1DRange<T>(sourceStart, source, targetStart, target, sourceCount);
        }
        return ok;
    }

    public static bool push_back<T, V>(devDept.Meshing.vector_fixed<V> source, devDept.Meshing.dense1D<T> target) where T : new() where V : new()
    {
        uint sourceCount = source.size();
        uint targetCount = target.GetRowCount();
        bool ok;
        // A vector_fixed is always read from index 0, and its element type V may differ from T.
        uint sourceStart = 0u;
        ok = true;
        if (sourceCount == 0u)
        {
            return true;
        }
        if (sourceCount + targetCount > target.capacity())
        {
            ok = target.reserve(targetCount + Math.Max(sourceCount, targetCount), 1u);
        }
        ok &= target.resize(sourceCount + targetCount);
        if (ok)
        {
            uint targetStart = target.begin() + targetCount;
            CopyVectorToDense1D<V, T>(sourceStart, source, targetStart, target, sourceCount);
        }
        return ok;
    }
}
