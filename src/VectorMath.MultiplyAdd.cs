/*
 * Computes element-wise arithmetic over three- and two-element runs of generic vectors, binding
 * every operator at run time through C# dynamic call sites so that any T with matching + and *
 * operators and conversions can be used. The two triple methods set result[r+i] = scale *
 * (first[f+i] + second[s+i]) for i = 0, 1, 2, reading the inputs either from vector_fixed or from
 * dense2D. Each writes into a vector_fixed and returns the next result offset converted to T. The
 * pair method adds two source elements into a target in place. Each call site is created on its
 * first use for a given T and stored in one of three nested generic static holders, one per method
 * family, and later calls reuse the bound site.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

internal static partial class VectorMath
{
	/// <summary>
	/// Worked example: scale 2, first (1,2,3) at firstOffset and second (4,5,6) at secondOffset
	/// give result (10,14,18), and with resultOffset 6 the return value is 9 converted to T. The
	/// offsets are not range-checked here, so any bounds rule is whatever the vector_fixed indexer
	/// enforces.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static T MultiplyAddTriple<T>(T scale, uint firstOffset, vector_fixed<T> first, uint secondOffset, vector_fixed<T> second, uint resultOffset, vector_fixed<T> result) where T : new()
	{
		// All three elements of first are read before any result element is written, so writes to
		// result cannot change a first value still to be used if the two share storage. The second
		// operand is read inline at each step. Boxing to object makes the addition bind on each
		// element's runtime type rather than on T.
		object first0 = first[firstOffset];
		object first1 = first[firstOffset + 1u];
		object first2 = first[firstOffset + 2u];
		// The innermost site adds first0 (runtime type) and second (compile-time T). The Multiply
		// site takes scale as T and the sum as it comes. The outer Convert has no explicit flag,
		// so the product must convert implicitly to T or the binder throws RuntimeBinderException;
		// for T short, for example, arithmetic yields int and cannot convert back.
		result[resultOffset] = (T)(VectorMath.OperatorSites<T>.CreateT0_1 ??
			(VectorMath.OperatorSites<T>.CreateT0_1 = CallSite<Func<CallSite, object, T>>.Create(
				Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)))))
			.Target(VectorMath.OperatorSites<T>.CreateT0_1, (VectorMath.OperatorSites<T>.InvokeOnT0_1 ??
			(VectorMath.OperatorSites<T>.InvokeOnT0_1 = CallSite<Func<CallSite, T, object, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Multiply, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}))))
			.Target(VectorMath.OperatorSites<T>.InvokeOnT0_1, scale, (VectorMath.OperatorSites<T>.InvokeWithT0_1 ??
			(VectorMath.OperatorSites<T>.InvokeWithT0_1 = CallSite<Func<CallSite, object, T, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}))))
			.Target(VectorMath.OperatorSites<T>.InvokeWithT0_1, first0, second[secondOffset])));
		// Performs the same computation for element 1, using its own group of three sites so that
		// this position keeps a separate cached binding.
		result[resultOffset + 1u] = (T)(VectorMath.OperatorSites<T>.CreateT0_2 ??
			(VectorMath.OperatorSites<T>.CreateT0_2 = CallSite<Func<CallSite, object, T>>.Create(
				Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)))))
			.Target(VectorMath.OperatorSites<T>.CreateT0_2, (VectorMath.OperatorSites<T>.InvokeOnT0_2 ??
			(VectorMath.OperatorSites<T>.InvokeOnT0_2 = CallSite<Func<CallSite, T, object, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Multiply, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}))))
			.Target(VectorMath.OperatorSites<T>.InvokeOnT0_2, scale, (VectorMath.OperatorSites<T>.InvokeWithT0_2 ??
			(VectorMath.OperatorSites<T>.InvokeWithT0_2 = CallSite<Func<CallSite, object, T, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}))))
			.Target(VectorMath.OperatorSites<T>.InvokeWithT0_2, first1, second[secondOffset + 1u])));
		// Performs the same computation for element 2 with the third site group; first2 was
		// captured before element 0 was written.
		result[resultOffset + 2u] = (T)(VectorMath.OperatorSites<T>.CreateT0_3 ??
			(VectorMath.OperatorSites<T>.CreateT0_3 = CallSite<Func<CallSite, object, T>>.Create(
				Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)))))
			.Target(VectorMath.OperatorSites<T>.CreateT0_3, (VectorMath.OperatorSites<T>.InvokeOnT0_3 ??
			(VectorMath.OperatorSites<T>.InvokeOnT0_3 = CallSite<Func<CallSite, T, object, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Multiply, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}))))
			.Target(VectorMath.OperatorSites<T>.InvokeOnT0_3, scale, (VectorMath.OperatorSites<T>.InvokeWithT0_3 ??
			(VectorMath.OperatorSites<T>.InvokeWithT0_3 = CallSite<Func<CallSite, object, T, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}))))
			.Target(VectorMath.OperatorSites<T>.InvokeWithT0_3, first2, second[secondOffset + 2u])));
		// The return value is resultOffset + 3, bound dynamically: the uint offset is boxed and 3
		// is passed as a constant int. C# promotes uint + int to long, so T must accept an
		// implicit conversion from long, as double does. For resultOffset 0 the result is 3.
		return (T)(VectorMath.OperatorSites<T>.CreateT0_4 ??
			(VectorMath.OperatorSites<T>.CreateT0_4 = CallSite<Func<CallSite, object, T>>.Create(
				Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)))))
			.Target(VectorMath.OperatorSites<T>.CreateT0_4, (VectorMath.OperatorSites<T>.IndexAccess_1 ??
			(VectorMath.OperatorSites<T>.IndexAccess_1 = CallSite<Func<CallSite, object, int, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType |
						CSharpArgumentInfoFlags.Constant, null)
			}))))
			.Target(VectorMath.OperatorSites<T>.IndexAccess_1, resultOffset, 3));
	}

	/// <summary>
	/// A dense variant of MultiplyAddTriple: each element of first and second is fetched with
	/// dense2D.getAt using a single linear index. The results go into a vector_fixed. It uses the
	/// DenseCallSites3 holder, so its bindings are cached apart from MultiplyAddTriple's even for
	/// the same T. Example: scale 3, first (1,0,2) and second (1,1,1) give (6,3,9).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static T MultiplyAddDenseTriple<T>(T scale, uint firstOffset, dense2D<T> first, uint secondOffset, dense2D<T> second, uint resultOffset, vector_fixed<T> result) where T : new()
	{
		// Reading all three elements of first through getAt up front means no result write can
		// alter them, as in the vector_fixed version; the second operand is still fetched per
		// element.
		object first0 = first.getAt(firstOffset);
		object first1 = first.getAt(firstOffset + 1u);
		object first2 = first.getAt(firstOffset + 2u);
		// The element-0 expression follows the same rule: add by runtime type, multiply by scale
		// as T, then convert implicitly to T.
		result[resultOffset] = (T)(VectorMath.DenseCallSites3<T>.CreateT0_1 ??
			(VectorMath.DenseCallSites3<T>.CreateT0_1 = CallSite<Func<CallSite, object, T>>.Create(
				Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)))))
			.Target(VectorMath.DenseCallSites3<T>.CreateT0_1, (VectorMath.DenseCallSites3<T>.InvokeOnT0_1 ??
			(VectorMath.DenseCallSites3<T>.InvokeOnT0_1 = CallSite<Func<CallSite, T, object, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Multiply, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}))))
			.Target(VectorMath.DenseCallSites3<T>.InvokeOnT0_1, scale, (VectorMath.DenseCallSites3<T>.InvokeWithT0_1 ??
			(VectorMath.DenseCallSites3<T>.InvokeWithT0_1 = CallSite<Func<CallSite, object, T, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}))))
			.Target(VectorMath.DenseCallSites3<T>.InvokeWithT0_1, first0, second.getAt(secondOffset))));
		// Element 1 uses its own sites, numbered _2, inside DenseCallSites3.
		result[resultOffset + 1u] = (T)(VectorMath.DenseCallSites3<T>.CreateT0_2 ??
			(VectorMath.DenseCallSites3<T>.CreateT0_2 = CallSite<Func<CallSite, object, T>>.Create(
				Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)))))
			.Target(VectorMath.DenseCallSites3<T>.CreateT0_2, (VectorMath.DenseCallSites3<T>.InvokeOnT0_2 ??
			(VectorMath.DenseCallSites3<T>.InvokeOnT0_2 = CallSite<Func<CallSite, T, object, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Multiply, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}))))
			.Target(VectorMath.DenseCallSites3<T>.InvokeOnT0_2, scale, (VectorMath.DenseCallSites3<T>.InvokeWithT0_2 ??
			(VectorMath.DenseCallSites3<T>.InvokeWithT0_2 = CallSite<Func<CallSite, object, T, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}))))
			.Target(VectorMath.DenseCallSites3<T>.InvokeWithT0_2, first1, second.getAt(secondOffset + 1u))));
		// Element 2 uses the _3 sites; the second operand comes from getAt(secondOffset + 2).
		result[resultOffset + 2u] = (T)(VectorMath.DenseCallSites3<T>.CreateT0_3 ??
			(VectorMath.DenseCallSites3<T>.CreateT0_3 = CallSite<Func<CallSite, object, T>>.Create(
				Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)))))
			.Target(VectorMath.DenseCallSites3<T>.CreateT0_3, (VectorMath.DenseCallSites3<T>.InvokeOnT0_3 ??
			(VectorMath.DenseCallSites3<T>.InvokeOnT0_3 = CallSite<Func<CallSite, T, object, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Multiply, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}))))
			.Target(VectorMath.DenseCallSites3<T>.InvokeOnT0_3, scale, (VectorMath.DenseCallSites3<T>.InvokeWithT0_3 ??
			(VectorMath.DenseCallSites3<T>.InvokeWithT0_3 = CallSite<Func<CallSite, object, T, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
			}))))
			.Target(VectorMath.DenseCallSites3<T>.InvokeWithT0_3, first2, second.getAt(secondOffset + 2u))));
		// Returns resultOffset + 3 as T through a long intermediate, exactly as MultiplyAddTriple
		// does.
		return (T)(VectorMath.DenseCallSites3<T>.CreateT0_4 ??
			(VectorMath.DenseCallSites3<T>.CreateT0_4 = CallSite<Func<CallSite, object, T>>.Create(
				Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)))))
			.Target(VectorMath.DenseCallSites3<T>.CreateT0_4, (VectorMath.DenseCallSites3<T>.IndexAccess_1 ??
			(VectorMath.DenseCallSites3<T>.IndexAccess_1 = CallSite<Func<CallSite, object, int, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType |
						CSharpArgumentInfoFlags.Constant, null)
			}))))
			.Target(VectorMath.DenseCallSites3<T>.IndexAccess_1, resultOffset, 3));
	}

	/// <summary>
	/// Adds source[sourceOffset] and source[sourceOffset + 1] onto target[targetOffset] and
	/// target[targetOffset + 1] in place; no factor is applied despite the method name. Example:
	/// target (1,1) and source (2,3) become target (3,4), with source unchanged. Nothing is
	/// returned.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CopyScaledPair<T>(uint sourceOffset, vector_fixed<T> source, uint targetOffset, vector_fixed<T> target) where T : new()
	{
		// The existing target element is passed at its compile-time type T and the source element
		// by its runtime type, and the sum is implicitly converted back to T before it is stored.
		target[targetOffset] = (T)(VectorMath.AssignmentSites<T>.CreateT0_1 ??
			(VectorMath.AssignmentSites<T>.CreateT0_1 = CallSite<Func<CallSite, object, T>>.Create(
				Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)))))
			.Target(VectorMath.AssignmentSites<T>.CreateT0_1, (VectorMath.AssignmentSites<T>.InvokeOnT0_1 ??
			(VectorMath.AssignmentSites<T>.InvokeOnT0_1 = CallSite<Func<CallSite, T, object, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}))))
			.Target(VectorMath.AssignmentSites<T>.InvokeOnT0_1, target[targetOffset], source[sourceOffset]));
		// The second element uses a separate pair of sites, so the two positions keep independent
		// cached bindings.
		target[targetOffset + 1u] = (T)(VectorMath.AssignmentSites<T>.CreateT0_2 ??
			(VectorMath.AssignmentSites<T>.CreateT0_2 = CallSite<Func<CallSite, object, T>>.Create(
				Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(VectorMath)))))
			.Target(VectorMath.AssignmentSites<T>.CreateT0_2, (VectorMath.AssignmentSites<T>.InvokeOnT0_2 ??
			(VectorMath.AssignmentSites<T>.InvokeOnT0_2 = CallSite<Func<CallSite, T, object, object>>.Create(
				Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath),
				new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}))))
			.Target(VectorMath.AssignmentSites<T>.InvokeOnT0_2, target[targetOffset + 1u], source[sourceOffset + 1u]));
	}

	/// <summary>
	/// Holds the call sites for MultiplyAddTriple. Because the class is generic, each T gets its
	/// own set of static fields. Every field starts null and is assigned by the ?? expression on
	/// the first call that reaches it.
	/// </summary>
	private static class OperatorSites<T> where T : new()
	{
		/// <summary>
		/// The suffixes _1, _2 and _3 match result elements 0, 1 and 2. The CreateT0 sites convert
		/// to T, the InvokeOnT0 sites multiply scale by a value, and the InvokeWithT0 sites add the
		/// two input elements.
		/// </summary>
		public static CallSite<Func<CallSite, object, T>> CreateT0_1;
		public static CallSite<Func<CallSite, T, object, object>> InvokeOnT0_1;
		public static CallSite<Func<CallSite, object, T, object>> InvokeWithT0_1;
		public static CallSite<Func<CallSite, object, T>> CreateT0_2;
		public static CallSite<Func<CallSite, T, object, object>> InvokeOnT0_2;
		public static CallSite<Func<CallSite, object, T, object>> InvokeWithT0_2;
		public static CallSite<Func<CallSite, object, T>> CreateT0_3;
		public static CallSite<Func<CallSite, T, object, object>> InvokeOnT0_3;
		public static CallSite<Func<CallSite, object, T, object>> InvokeWithT0_3;
		/// <summary>
		/// These two sites serve only the return expression. IndexAccess_1 binds an addition,
		/// offset plus constant 3, rather than any indexing.
		/// </summary>
		public static CallSite<Func<CallSite, object, T>> CreateT0_4;
		public static CallSite<Func<CallSite, object, int, object>> IndexAccess_1;
	}

	/// <summary>
	/// Holds the same layout of eleven sites for MultiplyAddDenseTriple, kept apart so that the
	/// dense path never shares cached bindings with the vector_fixed path.
	/// </summary>
	private static class DenseCallSites3<T> where T : new()
	{
		public static CallSite<Func<CallSite, object, T>> CreateT0_1;
		public static CallSite<Func<CallSite, T, object, object>> InvokeOnT0_1;
		public static CallSite<Func<CallSite, object, T, object>> InvokeWithT0_1;
		public static CallSite<Func<CallSite, object, T>> CreateT0_2;
		public static CallSite<Func<CallSite, T, object, object>> InvokeOnT0_2;
		public static CallSite<Func<CallSite, object, T, object>> InvokeWithT0_2;
		public static CallSite<Func<CallSite, object, T>> CreateT0_3;
		public static CallSite<Func<CallSite, T, object, object>> InvokeOnT0_3;
		public static CallSite<Func<CallSite, object, T, object>> InvokeWithT0_3;
		public static CallSite<Func<CallSite, object, T>> CreateT0_4;
		public static CallSite<Func<CallSite, object, int, object>> IndexAccess_1;
	}

	/// <summary>
	/// Holds the call sites for CopyScaledPair: a conversion and an addition site for each of its
	/// two elements, with no multiply sites because the method only adds.
	/// </summary>
	private static class AssignmentSites<T> where T : new()
	{
		public static CallSite<Func<CallSite, object, T>> CreateT0_1;
		public static CallSite<Func<CallSite, T, object, object>> InvokeOnT0_1;
		public static CallSite<Func<CallSite, object, T>> CreateT0_2;
		public static CallSite<Func<CallSite, T, object, object>> InvokeOnT0_2;
	}
}
