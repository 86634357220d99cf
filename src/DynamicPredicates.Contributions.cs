/*
 * Two static helpers work on a triangle whose three vertex indices sit side by side in an index
 * vector, starting at offset. One adds up the three vertices' matrix segments and scales the sum
 * by the class Coefficient. The other builds 2D edge vectors from the vertex columns and takes
 * their cross product. It then writes the query point as coefficients along two edges and returns
 * the cross product.
 */
using devDept.Meshing;

internal sealed partial class DynamicPredicates<T0> : IMeshContext where T0 : new()
{
    public static void AddElementContributions<T>(matrix_fixed<T> matrix, uint offset, vector_fixed<T0> indices, vector_fixed<T> result) where T : new() //scaled sum of the three vertex segments
    {
        uint index;
        // The output length sets the loop count, so each vertex segment needs at least
        // result.size() entries.
        uint count = result.size();
        uint first = (dynamic)indices[offset];
        uint second = (dynamic)indices[offset + 1];
        uint third = (dynamic)indices[offset + 2];
        var firstSegment = matrix.seg(first); var secondSegment = matrix.seg(second); var thirdSegment = matrix.seg(third);
        for (index = 0; index < count; index++)
            result[index] = Coefficient * ((dynamic)firstSegment[index] + secondSegment[index] + thirdSegment[index]);
        return;
    }

    public static double ComputeSegmentRatio<T>(dense2D<T> points, uint offset, vector_fixed<T0> indices, vector_fixed<T> point, ref vector_fixed<T> result) where T : new() //signed cross product of two triangle edges
    {
        uint vtxi = (dynamic)indices[offset]; uint vtxj = (dynamic)indices[offset + 1]; uint vtxk = (dynamic)indices[offset + 2];

        var ij = points.data_col(vtxi);
        var jk = points.data_col(vtxj);
        var kj = points.data_col(vtxk);

        var s = new vector_fixed<T>(2); var t = new vector_fixed<T>(2);
        var v = new vector_fixed<T>(2); var vt = false;

        VectorMath.SubtractDenseGetAtIntoVector<T>(ij, points, kj, points, 0, s); VectorMath.SubtractDenseGetAtIntoVector<T>(jk, points, kj, points, 0, t); VectorMath.SubtractDenseGetAtIntoVector<T>(jk, points, ij, points, 0, v);

        var f = VectorMath2.VectorNorm<T>(s); var g = VectorMath2.VectorNorm<T>(t); var h = VectorMath2.VectorNorm<T>(v);

        // If the third difference is strictly shorter than both others, it takes t's place, and vt
        // records the swap.
        if (h < f && h < g)
        {
            t = v; g = h; vt = true;
        }

        // This is the 2D cross product. For s=(1,0) and t=(0,1) it gives 1*1-0*0=1, and its sign
        // follows the vertex order.
        double dt = (dynamic)s[0] * t[1] - (dynamic)s[1] * t[0];

        dynamic value = 0d;
        result[0] = value;
        // A point that matches the first or second vertex returns early with a 1 in that slot,
        // skipping the solve.
        if (VectorMath.AreLeadingPairsEqual<T>(0, point, ij, points))
        {
            value = 1d;
            result[0] = value;
            return dt; //returns early.
        }
        if (VectorMath.AreLeadingPairsEqual<T>(0, point, jk, points))
        {
            value = 1d;
            result[1] = value;
            return dt; //returns early.
        }
        // Collinear or coincident vertices give a dt of zero, and returning here avoids dividing
        // by zero.
        if (dt == 0)
            return 0;
        var dx = 1 / dt;
        // v is reused to hold the point's offset from the third vertex.
        VectorMath.SubtractDenseRowsIntoVector<T>(0, point, kj, points, 0, v);

        dynamic s1 = s[0]; dynamic s2 = s[1]; dynamic t1 = t[0]; dynamic t2 = t[1]; dynamic v1 = v[0]; dynamic v2 = v[1]; dynamic n0; double r0 = 0, r1 = 0;

        // The solution (s,t coefficients of the point) is written back into result.
        MeshSolver.SolveLinearPair(s1, s2, t1, t2, dx, v1, v2, ref r0, ref r1, 2);
        result[0] = (dynamic)r0; result[1] = (dynamic)r1;

        // After the swap, the first coefficient is re-expressed by subtracting the second from it.
        if (vt == true)
        {
            n0 = result[0];
            result[0] = n0 - result[1];
        }

        return dt;
    }
}
