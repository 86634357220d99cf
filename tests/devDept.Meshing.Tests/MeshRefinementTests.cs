using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using Xunit;

namespace devDept.Meshing.Tests
{
    public class MeshRefinementTests
    {
        private static dense1D<uint> Ring(uint size)
        {
            dense1D<uint> ring = new dense1D<uint>();
            for (uint k = 0; k < size; k++)
                ring.push_back(10u + k);
            return ring;
        }

        // Columns of four node ids each.
        private static dense2D<uint> Elements(params uint[] nodes)
        {
            dense2D<uint> elements = new dense2D<uint>(4, (uint)nodes.Length / 4);
            for (uint k = 0; k < nodes.Length; k++)
                elements.insertAt(k % 4, k / 4, nodes[k]);
            return elements;
        }

        private static uint[] Nodes(dense2D<uint> elements)
        {
            uint[] nodes = new uint[elements.rows() * elements.cols()];
            for (uint k = 0; k < nodes.Length; k++)
                nodes[k] = elements.getAt(k % elements.rows(), k / elements.rows());
            return nodes;
        }

        [Fact]
        public void EdgeRemovalTriesEveryTriangulationOfRingsUpToSixNodes()
        {
            // A ring of n nodes has Catalan(n - 2) triangulations, each of n - 2 faces (two
            // elements per face) and n - 3 inner edges; the search caps its ring at six nodes.
            Assert.Equal(new uint[] { 1, 2, 5, 14, 0 }, new[] { 3u, 4u, 5u, 6u, 7u }.Select(n => MeshRefiner<uint>.GetRowCount(n)));
            Assert.Equal(8u, MeshRefiner<uint>.GetPairCount(6));
            Assert.Equal(3u, MeshRefiner<uint>.GetEdgeCount(6));
            Assert.Equal(6u, new MeshRefiner<uint>().GetMaxDepth());

            MeshRefiner<uint> refiner = new MeshRefiner<uint>();
            dense2D<uint> elements = new dense2D<uint>(), edges = new dense2D<uint>();
            uint faces = 9, others = 9, inner = 9;
            // A configuration past the table is refused before anything is written.
            Assert.False(refiner.TryBuildConnectivity(0, 1, Ring(4), 2, ref faces, ref others, ref inner, elements, edges));
            // A listed one gives its counts, then filling the element buffer stops on a hidden name.
            Exception stop = Record.Exception(() => { refiner.TryBuildConnectivity(0, 1, Ring(4), 1, ref faces, ref others, ref inner, elements, edges); });
            Assert.IsType<RuntimeBinderException>(stop);
            Assert.Equal(new uint[] { 2, 0, 1 }, new[] { faces, others, inner });

            // A ring beyond the tables ends the search with nothing chosen and empty outputs.
            uint best = 0;
            double quality = 0.5;
            dense1D<double> qualities = new dense1D<double>();
            qualities.push_back(1.0);
            refiner.Refine<double>(0, 1, Ring(7), null, null, ref best, Elements(0, 1, 2, 3), Elements(0, 1, 2, 3), qualities, ref quality);
            Assert.Equal(uint.MaxValue, best);
            Assert.Equal(0.0, quality);
            Assert.True(qualities.empty());
        }

        [Fact]
        public void CollapseRewriteMovesTheNodeAndDropsElementsThatWouldRepeatANode()
        {
            CandidateSearch<double, uint> search = new CandidateSearch<double, uint>(null, null, null);

            // Node 0 collapses onto 4: the element holding both is dropped, the others keep their
            // order and take 4 in place of 0.
            dense2D<uint> symmetric = Elements(0, 1, 2, 3, 1, 2, 3, 4, 0, 5, 6, 4);
            search.ApplyTransform(0, 4, 4, symmetric);
            Assert.Equal(new uint[] { 4, 1, 2, 3, 1, 2, 3, 4 }, Nodes(symmetric));

            // With first and second apart, an element may hold only one of the three nodes; node 0
            // or else first becomes second.
            dense2D<uint> asymmetric = Elements(0, 2, 3, 4, 1, 2, 3, 5, 0, 1, 2, 3, 6, 7, 8, 9);
            search.ApplyTransform(0, 1, 9, asymmetric);
            Assert.Equal(new uint[] { 9, 2, 3, 4, 9, 2, 3, 5, 6, 7, 8, 9 }, Nodes(asymmetric));
        }

