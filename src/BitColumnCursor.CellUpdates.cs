using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

sealed partial class BitColumnCursor<T0, T1> where T0 : new() where T1 : new()
{
    static class ArrayAccessSites
    {
        internal static CallSite<Func<CallSite, Type, FreeColumnMatrix<T1>, int, int, object, object>> ArrayRangeAccess;
        internal static CallSite<Action<CallSite, FreeColumnMatrix<T1>, uint, object>> StoreArrayT1;
        internal static CallSite<Action<CallSite, FreeColumnMatrix<T1>, uint, object>> StoreArrayT1Alt;
    }

    static class RangeSites
    {
        internal static CallSite<Func<CallSite, Type, FreeColumnMatrix<T1>, int, int, object, object>> RangeArrayAccess;
    }

    /// <summary>
    /// Builds a dynamic call site for the member whose name BinderNames.itd gives for nameKey,
    /// bound with this class as the calling context. It needs one argument flag per delegate
    /// parameter after the CallSite.
    /// </summary>
    static CallSite<TDelegate> CreateMemberSite<TDelegate>(CSharpBinderFlags flags, int nameKey, params CSharpArgumentInfoFlags[] argumentFlags) where TDelegate : class
    {
        var arguments = new CSharpArgumentInfo[argumentFlags.Length];
        for (var k = 0; k < argumentFlags.Length; k++)
        {
            arguments[k] = CSharpArgumentInfo.Create(argumentFlags[k], null);
        }
        return CallSite<TDelegate>.Create(Binder.InvokeMember(flags, BinderNames.itd(nameKey), null, typeof(BitColumnCursor<T0, T1>), arguments));
    }

    /// <summary>
    /// Column layout: slot j holds the entry count m, and the entries fill j+1 through j+m. Returns
    /// false and leaves the column untouched when it is full.
    /// </summary>
    bool TryRelocate(uint a, uint i)
    {
        var j = this._store.data_col(a);
        dynamic m = this._store.getAt(j);
        // The capacity is 2^Length - 1. For example, with Length 3 the limit is 7, so an insert is
        // allowed while m is at most 6 and brings the count up to 7.
        bool n = m < (1u << Convert.ToInt32(this.Length)) - 1u;
        if (n)
        {
            object p = i;
            // The site is created on first use and cached for every later call.
            if (ArrayAccessSites.ArrayRangeAccess == null)
            {
                ArrayAccessSites.ArrayRangeAccess = CreateMemberSite<Func<CallSite, Type, FreeColumnMatrix<T1>, int, int, object, object>>(
                    CSharpBinderFlags.None, -100415384,
                    CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType,
                    CSharpArgumentInfoFlags.UseCompileTimeType,
                    CSharpArgumentInfoFlags.UseCompileTimeType,
                    CSharpArgumentInfoFlags.UseCompileTimeType,
                    CSharpArgumentInfoFlags.None);
            }
            // Runs over the current entries [j+1, j+1+m) with i. This must happen before the count
            // changes, because the range relies on the old m.
            ArrayAccessSites.ArrayRangeAccess.Target(ArrayAccessSites.ArrayRangeAccess, typeof(DenseAlgorithms), this._store, (int)(j + 1u), (int)(j + 1u + m), p);
            m++;
            if (ArrayAccessSites.StoreArrayT1 == null)
            {
                ArrayAccessSites.StoreArrayT1 = CreateMemberSite<Action<CallSite, FreeColumnMatrix<T1>, uint, object>>(
                    CSharpBinderFlags.ResultDiscarded, -100415403,
                    CSharpArgumentInfoFlags.UseCompileTimeType,
                    CSharpArgumentInfoFlags.UseCompileTimeType,
                    CSharpArgumentInfoFlags.None);
            }
            // The count is written back before the new entry is placed, so slot j already holds
            // the new size.
            ArrayAccessSites.StoreArrayT1.Target(ArrayAccessSites.StoreArrayT1, this._store, j, (object)m);
            object s = i;
            if (ArrayAccessSites.StoreArrayT1Alt == null)
            {
                ArrayAccessSites.StoreArrayT1Alt = CreateMemberSite<Action<CallSite, FreeColumnMatrix<T1>, uint, object>>(
                    CSharpBinderFlags.ResultDiscarded, -100415422,
                    CSharpArgumentInfoFlags.UseCompileTimeType,
                    CSharpArgumentInfoFlags.UseCompileTimeType,
                    CSharpArgumentInfoFlags.None);
            }
            // After the increment, j+m is the first free slot, so i goes at the end of the column.
            ArrayAccessSites.StoreArrayT1Alt.Target(ArrayAccessSites.StoreArrayT1Alt, this._store, (uint)(j + m), s);
            // Re-sorts all m entries, including the one just appended, so the range stays ordered.
            DenseAlgorithms.SortRange<T1>(j + 1u, (uint)(j + 1u + m - (j + 1u)), this._store);
        }
        return n;
    }

