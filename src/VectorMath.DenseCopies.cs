/*
 * Copies elements between dense1D, dense2D and vector_fixed containers or a uint array, and
 * computes scaled component-wise differences. Each routine takes explicit start indices and
 * advances source and target offsets together. Generic arithmetic and cross-type copies go through
 * dynamic, so operators and conversions bind at run time and a missing one throws then. No method
 * checks sizes or bounds, so every touched index must exist.
 */
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal static partial class VectorMath
{
    //functions for basic operation, T = type, V = type2

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyDense1D<T>(dense1D<T> source, dense1D<T> target, uint size) where T : new()
    {
        // Entry k is passed to insert at the same k, so the first size entries line up one to one
        // and size zero copies nothing.
        for (uint k = 0; k < size; k++)
            target.insert(k, source.getAt(k));
       
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyDense1DRange<T>(uint sourceIndex, dense1D<T> source, uint targetIndex, dense1D<T> target, uint size) where T : new()
    {
        // For example, sourceIndex 4, targetIndex 0 and size 3 move source entries 4, 5, 6 into
        // target slots 0, 1, 2.
        for (uint s = 0; s < size; s++)
        {
            target.insert(targetIndex, source.getAt(sourceIndex));
            sourceIndex++; targetIndex++;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyVectorToDense1D<T, V>(uint sourceIndex, vector_fixed<T> source, uint targetIndex, dense1D<V> target, uint size) where T : new() where V : new()
    {
        for (uint s = 0; s < size; s++)
        {
            // Reading into dynamic lets insert on a dense1D<V> accept a T value, but the run-time
            // binder must find a conversion from T to V or the call throws.
            dynamic value = source[sourceIndex];
            target.insert(targetIndex, value);
            sourceIndex++; targetIndex++;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyVectorToDense2D<T>(uint sourceIndex, vector_fixed<T> source, uint targetIndex, dense2D<T> target) where T : new()
    {
        
        target.insert(targetIndex, source[sourceIndex]);
        target.insert(targetIndex + 1, source[sourceIndex + 1]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyDense2DToVector<T>(uint sourceIndex, dense2D<T> source, uint targetIndex, vector_fixed<T> target) where T : new()
    {
        target[targetIndex] = source.getAt(sourceIndex);
        target[targetIndex + 1] = source.getAt(sourceIndex + 1);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyVectorPair<T>(uint sourceIndex, vector_fixed<T> source, uint targetIndex, vector_fixed<T> target) where T : new()
    {
        target[targetIndex] = source[sourceIndex];
        target[targetIndex + 1] = source[sourceIndex + 1];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void StoreIndexPair<T>(uint sourceIndex, vector_fixed<T> source, uint targetIndex, uint[] target) where T : new()
    {
        dynamic index = sourceIndex;
        // T values are stored into a uint array through dynamic, so a conversion to uint must
        // exist at run time or the assignment throws.
        target[targetIndex] = source[index];
        target[targetIndex + 1] = source[index + 1];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ScaleVectorDifference<T>(T scale, vector_fixed<T> minuend, vector_fixed<T> subtrahend, vector_fixed<T> result) where T : new() //scale is a scalar
    {
        // Only components 0 to 2 are used: scale 2, minuend (5,4,3) and subtrahend (1,1,1) give
        // result (8,6,4).
        dynamic x = minuend[0];
        dynamic y = minuend[1];
        dynamic z = minuend[2];
        result[0] = scale * (x - subtrahend[0]);
        result[1] = scale * (y - subtrahend[1]);
        result[2] = scale * (z - subtrahend[2]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ScaleDenseDifference<T>(T scale, uint minuendIndex, dense2D<T> minuend, uint subtrahendIndex, dense2D<T> subtrahend, uint resultIndex, vector_fixed<T> result) where T : new() //scale is a scalar
    {
        // Same formula as the method above, but each operand starts at its own offset, so
        // three-entry blocks inside larger dense2D storage can be combined.
        dynamic x = minuend.getAt(minuendIndex);
        dynamic y = minuend.getAt(minuendIndex + 1);
        dynamic z = minuend.getAt(minuendIndex + 2);
        result[resultIndex] = scale * (x - subtrahend.getAt(subtrahendIndex));
        result[resultIndex + 1] = scale * (y - subtrahend.getAt(subtrahendIndex + 1));
        result[resultIndex + 2] = scale * (z - subtrahend.getAt(subtrahendIndex + 2));
    }

    /// <summary>
    /// The same as ScaleDenseDifference for count consecutive entries instead of three.
    /// </summary>
    public static void ScaleDenseBlocks<T>(T scale, uint minuendIndex, dense2D<T> minuend, uint subtrahendIndex, dense2D<T> subtrahend, uint resultIndex, vector_fixed<T> result, uint count) where T : new()
    {
        // With count 3 this matches ScaleDenseDifference exactly; count zero leaves result
        // untouched.
        for (uint k = 0; k < count; k++)
        {
            dynamic x = minuend.getAt(minuendIndex + k);
            result[resultIndex + k] = scale * (x - subtrahend.getAt(subtrahendIndex + k));
        }
    }
}
