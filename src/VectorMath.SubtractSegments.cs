internal static partial class VectorMath
{
	/// <summary>
	/// Writes the two-component difference source minus origin into target at targetIndex and
	/// targetIndex + 1, reading pairs from two segments. Because first and second are dynamic, each
	/// subtraction and its conversion back to T are resolved at run time. For example, if source
	/// holds 7 and 3 at sourceIndex, and origin holds 2 and 5 at originIndex, then target gets 5
	/// and -2. Indices are uint, so the caller must ensure that each index + 1 is still in range
	/// for its container.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public static void SubtractSegmentsIntoVector<T>(uint sourceIndex, devDept.Meshing.dense2D<T>.segment_type source, uint originIndex, devDept.Meshing.dense2D<T>.segment_type origin, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
	{
		// Both origin values are read before either write to target, so each difference uses the
		// origin values as they were on entry.
		dynamic first = origin.at_Index(originIndex);
		dynamic second = origin.at_Index(originIndex + 1u);
		target[targetIndex] = source.at_Index(sourceIndex) - first;
		target[targetIndex + 1u] = source.at_Index(sourceIndex + 1u) - second;
	}
	/// <summary>
	/// Computes the same two differences as the segment-to-vector method, but the target is a
	/// dense1D&lt;T&gt;. Each subtraction and each store goes through a call site that is cached
	/// per T in DenseVectorCache&lt;T&gt;. A site is built only the first time it is null and is
	/// reused on later calls.
	/// </summary>
	public static void SubtractSegmentsIntoDense1D<T>(uint sourceIndex, devDept.Meshing.dense2D<T>.segment_type source, uint originIndex, devDept.Meshing.dense2D<T>.segment_type origin, uint targetIndex, devDept.Meshing.dense1D<T> target) where T : new()
	{
		T first = origin.at_Index(originIndex);
		T second = origin.at_Index(originIndex + 1u);
		// Builds a site that invokes a member on the dense1D<T> target, with the uint index as an
		// argument and a dynamic value as the last argument. The call's result is discarded.
		if(VectorMath.DenseVectorCache<T>.DenseVectorSite2 == null)
		{
			VectorMath.DenseVectorCache<T>.DenseVectorSite2 = System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T>, uint, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100415568), null, typeof(VectorMath), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
			{
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null),
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null),
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
			}));
		}
		// The store delegate, its site, the target and the index are fetched before the
		// subtraction runs. This keeps the left-to-right order in which the arguments are
		// evaluated.
		System.Action<System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T>, uint, object> firstStore = VectorMath.DenseVectorCache<T>.DenseVectorSite2.Target;
		System.Runtime.CompilerServices.CallSite firstStoreSite = VectorMath.DenseVectorCache<T>.DenseVectorSite2;
		devDept.Meshing.dense1D<T> firstTarget = target;
		uint firstIndex = targetIndex;
		// Builds a Subtract site whose left operand is typed as T and whose right operand is
		// treated as dynamic. It produces the value that is handed to the store site.
		if(VectorMath.DenseVectorCache<T>.DenseVectorSite1 == null)
		{
			VectorMath.DenseVectorCache<T>.DenseVectorSite1 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Subtract, typeof(VectorMath), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
			{
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null),
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Stores source[sourceIndex] minus first at targetIndex, boxing the difference as object.
		firstStore(firstStoreSite, firstTarget, firstIndex, VectorMath.DenseVectorCache<T>.DenseVectorSite1.Target(VectorMath.DenseVectorCache<T>.DenseVectorSite1, source.at_Index(sourceIndex), first));
		// Repeats the store-and-subtract pattern for the second component, using a separate pair
		// of sites, Site4 and Site3.
		if(VectorMath.DenseVectorCache<T>.DenseVectorSite4 == null)
		{
			VectorMath.DenseVectorCache<T>.DenseVectorSite4 = System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T>, uint, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100415555), null, typeof(VectorMath), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
			{
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null),
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null),
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
			}));
		}
		System.Action<System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T>, uint, object> secondStore = VectorMath.DenseVectorCache<T>.DenseVectorSite4.Target;
		System.Runtime.CompilerServices.CallSite secondStoreSite = VectorMath.DenseVectorCache<T>.DenseVectorSite4;
		devDept.Meshing.dense1D<T> secondTarget = target;
		uint secondIndex = targetIndex + 1u;
		if(VectorMath.DenseVectorCache<T>.DenseVectorSite3 == null)
		{
			VectorMath.DenseVectorCache<T>.DenseVectorSite3 = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Subtract, typeof(VectorMath), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[]
			{
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null),
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Stores source[sourceIndex + 1] minus second at targetIndex + 1.
		secondStore(secondStoreSite, secondTarget, secondIndex, VectorMath.DenseVectorCache<T>.DenseVectorSite3.Target(VectorMath.DenseVectorCache<T>.DenseVectorSite3, source.at_Index(sourceIndex + 1u), second));
	}
	/// <summary>
	/// Has the same two-component pattern, but here the origin is a vector_fixed&lt;T&gt; that is
	/// read through its indexer, while the source is still a segment read with at_Index.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public static void SubtractVectorSegmentIntoVector<T>(uint sourceIndex, devDept.Meshing.dense2D<T>.segment_type source, uint originIndex, devDept.Meshing.vector_fixed<T> origin, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
	{
		dynamic first = origin[originIndex];
		dynamic second = origin[originIndex + 1u];
		target[targetIndex] = source.at_Index(sourceIndex) - first;
		target[targetIndex + 1u] = source.at_Index(sourceIndex + 1u) - second;
	}
	/// <summary>
	/// Here the source is a vector_fixed&lt;T&gt; and the origin is a dense2D&lt;T&gt;. The origin
	/// is read with a single uint index at originIndex and originIndex + 1.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public static void SubtractDenseRowsIntoVector<T>(uint sourceIndex, devDept.Meshing.vector_fixed<T> source, uint originIndex, devDept.Meshing.dense2D<T> origin, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
	{
		// As in the other variants, both origin values are captured before target is written.
		dynamic first = origin[originIndex];
		dynamic second = origin[originIndex + 1u];
		target[targetIndex] = source[sourceIndex] - first;
		target[targetIndex + 1u] = source[sourceIndex + 1u] - second;
	}
	/// <summary>
	/// Here the source is a vector_fixed&lt;T&gt; and the origin segment is read through its
	/// indexer rather than at_Index. The differences land at targetIndex and targetIndex + 1.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public static void SubtractVectorSegmentsIntoVector<T>(uint sourceIndex, devDept.Meshing.vector_fixed<T> source, uint originIndex, devDept.Meshing.dense2D<T>.segment_type origin, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
	{
		dynamic first = origin[originIndex];
		dynamic second = origin[originIndex + 1u];
		target[targetIndex] = source[sourceIndex] - first;
		target[targetIndex + 1u] = source[sourceIndex + 1u] - second;
	}
	/// <summary>
	/// Both source and origin are dense2D&lt;T&gt; matrices read through getAt with one uint index
	/// each. The two differences are written into the fixed vector target.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public static void SubtractDenseGetAtIntoVector<T>(uint sourceIndex, devDept.Meshing.dense2D<T> source, uint originIndex, devDept.Meshing.dense2D<T> origin, uint targetIndex, devDept.Meshing.vector_fixed<T> target) where T : new()
	{
		dynamic first = origin.getAt(originIndex);
		dynamic second = origin.getAt(originIndex + 1u);
		target[targetIndex] = source.getAt(sourceIndex) - first;
		target[targetIndex + 1u] = source.getAt(sourceIndex + 1u) - second;
	}

	/// <summary>
	/// Because this class is generic and static, each element type T gets its own four call sites.
	/// Those sites persist for the life of the process and are shared by every call to
	/// SubtractSegmentsIntoDense1D with that T.
	/// </summary>
	private static class DenseVectorCache<T> where T : new()
	{
		/// <summary>
		/// This site performs the store into target for the first component, at targetIndex.
		/// </summary>
		public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T>, uint, object>> DenseVectorSite2;
		/// <summary>
		/// This site performs the subtraction for the first component: source at sourceIndex minus
		/// first.
		/// </summary>
		public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T, object, object>> DenseVectorSite1;
		/// <summary>
		/// This site performs the store into target for the second component, at targetIndex + 1.
		/// </summary>
		public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, devDept.Meshing.dense1D<T>, uint, object>> DenseVectorSite4;
		/// <summary>
		/// This site performs the subtraction for the second component: source at sourceIndex + 1
		/// minus second.
		/// </summary>
		public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, T, object, object>> DenseVectorSite3;
	}
}