        [Fact]
        public void PointIsIsolatedOnlyWhenNoSizedNodeLiesWithinTheSearchRadius()
        {
            BoundaryTracker<uint> tracker = new BoundaryTracker<uint>(0.75, 1.0, new SegmentSampler(3));
            dense2D<double> points = new dense2D<double>(3, 3);
            double[] x = { 0.5, 2.0, 0.1 };
            for (uint k = 0; k < 3; k++)
                points.insertAt(0, k, x[k]);
            // Node 2 is closest but has no size, so it never counts.
            ResizableVector<double> sizes = new ResizableVector<double>(new SegmentSampler(3));
            sizes.push_back(1.0);
            sizes.push_back(1.0);
            sizes.push_back(0.0);
            vector_fixed<double> centre = new vector_fixed<double>(3);
            MutableScalar size = new MutableScalar(1.0);
            dense1D<uint> ids = new dense1D<uint>();

            Assert.True(tracker.IsIsolated(centre, size, points, sizes, ids));
            ids.push_back(1);
            ids.push_back(2);
            Assert.True(tracker.IsIsolated(centre, size, points, sizes, ids));
            // Distances are in units of the sizes at both ends: 0.5 with sizes 1 is within 0.75.
            ids.push_back(0);
            Assert.False(tracker.IsIsolated(centre, size, points, sizes, ids));
        }

        [Fact]
        public void EdgesAndTrianglesKeepTheirNodesAndEdgesOrderWithoutDirection()
        {
            Edge<uint> edge = new Edge<uint>(new vector_fixed<uint>(7u, 3u));
            Assert.Equal(new uint[] { 7, 3 }, new[] { edge.GetNode(0), edge.GetNode(1) });
            // Separate edges with the same node ids have the same nodes.
            Assert.True(edge.SameNodes(new Edge<uint>(7u, 3u), edge));
            Assert.False(edge.SameNodes(new Edge<uint>(7u, 4u), edge));
            DynamicPredicates<uint> triangle = new DynamicPredicates<uint>(new vector_fixed<uint>(4u, 5u, 6u));
            Assert.Equal(new uint[] { 4, 5, 6 }, new[] { triangle.nodes()[0], triangle.nodes()[1], triangle.nodes()[2] });

            // An edge and its reverse are one key; keys run by smaller node, then larger.
            SortedDictionary<Edge<uint>, double> lengths = new SortedDictionary<Edge<uint>, double>(new Edge<uint>.EdgeOrderComparer());
            lengths[new Edge<uint>(5u, 3u)] = 1.0;
            lengths[new Edge<uint>(9u, 2u)] = 2.0;
            Assert.True(lengths.ContainsKey(new Edge<uint>(3u, 5u)));
            lengths[new Edge<uint>(2u, 9u)] = 3.0;
            Assert.Equal(new[] { 3.0, 1.0 }, lengths.Values);
        }

        [Fact]
        public void EdgesOfATwoRowTableCrossOnlyWhereTheirSegmentsMeet()
        {
            // Nodes (0,0), (1,1), (0,1), (1,0): the diagonals cross, the bottom and top sides don't.
            dense2D<double> points = new dense2D<double>(2, 4);
            double[] coordinates = { 0, 0, 1, 1, 0, 1, 1, 0 };
            for (uint k = 0; k < coordinates.Length; k++)
                points.insertAt(k % 2, k / 2, coordinates[k]);

            Assert.True(new Edge<uint>(0u, 1u).TestContainment(points, new Edge<uint>(2u, 3u), 1e-9, false));
            Assert.False(new Edge<uint>(0u, 3u).TestContainment(points, new Edge<uint>(2u, 1u), 1e-9, false));
        }

