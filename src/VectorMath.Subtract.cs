/*
 * Computes u = v - w on three consecutive components, for fixed vectors, dense2D storage and its
 * segments, each operand read from its own start offset. Elements pass through dynamic, so the
 * subtraction operator of T is bound at runtime.
 */
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal static partial class VectorMath
{
    //
    // Summary:
    //     u = v - w
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubtractDenseSegmentToArray<T>(uint start_v, dense2D<T> v, uint start_w, dense2D<T> w, uint start_u, double[] u) where T : new()
    {
        dynamic v2 = v.getAt(start_v);
        dynamic v3 = v.getAt(start_v + 1);
        dynamic v4 = v.getAt(start_v + 2);
        // The dynamic difference is converted to double at runtime, so a T whose difference has no
        // such conversion fails here with a runtime binder exception.
        u[(int)start_u] = v2 - w.getAt(start_w);
        u[(int)start_u + 1] = v3 - w.getAt(start_w + 1);
        u[(int)start_u + 2] = v4 - w.getAt(start_w + 2);
    }

    //
    // Summary:
    //     u = v - w
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubtractSegmentFromVector<T>(uint start_v, vector_fixed<T> v, uint start_w, dense2D<T>.segment_type w, uint start_u, vector_fixed<T> u) where T : new()
    {
        // All three v values are read before any write, so a u sharing storage with v still
        // subtracts from the original components.
        dynamic obj = v[start_v];
        dynamic obj2 = v[start_v + 1];
        dynamic obj3 = v[start_v + 2];
        u[start_u] = obj - w.at_Index(start_w);
        u[start_u + 1] = obj2 - w.at_Index(start_w + 1);
        u[start_u + 2] = obj3 - w.at_Index(start_w + 2);
    }

    //
    // Summary:
    //     u = v - w
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubtractVectorFromDense<T>(uint start_v, dense2D<T> v, uint start_w, vector_fixed<T> w, uint start_u, vector_fixed<T> u) where T : new()
    {
        dynamic v2 = v.getAt(start_v);
        dynamic v3 = v.getAt(start_v + 1);
        dynamic v4 = v.getAt(start_v + 2);
        u[start_u] = v2 - w[start_w];
        u[start_u + 1] = v3 - w[start_w + 1];
        u[start_u + 2] = v4 - w[start_w + 2];
    }

    //
    // Summary:
    //     u = v - w
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubtractVectors<T>(uint start_v, vector_fixed<T> v, uint start_w, vector_fixed<T> w, uint start_u, vector_fixed<T> u) where T : new()
    {
        // Here w is cached instead of v, so writes into u leave the subtrahends intact when u and
        // w share storage.
        dynamic obj = w[start_w];
        dynamic obj2 = w[start_w + 1];
        dynamic obj3 = w[start_w + 2];
        u[start_u] = v[start_v] - obj;
        u[start_u + 1] = v[start_v + 1] - obj2;
        u[start_u + 2] = v[start_v + 2] - obj3;
    }
}
