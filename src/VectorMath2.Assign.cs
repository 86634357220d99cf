internal static partial class VectorMath2
{
    /// <summary>
    /// For each of the vector's size() elements, adds start + (end - start) * factors[i] to the
    /// element already stored there, so factors needs at least size() entries. For example, with
    /// start 2, end 6 and factors[1] 0.5, element 1 grows by 2 + 4 * 0.5 = 4.
    /// </summary>
    public static void ScaleAndAccumulate<T1>(devDept.Meshing.vector_fixed<T1> vector, T1 start, T1 end, double[] factors) where T1 : new()
    {
        uint index = 0u;
        uint step;
        // Dynamic values let the arithmetic on a generic T1 bind at run time, so T1 must support
        // subtraction, addition and multiplication by a double, or the call throws when it runs.
        dynamic current;
        uint count = vector.size();
        dynamic startValue = start;
        dynamic endValue = end;
        // The span is computed once, before the loop, and is reused for every element.
        T1 span = (T1)(endValue - startValue);
        step = 0u;
        while (step < count)
        {
            dynamic spanValue = span;
            T1 value = (T1)(start + spanValue * factors[(int)step]);
            // index and step advance together; index addresses the vector, step addresses factors.
            current = vector[index];
            current = current + value;
            // The cast back to T1 is needed because the sum is dynamic.
            vector[index] = (T1)current;
            step++;
            index++;
        }
    }

    /// <summary>
    /// Each Fill and FillRange overload passes its arguments unchanged to a helper chosen by the
    /// container type.
    /// </summary>
    internal static void Fill<T1>(T1 value, devDept.Meshing.vector_fixed<T1> target) where T1 : new()
    {
        FillVectorFromZero<T1>(value, target);
    }

    internal static void Fill<T1>(T1 value, devDept.Meshing.dense1D<T1> target) where T1 : new()
    {
        FillDense1DFromBegin<T1>(value, target);
    }

    internal static void Fill<T1>(T1 value, devDept.Meshing.dense2D<T1>.segment_type target) where T1 : new()
    {
        FillSegment<T1>(value, target);
    }

    internal static void FillRange<T1, T2>(T1 value, uint first, devDept.Meshing.dense1D<T2> target, uint last) where T1 : new() where T2 : new()
    {
        FillDenseRange<T1, T2>(value, first, target, last);
    }

    internal static void FillRange<T1, T2>(T1 value, devDept.Meshing.vector_fixed<T2> target, uint count) where T1 : new() where T2 : new()
    {
        FillVectorRange<T1, T2>(value, target, count);
    }

    /// <summary>
    /// Returns AllEqual's result for source and value unchanged.
    /// </summary>
    internal static bool Contains<T1>(devDept.Meshing.vector_fixed<T1> source, T1 value) where T1 : new()
    {
        return AllEqual<T1>(source, value);
    }

    internal static bool Contains<T1>(devDept.Meshing.dense1D<T1> source, T1 value) where T1 : new()
    {
        return AllEqual<T1>(source, value);
    }

    /// <summary>
    /// Each private Assign overload forwards the value and the first and last bounds to the Scale
    /// helper for its container type.
    /// </summary>
    private static void Assign<T1>(T1 value, uint first, devDept.Meshing.dense1D<T1> target, uint last) where T1 : new()
    {
        ScaleDenseRange<T1>(value, first, target, last);
    }

    private static void Assign<T1>(T1 value, uint first, devDept.Meshing.dense2D<T1>.segment_type target, uint last) where T1 : new()
    {
        ScaleSegment<T1>(value, first, target, last);
    }

    private static void Assign<T1>(T1 value, uint first, devDept.Meshing.vector_fixed<T1> target, uint last) where T1 : new()
    {
        ScaleFixedRange<T1>(value, first, target, last);
    }
}
