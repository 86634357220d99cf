/*
 * Holds per-closed-type caches of dynamic-binding call sites for MeshRefiner4, plus two helpers: a
 * tracker that writes visit flags into a caller-owned list of booleans, and a dense vector that
 * refuses duplicate items. The call-site fields start null. The pattern in AssignFromSet creates a
 * site through Microsoft.CSharp.RuntimeBinder the first time it is needed, stores it, and reuses
 * it on every later call. UniqueVector pairs its base dense1D storage with an item-to-position
 * dictionary. Appends and clears update both, and membership tests go through the dictionary
 * instead of scanning storage.
 */
using devDept.Meshing;
internal sealed partial class MeshRefiner4<T0, T1>:global::System.Object where T0:new() where T1:new(){
/// <summary>
/// Sites for operations that mix ConstraintRecoveryMesh, dense1D, dense2D and vector_fixed values
/// with dynamic operands. The Func or Action type of each field fixes its argument and result
/// types: the first CallSite argument is the site itself, and the last generic argument of a Func
/// is the result.
/// </summary>
private static  class DenseCallSites{
/// <summary>
/// Takes a ConstraintRecoveryMesh with its compile-time type and one dynamic operand, and returns a
/// dynamic object.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> ApplyAggregateSite01;
/// <summary>
/// Converts a dynamic value into a typed vector_fixed&lt;T0&gt;, so the caller gets a statically
/// typed result from a dynamic expression.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, global::devDept.Meshing.vector_fixed<T0>>> VectorFixedSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> ApplyAggregateSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> ApplyAggregateSite03;
/// <summary>
/// The BinaryObjectSite fields combine two dynamic operands into a dynamic result.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryObjectSite01;
/// <summary>
/// The BoolTestSite fields reduce a dynamic value to a plain bool, for use where the language needs
/// a real boolean such as a branch or loop condition.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object>> ObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite02;
/// <summary>
/// The UIntGetterSite fields turn a dynamic value into a uint. The conversion is resolved at run
/// time, so an operand that cannot be converted fails when the site is invoked, not when the code
/// is built.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite02;
/// <summary>
/// A uint passed with its static type and a dynamic operand, producing a dynamic result. The
/// argument order matters to the binder: a site with the uint first is bound differently from one
/// with the uint second, as in the Scalar and List holders.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, uint, object, object>> UIntObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object>> ObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, double, object>> DoubleObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, double>> DoubleGetterSite01;
/// <summary>
/// Mixes a T0 value, bound as T0, with a dynamic operand. The mirrored ObjectGenericSite01 takes
/// the same two kinds of operand in the opposite order.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, T0, object, object>> GenericObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, T0, object>> ObjectGenericSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, double, object, object>> DoubleObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, T0>> GenericGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, double, object>> DoubleObjectSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, double>> DoubleGetterSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryObjectSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object>> ObjectSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, double, object>> DoubleObjectSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, double>> DoubleGetterSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, double, object, object>> DoubleObjectSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, double, object, object>> DoubleObjectSite06;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryObjectSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, T0, object, object>> GenericObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, T0>> GenericGetterSite02;
/// <summary>
/// The DenseSetSite fields are Actions, so they return nothing. They apply a dynamic value to a
/// dense1D&lt;T1&gt; whose type is fixed at bind time.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, object>> DenseSetSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, object>> DenseSetSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, object>> DenseSetSite03;
/// <summary>
/// Takes this refiner, two uint values, a dynamic operand, a dense2D&lt;T1&gt; and a
/// dense1D&lt;T0&gt;, and yields a dynamic result. DenseBlockSite02 and DenseBlockSite03 take one
/// more uint and one more dynamic operand.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, MeshRefiner4<T0, T1>, uint, uint, object, devDept.Meshing.dense2D<T1>, devDept.Meshing.dense1D<T0>, object>> DenseBlockSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, object>> DenseSetSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, MeshRefiner4<T0, T1>, uint, uint, uint, object, object, devDept.Meshing.dense2D<T1>, devDept.Meshing.dense1D<T0>, object>> DenseBlockSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite06;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, MeshRefiner4<T0, T1>, uint, uint, uint, object, object, devDept.Meshing.dense2D<T1>, devDept.Meshing.dense1D<T0>, object>> DenseBlockSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite07;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, object>> DenseSetSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, MeshRefiner4<T0, T1>, uint, uint, object, devDept.Meshing.dense2D<T1>, devDept.Meshing.dense1D<T0>, object>> DenseBlockSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite08;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, double, object>> DoubleObjectSite07;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, bool, object, object>> BoolObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object>> ObjectSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite09;
/// <summary>
/// Applies a dynamic value to a ConstraintRecoveryMesh and discards any result, since it is an
/// Action.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object>> AggregateSetSite01;
}
/// <summary>
/// Sites over scalar values only: uint conversions, uint paired with a dynamic operand in both
/// orders, and one bool test.
/// </summary>
private static  class ScalarCallSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, uint, object, object>> UIntObjectSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite01;
}
/// <summary>
/// Sites that pair T1 values and bools with dynamic operands, convert to uint or bool, and build or
/// fill dense1D&lt;T1&gt; values.
/// </summary>
private static  class ListCallSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, T1, object, object>> GenericObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, bool, object, object>> BoolObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object>> ObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, T1, object, object>> GenericObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, bool, object, object>> BoolObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object>> ObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, T1, object, object>> GenericObjectSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, bool, object, object>> BoolObjectSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object>> ObjectSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, uint, object, object>> UIntObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, object, object>> DenseSetSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite05;
/// <summary>
/// The first argument is a System.Type, the usual form for binding a static member or constructor
/// call. It is followed by a dense1D&lt;T1&gt;, two ints and a dynamic operand, and the site
/// returns a dynamic result.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, global::System.Type, devDept.Meshing.dense1D<T1>, int, int, object, object>> DenseCreateSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object>> ObjectSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, global::System.Type, devDept.Meshing.dense1D<T1>, int, int, object, object>> DenseCreateSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object>> ObjectSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite06;
/// <summary>
/// Unlike the two-argument set sites, this one passes a uint with its static type alongside the
/// dynamic value, so the binder sees an unsigned integer argument.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, uint, object>> DenseSetSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, T1, object, object>> GenericObjectSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, bool, object, object>> BoolObjectSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite07;
}
/// <summary>
/// Sites for index work: uint conversions, a dynamic operand combined with a uint, and a set on
/// dense1D&lt;T1&gt; that takes a uint.
/// </summary>
private static  class IndexCallSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, uint, object>> DenseSetSite01;
}
/// <summary>
/// Sites for value handling. Eight uint conversions, two uint-keyed sets on dense1D&lt;T1&gt;, and
/// a T1 paired with a dynamic operand, then tested as bool.
/// </summary>
private static  class ValueCallSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, uint, object>> DenseSetSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite06;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite07;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite08;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, uint, object>> DenseSetSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, T1, object>> GenericObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, bool, object, object>> BoolObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite01;
}
/// <summary>
/// Sites for building edges. The first returns an Edge&lt;T1&gt; with its static type, so the
/// constructed value leaves the dynamic world at once.
/// </summary>
private static  class ConstructCallSites{
/// <summary>
/// Binds a Type-qualified call with one dynamic argument whose result is converted to
/// Edge&lt;T1&gt;. If the bound member yields something not convertible to Edge&lt;T1&gt;, the site
/// throws when invoked.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, global::System.Type, object, Edge<T1>>> TypedConstructSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, T1, object, object>> GenericObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite01;
}
/// <summary>
/// Sites for reading values through a ConstraintRecoveryMesh and for comparing and testing the
/// dynamic results.
/// </summary>
private static  class AccessCallSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite03;
/// <summary>
/// The AggregateGetSite fields each take the mesh with its compile-time type and one dynamic
/// operand.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> AggregateGetSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> AggregateGetSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite02;
/// <summary>
/// Adds a uint argument, with its static type, after the mesh and the dynamic operand.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, uint, object>> AggregateUIntSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> AggregateGetSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite06;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> AggregateGetSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryObjectSite02;
/// <summary>
/// Takes this refiner as a typed receiver with one dynamic operand, returning a dynamic result.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, MeshRefiner4<T0, T1>, object, object>> TypedObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryObjectSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite03;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, object, object>> AggregateObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite07;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> AggregateGetSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryObjectSite04;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, MeshRefiner4<T0, T1>, object, object>> TypedObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryObjectSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite05;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite06;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> AggregateGetSite06;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite08;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint, object>> UIntObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite07;
}
/// <summary>
/// Sites for copying. A uint conversion, two uint-keyed sets on dense1D&lt;T1&gt;, and a
/// Type-qualified call taking two uints, a dense2D&lt;T1&gt; and a dense1D&lt;T1&gt; with a dynamic
/// operand.
/// </summary>
private static  class CopyCallSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, uint, object>> DenseSetSite01;
/// <summary>
/// An Action keyed by a System.Type, so whatever it binds runs for its side effect on the dense
/// arguments and returns nothing to the caller.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, global::System.Type, uint, uint, devDept.Meshing.dense2D<T1>, devDept.Meshing.dense1D<T1>, object>> DenseCopySite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, uint, object>> DenseSetSite02;
}
/// <summary>
/// Sites for expanding edges: two uint conversions and a Type-qualified call with two dynamic
/// arguments that returns an Edge&lt;T1&gt;.
/// </summary>
private static  class ExpandSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite02;
/// <summary>
/// Like ConstructCallSites.TypedConstructSite01 but with two dynamic arguments instead of one.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, global::System.Type, object, object, Edge<T1>>> TypedConstructSite01;
}
/// <summary>
/// A uint conversion and a set on dense1D&lt;T1&gt;.
/// </summary>
private static  class SizeCallSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, object>> DenseSetSite01;
}
/// <summary>
/// Holds a single uint conversion site.
/// </summary>
private static  class CountCallSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
}
/// <summary>
/// A uint conversion and a set on dense1D&lt;T1&gt;.
/// </summary>
private static  class FillCallSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T1>, object>> DenseSetSite01;
}
/// <summary>
/// Sites for resizing, covering typed Edge&lt;T1&gt;, vector_fixed&lt;T0&gt; and UnsignedCounter
/// arguments alongside uint conversions and bool tests.
/// </summary>
private static  class ResizeCallSites{
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, uint, object, object>> UIntObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, uint, object, object>> UIntObjectSite02;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryObjectSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, bool>> BoolTestSite02;
/// <summary>
/// Applies a dynamic value to an Edge&lt;T1&gt; together with an int argument, and discards the
/// result.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, Edge<T1>, int, object>> ListSetSite01;
public static global::System.Runtime.CompilerServices.CallSite<global::System.Func<global::System.Runtime.CompilerServices.CallSite, object, uint>> UIntGetterSite03;
/// <summary>
/// Applies a dynamic value to a vector_fixed&lt;T0&gt; and discards the result.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, devDept.Meshing.vector_fixed<T0>, object>> VectorSetSite01;
/// <summary>
/// A Type-qualified Action that passes a vector_fixed&lt;T0&gt;, two dynamic operands and an
/// UnsignedCounter, all but the two operands bound with their static types.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, global::System.Type, devDept.Meshing.vector_fixed<T0>, object, object, UnsignedCounter>> TypedVectorSite01;
}
}
/// <summary>
/// Records which indices have been visited, together with one current index.
/// </summary>
internal sealed class VisitTracker2:global::System.Object{
/// <summary>
/// Starts at uint.MaxValue, which GetCurrentIndex returns until SetCurrentIndex is called.
/// </summary>
private uint currentIndex;
/// <summary>
/// The list passed to the constructor is stored by reference, not copied. Flags set by MarkFlag are
/// therefore seen by whoever owns that list, and the list's length bounds the indices that can be
/// marked.
/// </summary>
private global::System.Collections.Generic.List<bool> visitedFlags;
/// <summary>
/// The list should already hold one entry per index that will be marked, since MarkFlag writes into
/// existing slots and never grows the list.
/// </summary>
public VisitTracker2(global::System.Collections.Generic.List<bool> flags) {
currentIndex = uint.MaxValue;
this.visitedFlags = flags;
}
/// <summary>
/// Only sets flags to true; nothing here clears them. Convert.ToInt32 throws OverflowException for
/// an index above int.MaxValue, and the List indexer throws ArgumentOutOfRangeException when the
/// index is at or past Count. For example, a list of 4 flags accepts indices 0 to 3.
/// </summary>
public void MarkFlag(uint index) {
visitedFlags[global::System.Convert.ToInt32(index)] = true;
}
/// <summary>
/// Overwrites the stored current index. The second argument is not read.
/// </summary>
public bool SetCurrentIndex(uint index, uint other) {
currentIndex = index;
return false;
}
/// <summary>
/// Returns uint.MaxValue if SetCurrentIndex has not been called, otherwise the last index it
/// stored.
/// </summary>
public uint GetCurrentIndex() {
return currentIndex;
}
}
/// <summary>
/// A dense1D&lt;T0&gt; that keeps each item once. Its dictionary maps every stored item to its
/// position, so membership tests and position lookups cost one hash lookup each. T0 is used as a
/// dictionary key, so its equality and hash code decide what counts as a duplicate.
/// </summary>
internal sealed class UniqueVector<T0>:global::devDept.Meshing.dense1D<T0> where T0:new(){
/// <summary>
/// Each key is an item and each value is the position that insert gave it, the row count just
/// before the append. This must stay in step with the base storage; ClearAll and CopyFromVector
/// reset both together.
/// </summary>
private global::System.Collections.Generic.Dictionary<T0, uint> indexMap = new global::System.Collections.Generic.Dictionary<T0, uint>();
public UniqueVector() {
}
/// <summary>
/// Reserves rangeEnd - rangeStart slots, then hands the bounds, the source and this vector's begin
/// position to DenseAlgorithms.AppendEach.
/// </summary>
public UniqueVector(uint rangeEnd, uint rangeStart, UniqueVector<T0> source) {
uint capacity;
// Unsigned subtraction, so rangeEnd must not be less than rangeStart. With rangeEnd 8 and
// rangeStart 3 the capacity is 5; swapped, the difference would wrap to a value near
// uint.MaxValue.
capacity = rangeEnd - rangeStart;
// The result of reserve is not checked, so the append below runs whether or not the reservation
// succeeded.
reserve(capacity, 1u);
DenseAlgorithms.AppendEach(rangeEnd, rangeStart, source, begin(), this);
}
/// <summary>
/// Clears the storage and the dictionary together, so no stale key can report a position that no
/// longer holds its item.
/// </summary>
public void ClearAll() {
clear();
indexMap.Clear();
}
/// <summary>
/// Makes this vector a copy of source. It returns false when the base copy fails, and leaves the
/// vector cleared in that case.
/// </summary>
public bool CopyFromVector(UniqueVector<T0> source) {
ClearAll();
// ClearAll has already run, so a failed copy leaves this vector empty, not half-filled.
if (!copy(source)) return false;
// Builds a new dictionary from the source's entries, so later inserts into either vector do not
// change the other's map.
indexMap = new global::System.Collections.Generic.Dictionary<T0, uint>(source.indexMap);
return true;
}
/// <summary>
/// Rebuilds the vector from a set of indices. It returns false if resize fails, leaving the vector
/// empty, and true otherwise.
/// </summary>
public bool AssignFromSet(global::System.Collections.Generic.HashSet<uint> indices) {
uint count;
uint position;
uint ordinal;
object item;
// HashSet.Count is never negative, so this conversion cannot overflow.
count = (uint)global::System.Convert.ToUInt32(indices.Count);
// Runs before resize, so the dictionary holds no entries from earlier contents when it is refilled
// below.
ClearAll();
// Sizes the storage to exactly count slots, which InsertSetElements then fills starting at
// position.
if (!resize(count)) return false;
position = begin();
// Copies the set's elements into the slots from position onward. A HashSet has no defined order,
// so the order they land in is not meaningful until the sort that follows.
DenseAlgorithms.InsertSetElements(0u, (uint)indices.Count, indices, position, this);
// Sorts exactly the count slots just filled: for 3 indices, the slots from begin() to begin() + 3.
DenseAlgorithms.SortRange(position, position + count, this);
// Walks the slots in order, pairing each slot with an ordinal counted from zero: the element at
// begin() gets 0, begin() + 1 gets 1, and so on. An empty set skips the loop and returns true with
// an empty vector.
for (ordinal = 0u; ; ordinal = (uint)(ordinal + 1u)) {
if (!(ordinal < count)) break;
// Reads the element at the current slot. It is typed as object, so the call below binds on its
// run-time type.
item = getAt((uint)position);
// The site is built only when the field is still null, so the first call pays for binding and
// later iterations and calls reuse the cached site.
if(UniqueVector<T0>.AssignSites.AssignSite == null) {
UniqueVector<T0>.AssignSites.AssignSite = global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, global::System.Collections.Generic.Dictionary<T0, uint>, object, uint>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100402868), null, typeof(UniqueVector<T0>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]{Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null)}));
}
// Invokes the bound member on indexMap with the element and its ordinal, discarding any result.
// The dictionary and the ordinal are bound with their compile-time types, and the element with its
// run-time type.
UniqueVector<T0>.AssignSites.AssignSite.Target((global::System.Runtime.CompilerServices.CallSite)UniqueVector<T0>.AssignSites.AssignSite, indexMap, item, ordinal);
// Advances in step with ordinal, so the ordinal sent with each element is its offset from begin().
++position;
}
return true;
}
/// <summary>
/// Adds the item only if it is not already present, so a second insert of an equal item changes
/// nothing. Example: inserting a, b, a gives storage [a, b] and map {a: 0, b: 1}.
/// </summary>
public void insert(T0 item) {
uint position;
global::System.Tuple<T0, uint> entry;
// The position is taken before the append, so it equals the index the item will occupy: an empty
// vector stores its first item at 0.
position = (uint)GetRowCount();
entry = new global::System.Tuple<T0, uint>(item, position);
// This duplicate check is what keeps storage free of repeats; nothing is stored or counted when
// the item exists.
if (indexMap.ContainsKey(entry.Item1)) return;
indexMap.Add(entry.Item1, entry.Item2);
// Calls the base append explicitly. Calling the local push_back here would route back into insert
// and never reach the storage.
base.push_back((T0)item);
return;
}
/// <summary>
/// Sends appends through insert so they cannot bypass the duplicate check. This method hides the
/// base one rather than overriding it, so a call through a dense1D&lt;T0&gt;-typed reference runs
/// the base push_back and leaves indexMap unchanged.
/// </summary>
public void push_back(T0 item) {
insert((T0)item);
}
/// <summary>
/// Returns the item's recorded position, or uint.MaxValue when the item is absent. Callers compare
/// against that value rather than testing for an exception.
/// </summary>
public uint index(T0 item) {
if (indexMap.ContainsKey(item)) {
uint position;
// ContainsKey has already confirmed the key, so TryGetValue always finds it here.
indexMap.TryGetValue(item, out position);
return (uint)(position);
}
// uint.MaxValue works as the not-found value because no stored position can reach it under normal
// row counts.
return uint.MaxValue;
}
/// <summary>
/// True exactly when index finds the item, so its cost is one dictionary lookup.
/// </summary>
public bool ContainsItem(T0 item) {
return !(index((T0)item) == uint.MaxValue);
}
/// <summary>
/// Turns the recorded position into a storage position: begin() plus the offset for a stored item,
/// or end() for an absent one. For example, with begin() at 10 and an item at offset 2 it returns
/// 12.
/// </summary>
public uint FindPosition(T0 item) {
uint position;
position = index((T0)item);
// Returning end() for a missing item lets a caller test the result the same way as after a failed
// search.
if (position == uint.MaxValue) return end();
return (uint)begin() + position;
}
/// <summary>
/// True if any item of either vector is also in the other. It scans the vector with fewer rows and
/// probes the larger one's dictionary, so the cost follows the smaller size. Two empty vectors, or
/// one empty vector, give false.
/// </summary>
public bool Intersects(UniqueVector<T0> other) {
UniqueVector<T0> smaller;
UniqueVector<T0> swap;
uint last;
UniqueVector<T0> larger;
uint cursor;
// Starts with this as the smaller candidate and other as the larger.
for (smaller = this, larger = other; ; ) {
// Swaps only when other has fewer rows. After one swap the condition is false, so the loop runs at
// most once. With this holding 10 rows and other 3, the roles swap and only 3 items are probed.
if (!(larger.GetRowCount() < smaller.GetRowCount())) break;
swap = larger;
larger = (UniqueVector<T0>)(smaller);
smaller = (UniqueVector<T0>)(swap);
}
// Reads cursor and end from the smaller vector only, since its items are the ones being looked up.
for (cursor = smaller.begin(), last = smaller.end(); ; ) {
if (!(cursor < last)) break;
// Stops at the first shared item. Items are fetched through storage but tested with ContainsItem,
// so the larger vector's dictionary decides membership.
if (larger.ContainsItem(smaller.getAt((uint)cursor))) return true;
++cursor;
}
return false;
}
/// <summary>
/// Holds the one cached site used by AssignFromSet, shared by every UniqueVector&lt;T0&gt; of the
/// same T0.
/// </summary>
private static  class AssignSites{
/// <summary>
/// Null until AssignFromSet first runs, then reused for that T0 from then on.
/// </summary>
public static global::System.Runtime.CompilerServices.CallSite<global::System.Action<global::System.Runtime.CompilerServices.CallSite, global::System.Collections.Generic.Dictionary<T0, uint>, object, uint>> AssignSite;
}
}
