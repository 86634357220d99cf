/*
 * Sums the squares of an array prefix and turns DenseAlgorithms index searches into positions in
 * vector types; each member is a static inlinable helper with no shared state.
 */
using devDept.Meshing;

internal static partial class VectorMath2
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static double SumOfSquares<T>(T[] a, uint i) where T : new()
    {
        double result = 0.0;
        uint j = 0;
        uint pref_n;
        // Whole groups of four are summed in an unrolled loop and i is cut to the remainder; for
        // example i=7 gives one group (elements 0–3), leaving i=3 and j=4.
        if (i >= 4)
        {
            pref_n = i / 4;
            i &= 3;
            for (uint n = 0; n < pref_n; n++, j += 4)
            {
                // dynamic resolves the multiplications and additions at runtime, so T must support
                // them.
                dynamic p = a[j];
                dynamic s = a[j + 1];
                dynamic v = a[j + 2];
                dynamic x = a[j + 3];
                result += p * p + s * s;
                result += v * v + x * x;
            }
        }
        // The leftover elements start at j; a remainder of zero adds nothing.
        if (i == 1)
        {
            dynamic last = a[j];
            result += last * last;
        }
        else if (i == 2)
        {
            result += SquaredLengthPairArray<T>(j, a);
        }
        else if (i == 3)
        {
            result += SquaredNormOfArray<T>(j, a);
        }
        return result;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static uint VectorLength<T>(vector_fixed<T> a) where T : new() => DenseAlgorithms.MaxIndexFixed<T>(0u, a.end(), a) - 0;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static uint DenseLength<T>(dense1D<T> a) where T : new()
    {
        // Subtracting begin makes the found index relative to the start of a.
        return DenseAlgorithms.MinIndex<T>(a.begin(), a.end(), a) - a.begin();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static uint VectorEndIndex<T>(vector_fixed<T> a) where T : new() => DenseAlgorithms.MinIndexFixed<T>(0u, a.end(), a);
}
