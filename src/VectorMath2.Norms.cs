internal static partial class VectorMath2 {
    /// <summary>
    /// Adds entries a and a+1. Holding the second read in a dynamic makes the addition bind at run
    /// time, since T carries no operator constraint. The sum is then converted back to T at run
    /// time.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static T SumTwo<T>(uint a, devDept.Meshing.dense1D<T> i) where T : new() {
        dynamic next = i[a + 1u];
        return i[a] + next;
    }
    /// <summary>
    /// Does the same two-entry sum as SumTwo, but reads from a vector_fixed instead of a dense1D.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static T SumTwoFixed<T>(uint a, devDept.Meshing.vector_fixed<T> i) where T : new() {
        dynamic next = i[a + 1u];
        return i[a] + next;
    }
    /// <summary>
    /// Adds entries a, a+1 and a+2 with run-time binding, as SumTwo does for two entries.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static T SumThree<T>(uint a, devDept.Meshing.dense1D<T> i) where T : new() {
        dynamic next = i[a + 1u];
        dynamic third = i[a + 2u];
        return i[a] + next + third;
    }
    /// <summary>
    /// Does the same three-entry sum as SumThree, reading from a vector_fixed.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static T SumThreeFixed<T>(uint a, devDept.Meshing.vector_fixed<T> i) where T : new() {
        dynamic next = i[a + 1u];
        dynamic third = i[a + 2u];
        return i[a] + next + third;
    }
    /// <summary>
    /// Passes the vector and its own size to DotProduct. No square root is taken here, so the
    /// result is exactly what DotProduct returns.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static double VectorNorm<T>(devDept.Meshing.vector_fixed<T> a) where T : new() {
        return VectorMath2.DotProduct<T>(a, a.size());
    }
    /// <summary>
    /// Returns SumOfSquares over the whole segment as it is, with no square root.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static double SegmentNorm<T>(devDept.Meshing.dense2D<T>.segment_type a) where T : new() {
        return VectorMath2.SumOfSquares<T>(a, a.size());
    }
    /// <summary>
    /// Squares entries a and a+1 and adds them; for example, 3 and 4 give 25. The dynamic result
    /// must convert to double at run time, or the call fails.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static double SquaredLengthPair<T>(uint a, devDept.Meshing.vector_fixed<T> i) where T : new() {
        dynamic first = i[a];
        dynamic second = i[a + 1u];
        return first * first + second * second;
    }
    /// <summary>
    /// Computes the same squared length over a plain array, casting a to int for the indexing.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static double SquaredLengthPairArray<T>(uint a, T[] i) where T : new() {
        dynamic first = i[(int)a];
        dynamic second = i[(int)a + 1];
        return first * first + second * second;
    }
    /// <summary>
    /// Computes the same squared length over a dense2D segment.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static double SquaredLengthPairSegment<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i) where T : new() {
        dynamic first = i[a];
        dynamic second = i[a + 1u];
        return first * first + second * second;
    }
}
