/*
 * Each of the four methods reads three consecutive source elements from one offset, subtracts
 * three consecutive subtrahend elements from another offset, and stores the three differences in
 * consecutive target slots from a third offset. The methods differ only in container types and in
 * how they read elements. Arithmetic goes through dynamic, so subtraction for T is bound at run
 * time, and a T without it fails only when called.
 */
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal static partial class VectorMath
{
    public static void SubtractDenseIntoVector<T>(uint sourceOffset, vector_fixed<T> source, uint subtrahendOffset, dense2D<T> subtrahend, uint targetOffset, dynamic target) where T : new()
    {
        // All three source elements are read before any write, so a target that shares storage
        // with the source still gets the original operands.
        dynamic first = source[sourceOffset];
        dynamic second = source[sourceOffset + 1];
        dynamic third = source[sourceOffset + 2];
        // For source values 5, 7, 9 and subtrahend values 1, 2, 3, the target receives 4, 5, 6.
        // Because target is dynamic, its indexer is also bound at run time.
        target[targetOffset] = first - subtrahend.getAt(subtrahendOffset);
        target[targetOffset + 1u] = second - subtrahend.getAt(subtrahendOffset + 1u);
        target[targetOffset + 2u] = third - subtrahend.getAt(subtrahendOffset + 2u);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubtractSegmentIntoVector<T>(uint sourceOffset, dense2D<T>.segment_type source, uint subtrahendOffset, vector_fixed<T> subtrahend, uint targetOffset, vector_fixed<T> target) where T : new()
    {
        dynamic first = source.at_Index(sourceOffset);
        dynamic second = source.at_Index(sourceOffset + 1);
        dynamic third = source.at_Index(sourceOffset + 2);
        target[targetOffset] = first - subtrahend[subtrahendOffset];
        target[targetOffset + 1] = second - subtrahend[subtrahendOffset + 1];
        target[targetOffset + 2] = third - subtrahend[subtrahendOffset + 2];
    }

    public static void SubtractMatrixSegmentIntoVector<T>(uint sourceOffset, matrix_fixed<T>.segment_type source, uint subtrahendOffset, vector_fixed<T> subtrahend, uint targetOffset, vector_fixed<T> target) where T : new()
    {
        dynamic first = source[sourceOffset];
        dynamic second = source[sourceOffset + 1];
        dynamic third = source[sourceOffset + 2];
        target[targetOffset] = first - subtrahend[subtrahendOffset];
        target[targetOffset + 1] = second - subtrahend[subtrahendOffset + 1];
        target[targetOffset + 2] = third - subtrahend[subtrahendOffset + 2];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubtractVectorIntoArray<T>(uint sourceOffset, vector_fixed<T> source, uint subtrahendOffset, vector_fixed<T> subtrahend, uint targetOffset, T[] target) where T : new()
    {
        dynamic first = source[sourceOffset];
        dynamic second = source[sourceOffset + 1];
        dynamic third = source[sourceOffset + 2];
        // Storing into T[] converts the dynamic difference to T at run time and throws if that
        // conversion is not possible.
        target[targetOffset] = first - subtrahend[subtrahendOffset];
        target[targetOffset + 1] = second - subtrahend[subtrahendOffset + 1];
        target[targetOffset + 2] = third - subtrahend[subtrahendOffset + 2];
    }
}
