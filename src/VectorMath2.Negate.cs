/*
 * Negates elements of a vector_fixed in place and fills a dense2D segment from a linear
 * interpolation. All element arithmetic goes through C# runtime binder call sites, so any T whose
 * values support negation, subtraction, addition and multiplication by double at runtime can be
 * used. Each call site is created on its first use and stored in a static field of a nested
 * generic cache class, so each closed T gets its own set of sites and later calls reuse them.
 * NegateRange negates groups of four itself and hands a leftover two or three elements to
 * NegatePair and NegateTriple. Length and SegmentLength take square roots of the values VectorNorm
 * and SegmentNorm return.
 */
#pragma warning disable CS1591
internal static partial class VectorMath2 {

    /// <summary>
    /// Negates the elements at offset, offset + 1 and offset + 2 in place, so all three must be
    /// valid indices of vector. Each element is negated by a dynamic Negate site and turned back
    /// into T by a dynamic Convert site. Both sites are cached in ScalarSites&lt;T&gt;, so the
    /// binding work happens once per T. The negated value must convert implicitly to T, because the
    /// Convert sites are built with CSharpBinderFlags.None and not ConvertExplicit; otherwise the
    /// binder throws RuntimeBinderException when the site is invoked.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
    public static void NegateTriple<T>( uint offset, devDept.Meshing.vector_fixed<T> vector ) where T : new() {
        {
            // All three values are read and boxed to object before any write, so each dynamic site
            // sees the element's runtime type rather than the open type T.
            object first = vector[offset];
            object second = vector[offset + 1u];
            object third = vector[offset + 2u];
            // target0 and index0 fix the write destination before the right-hand side is
            // evaluated; the assignment below stores the negated first element back into the slot
            // it was read from.
            devDept.Meshing.vector_fixed<T> target0 = vector;
            uint index0 = offset;
            // Convert site for the first slot, created on the first call for this T and reused
            // afterwards. typeof(VectorMath2) is the context type the binder resolves operators
            // and accessibility from.
            if ( VectorMath2.ScalarSites<T>.ToElement1 == null ) {
                VectorMath2.ScalarSites<T>.ToElement1 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.Convert( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof( T ), typeof( VectorMath2 ) ) );
            }
            // Target is read before the site and is then called with the site as its first
            // argument, which is how a CallSite dispatches through its cached rules and rebinds
            // when a new runtime type arrives.
            System.Func<System.Runtime.CompilerServices.CallSite, object, T> convert0 = VectorMath2.ScalarSites<T>.ToElement1.Target;
            System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> convertSite0 = VectorMath2.ScalarSites<T>.ToElement1;
            // The Negate site takes one argument with no flags, so the element's runtime type
            // selects the unary minus operator, including a user-defined one on T.
            if ( VectorMath2.ScalarSites<T>.UnaryOp1 == null ) {
                VectorMath2.ScalarSites<T>.UnaryOp1 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Negate, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {
                    Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
            }
            // UnaryOp1 negates first, convert0 turns the object result into T, and the indexer
            // stores it; for T double, a stored 2.5 comes back as -2.5.
            target0[index0] = convert0( convertSite0, VectorMath2.ScalarSites<T>.UnaryOp1.Target( VectorMath2.ScalarSites<T>.UnaryOp1, first ) );
            // The second element goes through the same read, negate, convert and write steps,
            // using its own ToElement2 and UnaryOp2 sites.
            devDept.Meshing.vector_fixed<T> target1 = vector;
            uint index1 = offset + 1u;
            if ( VectorMath2.ScalarSites<T>.ToElement2 == null ) {
                VectorMath2.ScalarSites<T>.ToElement2 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.Convert( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof( T ), typeof( VectorMath2 ) ) );
            }
            System.Func<System.Runtime.CompilerServices.CallSite, object, T> convert1 = VectorMath2.ScalarSites<T>.ToElement2.Target;
            System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> convertSite1 = VectorMath2.ScalarSites<T>.ToElement2;
            if ( VectorMath2.ScalarSites<T>.UnaryOp2 == null ) {
                VectorMath2.ScalarSites<T>.UnaryOp2 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Negate, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {
                    Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
            }
            target1[index1] = convert1( convertSite1, VectorMath2.ScalarSites<T>.UnaryOp2.Target( VectorMath2.ScalarSites<T>.UnaryOp2, second ) );
            // The third element uses the ToElement3 and UnaryOp3 sites, which completes the triple
            // starting at offset.
            devDept.Meshing.vector_fixed<T> target2 = vector;
            uint index2 = offset + 2u;
            if ( VectorMath2.ScalarSites<T>.ToElement3 == null ) {
                VectorMath2.ScalarSites<T>.ToElement3 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.Convert( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof( T ), typeof( VectorMath2 ) ) );
            }
            System.Func<System.Runtime.CompilerServices.CallSite, object, T> convert2 = VectorMath2.ScalarSites<T>.ToElement3.Target;
            System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> convertSite2 = VectorMath2.ScalarSites<T>.ToElement3;
            if ( VectorMath2.ScalarSites<T>.UnaryOp3 == null ) {
                VectorMath2.ScalarSites<T>.UnaryOp3 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Negate, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {
                    Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
            }
            target2[index2] = convert2( convertSite2, VectorMath2.ScalarSites<T>.UnaryOp3.Target( VectorMath2.ScalarSites<T>.UnaryOp3, third ) );
        }
    }

