/*
 * Each method adds m times consecutive source entries, from row, onto consecutive result entries,
 * from cidx, in place. Arithmetic goes through dynamic, so operators are resolved at run time and
 * the sum is cast back to T.
 */
using devDept.Meshing;

    static partial class VectorMath
    {
        // adds two scaled entries of a dense 2D matrix onto a fixed vector.
        // uses hand unrolling by two
        static public void AccumulateScaledFromDense2D<T>(object m, uint row, dense2D<T> _this, uint cidx, vector_fixed<T> result) where T : new()
        {
            uint true_idx = cidx;

            // For example, m=2, _this[row]=3 and result[cidx]=1 leave result[cidx]=7.
            result[true_idx] = (T)(result[true_idx] + (dynamic)m * _this[row]);

            result[true_idx + 1] = (T)(result[true_idx + 1] + (dynamic)m * _this[row + 1]);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static public void AccumulateScaledVector<T>(object m, uint row, vector_fixed<T> _this, uint cidx, vector_fixed<T> result) where T : new()
        {
            // This method handles three entries, so both row+2 and cidx+2 must be valid indices.
            result[cidx] = (T)(result[cidx] + (dynamic)m * _this[row]);
            result[cidx + 1] = (T)(result[cidx + 1] + (dynamic)m * _this[row + 1]);
            result[cidx + 2] = (T)(result[cidx + 2] + (dynamic)m * _this[row + 2]);
        }


        static public void AccumulateScaledIntoDense1D<T>(object m, uint row, vector_fixed<T> _this, uint cidx, dense1D<T> result) where T : new()
        {
            uint true_idx = cidx;

            // getAt reads the old value, and insert then writes the new sum at the same index.
            result.insert(true_idx, result.getAt(true_idx) + (dynamic)m * _this[row]);
            result.insert(true_idx + 1, result.getAt(true_idx + 1) + (dynamic)m * _this[row + 1]);
        }

    }
