/*
 * Wraps three node ids of a triangle in a fixed vector and answers mesh-element queries about it.
 * Constructors fill the vector from single ids, an edge plus a node, another vector or a row of a
 * dense array. Structural queries compare or reorder those ids. Geometric queries take a point
 * array and pass it, with slot offset 0 and the node vector, to static helpers of this class.
 * Element counts are constants: every count method returns 3 whatever argument it gets.
 */
using System;
using System.Collections.Generic;
using devDept.Meshing;

internal sealed partial class DynamicPredicates<T0> : IMeshContext where T0 : new()
{
    /// <summary>
    /// The triangle's node ids, one per slot 0 to 2; the flip methods reorder it in place.
    /// </summary>
    public vector_fixed<T0> NodeVector;
    static double Coefficient = 1.0 / 3.0;
    /// <summary>
    /// Sizes of a triangle, under the names its callers use: three vertices, three edges.
    /// </summary>
    public enum VertexCount2
    {
        /// <summary>
        /// Every member has the value 3, so they compare equal and are interchangeable as numbers.
        /// </summary>
        Triangle = 3,
        Three = 3,
        MayBeBoundary = 3,
        Value = 3,
        max_nr_nodes = 3,
        Edges = 3,
        Vertices = 3
    }
    public DynamicPredicates()
    {
        this.NodeVector = new vector_fixed<T0>(3);
    }
    public DynamicPredicates(uint node)
    {
        // Going through dynamic lets the uint be converted to T0 at run time, since T0 has no
        // numeric constraint.
        dynamic i = node;
        // The same id goes into all three slots, so the triangle starts with one repeated node.
        this.NodeVector = new vector_fixed<T0>(i, i, i);
    }
    public DynamicPredicates(uint first, uint second, uint third)
    {
        dynamic i = first;
        dynamic j = second;
        dynamic k = third;
        this.NodeVector = new vector_fixed<T0>(i, j, k);
    }
    public DynamicPredicates(Edge<T0> edge, uint node)
    {
        // Slot 2 is written after the edge's nodes are copied in, so it holds the given node.
        this.NodeVector = new vector_fixed<T0>(3);
        VectorMath.CopyVectorPair<T0>(0, edge.nodes(), 0, this.NodeVector);
        dynamic value = node;
        this.NodeVector[2] = value;
    }
    public DynamicPredicates(vector_fixed<T0> source)
    {
        NodeVector = new vector_fixed<T0>(0u, ref source);
    }
    public DynamicPredicates(uint index, dense2D<T0> points)
    {
        NodeVector = new vector_fixed<T0>(3u);
        // Three entries are taken from points starting at the given index, and the vector is sized
        // for exactly that count.
        VectorMath.CopyDense1DToVector<T0, T0>(index, points, 0, NodeVector, 3);
    }
    // ノードの数
    public uint getbrNodes()
    {
        return 3u;
    }
    // 境界の数
    public uint getNbrBoundaries()
    {
        return 3u;
    }
    /// <summary>
    /// These static checks ignore any argument: validity is always true and degeneracy always
    /// false.
    /// </summary>
    public static bool IsValid()
    {
        return true;
    }
    public static bool IsValidIndex(uint index)
    {
        return true;
    }
    public static bool IsDegenerate()
    {
        return false;
    }
    public static bool IsDegenerateAt(uint index)
    {
        return false;
    }
    public uint nbr_nodes()
    {
        return 3u;
    }
    public uint nbr_nodes(uint index)
    {
        return 3u;
    }
    public static uint VertexCount()
    {
        // Convert.ToUInt16 yields a ushort 3, which widens to the uint return without loss.
        return Convert.ToUInt16(3);
    }
    public static uint VertexCountOf(uint index)
    {
        return Convert.ToUInt16(3);
    }
    public static uint EdgeCount()
    {
        return Convert.ToUInt16(3);
    }
    public static uint EdgeCountOf(uint index)
    {
        return Convert.ToUInt16(3);
    }
    public DynamicPredicates<T0> FindNeighbour(HashSet<DynamicPredicates<T0>> candidates)
    {
        // HashSet enumeration order is unspecified, so when several candidates match, which one
        // comes back is not fixed; an empty set or no match gives null.
        foreach (DynamicPredicates<T0> candidate in candidates)
        {
            if (this.SharesNodesWith(candidate) != null)
            {
                return candidate;
            }
        }
        return null;
    }
    /// <summary>
    /// Returns other only when each of its nodes also appears in this triangle, in any order. For
    /// example, this (1,2,3) with other (3,1,2) returns other, while other (1,2,4) fails at 4
    /// because the inner loop runs to 3 and null comes back. It tests for the same node set, not a
    /// shared edge. Other's nodes are indexed with this vector's size.
    /// </summary>
    public DynamicPredicates<T0> SharesNodesWith(DynamicPredicates<T0> other)
    {
        for (uint j = 0; j < this.NodeVector.size(); j++)
        {
            dynamic k = other.nodes()[j];
            uint l;
            for (l = 0; l < this.NodeVector.size(); l++)
            {
                if (k == this.NodeVector[l])
                {
                    break;
                }
            }
            if (l == this.NodeVector.size())
            {
                return null;
            }
        }
        return other;
    }
    public uint GetNode(uint index)
    {
        // The index and the returned node both go through dynamic, so the T0-to-uint conversion
        // happens at run time and fails there if T0 does not convert.
        dynamic i = index;
        return this.NodeVector[i];
    }
    public vector_fixed<T0> nodes()
    {
        return (this.NodeVector);
    }
    public uint FindNodeIndex(uint node)
    {
        return DynamicPredicates<T0>.FindMatchIndex(node, 0, this.NodeVector);
    }
    public bool ContainsNode(uint node)
    {
        return DynamicPredicates<T0>.IsIndexOnFace(node, 0, this.NodeVector);
    }
    public Edge<T0> ExtractBoundary(uint index)
    {
        Edge<T0> edge = new Edge<T0>();
        DynamicPredicates<T0>.WriteTriangleIndices(index, 0, this.NodeVector, 0, edge.nodes());
        return edge;
    }
    public uint GetNodeIndexOf(Edge<T0> edge)
    {
        // The edge's two end nodes are passed, with this node vector, to GetThirdVertex.
        dynamic first = edge.GetNode(0u);
        dynamic second = edge.GetNode(1u);
        return GetThirdVertex(first, second, 0, this.NodeVector);
    }
    public void FillBoundary(uint index, Edge<T0> edge)
    {
        DynamicPredicates<T0>.WriteTriangleIndices(index, 0, this.NodeVector, 0, edge.nodes());
    }
    public static bool AreSameMesh(DynamicPredicates<T0> first, DynamicPredicates<T0> second)
    {
        return first.NodeVector == second.NodeVector;
    }
    public static bool AreDifferentMesh(DynamicPredicates<T0> first, DynamicPredicates<T0> second)
    {
        // The exact negation of AreSameMesh, using the same == on the node vectors.
        return !(first.NodeVector == second.NodeVector);
    }
    public void FlipEdge()
    {
        // Exchanging slots 0 and 2 turns (a,b,c) into (c,b,a), reversing the node order.
        DenseAlgorithms.SwapFixedElements<T0>(0, 2, this.NodeVector);
    }
    public void FlipEdges()
    {
        // The two swaps must run in this order: (a,b,c) becomes (b,a,c), then (b,c,a), a rotation.
        // In the other order the result would be (c,a,b).
        DenseAlgorithms.SwapFixedElements<T0>(0, 1, this.NodeVector);
        DenseAlgorithms.SwapFixedElements<T0>(1, 2, this.NodeVector);
    }
    public bool IsClosed()
    {
        return DynamicPredicates<T0>.AnyDifferentAt(0, this.NodeVector);
    }
    public void ComputeCentroids<T>(dense2D<T> points, ref vector_fixed<T> result) where T : new()
    {
        DynamicPredicates<T0>.ChooseTriangleVertex<T>(points, 0, this.NodeVector, ref result);
    }
    public void ApplyMethod<T>(dynamic points, ref vector_fixed<T> result) where T : new()
    {
        // Points is dynamic, so which ChooseTriangleVertex overload runs is decided at run time
        // from its actual type.
        ChooseTriangleVertex(points, 0, this.NodeVector, ref result);
    }
    public void ComputeMaxDistance<T>(dense2D<T> points, ref uint index, ref double distance) where T : new()
    {
        DynamicPredicates<T0>.FindMaxIndex<T>(points, 0, this.NodeVector, ref index, ref distance);
        // FindMaxIndex leaves a value in distance that is then replaced by its square root.
        distance = (double)Math.Sqrt(distance);
    }
    public double MeasureDistance<T>(dense2D<T> points) where T : new()
    {
        uint r1 = 0;
        double r2 = 0;
        // The index found alongside the distance is discarded; only the square-rooted distance is
        // returned.
        this.ComputeMaxDistance<T>(points, ref r1, ref r2);
        return r2;
    }
    public double ComputeAspectRatio<T>(dense2D<T> points) where T : new()
    {
        return DynamicPredicates<T0>.ComputeElementMeasure<T>(points, 0u, this.NodeVector);
    }
    public double ComputeArea<T>(dense2D<T> points) where T : new()
    {
        return DynamicPredicates<T0>.SumOfSquareRoots<T>(points, 0u, this.NodeVector);
    }
    public double ComputeVolumeAt<T>(dense2D<T> points, uint corner, vector_fixed<T0> nodes) where T : new()
    {
        return DynamicPredicates<T0>.ComputeCornerMeasure<T>(points, 0, nodes, corner);
    }
    public double ComputeQualityMeasure<T>(dense2D<T> points) where T : new()
    {

        return DynamicPredicates<T0>.MinCornerMeasure(points, 0u, this.NodeVector);
    }
    public double geometric_quality<T>(dense2D<T> points) where T : new()
    {
        return DynamicPredicates<T0>.geometric_quality(points, 0u, this.NodeVector);
    }
    public bool TestPoint<T>(dense2D<T> points, vector_fixed<T> point, vector_fixed<T> center, double tolerance, bool strict) where T : new()
    {
        return DynamicPredicates<T0>.IsRejected(points, 0u, this.NodeVector, point, center, tolerance, strict);
    }
    public void ComputeDistanceTo<T>(dense2D<T> points, ref double distance, vector_fixed<T> point) where T : new()
    {
        DynamicPredicates<T0>.ComputeDistanceToAt<T>(points, 0u, this.NodeVector, ref distance, point);
    }
    public void ProjectOnto<T>(matrix_fixed<T> matrix, vector_fixed<T> vector) where T : new()
    {
        DynamicPredicates<T0>.AddElementContributions<T>(matrix, 0, this.NodeVector, vector);
    }
    public void ComputeGradient<T>(dense2D<T> points, vector_fixed<T> gradient) where T : new()
    {
        DynamicPredicates<T0>.AccumulateSegmentTerms<T>(points, 0, this.NodeVector, gradient);
    }
    public bool TryComputeCircumradius<T>(dense2D<T> points, Edge<T0> edge, vector_fixed<T> center, ref double radius) where T : new()
    {
        // The edge's two node ids index rows of points, and each row becomes a 3-component vector
        // that serves as a circle point for the helper.
        dynamic i = edge.GetNode(0);
        dynamic j = edge.GetNode(1);
        vector_fixed<T> k = new vector_fixed<T>(points[i], points, 3);
        vector_fixed<T> l = new vector_fixed<T>(points[j], points, 3);
        // Center is passed by ref, so the helper may set it as well as radius; the bool reports
        // whether it succeeded.
        return TryComputeCircumcircleAt<T>(points, 0, this.NodeVector, k, l, ref center, ref radius);
    }
    public bool TryComputeCircumcircle<T>(dense2D<T> points, vector_fixed<T> first, vector_fixed<T> second, vector_fixed<T> center, ref double radius) where T : new()
    {
        return DynamicPredicates<T0>.TryComputeCircumcircleAt<T>(points, 0u, this.NodeVector, first, second, ref center, ref radius);
    }
    public bool TryRefine<T>(dense2D<T> points, Edge<T0> edge, double tolerance, bool strict) where T : new()
    {
        return DynamicPredicates<T0>.SolveAndCheck<T>(points, 0u, this.NodeVector, edge, tolerance, strict);
    }
    /// <summary>
    /// Like the other counts, this ignores index and returns 3.
    /// </summary>
    public uint nbr_boundaries(uint index)
    {
        return 3u;
    }
}
