/*
 * A growable array of T that widens itself when a write lands past its end, and sorts ranges with
 * one of three comparers. One array holds the data, and its length serves as both size and
 * capacity. insert, assign and reserve grow it through __grow before writing, so every growing
 * path uses the same sizing rule. Sorting uses a dynamic operator comparison for value types and a
 * member-lookup comparison for class types. The predicate form instead asks a caller object for
 * keys by index. The comparers bind member reads and calls at run time through call sites cached
 * in static fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace devDept.Meshing
{
	public class vector_num<T> where T : new()
	{
		private T[] items;

		private int blockSize = 8;

		public vector_num()
		{
			items = new T[0];
		}

		/// <summary>
		/// Starting from an empty array, __grow(n, 0, 1) yields max(2, n), so new vector_num(1)
		/// ends up with size 2.
		/// </summary>
		public vector_num(uint n)
		{
			items = new T[0];
			if (n > 0u)
			{
				__grow(n, 0u, 1u);
			}
		}

		public vector_num(uint n, T init)
		{
			items = new T[0];
			if (n > 0u)
			{
				__grow(n, 0u, 1u);
			}
			for (int i = 0; i < n; i++)
			{
				items[i] = init;
			}
		}

		/// <summary>
		/// When pos is past the end, the array grows to at least pos+1 at rate 2. For example,
		/// length 5 and pos 7 give max(2, 10, 8) = 10.
		/// </summary>
		public void insert(uint pos, T data)
		{
			bool flag = items.Length > pos;
			if (!flag)
			{
				flag = __grow(pos + 1u, pos, 2u);
			}
			if (flag)
			{
				items[pos] = data;
			}
		}

		/// <summary>
		/// Never grows; an index at or beyond size() throws IndexOutOfRangeException.
		/// </summary>
		public T this[uint i]
		{
			get
			{
				return items[i];
			}
			set
			{
				items[i] = value;
			}
		}

		public uint capacity()
		{
			return (uint)items.Length;
		}

		/// <summary>
		/// Counts every slot of the array, including default(T) slots added by growth but never
		/// written.
		/// </summary>
		public uint size()
		{
			return (uint)items.Length;
		}

		public bool overlaps(uint p0, uint p1)
		{
			return false;
		}

		public bool overlaps(uint i, uint p, uint sz)
		{
			return false;
		}

		/// <summary>
		/// Grows only when n exceeds the current length, then returns the length after any growth.
		/// </summary>
		public uint reserve(uint n, uint recopy_upto, uint growth_rate)
		{
			if (items.Length < n)
			{
				__grow(n, recopy_upto, growth_rate);
			}
			return (uint)items.Length;
		}

		public bool assign(uint i, T v)
		{
			bool flag = items.Length > i;
			if (!flag)
			{
				flag = __grow(i + 1u, i, 2u);
			}
			if (flag)
			{
				items[i] = v;
			}
			return flag;
		}

		/// <summary>
		/// Needs both i and i+1 in range, so it grows to at least i+2.
		/// </summary>
		public bool assign(uint i, T v0, T v1)
		{
			bool flag = items.Length > i + 1;
			if (!flag)
			{
				flag = __grow(i + 2u, i, 2u);
			}
			if (flag)
			{
				items[i] = v0;
				items[i + 1u] = v1;
			}
			return flag;
		}

		public bool assign(uint i, T v0, T v1, T v2)
		{
			bool flag = items.Length > i + 2;
			if (!flag)
			{
				flag = __grow(i + 3u, i, 2u);
			}
			items[i] = v0;
			items[i + 1u] = v1;
			items[i + 2u] = v2;
			return flag;
		}

		public bool assign(uint i, T v0, T v1, T v2, T v3)
		{
			bool flag = items.Length > i + 3;
			if (!flag)
			{
				flag = __grow(i + 4u, i, 2u);
			}
			if (flag)
			{
				items[i] = v0;
				items[i + 1u] = v1;
				items[i + 2u] = v2;
				items[i + 3u] = v3;
			}
			return flag;
		}

		/// <summary>
		/// The new length is the largest of 2, growth_rate times the current length, and n. For
		/// example, length 3, rate 2 and n 4 give 6. Array.Resize keeps existing elements and fills
		/// new slots with default(T).
		/// </summary>
		public bool __grow(uint n, uint recopy_upto, uint growth_rate)
		{
			uint newSize = Math.Max(Math.Max(2u, growth_rate * (uint)items.Length), n);
			Array.Resize(ref items, (int)newSize);
			return true;
		}

		/// <summary>
		/// Picks the comparer by whether T is a reference type. Convert.ToInt32 throws
		/// OverflowException for start or count above int.MaxValue.
		/// </summary>
		public void sort(uint start, uint count)
		{
			if (typeof(T).IsClass)
			{
				Array.Sort(items, Convert.ToInt32(start), Convert.ToInt32(count), new ClassComparer());
			}
			else
			{
				Array.Sort(items, Convert.ToInt32(start), Convert.ToInt32(count), new ValueComparer());
			}
		}

		public void sort(uint start, uint count, object pred)
		{
			dynamic pred3 = pred;
			Array.Sort(items, Convert.ToInt32(start), Convert.ToInt32(count), new PredicateComparer(pred3));
		}

		public void sort(uint start, uint count, List<T> container)
		{
			Array.Sort(items, Convert.ToInt32(start), Convert.ToInt32(count), new ClassComparer());
		}

		internal sealed class ValueComparer : IComparer<T>
		{
			public ValueComparer()
			{
			}

			public int NoOpCompareValue(ValueComparer other)
			{
				return 0;
			}

			/// <summary>
			/// The == and &gt; operators are resolved at run time, so a T without them throws
			/// RuntimeBinderException here.
			/// </summary>
			int IComparer<T>.Compare(T a, T b)
			{
				dynamic left = a;
				if (left == b)
				{
					return 0;
				}
				if (left > b)
				{
					return 1;
				}
				return -1;
			}
		}

		internal sealed class ClassComparer : IComparer<T>
		{
			private const int OwnerName = -100419527;

			private const int PrimaryName = -100419123;

			private const int SecondaryName = -100419547;

			private static CallSite<Func<CallSite, object, object>> ownerSite;

			private static CallSite<Func<CallSite, object, object>> primarySite;

			private static CallSite<Func<CallSite, object, object>> secondarySite;

			public ClassComparer()
			{
			}

			public int NoOpCompareClass(ClassComparer other)
			{
				return 0;
			}

			/// <summary>
			/// Builds the get-member call site on first use and stores it in the referenced static
			/// field, so each member name binds only once.
			/// </summary>
			private static dynamic Read(ref CallSite<Func<CallSite, object, object>> site, int nameKey, object target)
			{
				if (site == null)
				{
					site = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, BinderNames.itd(nameKey), typeof(ClassComparer), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
				}
				return site.Target(site, target);
			}

			/// <summary>
			/// Reads an owner member from each element and orders by its primary key, using the
			/// secondary key only when neither primary is less. Returns -1 only when the left
			/// element orders strictly first; otherwise it returns 1.
			/// </summary>
			int IComparer<T>.Compare(T a, T b)
			{
				object leftOwner = Read(ref ownerSite, OwnerName, a);
				object rightOwner = Read(ref ownerSite, OwnerName, b);
				dynamic leftKey = Read(ref primarySite, PrimaryName, leftOwner);
				dynamic rightKey = Read(ref primarySite, PrimaryName, rightOwner);
				if (leftKey < rightKey || (!(rightKey < leftKey) && Read(ref secondarySite, SecondaryName, leftOwner) < Read(ref secondarySite, SecondaryName, rightOwner)))
				{
					return -1;
				}
				return 1;
			}
		}

		internal sealed class PredicateComparer : IComparer<T>
		{
			private const int KeyName = -100405085;

			private static CallSite<Func<CallSite, object, uint, object>> keySite;

			public object Predicate;

			public PredicateComparer(object predicate)
			{
				Predicate = predicate;
			}

			public int NoOpCompareDelegate(PredicateComparer other)
			{
				return 0;
			}

			/// <summary>
			/// Calls a method on Predicate with the index as its argument, caching the invoke call
			/// site on first use.
			/// </summary>
			private dynamic Key(uint index)
			{
				if (keySite == null)
				{
					keySite = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(KeyName), null, typeof(PredicateComparer), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
				}
				return keySite.Target(keySite, Predicate, index);
			}

			/// <summary>
			/// Equal keys are ordered by index, so two distinct indices never compare as equal.
			/// </summary>
			private bool Less(uint a, uint b)
			{
				dynamic first = Key(a);
				return first < Key(b) || (first == Key(b) && a < b);
			}

			/// <summary>
			/// The elements go to Less as dynamic values, so each T must convert to a uint index at
			/// run time.
			/// </summary>
			int IComparer<T>.Compare(T a, T b)
			{
				dynamic left = a;
				dynamic right = b;
				if (Less(left, right))
				{
					return -1;
				}
				return 1;
			}
		}
	}
}
