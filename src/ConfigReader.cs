using System;

/// <summary>
/// Length of a two-component vector.
/// </summary>
internal sealed class ConfigReader
{
    public ConfigReader()
    {
    }

    /// <summary>
    /// Returns sqrt(x^2 + y^2) without overflow or needless underflow: the larger magnitude is
    /// factored out first.
    /// </summary>
    public double Hypotenuse(double x, double y)
    {
        double larger = Math.Max(Math.Abs(x), Math.Abs(y));
        double smaller = Math.Min(Math.Abs(x), Math.Abs(y));
        if (smaller == 0d)
        {
            return larger;
        }
        return larger * Math.Sqrt(1d + (smaller / larger) * (smaller / larger));
    }
}
