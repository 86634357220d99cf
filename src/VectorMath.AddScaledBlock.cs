/*
 * Adds zs times s elements of xs, read from index i, onto ys from index j. Whole groups of four
 * run in an unrolled loop, and a leftover one, two or three elements take separate tail branches.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using devDept.Meshing;

    static partial class VectorMath
    {
        /// Adds a scaled vector segment to a dense vector segment, unrolled by four.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddScaledBlock<T>(T zs, uint i, vector_fixed<T> xs, uint j, dense1D<T> ys, uint s)
            where T : new ()
        {
            if (s >= 4u)
            {
                // For s = 10, b = 2 blocks cover eight elements, then s & 3 leaves 2 for the tail,
                // with i and j already advanced by eight.
                uint b = s / 4u;
                s &= 3u;
                for (uint c = 0; c < b; c++)
                {
                    // T has no arithmetic constraint, so the scalar goes through dynamic to bind *
                    // and + at run time.
                    dynamic d = zs;
                    ys[j] = ys[j] + d * xs[i];
                    ys[j + 1] = ys[j + 1] + d * xs[i + 1];
                    ys[j + 2] = ys[j + 2] + d * xs[i + 2];
                    ys[j + 3] = ys[j + 3] + d * xs[i + 3];
                    i += 4;
                    j += 4;
                }
            }
            if (s == 1u)
            {
                dynamic d = zs;
                ys[j] = ys[j] + d * xs[i];
                return;
            }
            if (s == 2u)
            {
                AccumulateScaledIntoDense1D(zs, i, xs, j, ys);
                return;
            }
            if (s == 3u)
            {
                AddScaledVector(zs, i, xs, j, ys);
            }
        }
    }
