/*
 * Copies and accumulates elements between the meshing library's fixed vectors, dense 1D and 2D
 * containers, their segments and plain arrays, converting element types at run time through
 * dynamic. Each copy loop walks a count of elements, either from index 0 on both sides or from
 * separate start offsets that advance together. Where the destination is written through a dynamic
 * member call, the call site is created on first use and kept in a nested static class closed over
 * the method's type arguments, so each type pairing builds its site once and later calls reuse it.
 * The two pair helpers update two adjacent elements with a scaled sum.
 */
using System.Runtime.CompilerServices;
using System;
using System.IO;
using System.Numerics;
using Microsoft.CSharp.RuntimeBinder;

internal static partial class VectorMath
{
	/// <summary>
	/// Copies the first j elements of a into i by index, boxing each element and passing it, with
	/// the index, to a cached dynamic member call on i; with j equal to 0 nothing is read or
	/// written.
	/// </summary>
	public static void CopyVectorToDense2D<T,V>(devDept.Meshing.vector_fixed<T> a,devDept.Meshing.dense2D<V> i,uint j)
	where T:new()
	where V:new()
	{
		for (uint m = ((uint) (0)); m < j; m++)
		{
			object n = a[(uint) (m)];
			// The site is built lazily on the first call for this T, V pair; the argument flags
			// bind the container and index by their compile-time types and only the boxed value by
			// its runtime type.
			if (VectorMath.Dense2DSetSites<T, V>.SetSite == null)
			{
				VectorMath.Dense2DSetSites<T, V>.SetSite = CallSite<Action<CallSite, devDept.Meshing.dense2D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.GetName(-100417417), null, typeof(VectorMath), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
			}
			{
				VectorMath.Dense2DSetSites<T, V>.SetSite.Target(VectorMath.Dense2DSetSites<T, V>.SetSite, i, m, n);
			}
		}
	}
	
	/// <summary>
	/// Each element passes through dynamic so the assignment into i resolves the conversion from T
	/// to V at run time; a value with no conversion to V makes the runtime binder throw.
	/// </summary>
	public static void CopySegmentToVector<T,V>(devDept.Meshing.matrix_fixed<T>.segment_type a,devDept.Meshing.vector_fixed<V> i,uint j)
	where T:new()
	where V:new()
	{
		for (uint m = ((uint) (0)); m < j; m++)
		{
			i[(uint) (m)] = (dynamic)a[(uint) (m)];
		}
	}
	
	/// <summary>
	/// Same dynamic-conversion copy as above, from a dense2D segment into a fixed vector, for
	/// indices 0 to j - 1.
	/// </summary>
	public static void CopyDense2DSegmentToVector<T,V>(devDept.Meshing.dense2D<T>.segment_type a,devDept.Meshing.vector_fixed<V> i,uint j)
	where T:new()
	where V:new()
	{
		for (uint m = ((uint) (0)); m < j; m++)
		{
			i[(uint) (m)] = (dynamic)a[(uint) (m)];
		}
	}
	
	/// <summary>
	/// Writes through the site held in Dense1DSetSites, which is keyed on both T and V although the
	/// site's type depends only on V.
	/// </summary>
	public static void CopyDense2DSegmentToDense1D<T,V>(devDept.Meshing.dense2D<T>.segment_type a,devDept.Meshing.dense1D<V> i,uint j)
	where T:new()
	where V:new()
	{
		for (uint m = ((uint) (0)); m < j; m++)
		{
			object n = a[(uint) (m)];
			if (VectorMath.Dense1DSetSites<T, V>.SetSite == null)
			{
				VectorMath.Dense1DSetSites<T, V>.SetSite = CallSite<Action<CallSite, devDept.Meshing.dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.GetName(-100417412), null, typeof(VectorMath), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
			}
			{
				VectorMath.Dense1DSetSites<T, V>.SetSite.Target(VectorMath.Dense1DSetSites<T, V>.SetSite, i, m, n);
			}
		}
	}

    /// <summary>
    /// Both offsets advance in step, so with a = 2, j = 5 and n = 3 it writes m[5], m[6], m[7] from
    /// i[2], i[3], i[4].
    /// </summary>
    public static void CopyVectorRangeConverted<T, V>(uint a, devDept.Meshing.vector_fixed<T> i, uint j, devDept.Meshing.vector_fixed<V> m, uint n)
    where T : new()
    where V : new()
    {
        for (uint p = ((uint) (0)); p < n; p++)
        {
            m[(uint) (j)] = (dynamic)i[(uint) (a)];
            a++;
            j++;
        }
    }
	