    /// <summary>
    /// Negates count consecutive elements starting at offset, in place. Whole groups of four are
    /// handled inline, and the remainder of 0 to 3 is then dispatched. For count 10: blocks is 2,
    /// count becomes 2, offset moves on by 8, and NegatePair receives offset + 8. A count of 0
    /// skips both the loop and every remainder branch, so nothing is read or written.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
    public static void NegateRange<T>( uint offset, devDept.Meshing.vector_fixed<T> vector, uint count ) where T : new() {
        {
            // The block loop runs only for four or more elements; smaller counts go straight to
            // the remainder branches with count unchanged.
            if ( count >= 4u ) {
                // blocks is the number of whole groups of four, and the mask keeps only the low
                // two bits of count, which is count mod 4. For example, 7 gives one block and a
                // remainder of 3.
                uint blocks = count / 4u;
                count &= 3u;
                for ( uint block = 0u; block < blocks; block++ ) {
                    // Four elements are read and boxed before any is written. Each is then negated
                    // and stored through the UnarySiteCacheC<T> sites, which are separate from the
                    // ScalarSites<T> sites that NegateTriple uses.
                    object first = vector[offset];
                    object second = vector[offset + 1u];
                    object third = vector[offset + 2u];
                    object fourth = vector[offset + 3u];
                    devDept.Meshing.vector_fixed<T> target0 = vector;
                    uint index0 = offset;
                    // Site pairs 1 to 4 are created during the first block of the first call for
                    // this T. Every later block and call reuses them, so only that first pass pays
                    // the binding cost.
                    if ( VectorMath2.UnarySiteCacheC<T>.ToElement1 == null ) {
                        VectorMath2.UnarySiteCacheC<T>.ToElement1 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.Convert( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof( T ), typeof( VectorMath2 ) ) );
                    }
                    System.Func<System.Runtime.CompilerServices.CallSite, object, T> convert0 = VectorMath2.UnarySiteCacheC<T>.ToElement1.Target;
                    System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> convertSite0 = VectorMath2.UnarySiteCacheC<T>.ToElement1;
                    if ( VectorMath2.UnarySiteCacheC<T>.UnaryOp1 == null ) {
                        VectorMath2.UnarySiteCacheC<T>.UnaryOp1 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Negate, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {
                            Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
                    }
                    target0[index0] = convert0( convertSite0, VectorMath2.UnarySiteCacheC<T>.UnaryOp1.Target( VectorMath2.UnarySiteCacheC<T>.UnaryOp1, first ) );
                    devDept.Meshing.vector_fixed<T> target1 = vector;
                    uint index1 = offset + 1u;
                    if ( VectorMath2.UnarySiteCacheC<T>.ToElement2 == null ) {
                        VectorMath2.UnarySiteCacheC<T>.ToElement2 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.Convert( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof( T ), typeof( VectorMath2 ) ) );
                    }
                    System.Func<System.Runtime.CompilerServices.CallSite, object, T> convert1 = VectorMath2.UnarySiteCacheC<T>.ToElement2.Target;
                    System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> convertSite1 = VectorMath2.UnarySiteCacheC<T>.ToElement2;
                    if ( VectorMath2.UnarySiteCacheC<T>.UnaryOp2 == null ) {
                        VectorMath2.UnarySiteCacheC<T>.UnaryOp2 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Negate, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {
                            Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
                    }
                    target1[index1] = convert1( convertSite1, VectorMath2.UnarySiteCacheC<T>.UnaryOp2.Target( VectorMath2.UnarySiteCacheC<T>.UnaryOp2, second ) );
                    devDept.Meshing.vector_fixed<T> target2 = vector;
                    uint index2 = offset + 2u;
                    if ( VectorMath2.UnarySiteCacheC<T>.ToElement3 == null ) {
                        VectorMath2.UnarySiteCacheC<T>.ToElement3 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.Convert( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof( T ), typeof( VectorMath2 ) ) );
                    }
                    System.Func<System.Runtime.CompilerServices.CallSite, object, T> convert2 = VectorMath2.UnarySiteCacheC<T>.ToElement3.Target;
                    System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> convertSite2 = VectorMath2.UnarySiteCacheC<T>.ToElement3;
                    if ( VectorMath2.UnarySiteCacheC<T>.UnaryOp3 == null ) {
                        VectorMath2.UnarySiteCacheC<T>.UnaryOp3 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Negate, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {
                            Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
                    }
                    target2[index2] = convert2( convertSite2, VectorMath2.UnarySiteCacheC<T>.UnaryOp3.Target( VectorMath2.UnarySiteCacheC<T>.UnaryOp3, third ) );
                    // The fourth slot of the block uses ToElement4 and UnaryOp4, in the same way
                    // as the first three slots.
                    devDept.Meshing.vector_fixed<T> target3 = vector;
                    uint index3 = offset + 3u;
                    if ( VectorMath2.UnarySiteCacheC<T>.ToElement4 == null ) {
                        VectorMath2.UnarySiteCacheC<T>.ToElement4 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.Convert( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof( T ), typeof( VectorMath2 ) ) );
                    }
                    System.Func<System.Runtime.CompilerServices.CallSite, object, T> convert3 = VectorMath2.UnarySiteCacheC<T>.ToElement4.Target;
                    System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> convertSite3 = VectorMath2.UnarySiteCacheC<T>.ToElement4;
                    if ( VectorMath2.UnarySiteCacheC<T>.UnaryOp4 == null ) {
                        VectorMath2.UnarySiteCacheC<T>.UnaryOp4 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Negate, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {
                            Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
                    }
                    target3[index3] = convert3( convertSite3, VectorMath2.UnarySiteCacheC<T>.UnaryOp4.Target( VectorMath2.UnarySiteCacheC<T>.UnaryOp4, fourth ) );
                    // offset is a by-value parameter, so advancing it changes only this call's
                    // copy. After the loop it points at the first element past the last full
                    // block, which is where the remainder starts.
                    offset += 4u;
                }
            }
            // A single leftover element is negated inline with the fifth pair of sites. A
            // remainder of 2 goes to NegatePair, a remainder of 3 to NegateTriple, and a remainder
            // of 0 returns without work.
            if ( count == 1u ) {
                object value = vector[offset];
                devDept.Meshing.vector_fixed<T> target = vector;
                uint index = offset;
                if ( VectorMath2.UnarySiteCacheC<T>.ToElement5 == null ) {
                    VectorMath2.UnarySiteCacheC<T>.ToElement5 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.Convert( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof( T ), typeof( VectorMath2 ) ) );
                }
                System.Func<System.Runtime.CompilerServices.CallSite, object, T> convert = VectorMath2.UnarySiteCacheC<T>.ToElement5.Target;
                System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> convertSite = VectorMath2.UnarySiteCacheC<T>.ToElement5;
                if ( VectorMath2.UnarySiteCacheC<T>.UnaryOp5 == null ) {
                    VectorMath2.UnarySiteCacheC<T>.UnaryOp5 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Negate, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {
                        Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
                }
                target[index] = convert( convertSite, VectorMath2.UnarySiteCacheC<T>.UnaryOp5.Target( VectorMath2.UnarySiteCacheC<T>.UnaryOp5, value ) );
            }
            else if ( count == 2u ) {
                // NegatePair receives the advanced offset, so it acts on the two elements after
                // the last full block; the return ends the method because no code follows the
                // branches.
                VectorMath2.NegatePair<T>( offset, vector );
                return;
            }
            else if ( count != 3u )
                return;
            else
                VectorMath2.NegateTriple<T>( offset, vector );
        }
    }

