/*
 * Adds a scalar in place to elements of vector_fixed and dense1D containers, and divides a pair of
 * dense1D elements by a scalar, using dynamic so any T whose runtime type has + or / works. The
 * whole-vector call passes the vector's size to the count-based routine, which handles blocks of
 * four and then passes the leftover one to three elements to the single, pair or triple steps.
 */
using System.Runtime.CompilerServices;
using devDept.Meshing;


internal static partial class VectorMath2
{

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AddScalarToVector<T>(T a, vector_fixed<T> i) where T : new()
        => AddScalarToCount(a, i, i.size());


    /// <summary>
    /// Touches indices i and i+1, so i+1 must be a valid index.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AddScalarToPair<T>(T a, uint i, vector_fixed<T> j) where T : new()
    {
        j[i] = (dynamic)j[i] + a;
        j[i + 1] = (dynamic)j[i + 1] + a;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AddScalarToTriple<T>(T a, uint i, vector_fixed<T> j) where T : new()
    {
        var v = (dynamic)j[i] + a;
        j[i] = v;
        var u = (dynamic)j[i + 1] + a;
        j[i + 1] = u;
        var w = (dynamic)j[i + 2] + a;
        j[i + 2] = w;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AddScalarToCount<T>(T a, vector_fixed<T> i, uint j) where T : new()
    {
        uint k = 0;
        if (j >= 4)
        {
            // Example: j = 7 gives l = 1 block covering indices 0–3, and j becomes 3, so the
            // triple step then covers indices 4–6.
            uint l = j >> 2;
            j &= 3;
            for (uint m = 0; m < l; m++)
            {
                var v = (dynamic)i[k] + a;
                i[k] = v;
                var u = (dynamic)i[k + 1] + a;
                i[k + 1] = u;
                var h = (dynamic)i[k + 2] + a;
                i[k + 2] = h;
                var g = (dynamic)i[k + 3] + a;
                i[k + 3] = g;
                k += 4;
            }
        }
        // When j is 0 nothing is added here, and elements from index j onward are always left
        // unchanged.
        if (j == 1)
        {
            var f = (dynamic)i[k] + a;
            i[k] = f;
            return;
        }
        if (j == 2)
        {
            VectorMath2.AddScalarToPair(a, k, i);
            return;
        }
        if (j == 3)
        {
            VectorMath2.AddScalarToTriple(a, k, i);
        }
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AddScalarToDense<T>(T a, dense1D<T> i) where T : new()
    {
        // Each element is read with getAt and written back with insert at the same index.
        for (uint k = 0; k < i.GetRowCount(); k++)
            i.insert(k, (dynamic)i.getAt(k) + a);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void DivideScalarToPair<T>(T a, uint i, dense1D<T> j) where T : new()
    {
        // A zero divisor follows T's runtime operator: integer types throw, floating-point types
        // give infinity or NaN.
        j.insert(i, (dynamic)j.getAt(i) / a);
        j.insert(i + 1, (dynamic)j.getAt(i + 1) / a);
    }
}