	/// <summary>
	/// Converts indices 0 to j - 1 of a into i through dynamic, as in CopySegmentToVector.
	/// </summary>
	public static void CopyVectorConverted<T,V>(devDept.Meshing.vector_fixed<T> a,devDept.Meshing.vector_fixed<V> i,uint j)
	where T:new()
	where V:new()
	{
		for (uint m = ((uint) (0)); m < j; m++)
		{
			i[(uint) (m)] = (dynamic)a[(uint) (m)];
		}
	}

    /// <summary>
    /// Inserts n elements of i, read from offset a onward, into m at offset j onward, one per step.
    /// When i.shift() returns 0 the element is read with getAt, otherwise with the indexer; both
    /// get the same offset a.
    /// </summary>
    public static void CopyDense2DRange<V>(uint a, devDept.Meshing.dense2D<V> i, uint j, devDept.Meshing.dense2D<V> m, uint n)
    where V : new()
    {
        for (uint p = ((uint) (0)); p < n; p++)
        {
            if ((i.shift()) == (uint) (0))
            {
                m.insert(j, i.getAt(a));
            }
            else
            {
                m.insert(j, i[(uint) (a)]);
            }

            a++;
            j++;
        }
    }
	
	/// <summary>
	/// Each double is boxed and handed to a cached dynamic call on m, so its match to T is settled
	/// at run time; a is cast to int to index the array.
	/// </summary>
	public static void CopyDoublesToDense1D<T>(uint a,double[] i,uint j,devDept.Meshing.dense1D<T> m,uint n)
	where T:new()
	{
		for (uint p = ((uint) (0)); p < n; p++)
		{
			object s = i[(int)((uint) (a))];
			if (VectorMath.Dense1DStoreSites<T>.IndexSetCall == null)
			{
				VectorMath.Dense1DStoreSites<T>.IndexSetCall = CallSite<Action<CallSite, devDept.Meshing.dense1D<T>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.GetName(-100417431), null, typeof(VectorMath), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
			}
			{
				VectorMath.Dense1DStoreSites<T>.IndexSetCall.Target(VectorMath.Dense1DStoreSites<T>.IndexSetCall, m, j, s);
			}

			a++;
			j++;
		}
	}

    /// <summary>
    /// Reads n elements of i with getAt from offset a and assigns them, converted through dynamic,
    /// into m from offset j.
    /// </summary>
    public static void CopyDense1DToVector<T, V>(uint a, devDept.Meshing.dense1D<V> i, uint j, devDept.Meshing.vector_fixed<T> m, uint n)
    where T : new()
    where V : new()
    {
        for (uint p = ((uint) (0)); p < n; p++)
        {
            m[(uint) (j)] = (dynamic)i.getAt(a);
            a++;
            j++;
        }
    }

    /// <summary>
    /// Copies n elements of i from offset a into the array m from offset j, converting each to V
    /// through dynamic; j is cast to int for the array index.
    /// </summary>
    public static void CopyVectorToArray<V>(uint a, devDept.Meshing.vector_fixed<V> i, uint j, V[] m, uint n)
    where V : new()
    {
        for (uint p = ((uint) (0)); p < n; p++)
        {
            m[(int)((uint) (j))] = (dynamic)i[(uint) (a)];
            a++;
            j++;
        }
    }

    /// <summary>
    /// Reads each element with at_Index from offset a and writes it into m at offset j through the
    /// site in Dense2DSegmentStoreSites.
    /// </summary>
    public static void CopyDense2DSegmentRange<T>(uint a, devDept.Meshing.dense2D<T>.segment_type i, uint j, devDept.Meshing.dense2D<T>.segment_type m,
        uint n)
    where T : new()
    {
        for (uint p = ((uint) (0)); p < n; p++)
        {
            object s = i.at_Index(a);
            if (VectorMath.Dense2DSegmentStoreSites<T>.SegmentAssignSite == null)
            {
                VectorMath.Dense2DSegmentStoreSites<T>.SegmentAssignSite = CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.GetName(-100417450), null, typeof(VectorMath), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            }
            {
                VectorMath.Dense2DSegmentStoreSites<T>.SegmentAssignSite.Target(VectorMath.Dense2DSegmentStoreSites<T>.SegmentAssignSite, m, j, s);
            }

            a++;
            j++;
        }
    }
	
