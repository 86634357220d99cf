/*
 * Keeps a tree of cells over the point columns of a dense2D matrix. SetBasis widens the given
 * bounds by a small margin, stores the lower corner and turns each extent into a scale factor. It
 * first calls Reset, which empties the cell store and allocates the root columns. insert,
 * RemoveValue and RemoveKey pass the root column, numbered 1 << Length, and bit ExponentWidth - 1
 * to the tree routines, and count changes only when insert or RemoveValue succeeds. Several vector
 * operations are bound at run time through the dynamic-binder helpers at the end.
 */
using System;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

// Grid index over the columns of a point matrix. Positions are quantized inside
// the bounds given by SetBasis and stored in a tree of cells.
internal sealed partial class BitColumnCursor<T0, T1> where T0 : new() where T1 : new()
{
    // point coordinates, one column per point
    private readonly dense2D<T0> _data;
    // lower corner of the bounds
    private vector_fixed<T0> origins;
    // quantization factor for each coordinate
    private vector_fixed<T0> Coefficients;
    // tree cells
    private FreeColumnMatrix<T1> _store;
    // number of points in the index
    private uint count;
    // number of coordinates
    private uint Length;
    // number of bits used for each quantized coordinate
    private uint ExponentWidth = 32u;

    /// <summary>
    /// Default bounds come from two new vectors of the given dimension, each given a run-time
    /// member call, with 0d for the lower one and 1d for the upper one. The store gets 1 &lt;&lt;
    /// dimension rows, e.g. 8 for dimension 3.
    /// </summary>
    public BitColumnCursor(dense2D<T0> space, uint dimension)
    {
        _data = space;
        Length = dimension;
        object zero = 0d;
        object one = 1d;
        vector_fixed<T0> lower = new vector_fixed<T0>(dimension);
        InvokeDiscarded(lower, BinderNames.itd(-100415135), zero);
        vector_fixed<T0> upper = new vector_fixed<T0>(dimension);
        InvokeDiscarded(upper, BinderNames.itd(-100415122), one);
        origins = new vector_fixed<T0>(dimension);
        Coefficients = new vector_fixed<T0>(dimension);
        _store = new FreeColumnMatrix<T1>(Convert.ToUInt32(1u << Convert.ToInt32(dimension)));
        SetBasis(lower, upper);
    }

    public BitColumnCursor(dense2D<T0> space, vector_fixed<T0> lower, vector_fixed<T0> upper)
    {
        _data = space;
        Length = lower.size();
        origins = new vector_fixed<T0>(Length);
        Coefficients = new vector_fixed<T0>(Length);
        _store = new FreeColumnMatrix<T1>(Convert.ToUInt32(1u << Convert.ToInt32(Length)));
        SetBasis(lower, upper);
    }

    /// <summary>
    /// Takes every field from other except ExponentWidth, which keeps its initializer value of 32.
    /// </summary>
    public BitColumnCursor(BitColumnCursor<T0, T1> other)
    {
        _data = other._data;
        origins = other.origins;
        Length = other.Length;
        Coefficients = other.Coefficients;
        _store = other._store;
        count = other.count;
    }

    public dense2D<T0> get_P()
    {
        return _data;
    }

    // empties the index and allocates the root cells
    public void Reset()
    {
        object zero = 0u;
        // A template column as tall as the store, filled through a run-time call with 0u, and
        // acquired for every root column.
        vector_fixed<T1> emptyCell = new vector_fixed<T1>(_store.GetRowCount());
        InvokeDiscarded(emptyCell, BinderNames.itd(-100415141), zero);
        _store.ClearPreserving();
        count = 0u;
        // The bound is inclusive, so 2^Length + 1 columns are acquired, e.g. 5 for Length 2. The
        // root column used by insert and the removals is numbered 1 << Length.
        for (uint cell = 0u; cell <= (uint)(1 << Convert.ToInt32(Length)); cell++)
        {
            _store.AcquireColumnIndex(emptyCell);
        }
    }

    public void Rebuild()
    {
        // ClearFully runs before Reset, which itself only calls ClearPreserving.
        _store.ClearFully();
        Reset();
    }

    public bool IsMember(uint value)
    {
        // Worked case for Length 2 (divisor 3) and value 6: level = 12 / 3 = 4, the loop raises
        // span to 4 and depth to 2, shift = 2, offset = 4 + 3 / 3 = 5, and column 4 + 5 = 9 is
        // passed to ReserveColumn, whose result is returned.
        uint level = 2u * value / (uint)((1 << Convert.ToInt32(Length)) - 1);
        uint span = 1u;
        uint depth = 1u;
        while (span < level)
        {
            span *= 1u << Convert.ToInt32(Length);
            depth++;
        }
        uint offset;
        int shift = Convert.ToInt32(Convert.ToInt32(Length) * (depth - 1u));
        offset = Convert.ToUInt32(level + ((1 << shift) - 1) / (long)(uint)((1 << Convert.ToInt32(Length)) - 1));
        return _store.ReserveColumn((1u << Convert.ToInt32(Length)) + offset);
    }

    public void Randomize()
    {
        object zero = 0d;
        object one = 1d;
        // Bounds are rebuilt from the same 0d and 1d arguments as the dimension constructor, but
        // through member calls whose results are kept.
        vector_fixed<T0> lower = InvokeReturning(new vector_fixed<T0>(Length), BinderNames.itd(-100415168), zero);
        vector_fixed<T0> upper = InvokeReturning(new vector_fixed<T0>(Length), BinderNames.itd(-100415155), one);
        SetBasis(lower, upper);
    }

