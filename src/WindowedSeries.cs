/*
 * Holds a 17-entry weight table centred on index 8 and looks entries up by the signed distance
 * between an index and a reference. Initialize puts factor^k above the centre and its reciprocal
 * below, where factor starts at total^(1/steps) and stops growing at step steps. ValueAt clamps
 * the distance to halfWidth. set_ref fixes the reference used by the one-argument lookups, and
 * CurrentValue reads one end of the window. Reads and arithmetic on T0 go through cached dynamic
 * call sites, so T0 must convert from and to double and compare with double at run time, or those
 * calls throw.
 */
using System;

internal sealed partial class WindowedSeries<T0> : BoundsBox where T0 : new()
{
	/// <summary>
	/// How far either side of the reference a lookup may reach; Initialize caps it at 8.
	/// </summary>
	protected uint halfWidth;

	/// <summary>
	/// Reference used by ValueAt(index), NodeWeight and CurrentValue; Initialize resets it to 0.
	/// </summary>
	protected uint offset;

	internal enum WindowSize
	{
		// weights on each side of the centre index 8
		MaxOffset = 8
	}

	/// <summary>
	/// Entries 8+k and 8-k hold the weights for distances +k and -k, so the table spans distances
	/// -8 to 8.
	/// </summary>
	protected devDept.Meshing.vector_fixed<T0> weights = new devDept.Meshing.vector_fixed<T0>(2u * Convert.ToUInt32(WindowedSeries<T0>.WindowSize.MaxOffset) + 1u);

	/// <summary>
	/// With the default steps of 0, halfWidth is 0, so every lookup reads entry 8.
	/// </summary>
	public WindowedSeries(double total = 1d, uint steps = 0u)
	{
		Initialize(total, steps);
	}

	/// <summary>
	/// Each site is created on first use and then reused; static fields of a generic class are
	/// separate for each T0, so every closed type builds its own.
	/// </summary>
	private static class ArithmeticSites
	{
		public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, devDept.Meshing.vector_fixed<T0>, object>> StoreSite;

		public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ElementReadSite;

		public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, double, object, object>> DivideSite;

		public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> ElementConvertSite;
	}

	private static class ComparisonSites
	{
		public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>> LessThanSite;

		public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, bool>> IsTrueSite;
	}

	private static class ConversionSites
	{
		public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double>> DoubleConvertSite;
	}

