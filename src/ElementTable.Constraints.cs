/*
 * Evaluates and checks a table of mesh elements and the constraint state of their items, using
 * member and Math calls that are bound by name at run time. Each call name comes from
 * BinderNames.itd with a numeric id, and its binder is built on first use and cached in one of the
 * static call-site fields. The range methods walk uint positions from start up to end with end
 * excluded. The fill methods clear a caller's list, append one evaluated value per element, and
 * stop at the first value at or below a limit.
 */
using System;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new() {
    /// <summary>
    /// Each site starts null and is filled on its first call. Being static in a generic class,
    /// there is one set of sites for each closed T0, T1 pair.
    /// </summary>
    private static CallSite<Func<CallSite, dense1D<object>, object, object>> rangeFlagSite;
    private static CallSite<Func<CallSite, dense1D<object>, object, object>> startFlagSite;
    private static CallSite<Func<CallSite, ElementTable<T0, T1>, object, object>> countSite;
    private static CallSite<Func<CallSite, ElementTable<T0, T1>, object, object>> vectorScanSite;
    private static CallSite<Func<CallSite, ElementTable<T0, T1>, object, object>> matrixScanSite;
    private static CallSite<Func<CallSite, ElementTable<T0, T1>, object, object>> columnIndexSite;
    private static CallSite<Func<CallSite, Type, double, object, object>> extremumSite;
    private static CallSite<Action<CallSite, dense1D<T0>, object>> columnAppendSite;
    private static CallSite<Action<CallSite, dense1D<T0>, object>> vectorAppendSite;

    /// <summary>
    /// Builds the site only when the ref field is still null, then reuses it. The target is bound
    /// by its compile-time type and the argument by its runtime type.
    /// </summary>
    private static dynamic InvokeByName<TTarget>(ref CallSite<Func<CallSite, TTarget, object, object>> site, int nameId, TTarget target, object argument) {
        if (site == null) {
            site = CallSite<Func<CallSite, TTarget, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(nameId), null, typeof(ElementTable<T0, T1>), new[] {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
        }
        return site.Target(site, target, argument);
    }

    /// <summary>
    /// Same lazy binding as InvokeByName, but flagged ResultDiscarded, so the bound member may
    /// return nothing.
    /// </summary>
    private static void InvokeDiscarded<TTarget>(ref CallSite<Action<CallSite, TTarget, object>> site, int nameId, TTarget target, object argument) {
        if (site == null) {
            site = CallSite<Action<CallSite, TTarget, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(nameId), null, typeof(ElementTable<T0, T1>), new[] {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
        }
        site.Target(site, target, argument);
    }

    /// <summary>
    /// Binds a static call on System.Math: the double is passed by its compile-time type and the
    /// second argument by its runtime type.
    /// </summary>
    private static dynamic InvokeMath(ref CallSite<Func<CallSite, Type, double, object, object>> site, int nameId, double value, object argument) {
        if (site == null) {
            site = CallSite<Func<CallSite, Type, double, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(nameId), null, typeof(ElementTable<T0, T1>), new[] {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
        }
        return site.Target(site, typeof(Math), value, argument);
    }

    /// <summary>
    /// Returns true on an empty range and stops at the first item whose looked-up flag differs from
    /// flag. The loop ends only when start equals end, so start must not be past end.
    /// </summary>
    public bool MatchesRange(uint start, dense1D<T1> items, uint end, int flag) {
        bool matches = true;
        for (; matches && start != end; start++) {
            object item = items.getAt(start);
            matches = InvokeByName(ref rangeFlagSite, -100423503, Flags, item) == flag;
        }
        return matches;
    }

    /// <summary>
    /// The == is dynamic, so the runtime types of the two entries decide how they are compared.
    /// </summary>
    public bool ValuesEqual(uint first, uint second) {
        dynamic value = Flags.getAt(first);
        return value == (dynamic)Flags.getAt(second);
    }

    /// <summary>
    /// The first item's flag becomes the reference value, and the rest are checked against it. For
    /// flags 2, 2, 3 the result is false, and an empty range gives true.
    /// </summary>
    public bool MatchesFrom(uint start, uint end, dense1D<T1> items) {
        bool matches = true;
        if (end != start) {
            object item = items.getAt(start);
            int flag = (int)InvokeByName(ref startFlagSite, -100423490, Flags, item);
            start++;
            matches = MatchesRange(start, items, end, flag);
        }
        return matches;
    }

    public bool is_constrained(uint position) {
        return AddedElements.contains(position);
    }

    public bool is_constrained(DynamicPredicates<T1> item) {
        return AddedElements.contains(item);
    }

    public bool is_constrained(Edge<T1> item) {
        return AddedElements.contains(item);
    }

    //
    // resumen:
    //     cuante elem. hay restrigidos, en la parte inferior o superior
    public uint GetNearestLimit(dense2D<T1> map, bool lower) {
        return AddedElements.AddFromDense(map, lower);
    }

    //
    // resumen:
    //     detecta cuantos hay restringidos en el range
    public uint CountSatisfied(uint start, dense2D<T1> map, uint end) {
        uint count = 0u;
        for (; start != end; start++) {
            object item;
            if (map.shift() != 0u) {
                item = map[start];
            } else {
                item = map.getAt(start);
            }
            if (InvokeByName(ref countSite, -100423509, this, item)) {
                count++;
            }
        }
        return count;
    }

    //
    // resumen:
    //     Detecta si todo el vector es constrained
    public bool ScanVectorForward(uint start, uint end, vector_fixed<T1> items) {
        // items[start] is read before the range test. When start reaches size() before end, the
        // last item read is tested again.
        dynamic item = items[start];
        while (start != end && InvokeByName(ref vectorScanSite, -100423536, this, item)) {
            start++;
            if (start < items.size()) {
                item = items[start];
            }
        }
        // True only when every item passed. For start 0 and end 3, a failure at 2 leaves start at
        // 2 and returns false.
        return start == end;
    }

    public bool ScanMatrixForward(uint start, uint end, dense2D<T1> items) {
        dynamic item = items.getAt(start);
        while (start != end && InvokeByName(ref matrixScanSite, -100423523, this, item)) {
            start++;
            if (start < items.entries()) {
                item = items.getAt(start);
            }
        }
        return start == end;
    }

    public dense1D<T0> GetNodes() {
        return Values2;
    }

    public double quality(uint index) {
        dynamic value = Values2.getAt(index);
        // The dynamic value is converted to double at run time.
        return value;
    }

    public double ComputeElementValue(uint index) {
        return GetRow(index).GetUnitQuality<T0>(Grid);
    }

    public double AccumulateExtremum(uint start, uint end, dense1D<T1> items) {
        uint first = Values2.begin();
        // An empty range returns this starting value of 1.0 unchanged.
        double result = 1d;
        while (start != end) {
            dynamic item = items.getAt(start);
            // Items hold offsets from Values2.begin(). With begin 5 and offsets 0 and 2, the
            // values at 5 and 7 are read.
            uint offset = item;
            start++;
            object value = Values2.getAt(first + offset);
            result = InvokeMath(ref extremumSite, -100423542, result, value);
        }
        return result;
    }

    public double FindMinimumUntil(dense2D<T1> columns, double limit) {
        uint count = columns.cols();
        uint stride = columns.ld();
        // Columns are visited by raw offset: data() is the first one, and each step adds the
        // leading dimension ld().
        uint column = columns.data();
        double minimum = 1d;
        uint index = 0u;
        // Stops once the minimum drops below limit. With limit 0.3 and values 0.8 and 0.2, it
        // returns 0.2 after two columns. A limit above 1.0 skips the loop and gives 1.0.
        while (index < count && minimum >= limit) {
            double value = Evaluator.val<T0>((dense2D<T0>)Grid, Weights, new TetrahedronElement<T1>(column, columns));
            minimum = Math.Min(minimum, value);
            index++;
            column += stride;
        }
        return minimum;
    }

    public double EvaluateColumn(uint index) {
        // The element is built from the offset of the column index in Connectivity.
        TetrahedronElement<T1> element = new TetrahedronElement<T1>(Connectivity.data_col(index), (dense2D<T1>)Connectivity);
        return Evaluator.val<T0>((dense2D<T0>)Grid, Weights, element);
    }

    public double EvaluateAt(TetrahedronElement<T1> element) {
        return Evaluator.val<T0>((dense2D<T0>)Grid, Weights, element);
    }

    public bool FillColumnValues(dense2D<T1> columns, dense1D<T0> values, double limit) {
        uint count = columns.cols();
        uint stride = columns.ld();
        uint column = columns.data();
        // The caller's list is cleared first, so it ends up holding only this call's values.
        values.clear();
        uint index = 0u;
        while (index < count) {
            double value = Evaluator.val<T0>((dense2D<T0>)Grid, Weights, new TetrahedronElement<T1>(column, columns));
            InvokeDiscarded(ref columnAppendSite, -100423440, values, value);
            // The failing value is appended before the break. index then stays below count, so the
            // method returns false. With no columns it returns true and the list is empty.
            if (value <= limit) {
                break;
            }
            index++;
            column += stride;
        }
        return index == count;
    }

    public bool FillVectorValues(dense1D<T1> items, dense1D<T0> values, double limit) {
        uint count = items.GetRowCount();
        uint position = items.begin();
        uint column = 0u;
        values.clear();
        uint index = 0u;
        while (index < count) {
            object item = items.getAt(position);
            // The bound call's result is converted to uint and used as a column offset into
            // Connectivity.
            column = InvokeByName(ref columnIndexSite, -100423427, this, item);
            double value = Evaluator.val<T0>((dense2D<T0>)Grid, Weights, new TetrahedronElement<T1>(column, (dense2D<T1>)Connectivity));
            InvokeDiscarded(ref vectorAppendSite, -100423446, values, value);
            // This is the same early stop as in FillColumnValues: the value at or below limit is
            // kept, and the method returns false.
            if (value <= limit) {
                break;
            }
            index++;
            position++;
        }
        return index == count;
    }
}
