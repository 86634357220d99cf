internal static partial class VectorMath {
	/// <summary>
	/// Each member in this class makes one call and passes its arguments unchanged and in the same
	/// order to a helper. Any result, and any change to the containers, comes entirely from that
	/// helper. This overload takes a scalar, two dense2D values with their uint arguments, and a
	/// vector_fixed, and forwards them to ScaleDenseDifference.
	/// </summary>
	internal static void CopyBlock<T>(T a, uint i, devDept.Meshing.dense2D<T> j, uint m, devDept.Meshing.dense2D<T> n, uint p, devDept.Meshing.vector_fixed<T> s) where T : new() => ScaleDenseDifference(a, i, j, m, n, p, s);
	/// <summary>
	/// This shares the CopyBlock name with the uint-first overloads below, so the compiler chooses
	/// among them only by the static argument types. A scalar T as the first argument selects this
	/// overload or the one before it.
	/// </summary>
	internal static void CopyBlock<T>(T a, devDept.Meshing.vector_fixed<T> i, devDept.Meshing.vector_fixed<T> j, devDept.Meshing.vector_fixed<T> m) where T : new() => ScaleVectorDifference(a, i, j, m);
	/// <summary>
	/// The last parameter is typed object, so any reference or boxed value binds here.
	/// SubtractDenseIntoVector receives it exactly as passed, with no cast at this level.
	/// </summary>
	internal static void CopyBlock<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.dense2D<T> m, uint n, object p) where T : new() => SubtractDenseIntoVector(a, i, j, m, n, p);
	/// <summary>
	/// dense2D&lt;T&gt;.segment_type and matrix_fixed&lt;T&gt;.segment_type are separate nested
	/// types. This overload and the next have the same shape otherwise, but they route to different
	/// helpers.
	/// </summary>
	internal static void CopyBlock<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractSegmentIntoVector(a, i, j, m, n, p);
	internal static void CopyBlock<T>(uint a, devDept.Meshing.matrix_fixed<T>.segment_type i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractMatrixSegmentIntoVector(a, i, j, m, n, p);
	internal static void CopyBlock<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, T[] p) where T : new() => SubtractVectorIntoArray(a, i, j, m, n, p);
	/// <summary>
	/// The last parameter is double[] whatever T is. So the array's element type is fixed, while
	/// the dense2D element type follows T.
	/// </summary>
	internal static void CopyBlock<T>(uint a, devDept.Meshing.dense2D<T> i, uint j, devDept.Meshing.dense2D<T> m, uint n, double[] p) where T : new() => SubtractDenseSegmentToArray(a, i, j, m, n, p);
	internal static void CopyBlock<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.dense2D<T>.segment_type m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractSegmentFromVector(a, i, j, m, n, p);
	internal static void CopyBlock<T>(uint a, devDept.Meshing.dense2D<T> i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractVectorFromDense(a, i, j, m, n, p);
	internal static void CopyBlock<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractVectors(a, i, j, m, n, p);
	internal static void CopyBlock<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i, uint j, devDept.Meshing.dense2D<T>.segment_type m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractSegmentToFixed(a, i, j, m, n, p);
	internal static void CopyBlock<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i, uint j, devDept.Meshing.dense2D<T>.segment_type m, uint n, devDept.Meshing.dense1D<T> p) where T : new() => SubtractSegmentToDense1D(a, i, j, m, n, p);
	internal static void CopyBlock<T>(uint a, devDept.Meshing.dense2D<T> i, uint j, devDept.Meshing.dense2D<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractGetAtToFixed(a, i, j, m, n, p);
	/// <summary>
	/// Two type parameters let the segment's element type T differ from the vector's V. Each new()
	/// constraint is checked on its own, and any conversion between the two types is left to
	/// CopySegmentToVector.
	/// </summary>
	internal static void AssignRange<T,V>(devDept.Meshing.dense2D<T>.segment_type a, devDept.Meshing.vector_fixed<V> i) where T : new() where V : new() => CopySegmentToVector(a, i);
	internal static void AssignRange<T,V>(devDept.Meshing.dense2D<T>.segment_type a, devDept.Meshing.dense1D<V> i) where T : new() where V : new() => CopySegmentToDense1D(a, i);
	internal static void AssignRange<T,V>(devDept.Meshing.matrix_fixed<T>.segment_type a, devDept.Meshing.vector_fixed<V> i) where T : new() where V : new() => CopyMatrixSegmentToVector(a, i);
	internal static void AssignRange<T,V>(devDept.Meshing.vector_fixed<T> a, devDept.Meshing.vector_fixed<V> i) where T : new() where V : new() => CopyVectorToVector(a, i);
	/// <summary>
	/// Both segments must share T here. The call goes to the two-argument CopySegment, which is a
	/// different overload from the five-argument one that FillRange uses further down.
	/// </summary>
	internal static void AssignRange<T>(devDept.Meshing.dense2D<T>.segment_type a, devDept.Meshing.dense2D<T>.segment_type i) where T : new() => CopySegment(a, i);
	internal static void AssignRange<T>(devDept.Meshing.dense1D<T> a, devDept.Meshing.dense1D<T> i) where T : new() => CopyDense1D(a, i);
	/// <summary>
	/// AddVectors forwards to MultiplyScalarVectors despite its name, so what it computes is
	/// whatever that helper computes.
	/// </summary>
	internal static void AddVectors<T>(T a, devDept.Meshing.vector_fixed<T> i, devDept.Meshing.vector_fixed<T> j, devDept.Meshing.vector_fixed<T> m) where T : new() => MultiplyScalarVectors(a, i, j, m);
	/// <summary>
	/// This three-argument call cannot bind to the four-argument AddVectors just above, because
	/// that one requires a scalar first. It therefore resolves to another AddVectors overload that
	/// takes three vector_fixed values.
	/// </summary>
	internal static void AddVectors2<T>(devDept.Meshing.vector_fixed<T> a, devDept.Meshing.vector_fixed<T> i, devDept.Meshing.vector_fixed<T> j) where T : new() => AddVectors(a, i, j);
	/// <summary>
	/// These two SubtractVectors overloads take four arguments with a scalar first. The compiler
	/// tells them apart only by vector_fixed versus dense2D inputs.
	/// </summary>
	internal static void SubtractVectors<T>(T a, devDept.Meshing.vector_fixed<T> i, devDept.Meshing.vector_fixed<T> j, devDept.Meshing.vector_fixed<T> m) where T : new() => AddScaledVector(a, i, j, m);
	internal static void SubtractVectors<T>(T a, devDept.Meshing.dense2D<T> i, devDept.Meshing.dense2D<T> j, devDept.Meshing.vector_fixed<T> m) where T : new() => AddScaledRows(a, i, j, m);
	/// <summary>
	/// Each MultiplyBlocks overload takes a scalar and then alternating uint and container
	/// arguments, eight in all. The container types alone pick ButterflyStages,
	/// AccumulateScaledDifference or Interpolate2D.
	/// </summary>
	internal static void MultiplyBlocks<T>(T a, uint i, devDept.Meshing.vector_fixed<T> j, uint m, devDept.Meshing.vector_fixed<T> n, uint p, devDept.Meshing.vector_fixed<T> s, uint v) where T : new() => ButterflyStages(a, i, j, m, n, p, s, v);
	internal static void MultiplyBlocks<T>(T a, uint i, devDept.Meshing.dense2D<T> j, uint m, devDept.Meshing.dense2D<T> n, uint p, devDept.Meshing.vector_fixed<T> s, uint v) where T : new() => AccumulateScaledDifference(a, i, j, m, n, p, s, v);
	internal static void MultiplyBlocks<T>(T a, uint i, devDept.Meshing.dense2D<T> j, uint m, devDept.Meshing.dense2D<T> n, uint p, devDept.Meshing.dense2D<T> s, uint v) where T : new() => Interpolate2D(a, i, j, m, n, p, s, v);
	/// <summary>
	/// ScaleBlocks mixes two shapes. This overload takes a scalar first and eight arguments. The
	/// rest take a uint first and seven arguments, and they route to Subtract helpers.
	/// </summary>
	internal static void ScaleBlocks<T>(T a, uint i, devDept.Meshing.dense2D<T> j, uint m, devDept.Meshing.dense2D<T> n, uint p, devDept.Meshing.vector_fixed<T> s, uint v) where T : new() => ScaleDenseBlocks(a, i, j, m, n, p, s, v);
	internal static void ScaleBlocks<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p, uint s) where T : new() => SubtractBlock(a, i, j, m, n, p, s);
	/// <summary>
	/// Like the object-typed CopyBlock overload, the p parameter here accepts any value. The call
	/// passes it on to SubtractSegments untouched.
	/// </summary>
	internal static void ScaleBlocks<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i, uint j, devDept.Meshing.dense2D<T>.segment_type m, uint n, object p, uint s) where T : new() => SubtractSegments(a, i, j, m, n, p, s);
	/// <summary>
	/// This seven-argument SubtractVectors call matches neither four-argument SubtractVectors
	/// declared above. It therefore binds to another overload with that arity.
	/// </summary>
	internal static void ScaleBlocks<T>(uint a, devDept.Meshing.matrix_fixed<T>.segment_type i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p, uint s) where T : new() => SubtractVectors(a, i, j, m, n, p, s);
	internal static void ScaleBlocks<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p, uint s) where T : new() => SubtractDenseSegment(a, i, j, m, n, p, s);
	internal static void ScaleBlocks<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.dense2D<T>.segment_type m, uint n, devDept.Meshing.vector_fixed<T> p, uint s) where T : new() => SubtractVectorSegment(a, i, j, m, n, p, s);
	internal static void ScaleBlocks<T>(uint a, devDept.Meshing.dense2D<T> i, uint j, devDept.Meshing.dense2D<T> m, uint n, devDept.Meshing.vector_fixed<T> p, uint s) where T : new() => SubtractDenseRows(a, i, j, m, n, p, s);
	/// <summary>
	/// The SwapRanges, InsertRows, InsertColumns and StoreBlock overloads that follow are private.
	/// Only code inside VectorMath, including its other partial parts, can call them.
	/// </summary>
	private static void SwapRanges<T>(T a, uint i, devDept.Meshing.vector_fixed<T> j, uint m, devDept.Meshing.vector_fixed<T> n, uint p) where T : new() => AddScaledRun(a, i, j, m, n, p);
	private static void SwapRanges<T>(T a, uint i, devDept.Meshing.dense1D<T> j, uint m, devDept.Meshing.dense2D<T>.segment_type n, uint p) where T : new() => AccumulateScaled(a, i, j, m, n, p);
	private static void SwapRanges<T>(T a, uint i, devDept.Meshing.vector_fixed<T> j, uint m, devDept.Meshing.dense1D<T> n, uint p) where T : new() => AddScaledBlock(a, i, j, m, n, p);
	/// <summary>
	/// The three InsertRows overloads differ only in which of the two containers is dense2D or
	/// vector_fixed.
	/// </summary>
	private static void InsertRows<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.dense2D<T> m) where T : new() => StoreSumsToDense(a, i, j, m);
	private static void InsertRows<T>(uint a, devDept.Meshing.dense2D<T> i, uint j, devDept.Meshing.vector_fixed<T> m) where T : new() => AddDenseTriple(a, i, j, m);
	private static void InsertRows<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.vector_fixed<T> m) where T : new() => AddVectorTriple(a, i, j, m);
	private static void InsertColumns<T>(uint a, devDept.Meshing.dense2D<T> i, uint j, devDept.Meshing.vector_fixed<T> m) where T : new() => AddDensePair(a, i, j, m);
	private static void InsertColumns<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.vector_fixed<T> m) where T : new() => CopyScaledPair(a, i, j, m);
	private static void StoreBlock<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractVectorSegmentIntoVector(a, i, j, m, n, p);
	private static void StoreBlock<T>(uint a, devDept.Meshing.matrix_fixed<T>.segment_type i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractPair(a, i, j, m, n, p);
	private static void StoreBlock<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.dense2D<T>.segment_type m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractVectorSegmentsIntoVector(a, i, j, m, n, p);
	private static void StoreBlock<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractFixedPairToFixed(a, i, j, m, n, p);
	private static void StoreBlock<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i, uint j, devDept.Meshing.dense2D<T>.segment_type m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractSegmentsIntoVector(a, i, j, m, n, p);
	private static void StoreBlock<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i, uint j, devDept.Meshing.dense2D<T>.segment_type m, uint n, devDept.Meshing.dense1D<T> p) where T : new() => SubtractSegmentsIntoDense1D(a, i, j, m, n, p);
	private static void StoreBlock<T>(uint a, devDept.Meshing.dense2D<T> i, uint j, devDept.Meshing.dense2D<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractDenseGetAtIntoVector(a, i, j, m, n, p);
	/// <summary>
	/// Both arrays here are double[], while the vector_fixed is generic. So T can be inferred only
	/// from the last argument.
	/// </summary>
	private static void StoreBlock<T>(uint a, double[] i, uint j, double[] m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractDoubleArrayToFixed(a, i, j, m, n, p);
	private static void StoreBlock<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.dense2D<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => SubtractDenseRowsIntoVector(a, i, j, m, n, p);
	/// <summary>
	/// Unlike the void forwarders, ComputeSum returns the T produced by MultiplyAddDenseTriple
	/// directly, with no further arithmetic at this level.
	/// </summary>
	internal static T ComputeSum<T>(T a, uint i, devDept.Meshing.dense2D<T> j, uint m, devDept.Meshing.dense2D<T> n, uint p, devDept.Meshing.vector_fixed<T> s) where T : new() => MultiplyAddDenseTriple(a, i, j, m, n, p, s);
	internal static T ComputeSum<T>(T a, uint i, devDept.Meshing.vector_fixed<T> j, uint m, devDept.Meshing.vector_fixed<T> n, uint p, devDept.Meshing.vector_fixed<T> s) where T : new() => MultiplyAddTriple(a, i, j, m, n, p, s);
	/// <summary>
	/// This uses a block body, but it behaves just like the expression-bodied members: one call,
	/// with its value returned.
	/// </summary>
	internal static T ComputeNorm<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new()
	{
		return CopyPairWithOffset(a, i, j, m, n, p);
	}
	internal static T ComputeNorm<T>(T a, uint i, devDept.Meshing.vector_fixed<T> j, uint m, devDept.Meshing.vector_fixed<T> n, uint p, devDept.Meshing.vector_fixed<T> s) where T : new() => ApplyTransform3D(a, i, j, m, n, p, s);
	/// <summary>
	/// This private method has the same parameter shape as the dense2D ComputeSum above, but it
	/// forwards to ApplyTransform2D instead. The two can coexist only because their names differ.
	/// </summary>
	private static T ComputeBlockProduct<T>(T a, uint i, devDept.Meshing.dense2D<T> j, uint m, devDept.Meshing.dense2D<T> n, uint p, devDept.Meshing.vector_fixed<T> s) where T : new() => ApplyTransform2D(a, i, j, m, n, p, s);
	/// <summary>
	/// The first parameter is object, so it contributes nothing to inference. T has to come from
	/// the vector_fixed arguments.
	/// </summary>
	internal static void FillRange<T>(object a, uint i, devDept.Meshing.vector_fixed<T> j, uint m, devDept.Meshing.vector_fixed<T> n) where T : new() => CopyFixedVector(a, i, j, m, n);
	/// <summary>
	/// V is inferred from the dense1D and T from the segment, so their element types may differ.
	/// This is the five-argument CopySegment.
	/// </summary>
	internal static void FillRange<V,T>(object a, uint i, devDept.Meshing.dense1D<V> j, uint m, devDept.Meshing.dense2D<T>.segment_type n) where V : new() where T : new() => CopySegment(a, i, j, m, n);
	/// <summary>
	/// TransposeBlocks forwards to scaling helpers. The matrix_fixed and vector_fixed overloads
	/// have the same argument order, a scalar, a uint, a container, a uint and a container.
	/// </summary>
	internal static void TransposeBlocks<T>(T a, uint i, devDept.Meshing.matrix_fixed<T> j, uint m, devDept.Meshing.matrix_fixed<T> n) where T : new() => ScaleMatrixTriple(a, i, j, m, n);
	internal static void TransposeBlocks<T>(T a, uint i, devDept.Meshing.vector_fixed<T> j, uint m, devDept.Meshing.vector_fixed<T> n) where T : new() => ScaleVectorTriple(a, i, j, m, n);
	/// <summary>
	/// These two overloads differ only in matrix_fixed versus vector_fixed. Each passes the scalar
	/// and both containers to its own ApplyScalar helper.
	/// </summary>
	internal static void NegateVectors<T>(T a, devDept.Meshing.matrix_fixed<T> i, devDept.Meshing.matrix_fixed<T> j) where T : new() => ApplyScalarToMatrix(a, i, j);
	internal static void NegateVectors<T>(T a, devDept.Meshing.vector_fixed<T> i, devDept.Meshing.vector_fixed<T> j) where T : new() => ApplyScalarToVector(a, i, j);
	internal static void AccumulateBlocks<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.vector_fixed<T> m, uint n, devDept.Meshing.vector_fixed<T> p) where T : new() => CopyTripleWithSum(a, i, j, m, n, p);
	/// <summary>
	/// This returns the T from SumDenseProducts. The vector_fixed overload below returns the T from
	/// SumVectorDenseProducts instead.
	/// </summary>
	internal static T ComputeTrace<T>(uint a, devDept.Meshing.dense2D<T> i, uint j, devDept.Meshing.dense2D<T> m) where T : new() => SumDenseProducts(a, i, j, m);
	internal static T ComputeTrace<T>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.dense2D<T> m) where T : new() => SumVectorDenseProducts(a, i, j, m);
	/// <summary>
	/// The three-argument ExtractBlock overloads take two containers and a uint. The five-argument
	/// ones take a uint, a container, a uint, a container and a uint. Within each arity, the
	/// container types select the helper.
	/// </summary>
	internal static void ExtractBlock<T,V>(devDept.Meshing.vector_fixed<T> a, devDept.Meshing.dense2D<V> i, uint j) where T : new() where V : new() => CopyVectorToDense2D(a, i, j);
	/// <summary>
	/// This calls the three-argument CopySegmentToVector, not the two-argument one that AssignRange
	/// uses.
	/// </summary>
	internal static void ExtractBlock<T,V>(devDept.Meshing.matrix_fixed<T>.segment_type a, devDept.Meshing.vector_fixed<V> i, uint j) where T : new() where V : new() => CopySegmentToVector(a, i, j);
	internal static void ExtractBlock<T,V>(devDept.Meshing.dense2D<T>.segment_type a, devDept.Meshing.vector_fixed<V> i, uint j) where T : new() where V : new() => CopyDense2DSegmentToVector(a, i, j);
	internal static void ExtractBlock<T,V>(devDept.Meshing.dense2D<T>.segment_type a, devDept.Meshing.dense1D<V> i, uint j) where T : new() where V : new() => CopyDense2DSegmentToDense1D(a, i, j);
	/// <summary>
	/// T and V may differ here, so any element conversion over the range happens inside
	/// CopyVectorRangeConverted.
	/// </summary>
	internal static void ExtractBlock<T,V>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.vector_fixed<V> m, uint n) where T : new() where V : new() => CopyVectorRangeConverted(a, i, j, m, n);
	internal static void ExtractBlock<T,V>(devDept.Meshing.vector_fixed<T> a, devDept.Meshing.vector_fixed<V> i, uint j) where T : new() where V : new() => CopyVectorConverted(a, i, j);
	/// <summary>
	/// With a single type parameter, both dense2D containers must share element type V, unlike the
	/// two-parameter overloads around it.
	/// </summary>
	internal static void ExtractBlock<V>(uint a, devDept.Meshing.dense2D<V> i, uint j, devDept.Meshing.dense2D<V> m, uint n) where V : new() => CopyDense2DRange(a, i, j, m, n);
	/// <summary>
	/// This takes a double[] whatever T is, so the array side is always double and the dense1D side
	/// follows T.
	/// </summary>
	internal static void ExtractBlock<T>(uint a, double[] i, uint j, devDept.Meshing.dense1D<T> m, uint n) where T : new() => CopyDoublesToDense1D(a, i, j, m, n);
	internal static void ExtractBlock<V,T>(uint a, devDept.Meshing.dense1D<V> i, uint j, devDept.Meshing.vector_fixed<T> m, uint n) where V : new() where T : new() => CopyDense1DToVector(a, i, j, m, n);
	/// <summary>
	/// V[] is a plain array with the same element type as the vector_fixed, so no second type
	/// parameter is needed.
	/// </summary>
	internal static void ExtractBlock<V>(uint a, devDept.Meshing.vector_fixed<V> i, uint j, V[] m, uint n) where V : new() => CopyVectorToArray(a, i, j, m, n);
	internal static void ExtractBlock<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i, uint j, devDept.Meshing.dense2D<T>.segment_type m, uint n) where T : new() => CopyDense2DSegmentRange(a, i, j, m, n);
	/// <summary>
	/// This calls the three-argument CopyDense1D, which is distinct from the two-argument call that
	/// AssignRange makes.
	/// </summary>
	internal static void ExtractBlock<T>(devDept.Meshing.dense1D<T> a, devDept.Meshing.dense1D<T> i, uint j) where T : new() => CopyDense1D(a, i, j);
	internal static void ExtractBlock<T>(uint a, devDept.Meshing.dense1D<T> i, uint j, devDept.Meshing.dense1D<T> m, uint n) where T : new() => CopyDense1DRange(a, i, j, m, n);
	/// <summary>
	/// Mixed element types T and V appear again, and any conversion is left to CopyVectorToDense1D.
	/// </summary>
	internal static void ExtractBlock<T,V>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.dense1D<V> m, uint n) where T : new() where V : new() => CopyVectorToDense1D(a, i, j, m, n);
}