    // sets the bounds of the index and recomputes the quantization factors
    public void SetBasis(vector_fixed<T0> lower, vector_fixed<T0> upper)
    {
        uint d;
        vector_fixed<T0> low = new vector_fixed<T0>(0u, ref lower);
        vector_fixed<T0> high = new vector_fixed<T0>(0u, ref upper);
        double margin;
        dynamic extent;
        vector_fixed<T0> span = new vector_fixed<T0>(Length);
        // Reset runs first, so changing the bounds drops every indexed point and sets count back
        // to 0.
        Reset();
        VectorMath.CrossVectors<T0>(high, low, span);
        // The margin is 1e-12 times the last element that CrossVectors writes into span. A zero
        // result falls back to 1e-12, so the bounds still widen.
        margin = (double)(1e-12 * (dynamic)VectorMath2.LastElement<T0>(span));
        if (margin == 0d)
        {
            margin = 1e-12;
        }
        dynamic step = margin;
        // low is moved by -step and high by +step through static VectorMath2 members bound at run
        // time, and the moved low becomes origins.
        InvokeStaticDiscarded(typeof(VectorMath2), BinderNames.itd(-100415046), -step, low);
        InvokeStaticDiscarded(typeof(VectorMath2), BinderNames.itd(-100415065), +step, high);
        origins = low;
        VectorMath.CrossVectors<T0>(high, low, Coefficients);
        for (d = 0u; d < Length; d++)
        {
            // The shift binds as 1u << (ExponentWidth - 1), so scale is 2^31 = 2147483648. An
            // extent of 2 gives a factor of 1073741824.
            double scale = Convert.ToDouble(1u << (int)ExponentWidth - 1);
            extent = Coefficients[d];
            Coefficients[d] = (T0)(scale / extent);
        }
    }

    public uint Size()
    {
        return count;
    }

    public bool empty()
    {
        return count == 0u;
    }

    public bool insert(uint value)
    {
        // count grows only when HasCoveringCell reports true. The walk starts at the root column
        // with bit 31.
        bool inserted = HasCoveringCell(1u << Convert.ToInt32(Length), ExponentWidth - 1u, value);
        if (inserted)
        {
            count++;
        }
        return inserted;
    }

    public bool RemoveValue(uint value)
    {
        bool removed = false;
        uint root = 1u << Convert.ToInt32(Length);
        // On an empty index the tree is not touched and false is returned, so this path never
        // decrements count below zero.
        if (!empty())
        {
            removed = RemoveEmptyLeaves(root, ExponentWidth - 1u, value);
        }
        if (removed)
        {
            count--;
        }
        return removed;
    }

    public bool RemoveKey(uint value)
    {
        vector_fixed<T1> keys = new vector_fixed<T1>(Length);
        uint cell = 1u << Convert.ToInt32(Length);
        uint level = 0u;
        uint bit = Convert.ToUInt32(ExponentWidth - 1u);
        // Keys come from the point's own column in _data, and a false result from ClampNegatives
        // ends the call with false. RemoveKey leaves count unchanged.
        if (!ClampNegatives(_data.data_col(value), _data, keys))
        {
            return false;
        }
        // ReadLastIndex updates cell, bit and level through ref, and the cell it reaches is then
        // checked against value.
        ReadLastIndex(keys, ref cell, ref bit, ref level);
        return IsSlotDifferent(cell, value);
    }

    // returns the index of the closest point, or uint.MaxValue when the index is empty
    public uint FindClosest(vector_fixed<T0> position, PointIndex<T1> index)
    {
        vector_fixed<T1> keys = new vector_fixed<T1>(Length);
        vector_fixed<T1> lowKeys = new vector_fixed<T1>(Length);
        vector_fixed<T1> highKeys = new vector_fixed<T1>(Length);
        uint closest = 0u;
        uint level = 0u;
        uint bit = 0u;
        uint cell = 0u;
        // best starts at double.MaxValue, so any distance the search compares is smaller. closest
        // stays 0 if the search never sets it.
        double best = double.MaxValue;
        if (empty())
        {
            return uint.MaxValue;
        }
        TryMapElements(0u, position, keys);
        __find_close_if(position, ref best, ref closest, keys, ref lowKeys, ref highKeys, ref cell, ref level, ref bit, index);
        return closest;
    }

    private static void InvokeDiscarded(object target, string name, object argument)
    {
        // A new call site is created on every call. The first argument info describes the receiver
        // and the second the single argument, and the result is discarded.
        CallSite<Action<CallSite, object, object>> site = CallSite<Action<CallSite, object, object>>.Create(
            Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, name, null, typeof(BitColumnCursor<T0, T1>),
                new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
        site.Target(site, target, argument);
    }

    private static dynamic InvokeReturning(object target, string name, object argument)
    {
        // Same binding as InvokeDiscarded but without ResultDiscarded, so the member's return
        // value comes back as dynamic.
        CallSite<Func<CallSite, object, object, object>> site = CallSite<Func<CallSite, object, object, object>>.Create(
            Binder.InvokeMember(CSharpBinderFlags.None, name, null, typeof(BitColumnCursor<T0, T1>),
                new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
        return site.Target(site, target, argument);
    }

    private static void InvokeStaticDiscarded(Type type, string name, object argument, vector_fixed<T0> vector)
    {
        // IsStaticType on the first argument makes the binder call a static member of type. The
        // vector argument is bound by its compile-time type vector_fixed<T0>.
        CallSite<Action<CallSite, Type, object, vector_fixed<T0>>> site = CallSite<Action<CallSite, Type, object, vector_fixed<T0>>>.Create(
            Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, name, null, typeof(BitColumnCursor<T0, T1>),
                new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                }));
        site.Target(site, type, argument, vector);
    }
}
