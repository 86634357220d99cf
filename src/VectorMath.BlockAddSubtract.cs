/*
 * Element-wise subtraction and addition over fixed-size vectors for any generic element type, with
 * the arithmetic bound at runtime through dynamic because T has no operator constraint.
 * SubtractBlock handles four elements per pass, then hands any one, two or three leftover elements
 * to a single step or to the pair and triple helpers. Each method takes a start index for every
 * operand.
 */
using devDept.Meshing;

    static partial class VectorMath
    {
        /// <summary>
        /// Both b elements are read into locals before result is written, so a result that shares
        /// storage with b at the same offset still sees the original values.
        /// </summary>
        public static void SubtractPair<T>(uint aIndex, matrix_fixed<T>.segment_type a, uint bIndex, vector_fixed<T> b, uint resultIndex, vector_fixed<T> result)
            where T : new()
        {
            dynamic b0 = b[bIndex];
            dynamic b1 = b[bIndex + 1];
            result[resultIndex] = a[aIndex] - b0;
            result[resultIndex + 1] = a[aIndex + 1] - b1;
        }

        /// <summary>
        /// Loop unrolled for speed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void SubtractBlock<T>(uint aIndex, vector_fixed<T> a, uint bIndex, vector_fixed<T> b, uint resultIndex, vector_fixed<T> result, uint count)
            where T : new()
        {
            if (count >= 4)
            {
                // For count 11, blocks is 2 (eight elements) and count & 3 leaves 3, which goes to
                // SubtractVectors.
                uint blocks = count / 4;
                count &= 3;
                for (uint block = 0; block < blocks; ++block)
                {
                    // All four b values are read before any write, so in-place subtraction into b
                    // stays correct.
                    dynamic b0 = b[bIndex];
                    dynamic b1 = b[bIndex + 1];
                    dynamic b2 = b[bIndex + 2];
                    dynamic b3 = b[bIndex + 3];
                    result[resultIndex] = a[aIndex] - b0;
                    result[resultIndex + 1] = a[aIndex + 1] - b1;
                    result[resultIndex + 2] = a[aIndex + 2] - b2;
                    result[resultIndex + 3] = a[aIndex + 3] - b3;
                    // Advancing the indices lets the remainder branch start just past the last
                    // full block.
                    aIndex += 4;
                    bIndex += 4;
                    resultIndex += 4;
                }
            }
            // A remainder of zero matches no branch and writes nothing.
            if (count == 1)
            {
                dynamic b0 = b[bIndex];
                result[resultIndex] = a[aIndex] - b0;
            }
            else if (count == 2)
            {
                SubtractFixedPairToFixed(aIndex, a, bIndex, b, resultIndex, result);
            }
            else if (count == 3)
            {
                SubtractVectors(aIndex, a, bIndex, b, resultIndex, result);
            }
        }

        /// <summary>
        /// result[resultIndex + k] := a[aIndex + k] + b[bIndex + k] for k below count; result may be
        /// a or b itself.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void AddBlock<T>(uint aIndex, vector_fixed<T> a, uint bIndex, vector_fixed<T> b, uint resultIndex, vector_fixed<T> result, uint count)
            where T : new()
        {
            // A count of zero skips the loop, leaving result untouched.
            for (uint k = 0; k < count; ++k)
            {
                dynamic b0 = b[bIndex + k];
                result[resultIndex + k] = a[aIndex + k] + b0;
            }
        }
    }
