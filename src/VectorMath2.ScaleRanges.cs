/*
 * Multiplies a run of `remaining` elements of a vector, starting at `offset`, by `value` in place.
 * The product is evaluated with `dynamic`, so `T` needs no compile-time multiply operator. Each
 * range method handles four elements per loop pass, then finishes the 1–3 left over itself or
 * through the pair and triple helpers. The dense variant writes results back through cached,
 * dynamically bound member calls; the fixed variant writes through the indexer.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

internal static partial class VectorMath2
{
    /// <summary>
    /// Being a static generic class, it holds a separate dictionary for each `T`, so call sites
    /// built for one element type are never reused for another.
    /// </summary>
    private static class DenseMemberSites<T> where T : new()
    {
        public static readonly ConcurrentDictionary<int, CallSite<Action<CallSite, dense1D<T>, uint, object>>> Sites =
            new ConcurrentDictionary<int, CallSite<Action<CallSite, dense1D<T>, uint, object>>>();
    }

    private static void InvokeDenseMember<T>(int nameKey, dense1D<T> vec, uint index, object value) where T : new()
    {
        // The member name comes from `BinderNames.itd(key)`. The receiver and index are bound by
        // their compile-time types, and only the value argument is bound by its runtime type.
        // `GetOrAdd` keeps exactly one site per key.
        CallSite<Action<CallSite, dense1D<T>, uint, object>> site = DenseMemberSites<T>.Sites.GetOrAdd(nameKey, key =>
            CallSite<Action<CallSite, dense1D<T>, uint, object>>.Create(Binder.InvokeMember(
                CSharpBinderFlags.ResultDiscarded,
                BinderNames.itd(key),
                null,
                typeof(VectorMath2),
                new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                })));
        site.Target(site, vec, index, value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ScaleDenseRange<T>(T value, uint offset, dense1D<T> vec, uint remaining) where T : new()
    {
        // For example, `remaining` = 11 gives `num` = 2 (eight elements) and leaves 3, so
        // `ScaleDenseBlock3` then starts at `offset` + 8.
        if (remaining >= 4u)
        {
            uint num = remaining / 4u;
            // Masking with 3 keeps the count modulo 4, which is the tail left after the unrolled
            // passes.
            remaining &= 3u;
            uint num2 = 0u;
            while (num2 < num)
            {
                // Converting to `dynamic` makes each `*` resolve at runtime; the result is boxed
                // to `object` for the call site.
                dynamic next = value;
                // Each position passes its own key and so uses its own cached site.
                InvokeDenseMember(-100419198, vec, offset, (object)(vec.getAt(offset) * next));
                InvokeDenseMember(-100419185, vec, offset + 1, (object)(vec.getAt(offset + 1) * next));
                InvokeDenseMember(-100419084, vec, offset + 2, (object)(vec.getAt(offset + 2) * next));
                InvokeDenseMember(-100419103, vec, offset + 3, (object)(vec.getAt(offset + 3) * next));
                offset += 4u;
                num2++;
            }
        }
        // A `remaining` of zero matches no case and leaves the vector unchanged.
        switch (remaining)
        {
            case 1u:
                {
                    dynamic next = value;
                    InvokeDenseMember(-100419090, vec, offset, (object)(vec.getAt(offset) * next));
                    break;
                }
            case 2u:
                ScaleVectorPair(value, offset, vec);
                break;
            case 3u:
                ScaleDenseBlock3(value, offset, vec);
                break;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ScaleFixedRange<T>(T value, uint offset, vector_fixed<T> vec, uint remaining) where T : new()
    {
        if (remaining >= 4u)
        {
            uint num = remaining / 4u;
            remaining &= 3u;
            uint num2 = 0u;
            while (num2 < num)
            {
                dynamic next = value;
                // The compound assignment reads, multiplies and writes back the element through
                // the indexer.
                vec[offset] *= next;
                object argument = vec[offset + 1];
                vec[offset + 1] = argument * next;
                object argument2 = vec[offset + 2];
                vec[offset + 2] = argument2 * next;
                object argument3 = vec[offset + 3];
                vec[offset + 3] = argument3 * next;
                offset += 4u;
                num2++;
            }
        }
        switch (remaining)
        {
            case 1u:
                {
                    dynamic next = value;
                    object argument = vec[offset];
                    vec[offset] = argument * next;
                    break;
                }
            case 2u:
                ScaleFixedPair(value, offset, vec);
                break;
            case 3u:
                ScaleVectorBlock3(value, offset, vec);
                break;
        }
    }
}
