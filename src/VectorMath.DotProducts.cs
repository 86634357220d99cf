/*
 * Scales fixed-size matrices and vectors element by element, and forms two-term sums of products
 * from vectors, dense matrices and matrix segments. All arithmetic goes through dynamic, so the
 * `*` and `+` of T are bound at run time rather than checked by the compiler. The scaling methods
 * process four elements per loop pass. They pass a leftover two or three elements to pair and
 * triple helpers, using the same starting index for source and target.
 */
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal static partial class VectorMath
{
    /// <summary>
    /// Writes target[i] = scale * source[i] for i from 0 to count - 1. For example, count 11 gives
    /// two blocks covering indices 0 to 7, leaves count at 3, and sends indices 8 to 10 to
    /// ScaleMatrixTriple starting at index 8. A count of zero writes nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ScaleMatrix<T>(T scale, matrix_fixed<T> source, matrix_fixed<T> target, uint count) where T : new()
    {
        uint index = 0u;
        bool hasBlocks = count >= 4u;
        if (hasBlocks)
        {
            uint blocks = count / 4u;
            // Keeps count mod 4 (11 & 3 = 3), so the tail dispatch below only ever sees 0 to 3
            // remaining elements.
            count &= 3u;
            uint block = 0u;
            while (block < blocks)
            {
                // Through dynamic, the product is resolved for the run-time type of T and
                // converted back to T when stored in target.
                dynamic factor = scale;
                target[index] = factor * source[index];
                target[index + 1u] = factor * source[index + 1u];
                target[index + 2u] = factor * source[index + 2u];
                target[index + 3u] = factor * source[index + 3u];
                index += 4u;
                block += 1u;
            }
        }
        // When count started below 4, the block loop is skipped and index is still 0, so this tail
        // covers the whole input.
        bool oneLeft = count == 1u;
        if (oneLeft)
        {
            dynamic factor = scale;
            target[index] = factor * source[index];
        }
        else
        {
            bool twoLeft = count == 2u;
            if (twoLeft)
            {
                VectorMath.ScaleMatrixPair(scale, index, source, index, target);
            }
            else
            {
                bool threeLeft = count == 3u;
                if (threeLeft)
                {
                    VectorMath.ScaleMatrixTriple(scale, index, source, index, target);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors ScaleMatrix for vector_fixed with the same four-element blocks and the same tail
    /// split.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ScaleVector<T>(T scale, vector_fixed<T> source, vector_fixed<T> target, uint count) where T : new()
    {
        uint index = 0u;
        bool hasBlocks = count >= 4u;
        if (hasBlocks)
        {
            uint blocks = count / 4u;
            count &= 3u;
            uint block = 0u;
            while (block < blocks)
            {
                dynamic factor = scale;
                target[index] = factor * source[index];
                target[index + 1u] = factor * source[index + 1u];
                target[index + 2u] = factor * source[index + 2u];
                target[index + 3u] = factor * source[index + 3u];
                index += 4u;
                block += 1u;
            }
        }
        bool oneLeft = count == 1u;
        if (oneLeft)
        {
            dynamic factor = scale;
            target[index] = factor * source[index];
        }
        else
        {
            bool twoLeft = count == 2u;
            if (twoLeft)
            {
                VectorMath.ScaleVectorPair(scale, index, source, index, target);
            }
            else
            {
                bool threeLeft = count == 3u;
                if (threeLeft)
                {
                    VectorMath.ScaleVectorTriple(scale, index, source, index, target);
                }
            }
        }
    }

    /// <summary>
    /// Returns first[a] * second[b] + first[a + 1] * second[b + 1]. For example, a = 2 and b = 0
    /// give first[2] * second[0] + first[3] * second[1], so each offset plus one must be a valid
    /// index.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T DotProduct<T>(uint firstOffset, vector_fixed<T> first, uint secondOffset, vector_fixed<T> second) where T : new()
    {
        dynamic result = (dynamic)first[firstOffset] * second[secondOffset] + (dynamic)first[firstOffset + 1u] * second[secondOffset + 1u];
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SumDenseProducts<T>(uint firstOffset, dense2D<T> first, uint secondOffset, dense2D<T> second) where T : new()
    {
        // Two-term dot product of the entries of first and second starting at their offsets.
        dynamic result = (dynamic)first.getAt(firstOffset) * second.getAt(secondOffset) + (dynamic)first.getAt(firstOffset + 1u) * second.getAt(secondOffset + 1u);
        // The dynamic sum is converted to T on return; if T has no matching `*` or `+`, the
        // failure surfaces at run time.
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SumVectorDenseProducts<T>(uint vectorOffset, vector_fixed<T> vector, uint denseOffset, dense2D<T> dense) where T : new()
    {
        // Two-term dot product of the vector entries starting at vectorOffset with the dense
        // entries starting at denseOffset.
        dynamic result = (dynamic)vector[vectorOffset] * dense.getAt(denseOffset) + (dynamic)vector[vectorOffset + 1u] * dense.getAt(denseOffset + 1u);
        return result;
    }

    /// <summary>
    /// Pairs segment.at_Index at segmentOffset and segmentOffset + 1 with the vector entries at
    /// vectorOffset and vectorOffset + 1, then adds the two products.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SegmentDotProduct<T>(uint segmentOffset, dense2D<T>.segment_type segment, uint vectorOffset, vector_fixed<T> vector) where T : new()
    {
        dynamic result = (dynamic)segment.at_Index(segmentOffset) * vector[vectorOffset] + (dynamic)segment.at_Index(segmentOffset + 1u) * vector[vectorOffset + 1u];
        return result;
    }
}