	/// <summary>
	/// Inlined wrapper that adds every element of a into i, from index 0 of both vectors, by
	/// passing a.size() as the count to AddBlock; i must hold at least that many elements.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopyAllElements<T>(devDept.Meshing.vector_fixed<T> a,devDept.Meshing.vector_fixed<T> i)
	where T:new()
	{
		VectorMath.AddBlock(0u,a,0u,i,0u,i,(uint)a.size());
	}
	
	/// <summary>
	/// Adds a times j[i] to n[m] and a times j[i + 1] to n[m + 1]; a is an object, so the multiply
	/// and add bind at run time. With a = 2, j[i] = 3 and n[m] = 1, n[m] becomes 7.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void AddScaledPair<T>(object a,uint i,devDept.Meshing.vector_fixed<T> j,uint m,devDept.Meshing.vector_fixed<T> n)
	where T:new()
	{
		n[(uint)m] = n[(uint)m] + (dynamic)a * j[(uint)i];
		n[(uint)m + 1] = n[(uint)m + 1] + (dynamic)a * j[(uint)i + 1];
	}
	
	/// <summary>
	/// Same two-element update as AddScaledPair, reading j with getAt and the segment with
	/// at_Index, then storing each new value through its own cached site; each sum is formed just
	/// before its store, so n[m] is written before n[m + 1] is read.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void AddScaledSegmentPair<T>(object a,uint i,devDept.Meshing.dense1D<T> j,uint m,devDept.Meshing.dense2D<T>.segment_type n)
	where T:new()
	{
		if (VectorMath.Dense2DSegmentSumSites<T>.SetDenseElement_1 == null)
		{
			VectorMath.Dense2DSegmentSumSites<T>.SetDenseElement_1 = CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.GetName(-100417469), null, typeof(VectorMath), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
		}
		VectorMath.Dense2DSegmentSumSites<T>.SetDenseElement_1.Target(VectorMath.Dense2DSegmentSumSites<T>.SetDenseElement_1, n, m, (object)(n.at_Index(m) + (dynamic)a * j.getAt(i)));
		if (VectorMath.Dense2DSegmentSumSites<T>.SetDenseElement_2 == null)
		{
			VectorMath.Dense2DSegmentSumSites<T>.SetDenseElement_2 = CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.GetName(-100417464), null, typeof(VectorMath), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
		}
		VectorMath.Dense2DSegmentSumSites<T>.SetDenseElement_2.Target(VectorMath.Dense2DSegmentSumSites<T>.SetDenseElement_2, n, m + 1, (object)(n.at_Index(m + 1) + (dynamic)a * j.getAt(i + 1)));
	}

	/// <summary>
	/// Holds the dense2D store site for CopyVectorToDense2D, one field per closed T, V pairing.
	/// </summary>
	private static class Dense2DSetSites<T, V> where T : new() where V : new()
	{
		public static CallSite<Action<CallSite, devDept.Meshing.dense2D<V>, uint, object>> SetSite;
	}

	/// <summary>
	/// Two fields so the writes at m and m + 1 in AddScaledSegmentPair each keep their own cached
	/// binding.
	/// </summary>
	private static class Dense2DSegmentSumSites<T> where T : new()
	{
		public static CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>> SetDenseElement_1;
		public static CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>> SetDenseElement_2;
	}

	/// <summary>
	/// Holds the segment store site for CopyDense2DSegmentRange, one per element type T.
	/// </summary>
	private static class Dense2DSegmentStoreSites<T> where T : new()
	{
		public static CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>> SegmentAssignSite;
	}

	/// <summary>
	/// Holds the dense1D store site for CopyDoublesToDense1D, one per element type T.
	/// </summary>
	private static class Dense1DStoreSites<T> where T : new()
	{
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T>, uint, object>> IndexSetCall;
	}

	/// <summary>
	/// Holds the dense1D store site for CopyDense2DSegmentToDense1D, one per closed T, V pairing.
	/// </summary>
	private static class Dense1DSetSites<T, V> where T : new() where V : new()
	{
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<V>, uint, object>> SetSite;
	}
}
