/*
 * Declares the cached dynamic call sites of VectorMath2 as public static fields of private nested
 * generic classes, grouped by class. Each field is a System.Runtime.CompilerServices.CallSite
 * whose delegate type fixes the operand types. These include object or T0 operands returning
 * object, conversions from object to T0 or T1, an object with a double, a System.Type or
 * vector_fixed<T0> first operand, and Actions taking a dense1D or dense2D<T0>.segment_type with a
 * uint and an object. Static fields of a generic class exist once per closed type, so each T0, or
 * each T0 and T1 pair, gets separate sites. None has an initializer, so all start null.
 */
using System;
using dd = devDept;

internal static partial class VectorMath2
{
    /// <summary>
    /// Three alternating pairs: an operation on an object and a T0 that returns object, then an
    /// Action taking a dense1D&lt;T0&gt;, a uint and an object.
    /// </summary>
    private static class DivideThreeCallSites<T0> where T0: new()
    {
        /// <summary>
        /// The first delegate parameter is the site itself, as a CallSite&lt;T&gt; delegate
        /// requires; the other two are the operands, object on the left and T0 on the right.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand1;

        /// <summary>
        /// Declared as an Action, so invoking this site gives no value back to the caller.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement1;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand2;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement2;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand3;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement3;
    }

    /// <summary>
    /// The seven fields before the existing comment have the same delegate types, in the same
    /// order, as dui through duo. In order, these are: a two-object operation, a conversion to T0,
    /// an object with a double, a T0 with an object, a conversion to T0, an object with a T0, and
    /// an Action on a segment.
    /// </summary>
    private static class SegmentSites<T0> where T0: new()
    {
        /// <summary>
        /// A CallSite&lt;T&gt; caches bindings by the runtime types it has seen, so this one static
        /// field serves every call made with the same T0.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary1;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo1;

        /// <summary>
        /// Takes a double as its second operand, rather than a T0 or an object.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>> ApplyDouble1;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand1;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo2;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand4;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense2D<T0>.segment_type, uint, object>> SetSegment1;

        // Sites of InterpolateIntoSegment (the segment interpolation): the difference, its conversion back
        // to T0, the scaling by a double, the sum and the store into the segment.
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> dui;
        /// <summary>
        /// duj and dum share one delegate type, object in and T0 out.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> duj;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>> duk;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> dul;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> dum;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> dun;
        /// <summary>
        /// Spelled with the full devDept namespace where the other fields use the dd alias; both
        /// name the same type.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense2D<T0>.segment_type, uint, object>> duo;
    }

    /// <summary>
    /// The first six delegate types match the first six of SegmentSites, in the same order. The
    /// seventh converts to T0 instead of taking a segment, so this group ends with a T0 value
    /// rather than an Action.
    /// </summary>
    private static class DenseVectorReadSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary2;

