/*
 * Adds a factor times a run of consecutive source entries into matching consecutive target
 * entries, with one variant for each storage type. The arithmetic goes through dynamic, so the +
 * and * operators of the element type T are looked up at run time rather than being constrained at
 * compile time. AddScaledRun unrolls the work into blocks of four and hands any remainder of two
 * or three to helper methods.
 */
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal static partial class VectorMath
{
    /// <summary>
    /// Updates exactly three consecutive entries, reading the source through getAt instead of the
    /// indexer.
    /// </summary>
    public static void AddScaledTriple<T>(dynamic factor, uint sourceIndex, dense2D<T> source, uint targetIndex, vector_fixed<T> target) where T : new()
    {
        target[targetIndex] = target[targetIndex] + factor * source.getAt(sourceIndex);
        target[targetIndex + 1u] = target[targetIndex + 1u] + factor * source.getAt(sourceIndex + 1u);
        target[targetIndex + 2u] = target[targetIndex + 2u] + factor * source.getAt(sourceIndex + 2u);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AddScaledRun<T>(T factor, uint sourceIndex, vector_fixed<T> source, uint targetIndex, vector_fixed<T> target, uint count) where T : new()
    {
        if (count >= 4u)
        {
            // Example: count 7 gives one block of four, and count & 3 leaves 3. After the loop,
            // both indices have moved on by 4, so the tail starts just past the block.
            uint blocks = count / 4u;
            count &= 3u;
            for (uint block = 0u; block < blocks; block++)
            {
                dynamic scale = factor;
                target[targetIndex] = target[targetIndex] + scale * source[sourceIndex];
                target[targetIndex + 1u] = target[targetIndex + 1u] + scale * source[sourceIndex + 1u];
                target[targetIndex + 2u] = target[targetIndex + 2u] + scale * source[sourceIndex + 2u];
                target[targetIndex + 3u] = target[targetIndex + 3u] + scale * source[sourceIndex + 3u];
                sourceIndex += 4u;
                targetIndex += 4u;
            }
        }

        // A count of zero, or a multiple of four after the blocks, matches none of these cases and
        // adds nothing more.
        if (count == 1u)
        {
            dynamic scale = factor;
            target[targetIndex] = target[targetIndex] + scale * source[sourceIndex];
            return;
        }

        if (count == 2u)
        {
            AddScaledPair<T>(factor, sourceIndex, source, targetIndex, target);
            return;
        }

        if (count == 3u)
        {
            AccumulateScaledVector<T>(factor, sourceIndex, source, targetIndex, target);
        }
    }

    /// <summary>
    /// Same update as AddScaledRun on dense storage: target[targetIndex + k] += factor *
    /// source[sourceIndex + k] for k below count. Positions index the storage as data_col gives
    /// them.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AddScaledDenseRun<T>(T factor, uint sourceIndex, dense1D<T> source, uint targetIndex, dense1D<T> target, uint count) where T : new()
    {
        // Converting once to dynamic lets the loop apply T's operators, which a generic T cannot
        // use directly.
        dynamic scale = factor;
        for (uint k = 0u; k < count; k++)
        {
            target[targetIndex + k] = target[targetIndex + k] + scale * source[sourceIndex + k];
        }
    }
}
