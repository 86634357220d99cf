/*
 * Tests and gathers node entries by running their values through C# runtime-binder call sites,
 * because the values read from _store, _data, cells and mask come back as object and are compared
 * or invoked dynamically. Most of the node tests read one entry, from _store at data_col(node),
 * from the store's functor or from a mask member, and compare it with 1 << Length or with 0.
 * AreChildrenUniform uses the same bound to choose between scanning a run of child entries and a
 * plain zero test. CollectVisibleCells walks a range of cell entries, keeps those inside a box and
 * accepted by the mask, and passes them to a result. Each call site sits in a static field of a
 * nested holder class, is created on first use and is reused after that, so each closed
 * BitColumnCursor<T0, T1> type binds its own sites.
 */
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

internal sealed partial class BitColumnCursor<T0, T1> where T0 : new() where T1 : new()
{
	/// <summary>
	/// Slots for a dynamic scan call that takes the cursor, two vector_fixed&lt;T0&gt; and two
	/// vector_fixed&lt;T1&gt; arguments, a uint and a dense1D&lt;T1&gt;, and for converting its
	/// result to uint.
	/// </summary>
	private static class LeafCallSites
	{
		public static CallSite<Func<CallSite, BitColumnCursor<T0, T1>, vector_fixed<T0>, vector_fixed<T0>, vector_fixed<T1>, vector_fixed<T1>, uint, dense1D<T1>, object, object>> scanSite;

		public static CallSite<Func<CallSite, object, uint>> indexSite;
	}

	/// <summary>
	/// Slots for dynamic conversions to uint and bool and for two calls that take the cursor with
	/// vector_fixed, double and uint arguments through the ArgumentInvoker and CloseCallback
	/// delegate shapes.
	/// </summary>
	private static class SolverCallSites
	{
		public static CallSite<Func<CallSite, object, uint>> uintConvertSite;

		public static CallSite<ArgumentInvoker<CallSite, BitColumnCursor<T0, T1>, vector_fixed<T0>, double, uint, vector_fixed<T1>, vector_fixed<T1>, vector_fixed<T1>, uint, uint, uint, object>> solveSite;

		public static CallSite<Func<CallSite, uint, object, object>> uintMemberSite;

		public static CallSite<Func<CallSite, object, bool>> boolConvertSite;

		public static CallSite<Func<CallSite, object, uint>> toUintSite;

		public static CallSite<Func<CallSite, System.Type, vector_fixed<T1>, object, object>> typeInvokeSite;

		public static CallSite<Func<CallSite, object, bool>> boolTestSite;

		public static CallSite<CloseCallback<CallSite, BitColumnCursor<T0, T1>, vector_fixed<T0>, double, uint, vector_fixed<T1>, vector_fixed<T1>, vector_fixed<T1>, uint, uint, uint, vector_fixed<T1>, uint, int, object>> runSite;
	}

	/// <summary>
	/// Slots for dynamic operations whose results convert to double or T1, for binary operations
	/// whose second operand is a T0, an object or an int, and for two sites whose first argument is
	/// a System.Type.
	/// </summary>
	private static class ComparisonCallSites
	{
		public static CallSite<Func<CallSite, object, T0, object>> genericSite;

		public static CallSite<Func<CallSite, object, object, object>> objectOpSite;

		public static CallSite<Func<CallSite, object, double>> doubleSite;

		public static CallSite<Func<CallSite, object, T1>> valueSite;

		public static CallSite<Func<CallSite, object, int, object>> intOpSite;

		public static CallSite<Func<CallSite, object, T1>> valueSiteB;

		public static CallSite<Func<CallSite, System.Type, object, object>> typedSite;

		public static CallSite<Func<CallSite, System.Type, object, object>> typedSiteB;

		public static CallSite<Func<CallSite, object, T1>> valueSiteC;
	}

	/// <summary>
	/// Slots for calls on a vector_fixed&lt;T0&gt; whose results are dropped, as the Action
	/// delegate shape shows.
	/// </summary>
	private static class DiscardedCallSites
	{
		public static CallSite<Action<CallSite, vector_fixed<T0>, object>> discardSiteFirst;

