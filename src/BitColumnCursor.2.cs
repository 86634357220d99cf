using System;
using devDept.Meshing;

internal sealed partial class BitColumnCursor<T0, T1> where T0 : new() where T1 : new() {
    /// <summary>
    /// Nearest-neighbour search; returns uint.MaxValue when the index is empty or no candidate is
    /// found, and distance is updated through the ref.
    /// </summary>
    public uint Propagate(vector_fixed<T0> query, ref double distance, dynamic context) {
        vector_fixed<T1> key = new vector_fixed<T1>(Length);
        vector_fixed<T1> lower, upper;
        dynamic notFound = uint.MaxValue;
        vector_fixed<T1> levelBounds = new vector_fixed<T1>(Length);
        lower = new vector_fixed<T1>(Length);
        upper = new vector_fixed<T1>(Length);
        uint result = 0, first = 0, last = 0, level = 0, start = 0;
        if (empty())
            return notFound;
        // The query must be mapped into grid cells before Solve, which starts from these integer
        // keys.
        MapElements(query, key);
        Solve(query, ref distance, ref result, key, ref lower, ref upper, ref start, ref first, ref last, context);
        if (result == notFound)
            return notFound;
        dynamic zero = 0u;
        // Tightening only applies when lower exceeds zero; keys are rounded using the square root
        // of the found distance.
        if (VectorMath2.Exceeds(lower, zero))
            RoundElements(key, Math.Sqrt(distance), lower, upper);
        // Level bounds depend on the tightened lower/upper box, so this must follow the rounding
        // step.
        PrepareLevelBounds(lower, upper, ref level, ref first, ref last, levelBounds);
        Run(query, ref distance, ref result, key, lower, upper, level, first, last, levelBounds, start, 0, context);
        return result;
    }
    public uint Evaluate(vector_fixed<T0> low, vector_fixed<T0> high, uint limit, dense1D<T1> output, dynamic context) {
        // An empty index returns limit unchanged, with nothing written to output.
        if (empty())
            return limit;
        vector_fixed<T1> lowKey = new vector_fixed<T1>(Length), highKey = new vector_fixed<T1>(Length);
        MapElements(low, lowKey);
        MapElements(high, highKey);
        return Scan(low, high, lowKey, highKey, limit, output, context);
    }
    public uint copy_in_box(vector_fixed<T0> low, vector_fixed<T0> high, uint limit, dense1D<T1> output) => Evaluate(low, high, limit, output, new DefaultContext<T1>());
    /// <summary>
    /// Returns false if any axis was clamped. With ExponentWidth 8, the top is 128, so scaled
    /// values of 128 or more become 127 and negative ones become 0.
    /// </summary>
    private bool ClampNegatives(uint offset, dense2D<T0> values, vector_fixed<T1> cells) {
        uint index;
        bool inRange = true;
        for (index = 0; (index < Length); index++) {
            double scaled;
            dynamic value = values.getAt(offset + index);
            dynamic coefficient = Coefficients[index];
            scaled = (value - origins[index]) * coefficient;
            if (scaled < 0) {
                cells[index] = (dynamic)0u;
                inRange = false;
            } else if (scaled >= (uint)(1 << ((int)ExponentWidth - 1))) {
                dynamic limit = 1 << ((int)ExponentWidth - 1);
                cells[index] = limit - 1;
                inRange = false;
            } else {
                dynamic rounded = scaled;
                cells[index] = Convert.ToUInt32(Math.Floor(rounded));
            }
        }
        return inRange;
    }
}