        /// <summary>
        /// Conversion site: object in and T0 out, so its result is already statically typed as T0.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo3;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>> ApplyDouble2;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand2;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo4;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand5;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo5;
    }

    /// <summary>
    /// Five pairs of the same two delegate types as DivideThreeCallSites, each with its own site
    /// instance.
    /// </summary>
    private static class DivideBlockCallSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand6;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement4;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand7;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement5;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand8;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement6;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand9;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement7;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand10;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement8;
    }

    /// <summary>
    /// T0 appears in no field type here; it only adds a type argument, so each T0 and T1
    /// combination still gets its own site.
    /// </summary>
    private static class FillDenseCallSites<T0, T1> where T0: new() where T1: new()
    {
        /// <summary>
        /// Takes a dense1D&lt;T1&gt;, unlike the dense1D&lt;T0&gt; sites of the single-parameter
        /// classes.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T1>, uint, object>> SetElementSecond1;
    }

    /// <summary>
    /// Two pairs, each an operation on a T0 and an object followed by a conversion of its object
    /// result to T0.
    /// </summary>
    private static class SegmentPairSites<T0> where T0: new()
    {
        /// <summary>
        /// T0 is the left operand here, the reverse of the ApplyWithOperand sites.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand3;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo6;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand4;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo7;
    }

    /// <summary>
    /// Its only site converts object to T1; as in FillDenseCallSites, T0 appears in no field type.
    /// </summary>
    private static class FillVectorCallSites<T0, T1> where T0: new() where T1: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T1>> ConvertToSecond1;
    }

    /// <summary>
    /// Two pairs of an operation on a T0 and an object, each followed by an Action on a
    /// dense1D&lt;T0&gt;.
    /// </summary>
    private static class VectorPairSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand5;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement9;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand6;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement10;
    }

    /// <summary>
    /// Two pairs: an operation on two objects, then a site whose first operand is a
    /// vector_fixed&lt;T0&gt; followed by two objects.
    /// </summary>
    private static class FixedPairSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary3;

        /// <summary>
        /// Four-parameter delegate: the site, a vector_fixed&lt;T0&gt; and two object operands,
        /// returning object.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dd.Meshing.vector_fixed<T0>, object, object, object>> ApplyVectorTernary1;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary4;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dd.Meshing.vector_fixed<T0>, object, object, object>> ApplyVectorTernary2;
    }

    /// <summary>
    /// The three two-object operations are declared first, then the three Actions on
    /// dense2D&lt;T0&gt;.segment_type, instead of alternating.
    /// </summary>
    private static class SegmentTripleSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary5;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary6;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary7;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense2D<T0>.segment_type, uint, object>> SetSegment2;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense2D<T0>.segment_type, uint, object>> SetSegment3;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense2D<T0>.segment_type, uint, object>> SetSegment4;
    }

    /// <summary>
    /// Two pairs of an operation on an object and a T0, each followed by a conversion back to T0.
    /// </summary>
    private static class PairAddSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand11;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo8;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand12;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo9;
    }

    /// <summary>
    /// Five pairs, each an operation on a T0 and an object followed by a conversion to T0.
    /// </summary>
    private static class SegmentScaleSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand10;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo10;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand11;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo11;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand12;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo12;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand13;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo13;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand14;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo14;
    }

    /// <summary>
    /// Three pairs with the same two delegate types as SegmentScaleSites.
    /// </summary>
    private static class VectorScaleSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand15;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo15;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand16;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo16;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand17;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo17;
    }

    /// <summary>
    /// Five pairs, each an operation on a T0 and an object followed by an Action on a
    /// dense1D&lt;T0&gt;.
    /// </summary>
    private static class DenseScaleCache<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand18;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement14;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand19;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement15;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand20;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement16;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand21;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement17;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand22;

        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dd.Meshing.dense1D<T0>, uint, object>> SetElement18;
    }

    /// <summary>
    /// Five pairs, each a two-object operation followed by a vector_fixed&lt;T0&gt; site with two
    /// object operands; this is the FixedPairSites layout with more pairs.
    /// </summary>
    private static class FixedScaleCache<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary8;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dd.Meshing.vector_fixed<T0>, object, object, object>> ApplyVectorTernary3;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary9;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dd.Meshing.vector_fixed<T0>, object, object, object>> ApplyVectorTernary4;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary10;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dd.Meshing.vector_fixed<T0>, object, object, object>> ApplyVectorTernary5;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary11;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dd.Meshing.vector_fixed<T0>, object, object, object>> ApplyVectorTernary6;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary12;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dd.Meshing.vector_fixed<T0>, object, object, object>> ApplyVectorTernary7;
    }

    /// <summary>
    /// One operation on a T0 and an object plus one conversion to T0; FixedSumSites declares the
    /// same two delegate types.
    /// </summary>
    private static class DenseSumSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand23;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo18;
    }

    private static class FixedSumSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand24;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo19;
    }

    /// <summary>
    /// An operation on a T0 and an object, a two-object operation and a conversion to T0;
    /// FixedTripleSites has the same three delegate types in the same order.
    /// </summary>
    private static class DenseTripleSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand25;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary13;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo20;
    }

    /// <summary>
    /// Opens with a conversion to T0, then two operations on a T0 and an object, then one
    /// two-object operation. Four pairs follow, each a T0-and-object operation with a conversion to
    /// T0.
    /// </summary>
    private static class MixedArithmeticSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo21;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand26;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand27;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary14;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand28;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo22;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand29;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo23;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand30;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo24;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand31;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo25;
    }

    private static class FixedTripleSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand32;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary15;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo26;
    }

    /// <summary>
    /// Starts with a site taking a System.Type and an object, then a conversion to T0. Its
    /// remaining eleven fields repeat, in order, the delegate types of the last eleven fields of
    /// MixedArithmeticSites.
    /// </summary>
    private static class TypeSites<T0> where T0: new()
    {
        /// <summary>
        /// The first operand is typed System.Type rather than object or T0, and the result is
        /// object.
        /// </summary>
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, object, object>> ConstructType1;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo27;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand33;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand34;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>> ApplyBinary16;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand35;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo28;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand36;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo29;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand37;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo30;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T0, object, object>> ApplyWithLeftOperand38;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo31;
    }

    /// <summary>
    /// Three pairs of an operation on an object and a T0 with a conversion to T0, one pair more
    /// than PairAddSites.
    /// </summary>
    private static class TripleAddSites<T0> where T0: new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand13;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo32;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand14;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo33;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0, object>> ApplyWithOperand15;

        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ConvertTo34;
    }
}
