using System;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using Xunit;

namespace devDept.Meshing.Tests
{
    public class ExpansionTests
    {
        private static dense2D<double> Points(params double[][] columns)
        {
            dense2D<double> p = new dense2D<double>((uint)columns[0].Length, (uint)columns.Length);
            for (uint j = 0; j < columns.Length; j++)
                for (uint i = 0; i < columns[j].Length; i++)
                    p.insertAt(i, j, columns[j][i]);
            return p;
        }

        private static dense1D<T> List<T>(params T[] values) where T : new()
        {
            dense1D<T> v = new dense1D<T>((uint)values.Length);
            for (uint k = 0; k < values.Length; k++)
                v.insert(k, values[k]);
            return v;
        }

        private static dense2D<double> Pair()
        {
            return Points(new[] { 0.0, 0, 0 }, new[] { 1.0, 0, 0 });
        }

        [Fact]
        public void BuildPairsAppendsOneSegmentPerConsecutivePairAndChecksItsInput()
        {
            dense2D<uint> segments = new dense2D<uint>(2u, 1u);
            segments.insertAt(0, 0, 1u);
            segments.insertAt(1, 0, 2u);

            Assert.Equal(0, EventLocator.BuildPairs(List(5u, 7u, 9u), segments));

            // The existing column stays first; neighbouring segments share a node.
            Assert.Equal(3u, segments.cols());
            Assert.Equal(new uint[] { 1, 2, 5, 7, 7, 9 },
                new[] { segments.getAt(0, 0), segments.getAt(1, 0), segments.getAt(0, 1), segments.getAt(1, 1), segments.getAt(0, 2), segments.getAt(1, 2) });

            Assert.Equal(-1, EventLocator.BuildPairs(List(5u), segments));
            Assert.Equal(-2, EventLocator.BuildPairs(List(5u, 7u), new dense2D<uint>(3u, 1u)));
        }

        [Fact]
        public void IntegrateAlongAVectorRecordsTheCentreThenStopsAtTheHiddenColumnOffset()
        {
            dense2D<double> mesh = Pair();
            dense1D<uint> nodes = new dense1D<uint>();

            Assert.Throws<RuntimeBinderException>(() => EventLocator.Integrate<double, uint>(mesh, 1u, new vector_fixed<double>(0.0, 2.0, 0.0), 2u, nodes));

            // The selected column is recorded first; no column is added before the stop.
            Assert.Equal(1u, nodes.GetRowCount());
            Assert.Equal(1u, nodes.getAt(0));
            Assert.Equal(2u, mesh.cols());

            // The vector must have as many entries as the mesh has rows, and the centre must exist.
            Assert.Equal(-1, EventLocator.Integrate<double, uint>(mesh, 1u, new vector_fixed<double>(0.0, 2.0), 2u, nodes));
            Assert.Equal(-2, EventLocator.Integrate<double, uint>(mesh, 2u, new vector_fixed<double>(0.0, 2.0, 0.0), 2u, nodes));
        }

        [Fact]
        public void IntegrateVectorsAppendsTheCentreThenStopsAtTheHiddenRotationStore()
        {
            dense2D<double> mesh = Pair();
            dense1D<uint> nodes = new dense1D<uint>();
            vector_fixed<double> centre = new vector_fixed<double>(1.0, 1.0, 0.0);

            Assert.Throws<RuntimeBinderException>(() => EventLocator.IntegrateVectors<double, uint>(mesh, centre, new vector_fixed<double>(0.0, 0.0, 0.0), new vector_fixed<double>(0.0, 0.0, Math.PI), 4u, nodes));

            // The centre lands at column 2 and is recorded as the first node of the expansion.
            Assert.Equal(3u, mesh.cols());
            Assert.Equal(1.0, mesh.getAt(1, 2));
            Assert.Equal(2u, nodes.getAt(0));

            // The rotation works on 3-row meshes only; zero divisions differ between the forms.
            Assert.Equal(-1, EventLocator.IntegrateVectors<double, uint>(Points(new[] { 0.0, 0 }), centre, centre, centre, 4u, nodes));
            Assert.Equal(-1, EventLocator.Integrate(Points(new[] { 0.0, 0 }), 0u, centre, centre, 4u, nodes));
            Assert.Equal(-5, EventLocator.Integrate(mesh, 0u, centre, centre, 0u, nodes));
        }

        [Fact]
        public void LocateRootsRejectsNodeValuesThatAreNotPositiveAndFinite()
        {
            dense2D<double> chain = Points(new[] { 0.0, 0 }, new[] { 1.0, 0 }, new[] { 2.0, 1 });
            dense1D<uint> nodes = List(0u, 1u, 2u);
            dense1D<uint> outNodes = new dense1D<uint>();

            Assert.Equal(-3, EventLocator.LocateRoots(chain, nodes, List(0.3, 0.0, 0.3), false, outNodes));
            Assert.Equal(-3, EventLocator.LocateRoots(chain, nodes, List(0.3, double.PositiveInfinity, 0.3), false, outNodes));
            // Only the first values, one per node, are checked; valid ones go on to the hidden
            // assignment of the pair range.
            Assert.Throws<RuntimeBinderException>(() => EventLocator.LocateRoots(chain, nodes, List(0.3, 0.3, 0.3, -1.0), false, outNodes));
        }