	public void Initialize(double total, uint steps)
	{
		uint step;
		double factor = 1d;
		object boxed;
		double baseFactor;
		uint size = Convert.ToUInt32(WindowedSeries<T0>.WindowSize.MaxOffset);
		halfWidth = Math.Min(steps, size);
		offset = 0u;
		object one = 1d;
		// Invokes a method, resolved at run time by a name string, on weights with the boxed value
		// 1.0 and discards its result; this happens even when steps is 0.
		if (WindowedSeries<T0>.ArithmeticSites.StoreSite == null)
			WindowedSeries<T0>.ArithmeticSites.StoreSite = System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, devDept.Meshing.vector_fixed<T0>, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100416907), (System.Collections.Generic.IEnumerable<Type>)null, typeof(WindowedSeries<T0>), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { 
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, (string)null), 
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null) }));
		WindowedSeries<T0>.ArithmeticSites.StoreSite.Target((System.Runtime.CompilerServices.CallSite)WindowedSeries<T0>.ArithmeticSites.StoreSite, weights, one);
		if (steps == 0u)
			return;
		// Example: total 4 and steps 2 give baseFactor 2. Entries 9 and 10 become 2 and 4, and
		// entries 7 and 6 become 0.5 and 0.25. Entries 11 to 16 then stay 4, and entries 0 to 5
		// stay 0.25.
		baseFactor = factor = Math.Pow(total, 1d / steps);
		for (step = 1u; step <= size; step++)
		{
			boxed = factor;
			devDept.Meshing.vector_fixed<T0> upper = weights;
			uint upperIndex = 8u + step;
			if (WindowedSeries<T0>.ArithmeticSites.ElementReadSite == null)
				WindowedSeries<T0>.ArithmeticSites.ElementReadSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(T0), typeof(WindowedSeries<T0>)));
			// The runtime binder converts the boxed double to T0; a T0 with no such conversion
			// throws here.
			upper[upperIndex] = WindowedSeries<T0>.ArithmeticSites.ElementReadSite.Target((System.Runtime.CompilerServices.CallSite)WindowedSeries<T0>.ArithmeticSites.ElementReadSite, boxed);
			devDept.Meshing.vector_fixed<T0> lower = weights;
			uint lowerIndex = 8u - step;
			if (WindowedSeries<T0>.ArithmeticSites.ElementConvertSite == null)
				WindowedSeries<T0>.ArithmeticSites.ElementConvertSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(T0), typeof(WindowedSeries<T0>)));
			Func<System.Runtime.CompilerServices.CallSite, object, T0> convert = WindowedSeries<T0>.ArithmeticSites.ElementConvertSite.Target;
			System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T0>> convertSite = WindowedSeries<T0>.ArithmeticSites.ElementConvertSite;
			if (WindowedSeries<T0>.ArithmeticSites.DivideSite == null)
				WindowedSeries<T0>.ArithmeticSites.DivideSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, double, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Divide, typeof(WindowedSeries<T0>), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.Constant, (string)null), 
				Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null) }));
			// The reciprocal is a double division on the boxed value, so total 0 makes the factor
			// 0 and these entries infinite before conversion to T0.
			lower[lowerIndex] = convert((System.Runtime.CompilerServices.CallSite)convertSite, WindowedSeries<T0>.ArithmeticSites.DivideSite.Target((System.Runtime.CompilerServices.CallSite)WindowedSeries<T0>.ArithmeticSites.DivideSite, 1d, boxed));
			// When steps is below 8, factor freezes at total after step steps, and the outer
			// entries repeat total and 1/total.
			if (step < steps)
				factor *= baseFactor;
		}
	}

	/// <summary>
	/// Clamps index to reference plus or minus halfWidth, which keeps 8 + index - reference within
	/// 0..16 and stops the unsigned subtraction from wrapping. Example: halfWidth 2, reference 5
	/// and index 9 clamp to 7 and read entry 10.
	/// </summary>
	public double ValueAt(uint reference, uint index)
	{
		if (index > reference + halfWidth)
			index = reference + halfWidth;
		else if (index + halfWidth < reference)
			index = reference - halfWidth;
		object entry = weights[8u + index - reference];
		if (WindowedSeries<T0>.ConversionSites.DoubleConvertSite == null)
			WindowedSeries<T0>.ConversionSites.DoubleConvertSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(WindowedSeries<T0>)));
		return WindowedSeries<T0>.ConversionSites.DoubleConvertSite.Target((System.Runtime.CompilerServices.CallSite)WindowedSeries<T0>.ConversionSites.DoubleConvertSite, entry);

	}

	/// <summary>
	/// Uses the column counts of the two matrices as the reference and the index.
	/// </summary>
	public double PairWeight<V>(devDept.Meshing.dense2D<V> reference, devDept.Meshing.dense2D<V> current) where V : new()
	{
		return ValueAt(reference.cols(), current.cols());
	}

	public void set_ref(uint reference)
	{
		offset = reference;
	}

	public void set_ref<V>(devDept.Meshing.dense2D<V> reference) where V : new()
	{
		set_ref(reference.cols());
	}

	/// <summary>
	/// Looks up relative to the reference stored by set_ref, which is 0 after Initialize.
	/// </summary>
	public double ValueAt(uint index)
	{
		return ValueAt(offset, index);
	}

	public double NodeWeight<V>(devDept.Meshing.dense2D<V> current) where V : new()
	{
		return ValueAt(current.cols());
	}

	/// <summary>
	/// Entry 9 is below 1 when the first factor is below 1. In that case index 0 is used, which
	/// clamps to offset - halfWidth; otherwise offset + halfWidth is used. With total 4 and steps 2
	/// this returns entry 10, which is 4. With total 0.25, steps 2 and offset 5 it returns entry 6,
	/// which is also 4. With offset 0 it reads entry 8.
	/// </summary>
	public double CurrentValue()
	{
		object next = weights[9u];
		if (WindowedSeries<T0>.ComparisonSites.IsTrueSite == null)
			WindowedSeries<T0>.ComparisonSites.IsTrueSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsTrue, typeof(WindowedSeries<T0>), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null) }));
		Func<System.Runtime.CompilerServices.CallSite, object, bool> isTrue = WindowedSeries<T0>.ComparisonSites.IsTrueSite.Target;
		System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, bool>> isTrueSite = WindowedSeries<T0>.ComparisonSites.IsTrueSite;
		if (WindowedSeries<T0>.ComparisonSites.LessThanSite == null)
			WindowedSeries<T0>.ComparisonSites.LessThanSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.LessThan, typeof(WindowedSeries<T0>), (System.Collections.Generic.IEnumerable<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo>)new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, (string)null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.Constant, (string)null) }));
		// The dynamic LessThan yields an object, and IsTrue turns it into the bool that chooses
		// the index.
		uint index = isTrue((System.Runtime.CompilerServices.CallSite)isTrueSite, WindowedSeries<T0>.ComparisonSites.LessThanSite.Target((System.Runtime.CompilerServices.CallSite)WindowedSeries<T0>.ComparisonSites.LessThanSite, next, 1d)) ? 0u : offset + halfWidth;
		return ValueAt(index);

	}

}
