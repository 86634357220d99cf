/*
 * Static helpers for a flat index array in which a triangle's vertices sit in three consecutive
 * entries from a base offset. They test whether an index belongs to a triangle, find the position
 * of the remaining corner from two known ones, copy two rotated entries from xy, and build a
 * normal from node columns.
 */
using System;
using devDept.Meshing;


internal sealed partial class DynamicPredicates<T0> : IMeshContext where T0 : new()
{
    public static bool IsIndexOnFace(uint index, uint triangle, vector_fixed<T0> triVertices)
    {
        dynamic v1 = triVertices[triangle];
        dynamic v2 = triVertices[triangle + 1];
        dynamic v3 = triVertices[triangle + 2];

        return index == v1 || index == v2 || index == v3;
    }

    public static uint GetEdgeVertex(Edge<T0> edge, uint triangle, vector_fixed<T0> triVertices)
    {
        dynamic n1 = edge.GetNode(0);
        dynamic n2 = edge.GetNode(1);

        return GetThirdVertex(n1, n2, triangle, triVertices);
    }

    public static uint GetThirdVertex(uint index, uint other, uint triangle, vector_fixed<T0> triVertices)
    {
        uint a = FindMatchIndex(index, triangle, triVertices);
        uint b = FindMatchIndex(other, triangle, triVertices);


        uint c = UInt32.MaxValue;

        if (index != other)
        {
            if (a != UInt32.MaxValue && b != UInt32.MaxValue)
            {
                // Positions 0, 1 and 2 sum to 3, so the two known positions give the third; for
                // example a = 0 and b = 2 give c = 1.
                c = 3 - a - b;
            }
        }


        return c;
    }

    public static uint WriteTriangleIndices(uint triangle, uint i, dynamic xy, uint k, vector_fixed<T0> triVertices)
    {
        // Row `triangle` picks a cyclic pair: 0 copies xy[i+1], xy[i+2]; 1 copies xy[i+2], xy[i];
        // 2 copies xy[i], xy[i+1]. A value above 2 runs past the table.
        uint[] p1 = { 1, 2, 0, 1 };


        triVertices[k] = xy[i + p1[triangle]];

        k++;


        triVertices[k] = xy[i + p1[triangle + 1]];

        k++;


        // k is now two past its start, ready for the next write.
        return k;
    }

    public static uint ReadVertexIndex(uint triangle, uint i, dynamic xy, uint k, vector_fixed<T0> triVertices)
    {
        return WriteTriangleIndices(triangle, i, xy, k, triVertices);
    }

    public static void OrientTriangle<T>(matrix_fixed<T> nodes, uint nodeIndex, vector_fixed<T0> triVertices, ref vector_fixed<T> normal) where T : new()
    {
        dynamic vIndex = triVertices[nodeIndex];

        uint r = nodes.data_col(vIndex);

        dynamic v2Index = triVertices[nodeIndex + 1];

        uint s = nodes.data_col(v2Index);

        dynamic v3Index = triVertices[nodeIndex + 2];

        uint t = nodes.data_col(v3Index);

        vector_fixed<T> p0 = new vector_fixed<T>(3u);

        vector_fixed<T> p1 = new vector_fixed<T>(3u);

        VectorMath.SubtractVectors<T>(r, nodes, t, nodes, 0, p0);
        VectorMath.SubtractVectors<T>(s, nodes, t, nodes, 0, p1);

        VectorMath.SubtractVectors<T>(s, nodes, r, nodes, 0, normal);

        double n1 = VectorMath2.VectorNorm<T>(p0);
        double n2 = VectorMath2.VectorNorm<T>(p1);

        // When the third difference is longer than the shorter edge, p0 × p1 gives the normal.
        // Otherwise p0 is crossed with that difference into p1, and p1 becomes the normal.
        if (VectorMath2.VectorNorm<T>(normal) > Math.Min(n1, n2))
        {
            VectorMath.CrossProductVectors<T>(0, p0, 0, p1, 0, normal);
            return;
        }

        VectorMath.CrossProductVectors<T>(0, p0, 0, normal, 0, p1);

        normal = p1;
    }
}