        [Fact]
        public void ComputeWeightsBoundsEachWeightByTheChordOfTheLocalCurvature()
        {
            // The circle through (0,0), (1,0), (2,1) has curvature 2 / sqrt(10).
            dense2D<double> chain = Points(new[] { 0.0, 0 }, new[] { 1.0, 0 }, new[] { 2.0, 1 });
            ResizableVector<double> weights = new ResizableVector<double>(List(10.0, 10.0, 0.01), new SegmentSampler(2u));

            Assert.Equal(0, MeshExpansion.ComputeWeights(chain, List(0u, 1u, 2u), weights, -0.02, 0.1));

            // sqrt(8 * 0.02) / sqrt(curvature): the chord with sagitta 0.02 on that circle. The
            // ends have no curvature and are only clamped below at 0.
            Assert.Equal(0.4 / Math.Sqrt(2.0 / Math.Sqrt(10.0)), weights.getAt(1), 12);
            Assert.Equal(10.0, weights.getAt(0));
            Assert.Equal(0.01, weights.getAt(2));
        }

        [Fact]
        public void ComputeWeightsNeverBoundsBelowStop()
        {
            dense2D<double> chain = Points(new[] { 0.0, 0 }, new[] { 1.0, 0 }, new[] { 1.0, 1 });
            ResizableVector<double> weights = new ResizableVector<double>(List(1.0, 1.0, 1.0), new SegmentSampler(2u));

            MeshExpansion.ComputeWeights(chain, List(0u, 1u, 2u), weights, -1e-6, 0.5);

            Assert.Equal(0.5, weights.getAt(1));
        }
        [Fact]
        public void SizesAverageTheLengthsFromTheFirstPointAndGatherOnlyWeightsInRange()
        {
            // Lengths from the first point to the three others, with unit sizes, are 1, 2 and 3.
            ResizableVector<double> sizes = new ResizableVector<double>(List(1.0, 1.0, 1.0, 1.0), new SegmentSampler(3u));
            double min = 0, mean = 0, max = 0;
            sizes.ComputeLengthStats(Points(new[] { 0.0, 0, 0 }, new[] { 1.0, 0, 0 }, new[] { 2.0, 0, 0 }, new[] { 3.0, 0, 0 }), ref min, ref mean, ref max, false);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, new[] { min, mean, max });

            // An index past the weights leaves its entry as it was.
            sizes.GatherWeighted(List(5.0, 6.0), List(1u, 7u, 0u));
            Assert.Equal(new[] { 6.0, 1.0, 5.0 }, new[] { sizes.getAt(0), sizes.getAt(1), sizes.getAt(2) });
        }

        [Fact]
        public void RotationSquaresTheWholeSkewMatrixBeforeTheHiddenStop()
        {
            // The square of the skew matrix of v is v vT - |v|^2 I, filled on both sides of the
            // diagonal; the scaled copies after it stop on a hidden name.
            RodriguesRotation<double> rotation = new RodriguesRotation<double>();
            Assert.Throws<RuntimeBinderException>(() => rotation.ComputeFromVector(new vector_fixed<double>(1.0, 2.0, 3.0)));
            Assert.Equal(-13.0, rotation.SquaredSkewMatrix.functorMethod(0u, 0u));
            Assert.Equal(2.0, rotation.SquaredSkewMatrix.functorMethod(1u, 0u));
            Assert.Equal(6.0, rotation.SquaredSkewMatrix.functorMethod(2u, 1u));
        }

        [Fact]
        public void BuildWeightedSegmentsMeasuresWithItsOwnDimensionAfterAnotherSamplerIsBuilt()
        {
            SegmentSampler sampler = new SegmentSampler(3u);
            // A later 2-D sampler overwrites the static DefaultSize; the 3-D sampler must still
            // copy all three coordinates, so the span from (0,0,0) to (0,0,4) has length 4.
            new SegmentSampler(2u);

            // minLength above the total returns the total before any point is placed.
            double total = sampler.BuildWeightedSegments(Points(new[] { 0.0, 0, 0 }, new[] { 0.0, 0, 4 }), List(0u, 1u), new dense1D<double>(), new ResizableVector<double>(List(1.0, 1.0)), 100.0, false, 1u, 10u, new dense2D<double>(), new ResizableVector<double>(), new dense1D<double>());

            Assert.Equal(4.0, total, 12);
        }
    }
}
