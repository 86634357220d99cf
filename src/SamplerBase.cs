using System;
using devDept.Meshing;

/// <summary>
/// Size-weighted lengths along a span whose target size varies linearly from a start size to an
/// end size. val measures the span in units of the local size, RoundToMultiple turns such a measure into a
/// segment count (SizeAtParameter gives the size at a parameter), and ParameterAtFraction places a node: it maps a fraction
/// of the weighted length back to the position parameter on the span.
/// </summary>
internal abstract class SamplerBase
{
    /// <summary>
    /// Length of the span measured in local sizes: the integral of 1/h over the span, with h
    /// linear from startSize to endSize. Equal sizes give length / startSize; 10 with sizes 1 and
    /// 1 gives 10. The flag is not read; every caller passes false.
    /// </summary>
    public static double val(double length, double startSize, double endSize, bool flag)
    {
        double difference = endSize - startSize;
        if (Math.Abs(difference) <= 1e-12 * Math.Max(Math.Abs(startSize), Math.Abs(endSize)))
        {
            return length / startSize;
        }
        return length * Math.Log(endSize / startSize) / difference;
    }

    /// <summary>
    /// The same measure for the span from first to second.
    /// </summary>
    public static double val<T>(vector_fixed<T> first, vector_fixed<T> second, double startSize, double endSize, bool flag) where T : new()
    {
        double sum = 0.0;
        for (uint k = 0u; k < first.size(); k++)
        {
            double d = Convert.ToDouble(second[k]) - Convert.ToDouble(first[k]);
            sum += d * d;
        }
        return val(Math.Sqrt(sum), startSize, endSize, flag);
    }

    /// <summary>
    /// Segment count for a weighted length: the nearest multiple of divisor, so 6.3 with divisor 2
    /// gives 6 and 7.2 gives 8.
    /// </summary>
    public static uint RoundToMultiple(double weightedLength, uint divisor)
    {
        return divisor * Convert.ToUInt32(Math.Round(weightedLength / divisor, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// The nearest multiple of divisor, in double.
    /// </summary>
    public static double RoundToMultiple(double value, double divisor)
    {
        return divisor * Math.Round(value / divisor, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The size at position parameter (0 at the start, 1 at the end) of the span.
    /// </summary>
    public static double SizeAtParameter(double parameter, double startSize, double endSize)
    {
        return startSize + parameter * (endSize - startSize);
    }

    /// <summary>
    /// Position parameter of the point that lies at the given fraction of the weighted length.
    /// The sizes there grow geometrically: the size at the result is
    /// startSize * (endSize / startSize)^fraction. Equal sizes give the fraction itself.
    /// </summary>
    public static double ParameterAtFraction(double fraction, double startSize, double endSize)
    {
        double difference = endSize - startSize;
        if (Math.Abs(difference) <= 1e-12 * Math.Max(Math.Abs(startSize), Math.Abs(endSize)))
        {
            return fraction;
        }
        return startSize * (Math.Pow(endSize / startSize, fraction) - 1.0) / difference;
    }
}
