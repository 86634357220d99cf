/*
 * Creates elements in a table that keeps connectivity columns, a buffer, per-element flags and
 * values, and a link list. Member operations on the dense vectors run through dynamic call sites
 * that are created on first use. create_elfe_inplace fills a known column and stores its value.
 * create_elfe first acquires a connectivity column, then a buffer column, then stores or checks
 * the flag and value. On failure it releases what it took and returns uint.MaxValue, and only a
 * successful index is inserted into Links.
 */
using System;
using devDept.Meshing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

internal partial class ElementTable<T0, T1> where T0 : new()
    where T1 : new()
{
    /// <summary>
    /// Holds one call site per dynamic operation; each is built once on first use and then reused
    /// by every instance of the same closed generic type.
    /// </summary>
    private static class ElementSites
    {
        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> ValueStore;
        public static CallSite<Action<CallSite, vector_fixed<T1>, object>> BufferInit;
        public static CallSite<Action<CallSite, dense1D<object>, uint, object>> FlagStore;
        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> ValueSet;
        public static CallSite<Func<CallSite, dense1D<object>, object, object>> FlagTest;
        public static CallSite<Func<CallSite, dense1D<T0>, object, object>> ValueTest;
    }

    /// <summary>
    /// Builds an InvokeMember binder named by BinderNames.itd(nameKey); all arguments but the last
    /// bind by compile-time type, the last by runtime type, so argumentCount 3 yields two
    /// UseCompileTimeType entries and then None.
    /// </summary>
    private static CallSiteBinder MemberBinder(CSharpBinderFlags flags, int nameKey, int argumentCount)
    {
        CSharpArgumentInfo[] arguments = new CSharpArgumentInfo[argumentCount];
        for (int index = 0; index < argumentCount; index++)
        {
            CSharpArgumentInfoFlags argumentFlags = index < argumentCount - 1 ? CSharpArgumentInfoFlags.UseCompileTimeType : CSharpArgumentInfoFlags.None;
            arguments[index] = CSharpArgumentInfo.Create(argumentFlags, (string)null);
        }

        return Binder.InvokeMember(flags, BinderNames.itd(nameKey), (IEnumerable<Type>)null, typeof(ElementTable<T0, T1>), arguments);
    }

    public void create_elfe_inplace(uint a, dense2D<T1> i, uint j, double m)
    {
        VectorMath.CopyDense2DRange<T1>(a, i, this.Connectivity.data_col(j), this.Connectivity, 4u);
        if (ElementSites.ValueStore == null)
        {
            ElementSites.ValueStore = CallSite<Action<CallSite, dense1D<T0>, uint, object>>.Create(MemberBinder(CSharpBinderFlags.ResultDiscarded, -100423337, 3));
        }

        // m is boxed to object, so the store member is bound against a double at run time.
        ElementSites.ValueStore.Target(ElementSites.ValueStore, this.Values2, j, m);
        this.Links.InsertCurrent(j);
    }

    public uint create_elfe(uint a, vector_fixed<T1> i, object j, double m = 0)
    {
        uint k;
        // uint.MaxValue is the failure sentinel; being dynamic, every comparison with k is bound
        // at run time.
        dynamic ld = uint.MaxValue;
        _ = i[a];
        k = this.Connectivity.AcquireColumnIndex(new vector_fixed<T1>(a, ref i));
        // A buffer column is taken only after a connectivity column was; if the buffer yields the
        // sentinel, the connectivity column is released so no half-created element remains.
        if (k != ld)
        {
            vector_fixed<T1> v = new vector_fixed<T1>(4u);
            if (ElementSites.BufferInit == null)
            {
                ElementSites.BufferInit = CallSite<Action<CallSite, vector_fixed<T1>, object>>.Create(MemberBinder(CSharpBinderFlags.ResultDiscarded, -100423332, 2));
            }

            ElementSites.BufferInit.Target(ElementSites.BufferInit, v, (object)ld);
            uint by = this.Buffer.AcquireColumnIndex(v);
            if (by == ld)
            {
                this.Connectivity.ReleaseColumn(k);
                k = ld;
            }
        }

        if (k != ld)
        {
            uint s = this.Flags.GetRowCount();
            // An index below the flag row count reuses an existing slot, so flag j and value m are
            // written in place.
            if (k < s)
            {
                if (ElementSites.FlagStore == null)
                {
                    ElementSites.FlagStore = CallSite<Action<CallSite, dense1D<object>, uint, object>>.Create(MemberBinder(CSharpBinderFlags.ResultDiscarded, -100423351, 3));
                }

                ElementSites.FlagStore.Target(ElementSites.FlagStore, this.Flags, k, j);
                if (ElementSites.ValueSet == null)
                {
                    ElementSites.ValueSet = CallSite<Action<CallSite, dense1D<T0>, uint, object>>.Create(MemberBinder(CSharpBinderFlags.ResultDiscarded, -100423242, 3));
                }

                ElementSites.ValueSet.Target(ElementSites.ValueSet, this.Values2, k, m);
            }
            else
            {
                // For an index past the end, j and m go to the two test members; if either result
                // is false, both arrays are resized back to s, both columns are released and the
                // sentinel is returned.
                object buf = j;
                object buf0 = m;
                if (ElementSites.FlagTest == null)
                {
                    ElementSites.FlagTest = CallSite<Func<CallSite, dense1D<object>, object, object>>.Create(MemberBinder(CSharpBinderFlags.None, -100423261, 2));
                }

                if (ElementSites.ValueTest == null)
                {
                    ElementSites.ValueTest = CallSite<Func<CallSite, dense1D<T0>, object, object>>.Create(MemberBinder(CSharpBinderFlags.None, -100423256, 2));
                }

                dynamic failed = !(dynamic)ElementSites.FlagTest.Target(ElementSites.FlagTest, this.Flags, buf);
                if (failed || !(dynamic)ElementSites.ValueTest.Target(ElementSites.ValueTest, this.Values2, buf0))
                {
                    this.Flags.resize(s);
                    this.Values2.resize(s);
                    this.Connectivity.ReleaseColumn(k);
                    this.Buffer.ReleaseColumn(k);
                    k = ld;
                }
                else if (this.Flags2.size() <= k)
                {
                    this.Flags2.AddTags(k + 1 - this.Flags2.size());
                }
            }
        }

        // Failed calls never reach Links, so it holds only created elements.
        if (k != ld)
        {
            this.Links.InsertCurrent(k);
        }

        return k;
    }
}
