/*
 * Copies and scales short runs of entries between devDept.Meshing containers. The two copy methods
 * make a dynamic call to a static member of VectorMath through the C# runtime binder. Each caches
 * its CallSite in a nested generic static class, creating it on the first call for each type
 * instantiation. The scale methods multiply two or three consecutive entries by a factor, using
 * dynamic arithmetic so that T needs no operator constraint.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

internal static partial class VectorMath
{
	/// <summary>
	/// A generic static class keeps a separate static field for each closed type, so every T gets
	/// its own call site.
	/// </summary>
	private static class FixedVectorCopyCache<T> where T : new()
	{
		/// <summary>
		/// Delegate parameters: the site itself, the static receiver type, the dynamic value,
		/// source index, source, target index, target and a trailing count.
		/// </summary>
		public static CallSite<Action<CallSite, Type, object, uint, devDept.Meshing.vector_fixed<T>, uint, devDept.Meshing.vector_fixed<T>, uint>> CopySite;
	}

	/// <summary>
	/// Keyed on the T and V pair, one call site for each combination.
	/// </summary>
	private static class SegmentCopyCache<T, V> where T : new() where V : new()
	{
		public static CallSite<Action<CallSite, Type, object, uint, devDept.Meshing.dense1D<V>, uint, devDept.Meshing.dense2D<T>.segment_type, uint>> CopySite;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopyFixedVector<T>(object value, uint sourceIndex, devDept.Meshing.vector_fixed<T> source, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
	{
		// The site is bound only on the first call; later calls reuse it, and it caches binding
		// rules by the runtime types of its arguments.
		if (FixedVectorCopyCache<T>.CopySite == null)
		{
			// The first argument info marks typeof(VectorMath) as a static receiver, so a static
			// member is bound. The value argument carries no compile-time flag, so its runtime
			// type selects the overload. Any return value is discarded.
			FixedVectorCopyCache<T>.CopySite = CallSite<Action<CallSite, Type, object, uint, devDept.Meshing.vector_fixed<T>, uint, devDept.Meshing.vector_fixed<T>, uint>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100415746), null, typeof(VectorMath), 
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
				}));
		}
		// The full size() of source is passed as the count. If no member matches, the binder
		// throws RuntimeBinderException here.
		FixedVectorCopyCache<T>.CopySite.Target(FixedVectorCopyCache<T>.CopySite, typeof(VectorMath), value, sourceIndex, source, targetIndex, target, source.size());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopySegment<T, V>(object value, uint sourceIndex, devDept.Meshing.dense1D<V> source, uint targetIndex, devDept.Meshing.dense2D<T>.segment_type target) where T : new() where V : new()
	{
		if (SegmentCopyCache<T, V>.CopySite == null)
		{
			SegmentCopyCache<T, V>.CopySite = CallSite<Action<CallSite, Type, object, uint, devDept.Meshing.dense1D<V>, uint, devDept.Meshing.dense2D<T>.segment_type, uint>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100415765), null, typeof(VectorMath), 
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), 
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
				}));
		}
		// Here the trailing count is the row count of the one-dimensional source.
		SegmentCopyCache<T, V>.CopySite.Target(SegmentCopyCache<T, V>.CopySite, typeof(VectorMath), value, sourceIndex, source, targetIndex, target, source.GetRowCount());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ScaleMatrixPair<T>(T factor, uint sourceIndex, devDept.Meshing.matrix_fixed<T> source, uint targetIndex, devDept.Meshing.matrix_fixed<T> target) where T : new()
	{
		// Boxing to dynamic resolves the multiplication at runtime for T. A T without a matching
		// operator throws RuntimeBinderException when the multiplication is evaluated.
		dynamic value = factor;
		// Example: factor 2 with source entries 3 and 5 at sourceIndex gives target entries 6 and
		// 10 at targetIndex. In the default unchecked context, an index of uint.MaxValue plus 1u
		// wraps to 0.
		target[targetIndex] = value * source[sourceIndex];
		target[targetIndex + 1u] = value * source[sourceIndex + 1u];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ScaleVectorPair<T>(T factor, uint sourceIndex, devDept.Meshing.vector_fixed<T> source, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
	{
		dynamic value = factor;
		// Same as the matrix pair, through vector_fixed indexers.
		target[targetIndex] = value * source[sourceIndex];
		target[targetIndex + 1u] = value * source[sourceIndex + 1u];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ScaleMatrixTriple<T>(T factor, uint sourceIndex, devDept.Meshing.matrix_fixed<T> source, uint targetIndex, devDept.Meshing.matrix_fixed<T> target) where T : new()
	{
		dynamic value = factor;
		// Three consecutive entries, offsets 0 to 2 on both sides. Bounds are left to the
		// containers' indexers.
		target[targetIndex] = value * source[sourceIndex];
		target[targetIndex + 1u] = value * source[sourceIndex + 1u];
		target[targetIndex + 2u] = value * source[sourceIndex + 2u];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ScaleVectorTriple<T>(T factor, uint sourceIndex, devDept.Meshing.vector_fixed<T> source, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
	{
		dynamic value = factor;
		// With factor 0.5 and source entries 2, 4 and 6, target receives 1, 2 and 3.
		target[targetIndex] = value * source[sourceIndex];
		target[targetIndex + 1u] = value * source[sourceIndex + 1u];
		target[targetIndex + 2u] = value * source[sourceIndex + 2u];
	}

	/// <summary>
	/// As ScaleVectorTriple, with the three source entries read from dense storage at sourceIndex.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void ScaleDenseTriple<T>(T factor, uint sourceIndex, devDept.Meshing.dense2D<T> source, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
	{
		dynamic value = factor;
		// The source reads go through dense2D's single uint indexer, at sourceIndex and the two
		// positions after it.
		target[targetIndex] = value * source[sourceIndex];
		target[targetIndex + 1u] = value * source[sourceIndex + 1u];
		target[targetIndex + 2u] = value * source[sourceIndex + 2u];
	}
}
