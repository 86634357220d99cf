/*
 * Runs a closest-match search and insert/remove bookkeeping over a tree whose nodes are indices
 * into _store, where a node's children sit at childIndex plus bits packed from one bit plane of a
 * point. Calls to members chosen at run time go through dynamic call sites, each created on first
 * use by CreateMemberCall and cached in a static field. __find_close_if descends to the key's
 * leaf, scans that cell, and if nothing matched runs a block operation from the leaf's parent,
 * then one from the root. HasCoveringCell and RemoveEmptyLeaves clamp a data column into a point
 * and find its leaf with ReadLastIndex before changing the cell.
 */
using System;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

internal sealed partial class BitColumnCursor<T0, T1> where T0 : new()
                                                   where T1 : new()
{
    /// <summary>
    /// ArgTyped binds an argument by its compile-time type, ArgTypedRef does the same and passes it
    /// by reference, and ArgUntyped lets the runtime type decide.
    /// </summary>
    private const CSharpArgumentInfoFlags ArgTyped = CSharpArgumentInfoFlags.UseCompileTimeType;

    private const CSharpArgumentInfoFlags ArgTypedRef = CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsRef;

    private const CSharpArgumentInfoFlags ArgUntyped = CSharpArgumentInfoFlags.None;

    /// <summary>
    /// Static fields in a generic class are separate for each T0/T1 pair, so each instantiation
    /// builds and caches its own sites; they are null until first used.
    /// </summary>
    private static class ScanCallSites
    {
        public static CallSite<Action<CallSite, vector_fixed<T1>, object>> InvokeVectorT1;
    }

    private static class CloseCallSites
    {
        public static CallSite<Action<CallSite, vector_fixed<T1>, object>> SetVectorIndexA;

        public static CallSite<Action<CallSite, vector_fixed<T1>, object>> SetVectorIndexB;

        public static CallSite<Action<CallSite, vector_fixed<T1>, object>> SetVectorIndexC;

        public static CallSite<Action<CallSite, vector_fixed<T1>, object>> SetVectorIndexD;

        public static CallSite<FindCallback<CallSite, BitColumnCursor<T0, T1>, uint, uint, vector_fixed<T0>, double, uint, object>> VectorBlockUpdate;

        public static CallSite<CloseCallback<CallSite, BitColumnCursor<T0, T1>, vector_fixed<T0>, double, uint, vector_fixed<T1>, vector_fixed<T1>, vector_fixed<T1>, uint, uint, uint, vector_fixed<T1>, uint, uint, object>> VectorBlockOperation;

        public static CallSite<CloseCallback<CallSite, BitColumnCursor<T0, T1>, vector_fixed<T0>, double, uint, vector_fixed<T1>, vector_fixed<T1>, vector_fixed<T1>, uint, uint, uint, vector_fixed<T1>, uint, uint, object>> VectorBlockOperationAlt;
    }

    /// <summary>
    /// One argument info is built per flag in order, so the flag count must match the delegate's
    /// parameters after the CallSite. Using this class as the binding context lets the bound call
    /// reach its private members.
    /// </summary>
    private static CallSite<TDelegate> CreateMemberCall<TDelegate>(int nameId, params CSharpArgumentInfoFlags[] flags) where TDelegate : class
    {
        CSharpArgumentInfo[] infos = new CSharpArgumentInfo[flags.Length];
        for (int k = 0; k < flags.Length; k++)
        {
            infos[k] = CSharpArgumentInfo.Create(flags[k], null);
        }

        return CallSite<TDelegate>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(nameId), null, typeof(BitColumnCursor<T0, T1>), infos));
    }

    /// <summary>
    /// Because site is passed by ref, the first call stores the new site in the caller's static
    /// field and later calls reuse it.
    /// </summary>
    private static void InvokeOnVector(ref CallSite<Action<CallSite, vector_fixed<T1>, object>> site, int nameId, vector_fixed<T1> target, object value)
    {
        if (site == null)
        {
            site = CreateMemberCall<Action<CallSite, vector_fixed<T1>, object>>(nameId, ArgTyped, ArgUntyped);
        }

        site.Target(site, target, value);
    }

    /// <summary>
    /// distance and nearest are passed by ref, so updates made by the bound operation flow back to
    /// the caller.
    /// </summary>
    private void InvokeBlockOperation(ref CallSite<CloseCallback<CallSite, BitColumnCursor<T0, T1>, vector_fixed<T0>, double, uint, vector_fixed<T1>, vector_fixed<T1>, vector_fixed<T1>, uint, uint, uint, vector_fixed<T1>, uint, uint, object>> site, int nameId, vector_fixed<T0> query, ref double distance, ref uint nearest, vector_fixed<T1> key, vector_fixed<T1> lower, vector_fixed<T1> upper, uint node, uint level, uint childBits, vector_fixed<T1> corner, uint other, uint sibling, object predicate)
    {
        if (site == null)
        {
            site = CreateMemberCall<CloseCallback<CallSite, BitColumnCursor<T0, T1>, vector_fixed<T0>, double, uint, vector_fixed<T1>, vector_fixed<T1>, vector_fixed<T1>, uint, uint, uint, vector_fixed<T1>, uint, uint, object>>(nameId, ArgTyped, ArgTyped, ArgTypedRef, ArgTypedRef, ArgTyped, ArgTyped, ArgTyped, ArgTyped, ArgTyped, ArgTyped, ArgTyped, ArgTyped, ArgTyped, ArgUntyped);
        }

        site.Target(site, this, query, ref distance, ref nearest, key, lower, upper, node, level, childBits, corner, other, sibling, predicate);
    }

    /// <summary>
    /// If node is already a leaf, the loop never runs and parent equals node; otherwise parent ends
    /// as the last internal node above the leaf. Each step drops one level, records that plane's
    /// child bits in corner, and reads the child index from _store.
    /// </summary>
    private void WalkRange(vector_fixed<T1> point, ref uint node, ref uint level, ref uint childBits, vector_fixed<T1> corner, ref uint parent)
    {
        uint childIndex = 0;
        parent = node;
        while (!IsLeaf(node, ref childIndex))
        {
            level = level - 1;
            childBits = PackBits(point, level);
            WriteBitPlane(level, childBits, corner);
            parent = node;
            dynamic child = _store.getAt(childIndex + childBits);
            node = Convert.ToUInt32(child);
        }
    }

    /// <summary>
    /// Descends along first only through the bit planes where first and second agree.
    /// </summary>
    private void PrepareLevelBounds(vector_fixed<T1> first, vector_fixed<T1> second, ref uint node, ref uint level, ref uint childBits, vector_fixed<T1> corner)
    {
        uint stopLevel;
        uint k;
        uint difference = 0;
        stopLevel = ExponentWidth - 1u - 1u;
        uint childIndex = 0;
        object zero = 0u;
        // The root node index is 1 << Length.
        node = Convert.ToUInt32(1 << Convert.ToInt32(Length));
        level = ExponentWidth - 1;
        childBits = 0;
        InvokeOnVector(ref ScanCallSites.InvokeVectorT1, -100415029, corner, zero);
        // ORing the XOR of each coordinate pair collects every bit position where any coordinate
        // differs.
        for (k = 0; k < Length; k++)
        {
            dynamic coordinate = first[k];
            difference |= coordinate ^ second[k];
        }

        while (stopLevel != 0 && difference >> (int)stopLevel == 0) stopLevel--;
        stopLevel++;
        while (level > stopLevel && !IsLeaf(node, ref childIndex))
        {
            level = level - 1;
            childBits = PackBits(first, level);
            WriteBitPlane(level, childBits, corner);
            dynamic child = _store.getAt(childIndex + childBits);
            node = child;
        }
    }

    /// <summary>
    /// Returns false when the column cannot be clamped into a point. Because of ||, InsertIntoCell
    /// runs only when TryRelocate fails.
    /// </summary>
    private bool HasCoveringCell(uint node, uint level, uint column)
    {
        vector_fixed<T1> point = new vector_fixed<T1>(Length);
        uint parent = 0u;
        if (!ClampNegatives(_data.data_col(column), _data, point))
        {
            return false;
        }

        ReadLastIndex(point, ref node, ref level, ref parent);
        return TryRelocate(node, column) || InsertIntoCell(node, level, column);
    }

    /// <summary>
    /// Returns false if the column cannot be clamped or was not removed; once removed it returns
    /// true whether or not any merge happens.
    /// </summary>
    private bool RemoveEmptyLeaves(uint node, uint level, uint column)
    {
        vector_fixed<T1> point = new vector_fixed<T1>(Length);
        uint parent = 0u;
        if (!ClampNegatives(_data.data_col(column), _data, point))
        {
            return false;
        }

        ReadLastIndex(point, ref node, ref level, ref parent);
        bool removed = RemoveFromCell(node, column);
        if (!removed || !__is_empty_leaf(node))
        {
            return removed;
        }

        // After each merge the path is walked again from the root to find the new parent, stopping
        // when node and parent are both the root.
        uint root = 1u << Convert.ToInt32(Length);
        while (AreChildrenUniform(parent))
        {
            if (node == root && parent == root)
            {
                break;
            }

            MergeChildren(parent);
            node = root;
            level = Convert.ToUInt32(ExponentWidth - 1);
            ReadLastIndex(point, ref node, ref level, ref parent);
        }

        return true;
    }

    /// <summary>
    /// nearest starts as uint.MaxValue, meaning no match, and a search box runs from all zeros in
    /// lower to the largest coordinate in upper.
    /// </summary>
    private void __find_close_if(vector_fixed<T0> query, ref double distance, ref uint nearest, vector_fixed<T1> key, ref vector_fixed<T1> lower, ref vector_fixed<T1> upper, ref uint node, ref uint level, ref uint childBits, dynamic predicate)
    {
        vector_fixed<T1> corner = new vector_fixed<T1>(Length);
        uint sibling;
        uint start;
        object zero;
        uint first;
        dynamic none;
        uint count = 0u;
        sibling = 0u;
        first = 0u;
        none = uint.MaxValue;
        nearest = none;
        childBits = 0u;
        zero = 0u;
        // The largest coordinate is 2^(ExponentWidth-1)-1; for ExponentWidth 9 this is 255.
        object maxCoordinate = (1u << (int)ExponentWidth - 1) - 1u;
        InvokeOnVector(ref CloseCallSites.SetVectorIndexA, -100403745, lower, zero);
        InvokeOnVector(ref CloseCallSites.SetVectorIndexB, -100403745, upper, maxCoordinate);
        // start begins at the root; WalkRange then overwrites it with the leaf's parent.
        start = (node = 1u << (int)Length);
        level = ExponentWidth - 1;
        InvokeOnVector(ref CloseCallSites.SetVectorIndexC, -100415465, corner, zero);
        WalkRange(key, ref node, ref level, ref childBits, corner, ref start);
        // When the leaf holds a cell range, the columns first to first+count are tested against
        // the predicate.
        if (TryGetCellRange(node, ref first, ref count))
        {
            if (CloseCallSites.VectorBlockUpdate == null)
            {
                CloseCallSites.VectorBlockUpdate = CreateMemberCall<FindCallback<CallSite, BitColumnCursor<T0, T1>, uint, uint, vector_fixed<T0>, double, uint, object>>(-100415460, ArgTyped, ArgTyped, ArgTyped, ArgTyped, ArgTypedRef, ArgTypedRef, ArgUntyped);
            }

            CloseCallSites.VectorBlockUpdate.Target(CloseCallSites.VectorBlockUpdate, this, first, first + count, query, ref distance, ref nearest, (object)predicate);
        }

        // A match in the key's own leaf ends the search.
        if (nearest != none)
        {
            return;
        }

        uint lengthBit = VectorMath2.VectorLength(Coefficients);
        // sibling is childBits with a single bit flipped, at the position VectorLength returns for
        // Coefficients.
        sibling = childBits ^ (1u << Convert.ToInt32(lengthBit));
        // Steps back up one level unless already at the top, so childBits and corner are rebuilt
        // for the parent's plane.
        if (level < ExponentWidth - 1)
        {
            level++;
        }

        childBits = PackBits(key, level);
        ClearLowBits(level, corner);
        InvokeBlockOperation(ref CloseCallSites.VectorBlockOperation, -100415479, query, ref distance, ref nearest, key, lower, upper, start, level, childBits, corner, node, sibling, (object)predicate);
        node = start;
        // If the parent-level pass found nothing, the search restarts from the root with a cleared
        // corner, passing the old parent as the other node.
        if (nearest == uint.MaxValue)
        {
            node = 1u << (int)Length;
            level = ExponentWidth - 1;
            sibling = 0;
            childBits = sibling;
            InvokeOnVector(ref CloseCallSites.SetVectorIndexD, -100415370, corner, zero);
            InvokeBlockOperation(ref CloseCallSites.VectorBlockOperationAlt, -100415389, query, ref distance, ref nearest, key, lower, upper, node, level, childBits, corner, start, sibling, (object)predicate);
        }
    }
}
