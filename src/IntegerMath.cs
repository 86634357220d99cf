using System;

/// <summary>
/// Fortran intrinsics used by the linear-algebra routines: MOD, SIGN and the assignment to a
/// fixed-length character variable.
/// </summary>
internal static class IntegerMath
{
    /// <summary>
    /// Remainder with the sign of the dividend, like Fortran MOD: Mod(-7, 5) is -2.
    /// </summary>
    public static int Mod(int dividend, int divisor)
    {
        return dividend % divisor;
    }

    /// <summary>
    /// The magnitude of value with the sign of sign, like Fortran SIGN: CopySign(3, -0.5) is -3. A zero
    /// sign counts as positive.
    /// </summary>
    public static double CopySign(double value, double sign)
    {
        return sign >= 0d ? Math.Abs(value) : -Math.Abs(value);
    }

    /// <summary>
    /// Assigns source to a fixed-length variable: target keeps its length, source is cut to it or
    /// padded with blanks.
    /// </summary>
    public static void AssignFixedLength(ref string target, string source)
    {
        int length = target.Length;
        target = source.Length >= length ? source.Substring(0, length) : source.PadRight(length);
    }
}