    /// <summary>
    /// Returns the square root of the value VectorNorm gives for vector. Math.Sqrt yields NaN if
    /// that value is negative or NaN, and positive infinity if it is positive infinity.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
    public static double Length<T>( devDept.Meshing.vector_fixed<T> vector ) where T : new() {
        return System.Math.Sqrt( VectorMath2.VectorNorm<T>( vector ) );
    }
    /// <summary>
    /// Returns the square root of the value SegmentNorm gives for segment, with the same Math.Sqrt
    /// behaviour for negative, NaN or infinite inputs.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
    public static double SegmentLength<T>( devDept.Meshing.dense2D<T>.segment_type segment ) where T : new() {
        return System.Math.Sqrt( VectorMath2.SegmentNorm<T>( segment ) );
    }

    /// <summary>
    /// For k from 0 to segment.size() - 1, adds start + (end - start) * weights[k] to the segment
    /// element at begin() + k and hands the sum, together with its position, to a member bound by
    /// name on segment. weights needs at least size() entries, or indexing it throws
    /// IndexOutOfRangeException. With start 2, end 6 and weights {0, 0.5, 1}, delta is 4 and the
    /// three increments are 2, 4 and 6.
    /// </summary>
    public static void InterpolateIntoSegment<T>( devDept.Meshing.dense2D<T>.segment_type segment, T start, T end, double[] weights ) where T : new() {
        // position walks the segment's own indices starting at begin(), while k indexes weights
        // from 0; the two advance together.
        uint position = segment.begin();
        uint k;
        object current;
        uint count = segment.size();
        // start and end are boxed so that the Subtract site binds on their runtime types.
        object startValue = start;
        object endValue = end;
        // duj converts the dynamic difference back to T, so delta can be held as a typed local
        // across the loop.
        if ( VectorMath2.SegmentSites<T>.duj == null ) {
            VectorMath2.SegmentSites<T>.duj = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.Convert( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof( T ), typeof( VectorMath2 ) ) );
        }
        System.Func<System.Runtime.CompilerServices.CallSite, object, T> convertDelta = VectorMath2.SegmentSites<T>.duj.Target;
        System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> convertDeltaSite = VectorMath2.SegmentSites<T>.duj;
        // dui is the Subtract site; both of its operands are passed as object without flags, so
        // their runtime types choose the operator.
        if ( VectorMath2.SegmentSites<T>.dui == null ) {
            VectorMath2.SegmentSites<T>.dui = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Subtract, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[2] {
                Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null ),
                Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
        }
        // delta = end - start is computed once before the loop, because it does not depend on k.
        T delta = convertDelta( convertDeltaSite, VectorMath2.SegmentSites<T>.dui.Target( VectorMath2.SegmentSites<T>.dui, endValue, startValue ) );
        // An empty segment, where size() is 0, skips the loop, so weights is never read and the
        // segment is never touched.
        k = 0u;
        while ( k < count ) {
            // delta is boxed again on each pass because the Multiply site takes its first operand
            // as object.
            object deltaValue = delta;
            // dum converts the dynamic sum of start and the scaled delta back to T, giving a typed
            // increment.
            if ( VectorMath2.SegmentSites<T>.dum == null ) {
                VectorMath2.SegmentSites<T>.dum = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.Convert( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof( T ), typeof( VectorMath2 ) ) );
            }
            System.Func<System.Runtime.CompilerServices.CallSite, object, T> convertSum = VectorMath2.SegmentSites<T>.dum.Target;
            System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> convertSumSite = VectorMath2.SegmentSites<T>.dum;
            // dul adds start to the scaled delta. Its first argument carries UseCompileTimeType,
            // so the binder treats start as T rather than as its runtime type, while the product
            // stays dynamic.
            if ( VectorMath2.SegmentSites<T>.dul == null ) {
                VectorMath2.SegmentSites<T>.dul = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T, object, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Add, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[2] {
                Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, (string)null ),
                Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
            }
            System.Func<System.Runtime.CompilerServices.CallSite, T, object, object> addStart = VectorMath2.SegmentSites<T>.dul.Target;
            System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T, object, object>> addStartSite = VectorMath2.SegmentSites<T>.dul;
            T startCopy = start;
            // duk multiplies the boxed delta by weights[k]. The double argument uses its
            // compile-time type, so a multiply between delta's runtime type and double must exist,
            // or the binder throws.
            if ( VectorMath2.SegmentSites<T>.duk == null ) {
                VectorMath2.SegmentSites<T>.duk = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Multiply, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[2] {
                Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null ),
                Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, (string)null )} ) );
            }
            // increment = start + delta * weights[k], converted to T. With start 2, delta 4 and
            // weight 0.5, this gives 2 + 2 = 4.
            T increment = convertSum( convertSumSite, addStart( addStartSite, startCopy, VectorMath2.SegmentSites<T>.duk.Target( VectorMath2.SegmentSites<T>.duk, deltaValue, weights[k] ) ) );
            // The element at position is read and the increment is added to it. The value passed
            // on is therefore the existing element plus the increment, not the interpolated point
            // alone.
            current = segment.at_Index( position );
            // dun is the Add site with the element as dynamic and the increment bound as
            // compile-time T.
            if ( VectorMath2.SegmentSites<T>.dun == null ) {
                VectorMath2.SegmentSites<T>.dun = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Add, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[2] {
                Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null ),
                Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, (string)null )} ) );
            }
            current = VectorMath2.SegmentSites<T>.dun.Target( VectorMath2.SegmentSites<T>.dun, current, increment );
            // duo invokes, with its result discarded, the member whose name BinderNames.itd
            // returns for the given code. It is called on segment with position and the new value;
            // segment and position bind with their compile-time types, and the value with its
            // runtime type.
            if ( VectorMath2.SegmentSites<T>.duo == null ) {
                VectorMath2.SegmentSites<T>.duo = System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>>.Create( Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember( Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd( -100419136 ), (System.Collections.Generic.IEnumerable<System.Type>)null, typeof( VectorMath2 ), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {
                    Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, (string)null ),
                    Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, (string)null ),
                    Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create( Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null )} ) );
            }
            VectorMath2.SegmentSites<T>.duo.Target( VectorMath2.SegmentSites<T>.duo, segment, position, current );
            // k and position advance in step, so weights[k] always pairs with the k-th element
            // counted from begin().
            ++k;
            ++position;
        }
    }

    /// <summary>
    /// Call-site cache for NegateRange. Pairs 1 to 4 serve the four slots of each block, and pair 5
    /// serves a single leftover element. Because the class is static and generic, each closed T has
    /// its own independent fields, each null until its first use.
    /// </summary>
    private static class UnarySiteCacheC<T> where T : new()
    {
        /// <summary>
        /// ToElement fields hold Convert sites from object to T, and UnaryOp fields hold Negate
        /// sites from object to object.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> ToElement1;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>> UnaryOp1;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> ToElement2;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>> UnaryOp2;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> ToElement3;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>> UnaryOp3;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> ToElement4;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>> UnaryOp4;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> ToElement5;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>> UnaryOp5;
    }

    /// <summary>
    /// Call-site cache for NegateTriple, with one Convert and Negate pair for each of its three
    /// slots, filled on first use for each closed T.
    /// </summary>
    private static class ScalarSites<T> where T : new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> ToElement1;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>> UnaryOp1;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> ToElement2;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>> UnaryOp2;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T>> ToElement3;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>> UnaryOp3;
    }
}
#pragma warning restore CS1591
