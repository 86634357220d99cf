/*
 * Static helpers for dense geometry: a one-sixth constant, exact tests of how far a uint lies
 * below uint.MaxValue, and a tetrahedron volume read from a dense2D matrix of corner coordinates.
 */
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
    /// True only for uint.MaxValue - 4; in the default unchecked context larger values wrap, e.g.
    /// uint.MaxValue + 4 gives 3.
    /// </summary>
    public static bool IsFourFromMax(uint value)
    {
        return value + 4 == uint.MaxValue;
    }
    public static bool IsFiveFromMax(uint value)
    {
        bool result = default(bool);
        // The first clause is implied by the second, so this is true only for uint.MaxValue - 5.
        result = (value + 4 != uint.MaxValue) && (value + 5 == uint.MaxValue);
        return result;
    }
    public static bool IsSixFromMax(uint value)
    {
        bool result = default(bool);
        // Likewise true only for uint.MaxValue - 6.
        result = value + 4 != uint.MaxValue && value + 5 != uint.MaxValue && value + 6 == uint.MaxValue;
        return result;
    }
    public static bool IsNotSevenFromMax(uint value)
    {
        return !(value + 7 == uint.MaxValue);
    }
    static internal double GetDenseEntry<T>(uint first, uint second, uint third, uint fourth, dense2D<T> matrix) where T : new()
    {
        // Forwards unchanged to SignedVolume.
        return Constants.SignedVolume(first, second, third, fourth, matrix);
    }
    /// <summary>
    /// Signed volume of the tetrahedron whose corners are the columns first, second, third and
    /// fourth of matrix: the triple product of the edges from first, times one sixth. For the
    /// corners (0,0,0), (1,0,0), (0,1,0), (0,0,1) it is 1/6; swapping two corners flips the sign.
    /// </summary>
    static internal double SignedVolume<T>(uint first, uint second, uint third, uint fourth, dense2D<T> matrix) where T : new()
    {
        double[] edges = new double[9];
        for (uint row = 0u; row < 3u; row++)
        {
            // Each matrix row is one coordinate; column first is the shared origin of the three
            // edges.
            double origin = (dynamic)matrix.getAt(row, first);
            // edges holds second - first in slots 0-2, third - first in 3-5 and fourth - first in
            // 6-8.
            edges[row] = (dynamic)matrix.getAt(row, second) - origin;
            edges[row + 3u] = (dynamic)matrix.getAt(row, third) - origin;
            edges[row + 6u] = (dynamic)matrix.getAt(row, fourth) - origin;
        }
        // Cofactor expansion along the first coordinate of the 3x3 matrix whose columns are the
        // three edges.
        double determinant = edges[0] * (edges[4] * edges[8] - edges[5] * edges[7])
            - edges[3] * (edges[1] * edges[8] - edges[2] * edges[7])
            + edges[6] * (edges[1] * edges[5] - edges[2] * edges[4]);
        return determinant * InverseSix();
    }
    public enum Dimensions
        : int
    {
        REFERENCE_DIM = 3
    }
}
