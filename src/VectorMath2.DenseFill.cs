/*
 * Divides or fills runs of vector elements, writing each element back through a dynamically bound
 * member call on the target vector. InvokeElementMember caches one call site per element type and
 * member name, and the divide and fill loops route every write through it. Division uses a
 * four-element unrolled loop, then handles the 1 to 3 leftover elements. The last three fill
 * methods pass a start position and element count to Scale helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

static internal partial class VectorMath2
{
	/// <summary>
	/// Being a static generic class, it holds one dictionary per element type T.
	/// </summary>
	private static class ElementMemberSites<T> where T : new()
	{
		internal static readonly ConcurrentDictionary<string, CallSite<Action<CallSite, dense1D<T>, uint, object>>> Sites = new ConcurrentDictionary<string, CallSite<Action<CallSite, dense1D<T>, uint, object>>>();
	}

	private static void InvokeElementMember<T>(string memberName, dense1D<T> target, uint index, object value) where T : new()
	{
		// Binds each member name once and reuses the site on later calls. The vector and index
		// bind by compile-time type; the value binds by its runtime type.
		CallSite<Action<CallSite, dense1D<T>, uint, object>> site = ElementMemberSites<T>.Sites.GetOrAdd(memberName, name => CallSite<Action<CallSite, dense1D<T>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, name, null, typeof(VectorMath2), new CSharpArgumentInfo[]
		{
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
		})));
		site.Target(site, target, index, value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void DivideThreeElements<T>(T a, uint i, dense1D<T> j) where T : new()
	{
		// The quotient is computed dynamically, so the runtime types of element and divisor choose
		// the division operator.
		InvokeElementMember(BinderNames.itd(-100418875), j, i, (object)((dynamic)j.getAt(i) / a));
		InvokeElementMember(BinderNames.itd(-100419278), j, i + 1u, (object)((dynamic)j.getAt(i + 1u) / a));
		InvokeElementMember(BinderNames.itd(-100419265), j, i + 2u, (object)((dynamic)j.getAt(i + 2u) / a));
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void DivideElementsBlocked<T>(T a, uint i, dense1D<T> j, uint m) where T : new()
	{
		if (m >= 4u)
		{
			// For m = 11: num = 2 blocks cover 8 elements, m becomes 3, and DivideThreeElements
			// handles the last three from i + 8.
			uint num = m >> 2;
			m &= 3u;
			for (uint num2 = 0u; num2 < num; num2++)
			{
				InvokeElementMember(BinderNames.itd(-100419292), j, i, (object)((dynamic)j.getAt(i) / a));
				InvokeElementMember(BinderNames.itd(-100419311), j, i + 1u, (object)((dynamic)j.getAt(i + 1u) / a));
				InvokeElementMember(BinderNames.itd(-100419298), j, i + 2u, (object)((dynamic)j.getAt(i + 2u) / a));
				InvokeElementMember(BinderNames.itd(-100419317), j, i + 3u, (object)((dynamic)j.getAt(i + 3u) / a));
				i += 4u;
			}
		}
		// A remainder of 0 writes nothing more, so m = 0 leaves the vector untouched.
		if (m == 1)
		{
			InvokeElementMember(BinderNames.itd(-100419216), j, i, (object)((dynamic)j.getAt(i) / a));
		}
		else if (m == 2)
		{
			DivideScalarToPair(a, i, j);
		}
		else if (m == 3)
		{
			DivideThreeElements(a, i, j);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void FillDense1D<T, V>(T a, dense1D<V> i) where T : new() where V : new()
	{
		FillDenseRange(a, 0u, i, i.GetRowCount());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void FillVector<T, V>(T a, vector_fixed<V> i) where T : new() where V : new()
	{
		FillVectorRange(a, i, i.size());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void FillDenseRange<T, V>(T a, uint i, dense1D<V> j, uint m) where T : new() where V : new()
	{
		for (uint num = 0u; num < m; num++)
		{
			// Writes a to positions i through i + m - 1; m = 0 writes nothing.
			InvokeElementMember(BinderNames.itd(-100419203), j, i, a);
			i++;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void FillVectorRange<T, V>(T a, vector_fixed<V> i, uint j) where T : new() where V : new()
	{
		for (uint k = 0u; k < j; k++)
		{
			// The dynamic conversion of a to V is resolved at runtime and throws if no conversion
			// exists.
			i[k] = (dynamic)a;
		}
	}

	public static void FillSegment<T>(T a, dense2D<T>.segment_type i) where T : new()
	{
		ScaleSegment(a, i.begin(), i, i.size());
	}

	public static void FillDense1DFromBegin<T>(T a, dense1D<T> i) where T : new()
	{
		ScaleDenseRange(a, i.begin(), i, i.GetRowCount());
	}

	public static void FillVectorFromZero<T>(T a, vector_fixed<T> i) where T : new()
	{
		ScaleFixedRange(a, 0u, i, i.size());
	}
}
