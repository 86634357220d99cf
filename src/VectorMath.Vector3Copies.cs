/*
 * Helpers that copy groups of three consecutive components between fixed vectors, dense storage
 * and plain arrays, interpolate and compare dense data element by element, and forward the
 * source's own size as the element count to the counted overloads of this partial class. Generic
 * arithmetic, comparison and conversion go through dynamic, so operator and conversion errors
 * appear only at run time.
 */
using devDept.Meshing;
using System.Runtime.CompilerServices;

internal static partial class VectorMath
{

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void Interpolate2D<T>(T factor, uint fromIndex, dense2D<T> from, uint toIndex, dense2D<T> to, uint resultIndex, dense2D<T> result, uint count) where T : new()
	{
		// Each pass reads one element from each input at indices that advance together and writes
		// start + factor * (end - start), e.g. factor 0.25, start 2, end 6 gives 3; a count of
		// zero writes nothing.
		for (uint x = 0; x < count; x++)
		{
			dynamic start = from.getAt(fromIndex);
			result.insert(resultIndex, start + factor * (to.getAt(toIndex) - start));

			fromIndex++;
			toIndex++;
			resultIndex++;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool DenseEquals<T>(dense1D<T> first, dense1D<T> second) where T : new()
	{
		// The lengths are compared first, and && stops there on a mismatch, so the element loop
		// never reads past the end of the shorter vector.
		return first.GetRowCount() == second.GetRowCount() && DenseElementsEqual<T>(first, second, first.GetRowCount());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool DenseElementsEqual<T>(dense1D<T> first, dense1D<T> second, uint count) where T : new()
	{
		bool equal = true;
		// The loop ends at the first unequal pair, and a count of zero yields true; equality uses
		// the run-time operator == of T.
		for (uint n = 0; n < count && equal; n++)
			equal = (dynamic)first.getAt(n) == second.getAt(n);

		return equal;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopyVector3ToDense<T>(uint sourceIndex, vector_fixed<T> source, uint targetIndex, dense2D<T> target) where T : new()
	{
		// Copies source components sourceIndex to sourceIndex + 2 into the target's slots
		// targetIndex to targetIndex + 2, so both indices must leave room for two more elements.
		target.insert(targetIndex, source[sourceIndex]);
		target.insert(targetIndex + 1, source[sourceIndex + 1]);
		target.insert(targetIndex + 2, source[sourceIndex + 2]);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopyDenseToVector3<T>(uint sourceIndex, dense2D<T> source, uint targetIndex, vector_fixed<T> target) where T : new()
	{
		target[targetIndex] = source.getAt(sourceIndex);
		target[targetIndex + 1] = source.getAt(sourceIndex + 1);
		target[targetIndex + 2] = source.getAt(sourceIndex + 2);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopyVector3<T>(uint sourceIndex, vector_fixed<T> source, uint targetIndex, vector_fixed<T> target) where T : new()
	{
		target[targetIndex] = source[sourceIndex];
		target[targetIndex + 1] = source[sourceIndex + 1];
		target[targetIndex + 2] = source[sourceIndex + 2];
	}

	public static void CopyVector3ToUints<T>(uint sourceIndex, vector_fixed<T> source, uint targetIndex, uint[] target) where T : new()
	{
		// The dynamic index makes each element read dynamic, so the conversion to uint is bound at
		// run time and fails there if T has no implicit conversion to uint.
		dynamic index = sourceIndex;
		target[targetIndex] = source[index];
		target[targetIndex + 1] = source[index + 1];
		target[targetIndex + 2] = source[index + 2];
	}

	public static void CopyVector3ToArray<V>(uint sourceIndex, vector_fixed<V> source, uint targetIndex, V[] target) where V : new()
	{
		target[targetIndex] = source[sourceIndex];
		target[targetIndex + 1] = source[sourceIndex + 1];
		target[targetIndex + 2] = source[sourceIndex + 2];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ApplyScalarToMatrix<T>(T scalar, matrix_fixed<T> source, matrix_fixed<T> target) where T : new()
	{
		// The source size sets the count, so the target must hold at least as many elements.
		ScaleMatrix<T>(scalar, source, target, source.size());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ApplyScalarToVector<T>(T scalar, vector_fixed<T> source, vector_fixed<T> target) where T : new()
	{
		ScaleVector<T>(scalar, source, target, source.size());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopySegmentToVector<T, V>(dense2D<T>.segment_type source, vector_fixed<V> target) where T : new() where V : new()
	{
		// The segment's own size sets the count, so the target vector must be at least that long.
		CopyDense2DSegmentToVector<T, V>(source, target, source.size());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopySegmentToDense1D<T, V>(dense2D<T>.segment_type source, dense1D<V> target) where T : new() where V : new()
	{
		CopyDense2DSegmentToDense1D<T, V>(source, target, source.size());
	}

	public static void CopyMatrixSegmentToVector<T, V>(matrix_fixed<T>.segment_type source, vector_fixed<V> target) where T : new() where V : new()
	{
		// The three-argument call binds to another overload of CopySegmentToVector, not to the
		// two-argument one above.
		CopySegmentToVector<T, V>(source, target, source.size());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopyVectorToVector<T, V>(vector_fixed<T> source, vector_fixed<V> target) where T : new() where V : new()
	{
		CopyVectorConverted<T, V>(source, target, source.size());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopySegment<T>(dense2D<T>.segment_type source, dense2D<T>.segment_type target) where T : new()
	{
		// Both copies start at their segment's begin(), and the source segment's size sets how
		// many elements are copied.
		CopyDense2DSegmentRange<T>(source.begin(), source, target.begin(), target, source.size());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopyDense1D<T>(dense1D<T> source, dense1D<T> target) where T : new()
	{
		// Passes the source's row count to the three-argument overload.
		CopyDense1D<T>(source, target, source.GetRowCount());
	}
}