		public static CallSite<Action<CallSite, vector_fixed<T0>, object>> discardSiteSecond;
	}

	/// <summary>
	/// Walks cells from index up to, but not including, end. Each entry is converted to a uint
	/// column, and that column is passed to result when both the _data box test and the mask accept
	/// it. Returns the incoming count plus the number stored, so successive calls can add to one
	/// total. When index &gt;= end nothing is read and count comes back unchanged. Example: index
	/// 3, end 6 and count 10, with the entries at 3 and 5 passing, returns 12.
	/// </summary>
	private uint CollectVisibleCells(uint index, uint end, dense2D<T1> cells, uint level, vector_fixed<T0> boxMin, uint dimension, vector_fixed<T0> boxMax, uint count, dense1D<T1> result, object mask)
	{
		while (index < end)
		{
			object cell = cells.getAt(index);
			// Each site is bound only on its first use and kept in its static slot, so later
			// iterations and later calls skip binding.
			if (BitColumnCursor<T0, T1>.DenseElementSites.UIntDenseElement == null)
			{
				BitColumnCursor<T0, T1>.DenseElementSites.UIntDenseElement = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(BitColumnCursor<T0, T1>)));
			}
			// The entry must convert to uint at run time. A value the binder cannot convert throws
			// a RuntimeBinderException rather than being skipped.
			uint column = BitColumnCursor<T0, T1>.DenseElementSites.UIntDenseElement.Target(BitColumnCursor<T0, T1>.DenseElementSites.UIntDenseElement, cell);
			// Advancing here, before any test runs, moves the walk on by one for both kept and
			// rejected entries.
			index++;
			// The column is boxed once, and that same object goes to both the mask call and the
			// store into result.
			object boxedColumn = column;
			if (BitColumnCursor<T0, T1>.DenseElementSites.TestDenseElement == null)
			{
				BitColumnCursor<T0, T1>.DenseElementSites.TestDenseElement = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[1]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			Func<CallSite, object, bool> isTrue = BitColumnCursor<T0, T1>.DenseElementSites.TestDenseElement.Target;
			CallSite<Func<CallSite, object, bool>> isTrueSite = BitColumnCursor<T0, T1>.DenseElementSites.TestDenseElement;
			// The box test runs for every entry, but the mask is consulted only for entries inside
			// the box.
			bool inside = IsInsideDenseBox(_data.data_col(column), _data, boxMin, boxMax);
			object condition;
			// Follows the dynamic form of inside && mask-call. When inside is false the condition
			// is false and the mask member is never invoked, so the mask is only touched for
			// entries inside the box.
			if (inside)
			{
				if (BitColumnCursor<T0, T1>.DenseElementSites.BoolDenseOperation == null)
				{
					// BinaryOperationLogical marks this And as the logical && form. The bool is
					// passed with its compile-time type, while the mask result keeps its runtime
					// type.
					BitColumnCursor<T0, T1>.DenseElementSites.BoolDenseOperation = CallSite<Func<CallSite, bool, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical, ExpressionType.And, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<CallSite, bool, object, object> andOperation = BitColumnCursor<T0, T1>.DenseElementSites.BoolDenseOperation.Target;
				CallSite<Func<CallSite, bool, object, object>> andSite = BitColumnCursor<T0, T1>.DenseElementSites.BoolDenseOperation;
				bool insideValue = inside;
				if (BitColumnCursor<T0, T1>.DenseElementSites.ObjectDenseOperation == null)
				{
					// Invokes a member of mask, named by BinderNames.itd, with the boxed column.
					// Its result only has to satisfy the IsTrue test below.
					BitColumnCursor<T0, T1>.DenseElementSites.ObjectDenseOperation = CallSite<Func<CallSite, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414804), null, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				condition = andOperation(andSite, insideValue, BitColumnCursor<T0, T1>.DenseElementSites.ObjectDenseOperation.Target(BitColumnCursor<T0, T1>.DenseElementSites.ObjectDenseOperation, mask, boxedColumn));
			}
			else
			{
				condition = inside;
			}
			// IsTrue applies the runtime type's truth test, so the combined condition may be a
			// bool or a type that defines operator true.
			if (isTrue(isTrueSite, condition))
			{
				if (BitColumnCursor<T0, T1>.DenseElementSites.StoreDense1D == null)
				{
					// ResultDiscarded drops whatever the member of result returns; only passing it
					// the column matters here.
					BitColumnCursor<T0, T1>.DenseElementSites.StoreDense1D = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100415238), null, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				BitColumnCursor<T0, T1>.DenseElementSites.StoreDense1D.Target(BitColumnCursor<T0, T1>.DenseElementSites.StoreDense1D, result, boxedColumn);
				// count grows only for entries passed to result, so the returned total matches the
				// number of store calls made.
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Always sets childIndex to the node's data_col position, whatever the outcome, and returns
	/// true when the store entry there is below 1 &lt;&lt; Length. With Length 3 the bound is 8: an
	/// entry of 5 gives true, and 8 or more gives false. C# masks a uint shift count to its low
	/// five bits, so Length 32 gives a bound of 1.
	/// </summary>
	private bool IsLeaf(uint node, ref uint childIndex)
	{
		childIndex = _store.data_col(node);
		object value = _store.getAt(childIndex);
		if (BitColumnCursor<T0, T1>.UnsignedCompareSites.TestUnsignedCompare == null)
		{
			BitColumnCursor<T0, T1>.UnsignedCompareSites.TestUnsignedCompare = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(BitColumnCursor<T0, T1>)));
		}
		Func<CallSite, object, bool> toBool = BitColumnCursor<T0, T1>.UnsignedCompareSites.TestUnsignedCompare.Target;
		CallSite<Func<CallSite, object, bool>> toBoolSite = BitColumnCursor<T0, T1>.UnsignedCompareSites.TestUnsignedCompare;
		if (BitColumnCursor<T0, T1>.UnsignedCompareSites.UIntCompareValue == null)
		{
			BitColumnCursor<T0, T1>.UnsignedCompareSites.UIntCompareValue = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.LessThan, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}));
		}
		// The less-than result is converted to bool dynamically, so an entry type with no <
		// against uint fails at run time with a RuntimeBinderException.
		return toBool(toBoolSite, BitColumnCursor<T0, T1>.UnsignedCompareSites.UIntCompareValue.Target(BitColumnCursor<T0, T1>.UnsignedCompareSites.UIntCompareValue, value, 1u << Convert.ToInt32(Length)));
	}

	/// <summary>
	/// Reads entry 0 of the node through the store's functor and tests it against the same 1
	/// &lt;&lt; Length bound that IsLeaf uses.
	/// </summary>
	private bool IsMaskBelowLevel(uint node)
	{
		object value = _store.functorMethod(0u, node);
		if (BitColumnCursor<T0, T1>.IndexCompareSites.TestIndexCompare == null)
		{
			BitColumnCursor<T0, T1>.IndexCompareSites.TestIndexCompare = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(BitColumnCursor<T0, T1>)));
		}
		Func<CallSite, object, bool> toBool = BitColumnCursor<T0, T1>.IndexCompareSites.TestIndexCompare.Target;
		CallSite<Func<CallSite, object, bool>> toBoolSite = BitColumnCursor<T0, T1>.IndexCompareSites.TestIndexCompare;
		if (BitColumnCursor<T0, T1>.IndexCompareSites.UIntIndexCompare == null)
		{
			BitColumnCursor<T0, T1>.IndexCompareSites.UIntIndexCompare = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.LessThan, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}));
		}
		// As in IsLeaf, the comparison is converted to bool dynamically, and only that bool is
		// returned; no position is reported back to the caller.
		return toBool(toBoolSite, BitColumnCursor<T0, T1>.IndexCompareSites.UIntIndexCompare.Target(BitColumnCursor<T0, T1>.IndexCompareSites.UIntIndexCompare, value, 1u << Convert.ToInt32(Length)));
	}

	/// <summary>
	/// Invokes a member of mask, named by BinderNames.itd, with the node, then applies the 1
	/// &lt;&lt; Length bound to the result. With Length 4, a returned 15 gives true and 16 gives
	/// false.
	/// </summary>
	private bool IsBelowMaskAt(uint node, object mask)
	{
		if (BitColumnCursor<T0, T1>.UnsignedMathSites.TestUnsignedMath == null)
		{
			BitColumnCursor<T0, T1>.UnsignedMathSites.TestUnsignedMath = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(BitColumnCursor<T0, T1>)));
		}
		Func<CallSite, object, bool> toBool = BitColumnCursor<T0, T1>.UnsignedMathSites.TestUnsignedMath.Target;
		CallSite<Func<CallSite, object, bool>> toBoolSite = BitColumnCursor<T0, T1>.UnsignedMathSites.TestUnsignedMath;
		if (BitColumnCursor<T0, T1>.UnsignedMathSites.UIntMathB == null)
		{
			BitColumnCursor<T0, T1>.UnsignedMathSites.UIntMathB = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.LessThan, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}));
		}
		Func<CallSite, object, uint, object> lessThan = BitColumnCursor<T0, T1>.UnsignedMathSites.UIntMathB.Target;
		CallSite<Func<CallSite, object, uint, object>> lessThanSite = BitColumnCursor<T0, T1>.UnsignedMathSites.UIntMathB;
		if (BitColumnCursor<T0, T1>.UnsignedMathSites.UIntMathA == null)
		{
			BitColumnCursor<T0, T1>.UnsignedMathSites.UIntMathA = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100415257), null, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}));
		}
		// The mask member runs first, its result is compared with the bound, and only then is the
		// comparison converted to bool.
		return toBool(toBoolSite, lessThan(lessThanSite, BitColumnCursor<T0, T1>.UnsignedMathSites.UIntMathA.Target(BitColumnCursor<T0, T1>.UnsignedMathSites.UIntMathA, mask, node), 1u << Convert.ToInt32(Length)));
	}

	/// <summary>
	/// Reads the node's store entry at data_col, as IsLeaf does, and returns true only when that
	/// entry equals 0. The 0 is passed as a constant int so the binder compares it against the
	/// entry's runtime type.
	/// </summary>
	private bool __is_empty_leaf(uint node)
	{
		uint column = _store.data_col(node);
		object value = _store.getAt(column);
		if (BitColumnCursor<T0, T1>.IntCompareSites.TestIntCompare == null)
		{
			BitColumnCursor<T0, T1>.IntCompareSites.TestIntCompare = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(BitColumnCursor<T0, T1>)));
		}
		Func<CallSite, object, bool> toBool = BitColumnCursor<T0, T1>.IntCompareSites.TestIntCompare.Target;
		CallSite<Func<CallSite, object, bool>> toBoolSite = BitColumnCursor<T0, T1>.IntCompareSites.TestIntCompare;
		if (BitColumnCursor<T0, T1>.IntCompareSites.IntCompareValue == null)
		{
			BitColumnCursor<T0, T1>.IntCompareSites.IntCompareValue = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
			}));
		}
		return toBool(toBoolSite, BitColumnCursor<T0, T1>.IntCompareSites.IntCompareValue.Target(BitColumnCursor<T0, T1>.IntCompareSites.IntCompareValue, value, 0));
	}

	/// <summary>
	/// Makes the same zero test as the one-argument overload, but takes the value from a member of
	/// source, named by BinderNames.itd and called with the node, instead of from _store.
	/// </summary>
	private bool __is_empty_leaf(uint node, object source)
	{
		if (BitColumnCursor<T0, T1>.IntSites.UIntIntOperation == null)
		{
			BitColumnCursor<T0, T1>.IntSites.UIntIntOperation = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100415252), null, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}));
		}
		object value = BitColumnCursor<T0, T1>.IntSites.UIntIntOperation.Target(BitColumnCursor<T0, T1>.IntSites.UIntIntOperation, source, node);
		if (BitColumnCursor<T0, T1>.IntSites.TestIntOperation == null)
		{
			BitColumnCursor<T0, T1>.IntSites.TestIntOperation = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(BitColumnCursor<T0, T1>)));
		}
		Func<CallSite, object, bool> toBool = BitColumnCursor<T0, T1>.IntSites.TestIntOperation.Target;
		CallSite<Func<CallSite, object, bool>> toBoolSite = BitColumnCursor<T0, T1>.IntSites.TestIntOperation;
		if (BitColumnCursor<T0, T1>.IntSites.IntOperation == null)
		{
			BitColumnCursor<T0, T1>.IntSites.IntOperation = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
			}));
		}
		return toBool(toBoolSite, BitColumnCursor<T0, T1>.IntSites.IntOperation.Target(BitColumnCursor<T0, T1>.IntSites.IntOperation, value, 0));
	}

	/// <summary>
	/// Reports whether the node's entries agree. If the entry at data_col is at least 1 &lt;&lt;
	/// Length, the case in which IsLeaf returns false, it calls a member of this cursor on each of
	/// 1 &lt;&lt; Length consecutive entries starting at that column and stops at the first false.
	/// Otherwise it returns whether that entry is 0.
	/// </summary>
	private bool AreChildrenUniform(uint node)
	{
		uint column = _store.data_col(node);
		bool uniform = true;
		// With Length 2 this is 4, so up to four entries, from column through column + 3, are
		// checked in the scanning branch.
		uint childCount = 1u << Convert.ToInt32(Length);
		object value = _store.getAt(column);
		if (BitColumnCursor<T0, T1>.FactorySites.TestFactory == null)
		{
			BitColumnCursor<T0, T1>.FactorySites.TestFactory = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[1]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		Func<CallSite, object, bool> isTrue = BitColumnCursor<T0, T1>.FactorySites.TestFactory.Target;
		CallSite<Func<CallSite, object, bool>> isTrueSite = BitColumnCursor<T0, T1>.FactorySites.TestFactory;
		if (BitColumnCursor<T0, T1>.FactorySites.UIntFactory == null)
		{
			BitColumnCursor<T0, T1>.FactorySites.UIntFactory = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.GreaterThanOrEqual, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}));
		}
		if (isTrue(isTrueSite, BitColumnCursor<T0, T1>.FactorySites.UIntFactory.Target(BitColumnCursor<T0, T1>.FactorySites.UIntFactory, value, childCount)))
		{
			uint child = 0u;
			// The non-short-circuit & still ends the loop at the first false, because uniform is
			// tested on every pass. child and column advance together.
			while (child < childCount & uniform)
			{
				// The first pass rereads the same entry that was compared with childCount, because
				// column only advances at the end of each pass.
				object childValue = _store.getAt(column);
				if (BitColumnCursor<T0, T1>.FactorySites.TestFactoryAlt == null)
				{
					BitColumnCursor<T0, T1>.FactorySites.TestFactoryAlt = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(BitColumnCursor<T0, T1>)));
				}
				Func<CallSite, object, bool> func = BitColumnCursor<T0, T1>.FactorySites.TestFactoryAlt.Target;
				CallSite<Func<CallSite, object, bool>> callSite = BitColumnCursor<T0, T1>.FactorySites.TestFactoryAlt;
				if (BitColumnCursor<T0, T1>.FactorySites.TypedFactory == null)
				{
					// UseCompileTimeType on the first argument makes the binder look the member up
					// on BitColumnCursor<T0, T1> itself, with this class as the access context.
					BitColumnCursor<T0, T1>.FactorySites.TypedFactory = CallSite<Func<CallSite, BitColumnCursor<T0, T1>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100415271), null, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				uniform = func(callSite, BitColumnCursor<T0, T1>.FactorySites.TypedFactory.Target(BitColumnCursor<T0, T1>.FactorySites.TypedFactory, this, childValue));
				child++;
				column++;
			}
		}
		else
		{
			// Below the bound the entry is read again, and the result is true only when it is 0.
			// An entry that passes IsLeaf's test but is nonzero therefore gives false.
			value = _store.getAt(column);
			if (BitColumnCursor<T0, T1>.FactorySites.TestFactoryB == null)
			{
				BitColumnCursor<T0, T1>.FactorySites.TestFactoryB = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(BitColumnCursor<T0, T1>)));
			}
			Func<CallSite, object, bool> toBool = BitColumnCursor<T0, T1>.FactorySites.TestFactoryB.Target;
			CallSite<Func<CallSite, object, bool>> toBoolSite = BitColumnCursor<T0, T1>.FactorySites.TestFactoryB;
			if (BitColumnCursor<T0, T1>.FactorySites.IntFactory == null)
			{
				BitColumnCursor<T0, T1>.FactorySites.IntFactory = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(BitColumnCursor<T0, T1>), new CSharpArgumentInfo[2]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
				}));
			}
			uniform = toBool(toBoolSite, BitColumnCursor<T0, T1>.FactorySites.IntFactory.Target(BitColumnCursor<T0, T1>.FactorySites.IntFactory, value, 0));
		}
		return uniform;
	}

	/// <summary>
	/// Sites used by IsBelowMaskAt: the mask member call, the less-than against the bound and the
	/// conversion to bool.
	/// </summary>
	private static class UnsignedMathSites
	{
		public static CallSite<Func<CallSite, object, bool>> TestUnsignedMath;
		public static CallSite<Func<CallSite, object, uint, object>> UIntMathB;
		public static CallSite<Func<CallSite, object, uint, object>> UIntMathA;
	}

	/// <summary>
	/// Sites used by IsLeaf for its less-than against the bound and the conversion to bool.
	/// </summary>
	private static class UnsignedCompareSites
	{
		public static CallSite<Func<CallSite, object, bool>> TestUnsignedCompare;
		public static CallSite<Func<CallSite, object, uint, object>> UIntCompareValue;
	}

	/// <summary>
	/// Sites used by the two-argument __is_empty_leaf: the source member call, the equality with 0
	/// and the conversion to bool.
	/// </summary>
	private static class IntSites
	{
		public static CallSite<Func<CallSite, object, uint, object>> UIntIntOperation;
		public static CallSite<Func<CallSite, object, bool>> TestIntOperation;
		public static CallSite<Func<CallSite, object, int, object>> IntOperation;
	}

	/// <summary>
	/// Sites used by the one-argument __is_empty_leaf for its equality with 0 and the conversion to
	/// bool.
	/// </summary>
	private static class IntCompareSites
	{
		public static CallSite<Func<CallSite, object, bool>> TestIntCompare;
		public static CallSite<Func<CallSite, object, int, object>> IntCompareValue;
	}

	/// <summary>
	/// Sites used by IsMaskBelowLevel. They bind the same operations as IsLeaf's sites but are kept
	/// in separate slots.
	/// </summary>
	private static class IndexCompareSites
	{
		public static CallSite<Func<CallSite, object, bool>> TestIndexCompare;
		public static CallSite<Func<CallSite, object, uint, object>> UIntIndexCompare;
	}

	/// <summary>
	/// Sites used by AreChildrenUniform. TestFactory and UIntFactory choose the branch,
	/// TestFactoryAlt and TypedFactory test each child entry, and TestFactoryB and IntFactory make
	/// the zero test.
	/// </summary>
	private static class FactorySites
	{
		public static CallSite<Func<CallSite, object, bool>> TestFactory;
		public static CallSite<Func<CallSite, object, uint, object>> UIntFactory;
		public static CallSite<Func<CallSite, object, bool>> TestFactoryAlt;
		public static CallSite<Func<CallSite, BitColumnCursor<T0, T1>, object, object>> TypedFactory;
		public static CallSite<Func<CallSite, object, bool>> TestFactoryB;
		public static CallSite<Func<CallSite, object, int, object>> IntFactory;
	}

	/// <summary>
	/// Sites used by CollectVisibleCells, one for each dynamic step: converting the cell, testing
	/// truth, the logical And, the mask call and the store into result.
	/// </summary>
	private static class DenseElementSites
	{
		public static CallSite<Func<CallSite, object, uint>> UIntDenseElement;
		public static CallSite<Func<CallSite, object, bool>> TestDenseElement;
		public static CallSite<Func<CallSite, bool, object, object>> BoolDenseOperation;
		public static CallSite<Func<CallSite, object, object, object>> ObjectDenseOperation;
		public static CallSite<Action<CallSite, dense1D<T1>, object>> StoreDense1D;
	}
}
