using devDept.Meshing;

partial class Constants : DenseMathBase
{
    public Constants()
    {
        return;
    }
    public static double InverseSix()
    {
        double result = 0d;
        result = 1 / 6.0;
        return result;
    }
    /// <summary>
    /// True only for uint.MaxValue − 4. In an unchecked context uint addition wraps, so larger
    /// values never match.
    /// </summary>
    public static bool IsFourFromMax(uint value)
    {
        return value + 4 == uint.MaxValue;
    }
    /// <summary>
    /// True only for uint.MaxValue − 5.
    /// </summary>
    public static bool IsFiveFromMax(uint value)
    {
        bool result = default(bool);
        result = (value + 4 != uint.MaxValue) && (value + 5 == uint.MaxValue);
        return result;
    }
    public static bool IsSixFromMax(uint value)
    {
        bool result = default(bool);
        result = value + 4 != uint.MaxValue && value + 5 != uint.MaxValue && value + 6 == uint.MaxValue;
        return result;
    }
    /// <summary>
    /// False only for uint.MaxValue − 7.
    /// </summary>
    public static bool IsNotSevenFromMax(uint value)
    {
        return !(value + 7 == uint.MaxValue);
    }
    static internal double GetDenseEntry<T>(uint first, uint second, uint third, uint fourth, dense2D<T> matrix) where T : new()
    {
        return Constants.exw(first, second, third, fourth, matrix);
    }
    public enum Dimensions
        : int
    {
        REFERENCE_DIM = 3
    }
}
