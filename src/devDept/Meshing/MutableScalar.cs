/*
 * Wraps a single double in a mutable reference object so callers can share it, overwrite it in
 * place and receive results through it. It offers tests, min/max, clamping and ratio helpers, plus
 * interpolation over a segment, triangle, quadrangle or tetrahedron. The TryOperate methods read
 * two or three components of a vector_fixed and bind a call by member name at runtime against
 * MutableScalar's own static members, so the overload is chosen from the components' runtime
 * types. The call sites are cached per element type in the nested cache classes, and each result
 * goes through a second site that converts it to bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace devDept.Meshing
{
	internal sealed partial class MutableScalar
	{
		private double number;

		public MutableScalar()
		{
			number = 0d;
		}

		public MutableScalar(double value)
		{
			number = value;
		}

		public void SetValue(double value)
		{
			number = value;
		}

		/// <summary>
		/// Reads the field directly, so converting a null MutableScalar throws
		/// NullReferenceException.
		/// </summary>
		public static implicit operator double(MutableScalar scalar)
		{
			return scalar.number;
		}

		public MutableScalar CopyFrom(MutableScalar other)
		{
			number = other.number;
			return this;
		}

		public MutableScalar CopyFrom(double value)
		{
			number = value;
			return this;
		}

		/// <summary>
		/// Both comparisons are false for NaN, and the strict upper bound also rejects
		/// double.MaxValue and positive infinity, so only values in (0, MaxValue) pass.
		/// </summary>
		public bool IsPositiveFinite()
		{
			return number > 0d && number < double.MaxValue;
		}

		public static bool IsPositiveFiniteOf(MutableScalar scalar)
		{
			return scalar.number > 0d && scalar.number < double.MaxValue;
		}

		public bool IsZero()
		{
			return number == 0d;
		}

		public static MutableScalar CreateOne()
		{
			return new MutableScalar(1d);
		}

		public double GetValue()
		{
			return number;
		}

		public static double Identity(double value)
		{
			return value;
		}

		public void Scale(double factor)
		{
			number *= factor;
		}

		/// <summary>
		/// Returns the stored constant whatever point is passed, so a scalar acts as a field that
		/// is the same everywhere.
		/// </summary>
		public double ValueFor<Vector>(Vector point)
		{
			return number;
		}

		public void FillVector<T>(vector_fixed<T> target) where T : new()
		{
			VectorMath2.FillVector<double, T>(number, target);
		}

		/// <summary>
		/// Every pair of points gets the same weight of 1; neither argument is read.
		/// </summary>
		public double UnitWeight<Vector>(Vector first, Vector second)
		{
			return 1d;
		}

		public static bool TryMin(double first, double second, ref double result)
		{
			result = Math.Min(first, second);
			return true;
		}

		/// <summary>
		/// The result is written only after both inputs are read, so result may be the same object
		/// as first or second.
		/// </summary>
		public static bool TryMinOf(MutableScalar first, MutableScalar second, MutableScalar result)
		{
			result.number = Math.Min(first.number, second.number);
			return true;
		}

		public static bool TryMax(double first, double second, ref double result)
		{
			result = Math.Max(first, second);
			return true;
		}

		public static bool TryMaxOf(MutableScalar first, MutableScalar second, MutableScalar result)
		{
			result.number = Math.Max(first.number, second.number);
			return true;
		}

		/// <summary>
		/// The lower bound is tested first, so if lower &gt; upper a value below lower ends at
		/// lower. A NaN value fails both tests, stays NaN and the method returns false.
		/// </summary>
		public bool ClampTo(double lower, double upper)
		{
			bool changed = false;
			if (number < lower)
			{
				number = lower;
				changed = true;
			}
			else if (number > upper)
			{
				number = upper;
				changed = true;
			}
			return changed;
		}

		/// <summary>
		/// After the optional swap, second is the larger value, so the result is larger/smaller:
		/// Ratio(4, 2) and Ratio(2, 4) both give 2, and any two positive inputs give at least 1.
		/// </summary>
		public static double Ratio(double first, double second)
		{
			if (first > second)
			{
				DenseAlgorithms.Swap<double>(ref first, ref second);
			}
			return second / first;
		}

		public static bool TryBoundedRange(double t, MutableScalar lower, MutableScalar upper, MutableScalar result)
		{
			return nqz(t, lower.number, upper.number, ref result.number);
		}

		/// <summary>
		/// x and y are boxed so the binder sees their runtime types. The sites are created on the
		/// first call for each T and reused afterwards.
		/// </summary>
		public static bool TryOperate4<T>(vector_fixed<T> vector, MutableScalar first, MutableScalar second, MutableScalar third, MutableScalar fourth) where T : new()
		{
			object x = vector[0u];
			object y = vector[1u];
			if (BinaryOp4Cache<T>.ConvertSite == null)
			{
				BinaryOp4Cache<T>.ConvertSite = CreateConvertSite();
			}
			if (BinaryOp4Cache<T>.InvokeSite == null)
			{
				BinaryOp4Cache<T>.InvokeSite = CallSite<Func<CallSite, Type, object, object, MutableScalar, MutableScalar, MutableScalar, MutableScalar, object>>.Create(
					Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100423844), null, typeof(MutableScalar), BuildArguments(2, 4)));
			}
			// The Type argument matches the static-type slot built by BuildArguments, so the
			// binder looks only for static members of MutableScalar. Because MutableScalar is also
			// the binding context, its private members are candidates as well.
			object result = BinaryOp4Cache<T>.InvokeSite.Target(BinaryOp4Cache<T>.InvokeSite, typeof(MutableScalar), x, y, first, second, third, fourth);
			// Whatever the bound member returns is converted to bool by the cached conversion
			// site, which throws at runtime if the value cannot convert.
			return BinaryOp4Cache<T>.ConvertSite.Target(BinaryOp4Cache<T>.ConvertSite, result);
		}

		public static bool TryOperate5<T>(vector_fixed<T> vector, MutableScalar first, MutableScalar second, MutableScalar third, MutableScalar fourth, MutableScalar fifth) where T : new()
		{
			object x = vector[0u];
			object y = vector[1u];
			if (BinaryOp5Cache<T>.ConvertSite == null)
			{
				BinaryOp5Cache<T>.ConvertSite = CreateConvertSite();
			}
			if (BinaryOp5Cache<T>.InvokeSite == null)
			{
				BinaryOp5Cache<T>.InvokeSite = CallSite<Func<CallSite, Type, object, object, MutableScalar, MutableScalar, MutableScalar, MutableScalar, MutableScalar, object>>.Create(
					Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100423863), null, typeof(MutableScalar), BuildArguments(2, 5)));
			}
			object result = BinaryOp5Cache<T>.InvokeSite.Target(BinaryOp5Cache<T>.InvokeSite, typeof(MutableScalar), x, y, first, second, third, fourth, fifth);
			return BinaryOp5Cache<T>.ConvertSite.Target(BinaryOp5Cache<T>.ConvertSite, result);
		}

		public static bool TryOperate5Vector3<T>(vector_fixed<T> vector, MutableScalar first, MutableScalar second, MutableScalar third, MutableScalar fourth, MutableScalar fifth) where T : new()
		{
			object x = vector[0u];
			object y = vector[1u];
			object z = vector[2u];
			if (TernaryOp5Cache<T>.ConvertSite == null)
			{
				TernaryOp5Cache<T>.ConvertSite = CreateConvertSite();
			}
			if (TernaryOp5Cache<T>.InvokeSite == null)
			{
				TernaryOp5Cache<T>.InvokeSite = CallSite<Func<CallSite, Type, object, object, object, MutableScalar, MutableScalar, MutableScalar, MutableScalar, MutableScalar, object>>.Create(
					Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100423754), null, typeof(MutableScalar), BuildArguments(3, 5)));
			}
			object result = TernaryOp5Cache<T>.InvokeSite.Target(TernaryOp5Cache<T>.InvokeSite, typeof(MutableScalar), x, y, z, first, second, third, fourth, fifth);
			return TernaryOp5Cache<T>.ConvertSite.Target(TernaryOp5Cache<T>.ConvertSite, result);
		}

		/// <summary>
		/// The type parameter is never used; the number is written as text through the writer's own
		/// Write(double).
		/// </summary>
		public void WriteTo<OStream>(StreamWriter writer)
		{
			writer.Write(number);
		}

		private static CallSite<Func<CallSite, object, bool>> CreateConvertSite()
		{
			return CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(MutableScalar)));
		}

		/// <summary>
		/// Slot 0 describes the static Type receiver. The next dynamicCount slots are left dynamic
		/// so the vector components bind by their runtime type, and the rest use the MutableScalar
		/// compile-time type. For example, BuildArguments(2, 4) yields 7 entries, matching the 7
		/// arguments after CallSite in TryOperate4's delegate.
		/// </summary>
		private static IEnumerable<CSharpArgumentInfo> BuildArguments(int dynamicCount, int scalarCount)
		{
			CSharpArgumentInfo[] arguments = new CSharpArgumentInfo[1 + dynamicCount + scalarCount];
			arguments[0] = CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null);
			for (int index = 0; index < dynamicCount; index++)
			{
				arguments[1 + index] = CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null);
			}
			for (int index = 0; index < scalarCount; index++)
			{
				arguments[1 + dynamicCount + index] = CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null);
			}
			return arguments;
		}

		/// <summary>
		/// These private nri overloads differ only in arity and in double versus MutableScalar
		/// parameters, so a runtime-bound call by that name picks one from the argument types and
		/// forwards it to the matching public routine.
		/// </summary>
		private static bool nri(double t, double lower, double upper, ref double result)
		{
			return nqz(t, lower, upper, ref result);
		}

		private static bool nri(double t, MutableScalar lower, MutableScalar upper, MutableScalar result)
		{
			return TryBoundedRange(t, lower, upper, result);
		}

		private static bool nri(double x, double y, MutableScalar first, MutableScalar second, MutableScalar third, MutableScalar fourth)
		{
			return nrb(x, y, first, second, third, fourth);
		}

		private static bool nri(double x, double y, MutableScalar first, MutableScalar second, MutableScalar third, MutableScalar fourth, MutableScalar fifth)
		{
			return nrd(x, y, first, second, third, fourth, fifth);
		}

		private static bool nri(double x, double y, double z, MutableScalar first, MutableScalar second, MutableScalar third, MutableScalar fourth, MutableScalar fifth)
		{
			return nrf(x, y, z, first, second, third, fourth, fifth);
		}

		/// <summary>
		/// Linear interpolation between lower (t = 0) and upper (t = 1), as RangeInterpolator does.
		/// </summary>
		public static bool nqz(double t, double lower, double upper, ref double result)
		{
			// Example: t = 0.25, lower = 2 and upper = 6 give 2 + 0.25 × 4 = 3. A t outside [0, 1]
			// extrapolates, because nothing clamps it.
			result = lower + t * (upper - lower);
			return true;
		}

		/// <summary>
		/// Triangle interpolation: x and y are the weights of first and second, and third takes the
		/// rest, 1 - x - y, the same origin-at-the-last-corner form the face solve uses.
		/// </summary>
		public static bool nrb(double x, double y, MutableScalar first, MutableScalar second, MutableScalar third, MutableScalar result)
		{
			// Example: x = 1, y = 0 returns first; x = y = 0 returns third; x = y = 1/3 returns
			// the mean of the three corners.
			result.number = third.number + x * (first.number - third.number) + y * (second.number - third.number);
			return true;
		}

		/// <summary>
		/// Bilinear interpolation over a quadrangle with corners first (0,0), second (1,0), third
		/// (1,1) and fourth (0,1).
		/// </summary>
		public static bool nrd(double x, double y, MutableScalar first, MutableScalar second, MutableScalar third, MutableScalar fourth, MutableScalar result)
		{
			// The four weights always sum to 1. For example, x = y = 0.5 gives the plain average
			// of the four corner values.
			result.number = (1d - x) * (1d - y) * first.number + x * (1d - y) * second.number + x * y * third.number + (1d - x) * y * fourth.number;
			return true;
		}

		/// <summary>
		/// Tetrahedron interpolation: x, y and z are the weights of first, second and third, and
		/// fourth takes the rest, 1 - x - y - z.
		/// </summary>
		public static bool nrf(double x, double y, double z, MutableScalar first, MutableScalar second, MutableScalar third, MutableScalar fourth, MutableScalar result)
		{
			// Example: x = y = z = 0 returns fourth, and x = 1 with y = z = 0 returns first.
			result.number = fourth.number + x * (first.number - fourth.number) + y * (second.number - fourth.number) + z * (third.number - fourth.number);
			return true;
		}

		/// <summary>
		/// Caches two bounds so that many parameters can be interpolated without passing the
		/// scalars each time.
		/// </summary>
		internal sealed class RangeInterpolator
		{
			public double Lower;

			public double Upper;

			public RangeInterpolator()
			{
			}

			/// <summary>
			/// The bounds are copied as doubles, so later changes to the source scalars do not
			/// affect Interpolate until LoadBounds is called again.
			/// </summary>
			public bool LoadBounds(MutableScalar lower, MutableScalar upper)
			{
				Lower = lower.number;
				Upper = upper.number;
				return true;
			}

			public bool Interpolate(double t, MutableScalar result)
			{
				result.number = Lower + t * (Upper - Lower);
				return true;
			}
		}

		/// <summary>
		/// A separate generic class exists for each T, so every element type gets its own pair of
		/// call sites.
		/// </summary>
		private static class BinaryOp4Cache<T0> where T0 : new()
		{
			public static CallSite<Func<CallSite, Type, object, object, MutableScalar, MutableScalar, MutableScalar, MutableScalar, object>> InvokeSite;

			public static CallSite<Func<CallSite, object, bool>> ConvertSite;
		}

		private static class BinaryOp5Cache<T0> where T0 : new()
		{
			public static CallSite<Func<CallSite, Type, object, object, MutableScalar, MutableScalar, MutableScalar, MutableScalar, MutableScalar, object>> InvokeSite;

			public static CallSite<Func<CallSite, object, bool>> ConvertSite;
		}

		private static class TernaryOp5Cache<T0> where T0 : new()
		{
			public static CallSite<Func<CallSite, Type, object, object, object, MutableScalar, MutableScalar, MutableScalar, MutableScalar, MutableScalar, object>> InvokeSite;

			public static CallSite<Func<CallSite, object, bool>> ConvertSite;
		}
	}
}
