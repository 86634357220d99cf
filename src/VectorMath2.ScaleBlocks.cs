/*
 * Scales a run of consecutive elements in place by a factor, across three container kinds. The
 * factor goes through `dynamic`, so `T`'s multiplication is bound at run time. Dense stores write
 * back through call sites that are built once per `T` and per slot. Fixed vectors use their
 * indexer. Segments run an unrolled loop of four, then hand off any leftover.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal static partial class VectorMath2 {
    /// <summary>
    /// Per-`T` cache holding one call site for each of the three element offsets. Each site is
    /// created on first use and reused afterwards.
    /// </summary>
    private static class DenseScaleSites<T> where T : new() {
        public static CallSite<Action<CallSite, dense1D<T>, uint, object>> First;
        public static CallSite<Action<CallSite, dense1D<T>, uint, object>> Second;
        public static CallSite<Action<CallSite, dense1D<T>, uint, object>> Third;
    }

    /// <summary>
    /// The site invokes the member named by `BinderNames.itd(nameId)` on the `dense1D`, passing a
    /// uint index and a value, and discards the result. The first two arguments bind by
    /// compile-time type; the value binds by run-time type.
    /// </summary>
    private static CallSite<Action<CallSite, dense1D<T>, uint, object>> CreateDenseStoreSite<T>(int nameId) where T : new() {
        return CallSite<Action<CallSite, dense1D<T>, uint, object>>.Create(
            Binder.InvokeMember(
                CSharpBinderFlags.ResultDiscarded,
                BinderNames.itd(nameId),
                null,
                typeof(VectorMath2),
                new CSharpArgumentInfo[] {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void ScaleDenseBlock3<T>(T factor, uint start, dense1D<T> target) where T : new() {
        // Making the factor dynamic lets `getAt(start) * scale` resolve to `T`'s own operator at
        // run time.
        dynamic scale = factor;
        if (DenseScaleSites<T>.First == null)
            DenseScaleSites<T>.First = CreateDenseStoreSite<T>(-100419165);
        // Reads element `start`, multiplies it, and passes the product as `object` with the same
        // index. The caller must ensure `start + 2` is inside `target`.
        DenseScaleSites<T>.First.Target(DenseScaleSites<T>.First, target, start, (object)(target.getAt(start) * scale));
        if (DenseScaleSites<T>.Second == null)
            DenseScaleSites<T>.Second = CreateDenseStoreSite<T>(-100419160);
        DenseScaleSites<T>.Second.Target(DenseScaleSites<T>.Second, target, start + 1u, (object)(target.getAt(start + 1u) * scale));
        if (DenseScaleSites<T>.Third == null)
            DenseScaleSites<T>.Third = CreateDenseStoreSite<T>(-100419179);
        DenseScaleSites<T>.Third.Target(DenseScaleSites<T>.Third, target, start + 2u, (object)(target.getAt(start + 2u) * scale));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void ScaleVectorBlock3<T>(T factor, uint start, vector_fixed<T> target) where T : new() {
        // Scales the same three slots directly through the indexer; no bounds check is done here.
        dynamic scale = factor;
        target[start] = target[start] * scale;
        target[start + 1u] = target[start + 1u] * scale;
        target[start + 2u] = target[start + 2u] * scale;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void ScaleSegment<T>(T factor, uint start, dense2D<T>.segment_type segment, uint count) where T : new() {
        // For example, `count` 11 gives `blocks` 2. The loop scales `start..start+7`, `start`
        // advances by 8, and the remaining 3 go to `ScaleSegmentTriple`.
        if (count >= 4u) {
            dynamic scale;
            uint blocks = count / 4u;
            // Keeps `count mod 4`, the elements left after whole blocks.
            count &= 3u;
            for (uint block = 0u; block < blocks; block++) {
                scale = factor;
                segment[start] *= scale;
                segment[start + 1u] *= scale;
                segment[start + 2u] *= scale;
                segment[start + 3u] *= scale;
                start += 4u;
            }
        }
        // A remainder of 0, including exact multiples of four, matches no branch and returns
        // without further work.
        if (count == 1u) {
            dynamic scale = factor;
            segment[start] *= scale;
            return;
        }
        if (count == 2u) {
            ScaleSegmentPair<T>(factor, start, segment);
            return;
        }
        if (count == 3u) {
            ScaleSegmentTriple<T>(factor, start, segment);
        }
    }
}
