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
        // The query must be mapped into grid cells before __find_close_if, which starts from
        // these integer keys.
        MapElements(query, key);
        __find_close_if(query, ref distance, ref result, key, ref lower, ref upper, ref start, ref first, ref last, context);
        if (result == notFound)
            return notFound;
        dynamic zero = 0u;
        // Tightening only applies when lower exceeds zero; keys are rounded using the square root
        // of the found distance.
        if (!VectorMath2.AllEqual(lower, zero))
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
    /// Closest-point search in the subtree of node, the cell of the given level whose lower corner
    /// is corner. Only cells that meet the lower/upper key box are entered, the subtree of skip is
    /// passed over, and the children are visited starting from sibling. A closer point that
    /// passes the predicate updates distance and nearest, and the box shrinks around key to the
    /// new distance.
    /// </summary>
    private void Run(vector_fixed<T0> query, ref double distance, ref uint nearest, vector_fixed<T1> key, vector_fixed<T1> lower, vector_fixed<T1> upper, uint node, uint level, uint childBits, vector_fixed<T1> corner, uint skip, uint sibling, dynamic predicate) {
        uint childIndex = 0, first = 0, count = 0;
        if (node == skip)
            return;
        if (IsLeaf(node, ref childIndex)) {
            uint previous = nearest;
            if (TryGetCellRange(node, ref first, ref count))
                ScanLeaf(first, first + count, query, ref distance, ref nearest, (object)predicate);
            if (nearest != previous)
                RoundElements(key, Math.Sqrt(distance), lower, upper);
            return;
        }
        uint childCount = 1u << (int)Length;
        for (uint k = 0; k < childCount; k++) {
            // XOR with sibling visits that child first and every other child once.
            uint child = k ^ sibling;
            // Bits below the child's level are cleared first, because the previous child's
            // subtree wrote its own bits there.
            ClearLowBits(level - 1, corner);
            WriteBitPlane(level - 1, child, corner);
            if (CheckSplitLow(level - 1, corner, lower, upper)) {
                dynamic next = _store.getAt(childIndex + child);
                Run(query, ref distance, ref nearest, key, lower, upper, (uint)next, level - 1, child, corner, skip, 0, (object)predicate);
            }
        }
    }
    /// <summary>
    /// Checks the entries in slots first up to end: a column that passes the predicate and whose
    /// squared distance to query is below distance becomes nearest.
    /// </summary>
    private void ScanLeaf(uint first, uint end, vector_fixed<T0> query, ref double distance, ref uint nearest, dynamic predicate) {
        for (; first < end; first++) {
            uint column = Convert.ToUInt32(_store.getAt(first));
            if (!predicate.functorMethod(column))
                continue;
            uint offset = _data.data_col(column);
            double squared = 0;
            for (uint k = 0; k < Length; k++) {
                double difference = (dynamic)_data.getAt(offset + k) - query[k];
                squared += difference * difference;
            }
            if (squared < distance) {
                distance = squared;
                nearest = column;
            }
        }
    }
    /// <summary>
    /// Appends to output each column inside the low/high box that passes the context, entering
    /// only the cells that meet the lowKey/highKey box. Returns count plus the number appended.
    /// </summary>
    private uint Scan(vector_fixed<T0> low, vector_fixed<T0> high, vector_fixed<T1> lowKey, vector_fixed<T1> highKey, uint count, dense1D<T1> output, dynamic context) {
        vector_fixed<T1> corner = new vector_fixed<T1>(Length);
        return ScanCell(1u << (int)Length, ExponentWidth - 1, corner, low, high, lowKey, highKey, count, output, (object)context);
    }
    private uint ScanCell(uint node, uint level, vector_fixed<T1> corner, vector_fixed<T0> low, vector_fixed<T0> high, vector_fixed<T1> lowKey, vector_fixed<T1> highKey, uint count, dense1D<T1> output, object context) {
        uint childIndex = 0, first = 0, stored = 0;
        if (IsLeaf(node, ref childIndex)) {
            if (TryGetCellRange(node, ref first, ref stored))
                count = CollectVisibleCells(first, first + stored, _store, level, low, Length, high, count, output, context);
            return count;
        }
        uint childCount = 1u << (int)Length;
        for (uint child = 0; child < childCount; child++) {
            ClearLowBits(level - 1, corner);
            WriteBitPlane(level - 1, child, corner);
            if (CheckSplitLow(level - 1, corner, lowKey, highKey)) {
                dynamic next = _store.getAt(childIndex + child);
                count = ScanCell((uint)next, level - 1, corner, low, high, lowKey, highKey, count, output, context);
            }
        }
        return count;
    }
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
