/*
 * Computes element-wise differences between two runs of T values and stores each difference,
 * converted back to T, into a third vector. The minus operator and the conversion are resolved at
 * run time through C# dynamic call sites, since the only constraint on T is new(). Each public
 * method walks count elements in unrolled groups of four. It then finishes a single leftover
 * element inline and passes two or three leftovers, with the positions already advanced, to other
 * VectorMath methods. The call sites are created lazily and cached in static fields of two per-T
 * nested classes, one field per textual operation, so later calls with the same T reuse the bound
 * rules.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

#region class VectorMath;
internal static partial class VectorMath {
    #region public static void SubtractDenseSegment<T>(uint root_index0, devDept.Meshing.dense2D<T>.segment_type root_base_region0, uint base_index, devDept.Meshing.vector_fixed<T> world_positions, uint index, devDept.Meshing.vector_fixed<T> base_positions, uint count) where T : new();
    /// <summary>
    /// Writes base_positions[index + i] = root_base_region0.at_Index(root_index0 + i) -
    /// world_positions[base_index + i] for each i from 0 to count - 1. The segment element is the
    /// left operand and the world_positions element the right, so operand order matters for a
    /// non-commutative T. All three positions advance together, so the caller must ensure that
    /// every index from each start up to count - 1 past it is valid in its container.
    /// </summary>
    public static void SubtractDenseSegment<T>(uint root_index0, devDept.Meshing.dense2D<T>.segment_type root_base_region0, uint base_index, devDept.Meshing.vector_fixed<T> world_positions, uint index, devDept.Meshing.vector_fixed<T> base_positions, uint count) where T: new() {
        // With fewer than four elements the unrolled loop is skipped and count is left unchanged
        // for the remainder handling after it.
        if (count >= 4u) {
            // For example, count = 7 gives blockCount = 1 and then count = 3: one block covers
            // offsets 0 to 3, and the last three are handed off at the end. Count = 8 leaves 0, so
            // nothing follows the loop.
            uint blockCount = count / 4u;
            count &= 3u;
            for (uint block = 0u; block < blockCount; block += 1u) {
                // All four reads of a block happen before any write to base_positions, so if the
                // two vectors share storage, a block's writes cannot change its own inputs.
                // Assigning to object boxes each element when T is a value type.
                object value0 = world_positions[base_index];
                object value1 = world_positions[base_index + 1u];
                object value2 = world_positions[base_index + 2u];
                object value3 = world_positions[base_index + 3u];
                devDept.Meshing.vector_fixed<T> target0 = base_positions;
                uint slot0 = index;
                // A null field means no call for this T has reached this site yet. The first such
                // call creates and stores the site, and later calls only read its Target delegate.
                bool hasConvert0 = VectorMath.DenseCallSites2<T>.IncrementSite2 != null;
                Func<CallSite, object, T> resolvedConvert0;
                if (hasConvert0) {
                    resolvedConvert0 = VectorMath.DenseCallSites2<T>.IncrementSite2.Target;
                }
                else {
                    // Binder.Convert with no flags requests an implicit conversion of the dynamic
                    // subtraction result to T. If the runtime result has no implicit conversion to
                    // T, invoking this site throws RuntimeBinderException.
                    CallSite<Func<CallSite, object, T>> createdConvert = VectorMath.DenseCallSites2<T>.IncrementSite2 = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)));
                    resolvedConvert0 = createdConvert.Target;
                }
                Func<CallSite, object, T> convert0 = resolvedConvert0;
                CallSite<Func<CallSite, object, T>> convertSite0 = VectorMath.DenseCallSites2<T>.IncrementSite2;
                bool hasSubtract0 = VectorMath.DenseCallSites2<T>.IncrementSite1 != null;
                Func<CallSite, T, object, object> subtract0;
                if (hasSubtract0) {
                    subtract0 = VectorMath.DenseCallSites2<T>.IncrementSite1.Target;
                }
                else {
                    // The subtraction binder takes the left operand at its compile-time type T and
                    // the right operand at its runtime type, with VectorMath as the accessibility
                    // context. If no minus operator fits those types, invoking the site throws
                    // RuntimeBinderException.
                    CallSite<Func<CallSite, T, object, object>> createdSubtract = VectorMath.DenseCallSites2<T>.IncrementSite1 = CallSite<Func<CallSite, T, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(VectorMath), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
                    subtract0 = createdSubtract.Target;
                }
                // Each delegate receives the very site whose Target it came from, as CallSite
                // invocation expects. The subtraction runs first, and its object result is then
                // converted to T before being stored at slot0.
                target0[slot0] = convert0(convertSite0, subtract0(VectorMath.DenseCallSites2<T>.IncrementSite1, root_base_region0.at_Index(root_index0), value0));
                devDept.Meshing.vector_fixed<T> target1 = base_positions;
                // Offsets 1 to 3 repeat the same steps, each with its own pair of cache fields, so
                // every unrolled position binds and caches its rules separately from the others.
                uint slot1 = index + 1u;
                bool hasConvert1 = VectorMath.DenseCallSites2<T>.IncrementSite4 != null;
                Func<CallSite, object, T> resolvedConvert1;
                if (hasConvert1) {
                    resolvedConvert1 = VectorMath.DenseCallSites2<T>.IncrementSite4.Target;
                }
                else {
                    CallSite<Func<CallSite, object, T>> createdConvert = VectorMath.DenseCallSites2<T>.IncrementSite4 = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)));
                    resolvedConvert1 = createdConvert.Target;
                }
                Func<CallSite, object, T> convert1 = resolvedConvert1;
                CallSite<Func<CallSite, object, T>> convertSite1 = VectorMath.DenseCallSites2<T>.IncrementSite4;
                bool hasSubtract1 = VectorMath.DenseCallSites2<T>.IncrementSite3 != null;
                Func<CallSite, T, object, object> subtract1;
                if (hasSubtract1) {
                    subtract1 = VectorMath.DenseCallSites2<T>.IncrementSite3.Target;
                }
                else {
                    CallSite<Func<CallSite, T, object, object>> createdSubtract = VectorMath.DenseCallSites2<T>.IncrementSite3 = CallSite<Func<CallSite, T, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(VectorMath), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
                    subtract1 = createdSubtract.Target;
                }
                // Offset 1 pairs segment element root_index0 + 1 with value1 and writes to index +
                // 1, keeping the three positions in step.
                target1[slot1] = convert1(convertSite1, subtract1(VectorMath.DenseCallSites2<T>.IncrementSite3, root_base_region0.at_Index(root_index0 + 1u), value1));
                devDept.Meshing.vector_fixed<T> target2 = base_positions;
                uint slot2 = index + 2u;
                bool hasConvert2 = VectorMath.DenseCallSites2<T>.IncrementSite6 != null;
                Func<CallSite, object, T> resolvedConvert2;
                if (hasConvert2) {
                    resolvedConvert2 = VectorMath.DenseCallSites2<T>.IncrementSite6.Target;
                }
                else {
                    CallSite<Func<CallSite, object, T>> createdConvert = VectorMath.DenseCallSites2<T>.IncrementSite6 = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)));
                    resolvedConvert2 = createdConvert.Target;
                }
                Func<CallSite, object, T> convert2 = resolvedConvert2;
                CallSite<Func<CallSite, object, T>> convertSite2 = VectorMath.DenseCallSites2<T>.IncrementSite6;
                bool hasSubtract2 = VectorMath.DenseCallSites2<T>.IncrementSite5 != null;
                Func<CallSite, T, object, object> subtract2;
                if (hasSubtract2) {
                    subtract2 = VectorMath.DenseCallSites2<T>.IncrementSite5.Target;
                }
                else {
                    CallSite<Func<CallSite, T, object, object>> createdSubtract = VectorMath.DenseCallSites2<T>.IncrementSite5 = CallSite<Func<CallSite, T, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(VectorMath), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
                    subtract2 = createdSubtract.Target;
                }
                target2[slot2] = convert2(convertSite2, subtract2(VectorMath.DenseCallSites2<T>.IncrementSite5, root_base_region0.at_Index(root_index0 + 2u), value2));
                devDept.Meshing.vector_fixed<T> target3 = base_positions;
                uint slot3 = index + 3u;
                bool hasConvert3 = VectorMath.DenseCallSites2<T>.IncrementSite8 != null;
                Func<CallSite, object, T> resolvedConvert3;
                if (hasConvert3) {
                    resolvedConvert3 = VectorMath.DenseCallSites2<T>.IncrementSite8.Target;
                }
                else {
                    CallSite<Func<CallSite, object, T>> createdConvert = VectorMath.DenseCallSites2<T>.IncrementSite8 = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)));
                    resolvedConvert3 = createdConvert.Target;
                }
                Func<CallSite, object, T> convert3 = resolvedConvert3;
                CallSite<Func<CallSite, object, T>> convertSite3 = VectorMath.DenseCallSites2<T>.IncrementSite8;
                bool hasSubtract3 = VectorMath.DenseCallSites2<T>.IncrementSite7 != null;
                Func<CallSite, T, object, object> subtract3;
                if (hasSubtract3) {
                    subtract3 = VectorMath.DenseCallSites2<T>.IncrementSite7.Target;
                }
                else {
                    CallSite<Func<CallSite, T, object, object>> createdSubtract = VectorMath.DenseCallSites2<T>.IncrementSite7 = CallSite<Func<CallSite, T, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(VectorMath), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
                    subtract3 = createdSubtract.Target;
                }
                // The last unrolled step uses sites 8 and 7. Together with offsets 0 to 2, it
                // completes four consecutive outputs starting at the block's index.
                target3[slot3] = convert3(convertSite3, subtract3(VectorMath.DenseCallSites2<T>.IncrementSite7, root_base_region0.at_Index(root_index0 + 3u), value3));
                // All three positions move forward by four after each block. After the loop they
                // point at the first leftover element, which every remainder path below relies on.
                root_index0 += 4u;
                base_index += 4u;
                index += 4u;
            }
        }
        // A remainder of one, for example count = 5 after one block or count = 1 with no block, is
        // computed inline with site pair 10 and 9.
        if (count == 1u) {
            object lastValue = world_positions[base_index];
            devDept.Meshing.vector_fixed<T> lastTarget = base_positions;
            uint lastSlot = index;
            bool hasLastConvert = VectorMath.DenseCallSites2<T>.IncrementSite10 != null;
            Func<CallSite, object, T> resolvedLastConvert;
            if (hasLastConvert) {
                resolvedLastConvert = VectorMath.DenseCallSites2<T>.IncrementSite10.Target;
            }
            else {
                CallSite<Func<CallSite, object, T>> createdConvert = VectorMath.DenseCallSites2<T>.IncrementSite10 = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)));
                resolvedLastConvert = createdConvert.Target;
            }
            Func<CallSite, object, T> lastConvert = resolvedLastConvert;
            CallSite<Func<CallSite, object, T>> lastConvertSite = VectorMath.DenseCallSites2<T>.IncrementSite10;
            bool hasLastSubtract = VectorMath.DenseCallSites2<T>.IncrementSite9 != null;
            Func<CallSite, T, object, object> lastSubtract;
            if (hasLastSubtract) {
                lastSubtract = VectorMath.DenseCallSites2<T>.IncrementSite9.Target;
            }
            else {
                CallSite<Func<CallSite, T, object, object>> createdSubtract = VectorMath.DenseCallSites2<T>.IncrementSite9 = CallSite<Func<CallSite, T, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(VectorMath), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
                lastSubtract = createdSubtract.Target;
            }
            // Same subtract-then-convert chain as in the loop, applied to the single remaining
            // element at the advanced positions.
            lastTarget[lastSlot] = lastConvert(lastConvertSite, lastSubtract(VectorMath.DenseCallSites2<T>.IncrementSite9, root_base_region0.at_Index(root_index0), lastValue));
            return;
        }
        // A remainder of two, for example count = 6, goes to SubtractVectorSegmentIntoVector with
        // the advanced positions. No count is passed along.
        if (count == 2u) {
            VectorMath.SubtractVectorSegmentIntoVector<T>(root_index0, root_base_region0, base_index, world_positions, index, base_positions);
            return;
        }
        // A remainder of zero, from count = 0 or any multiple of four, ends the call with no
        // further writes.
        if (count != 3u) {
            return;
        }
        // A remainder of three, for example count = 7, goes to SubtractSegmentIntoVector with the
        // advanced positions.
        VectorMath.SubtractSegmentIntoVector<T>(root_index0, root_base_region0, base_index, world_positions, index, base_positions);
    }
    #endregion

    #region public static void SubtractVectorSegment<T>(uint root_index0, devDept.Meshing.vector_fixed<T> root_world_positions, uint world_positions_base_index, devDept.Meshing.dense2D<T>.segment_type base_region0, uint index, devDept.Meshing.vector_fixed<T> base_positions, uint count) where T : new();
    /// <summary>
    /// Writes base_positions[index + i] = root_world_positions[root_index0 + i] -
    /// base_region0[world_positions_base_index + i] for each i below count, converting each
    /// difference to T. Here the vector supplies the left operand and the segment, read through its
    /// indexer, supplies the right. The parameter world_positions_base_index indexes base_region0.
    /// AggressiveInlining asks the JIT to inline this method into its callers.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void SubtractVectorSegment<T>(uint root_index0, devDept.Meshing.vector_fixed<T> root_world_positions, uint world_positions_base_index, devDept.Meshing.dense2D<T>.segment_type base_region0, uint index, devDept.Meshing.vector_fixed<T> base_positions, uint count) where T: new() {
        // The blocks and remainder split the same way as in SubtractDenseSegment. For example,
        // count = 10 gives two blocks of four, leaving count = 2 for the hand-off after the loop.
        if (count >= 4u) {
            uint blockCount = count / 4u;
            count &= 3u;
            for (uint block = 0u; block < blockCount; block += 1u) {
                // The four segment elements are read and boxed before any write. They become the
                // right-hand operands, which the subtraction binds by runtime type.
                object value0 = base_region0[world_positions_base_index];
                object value1 = base_region0[world_positions_base_index + 1u];
                object value2 = base_region0[world_positions_base_index + 2u];
                object value3 = base_region0[world_positions_base_index + 3u];
                devDept.Meshing.vector_fixed<T> target0 = base_positions;
                uint slot0 = index;
                // These fields belong to ConstructSiteCache<T>, not DenseCallSites2<T>. This
                // method's sites are therefore bound and cached separately from those of
                // SubtractDenseSegment, even for the same T.
                bool hasConvert0 = VectorMath.ConstructSiteCache<T>.ConvertToTFirst != null;
                Func<CallSite, object, T> resolvedConvert0;
                if (hasConvert0) {
                    resolvedConvert0 = VectorMath.ConstructSiteCache<T>.ConvertToTFirst.Target;
                }
                else {
                    // Implicit conversion to T. It throws RuntimeBinderException when the
                    // difference's runtime type cannot be implicitly converted.
                    CallSite<Func<CallSite, object, T>> createdConvert = VectorMath.ConstructSiteCache<T>.ConvertToTFirst = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)));
                    resolvedConvert0 = createdConvert.Target;
                }
                Func<CallSite, object, T> convert0 = resolvedConvert0;
                CallSite<Func<CallSite, object, T>> convertSite0 = VectorMath.ConstructSiteCache<T>.ConvertToTFirst;
                bool hasSubtract0 = VectorMath.ConstructSiteCache<T>.TargetedCallFirst != null;
                Func<CallSite, T, object, object> subtract0;
                if (hasSubtract0) {
                    subtract0 = VectorMath.ConstructSiteCache<T>.TargetedCallFirst.Target;
                }
                else {
                    // Left operand at compile-time type T, right operand at runtime type, resolved
                    // with VectorMath as the context type.
                    CallSite<Func<CallSite, T, object, object>> createdSubtract = VectorMath.ConstructSiteCache<T>.TargetedCallFirst = CallSite<Func<CallSite, T, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(VectorMath), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
                    subtract0 = createdSubtract.Target;
                }
                // root_world_positions[root_index0] is already typed T and fills the
                // compile-time-typed left slot. value0 is bound by whatever type it boxes.
                target0[slot0] = convert0(convertSite0, subtract0(VectorMath.ConstructSiteCache<T>.TargetedCallFirst, root_world_positions[root_index0], value0));
                devDept.Meshing.vector_fixed<T> target1 = base_positions;
                uint slot1 = index + 1u;
                bool hasConvert1 = VectorMath.ConstructSiteCache<T>.ConvertToTSecond != null;
                Func<CallSite, object, T> resolvedConvert1;
                if (hasConvert1) {
                    resolvedConvert1 = VectorMath.ConstructSiteCache<T>.ConvertToTSecond.Target;
                }
                else {
                    CallSite<Func<CallSite, object, T>> createdConvert = VectorMath.ConstructSiteCache<T>.ConvertToTSecond = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)));
                    resolvedConvert1 = createdConvert.Target;
                }
                Func<CallSite, object, T> convert1 = resolvedConvert1;
                CallSite<Func<CallSite, object, T>> convertSite1 = VectorMath.ConstructSiteCache<T>.ConvertToTSecond;
                bool hasSubtract1 = VectorMath.ConstructSiteCache<T>.TargetedCallSecond != null;
                Func<CallSite, T, object, object> subtract1;
                if (hasSubtract1) {
                    subtract1 = VectorMath.ConstructSiteCache<T>.TargetedCallSecond.Target;
                }
                else {
                    CallSite<Func<CallSite, T, object, object>> createdSubtract = VectorMath.ConstructSiteCache<T>.TargetedCallSecond = CallSite<Func<CallSite, T, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(VectorMath), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
                    subtract1 = createdSubtract.Target;
                }
                // Offset 1 uses the Second pair of fields and reads root_world_positions one past
                // the block start.
                target1[slot1] = convert1(convertSite1, subtract1(VectorMath.ConstructSiteCache<T>.TargetedCallSecond, root_world_positions[root_index0 + 1u], value1));
                devDept.Meshing.vector_fixed<T> target2 = base_positions;
                uint slot2 = index + 2u;
                bool hasConvert2 = VectorMath.ConstructSiteCache<T>.ConvertToTThird != null;
                Func<CallSite, object, T> resolvedConvert2;
                if (hasConvert2) {
                    resolvedConvert2 = VectorMath.ConstructSiteCache<T>.ConvertToTThird.Target;
                }
                else {
                    CallSite<Func<CallSite, object, T>> createdConvert = VectorMath.ConstructSiteCache<T>.ConvertToTThird = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)));
                    resolvedConvert2 = createdConvert.Target;
                }
                Func<CallSite, object, T> convert2 = resolvedConvert2;
                CallSite<Func<CallSite, object, T>> convertSite2 = VectorMath.ConstructSiteCache<T>.ConvertToTThird;
                bool hasSubtract2 = VectorMath.ConstructSiteCache<T>.TargetedCallThird != null;
                Func<CallSite, T, object, object> subtract2;
                if (hasSubtract2) {
                    subtract2 = VectorMath.ConstructSiteCache<T>.TargetedCallThird.Target;
                }
                else {
                    CallSite<Func<CallSite, T, object, object>> createdSubtract = VectorMath.ConstructSiteCache<T>.TargetedCallThird = CallSite<Func<CallSite, T, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(VectorMath), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
                    subtract2 = createdSubtract.Target;
                }
                target2[slot2] = convert2(convertSite2, subtract2(VectorMath.ConstructSiteCache<T>.TargetedCallThird, root_world_positions[root_index0 + 2u], value2));
                devDept.Meshing.vector_fixed<T> target3 = base_positions;
                uint slot3 = index + 3u;
                bool hasConvert3 = VectorMath.ConstructSiteCache<T>.ConvertToTFourth != null;
                Func<CallSite, object, T> resolvedConvert3;
                if (hasConvert3) {
                    resolvedConvert3 = VectorMath.ConstructSiteCache<T>.ConvertToTFourth.Target;
                }
                else {
                    CallSite<Func<CallSite, object, T>> createdConvert = VectorMath.ConstructSiteCache<T>.ConvertToTFourth = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)));
                    resolvedConvert3 = createdConvert.Target;
                }
                Func<CallSite, object, T> convert3 = resolvedConvert3;
                CallSite<Func<CallSite, object, T>> convertSite3 = VectorMath.ConstructSiteCache<T>.ConvertToTFourth;
                bool hasSubtract3 = VectorMath.ConstructSiteCache<T>.TargetedCallFourth != null;
                Func<CallSite, T, object, object> subtract3;
                if (hasSubtract3) {
                    subtract3 = VectorMath.ConstructSiteCache<T>.TargetedCallFourth.Target;
                }
                else {
                    CallSite<Func<CallSite, T, object, object>> createdSubtract = VectorMath.ConstructSiteCache<T>.TargetedCallFourth = CallSite<Func<CallSite, T, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(VectorMath), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
                    subtract3 = createdSubtract.Target;
                }
                // The Fourth pair finishes the block at offset 3, so one block fills
                // base_positions from index to index + 3.
                target3[slot3] = convert3(convertSite3, subtract3(VectorMath.ConstructSiteCache<T>.TargetedCallFourth, root_world_positions[root_index0 + 3u], value3));
                // All three positions advance by four, so the leftover paths below start exactly
                // after the last full block.
                root_index0 += 4u;
                world_positions_base_index += 4u;
                index += 4u;
            }
        }
        // A single leftover, for example count = 9, is computed inline with the Fifth pair of
        // fields.
        if (count == 1u) {
            object lastValue = base_region0[world_positions_base_index];
            devDept.Meshing.vector_fixed<T> lastTarget = base_positions;
            uint lastSlot = index;
            bool hasLastConvert = VectorMath.ConstructSiteCache<T>.ConvertToTFifth != null;
            Func<CallSite, object, T> resolvedLastConvert;
            if (hasLastConvert) {
                resolvedLastConvert = VectorMath.ConstructSiteCache<T>.ConvertToTFifth.Target;
            }
            else {
                CallSite<Func<CallSite, object, T>> createdConvert = VectorMath.ConstructSiteCache<T>.ConvertToTFifth = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)));
                resolvedLastConvert = createdConvert.Target;
            }
            Func<CallSite, object, T> lastConvert = resolvedLastConvert;
            CallSite<Func<CallSite, object, T>> lastConvertSite = VectorMath.ConstructSiteCache<T>.ConvertToTFifth;
            bool hasLastSubtract = VectorMath.ConstructSiteCache<T>.TargetedCallFifth != null;
            Func<CallSite, T, object, object> lastSubtract;
            if (hasLastSubtract) {
                lastSubtract = VectorMath.ConstructSiteCache<T>.TargetedCallFifth.Target;
            }
            else {
                CallSite<Func<CallSite, T, object, object>> createdSubtract = VectorMath.ConstructSiteCache<T>.TargetedCallFifth = CallSite<Func<CallSite, T, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(VectorMath), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
                lastSubtract = createdSubtract.Target;
            }
            // Same chain for the lone remaining element. The method returns immediately after this
            // write.
            lastTarget[lastSlot] = lastConvert(lastConvertSite, lastSubtract(VectorMath.ConstructSiteCache<T>.TargetedCallFifth, root_world_positions[root_index0], lastValue));
            return;
        }
        // A remainder of two goes to SubtractVectorSegmentsIntoVector with the advanced positions
        // and no count.
        if (count == 2u) {
            VectorMath.SubtractVectorSegmentsIntoVector<T>(root_index0, root_world_positions, world_positions_base_index, base_region0, index, base_positions);
            return;
        }
        // A remainder of zero, whether from count = 0 or a multiple of four, returns with nothing
        // more written.
        if (count != 3u) {
            return;
        }
        // A remainder of three goes to SubtractSegmentFromVector with the advanced positions.
        VectorMath.SubtractSegmentFromVector<T>(root_index0, root_world_positions, world_positions_base_index, base_region0, index, base_positions);
    }
    #endregion

    /// <summary>
    /// Holds the lazily created call sites for SubtractDenseSegment. Each closed type, such as
    /// DenseCallSites2&lt;double&gt;, has its own static fields, so bindings made for one T are
    /// never reused for another.
    /// </summary>
    private static class DenseCallSites2<T> where T : new()
    {
        /// <summary>
        /// Fields come in pairs per position: the even number converts to T and the odd number
        /// subtracts. Pairs 2/1, 4/3, 6/5 and 8/7 serve block offsets 0 to 3.
        /// </summary>
        public static CallSite<Func<CallSite, object, T>> IncrementSite2;
        public static CallSite<Func<CallSite, T, object, object>> IncrementSite1;
        public static CallSite<Func<CallSite, object, T>> IncrementSite4;
        public static CallSite<Func<CallSite, T, object, object>> IncrementSite3;
        public static CallSite<Func<CallSite, object, T>> IncrementSite6;
        public static CallSite<Func<CallSite, T, object, object>> IncrementSite5;
        public static CallSite<Func<CallSite, object, T>> IncrementSite8;
        public static CallSite<Func<CallSite, T, object, object>> IncrementSite7;
        /// <summary>
        /// Sites 10 and 9 are used only for a single leftover element after the blocks.
        /// </summary>
        public static CallSite<Func<CallSite, object, T>> IncrementSite10;
        public static CallSite<Func<CallSite, T, object, object>> IncrementSite9;
    }

    /// <summary>
    /// Holds the call sites for SubtractVectorSegment, using the same per-T,
    /// one-field-per-operation layout.
    /// </summary>
    private static class ConstructSiteCache<T> where T : new()
    {
        /// <summary>
        /// ConvertToT fields turn a difference into T, and TargetedCall fields perform the
        /// subtraction. The First to Fourth pairs serve block offsets 0 to 3.
        /// </summary>
        public static CallSite<Func<CallSite, object, T>> ConvertToTFirst;
        public static CallSite<Func<CallSite, T, object, object>> TargetedCallFirst;
        public static CallSite<Func<CallSite, object, T>> ConvertToTSecond;
        public static CallSite<Func<CallSite, T, object, object>> TargetedCallSecond;
        public static CallSite<Func<CallSite, object, T>> ConvertToTThird;
        public static CallSite<Func<CallSite, T, object, object>> TargetedCallThird;
        public static CallSite<Func<CallSite, object, T>> ConvertToTFourth;
        public static CallSite<Func<CallSite, T, object, object>> TargetedCallFourth;
        /// <summary>
        /// The Fifth pair serves only the single leftover element.
        /// </summary>
        public static CallSite<Func<CallSite, object, T>> ConvertToTFifth;
        public static CallSite<Func<CallSite, T, object, object>> TargetedCallFifth;
    }
}
#endregion
