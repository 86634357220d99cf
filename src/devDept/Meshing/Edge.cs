/*
 * Represents a mesh edge as a pair of node ids of type V, with queries on that pair and geometric
 * routines over the vertices the ids select. Node ids move between uint and V through dynamic, so
 * comparisons and lookups bind at run time. The geometry methods take a dense2D vertex table and
 * map each node id to a column with data_col. They build coordinate vectors from those columns and
 * pass them to closest-point, crossing and barycentric helpers. Instance methods call the static
 * forms with offset 0, and the static forms take a node vector plus an offset so they can read a
 * pair at any position.
 */
using System;
using System.Runtime.CompilerServices;

namespace devDept.Meshing
{
    internal sealed partial class Edge<V> : ElementBase where V : new()
    {
        /// <summary>
        /// The two node ids in slot order. EdgeOrder, SameNodes and EdgeLessComparer depend on that
        /// order, while EdgeOrderComparer and EdgeHashTable.Equals ignore it.
        /// </summary>
        private vector_fixed<V> m_nodes;

        /// <summary>
        /// Sizes of an edge: one edge, two vertices.
        /// </summary>
        public enum SideCount
        {
            Edges = 1,
            Vertices = 2
        }

        public Edge()
        {
            this.m_nodes = new vector_fixed<V>(2);
        }

        public Edge(Edge<V> a)
        {
            this.m_nodes = new vector_fixed<V>(a.GetNode(0), a.GetNode(1));
        }

        public Edge(uint a)
        {
            // With a single id, both slots receive it, which gives an edge whose two nodes are
            // equal.
            dynamic _a = a;

            this.m_nodes = new vector_fixed<V>(_a, _a);
        }

        public Edge(uint a, uint b)
        {
            // The uint arguments are passed as dynamic, so the vector_fixed constructor is chosen
            // at run time from their types.
            dynamic _a = a;
            dynamic _b = b;

            this.m_nodes = new vector_fixed<V>(_a, _b);
        }

        /// <summary>
        /// Takes a copy of the two node ids in a.
        /// </summary>
        public Edge(vector_fixed<V> a)
        {
            this.m_nodes = new vector_fixed<V>(0, ref a);
        }

        public Edge(uint N_parameters, dense1D<V> A)
        {
            this.m_nodes = new vector_fixed<V>(N_parameters, A, 2);
        }

        /// <summary>
        /// These node counts are constants, since an edge's node storage is created with two slots.
        /// </summary>
        public uint getbrNodes()
        {
            return 2u;
        }

        public uint EdgeNodeCount()
        {
            return 2u;
        }

        public uint nbr_nodes()
        {
            return 2u;
        }

        public static uint StaticNodeCount()
        {
            return 1u;
        }

        public V FrontNode() => m_nodes.front();
        public V BackNode() => m_nodes.back();
        public V FrontEntry() => m_nodes.front();
        public V BackEntry() => m_nodes.back();
        public V GetNode(uint i) => m_nodes[i];
        public void SetNode(uint i, V v) { m_nodes[i] = v; }

        public vector_fixed<V> nodes() => m_nodes;

        public void GetNodes(ref V x, ref V y)
        {
            x = m_nodes[0];
            y = m_nodes[1];
        }

        /// <summary>
        /// The id becomes dynamic so that each comparison with a V entry binds at run time.
        /// </summary>
        public bool ContainsNode(uint a)
        {
            dynamic i = a;

            return m_nodes[0] == i || m_nodes[1] == i;
        }

        /// <summary>
        /// Gives the slot of node_id: 0 or 1, or uint.MaxValue when the node is absent. For nodes
        /// (7,4), the id 4 gives 1 and the id 9 gives uint.MaxValue.
        /// </summary>
        public uint local_node_ID(uint node_id)
        {
            return local_node_ID(node_id, 0, m_nodes);
        }

