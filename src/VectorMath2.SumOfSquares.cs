internal static partial class VectorMath2
{
    /// <summary>
    /// Accumulates squared elements of a into a double, reading them as dynamic so the
    /// multiplication resolves at run time for T.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]

    public static double
    SumOfSquares<T>(devDept.Meshing.dense2D<T>.segment_type a, uint i)
    where T : new()
    {
        double j = 0;
        uint m = 0;
        uint n;

        dynamic p, s, v, x, @as;

        if (i >= 4)
        {
            // For i = 7, by = 1 and i becomes 3, so one pass covers elements 0 to 3 and the
            // leftover work starts at m = 4.
            uint by = i / 4;
            i &= 3;
            //Remainder

            for (n = 0; n < by; n++)
            {
                p = a[m];
                s = a[m + 1];
                v = a[m + 2];
                x = a[m + 3];

                j += p * p + s * s;
                j += v * v + x * x;

                //Increase access to next 4
                m += 4;
            }
        }

        // When i is 0 or a multiple of 4, no branch runs; 2 or 3 leftovers go to helpers starting
        // at m.
        if (i == 1)
        {
            @as = a[m];
            j += @as * @as;
        }
        else if (i == 2)
        {
            j += SquaredLengthPairSegment<T>(m, a);
        }
        else if (i == 3)
        {
            j += SquaredNormOfSegment<T>(m, a);
        }
        return j;
    }
}
