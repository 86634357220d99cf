/*
 * Index-based helpers for DynamicPredicates<V> and Edge<V> lists: range copy, in-place rotation
 * built on a pairwise swap, and a pass that swaps each element with one chosen by a counter
 * functor on a dynamically indexed container. Swaps and dynamic indexing go through runtime-binder
 * call sites that are built on first use and kept in nested static classes. Positions are uint or
 * int and become List indices through Convert.ToInt32, which throws OverflowException above
 * int.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal static class ListAlgorithms
{
	/// <summary>
	/// Copies c[begin..iEnd) into dest starting at dBegin and returns the slot after the last one
	/// written, so copies can be chained. For begin=2, iEnd=5, dBegin=0 it writes dest[0..2] and
	/// returns 3. Slots are assigned through the indexer rather than with Add, so dest must already
	/// hold them. An empty range returns dBegin unchanged.
	/// </summary>
	public static uint CopyRange<V>(uint begin, uint iEnd, List<DynamicPredicates<V>> c, uint dBegin, List<DynamicPredicates<V>> dest) where V : new()
	{
		for (uint num = begin; num < iEnd; num++)
		{
			dest[Convert.ToInt32(dBegin)] = c[Convert.ToInt32(num)];
			dBegin++;
		}
		return dBegin;
	}

	/// <summary>
	/// Same copy as CopyRange for Edge&lt;V&gt; lists, with the same return value and
	/// preconditions.
	/// </summary>
	public static uint CopyRangeItems<V>(uint begin, uint iEnd, List<Edge<V>> c, uint dBegin, List<Edge<V>> dest) where V : new()
	{
		for (uint num = begin; num < iEnd; num++)
		{
			dest[Convert.ToInt32(dBegin)] = c[Convert.ToInt32(num)];
			dBegin++;
		}
		return dBegin;
	}

	/// <summary>
	/// Rotates [f, l) in place so that the element at m comes first, by swapping while num walks
	/// past m and wraps back to m when it reaches l. For [a,b,c,d] with f=0, m=2, l=4: swapping 0
	/// and 2 gives [c,b,a,d], and swapping 1 and 3 gives [c,d,a,b]. num then reaches l and returns
	/// to 2, which equals f, so the loop stops. With f == m nothing moves. Otherwise m must be
	/// below l, because the first swap reads index m.
	/// </summary>
	public static void RotateRange<V>(uint f, uint m, uint l, List<DynamicPredicates<V>> c) where V : new()
	{
		uint num = m;
		while (f != num)
		{
			MoveItem(f, num, c);
			f++;
			num++;
			if (num == l)
			{
				num = m;
			}
			else if (f == m)
			{
				// The front part ran out before num reached l, so the part still to rotate begins
				// at num.
				m = num;
			}
		}
	}

	/// <summary>
	/// Same rotation as RotateRange for Edge&lt;V&gt; lists, with the swaps done by MoveNode.
	/// </summary>
	public static void RotateRangeItems<V>(uint f, uint m, uint l, List<Edge<V>> c) where V : new()
	{
		uint num = m;
		while (f != num)
		{
			MoveNode(f, num, c);
			f++;
			num++;
			if (num == l)
			{
				num = m;
			}
			else if (f == m)
			{
				m = num;
			}
		}
	}

	/// <summary>
	/// Swaps c[left] and c[right]. The old right value is held as object and converted back to
	/// DynamicPredicates&lt;V&gt; through a convert site cached per V.
	/// </summary>
	public static void MoveItem<V>(uint left, uint right, List<DynamicPredicates<V>> c) where V : new()
	{
		object obj = c[Convert.ToInt32(right)];
		c[Convert.ToInt32(right)] = c[Convert.ToInt32(left)];
		c[Convert.ToInt32(left)] = (ListAlgorithms.ItemCallSiteCache<V>.convertSite ?? (ListAlgorithms.ItemCallSiteCache<V>.convertSite = CallSite<Func<CallSite, object, DynamicPredicates<V>>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(DynamicPredicates<V>), typeof(ListAlgorithms))))).Target(ListAlgorithms.ItemCallSiteCache<V>.convertSite, obj);
	}

	public static void MoveNode<V>(uint left, uint right, List<Edge<V>> c) where V : new()
	{
		object obj = c[Convert.ToInt32(right)];
		c[Convert.ToInt32(right)] = c[Convert.ToInt32(left)];
		c[Convert.ToInt32(left)] = (ListAlgorithms.NodeCallSiteCache<V>.convertNodeSite ?? (ListAlgorithms.NodeCallSiteCache<V>.convertNodeSite = CallSite<Func<CallSite, object, Edge<V>>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(Edge<V>), typeof(ListAlgorithms))))).Target(ListAlgorithms.NodeCallSiteCache<V>.convertNodeSite, obj);
	}

	/// <summary>
	/// For each i from left+1 to right-1, swaps c[i] with c[left + f(k)], where k counts the
	/// positions up to and including i (k is 2 at the first step). For left=0, right=3: c[1] swaps
	/// with c[f(2)], then c[2] with c[f(3)]. If f(k) is below k, every swap stays within [left, i].
	/// </summary>
	public static void SortByKey(int left, int right, object c, UnsignedCounter f)
	{
		int num = left;
		int num2 = right;
		// Ranges with fewer than two elements, including right below left, are left unchanged.
		if (num2 - num < 2)
		{
			return;
		}
		int i = num;
		uint num3 = 2u;
		while ((i = i + 1) != num2)
		{
			int num4 = Convert.ToInt32(f.functorMethod(num3));
			// c[i] is read first so that it can be stored at left + num4 after that slot's value
			// has moved to i.
			object obj = (ListAlgorithms.IndexCallSites.GetAt ?? (ListAlgorithms.IndexCallSites.GetAt = CallSite<Func<CallSite, object, int, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(ListAlgorithms), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			})))).Target(ListAlgorithms.IndexCallSites.GetAt, c, i);
			int num5 = i;
			(ListAlgorithms.IndexCallSites.SetAt ?? (ListAlgorithms.IndexCallSites.SetAt = CallSite<Func<CallSite, object, int, object, object>>.Create(Binder.SetIndex(CSharpBinderFlags.None, typeof(ListAlgorithms), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			})))).Target(ListAlgorithms.IndexCallSites.SetAt, c, num5, (ListAlgorithms.IndexCallSites.GetOther ?? (ListAlgorithms.IndexCallSites.GetOther = CallSite<Func<CallSite, object, int, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(ListAlgorithms), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			})))).Target(ListAlgorithms.IndexCallSites.GetOther, c, num + num4));
			(ListAlgorithms.IndexCallSites.SetNext ?? (ListAlgorithms.IndexCallSites.SetNext = CallSite<Func<CallSite, object, int, object, object>>.Create(Binder.SetIndex(CSharpBinderFlags.None, typeof(ListAlgorithms), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			})))).Target(ListAlgorithms.IndexCallSites.SetNext, c, num + num4, obj);
			num3++;
		}
	}

	/// <summary>
	/// The convert site's delegate type depends on the type argument, so each V gets its own cached
	/// site.
	/// </summary>
	private static class ItemCallSiteCache<T0> where T0 : new()
	{
		public static CallSite<Func<CallSite, object, DynamicPredicates<T0>>> convertSite;
	}

	private static class NodeCallSiteCache<T0> where T0 : new()
	{
		public static CallSite<Func<CallSite, object, Edge<T0>>> convertNodeSite;
	}

	private static class IndexCallSites
	{
		public static CallSite<Func<CallSite, object, int, object>> GetAt;

		public static CallSite<Func<CallSite, object, int, object>> GetOther;

		public static CallSite<Func<CallSite, object, int, object, object>> SetAt;

		public static CallSite<Func<CallSite, object, int, object, object>> SetNext;
	}
}
