/*
 * Computes a set of scalar coefficients and 3×3 matrices from a three-component rotation vector.
 * ComputeFromVector takes the angle t as the square root of the vector's measure. It fills eight
 * coefficients either in closed form or by truncated series. It then builds SkewMatrix and
 * SquaredSkewMatrix from the vector and combines them with pairs of coefficients into four
 * weighted matrices, two of which get 1.0 added to each diagonal entry. Those diagonal updates go
 * through dynamically bound call sites, which are created on first use and kept in static fields.
 * The constructors either zero the coefficients, compute them from a vector, or copy another
 * instance.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

/// <summary>
/// Field initializers allocate every buffer once, so each ComputeFromVector call rewrites them in
/// place. One instance can therefore be reused for many vectors, but the results for the previous
/// vector are overwritten.
/// </summary>
internal sealed class RodriguesRotation<T0> where T0 : new()
{
	/// <summary>
	/// sin(t)/t for angle t. It tends to 1 as t goes to 0, where the series branch supplies it.
	/// </summary>
	public double SinAngleRatio;

	/// <summary>
	/// (1 − cos t)/t², which is 0.5 at t = 0.
	/// </summary>
	public double CosAngleRatio;

	/// <summary>
	/// SecondOrderRatio minus CosAngleRatio, which is −1/3 at t = 0.
	/// </summary>
	public double SecondOrderDifference;

	/// <summary>
	/// (SinAngleRatio − 2·CosAngleRatio)/t², which is −1/12 at t = 0.
	/// </summary>
	public double ThirdOrderRatio;

	/// <summary>
	/// (SecondOrderDifference − 4·ThirdOrderRatio)/t², which is 1/90 at t = 0.
	/// </summary>
	public double FourthOrderRatio;

	/// <summary>
	/// (1 − SinAngleRatio)/t², that is (t − sin t)/t³, which is 1/6 at t = 0.
	/// </summary>
	public double SecondOrderRatio;

	/// <summary>
	/// (CosAngleRatio − 3·SecondOrderRatio)/t², which is −1/60 at t = 0.
	/// </summary>
	public double ThirdOrderDifference;

	/// <summary>
	/// (ThirdOrderRatio − 5·ThirdOrderDifference)/t², which is 1/630 at t = 0.
	/// </summary>
	public double FifthOrderRatio;

	private matrix_fixed<double> scratchMatrix = new matrix_fixed<double>(3u, 3u);

	/// <summary>
	/// Holds the last input vector; SkewMatrix is built from this buffer, not from the caller's
	/// vector.
	/// </summary>
	public vector_fixed<double> AxisVector = new vector_fixed<double>(3u);

	/// <summary>
	/// SinAngleRatio applied to SkewMatrix and CosAngleRatio applied to SquaredSkewMatrix, without
	/// any identity term.
	/// </summary>
	public matrix_fixed<double> ScaledCrossMatrix = new matrix_fixed<double>(3u, 3u);

	/// <summary>
	/// ScaledCrossMatrix with 1.0 added to each of its three diagonal entries.
	/// </summary>
	public matrix_fixed<double> ExponentialMatrix = new matrix_fixed<double>(3u, 3u);

	/// <summary>
	/// CosAngleRatio applied to SkewMatrix and SecondOrderRatio applied to SquaredSkewMatrix, plus
	/// 1.0 on each diagonal entry.
	/// </summary>
	public matrix_fixed<double> SecondScaledMatrix = new matrix_fixed<double>(3u, 3u);

	/// <summary>
	/// ThirdOrderRatio applied to SkewMatrix and ThirdOrderDifference applied to SquaredSkewMatrix,
	/// with no diagonal increment.
	/// </summary>
	public matrix_fixed<double> ThirdScaledMatrix = new matrix_fixed<double>(3u, 3u);

	/// <summary>
	/// FourthOrderRatio applied to SkewMatrix and FifthOrderRatio applied to SquaredSkewMatrix,
	/// with no diagonal increment.
	/// </summary>
	public matrix_fixed<double> FourthScaledMatrix = new matrix_fixed<double>(3u, 3u);

	public matrix_fixed<double> SkewMatrix = new matrix_fixed<double>(3u, 3u);

	public matrix_fixed<double> SquaredSkewMatrix = new matrix_fixed<double>(3u, 3u);

	/// <summary>
	/// Leaves all eight coefficients at zero and the matrices as the field initializers allocated
	/// them. ComputeFromVector or CopyStateFrom has to run before the results are meaningful.
	/// </summary>
	public RodriguesRotation()
	{
		SinAngleRatio = 0.0;
		CosAngleRatio = 0.0;
		SecondOrderDifference = 0.0;
		ThirdOrderRatio = 0.0;
		FourthOrderRatio = 0.0;
		SecondOrderRatio = 0.0;
		ThirdOrderDifference = 0.0;
		FifthOrderRatio = 0.0;
	}

	/// <summary>
	/// Field initializers run before this body, so every buffer ComputeFromVector writes into
	/// already exists.
	/// </summary>
	public RodriguesRotation(vector_fixed<T0> rotationVector)
	{
		ComputeFromVector(rotationVector);
	}

	/// <summary>
	/// Takes its state from source through CopyStateFrom, writing into this instance's own buffers.
	/// </summary>
	public RodriguesRotation(RodriguesRotation<T0> source)
	{
		CopyStateFrom(source);
	}

	/// <summary>
	/// Rewrites every coefficient and every derived matrix for the given vector. Example: for a
	/// vector whose measure is 1, t = 1 takes the closed-form branch. That gives SinAngleRatio ≈
	/// 0.8415, CosAngleRatio ≈ 0.4597, SecondOrderRatio ≈ 0.1585 and SecondOrderDifference ≈
	/// −0.3012.
	/// </summary>
	public void ComputeFromVector(vector_fixed<T0> rotationVector)
	{
		// num is used as the squared angle: the series below are in powers of num, and its square
		// root t is the angle.
		double num = VectorMath2.VectorNorm(rotationVector);
		double num2;
		double num3 = Math.Sqrt(num);
		VectorMath.CopyVectorToVector(rotationVector, AxisVector);
		// Above t = 0.1 the closed forms are used. At or below it (num ≤ 0.01), the repeated
		// divisions by t² would magnify cancellation in differences such as 1 − cos t, so
		// truncated series take over.
		if (num3 > 0.1)
		{
			// num4 is 1/t and num2 is 1/t². Each higher coefficient is built from lower ones and
			// then divided by t² again, so these assignments must stay in this order.
			double num4 = 1.0 / num3;
			num2 = num4 * num4;
			double num5 = Math.Sin(num3);
			SinAngleRatio = num5 * num4;
			CosAngleRatio = (1.0 - Math.Cos(num3)) * num2;
			SecondOrderRatio = (1.0 - SinAngleRatio) * num2;
			SecondOrderDifference = SecondOrderRatio - CosAngleRatio;
			ThirdOrderRatio = (SinAngleRatio - 2.0 * CosAngleRatio) * num2;
			ThirdOrderDifference = (CosAngleRatio - 3.0 * SecondOrderRatio) * num2;
			FourthOrderRatio = (SecondOrderDifference - 4.0 * ThirdOrderRatio) * num2;
			FifthOrderRatio = (ThirdOrderRatio - 5.0 * ThirdOrderDifference) * num2;
		}
		else
		{
			// Each line is the Taylor series in num = t² of the matching closed form. At num = 0
			// the eight lines give 1, 1/2, −1/3, 1/6, −1/12, −1/60, 1/90 and 1/630.
			SinAngleRatio = 1.0 + num * (-0.16666666666666666 + num * (0.008333333333333333 + num * (-0.0001984126984126984 + num * (2.7557319223985893E-06 + num * -2.505210838544172E-08))));
			CosAngleRatio = 0.5 + num * (-0.041666666666666664 + num * (0.001388888888888889 + num * (-2.48015873015873E-05 + num * 2.755731922398589E-07)));
			SecondOrderDifference = -0.3333333333333333 + num * (0.03333333333333333 + num * (-0.0011904761904761906 + num * (2.2045855379188714E-05 + num * -2.505210838544172E-07)));
			SecondOrderRatio = 0.16666666666666666 + num * (-0.008333333333333333 + num * (0.0001984126984126984 + num * (-2.7557319223985893E-06 + num * 2.505210838544172E-08)));
			ThirdOrderRatio = -0.08333333333333333 + num * (0.005555555555555556 + num * (-0.00014880952380952382 + num * (2.204585537918871E-06 + num * -2.08767569878681E-08)));
			ThirdOrderDifference = -0.016666666666666666 + num * (0.0007936507936507937 + num * (-1.6534391534391536E-05 + num * 2.0041686708353376E-07));
			FourthOrderRatio = 0.011111111111111112 + num * (-0.0005952380952380953 + num * (1.3227513227513228E-05 + num * -1.670140559029448E-07));
			FifthOrderRatio = 0.0015873015873015873 + num * (-6.613756613756614E-05 + num * (1.2025012025012026E-06 + num * -1.2847235069457292E-08));
		}
		// Both matrices are cleared first so that any entry the next two calls do not write cannot
		// carry over from an earlier vector.
		SkewMatrix.CopyFrom(0.0);
		SquaredSkewMatrix.CopyFrom(0.0);
		MatrixAlgorithms.ComputeCrossProductMatrix(AxisVector, SkewMatrix);
		// SkewMatrix is passed as both operands with SquaredSkewMatrix as the output, which is why
		// SkewMatrix must be filled first.
		MatrixKernels.MultiplyFixedDefault(SkewMatrix, SkewMatrix, SquaredSkewMatrix, 0u, 1);
		// This pairing recurs for each weighted matrix: a first coefficient goes with SkewMatrix,
		// and a second goes with SquaredSkewMatrix into the same output.
		VectorMath.ApplyScalarToMatrix(SinAngleRatio, SkewMatrix, ScaledCrossMatrix);
		VectorMath.CopyFixedVector(CosAngleRatio, 0u, SquaredSkewMatrix, 0u, ScaledCrossMatrix);
		// ScaledCrossMatrix keeps no identity term; ExponentialMatrix gets a copy of it and then
		// has its diagonal raised.
		VectorMath.CopyVectorToVector(ScaledCrossMatrix, ExponentialMatrix);
		// functorMethod returns the entry as object, so the + 1.0 and the store back at the same
		// row and column are bound at run time through the C# runtime binder.
		object obj = ExponentialMatrix.functorMethod(0u, 0u);
		// Each call site is created on first use and kept in the static cache, so later calls for
		// the same T0 reuse the binding.
		if (CallSiteCache.FirstDiagonalStoreSite == null)
		{
			CallSiteCache.FirstDiagonalStoreSite = CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100410211), null, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[4]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		if (CallSiteCache.FirstDiagonalAddSite == null)
		{
			CallSiteCache.FirstDiagonalAddSite = CallSite<Func<CallSite, object, double, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
			}));
		}
		// The add site sums the (0,0) entry with 1.0, and the store site writes the result back at
		// (0,0). Rows 1 and 2 repeat this with their own cached sites.
		CallSiteCache.FirstDiagonalStoreSite.Target(CallSiteCache.FirstDiagonalStoreSite, ExponentialMatrix, 0, 0, CallSiteCache.FirstDiagonalAddSite.Target(CallSiteCache.FirstDiagonalAddSite, obj, 1.0));
		object obj2 = ExponentialMatrix.functorMethod(1u, 1u);
		if (CallSiteCache.SecondDiagonalStoreSite == null)
		{
			CallSiteCache.SecondDiagonalStoreSite = CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100410230), null, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[4]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		if (CallSiteCache.SecondDiagonalAddSite == null)
		{
			CallSiteCache.SecondDiagonalAddSite = CallSite<Func<CallSite, object, double, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
			}));
		}
		CallSiteCache.SecondDiagonalStoreSite.Target(CallSiteCache.SecondDiagonalStoreSite, ExponentialMatrix, 1, 1, CallSiteCache.SecondDiagonalAddSite.Target(CallSiteCache.SecondDiagonalAddSite, obj2, 1.0));
		object obj3 = ExponentialMatrix.functorMethod(2u, 2u);
		if (CallSiteCache.ThirdDiagonalStoreSite == null)
		{
			CallSiteCache.ThirdDiagonalStoreSite = CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100410121), null, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[4]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		if (CallSiteCache.ThirdDiagonalAddSite == null)
		{
			CallSiteCache.ThirdDiagonalAddSite = CallSite<Func<CallSite, object, double, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
			}));
		}
		CallSiteCache.ThirdDiagonalStoreSite.Target(CallSiteCache.ThirdDiagonalStoreSite, ExponentialMatrix, 2, 2, CallSiteCache.ThirdDiagonalAddSite.Target(CallSiteCache.ThirdDiagonalAddSite, obj3, 1.0));
		// SecondScaledMatrix follows the same construction, using CosAngleRatio and
		// SecondOrderRatio, and then gets the same +1.0 on each diagonal entry.
		VectorMath.ApplyScalarToMatrix(CosAngleRatio, SkewMatrix, SecondScaledMatrix);
		VectorMath.CopyFixedVector(SecondOrderRatio, 0u, SquaredSkewMatrix, 0u, SecondScaledMatrix);
		// These three diagonal updates use the Alt call sites, which are separate from the ones
		// used for ExponentialMatrix.
		object obj4 = SecondScaledMatrix.functorMethod(0u, 0u);
		if (CallSiteCache.AltFirstDiagonalStoreSite == null)
		{
			CallSiteCache.AltFirstDiagonalStoreSite = CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100410116), null, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[4]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		if (CallSiteCache.AltFirstDiagonalAddSite == null)
		{
			CallSiteCache.AltFirstDiagonalAddSite = CallSite<Func<CallSite, object, double, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
			}));
		}
		CallSiteCache.AltFirstDiagonalStoreSite.Target(CallSiteCache.AltFirstDiagonalStoreSite, SecondScaledMatrix, 0, 0, CallSiteCache.AltFirstDiagonalAddSite.Target(CallSiteCache.AltFirstDiagonalAddSite, obj4, 1.0));
		object obj5 = SecondScaledMatrix.functorMethod(1u, 1u);
		if (CallSiteCache.AltSecondDiagonalStoreSite == null)
		{
			CallSiteCache.AltSecondDiagonalStoreSite = CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100410135), null, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[4]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		if (CallSiteCache.AltSecondDiagonalAddSite == null)
		{
			CallSiteCache.AltSecondDiagonalAddSite = CallSite<Func<CallSite, object, double, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
			}));
		}
		CallSiteCache.AltSecondDiagonalStoreSite.Target(CallSiteCache.AltSecondDiagonalStoreSite, SecondScaledMatrix, 1, 1, CallSiteCache.AltSecondDiagonalAddSite.Target(CallSiteCache.AltSecondDiagonalAddSite, obj5, 1.0));
		object obj6 = SecondScaledMatrix.functorMethod(2u, 2u);
		if (CallSiteCache.AltThirdDiagonalStoreSite == null)
		{
			CallSiteCache.AltThirdDiagonalStoreSite = CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100410154), null, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[4]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		if (CallSiteCache.AltThirdDiagonalAddSite == null)
		{
			CallSiteCache.AltThirdDiagonalAddSite = CallSite<Func<CallSite, object, double, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(RodriguesRotation<T0>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
			}));
		}
		CallSiteCache.AltThirdDiagonalStoreSite.Target(CallSiteCache.AltThirdDiagonalStoreSite, SecondScaledMatrix, 2, 2, CallSiteCache.AltThirdDiagonalAddSite.Target(CallSiteCache.AltThirdDiagonalAddSite, obj6, 1.0));
		// ThirdScaledMatrix and FourthScaledMatrix use the remaining four coefficients in the same
		// pairing but get no diagonal increment.
		VectorMath.ApplyScalarToMatrix(ThirdOrderRatio, SkewMatrix, ThirdScaledMatrix);
		VectorMath.CopyFixedVector(ThirdOrderDifference, 0u, SquaredSkewMatrix, 0u, ThirdScaledMatrix);
		VectorMath.ApplyScalarToMatrix(FourthOrderRatio, SkewMatrix, FourthScaledMatrix);
		VectorMath.CopyFixedVector(FifthOrderRatio, 0u, SquaredSkewMatrix, 0u, FourthScaledMatrix);
	}

	/// <summary>
	/// Copies all eight coefficients and the eight vector and matrix buffers that ComputeFromVector
	/// writes, then returns this so calls can be chained. source must not be null, because its
	/// fields are read directly.
	/// </summary>
	public RodriguesRotation<T0> CopyStateFrom(RodriguesRotation<T0> source)
	{
		SinAngleRatio = source.SinAngleRatio;
		CosAngleRatio = source.CosAngleRatio;
		SecondOrderDifference = source.SecondOrderDifference;
		SecondOrderRatio = source.SecondOrderRatio;
		ThirdOrderRatio = source.ThirdOrderRatio;
		ThirdOrderDifference = source.ThirdOrderDifference;
		FourthOrderRatio = source.FourthOrderRatio;
		FifthOrderRatio = source.FifthOrderRatio;
		VectorMath.CopyVectorToVector(source.AxisVector, AxisVector);
		VectorMath.CopyVectorToVector(source.ScaledCrossMatrix, ScaledCrossMatrix);
		VectorMath.CopyVectorToVector(source.ExponentialMatrix, ExponentialMatrix);
		VectorMath.CopyVectorToVector(source.SecondScaledMatrix, SecondScaledMatrix);
		VectorMath.CopyVectorToVector(source.ThirdScaledMatrix, ThirdScaledMatrix);
		VectorMath.CopyVectorToVector(source.FourthScaledMatrix, FourthScaledMatrix);
		VectorMath.CopyVectorToVector(source.SkewMatrix, SkewMatrix);
		VectorMath.CopyVectorToVector(source.SquaredSkewMatrix, SquaredSkewMatrix);
		return this;
	}

	/// <summary>
	/// Static within a generic class, so every instance with the same T0 shares these call sites.
	/// Each pair holds an add site and a store site for one diagonal entry: the plain names serve
	/// ExponentialMatrix and the Alt names serve SecondScaledMatrix. Each field stays null until
	/// the first ComputeFromVector call.
	/// </summary>
	private static class CallSiteCache
	{
		public static CallSite<Func<CallSite, object, double, object>> FirstDiagonalAddSite;

		public static CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>> FirstDiagonalStoreSite;

		public static CallSite<Func<CallSite, object, double, object>> SecondDiagonalAddSite;

		public static CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>> SecondDiagonalStoreSite;

		public static CallSite<Func<CallSite, object, double, object>> ThirdDiagonalAddSite;

		public static CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>> ThirdDiagonalStoreSite;

		public static CallSite<Func<CallSite, object, double, object>> AltFirstDiagonalAddSite;

		public static CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>> AltFirstDiagonalStoreSite;

		public static CallSite<Func<CallSite, object, double, object>> AltSecondDiagonalAddSite;

		public static CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>> AltSecondDiagonalStoreSite;

		public static CallSite<Func<CallSite, object, double, object>> AltThirdDiagonalAddSite;

		public static CallSite<Action<CallSite, matrix_fixed<double>, int, int, object>> AltThirdDiagonalStoreSite;
	}
}
