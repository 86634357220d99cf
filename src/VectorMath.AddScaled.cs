/*
 * Adds a scaled three-element run of one vector into three consecutive slots of another, computing
 * each sum with dynamic arithmetic. Each sum is written back by invoking a member bound at run
 * time, with names taken from BinderNames.itd. The call sites for these writes are created on
 * first use and cached per element type and per position.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal static partial class VectorMath
{
    /// <summary>
    /// Being generic, this class gives each element type T its own three cached sites for writes
    /// into a dense2D segment, one for each element of the triple.
    /// </summary>
    private static class SegmentSetterSites<T> where T : new()
    {
        internal static CallSite<Action<CallSite, dense2D<T>.segment_type, uint, object>> First;
        internal static CallSite<Action<CallSite, dense2D<T>.segment_type, uint, object>> Second;
        internal static CallSite<Action<CallSite, dense2D<T>.segment_type, uint, object>> Third;
    }

    /// <summary>
    /// Holds the same per-type cache as SegmentSetterSites, but for writes into a dense1D target.
    /// </summary>
    private static class Dense1DSetterSites<T> where T : new()
    {
        internal static CallSite<Action<CallSite, dense1D<T>, uint, object>> First;
        internal static CallSite<Action<CallSite, dense1D<T>, uint, object>> Second;
        internal static CallSite<Action<CallSite, dense1D<T>, uint, object>> Third;
    }

    /// <summary>
    /// Builds the site only while the slot is null, then reuses it. The target and index arguments
    /// bind by their compile-time types, while the value binds by its runtime type.
    /// </summary>
    private static CallSite<Action<CallSite, TTarget, uint, object>> SetterSite<TTarget>(ref CallSite<Action<CallSite, TTarget, uint, object>> site, int nameId)
    {
        if (site == null)
        {
            site = CallSite<Action<CallSite, TTarget, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(nameId), null, typeof(VectorMath), new[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            }));
        }
        return site;
    }

    /// <summary>
    /// For k = 0..2, target[targetIndex+k] becomes its old value plus scale times
    /// source[sourceIndex+k]. For example, scale 2, source 3 and target 1 give 7.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void AddScaledSegment<T>(object scale, uint sourceIndex, dense1D<T> source, uint targetIndex, dense2D<T>.segment_type target) where T : new()
    {
        CallSite<Action<CallSite, dense2D<T>.segment_type, uint, object>> first = SetterSite(ref SegmentSetterSites<T>.First, -100417361);
        first.Target(first, target, targetIndex, (object)(target.at_Index(targetIndex) + (dynamic)scale * source.getAt(sourceIndex)));
        CallSite<Action<CallSite, dense2D<T>.segment_type, uint, object>> second = SetterSite(ref SegmentSetterSites<T>.Second, -100417388);
        second.Target(second, target, targetIndex + 1u, (object)(target.at_Index(targetIndex + 1u) + (dynamic)scale * source.getAt(sourceIndex + 1u)));
        CallSite<Action<CallSite, dense2D<T>.segment_type, uint, object>> third = SetterSite(ref SegmentSetterSites<T>.Third, -100417407);
        third.Target(third, target, targetIndex + 2u, (object)(target.at_Index(targetIndex + 2u) + (dynamic)scale * source.getAt(sourceIndex + 2u)));
    }

    /// <summary>
    /// Follows the same three-step read, add and write pattern, reading through indexers. Both
    /// indices need two more valid elements after them.
    /// </summary>
    public static void AddScaledVector<T>(object scale, uint sourceIndex, vector_fixed<T> source, uint targetIndex, dense1D<T> target) where T : new()
    {
        CallSite<Action<CallSite, dense1D<T>, uint, object>> first = SetterSite(ref Dense1DSetterSites<T>.First, -100417394);
        first.Target(first, target, targetIndex, (object)(target[targetIndex] + (dynamic)scale * source[sourceIndex]));
        CallSite<Action<CallSite, dense1D<T>, uint, object>> second = SetterSite(ref Dense1DSetterSites<T>.Second, -100417285);
        second.Target(second, target, targetIndex + 1u, (object)(target[targetIndex + 1u] + (dynamic)scale * source[sourceIndex + 1u]));
        CallSite<Action<CallSite, dense1D<T>, uint, object>> third = SetterSite(ref Dense1DSetterSites<T>.Third, -100417312);
        third.Target(third, target, targetIndex + 2u, (object)(target[targetIndex + 2u] + (dynamic)scale * source[sourceIndex + 2u]));
    }
}
