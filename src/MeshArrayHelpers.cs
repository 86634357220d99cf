/*
 * Provides generic helpers over dense1D and dense2D arrays whose element operators (<, <=, +, ==,
 * !=, conversions) are bound at run time through cached dynamic call sites, because a type
 * parameter constrained only by new() cannot use them statically. The helpers permute a vector by
 * a functor, test order, write running sums, and check that values lie below a bound or equal
 * uint.MaxValue. They also hand per-column matrix entries to a target vector and write nodes and
 * elements to a text mesh file. Each nested *CallSites class holds the sites for one method; a
 * site is created on first use and reused for later calls with the same type arguments.
 * WriteMeshFile validates connectivity through ValidateElements before opening the file, and
 * CollectMatchingIndices derives a bound from GetElementCount when its target is empty.
 */
using System;
using System.Linq.Expressions;
using System.IO;

using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

using devDept.Meshing;

internal static class MeshArrayHelpers
{
	/// <summary>
	/// Walks positions begin+1 up to end-1 and exchanges each with position begin plus the
	/// functor's result. The functor is passed num, the count of elements from begin through the
	/// current position. For a four-element vector starting at 0 the pairs are (j=1, num=2), (j=2,
	/// num=3) and (j=3, num=4). The functor's results must stay below the vector's length, since
	/// they are added to begin without a check.
	/// </summary>
	public static void ReorderByFunctor<T>(dense1D<T> a, UnsignedCounter i) where T: new()
	{
		uint j;
		uint begin = a.begin();
		uint num;
		uint num3;
		uint num4 = a.end();
		// Vectors of zero or one element are left as they are.
		if (a.end() - a.begin() < 2u)
		{
			return;
		}
		j = begin;
		num = 2u;
		// The pre-increment means the first position handled is begin+1, not begin.
		while ((j = ++j) != num4)
		{
			num3 = i.functorMethod(num);
			// Value keeps the old element at j so the second write can place it at begin+num3
			// after the first write has stored the partner element at j.
			T Value = a.getAt(j);
			
			a.insert(j, a.getAt(begin + num3));
			a.insert(begin + num3, Value);
			num++;
		}
	}

