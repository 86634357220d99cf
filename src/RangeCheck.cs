using System;
using devDept.Meshing;

/// <summary>
/// Checks on the node values (sizes) that the one-dimensional mesh routines take.
/// </summary>
internal static class RangeCheck
{
    /// <summary>
    /// True when every value is positive and finite, by the rule of MutableScalar.IsPositiveFinite:
    /// zero, negatives, NaN, double.MaxValue and infinity are out of range. An empty vector
    /// returns true.
    /// </summary>
    public static bool AllPositiveFinite<T>(dense1D<T> values) where T : new()
    {
        for (uint k = 0u; k < values.GetRowCount(); k++)
        {
            double value = Convert.ToDouble(values.getAt(k));
            if (!(value > 0d && value < double.MaxValue))
                return false;
        }
        return true;
    }
}
