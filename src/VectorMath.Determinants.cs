/*
 * Generic vector helpers over vector_fixed<T>: element-wise sums through AddBlock, a scaled sum,
 * and small determinant-style reductions. Arithmetic on T goes through dynamic, so operators
 * resolve at runtime.
 */
using devDept.Meshing;
using System.Runtime.CompilerServices;

internal static partial class VectorMath
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AddVectors<T>(vector_fixed<T> first, vector_fixed<T> second, vector_fixed<T> third) where T : new()
    {
        // The element count comes from first.size(), with every block starting at index 0.
        AddBlock(0u, first, 0u, second, 0u, third, first.size());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void MultiplyScalarVectors<T>(T scalar, vector_fixed<T> first, vector_fixed<T> second, vector_fixed<T> third) where T : new()
    {
        // third := scalar * (first + second): the sum first, then the scaling in place.
        AddBlock(0u, first, 0u, second, 0u, third, first.size());
        ScaleVector(scalar, third, third, first.size());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T Determinant2<T>(uint offset, vector_fixed<T> vector, uint otherOffset, vector_fixed<T> other) where T : new()
    {
        dynamic x = vector[offset];
        dynamic y = vector[offset + 1u];
        
        // Reads (x, y) from vector and (a, b) from other and returns x*b - y*a, so (1,2) and (3,4)
        // give 4 - 6 = -2.
        return x * other[otherOffset + 1u] - y * other[otherOffset];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T Determinant3<T>(uint offset, vector_fixed<T> vector, uint otherOffset, vector_fixed<T> other) where T : new()
    {
        var cross = new vector_fixed<T>(3);

        CrossProductVectors(offset, vector, otherOffset, other, 0u, cross);

        dynamic x = cross[0];
        dynamic y = cross[1];
        dynamic z = cross[2];

        // Sums each cross-product component times itself, giving its squared length: (1,0,0) and
        // (0,1,0) give (0,0,1), so 1.
        return cross[0] * x + cross[1] * y + cross[2] * z;
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T Determinant3FromArray<T>(uint offset, vector_fixed<T> vector, uint otherOffset, T[] other) where T : new()
    {
        var cross = new vector_fixed<T>(3);

        // The second operand is read from a plain array.
        ComputeCrossProduct(offset, vector, otherOffset, other, 0u, cross);

        dynamic x = cross[0];
        dynamic y = cross[1];
        dynamic z = cross[2];

        return cross[0] * x + cross[1] * y + cross[2] * z;
    }
}
