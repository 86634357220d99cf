using System;
using devDept.Meshing;

/// <summary>
/// Generates a plane rotation that zeroes the second component of a vector.
/// </summary>
internal class RotationGenerator
{
    private ParameterProvider parameterProvider;

    public RotationGenerator(ParameterProvider parameterProvider)
    {
        this.parameterProvider = parameterProvider;
    }

    public RotationGenerator()
    {
        parameterProvider = new ParameterProvider();
    }

    /// <summary>
    /// Finds cosine, sine and r with [cosine sine; -sine cosine] * [f; g] = [r; 0]. The cosine is
    /// never negative and r takes the sign of f; g = 0 gives the identity and f = 0 a quarter
    /// turn. Inputs near the overflow or underflow limits are scaled first.
    /// </summary>
    public void GenerateRotation(double f, double g, ref double cosine, ref double sine, ref double r)
    {
        double safeMinimum, safeMaximum, rootMinimum, rootMaximum;
        double absF, absG, length, unit, scaledF, scaledG;

        // The safe minimum, asked with the same code as in Scaler.
        safeMinimum = parameterProvider.GetParameter(BinderNames.itd(-100406281));
        safeMaximum = 1d / safeMinimum;
        rootMinimum = Math.Sqrt(safeMinimum);
        rootMaximum = Math.Sqrt(safeMaximum / 2d);
        absF = Math.Abs(f);
        absG = Math.Abs(g);
        if (g == 0d)
        {
            cosine = 1d;
            sine = 0d;
            r = f;
        }
        else if (f == 0d)
        {
            cosine = 0d;
            sine = g > 0d ? 1d : -1d;
            r = absG;
        }
        else if (absF > rootMinimum && absF < rootMaximum && absG > rootMinimum && absG < rootMaximum)
        {
            length = Math.Sqrt(f * f + g * g);
            cosine = absF / length;
            r = f > 0d ? length : -length;
            sine = g / r;
        }
        else
        {
            unit = Math.Min(safeMaximum, Math.Max(safeMinimum, Math.Max(absF, absG)));
            scaledF = f / unit;
            scaledG = g / unit;
            length = Math.Sqrt(scaledF * scaledF + scaledG * scaledG);
            cosine = Math.Abs(scaledF) / length;
            r = f > 0d ? length : -length;
            sine = scaledG / r;
            r *= unit;
        }
    }
}
