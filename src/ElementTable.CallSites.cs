/*
 * Declares typed DLR call-site fields for ElementTable, grouped in static nested classes, and two
 * stateless generic classes. It also declares BandedSolverDriver, which checks its arguments and
 * sizes a workspace, then runs collaborators in a fixed order: a pipeline step, a multiply, two
 * triangular solves with copies and updates, and a final block step. That order solves a system
 * given by rows, columns and constraints over column-major arrays addressed 1-based through
 * offsets. Aggregator fills either the strict upper part, the strict lower part or all of such a
 * matrix with one value, then sets the diagonal to another.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Dynamic;
using devDept.Meshing;

internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new()
{
  /// <summary>
  /// Each nested static class of the generic ElementTable&lt;T0, T1&gt; holds its own set of fields
  /// for every closed type pair, so sites cached for one T0/T1 pair are never shared with another.
  /// Per the DLR convention, the first delegate parameter of every site is the CallSite itself; the
  /// remaining parameters and the return type fix the static types the binder must accept and
  /// produce.
  /// </summary>
  private static class VectorFixedSites
  {
    /// <summary>
    /// The delegate takes a Type receiver and one dynamic operand and must return a
    /// DynamicPredicates&lt;T1&gt;. A binder bound here has to produce that exact type or the call
    /// fails at run time.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, object, DynamicPredicates<T1>>>  CastSite1;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, object, DynamicPredicates<T1>>>  CastSite2;

    /// <summary>
    /// Converts a dynamic value to UInt32; conversion failures surface as run-time binder
    /// exceptions, not compile errors.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite3;

    /// <summary>
    /// Takes a UInt32 and a dynamic operand in that order and returns a dynamic result.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexGetSite4;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite5;

    /// <summary>
    /// An Action site: it writes through a vector_fixed&lt;T1&gt; receiver and yields nothing, so
    /// any value the binder produces is discarded.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, vector_fixed<T1>, object>>  VectorSetSite6;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, vector_fixed<T1>, object>>  VectorSetSite7;
  }
  
  /// <summary>
  /// The one site here with a six-argument delegate passes a ResizableVector&lt;T0&gt;, a
  /// FreeColumnMatrix&lt;T0&gt;, two dynamic values and a Boolean. Its dynamic result is paired
  /// with DoubleSite9 for conversion to Double.
  /// </summary>
  private static class BandSites
  {
    /// <summary>
    /// The argument order in this delegate is fixed: vector, matrix, two dynamic operands, then the
    /// Boolean flag.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, ResizableVector<T0>, FreeColumnMatrix<T0>, object, object, System.Boolean, object>>  InvokeSite8;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Double>>  DoubleSite9;
  }
  
  private static class DoubleSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Double>>  DoubleSite10;
  }
  
  /// <summary>
  /// Both member-get sites here take a strongly typed T1 receiver, so the binder sees T1's static
  /// type rather than object.
  /// </summary>
  private static class VectorWriteSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T1, object, object>>  MemberGetSite11;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite12;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, vector_fixed<T1>, object>>  VectorSetSite13;
  }
  
  /// <summary>
  /// Contains two UInt32 conversion and index-get pairs with the same delegate shapes, followed by
  /// a member get on T1, a binary operation over two dynamic operands and two Boolean conversions.
  /// </summary>
  private static class UintSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite14;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexGetSite15;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite16;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite17;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexGetSite18;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T1, object, object>>  MemberGetSite19;

    /// <summary>
    /// Both operands and the result are dynamic, so operator resolution happens entirely at run
    /// time on the operands' actual types.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>>  BinarySite20;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite21;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite22;
  }
  
  /// <summary>
  /// The slice-get sites take a Type receiver, a dense1D&lt;T1&gt; and two Int32 values before a
  /// dynamic operand. The index-read sites take the dynamic value first and a UInt32 index second,
  /// the reverse of the IndexGet sites elsewhere.
  /// </summary>
  private static class DenseRowSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite23;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexGetSite24;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite25;

    /// <summary>
    /// Arguments in order: a Type, a dense1D&lt;T1&gt;, two Int32 values and a dynamic operand; the
    /// result stays dynamic.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, dense1D<T1>, System.Int32, System.Int32, object, object>>  SliceGetSite26;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32, object>>  IndexReadSite27;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite28;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, dense1D<T1>, System.Int32, System.Int32, object, object>>  SliceGetSite29;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32, object>>  IndexReadSite30;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>  InvokeSite31;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite32;
  }
  
  /// <summary>
  /// Mixes an indexed write into dense1D&lt;T1&gt;, binary and Boolean-argument operations, and
  /// UInt32 and Boolean conversions.
  /// </summary>
  private static class InsertCallSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, System.UInt32, object>>  IndexSetSite33;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dense1D<T1>, object, object>>  BinarySite34;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>  InvokeSite35;

    /// <summary>
    /// Takes a dynamic operand and a Boolean in that order and returns a dynamic result.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean, object>>  BinarySite36;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite37;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite38;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite39;
  }
  
  private static class ResetCallSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, System.UInt32, object>>  IndexSetSite40;
  }
  
  /// <summary>
  /// AssignSite43 writes into a ResizableVector&lt;T0&gt; using a MutableScalar as the third
  /// argument. ConstructSite45 is an Action taking a Type, a dynamic value, a dense2D&lt;T0&gt;, an
  /// Int32, a vector_fixed&lt;T0&gt; and a UInt32.
  /// </summary>
  private static class ConditionCallSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32, object>>  IndexReadSite41;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite42;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, ResizableVector<T0>, object, MutableScalar>>  AssignSite43;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dense2D<T0>, object, object>>  BinarySite44;

    /// <summary>
    /// Because this is an Action site, any value produced by the bound operation is dropped.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, System.Type, object, dense2D<T0>, System.Int32, vector_fixed<T0>, System.UInt32>>  ConstructSite45;
  }
  
  private static class FilterCallSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T1, object, object>>  MemberGetSite46;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite47;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, object, object>>  AssignSite48;
  }
  
  /// <summary>
  /// The receiver is typed as the enclosing ElementTable&lt;T0, T1&gt;, so this site acts on a
  /// table instance, not on one of its element containers.
  /// </summary>
  private static class DestroyCallSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, ElementTable<T0, T1>, object>>  AssignSite49;
  }
  
  /// <summary>
  /// Pairs an index read with a Boolean-first binary operation whose dynamic result is then
  /// converted by BoolSite52.
  /// </summary>
  private static class IsInMeshCache
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32, object>>  IndexReadSite50;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Boolean, object, object>>  BoolOpSite51;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite52;
  }
  
  private static class FillCache
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, object>>  AssignSite53;
  }
  
  private static class CollectCache
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, object>>  AssignSite54;
  }
  
  /// <summary>
  /// Two UInt32 conversions followed by an indexed write into dense1D&lt;T1&gt; using a UInt32
  /// index.
  /// </summary>
  private static class CompactColoredCache
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite55;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite56;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, System.UInt32, object>>  IndexSetSite57;
  }
  
  private static class CompactCache
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite58;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, System.UInt32, object>>  IndexSetSite59;
  }
  
  /// <summary>
  /// Includes an Int32-indexed read (IndexAtSite61) in addition to dynamic binary operations and an
  /// assign taking two dynamic values.
  /// </summary>
  private static class RebuildCache
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>>  BinarySite60;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Int32, object>>  IndexAtSite61;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>>  BinarySite62;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite63;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite64;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, object, object>>  AssignPairSite65;
  }
  
  private static class RebuildColorCache
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, System.UInt32, object>>  IndexSetSite66;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>>  BinarySite67;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite68;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, object, object>>  AssignPairSite69;
  }
  
  private static class ColorCache
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, object, object>>  AssignPairSite70;
  }
  
  private static class ColorRangeCache
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite71;
  }
  
  private static class DenseT0Sites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T0>, System.UInt32, object>>  IndexSetSite72;
  }
  
  /// <summary>
  /// The largest group; it writes into dense1D&lt;T1&gt;, dense1D&lt;T0&gt; and
  /// dense1D&lt;object&gt; containers and mixes reads, binary operations, invocations and
  /// conversions.
  /// </summary>
  private static class CallSiteCache
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexReadSite73;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite74;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, vector_fixed<T1>, object>>  VectorSetSite75;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexReadSite76;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite77;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite78;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexReadSite79;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite80;

    /// <summary>
    /// Writes into a dense1D&lt;object&gt;, so any value type stored through this site is boxed.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<System.Object>, System.UInt32, object>>  IndexSetSite81;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T0>, System.UInt32, object>>  IndexSetSite82;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dense1D<System.Object>, object, object>>  BinarySite83;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>  InvokeSite84;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dense1D<T0>, object, object>>  BinarySite85;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>  InvokeSite86;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>>  BinarySite87;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite88;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite89;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite90;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexReadSite91;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite92;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexReadSite93;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>  InvokeSite94;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite95;
  }
  
  /// <summary>
  /// Has the same sequence of delegate signatures as the first twenty-three fields of
  /// CallSiteCache, each a separate site with its own cache.
  /// </summary>
  private static class MixedLargeSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexReadSite96;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite97;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, vector_fixed<T1>, object>>  VectorSetSite98;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexReadSite99;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite100;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite101;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexReadSite102;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite103;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<System.Object>, System.UInt32, object>>  IndexSetSite104;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T0>, System.UInt32, object>>  IndexSetSite105;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dense1D<System.Object>, object, object>>  BinarySite106;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>  InvokeSite107;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dense1D<T0>, object, object>>  BinarySite108;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>  InvokeSite109;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>>  BinarySite110;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite111;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite112;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite113;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexReadSite114;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite115;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.UInt32, object, object>>  IndexReadSite116;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>  InvokeSite117;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite118;
  }
  
  private static class RemoveSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<System.Object>, System.UInt32, object>>  IndexSetSite119;
  }
  
  private static class NotifySites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, ElementTable<T0, T1>, object>>  AssignSite120;
  }
  
  private static class ClearSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, object>>  AssignSite121;
  }
  
  private static class CompactSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite122;

    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T1>, System.UInt32, object>>  IndexSetSite123;
  }
  
  /// <summary>
  /// ArrayGetSite132, 134 and 136 each read from a FreeColumnMatrix&lt;T1&gt; with a dynamic index.
  /// InvokeSite128 takes an Int32 before its dynamic operand.
  /// </summary>
  private static class ValiditySites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, dense1D<System.Object>, object, object>>  BinarySite124;

    /// <summary>
    /// Returns a dynamic result rather than a statically typed one, unlike the casts in
    /// VectorFixedSites.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, object, object>>  CastSite125;

    /// <summary>
    /// Converts to Int32; a value outside the Int32 range fails at run time rather than wrapping.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Int32>>  ToIntSite126;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32, object>>  IndexReadSite127;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Int32, object, object>>  InvokeSite128;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object, object>>  BinarySite129;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite130;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite131;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, FreeColumnMatrix<T1>, object, object>>  ArrayGetSite132;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite133;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, FreeColumnMatrix<T1>, object, object>>  ArrayGetSite134;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite135;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, FreeColumnMatrix<T1>, object, object>>  ArrayGetSite136;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Boolean, object, object>>  BoolOpSite137;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>  InvokeSite138;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite139;
  }
  
  private static class IsValidSites
  {
    /// <summary>
    /// Receiver is the table itself, followed by a dynamic value and an Int32.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, ElementTable<T0, T1>, object, System.Int32, object>>  IndexAtSite140;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite141;
  }
  
  private static class ValidSites
  {
    /// <summary>
    /// Uses the ValiditySite delegate type rather than Func. Its arguments are a table, a dynamic
    /// value, two UInt32 values and an Int32, and it returns a dynamic result.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<ValiditySite<System.Runtime.CompilerServices.CallSite, ElementTable<T0, T1>, object, System.UInt32, System.UInt32, System.Int32, object>>  IndexedCallSite142;

    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.Boolean>>  BoolSite143;
  }
  
  private static class NeighborSites
  {
    public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, System.UInt32>>  UintSite144;
  }
  
  private static class SetNeighborSites
  {
    /// <summary>
    /// Writes into a FreeColumnMatrix&lt;T1&gt; at two UInt32 coordinates; the value comes last.
    /// </summary>
    public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, FreeColumnMatrix<T1>, System.UInt32, System.UInt32, object>>  ArraySetSite145;
  }
}
/// <summary>
/// Has no fields or behaviour; constructing it only allocates an empty instance.
/// </summary>
internal sealed  class ItemHolder<T0> 
{
  public ItemHolder()
  {
  }
}
/// <summary>
/// Like ItemHolder, it carries no state and only offers a parameterless constructor.
/// </summary>
internal sealed  class ItemBox<T0> 
{
  public ItemBox()
  {
  }
}
/// <summary>
/// Holds ten collaborators and runs SolveBandedSystem through them. Every collaborator reports
/// errors through its own ErrorReporter reference, and the default constructor builds the graph so
/// they share a single reporter and connectivity map.
/// </summary>
internal sealed  class BandedSolverDriver
{
  /// <summary>
  /// All ten fields are assigned once in a constructor and only read afterward.
  /// </summary>
  private ColumnUpdater columnUpdater;

  private AuxiliaryRoutines auxiliaryRoutines;

  private HessenbergKernel hessenbergKernel;

  private MeshSolverPipeline pipeline;

  private BlockedMultiplier multiplier;

  private BlockProcessor blockProcessor;

  private BlockPartitioner partitioner;

  private SweepRunnerBase sweepRunner;

  private ErrorReporter errorReporter;

  private BlockSizer blockSizer;
  /// <summary>
  /// Takes ready-made collaborators as given, without checks. A null argument surfaces only when
  /// SolveBandedSystem first uses that collaborator.
  /// </summary>
  public BandedSolverDriver(ColumnUpdater columnUpdater,
     AuxiliaryRoutines auxiliaryRoutines,
     HessenbergKernel hessenbergKernel,
     MeshSolverPipeline pipeline,
     BlockedMultiplier multiplier,
     BlockProcessor blockProcessor,
     BlockPartitioner partitioner,
     SweepRunnerBase sweepRunner,
     ErrorReporter errorReporter,
     BlockSizer blockSizer)
  {
    this.columnUpdater = columnUpdater;
    this.auxiliaryRoutines = auxiliaryRoutines;
    this.hessenbergKernel = hessenbergKernel;
    this.pipeline = pipeline;
    this.multiplier = multiplier;
    this.blockProcessor = blockProcessor;
    this.partitioner = partitioner;
    this.sweepRunner = sweepRunner;
    this.errorReporter = errorReporter;
    this.blockSizer = blockSizer;
  }
  
  /// <summary>
  /// Builds a dependency graph bottom-up, so each object exists before the constructors that take
  /// it. A single ConnectivityMap and a single ErrorReporter are passed to every collaborator that
  /// takes one, so all of them share that state. Only ten of the created objects are stored; the
  /// rest stay reachable only through those ten.
  /// </summary>
  public BandedSolverDriver()
  {
    ErrorReporter errorReporter;
    ConnectivityMap connectivity;
    BlockSizer blockSizer;
    BlockFactorizer factorizer;
    BoundaryEnforcer boundaryEnforcer;
    FaceCollector faceCollector;
    HessenbergKernel hessenberg;
    AuxiliaryRoutines auxiliary;
    ReflectorApplier reflectorApplier;
    BlockPartitioner partitioner;
    BlockProcessor blockProcessor;
    // The ColumnUpdater is created with no dependencies and is used directly by the driver, not
    // shared with any other collaborator.
    ColumnUpdater columnUpdater = new ColumnUpdater();
    auxiliary = new AuxiliaryRoutines();
    connectivity = new ConnectivityMap();
    errorReporter = new ErrorReporter();
    Context context = new Context();
    ConfigReader configReader = new ConfigReader();
    Clock clock = new Clock();
    ParameterSet parameters = new ParameterSet();
    ScalingRules scalingRules = new ScalingRules();
    CounterSet counters = new CounterSet();
    // The HessenbergKernel is both stored on the driver and handed to the factorizer and face
    // collector, so all three see the same instance.
    hessenberg = new HessenbergKernel(connectivity, errorReporter);
    PatchIndex patchIndex = new PatchIndex(errorReporter);
    factorizer = new BlockFactorizer(hessenberg, patchIndex, connectivity);
    ColumnMapper columnMapper = new ColumnMapper(context);
    DoubleBufferB doubleBuffer = new DoubleBufferB(context);
    IndexMapper indexMapper = new IndexMapper(context);
    RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, doubleBuffer, indexMapper);
    // ParameterProvider is created inline and is reachable only through reflectorApplier.
    reflectorApplier = new ReflectorApplier(new ParameterProvider(connectivity, ruleBuilder), configReader, clock, parameters);
    ProductSolver productSolver = new ProductSolver(factorizer, reflectorApplier, errorReporter);
    GemmKernel gemmKernel = new GemmKernel(connectivity, errorReporter);
    DiagonalAssembler diagonalAssembler = new DiagonalAssembler(connectivity, errorReporter);
    boundaryEnforcer = new BoundaryEnforcer(connectivity, auxiliary, gemmKernel, diagonalAssembler);
    partitioner = new BlockPartitioner(connectivity, errorReporter);
    faceCollector = new FaceCollector(hessenberg, partitioner, connectivity);
    // The same blockSizer instance is passed to the assemblers, block processor, pipeline and
    // multiplier. Workspace sizes computed by the driver therefore come from the same sizing
    // object those components receive.
    blockSizer = new BlockSizer(scalingRules, counters);
    MeshAssembler meshAssembler = new MeshAssembler(productSolver, boundaryEnforcer, faceCollector, errorReporter, blockSizer);
    DenseSolver denseSolver = new DenseSolver(new DenseAssembler(factorizer, reflectorApplier, errorReporter), boundaryEnforcer, faceCollector, errorReporter, blockSizer);
    FaceStore faceStore = new FaceStore(connectivity, factorizer, errorReporter);
    blockProcessor = new BlockProcessor(connectivity, blockSizer, boundaryEnforcer, faceCollector, faceStore, errorReporter);
    MeshSolverPipeline pipeline = new MeshSolverPipeline(meshAssembler, denseSolver, blockProcessor, errorReporter, blockSizer);
    FallbackRunner fallbackRunner = new FallbackRunner(connectivity, factorizer, errorReporter);
    BlockedMultiplier multiplier = new BlockedMultiplier(connectivity, blockSizer, boundaryEnforcer, faceCollector, fallbackRunner, errorReporter);
    BoundaryMap boundaryMap = new BoundaryMap(connectivity, errorReporter);
    SweepRunnerBase sweepRunner = new SweepRunnerBase(connectivity, boundaryMap, errorReporter);
    // Assigning fields last means a failing constructor above leaves no partly initialised driver.
    this.columnUpdater = columnUpdater;
    this.auxiliaryRoutines = auxiliary;
    this.hessenbergKernel = hessenberg;
    this.pipeline = pipeline;
    this.multiplier = multiplier;
    this.blockProcessor = blockProcessor;
    this.partitioner = partitioner;
    this.sweepRunner = sweepRunner;
    this.errorReporter = errorReporter;
    this.blockSizer = blockSizer;
  }
  
  /// <summary>
  /// Arrays use column-major layout with 1-based logical indices: element (i, j) of a is at a[i +
  /// j*lda + aShift]. The result goes to x and info; work[1] ends up holding a workspace size. info
  /// is 0 on success, -k when argument k is invalid, and 1 or 2 when the first or second triangular
  /// solve stops with a positive info.
  /// </summary>
  public void SolveBandedSystem(int rows,
     int columns,
     int constraints,
     ref double[] a,
     int aOffset,
     int lda,
     ref double[] b,
     int bOffset,
     int ldb,
     ref double[] c,
     int cOffset,
     ref double[] d,
     int dOffset,
     ref double[] x,
     int xOffset,
     ref double[] work,
     int workOffset,
     int lwork,
     ref int info)
  {
    int minDim, workShift, reducedRows, optimalWork;
    bool workQuery = false;
    optimalWork = 0;
    int minWork = 0;
    int optimalSize = 0;
    minDim = 0;
    int aShift;
    int blockSize = 0;
    int blockSize2 = 0;
    int blockSize3 = 0;
    int blockSize4 = 0;
    reducedRows = 0;
    // With aShift = aOffset - 1 - lda, element (1, 1) maps to a[1 + lda + aOffset - 1 - lda] =
    // a[aOffset]; the vector shifts drop the lda term because they have one index.
    aShift = -1 - lda + aOffset;
    int cShift;
    int bShift = -1 - ldb + bOffset;
    cShift = -1 + cOffset;
    int dShift = -1 + dOffset;
    int xShift = -1 + xOffset;
    workShift = -1 + workOffset;
    info = 0;
    minDim = System.Math.Min(rows, columns);
    // An lwork of -1 marks a size query: sizes are computed and stored in work[1] and nothing else
    // runs.
    workQuery = lwork == -1;
    // The nested else chain stops at the first bad argument, so only the lowest-numbered failure
    // is reported in info.
    if (rows < 0)
    {
      info = -1 ;
    }
    else 
    {
      if (columns < 0)
      {
        info = -2 ;
      }
      else 
      {
        // Constraints must lie in [max(0, columns - rows), columns]. For rows = 3 and columns = 5
        // that range is 2..5, so 1 gives info = -3.
        if (constraints < 0 || constraints > columns || constraints < columns - rows)
        {
          info = -3 ;
        }
        else 
        {
          if (lda < System.Math.Max(1, rows))
          {
            info = -5 ;
          }
          else 
          {
            if (ldb < System.Math.Max(1, constraints))
            {
              info = -7 ;
            }
          }
        }
      }
    }
    if (info == 0)
    {
      // With no columns there is nothing to solve, so a one-element workspace is accepted.
      if (columns == 0)
      {
        minWork = 1 ;
        optimalSize = 1 ;
      }
      else 
      {
        // Four block sizes are requested with different selector strings from BinderNames.itd; the
        // last two also pass constraints. The largest of the four drives the optimal size.
        int blockSize1 = blockSizer.GetBlockSize(1 , BinderNames.itd(-100407016), BinderNames.itd(-100406518), rows, columns, -1, -1);
        blockSize2 = blockSizer.GetBlockSize(1 , BinderNames.itd(-100406911), BinderNames.itd(-100406518), rows, columns, -1, -1);
        blockSize3 = blockSizer.GetBlockSize(1 , BinderNames.itd(-100407029), BinderNames.itd(-100406518), rows, columns, constraints, -1);
        blockSize4 = blockSizer.GetBlockSize(1 , BinderNames.itd(-100406900), BinderNames.itd(-100406518), rows, columns, constraints, -1);
        blockSize = System.Math.Max(blockSize1, System.Math.Max(blockSize2, System.Math.Max(blockSize3, blockSize4)));
        minWork = rows + columns + constraints ;
        // Example: rows 5, columns 4, constraints 2 and blockSize 32 give minWork = 11 and
        // optimalSize = 2 + 4 + 5*32 = 166.
        optimalSize = constraints + minDim + System.Math.Max(rows, columns) * blockSize ;
      }
      // work[1] is written before the lwork check, so a size query gets its answer even though
      // later steps are skipped.
      work[1 + workShift] = optimalSize ;
      // The minimum-size check is skipped for a query, so lwork = -1 never produces info -12.
      if (lwork < minWork && !workQuery)
      {
        info = -12 ;
      }
    }
    if (info != 0)
    {
      // Logs the positive argument position (for example 3 for info -3) and returns with info
      // still negative.
      errorReporter.LogError(BinderNames.itd(-100405472), -info);
      return;
    }
    if (workQuery)
    {
      return;
    }
    if (columns == 0)
    {
      return;
    }
    // Workspace layout: work[1..constraints] and work[constraints+1..constraints+minDim] receive
    // two output blocks from the pipeline. The rest, starting at constraints+minDim+1, is scratch
    // of length lwork - constraints - minDim. The pipeline works on b, a and that layout; the
    // steps below read a, b and those blocks.
    pipeline.ExecuteMeshing(constraints, rows, columns, ref b, bOffset, ldb, ref work, workOffset, ref a, aOffset, lda, ref work, constraints + 1 + workShift, ref work, constraints + minDim + 1 + workShift, lwork - constraints - minDim, ref info);
    // The first scratch element is read back as that step's preferred workspace size; the final
    // size adds constraints + minDim in front of the largest such value.
    optimalWork = (int)work[constraints + minDim + 1 + workShift];
    // Applies a product involving a, the work block at constraints+1 and c, with one right-hand
    // column. It reuses the same scratch region, so its own size report overwrites the pipeline's,
    // which is why the maximum is taken before the next call.
    multiplier.MultiplyMatrices(BinderNames.itd(-100406731), BinderNames.itd(-100406701), rows, 1 , minDim, ref a, aOffset, lda, work, constraints + 1 + workShift, ref c, cOffset, System.Math.Max(1, rows), ref work, constraints + minDim + 1 + workShift, lwork - constraints - minDim, ref info);
    optimalWork = System.Math.Max(optimalWork, System.Convert.ToInt32(System.Math.Truncate(work[constraints + minDim + 1 + workShift])));
    // The constraint part is solved first: a triangular block of b at column columns - constraints
    // + 1 is solved into d. The result fills the last constraints entries of x and is then removed
    // from c.
    if (constraints > 0)
    {
      sweepRunner.SolveTriangularSystem(BinderNames.itd(-100406666), BinderNames.itd(-100406294), BinderNames.itd(-100406686), constraints, 1 , b, 1 + (columns - constraints + 1) * ldb + bShift, ldb, ref d, dOffset, constraints, ref info);
      // A positive info from the triangular solve is collapsed to 1 and the method returns at
      // once, leaving x partly written.
      if (info > 0)
      {
        info = 1 ;
        return;
      }
      auxiliaryRoutines.CopyStrided(constraints, d, dOffset, 1 , ref x, columns - constraints + 1 + xShift, 1 );
      // Uses scale factors -1 and 1 to update c in place from the block of a at column columns -
      // constraints + 1 and the solved d. c therefore no longer depends on the constrained
      // unknowns.
      hessenbergKernel.dms(BinderNames.itd(-100406294), columns - constraints, constraints, -1d, a, 1 + (columns - constraints + 1) * lda + aShift, lda, d, dOffset, 1 , 1d, ref c, cOffset, 1 );
    }
    // With columns == constraints, x is determined entirely by the block above and this solve is
    // skipped.
    if (columns > constraints)
    {
      sweepRunner.SolveTriangularSystem(BinderNames.itd(-100406666), BinderNames.itd(-100406294), BinderNames.itd(-100406686), columns - constraints, 1 , a, aOffset, lda, ref c, cOffset, columns - constraints, ref info);
      if (info > 0)
      {
        // Failure of this second triangular solve reports info 2, distinguishing it from the
        // first.
        info = 2 ;
        return;
      }
      // Copies the solved leading columns - constraints entries of c into the start of x.
      auxiliaryRoutines.CopyStrided(columns - constraints, c, cOffset, 1 , ref x, xOffset, 1 );
    }
    // When rows < columns only rows + constraints - columns rows remain for the update below.
    // Example: rows 3, columns 5, constraints 4 give 2. Otherwise all constraints rows are used.
    if (rows < columns)
    {
      reducedRows = rows + constraints - columns ;
      if (reducedRows > 0)
      {
        // Runs only when the reduced count is positive. It updates c from position columns -
        // constraints + 1, using d from index reducedRows + 1 and the a block starting at row
        // columns - constraints + 1, column rows + 1.
        hessenbergKernel.dms(BinderNames.itd(-100406294), reducedRows, columns - rows, -1d, a, columns - constraints + 1 + (rows + 1) * lda + aShift, lda, d, reducedRows + 1 + dShift, 1 , 1d, ref c, columns - constraints + 1 + cShift, 1 );
      }
    }
    else 
    {
      reducedRows = constraints ;
    }
    // Multiplies the reducedRows entries of d by the a block whose corner is (columns -
    // constraints + 1, columns - constraints + 1), writing back into d. That product is then
    // subtracted from the matching part of c.
    if (reducedRows > 0)
    {
      partitioner.MultiplyTriangular(BinderNames.itd(-100406666), BinderNames.itd(-100406294), BinderNames.itd(-100407102), reducedRows, a, columns - constraints + 1 + (columns - constraints + 1) * lda + aShift, lda, ref d, dOffset, 1 );
      columnUpdater.AddScaledVector(reducedRows, -1d, d, dOffset, 1 , ref c, columns - constraints + 1 + cShift, 1 );
    }
    // Applies the block processor to x using b and the work block at position 1, again with the
    // scratch area after constraints + minDim.
    blockProcessor.ProcessBlock(BinderNames.itd(-100406731), BinderNames.itd(-100406701), columns, 1 , constraints, ref b, bOffset, ldb, work, 1 + workShift, ref x, xOffset, columns, ref work, constraints + minDim + 1 + workShift, lwork - constraints - minDim, ref info);
    // Final size reported: constraints + minDim + the largest scratch size seen. Example:
    // constraints 2, minDim 4 and scratch sizes 100 and 120 give 126.
    work[1 + workShift] = constraints + minDim + System.Math.Max(optimalWork, System.Convert.ToInt32(System.Math.Truncate(work[constraints + minDim + 1 + workShift])));
  }
}
/// <summary>
/// Holds only a ConnectivityMap, which decides which region of the matrix gets filled by matching
/// the first character of a selector.
/// </summary>
internal sealed  class Aggregator 
{
  private ConnectivityMap connectivityMap;

  public Aggregator(ConnectivityMap connectivityMap)
  {
    this.connectivityMap = connectivityMap;
  }
  
  /// <summary>
  /// Creates its own ConnectivityMap, so this instance shares no matching state with a driver built
  /// by BandedSolverDriver.
  /// </summary>
  public Aggregator()
  {
    ConnectivityMap connectivityMap = new ConnectivityMap();
    this.connectivityMap = connectivityMap;
  }
  
  /// <summary>
  /// a is column-major with 1-based indices through aShift, like the solver. The selector part must
  /// have at least one character, since Substring(0, 1) throws otherwise. The fill covers only the
  /// region its first character selects, and every diagonal entry up to min(rows, columns) is set
  /// last.
  /// </summary>
  public void FillTriangularBand(string part,
     int rows,
     int columns,
     double offDiagonal,
     double diagonal,
     ref double[] a,
     int aOffset,
     int lda)
  {
    int row = 0;
    int column = 0;
    int columnStart = 0;
    int aShift = -1 - lda + aOffset;
    part = part.Substring(0, 1);
    // This branch fills entries strictly above the diagonal: column j covers rows 1..min(j-1,
    // rows), so column 1 is skipped. Example: rows 3, columns 4 fills (1,2), (1,3), (2,3), (1,4),
    // (2,4) and (3,4).
    if (connectivityMap.Matches(part, BinderNames.itd(-100406473)))
    {
      column = 2 ;
      for (; column <= columns; column += 1)
      {
        columnStart = column * lda + aShift ;
        row = 1 ;
        for (; row <= System.Math.Min(column - 1, rows); row += 1)
        {
          a[row + columnStart] = offDiagonal ;
        }
      }
    }
    else 
    {
      // This branch fills entries strictly below the diagonal. Column j covers rows j+1..rows and
      // stops at column min(rows, columns), since later columns have no such rows.
      if (connectivityMap.Matches(part, BinderNames.itd(-100406465)))
      {
        column = 1 ;
        for (; column <= System.Math.Min(rows, columns); column += 1)
        {
          columnStart = column * lda + aShift ;
          row = column + 1 ;
          for (; row <= rows; row += 1)
          {
            a[row + columnStart] = offDiagonal ;
          }
        }
      }
      else 
      {
        // Any other first character fills the whole rows-by-columns block, including the diagonal,
        // which the final loop then overwrites.
        column = 1 ;
        for (; column <= columns; column += 1)
        {
          columnStart = column * lda + aShift ;
          row = 1 ;
          for (; row <= rows; row += 1)
          {
            a[row + columnStart] = offDiagonal ;
          }
        }
      }
    }
    // Runs after every branch, so diagonal entries always end as diagonal even when the full-fill
    // branch first wrote offDiagonal there.
    row = 1 ;
    for (; row <= System.Math.Min(rows, columns); row += 1)
    {
      a[row + row * lda + aShift] = diagonal ;
    }
  }
}
