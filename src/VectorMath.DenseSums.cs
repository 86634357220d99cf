/*
 * Adds short runs of consecutive elements from one container into another, one element at a time,
 * using dynamic addition so the operator is resolved on the runtime element values. The pair and
 * triple helpers accumulate into a vector_fixed. StoreSumsToDense goes the other way and writes
 * each sum back into a dense2D through a late-bound member call. That call goes through
 * InvokeDenseStore, which creates one call site per element type and integer key on first use and
 * reuses it afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

    internal static partial class VectorMath {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void AddDensePair<T>(uint sourceIndex, dense2D<T> source, uint targetIndex, vector_fixed<T> target) where T : new() {
            dynamic first = source.getAt(sourceIndex);
            // The + is bound at runtime; if the element values have no applicable operator, a
            // RuntimeBinderException is thrown here.
            target[targetIndex] = target[targetIndex] + first;
            dynamic second = source.getAt(sourceIndex + 1);
            target[targetIndex + 1] = target[targetIndex + 1] + second;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void AddVectorTriple<T>(uint sourceIndex, vector_fixed<T> source, uint targetIndex, vector_fixed<T> target) where T : new() {
            // Positions sourceIndex to sourceIndex+2 and targetIndex to targetIndex+2 must all be
            // valid in their containers.
            dynamic first = source[sourceIndex]; target[targetIndex] = target[targetIndex] + first;
            dynamic second = source[sourceIndex + 1]; target[targetIndex + 1] = target[targetIndex + 1] + second;
            dynamic third = source[sourceIndex + 2]; target[targetIndex + 2] = target[targetIndex + 2] + third;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void StoreSumsToDense<T>(uint sourceIndex, vector_fixed<T> source, uint targetIndex, dense2D<T> target) where T : new() {
            // Each sum is boxed to object and passed with its own integer key, which selects the
            // member that stores the value at that index.
            dynamic first = source[sourceIndex]; InvokeDenseStore(target, -100415550, targetIndex, (object)(target.getAt(targetIndex) + first));
            dynamic second = source[sourceIndex + 1]; InvokeDenseStore(target, -100415537, targetIndex + 1, (object)(target.getAt(targetIndex + 1) + second));
            dynamic third = source[sourceIndex + 2]; InvokeDenseStore(target, -100415948, targetIndex + 2, (object)(target.getAt(targetIndex + 2) + third));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void AddDenseTriple<T>(uint sourceIndex, dense2D<T> source, uint targetIndex, vector_fixed<T> target) where T : new() {
            dynamic first = source.getAt(sourceIndex); target[targetIndex] = target[targetIndex] + first;
            dynamic second = source.getAt(sourceIndex + 1); target[targetIndex + 1] = target[targetIndex + 1] + second;
            dynamic third = source.getAt(sourceIndex + 2); target[targetIndex + 2] = target[targetIndex + 2] + third;
        }

        /// <summary>
        /// A nested generic static class gives each T its own cache, because the call-site delegate
        /// type depends on dense2D&lt;T&gt;.
        /// </summary>
        private static class DenseStoreSites<T> where T : new() {
            internal static readonly ConcurrentDictionary<int, CallSite<Action<CallSite, dense2D<T>, uint, object>>> ByName =
                new ConcurrentDictionary<int, CallSite<Action<CallSite, dense2D<T>, uint, object>>>();
        }

        private static void InvokeDenseStore<T>(dense2D<T> target, int nameKey, uint index, object value) where T : new() {
            // Under contention GetOrAdd may run the factory more than once, but only one site is
            // kept. The receiver and index bind by compile-time type, the value by its runtime
            // type, and the result is discarded.
            CallSite<Action<CallSite, dense2D<T>, uint, object>> site = DenseStoreSites<T>.ByName.GetOrAdd(nameKey, key =>
                CallSite<Action<CallSite, dense2D<T>, uint, object>>.Create(Binder.InvokeMember(
                    CSharpBinderFlags.ResultDiscarded,
                    BinderNames.itd(key),
                    null,
                    typeof(VectorMath),
                    new[] {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    })));
            // A call site's Target delegate takes the site itself as its first argument.
            site.Target(site, target, index, value);
        }
    }