	/// <summary>
	/// Returns true when the elements at positions a up to but excluding i never decrease,
	/// comparing each element with its predecessor through a dynamically bound &lt;. An empty range
	/// (a equal to i) or a one-element range counts as sorted. a must not exceed i, because the
	/// loop stops only when k reaches i. If V has no &lt; operator usable at run time, the binder
	/// throws RuntimeBinderException.
	/// </summary>
	public static bool IsSortedRange<V>(uint a, uint i, dense1D<V> j) where V: new()
	{
		if (a == i)
		{
			return true;
		}
		for (uint k = a + 1; k != i; k++)
		{
			// obj is the previous element; a is moved to k at the end of each pass, so each
			// comparison is between neighbours.
			object obj = j.getAt(a);
			if(MeshArrayHelpers.EqualityCallSites<V>.IsTrueSite==null)
            {
				MeshArrayHelpers.EqualityCallSites<V>.IsTrueSite = CallSite<Func<CallSite,object,bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None,ExpressionType.IsTrue,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
				}));
            }
			if(MeshArrayHelpers.EqualityCallSites<V>.EqualsCallSite==null)
            {
				MeshArrayHelpers.EqualityCallSites<V>.EqualsCallSite = CallSite<Func<CallSite,V,object,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None,ExpressionType.LessThan,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
				}));
            }
			// Fails as soon as a later element is strictly less than the one before it, while
			// equal neighbours pass; for [1, 3, 3, 2] it returns false at the 2.
			if (MeshArrayHelpers.EqualityCallSites<V>.IsTrueSite.Target(MeshArrayHelpers.EqualityCallSites<V>.IsTrueSite,
					MeshArrayHelpers.EqualityCallSites<V>.EqualsCallSite.Target(
						MeshArrayHelpers.EqualityCallSites<V>.EqualsCallSite,
						j.getAt(k),
						obj
					)
				)
				)
			{
				return false;
			}
			a = k;
		}
		return true;
	}

	/// <summary>
	/// Writes the running sums of j's elements from a up to but excluding i into n, starting at
	/// n[m] and moving one slot per element, so n needs i-a slots from m. For j = [1, 2, 3], a=0,
	/// i=3, m=5 it writes n[5]=1, n[6]=3, n[7]=6. Each sum uses a dynamically bound + and is
	/// converted back to V, so V must support both at run time.
	/// </summary>
	public static void PrefixSumInto<V>(uint a, uint i, dense1D<V> j, uint m, dense1D<V> n) where V: new()
	{
		// An empty or reversed range writes nothing.
		if (a >= i)
		{
			return;
		}
		V val = j[a];
		n[m] = val;
		while ((a = ++a) < i)
		{
			object obj = j[a];			
			if(MeshArrayHelpers.ConvertCallSites<V>.ConvertToElementSite==null)
            {
				MeshArrayHelpers.ConvertCallSites<V>.ConvertToElementSite = CallSite<Func<CallSite,object,V>>.Create(Binder.Convert(CSharpBinderFlags.None,typeof(V),typeof(MeshArrayHelpers)));
            }
			if(MeshArrayHelpers.ConvertCallSites<V>.AddSite==null)
            {
				MeshArrayHelpers.ConvertCallSites<V>.AddSite = CallSite<Func<CallSite,V,object,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None,ExpressionType.Add,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
				}));
            }
			// The sum val + obj comes back from the binder as object and is converted to V, so val
			// keeps its static type for the next step.
			val = MeshArrayHelpers.ConvertCallSites<V>.ConvertToElementSite.Target(
				MeshArrayHelpers.ConvertCallSites<V>.ConvertToElementSite,
				MeshArrayHelpers.ConvertCallSites<V>.AddSite.Target(
					MeshArrayHelpers.ConvertCallSites<V>.AddSite,
					val,
					obj
				)
			);
			m++;
			n[m] = val;
		}
	}

	/// <summary>
	/// Scans the whole vector from index 0 and returns false at the first neighbour pair where a[i]
	/// &lt;= a[i+1] does not hold; vectors of zero or one element count as sorted. Unlike
	/// IsSortedRange it tests &lt;= instead of negating &lt;, so for floating-point values a NaN
	/// neighbour makes it return false.
	/// </summary>
	public static bool IsSorted<V>(dense1D<V> a) where V: new()
	{
		// Writing the bound as i + 1 < count keeps an empty vector from wrapping the unsigned
		// count below zero, as count - 1 would.
		for (uint i = 0u; i + 1u < a.GetRowCount(); i++)
		{
			object obj = a.getAt(i);
			if(MeshArrayHelpers.OrderCallSites<V>.IsTrueSite==null)
            {
				MeshArrayHelpers.OrderCallSites<V>.IsTrueSite = CallSite<Func<CallSite,object,bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None,ExpressionType.IsTrue,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
				}));
            }
			if(MeshArrayHelpers.OrderCallSites<V>.LessThanOrEqualSite==null)
            {
				MeshArrayHelpers.OrderCallSites<V>.LessThanOrEqualSite = CallSite<Func<CallSite,object,V,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None,ExpressionType.LessThanOrEqual,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null)
				}));
            }
			if (!MeshArrayHelpers.OrderCallSites<V>.IsTrueSite.Target(MeshArrayHelpers.OrderCallSites<V>.IsTrueSite,
					MeshArrayHelpers.OrderCallSites<V>.LessThanOrEqualSite.Target(
						MeshArrayHelpers.OrderCallSites<V>.LessThanOrEqualSite,
						obj,
						a.getAt(i + 1)
					)
				)
				)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// CollectMatchingIndices adds one to this result to form its bound when its target vector is
	/// empty.
	/// </summary>
	public static uint GetElementCount<V>(dense2D<V> a) where V: new()
	{
		return DynamicAlgorithms.MaxFiniteValueOfGrid<V>(a);
	}

	/// <summary>
	/// Returns true when every element, read from begin for GetRowCount entries, is below 0 or
	/// below i; the scan stops at the first element that fails. With i=3, [0, 2, -1] passes and [0,
	/// 3] fails at the 3. With i=0 only negative elements pass, and an empty vector always passes.
	/// </summary>
	public static bool AllTruthyWithOffset<V>(dense1D<V> a, uint i) where V: new()
	{
		bool flag = true;
		if (a.empty() || i < 0u)
		{
			return true;
		}
		uint num = 0u;
		uint num2 = a.begin();
		uint num3 = a.GetRowCount();
		while (flag && num < num3)
		{
			object obj = a.getAt(num2);
			if(MeshArrayHelpers.ScanCallSites<V>.ConvertToBoolSite==null)
            {
				MeshArrayHelpers.ScanCallSites<V>.ConvertToBoolSite = CallSite<Func<CallSite,object,bool>>.Create(Binder.Convert(CSharpBinderFlags.None,typeof(bool),typeof(MeshArrayHelpers)));
            }
			if(MeshArrayHelpers.ScanCallSites<V>.LessThanZeroSite==null)
            {
				MeshArrayHelpers.ScanCallSites<V>.LessThanZeroSite = CallSite<Func<CallSite,object,int,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None,ExpressionType.LessThan,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant,null)
				}));
            }
			// obj2 holds obj < 0; the IsTrue test below together with the logical Or reproduces a
			// short-circuit ||, so obj < i is evaluated only when obj is not negative.
			object obj2 = MeshArrayHelpers.ScanCallSites<V>.LessThanZeroSite.Target(
				MeshArrayHelpers.ScanCallSites<V>.LessThanZeroSite,
				obj,
				0
			);
			if(MeshArrayHelpers.ScanCallSites<V>.IsTrueFlagSite==null)
            {
				MeshArrayHelpers.ScanCallSites<V>.IsTrueFlagSite = CallSite<Func<CallSite,object,bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None,ExpressionType.IsTrue,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
				}));
            }
			object obj3;
			if (!MeshArrayHelpers.ScanCallSites<V>.IsTrueFlagSite.Target(MeshArrayHelpers.ScanCallSites<V>.IsTrueFlagSite, obj2))
			{
				if(MeshArrayHelpers.ScanCallSites<V>.OrSite==null)
                {
					MeshArrayHelpers.ScanCallSites<V>.OrSite = CallSite<Func<CallSite,object,object,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical,ExpressionType.Or,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
					}));
                }
				if(MeshArrayHelpers.ScanCallSites<V>.LessThanCountSite==null)
                {
					MeshArrayHelpers.ScanCallSites<V>.LessThanCountSite = CallSite<Func<CallSite,object,uint,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None,ExpressionType.LessThan,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null)
					}));
                }
				obj3 = MeshArrayHelpers.ScanCallSites<V>.OrSite.Target(
					MeshArrayHelpers.ScanCallSites<V>.OrSite,
					obj2,
					MeshArrayHelpers.ScanCallSites<V>.LessThanCountSite.Target(
						MeshArrayHelpers.ScanCallSites<V>.LessThanCountSite,
						obj,
						i
					)
				);
			}
			else
			{
				obj3 = obj2;
			}
			// The combined result is converted to bool, and a false value ends the while loop.
			bool arg = MeshArrayHelpers.ScanCallSites<V>.ConvertToBoolSite.Target(
				MeshArrayHelpers.ScanCallSites<V>.ConvertToBoolSite,
				obj3
			);
			flag = arg;
			num++;
			num2++;
		}
		return flag;
	}

	/// <summary>
	/// Returns true when every entry read from the column-major matrix equals uint.MaxValue or is
	/// below i. Columns are visited from begin with a stride of ld, and only the first rows()
	/// entries of each are read, so for rows=2, cols=2, ld=3 the offsets read are 0, 1, 3 and 4. An
	/// empty matrix, or i equal to uint.MaxValue, passes without a scan.
	/// </summary>
	public static bool CheckColumnsValid<V>(dense2D<V> a, uint i) where V: new()
	{
		bool flag = true;
		if (a.empty() || i == uint.MaxValue)
		{
			return true;
		}
		uint num = a.cols();
		uint num2 = a.rows();
		uint num3 = a.ld();
		uint num4;
		uint num5 = a.begin();
		uint num6 = 0u;
		object obj;
		object obj2;
		// flag is tested only between columns, so after a failing entry the rest of that column is
		// still read; the &= keeps the result false.
		while (flag && num6 < num)
		{
			for (num4 = 0u; num4 < num2; num4++)
			{
				obj = a.getAt(num5 + num4);
				if(MeshArrayHelpers.MaskCallSites<V>.ConvertExplicitBoolSite==null)
                {
					MeshArrayHelpers.MaskCallSites<V>.ConvertExplicitBoolSite = CallSite<Func<CallSite,object,bool>>.Create(Binder.Convert(CSharpBinderFlags.ConvertExplicit,typeof(bool),typeof(MeshArrayHelpers)));
                }
				if(MeshArrayHelpers.MaskCallSites<V>.AndAssignSite==null)
                {
					MeshArrayHelpers.MaskCallSites<V>.AndAssignSite = CallSite<Func<CallSite,bool,object,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None,ExpressionType.AndAssign,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
					}));
                }
				if(MeshArrayHelpers.MaskCallSites<V>.EqualToMaxSite==null)
                {
					MeshArrayHelpers.MaskCallSites<V>.EqualToMaxSite = CallSite<Func<CallSite,object,uint,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None,ExpressionType.Equal,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant,null)
					}));
                }
				// An entry equal to uint.MaxValue passes regardless of i; only for other entries
				// does the short-circuit Or go on to evaluate obj < i.
				obj2 = MeshArrayHelpers.MaskCallSites<V>.EqualToMaxSite.Target(
					MeshArrayHelpers.MaskCallSites<V>.EqualToMaxSite,
					obj,
					uint.MaxValue
				);
				if(MeshArrayHelpers.MaskCallSites<V>.IsTrueMaskSite==null)
                {
					MeshArrayHelpers.MaskCallSites<V>.IsTrueMaskSite = CallSite<Func<CallSite,object,bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None,ExpressionType.IsTrue,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
					}));
                }
				object obj3;
				if (!MeshArrayHelpers.MaskCallSites<V>.IsTrueMaskSite.Target(MeshArrayHelpers.MaskCallSites<V>.IsTrueMaskSite, obj2))
				{
					if(MeshArrayHelpers.MaskCallSites<V>.OrMaskSite==null)
                    {
						MeshArrayHelpers.MaskCallSites<V>.OrMaskSite = CallSite<Func<CallSite,object,object,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical,ExpressionType.Or,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
						{
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
						}));
                    }
					if(MeshArrayHelpers.MaskCallSites<V>.LessThanColumnSite==null)
                    {
						MeshArrayHelpers.MaskCallSites<V>.LessThanColumnSite = CallSite<Func<CallSite,object,uint,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None,ExpressionType.LessThan,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
						{
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null)
						}));
                    }
					obj3 = MeshArrayHelpers.MaskCallSites<V>.OrMaskSite.Target(
						MeshArrayHelpers.MaskCallSites<V>.OrMaskSite,
						obj2,
						MeshArrayHelpers.MaskCallSites<V>.LessThanColumnSite.Target(
							MeshArrayHelpers.MaskCallSites<V>.LessThanColumnSite,
							obj,
							i
						)
					);
				}
				else
				{
					obj3 = obj2;
				}
				// flag &= obj3 is bound dynamically, and its result is converted explicitly to
				// bool before being stored back.
				bool arg = MeshArrayHelpers.MaskCallSites<V>.ConvertExplicitBoolSite.Target(
					MeshArrayHelpers.MaskCallSites<V>.ConvertExplicitBoolSite,
					MeshArrayHelpers.MaskCallSites<V>.AndAssignSite.Target(
						MeshArrayHelpers.MaskCallSites<V>.AndAssignSite,
						flag,
						obj3
					)
				);
				flag = arg;
			}
			num6++;
			num5 += num3;
		}
		return flag;
	}

	public static int ReturnZeroStub<V>(dense1D<V> a, dense2D<V> i, dense1D<V> j) where V: new()
	{
		return 0;
	}

	public static void CopyVector<V>(dense1D<V> a, dense1D<V> i) where V: new()
	{
        DynamicAlgorithms.CopySelected<V>(a,i);
	}

	public static void CopyMatrixToVector<T>(dense2D<T> a, dense1D<T> i) where T: new()
    {
		DynamicAlgorithms.ScatterInto<T, T>(a, i);
    }

	/// <summary>
	/// Handles each entry of the column-major matrix a that is not uint.MaxValue and is below num5.
	/// For each such entry it invokes a member of i, resolved by name at run time, with the entry's
	/// value and its column index. Returns 0 for an empty matrix or after the scan, and -199 when
	/// the preparatory call on an empty i yields a result whose negation is true.
	/// </summary>
	public static int CollectMatchingIndices<V>(dense2D<V> a, dense1D<V> i) where V: new()
	{
		uint j = a.cols();
		uint num = a.rows();
		// row is the count of entries between one column's last read row and the next column's
		// start; with rows=2 and ld=3 it is 1, so after offsets 0 and 1 the cursor moves from 2 to
		// 3.
		uint row = a.ld() - num;
		uint num2, num3;
		uint num4 = a.begin();
		// Boxed so it can be passed to the call sites that take object operands.
		object obj = uint.MaxValue;
		uint num5 = i.GetRowCount();
		object obj2;
		if (a.empty())
		{
			return 0;
		}
		// For an empty i, num5 becomes GetElementCount(a)+1, and a run-time member call on i
		// receives num5 and uint.MaxValue before the scan.
		if (i.empty())
		{
			num5 = GetElementCount<V>(a) + 1u;
			if(MeshArrayHelpers.InsertCallSites<V>.IsTrueOuterSite==null)
            {
				MeshArrayHelpers.InsertCallSites<V>.IsTrueOuterSite = CallSite<Func<CallSite,object,bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None,ExpressionType.IsTrue,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
				}));
            }
			if(MeshArrayHelpers.InsertCallSites<V>.NotSite==null)
            {
				MeshArrayHelpers.InsertCallSites<V>.NotSite = CallSite<Func<CallSite,object,object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None,ExpressionType.Not,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
				}));
            }
			if(MeshArrayHelpers.InsertCallSites<V>.InsertSite==null)
            {
				MeshArrayHelpers.InsertCallSites<V>.InsertSite = CallSite<Func<CallSite,dense1D<V>,uint,object,object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None,BinderNames.itd(-100422286),null,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
				}));
            }
			if (MeshArrayHelpers.InsertCallSites<V>.IsTrueOuterSite.Target(
					MeshArrayHelpers.InsertCallSites<V>.IsTrueOuterSite,
					MeshArrayHelpers.InsertCallSites<V>.NotSite.Target(
						MeshArrayHelpers.InsertCallSites<V>.NotSite,
						MeshArrayHelpers.InsertCallSites<V>.InsertSite.Target(MeshArrayHelpers.InsertCallSites<V>.InsertSite, i, num5, obj)
					)
				)
				)
			{
				return -199;
			}
		}
		// When i was not empty, num5 stays at i's row count, so entries at or above that count are
		// skipped.
		num2 = 0u;
		while (num2 < j)
		{
			num3 = 0u;
			while (num3 < num)
			{
				obj2 = a.getAt(num4);
				if(MeshArrayHelpers.InsertCallSites<V>.IsTrueInnerSite==null)
                {
					MeshArrayHelpers.InsertCallSites<V>.IsTrueInnerSite = CallSite<Func<CallSite,object,bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None,ExpressionType.IsTrue,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
					}));
                }
				if(MeshArrayHelpers.InsertCallSites<V>.NotEqualSite==null)
                {
					MeshArrayHelpers.InsertCallSites<V>.NotEqualSite = CallSite<Func<CallSite,V,object,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None,ExpressionType.NotEqual,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
					}));
                }
				object obj3 = MeshArrayHelpers.InsertCallSites<V>.NotEqualSite.Target(
					MeshArrayHelpers.InsertCallSites<V>.NotEqualSite,
					a.getAt(num4),
					obj
				);
				if(MeshArrayHelpers.InsertCallSites<V>.IsFalseSite==null)
                {
					MeshArrayHelpers.InsertCallSites<V>.IsFalseSite = CallSite<Func<CallSite,object,bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None,ExpressionType.IsFalse,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
					}));
                }
				object obj4;
				// obj3 is the entry != uint.MaxValue; the IsFalse test plus the logical And
				// reproduce a short-circuit &&, so obj2 < num5 is evaluated only for entries other
				// than uint.MaxValue.
				if (!MeshArrayHelpers.InsertCallSites<V>.IsFalseSite.Target(MeshArrayHelpers.InsertCallSites<V>.IsFalseSite, obj3))
				{
					if(MeshArrayHelpers.InsertCallSites<V>.AndSite==null)
                    {
						MeshArrayHelpers.InsertCallSites<V>.AndSite = CallSite<Func<CallSite,object,object,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical,ExpressionType.And,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
						{
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
						}));
                    }
					if(MeshArrayHelpers.InsertCallSites<V>.LessThanSite==null)
                    {
						MeshArrayHelpers.InsertCallSites<V>.LessThanSite = CallSite<Func<CallSite,object,uint,object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None,ExpressionType.LessThan,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
						{
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null)
						}));
                    }
					obj4 = MeshArrayHelpers.InsertCallSites<V>.AndSite.Target(
						MeshArrayHelpers.InsertCallSites<V>.AndSite,
						obj3,
						MeshArrayHelpers.InsertCallSites<V>.LessThanSite.Target(
							MeshArrayHelpers.InsertCallSites<V>.LessThanSite,
							obj2,
							num5
						)
					);
				}
				else
				{
					obj4 = obj3;
				}
				if (MeshArrayHelpers.InsertCallSites<V>.IsTrueInnerSite.Target(
					MeshArrayHelpers.InsertCallSites<V>.IsTrueInnerSite,
					obj4
				))
				{
					if(MeshArrayHelpers.InsertCallSites<V>.SetElementSite==null)
                    {
						MeshArrayHelpers.InsertCallSites<V>.SetElementSite = CallSite<Action<CallSite,dense1D<V>,object,object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded,BinderNames.itd(-100422273),null,typeof(MeshArrayHelpers),new CSharpArgumentInfo[]
						{
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType,null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None,null)
						}));
                    }
					// The value comes from obj2 read at the current offset, and the column index
					// num2 is boxed into the call.
					MeshArrayHelpers.InsertCallSites<V>.SetElementSite.Target(MeshArrayHelpers.InsertCallSites<V>.SetElementSite, i, obj2, num2);
				}
				num3++;
				num4++;
			}
			num2++;
			// Skips the ld - rows unread entries so num4 lands on the next column's first entry.
			num4 += row;
		}
		return 0;
	}

	/// <summary>
	/// Packs m into a dense1D&lt;int&gt; built from 1u and m's integer value, and passes j as both
	/// connectivity arguments of WriteMeshFile.
	/// </summary>
	public static int WriteMeshFileOfType<T, V>(string a, dense2D<T> i, dense2D<V> j, element_type m) where T: new() where V: new()
	{
		return WriteMeshFile<T, V, int>(a, i, j, j, new dense1D<int>(1u, Convert.ToInt32(m)));
	}

	/// <summary>
	/// Writes node coordinates and elements to the text file at path a and returns 0 on success. It
	/// returns -2 when the coordinate matrix i has zero or more than three rows, and -3 when
	/// ValidateElements rejects j for the element type read from n's first entry. Rows of i are
	/// coordinate components and columns are nodes, so the node count num5 is also the bound handed
	/// to ValidateElements. Both checks run before the file is opened, so a rejected call neither
	/// creates nor overwrites it.
	/// </summary>
	public static int WriteMeshFile<T, V, I>(string a, dense2D<T> i, dense2D<V> j, dense2D<V> m, dense1D<I> n) where T: new() where V: new() where I: new()
	{
		StreamWriter streamWriter;
		uint num, num2;
		int num3;
		uint num4 = i.rows();
		uint num5 = i.cols();
		// This local serves only as the upper bound of the element-writing loop below.
		element_type element_type = element_type.CM2_HEXA27;
		if (num4 == 0u || num4 > 3u)
		{
			return -2;
		}
		// a2, c and i2 start empty and are filled through RefineMesh's ref parameters before any
		// element is written.
		dense2D<V> a2 = new dense2D<V>();
		dense1D<I> c = new dense1D<I>();
		dense1D<V> i2 = new dense1D<V>();
		uint num6 = 0u;
		object obj = n.getAt(num6);
		dense2D<V> a3 = j;
		
		if(MeshArrayHelpers.ExportCallSites<T,V,I>.ToElementTypeSite==null)
        {
			MeshArrayHelpers.ExportCallSites<T, V, I>.ToElementTypeSite = CallSite<Func<CallSite, object,element_type>>.Create(Binder.Convert(CSharpBinderFlags.ConvertExplicit,typeof(element_type),typeof(MeshArrayHelpers)));
        }
		
		if (!ValidateElements<V>(a3, 	MeshArrayHelpers.ExportCallSites<T,V,I>.ToElementTypeSite.Target(
							MeshArrayHelpers.ExportCallSites<T,V,I>.ToElementTypeSite,
							obj
						), num5))
		{
			return -3;
		}
		// This constructor overwrites any existing file at a.
		streamWriter = new StreamWriter(a);
		streamWriter.WriteLine("*NODES");
		streamWriter.Write("    ");
		streamWriter.WriteLine(num4.ToString());
		// These two header lines are written verbatim and do not depend on the arguments.
		streamWriter.WriteLine("   1 2.000000e+000 2.000000e+000 3.000000e+000");
		streamWriter.WriteLine("000000");
		streamWriter.WriteLine(num5.ToString());
		// Writes one line per node: each coordinate is converted to double and formatted with "
		// 0.000000E+000", so 1.5 becomes " 1.500000E+000" followed by three spaces, and the line
		// ends with "*".
		for (num = 0u; num < num5; num++)
		{
			for (num2 = 0u; num2 < num4; num2++)
			{
				object obj2 = i.functorMethod(num2, num);
                if (MeshArrayHelpers.ExportCallSites<T, V, I>.ToDoubleSite == null)
                {
					MeshArrayHelpers.ExportCallSites<T, V, I>.ToDoubleSite = CallSite<Func<CallSite, object, double>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(double), typeof(MeshArrayHelpers)));
                }
				
				double arg = MeshArrayHelpers.ExportCallSites<T, V, I>.ToDoubleSite.Target(MeshArrayHelpers.ExportCallSites<T, V, I>.ToDoubleSite, obj2);
				streamWriter.Write(arg.ToString(" 0.000000E+000") + "   ");
			}
			streamWriter.WriteLine("*");
		}
		streamWriter.WriteLine();
        // n, a2, c and i2 are passed by ref; the element-writing loop then reads only a2, c and
        // i2.
        MeshWriter.RefineMesh<I, V>(j, m, ref n, ref a2, ref c, ref i2);
		// Casts each integer from 0 through the value of CM2_HEXA27 to element_type and calls
		// WriteElements once per value, in ascending order.
		for (num3 = 0; num3 <= (int)element_type; num3++)
		{
            MeshWriter.WriteElements<V, I>(streamWriter, a2, c, i2, (element_type)num3);
		}
		streamWriter.WriteLine("*ENDDATA");
		// Close flushes the buffered text, so the file is complete only after this call.
		streamWriter.Close();
		return 0;
	}

	/// <summary>
	/// Checks connectivity matrix a against element type i for node count j and returns the
	/// checker's verdict; an empty matrix passes. Mixed types are first narrowed by row count:
	/// three rows turn CM2_FACE_MIX into CM2_FACET3, and four, five or six rows turn CM2_SOLID_MIX
	/// into CM2_TETRA4, CM2_PYRAMID5 or CM2_WEDGE6. A narrowed type falls to the default branch,
	/// which passes its integer value to IsLowerBanded. For example, a 4-row matrix given
	/// CM2_SOLID_MIX is checked with (uint)CM2_TETRA4.
	/// </summary>
	public static bool ValidateElements<V>(dense2D<V> a, element_type i, uint j) where V: new()
	{
		bool result = true;
		if (a.empty())
		{
			return true;
		}
		if (a.rows() == 3u && i == element_type.CM2_FACE_MIX)
        {
			i = element_type.CM2_FACET3;
        }
		if (a.rows() == 4u && i == element_type.CM2_SOLID_MIX)
        {
			i = element_type.CM2_TETRA4;
        }
		if (a.rows() == 5u && i == element_type.CM2_SOLID_MIX)
        {
			i = element_type.CM2_PYRAMID5;
        }
		if (a.rows() == 6u && i == element_type.CM2_SOLID_MIX)
        {
			i = element_type.CM2_WEDGE6;
        }
		switch (i)
		{
		case element_type.CM2_FACE_MIX:
			result = MeshConnectivityChecks.AreTriangularFaces<V>(a, j);
			break;
		case element_type.CM2_SOLID_MIX:
			result = MeshConnectivityChecks.AreSolidElementFaces<V>(a, j);
			break;
		default:
			result = MeshConnectivityChecks.IsLowerBanded<V>(a, j, (uint)i);
			break;
		}
		return result;
	}

	/// <summary>
	/// Call sites for CollectMatchingIndices, created on first use, with one set per element type.
	/// </summary>
	private static class InsertCallSites<T0> where T0: new()
    {
		/// <summary>
		/// Bound to a member whose name BinderNames supplies at run time; the site invokes it on
		/// the target vector with a uint and a boxed value.
		/// </summary>
		public static CallSite<Func<CallSite,dense1D<T0>,uint,object,object>> InsertSite;
		
		public static CallSite<Func<CallSite,object,object>> NotSite;
		
		public static CallSite<Func<CallSite,object,bool>> IsTrueOuterSite;
		
		public static CallSite<Func<CallSite,T0,object,object>> NotEqualSite;
		
		public static CallSite<Func<CallSite,object,uint,object>> LessThanSite;
		
		public static CallSite<Func<CallSite,object,object,object>> AndSite;
		
		public static CallSite<Func<CallSite,object,bool>> IsFalseSite;
		
		public static CallSite<Func<CallSite,object,bool>> IsTrueInnerSite;
		
		/// <summary>
		/// Bound with ResultDiscarded, so it is invoked as an Action and yields nothing.
		/// </summary>
		public static CallSite<Action<CallSite,dense1D<T0>,object,object>> SetElementSite;
    }

	/// <summary>
	/// Call sites for WriteMeshFile; a separate pair exists for each combination of the three type
	/// arguments.
	/// </summary>
	private static class ExportCallSites<T0, T1, T2> where T0: new() where T1: new() where T2: new()
    {
		public static CallSite<Func<CallSite,object,element_type>> ToElementTypeSite;
		public static CallSite<Func<CallSite,object,double>> ToDoubleSite;
    }

	/// <summary>
	/// Call sites for IsSortedRange.
	/// </summary>
	private static class EqualityCallSites<T0> where T0: new()
    {
		/// <summary>
		/// Despite its name, IsSortedRange binds this site to the &lt; operator.
		/// </summary>
		public static CallSite<Func<CallSite,T0,object,object>> EqualsCallSite;

		public static CallSite<Func<CallSite,object,bool>> IsTrueSite;
    }

	/// <summary>
	/// Call sites for IsSorted, bound to &lt;= and to IsTrue.
	/// </summary>
	private static class OrderCallSites<T0> where T0: new()
    {
		public static CallSite<Func<CallSite,object,T0,object>> LessThanOrEqualSite;

		public static CallSite<Func<CallSite,object,bool>> IsTrueSite;
    }
	/// <summary>
	/// Call sites for PrefixSumInto: + with the running sum as its left operand, and conversion of
	/// the sum back to T0.
	/// </summary>
	private static class ConvertCallSites<T0> where T0: new()
    {
		public static CallSite<Func<CallSite,T0,object,object>> AddSite;

		public static CallSite<Func<CallSite,object,T0>> ConvertToElementSite;
    }

	/// <summary>
	/// Call sites for AllTruthyWithOffset.
	/// </summary>
	private static class ScanCallSites<T0> where T0: new()
    {
		/// <summary>
		/// Bound to &lt; with the constant int 0 as its right operand.
		/// </summary>
		public static CallSite<Func<CallSite,object,int,object>> LessThanZeroSite;

		public static CallSite<Func<CallSite,object,uint,object>> LessThanCountSite;

		public static CallSite<Func<CallSite,object,object,object>> OrSite;

		public static CallSite<Func<CallSite,object,bool>> IsTrueFlagSite;

		public static CallSite<Func<CallSite,object,bool>> ConvertToBoolSite;
    }

	/// <summary>
	/// Call sites for CheckColumnsValid.
	/// </summary>
	private static class MaskCallSites<T0> where T0: new()
    {
		public static CallSite<Func<CallSite,object,uint,object>> EqualToMaxSite;

		public static CallSite<Func<CallSite,object,uint,object>> LessThanColumnSite;

		public static CallSite<Func<CallSite,object,object,object>> OrMaskSite;

		public static CallSite<Func<CallSite,object,bool>> IsTrueMaskSite;

		/// <summary>
		/// Bound to &amp;= with the bool flag as its left operand.
		/// </summary>
		public static CallSite<Func<CallSite,bool,object,object>> AndAssignSite;

		/// <summary>
		/// An explicit conversion, unlike the implicit conversion to bool held in ScanCallSites.
		/// </summary>
		public static CallSite<Func<CallSite,object,bool>> ConvertExplicitBoolSite;
    }
}
