/*
 * Subtracts one run of count elements from another, element by element, for two container shapes.
 * Each method handles whole blocks of four in an unrolled loop, then finishes the 0 to 3 leftover
 * elements: one inline, two or three by calling a separate routine. The subtraction goes through
 * the C# dynamic binder, so the minus operator for T is found at runtime. In the dense segment
 * version, each difference is passed with its index to a member of result that is resolved by
 * name, and the two- and three-element routines are also resolved by name, through call sites that
 * InvokeIndexed and InvokeStatic create on first use and cache in DenseCallSites<T>.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal static partial class VectorMath
{
    /// <summary>
    /// All three offsets move forward together, one per element, and count is the number of
    /// elements processed; a count of zero does nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubtractSegments<T>(uint leftOffset, dense2D<T>.segment_type left, uint rightOffset, dense2D<T>.segment_type right, uint resultOffset, object result, uint count) where T : new()
    {
        if (count >= 4)
        {
            // Example: count 10 gives blocks 2 and leaves count 2, so offsets +0 to +7 go through
            // the loop and +8, +9 take the two-element branch below.
            uint blocks = count / 4;
            count &= 3;
            for (uint x = 0; x < blocks; x++)
            {
                // All four right elements of the block are fetched before the block's first call
                // on result.
                object first = right.at_Index(rightOffset);
                object second = right.at_Index(rightOffset + 1);
                object third = right.at_Index(rightOffset + 2);
                object fourth = right.at_Index(rightOffset + 3);
                {
                    // The left element minus the right element is bound at runtime, boxed, and
                    // passed with its index to the member of result named by the key. Each of the
                    // four positions has its own site in DenseCallSites<T>, so each caches its own
                    // binding.
                    InvokeIndexed(ref DenseCallSites<T>.DenseMatrixSite2, -100415574, result, resultOffset, (object)(left.at_Index(leftOffset) - (dynamic)first));
                }
                {
                    InvokeIndexed(ref DenseCallSites<T>.DenseMatrixSite4, -100415593, result, resultOffset + 1, (object)(left.at_Index(leftOffset + 1) - (dynamic)second));
                }
                {
                    InvokeIndexed(ref DenseCallSites<T>.DenseMatrixSite6, -100415588, result, resultOffset + 2, (object)(left.at_Index(leftOffset + 2) - (dynamic)third));
                }
                {
                    InvokeIndexed(ref DenseCallSites<T>.DenseMatrixSite8, -100415607, result, resultOffset + 3, (object)(left.at_Index(leftOffset + 3) - (dynamic)fourth));
                }
                leftOffset += 4; rightOffset += 4; resultOffset += 4;
            }
        }
        // The leftover branches work from the offsets the loop has already advanced; when count is
        // zero, no branch matches.
        if (count == 1)
        {
            object first = right.at_Index(rightOffset);
            {
                InvokeIndexed(ref DenseCallSites<T>.DenseMatrixSite10, -100415498, result, resultOffset, (object)(left.at_Index(leftOffset) - (dynamic)first));
            }
        }
        else if (count == 2)
        {
            {
                // The two leftover elements, with every offset and segment, go to a static member
                // of VectorMath that is resolved by name at runtime.
                InvokeStatic<T>(ref DenseCallSites<T>.DenseMatrixSite11, -100415517, leftOffset, left, rightOffset, right, resultOffset, result);
            }
        }
        else if (count == 3)
        {
            {
                InvokeStatic<T>(ref DenseCallSites<T>.DenseMatrixSite12, -100415512, leftOffset, left, rightOffset, right, resultOffset, result);
            }
        }
    }

    /// <summary>
    /// The site is bound only on first use and stored through ref in the caller's field, so later
    /// calls reuse the cached binding. The target and value bind by their runtime types, the uint
    /// index binds by its declared type, and any return value is discarded.
    /// </summary>
    private static void InvokeIndexed(ref CallSite<Action<CallSite, object, uint, object>> site, int nameKey, object target, uint index, object value)
    {
        if (site == null)
        {
            site = CallSite<Action<CallSite, object, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(nameKey), null, typeof(VectorMath), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            }));
        }
        // If the runtime type of target has no matching member, the binder throws at this call.
        site.Target(site, target, index, value);
    }

    /// <summary>
    /// Uses the same lazy caching as InvokeIndexed, but the first argument is flagged IsStaticType,
    /// so the binder looks up a static member on the Type it is given. Offsets and segments bind by
    /// declared type; only result binds by its runtime type.
    /// </summary>
    private static void InvokeStatic<T>(ref CallSite<Action<CallSite, Type, uint, dense2D<T>.segment_type, uint, dense2D<T>.segment_type, uint, object>> site, int nameKey, uint leftOffset, dense2D<T>.segment_type left, uint rightOffset, dense2D<T>.segment_type right, uint resultOffset, object result) where T : new()
    {
        if (site == null)
        {
            site = CallSite<Action<CallSite, Type, uint, dense2D<T>.segment_type, uint, dense2D<T>.segment_type, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(nameKey), null, typeof(VectorMath), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            }));
        }
        site.Target(site, typeof(VectorMath), leftOffset, left, rightOffset, right, resultOffset, result);
    }

    /// <summary>
    /// Uses the same block-of-four layout as SubtractSegments, but indexes the containers directly,
    /// so only the subtraction is dynamic and each difference is converted back to T before it is
    /// stored.
    /// </summary>
    public static void SubtractVectors<T>(uint leftOffset, matrix_fixed<T>.segment_type left, uint rightOffset, vector_fixed<T> right, uint resultOffset, vector_fixed<T> result, uint count) where T : new()
    {
        if (count >= 4)
        {
            uint blocks = count / 4;
            count &= 3;
            for (uint x = 0; x < blocks; x++)
            {
                object first = right[rightOffset];
                object second = right[rightOffset + 1];
                object third = right[rightOffset + 2];
                object fourth = right[rightOffset + 3];
                {
                    // If T has no usable minus operator, or the difference cannot convert to T, an
                    // exception is thrown here.
                    result[resultOffset] = (T)(left[leftOffset] - (dynamic)first);
                }
                {
                    result[resultOffset + 1] = (T)(left[leftOffset + 1] - (dynamic)second);
                }
                {
                    result[resultOffset + 2] = (T)(left[leftOffset + 2] - (dynamic)third);
                }
                {
                    result[resultOffset + 3] = (T)(left[leftOffset + 3] - (dynamic)fourth);
                }
                leftOffset += 4; rightOffset += 4; resultOffset += 4;
            }
        }
        // The leftover branches mirror SubtractSegments, but the two- and three-element cases call
        // VectorMath methods directly instead of going through call sites.
        if (count == 1)
        {
            object first = right[rightOffset];
            {
                result[resultOffset] = (T)(left[leftOffset] - (dynamic)first);
            }
        }
        else if (count == 2)
        {
            {
                VectorMath.SubtractPair<T>(leftOffset, left, rightOffset, right, resultOffset, result);
            }
        }
        else if (count == 3)
        {
            {
                VectorMath.SubtractMatrixSegmentIntoVector<T>(leftOffset, left, rightOffset, right, resultOffset, result);
            }
        }
    }

    /// <summary>
    /// Being a generic static class, it gives each T its own set of call sites; the fields start
    /// null and are filled on first use.
    /// </summary>
    private static class DenseCallSites<T> where T : new()
    {
        public static CallSite<Action<CallSite, object, uint, object>> DenseMatrixSite2;
        public static CallSite<Action<CallSite, object, uint, object>> DenseMatrixSite4;
        public static CallSite<Action<CallSite, object, uint, object>> DenseMatrixSite6;
        public static CallSite<Action<CallSite, object, uint, object>> DenseMatrixSite8;
        public static CallSite<Action<CallSite, object, uint, object>> DenseMatrixSite10;
        /// <summary>
        /// These sites serve the two- and three-element leftovers and carry the segment type, so
        /// those arguments bind by their declared type.
        /// </summary>
        public static CallSite<Action<CallSite, Type, uint, dense2D<T>.segment_type, uint, dense2D<T>.segment_type, uint, object>> DenseMatrixSite11;
        public static CallSite<Action<CallSite, Type, uint, dense2D<T>.segment_type, uint, dense2D<T>.segment_type, uint, object>> DenseMatrixSite12;
    }
}