        [Fact]
        public void UntaggingAListOfIndicesClearsThoseSlotsOnly()
        {
            EpochTagSet tags = new EpochTagSet();
            for (uint k = 0; k < 6; k++)
                tags.AddTag();
            tags.tag(1);
            tags.tag(4);
            tags.tag(5);
            dense1D<uint> indices = new dense1D<uint>();
            indices.push_back(4);
            indices.push_back(1);

            tags.UntagIndices(indices.begin(), indices.end(), indices);
            Assert.Equal(new[] { false, false, true }, new[] { tags.is_tagged(1), tags.is_tagged(4), tags.is_tagged(5) });
        }

        [Fact]
        public void ProjectionWorksFromTheMeanOfTheFaceNodesAndGivesUpWithoutFaces()
        {
            Solver<double> solver = new Solver<double>(0.01);
            dense2D<double> points = new dense2D<double>(3, 4);
            double[] coordinates = { 0, 0, 0, 3, 0, 0, 0, 3, 0, 0, 0, 3 };
            for (uint k = 0; k < coordinates.Length; k++)
                points.insertAt(k % 3, k / 3, coordinates[k]);
            vector_fixed<double> position = new vector_fixed<double>(3);
            double step = 0;

            Assert.False(solver.Solve(points, new List<DynamicPredicates<uint>>(), ref position, ref step));
            Assert.Equal(double.MinValue, step);

            // The four faces of a tetrahedron: the search works from the mean of their nodes, so
            // when the step limit stops on a hidden name, position holds the start point measured
            // from (0.75, 0.75, 0.75).
            position[0] = position[1] = position[2] = 1.0;
            List<DynamicPredicates<uint>> faces = new List<DynamicPredicates<uint>>
            {
                new DynamicPredicates<uint>(1, 2, 3), new DynamicPredicates<uint>(0, 3, 2),
                new DynamicPredicates<uint>(0, 1, 3), new DynamicPredicates<uint>(0, 2, 1)
            };
            Exception stop = Record.Exception(() => { solver.Solve(points, faces, ref position, ref step); });
            Assert.IsType<RuntimeBinderException>(stop);
            Assert.Equal(new[] { 0.25, 0.25, 0.25 }, new[] { position[0], position[1], position[2] });
        }

        [Fact]
        public void FrontStepWithoutNodeBudgetClearsItsOutputAndStops()
        {
            AdvancingFrontMesher<double, uint> mesher = new AdvancingFrontMesher<double, uint>(new TetrahedronElement<uint>(), new LinearSolver<uint>(), new BoundaryTracker<uint>(new SegmentSampler(3)), new SegmentSampler(3), new Evaluator<uint>());
            mesher.SetNodesLimit(0);
            dense1D<uint> inserted = new dense1D<uint>();
            inserted.push_back(5);

            Assert.False(mesher.GenerateMesh(null, inserted, null));
            Assert.True(inserted.empty());
        }
        [Fact]
        public void TetrahedronFromAnOffsetIntoALongerVectorTakesFourNodes()
        {
            TetrahedronElement<uint> tet = new TetrahedronElement<uint>(1u, new vector_fixed<uint>(9u, 4u, 5u, 6u, 7u));
            Assert.Equal(4u, tet.nodes().size());
            Assert.Equal(new uint[] { 4, 5, 6, 7 }, new[] { tet.GetNodeId(0), tet.GetNodeId(1), tet.GetNodeId(2), tet.GetNodeId(3) });
        }

        [Fact]
        public void NeighbourGridIsUniformOnlyWhenNoColumnRepeatsANeighbour()
        {
            // uint.MaxValue (no neighbour) may repeat; here only the second column repeats one.
            Assert.False(ElementTable<double, uint>.IsUniformGrid(Elements(1, 2, 3, uint.MaxValue, 5, 6, 5, uint.MaxValue)));
            Assert.True(ElementTable<double, uint>.IsUniformGrid(Elements(1, 2, uint.MaxValue, uint.MaxValue, 5, 6, 7, uint.MaxValue)));
        }
    }
}
