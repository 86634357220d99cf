/*
 * Reads a pair or triple of elements at a start index from one buffer, combines them elementwise
 * with the matching elements of a second buffer, and writes the results at a start index in a
 * third buffer. Arithmetic goes through dynamic, so T must support the operators at run time. The
 * pair helpers return the output index plus two, converted to T, so a caller can chain the next
 * write.
 */
using System.Runtime.CompilerServices;

internal static partial class VectorMath
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T ApplyTransform3D<T>(T sum, uint i, devDept.Meshing.vector_fixed<T> u, uint k, devDept.Meshing.vector_fixed<T> t, uint j, devDept.Meshing.vector_fixed<T> v) where T : new()
    {
        dynamic x = u[i], y = u[i + 1];
        _ = u[i + 2];

        devDept.Meshing.vector_fixed<T> z = v; uint w = j;

        // Example: sum 2, u pair (1, 3) and t pair (4, 5) write (10, 16) at v[j] and v[j+1].
        z[w] = sum * (x + t[k]);
        z[w + 1] = sum * (y + t[k + 1]);

        dynamic next = j;
        return next + 2;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T ApplyTransform2D<T>(T sum, uint i, devDept.Meshing.dense2D<T> v, uint k, devDept.Meshing.dense2D<T> b, uint j, devDept.Meshing.vector_fixed<T> w) where T : new()
    {
        dynamic l = b.getAt(k), x = b.getAt(k + 1); devDept.Meshing.vector_fixed<T> y = w; uint z = j;

        // Subtracts b's pair from v's pair before scaling; sum 3 with (7, 9) and (2, 4) gives (15,
        // 15).
        y[z] = sum * (v.getAt(i) - l);
        y[z + 1] = sum * (v.getAt(i + 1) - x);

        dynamic next = j;
        return next + 2;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T CopyPairWithOffset<T>(uint i, devDept.Meshing.vector_fixed<T> x, uint k, devDept.Meshing.vector_fixed<T> u, uint j, devDept.Meshing.vector_fixed<T> v) where T : new()
    {
        dynamic w = x[i], y = x[i + 1];

        devDept.Meshing.vector_fixed<T> z = v; uint l = j;

        // Plain elementwise addition with no scale factor.
        z[l] = w + u[k];
        z[l + 1] = y + u[k + 1];

        dynamic next = j;
        return next + 2;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CopyTripleWithSum<T>(uint i, devDept.Meshing.vector_fixed<T> x, uint k, devDept.Meshing.vector_fixed<T> u, uint j, devDept.Meshing.vector_fixed<T> v) where T : new()
    {
        dynamic w = x[i], y = x[i + 1], l = x[i + 2];

        devDept.Meshing.vector_fixed<T> z = v; uint m = j;

        // Three components are written here, and no next index is returned.
        z[m] = w + u[k];
        z[m + 1] = y + u[k + 1];
        z[m + 2] = l + u[k + 2];
    }
}