    /// <summary>
    /// The column is not changed here.
    /// </summary>
    bool IsSlotDifferent(uint a, uint i)
    {
        var j = this._store.data_col(a);
        dynamic m = this._store.getAt(j);
        var n = (uint)m;
        object p = i;
        if (RangeSites.RangeArrayAccess == null)
        {
            RangeSites.RangeArrayAccess = CreateMemberSite<Func<CallSite, Type, FreeColumnMatrix<T1>, int, int, object, object>>(
                CSharpBinderFlags.None, -100415409,
                CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType,
                CSharpArgumentInfoFlags.UseCompileTimeType,
                CSharpArgumentInfoFlags.UseCompileTimeType,
                CSharpArgumentInfoFlags.UseCompileTimeType,
                CSharpArgumentInfoFlags.None);
        }
        dynamic moved = RangeSites.RangeArrayAccess.Target(RangeSites.RangeArrayAccess, typeof(DenseAlgorithms), this._store, (int)j + 1, (int)j + 1 + (int)n, p);
        // The call's result is compared with the column's end position j+1+n. The method returns
        // true only when the result lies somewhere other than that end.
        return moved != j + 1u + n;
    }

    /// <summary>
    /// Gives the slot of the first entry and the entry count of a leaf. Returns false when the
    /// node is not a leaf or holds no entries.
    /// </summary>
    bool TryGetCellRange(uint a, ref uint first, ref uint count)
    {
        var j = 0u;
        if (!this.IsLeaf(a, ref j))
        {
            return false;
        }
        count = Convert.ToUInt32(this._store.getAt(j));
        first = j + 1u;
        return count != 0u;
    }

    /// <summary>
    /// Takes column i out of leaf a and closes the gap, so the remaining entries keep their order.
    /// Returns false when the leaf does not hold i.
    /// </summary>
    bool RemoveFromCell(uint a, uint i)
    {
        var j = this._store.data_col(a);
        var m = Convert.ToUInt32(this._store.getAt(j));
        var slot = j + 1u;
        while (slot <= j + m && Convert.ToUInt32(this._store.getAt(slot)) != i)
        {
            slot++;
        }
        if (slot > j + m)
        {
            return false;
        }
        for (; slot < j + m; slot++)
        {
            this._store.insert(slot, this._store.getAt(slot + 1u));
        }
        this._store.insert(j, (T1)(dynamic)(m - 1u));
        return true;
    }

    /// <summary>
    /// Splits the full leaf a of the given level into 2^Length empty leaves one level down, hands
    /// its entries to them by their bits at that level, and inserts column i again from a. A leaf
    /// of level 0 cannot be split, so i is not stored.
    /// </summary>
    bool InsertIntoCell(uint a, uint level, uint i)
    {
        if (level == 0u)
        {
            return false;
        }
        var childCount = 1u << Convert.ToInt32(this.Length);
        var emptyCell = new vector_fixed<T1>(this._store.GetRowCount());
        var children = new uint[childCount];
        for (var k = 0u; k < childCount; k++)
        {
            children[k] = this._store.AcquireColumnIndex(emptyCell);
        }
        var j = this._store.data_col(a);
        var m = Convert.ToUInt32(this._store.getAt(j));
        var entries = new uint[m];
        for (var k = 0u; k < m; k++)
        {
            entries[k] = Convert.ToUInt32(this._store.getAt(j + 1u + k));
        }
        // The slots now hold the child nodes. Child nodes are never below 2^Length, so the node
        // reads as inner from here on.
        for (var k = 0u; k < childCount; k++)
        {
            this._store.insert(j + k, (T1)(dynamic)children[k]);
        }
        var point = new vector_fixed<T1>(this.Length);
        foreach (var entry in entries)
        {
            this.ClampNegatives(this._data.data_col(entry), this._data, point);
            var child = this._store.data_col(children[this.PackBits(point, level - 1u)]);
            var n = Convert.ToUInt32(this._store.getAt(child));
            this._store.insert(child + 1u + n, (T1)(dynamic)entry);
            this._store.insert(child, (T1)(dynamic)(n + 1u));
        }
        // When every entry went to the same child, that child is full and splits in turn.
        return this.HasCoveringCell(a, level, i);
    }

    /// <summary>
    /// Releases the child columns of inner node a and makes a an empty leaf again. Callers merge
    /// only when every child is an empty leaf.
    /// </summary>
    void MergeChildren(uint a)
    {
        var j = this._store.data_col(a);
        var childCount = 1u << Convert.ToInt32(this.Length);
        for (var k = 0u; k < childCount; k++)
        {
            this._store.ReleaseColumn(Convert.ToUInt32(this._store.getAt(j + k)));
        }
        this._store.insert(j, (T1)(dynamic)0u);
    }
}
