/*
 * Computes edge-based quantities for triangles, each given as three consecutive node ids in a
 * list, with node coordinates stored as columns of a dense matrix. compute_norm gives the squared
 * length of each side. FindMaxIndex uses those squared lengths to pick the longest side, and
 * SumOfSquareRoots turns them into a perimeter. ChooseTriangleVertex builds a normal by crossing
 * two edge vectors, and ScatterTriangleColumns writes two edge vectors into a matrix.
 */
using System;
using devDept.Meshing;

internal sealed partial class DynamicPredicates<T0> : IMeshContext where T0 : new()
{

    public static void ChooseTriangleVertex<T>(dense2D<T> elements, uint element, vector_fixed<T0> vertices, ref vector_fixed<T> maxNormal) where T : new()
    {
        uint p1 = elements.data_col(Convert.ToUInt32(vertices[element]));
        uint p2 = elements.data_col(Convert.ToUInt32(vertices[element + 1]));
        uint p3 = elements.data_col(Convert.ToUInt32(vertices[element + 2]));
        vector_fixed<T> vec1 = new vector_fixed<T>(3);
        vector_fixed<T> vec2 = new vector_fixed<T>(3);
        VectorMath.SubtractGetAtToFixed<T>(p1, elements, p3, elements, 0, vec1);
        VectorMath.SubtractGetAtToFixed<T>(p2, elements, p3, elements, 0, vec2);
        VectorMath.SubtractGetAtToFixed<T>(p2, elements, p1, elements, 0, maxNormal);
        double norm1 = VectorMath2.VectorNorm<T>(vec1);
        double norm2 = VectorMath2.VectorNorm<T>(vec2);
        double maxNorm = VectorMath2.VectorNorm<T>(maxNormal);

        // If the p1–p2 edge is longer than the shorter of the two edges meeting at p3, it crosses
        // those two edges. Otherwise it crosses the p1–p3 edge with the p1–p2 edge.
        if (maxNorm > Math.Min(norm1, norm2))
        {
            VectorMath.CrossProductVectors<T>(0, vec1, 0, vec2, 0, maxNormal);
        }
        else
        {
            VectorMath.CrossProductVectors<T>(0, vec1, 0, maxNormal, 0, vec2);
            // The cross product was written into vec2, so the ref is rebound to that vector and
            // the caller receives it.
            maxNormal = vec2;
        }
    }

    public static void FindMaxIndex<T>(dense2D<T> elements, uint element, vector_fixed<T0> vertices, ref uint index, ref double maxNorm) where T : new()
    {
        double norm1v = 0, norm2v = 0, norm3v = 0;
        compute_norm(elements, element, vertices, ref norm1v, ref norm2v, ref norm3v);
        index = 0;
        maxNorm = norm1v;
        // Strict comparisons keep the lower index on ties. Squared sides 4, 9, 9 give index 1 and
        // maxNorm 9, which is a squared length.
        if (norm2v > maxNorm) { maxNorm = norm2v; index = 1; }
        if (norm3v > maxNorm) { maxNorm = norm3v; index = 2; }
    }

    public static double SumOfSquareRoots<T>(dense2D<T> elements, uint element, vector_fixed<T0> vertices) where T : new()
    {
        double norm1v = 0, norm2v = 0, norm3v = 0;
        compute_norm(elements, element, vertices, ref norm1v, ref norm2v, ref norm3v);
        // Square roots turn the squared sides into lengths, so squared sides 9, 16, 25 give 3 + 4
        // + 5 = 12.
        return Math.Sqrt(norm1v) + Math.Sqrt(norm2v) + Math.Sqrt(norm3v);
    }

    /// <summary>
    /// Squared lengths of the three sides of the triangle whose node ids start at element in
    /// vertices: side i is the one opposite node i.
    /// </summary>
    private static void compute_norm<T>(dense2D<T> elements, uint element, vector_fixed<T0> vertices, ref double norm1v, ref double norm2v, ref double norm3v) where T : new()
    {
        double[] side = new double[3];
        for (uint i = 0; i < 3; i++)
        {
            // For i = 0 this pairs nodes 1 and 2, which makes side i the one opposite node i.
            uint first = Convert.ToUInt32(vertices[element + (i + 1) % 3]);
            uint second = Convert.ToUInt32(vertices[element + (i + 2) % 3]);
            // Summing over every row of elements means the length covers however many coordinate
            // rows the matrix has.
            for (uint r = 0; r < elements.rows(); r++)
            {
                double d = Convert.ToDouble(elements.getAt(r, second)) - Convert.ToDouble(elements.getAt(r, first));
                side[i] += d * d;
            }
        }
        norm1v = side[0];
        norm2v = side[1];
        norm3v = side[2];
    }

    public static void ScatterTriangleColumns<T>(dense2D<T> elements, uint element, dense2D<T0> g, matrix_fixed<T> grad) where T : new()
    {

        dynamic p1 = g.getAt(element);
        dynamic p2 = g.getAt(element + 1);
        dynamic p3 = g.getAt(element + 2);


        // Column 0 of grad gets the difference of the p1 and p3 coordinate columns, and column 1
        // the p2 and p3 difference, over grad.rows() rows.
        VectorMath.SubtractDenseRows(elements.data_col(p1), elements, elements.data_col(p3), elements, grad.data_col(0), grad, grad.rows());
        VectorMath.SubtractDenseRows(elements.data_col(p2), elements, elements.data_col(p3), elements, grad.data_col(1), grad, grad.rows());
    }

}
