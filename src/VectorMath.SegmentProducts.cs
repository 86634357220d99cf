using System.Runtime.CompilerServices;
using devDept.Meshing;

    /// <summary>
    /// Helper functions for shorter notations working on blocks.
    /// </summary>
    static partial class VectorMath
    {
        /// <summary>
        /// p[n..n+2] := i[a..a+2] ⨯ m[j..j+2].
        /// </summary>
        /// <param name="a">index of the first element in i</param>
        /// <param name="i">left operand</param>
        /// <param name="j">index of the first element in m</param>
        /// <param name="m">right operand</param>
        /// <param name="n">index of the first element in p</param>
        /// <param name="p">result</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CrossProductVectors<T>(uint a, vector_fixed<T> i, uint j, vector_fixed<T> m, uint n, vector_fixed<T> p) where T : new()
        {
            // The three components of m are read into locals before any write to p, so the result
            // stays correct when p is the same vector as m. The same is not done for i, so p must
            // not overlap i[a..a+2].
            dynamic s = m[j], v = m[j + 1], x = m[j + 2];
            // dynamic defers the arithmetic on T to run time; a T without * and - fails here, not
            // at compile time.
            p[n] = i[a + 1] * x - i[a + 2] * v;
            // Example: i = (1,0,0), m = (0,1,0) gives p = (0,0,1).
            p[n + 1] = i[a + 2] * s - i[a] * x;
            p[n + 2] = i[a] * v - i[a + 1] * s;
        }
        /// <summary>
        /// Applies SubtractBlock to a, i and j over the full length of a.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CrossVectors<T>(vector_fixed<T> a, vector_fixed<T> i, vector_fixed<T> j) where T : new()
        {
            // All three vectors start at offset 0 and the length is taken from a, so i and j must
            // hold at least a.size() elements.
            SubtractBlock<T>(0, a, 0, i, 0, j, (uint)a.size());
        }
        /// <summary>
        /// Applies SubtractVectorSegment to a, the segment i and j over the full length of a.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CrossVectorSegment<T>(vector_fixed<T> a, dense2D<T>.segment_type i, vector_fixed<T> j) where T : new()
        {
            // The segment i is addressed from its own begin() rather than 0, while a and j start
            // at 0.
            SubtractVectorSegment<T>(0, a, i.begin(), i, 0, j, (uint)a.size());
        }
        /// <summary>
        /// Applies SubtractDenseRows to a, i and j over the full length of a.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CrossDenseMatrices<T>(dense2D<T> a, dense2D<T> i, vector_fixed<T> j) where T : new()
        {
            SubtractDenseRows<T>(a.begin(), a, i.begin(), i, 0, j, (uint)a.entries());
        }
        /// <summary>
        /// Applies SubtractSegments to the segments a, i and the runtime-bound target j.
        /// </summary>
        public static void CopySegmentIfTrue<T>(dense2D<T>.segment_type a, dense2D<T>.segment_type i, dynamic j) where T : new()
        {
            // j is dynamic, so begin() and the overload of SubtractSegments are resolved at run
            // time from j's actual type.
            SubtractSegments<T>(a.begin(), a, i.begin(), i, j.begin(), j, a.size());
        }
        /// <summary>
        /// Applies SubtractSegments to the segments a, i and the vector j.
        /// </summary>
        public static void MultiplySegmentByVector<T>(dense2D<T>.segment_type a, dense2D<T>.segment_type i, vector_fixed<T> j) where T : new()
        {
            // The length is a.size() unconverted, unlike the uint cast used by the full-vector
            // helpers.
            SubtractSegments<T>(a.begin(), a, i.begin(), i, 0, j, a.size());
        }
        /// <summary>
        /// Applies SubtractSegments to the segments a, i and the vector j.
        /// </summary>
        public static void MultiplySegmentByDense1D<T>(dense2D<T>.segment_type a, dense2D<T>.segment_type i, dense1D<T> j) where T : new()
        {
            SubtractSegments<T>(a.begin(), a, i.begin(), i, j.begin(), j, a.size());
        }
        /// <summary>
        /// Applies SubtractVectors to the segment a, i and j over the full length of a.
        /// </summary>
        public static void CrossMatrixSegment<T>(matrix_fixed<T>.segment_type a, vector_fixed<T> i, vector_fixed<T> j) where T : new()
        {
            SubtractVectors<T>(0, a, 0, i, 0, j, (uint)a.size());
        }
    }