        /// <summary>
        /// Returns the other node of the edge when the given node belongs to it.
        /// </summary>
        public uint FindNodeIndex(uint node_id)
        {
            // uint.MaxValue marks a node that is not on the edge. For nodes (7,4), the id 7 gives
            // 4, the id 4 gives 7 and the id 9 gives uint.MaxValue. A degenerate edge (3,3) gives
            // 3 for the id 3.
            uint result = uint.MaxValue;

            dynamic _this_left = m_nodes[0];
            dynamic _this_right = m_nodes[1];

            if (_this_left == node_id)
            {
                result = _this_right;
            }
            else if (_this_right == node_id)
            {
                result = _this_left;
            }
            return result;
        }

        public bool SameNodes(Edge<V> a, Edge<V> b)
        {
            // Compares the node ids slot by slot, so a reversed edge gives false.
            return EdgeOrder.functorMethod(a, b) == 1;
        }

        /// <summary>
        /// Reverses the orientation. Afterwards EdgeOrder against an unswapped copy gives -1, while
        /// EdgeOrderComparer still gives 0.
        /// </summary>
        public void SwapNodes()
        {
            DenseAlgorithms.SwapFixedElements<V>(0, 1, m_nodes);
        }

        public bool IsDegenerate()
        {
            return NodesDiffer(0, m_nodes);
        }

        public double ComputeNorm<T>(dense2D<T> vertex) where T : new()
        {
            dynamic V0 = m_nodes[0];
            dynamic V1 = m_nodes[1];
            return ComputeLengthSquared(vertex, V0, V1);
        }

        public double ComputeNormSquared<T>(dense2D<T> vertex) where T : new()
        {
            dynamic V0 = m_nodes[0];
            dynamic V1 = m_nodes[1];
            return ComputeLength(vertex, V0, V1);
        }

        public void WriteRow<T>(dense2D<T> vertex, vector_fixed<T> result_v2) where T : new()
        {
            dynamic V0 = m_nodes[0];
            dynamic V1 = m_nodes[1];
            CopyColumn(vertex, V0, V1, result_v2);
        }

        /// <summary>
        /// A two-entry result takes ScatterRow and any other size takes ScatterRowAlt. Both run the
        /// same 0.5-weight InterpolateDenseRow between the two node columns.
        /// </summary>
        public void BuildMatrixRows<T>(dense2D<T> vertex, vector_fixed<T> result_v2) where T : new()
        {
            if (result_v2.size() == 2)
            {
                ScatterRow(vertex, 0, m_nodes, result_v2);
                return;
            }
            ScatterRowAlt(vertex, 0, m_nodes, result_v2);
        }

        public double EvaluateTerm<T>(dense2D<T> vertex, vector_fixed<T> point) where T : new()
        {
            return EvaluateDeterminant(vertex, 0, m_nodes, point);
        }

        public bool TestContainment<T>(dense2D<T> vertex, Edge<V> other, double tolerance, bool inclusive) where T : new()
        {
            return IsInside(vertex, 0, m_nodes, other, tolerance, inclusive);
        }

        public double ComputeParameter<T>(dense2D<T> vertex, vector_fixed<T> point) where T : new()
        {
            // The parameter written through t is discarded, so only the return value of
            // ComputeBarycentric reaches the caller.
            double t = 0.0;
            return ComputeRatio(vertex, 0, m_nodes, point, ref t);
        }

        public double ComputeSegmentParameters<T>(dense2D<T> vertex, Edge<V> other, vector_fixed<T> result_v2) where T : new()
        {
            // s and t receive the parameters on each edge and are then dropped. result_v2 receives
            // the point built on this edge from s.
            double s = 0.0;
            double t = 0.0;
            return ComputeProjection(vertex, 0, m_nodes, 0, other.m_nodes, ref s, ref t, result_v2);
        }

        public uint nbr_nodes(uint a)
        {
            return 2u;
        }

        /// <summary>
        /// True when the ids at system_component and system_component + 1 differ. For example,
        /// (3,3) gives false and (3,4) gives true.
        /// </summary>
        public static bool NodesDiffer(uint system_component, vector_fixed<V> nodes)
        {
            dynamic _i = nodes[system_component];
            return _i != nodes[system_component + 1];
        }

        /// <summary>
        /// When both slots hold node_id, slot 0 wins because it is tested first.
        /// </summary>
        public static uint local_node_ID(uint node_id, uint first_node_search_off, vector_fixed<V> nodes)
        {
            uint result = uint.MaxValue;

            dynamic _this_left = nodes[first_node_search_off];
            dynamic _this_right = nodes[first_node_search_off + 1];

            if (node_id == _this_left)
            {
                result = 0;
            }
            else if (node_id == _this_right)
            {
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Copies source entries row and row + 1 into target at position and position + 1, then
        /// returns position + 2 so calls can be chained. For example, position 4 fills slots 4 and
        /// 5 and returns 6.
        /// </summary>
        public static uint CopyNodePair(uint a, uint row, dense2D<V> source, uint position, vector_fixed<V> target)
        {
            target[position] = source.getAt(row);
            position++;
            target[position] = source.getAt(row + 1);
            position++;
            return position;
        }

        public static double ComputeLength<T>(dense2D<T> vertex, uint first, uint second) where T : new()
        {
            return Math.Sqrt(ComputeLengthSquared(vertex, first, second));
        }

        /// <summary>
        /// Each node id is first mapped to its column with data_col, and the subtraction helper
        /// writes into result_v2.
        /// </summary>
        public static void CopyColumn<T>(dense2D<T> vertex, uint first, uint second, vector_fixed<T> result_v2) where T : new()
        {
            uint first_col = vertex.data_col(first);
            VectorMath.SubtractGetAtToFixed<T>(vertex.data_col(second), vertex, first_col, vertex, 0, result_v2);
        }

        /// <summary>
        /// Reads the pair at vertex_search_off, maps both ids to columns and blends those columns
        /// with weight 0.5 into result_v2.
        /// </summary>
        public static void ScatterRow<T>(dense2D<T> vertex, uint vertex_search_off, vector_fixed<V> nodes, vector_fixed<T> result_v2) where T : new()
        {
            dynamic V0 = nodes[vertex_search_off];
            uint col0 = vertex.data_col(V0);
            dynamic V1 = nodes[vertex_search_off + 1];
            uint col1 = vertex.data_col(V1);
            dynamic weight = 0.5;
            VectorMath.InterpolateDenseRow(weight, col0, vertex, col1, vertex, 0, result_v2);
        }

        /// <summary>
        /// Follows the same steps as ScatterRow.
        /// </summary>
        public static void ScatterRowAlt<T>(dense2D<T> vertex, uint vertex_search_off, vector_fixed<V> nodes, vector_fixed<T> result_v2) where T : new()
        {
            dynamic V0 = nodes[vertex_search_off];
            uint col0 = vertex.data_col(V0);
            dynamic V1 = nodes[vertex_search_off + 1];
            uint col1 = vertex.data_col(V1);
            dynamic weight = 0.5;
            VectorMath.InterpolateDenseRow(weight, col0, vertex, col1, vertex, 0, result_v2);
        }

        /// <summary>
        /// The endpoint nearer to t is used as the base, so for t in [0,1] the weight passed never
        /// exceeds 0.5. For example, t = 0.2 passes 0.2 with p0 first, and t = 0.8 passes 0.2 with
        /// p1 first.
        /// </summary>
        public static void InterpolateNodes<T>(double t, vector_fixed<T> p0, vector_fixed<T> p1, vector_fixed<T> result_v2) where T : new()
        {
            if (t < 0.5)
            {
                dynamic weight = t;
                VectorMath.AddScaledVector(weight, p0, p1, result_v2);
                return;
            }
            dynamic weight_back = 1.0 - t;
            VectorMath.AddScaledVector(weight_back, p1, p0, result_v2);
        }

        public static double EvaluateDeterminant<T>(dense2D<T> vertex, uint vertex_search_off, vector_fixed<V> nodes, vector_fixed<T> point) where T : new()
        {
            dynamic V0 = nodes[vertex_search_off];
            // In this method, points are read with three coordinates whatever the row count of
            // vertex.
            vector_fixed<T> p0 = new vector_fixed<T>(vertex.data_col(V0), vertex, 3);
            dynamic V1 = nodes[vertex_search_off + 1];
            vector_fixed<T> p1 = new vector_fixed<T>(vertex.data_col(V1), vertex, 3);
            return ComputeDeterminant(p0, p1, point);
        }

        /// <summary>
        /// Starts from the parameters ComputeIntersection gives for the unbounded lines, then
        /// clamps them. An s outside [0,1] is pinned to the nearer end, and t is recomputed by
        /// ComputeBarycentric with that end of P against segment Q. Then a t at or past either end
        /// is pinned, and s is recomputed from the matching end of Q. Example: s = -0.3 becomes 0
        /// and t comes from p0; if that t is 1.4, it becomes 1 and s comes from q1.
        /// </summary>
        public static double ComputeClosestPoint<T>(vector_fixed<T> p0, vector_fixed<T> p1, vector_fixed<T> q0, vector_fixed<T> q1, ref double s, ref double t, vector_fixed<T> result_v2) where T : new()
        {
            double distance;
            bool parallel = false;
            distance = ComputeIntersection(p0, p1, q0, q1, ref parallel, ref s, ref t);
            if (s < 0.0)
            {
                s = 0.0;
                distance = ComputeBarycentric(q0, q1, p0, ref t);
            }
            else if (s > 1.0)
            {
                s = 1.0;
                distance = ComputeBarycentric(q0, q1, p1, ref t);
            }
            // t uses <= and >= while s uses strict tests, so a t of exactly 0 or 1 still
            // recomputes s.
            if (t <= 0.0)
            {
                t = 0.0;
                distance = ComputeBarycentric(p0, p1, q0, ref s);
            }
            else if (t >= 1.0)
            {
                t = 1.0;
                distance = ComputeBarycentric(p0, p1, q1, ref s);
            }
            // result_v2 is built from p0, p1 and the final s. The returned distance comes from
            // whichever computation ran last.
            InterpolateNodes(s, p0, p1, result_v2);
            return distance;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ComputeProjection<T>(dense2D<T> vertex, uint vertex_search_off, vector_fixed<V> nodes, uint other_search_off, vector_fixed<V> other_nodes, ref double s, ref double t, vector_fixed<T> result_v2) where T : new()
        {
            // Both edges are read from the same vertex table at their own offsets, and each node
            // gives a three-coordinate point.
            dynamic V0 = nodes[vertex_search_off];
            vector_fixed<T> p0 = new vector_fixed<T>(vertex.data_col(V0), vertex, 3);
            dynamic V1 = nodes[vertex_search_off + 1];
            vector_fixed<T> p1 = new vector_fixed<T>(vertex.data_col(V1), vertex, 3);
            dynamic W0 = other_nodes[other_search_off];
            vector_fixed<T> q0 = new vector_fixed<T>(vertex.data_col(W0), vertex, 3);
            dynamic W1 = other_nodes[other_search_off + 1];
            vector_fixed<T> q1 = new vector_fixed<T>(vertex.data_col(W1), vertex, 3);
            return ComputeClosestPoint(p0, p1, q0, q1, ref s, ref t, result_v2);
        }

        public static void ComputeSegmentCrossing<T>(dense2D<T> vertex, uint vertex_search_off, vector_fixed<V> nodes, Edge<V> other, ref double s, ref double t, ref vector_fixed<T> point, double tolerance, bool inclusive, ref double distance, ref bool crosses, ref bool within, ref bool parallel) where T : new()
        {
            dynamic V0 = nodes[vertex_search_off];
            dynamic V1 = nodes[vertex_search_off + 1];
            dynamic W0 = other.GetNode(0);
            dynamic W1 = other.GetNode(1);
            // uint.MaxValue is the value local_node_ID returns for a node that is not found.
            dynamic not_found = uint.MaxValue;

            // Each endpoint takes as many coordinates as point has: two for a 2D table, else three.
            vector_fixed<T> p0 = new vector_fixed<T>(vertex.data_col(V0), vertex, point.size());
            vector_fixed<T> p1 = new vector_fixed<T>(vertex.data_col(V1), vertex, point.size());
            vector_fixed<T> q0 = new vector_fixed<T>(vertex.data_col(W0), vertex, point.size());
            vector_fixed<T> q1 = new vector_fixed<T>(vertex.data_col(W1), vertex, point.size());

            // When both of this edge's nodes lie on other, the two are the same edge in some
            // order. No crossing is reported, the numeric outputs are zeroed and point is replaced
            // by p0.
            if (other.local_node_ID(V0) != not_found && other.local_node_ID(V1) != not_found)
            {
                crosses = within = false;
                s = t = distance = 0.0;
                point = p0;
                return;
            }

            // ComputeCrossing fills s, t, distance, the three flags and the coordinates held in
            // point.
            ComputeCrossing(p0, p1, q0, q1, ref s, ref t, point, tolerance, inclusive, ref distance, ref crosses, ref within, ref parallel);

            // A non-parallel crossing inside both edges is cleared when the edges share one node,
            // so edges meeting at a common vertex do not count as crossing.
            if (crosses & within && !parallel)
            {
                if (other.local_node_ID(V0) != not_found || other.local_node_ID(V1) != not_found)
                {
                    crosses = within = false;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsInside<T>(dense2D<T> vertex, uint vertex_search_off, vector_fixed<V> nodes, Edge<V> other, double tolerance, bool inclusive) where T : new()
        {
            bool crosses, within;
            double s = 0.0;
            double t = 0.0;
            double distance = 0.0;
            crosses = false;
            within = false;
            bool parallel = false;
            // A two-row vertex table means 2D points and anything else means 3D. Only crosses and
            // within shape the result; the other outputs are discarded.
            if (vertex.rows() == 2)
            {
                vector_fixed<T> point = new vector_fixed<T>(2);
                ComputeSegmentCrossing(vertex, vertex_search_off, nodes, other, ref s, ref t, ref point, tolerance, inclusive, ref distance, ref crosses, ref within, ref parallel);
            }
            else
            {
                vector_fixed<T> point = new vector_fixed<T>(3);
                ComputeSegmentCrossing(vertex, vertex_search_off, nodes, other, ref s, ref t, ref point, tolerance, inclusive, ref distance, ref crosses, ref within, ref parallel);
            }
            return crosses & within;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ComputeRatio<T>(dense2D<T> vertex, uint vertex_search_off, vector_fixed<V> nodes, vector_fixed<T> point, ref double t) where T : new()
        {
            dynamic V0 = nodes[vertex_search_off];
            vector_fixed<T> p0 = new vector_fixed<T>(vertex.data_col(V0), vertex, 3);
            dynamic V1 = nodes[vertex_search_off + 1];
            vector_fixed<T> p1 = new vector_fixed<T>(vertex.data_col(V1), vertex, 3);
            return ComputeBarycentric(p0, p1, point, ref t);
        }

        /// <summary>
        /// These private members forward their arguments unchanged to the public instance and
        /// static helpers.
        /// </summary>
        private void AssignRow<T>(dense2D<T> vertex, vector_fixed<T> result_v2) where T : new()
        {
            this.WriteRow(vertex, result_v2);
        }

        private static void AssignRow<T>(dense2D<T> vertex, uint first, uint second, vector_fixed<T> result_v2) where T : new()
        {
            CopyColumn(vertex, first, second, result_v2);
        }

        private double NormSquared<T>(dense2D<T> vertex) where T : new()
        {
            return this.ComputeNormSquared(vertex);
        }

        private static double NormSquared<T>(dense2D<T> vertex, uint first, uint second) where T : new()
        {
            return ComputeLength(vertex, first, second);
        }

        private double Norm<T>(dense2D<T> vertex) where T : new()
        {
            return this.ComputeNorm(vertex);
        }

        private static double Norm<T>(dense2D<T> vertex, uint first, uint second) where T : new()
        {
            return ComputeLengthSquared(vertex, first, second);
        }
    }
}
