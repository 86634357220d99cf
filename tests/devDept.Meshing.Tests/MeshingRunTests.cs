using System;
using System.Text;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using Xunit;

namespace devDept.Meshing.Tests
{
    public class MeshingRunTests
    {
        // Tetramesh.run's body: its constructor refuses every token, so the graph is built here
        // the same way, behind the licence check.
        private static void RunAsTetrameshDoes(Tetramesh.data_type<double, uint> data, Tetramesh.settings_type settings)
        {
            ConstraintRecoveryMesh<double, uint> QInstance = new ConstraintRecoveryMesh<double, uint>(new SegmentSampler(3), new ElementList<uint>(), new Evaluator<uint>(), new ResizableVector<double>(new SegmentSampler(3)), new AdvancingFrontMesher<double, uint>(new TetrahedronElement<uint>(), new LinearSolver<uint>(), new BoundaryTracker<uint>(new SegmentSampler(3)), new SegmentSampler(3), new Evaluator<uint>()), new FaceRegistry<uint>(), new DynamicBindingSites.SiteHolders());
            data.ResetToDefaults();
            data.connectM.clear();
            data.colors.clear();
            QInstance.Settings = settings;
            AdvancingFrontMesher<double, uint> settings_instance = new AdvancingFrontMesher<double, uint>(settings, new TetrahedronElement<uint>(), new LinearSolver<uint>(), new BoundaryTracker<uint>(new SegmentSampler(3)), new SegmentSampler(3), new Evaluator<uint>());
            settings_instance.SetStageFlags(false, false);
            QInstance.ExecuteMesh(data, settings_instance, null, null, new StringBuilder());
        }

        [Fact]
        public void RunOnTheUnitCubeStopsAtTheDataThenAtTheMesherGraph()
        {
            // The cube's data cannot be built: its constructor resets the quality samples through
            // a store bound by a hidden member name.
            Exception dataStop = Record.Exception(() => new Tetramesh.data_type<double, uint>());
            Assert.IsType<RuntimeBinderException>(dataStop);
            Assert.Contains("ResetToDefaults", dataStop.StackTrace);

            // Behind it, the mesher graph stops in the element table's constructor, where its node
            // index fills its lower corner by a hidden member name, before any data is read.
            Exception graphStop = Record.Exception(() => RunAsTetrameshDoes(null, new Tetramesh.settings_type()));
            Assert.IsType<RuntimeBinderException>(graphStop);
            Assert.Contains("[-100415135]", graphStop.Message);
            Assert.Contains("BitColumnCursor", graphStop.StackTrace);
            Assert.Contains("ElementTable", graphStop.StackTrace);
        }

        [Fact]
        public void ProgressTreeCapsEachNodeAndNeverGoesBack()
        {
            WeightedTree root = new WeightedTree(1, 0.2, 0.5);
            WeightedTree stage = root.AddWeightedChild(0.5, 4);
            stage.AddConsumed(2);
            Assert.Equal(0.2 + 0.5 * 0.5 * 0.5, root.Evaluate(), 12);
            // Steps past the capacity count as the capacity.
            stage.AddConsumed(10);
            Assert.Equal(0.2 + 0.5 * 0.5, root.Evaluate(), 12);
            // A child set back does not lower what the root reported.
            stage.SetConsumed(0);
            Assert.Equal(0.2 + 0.5 * 0.5, root.Evaluate(), 12);
            // Clearing completes the node: base plus range.
            root.ClearChildren();
            Assert.Equal(0.7, root.Evaluate(), 12);
        }

        [Fact]
        public void HardNodeFlagsCountEachIndexOnce()
        {
            ActiveSet<double, uint> set = new ActiveSet<double, uint>(new TetrahedronElement<uint>(), false);
            Assert.True(set.SetFlag(5));
            Assert.False(set.SetFlag(5));
            Assert.Equal(1u, set.GetSetCount());
            Assert.True(set.contains(5u));
            Assert.False(set.contains(4u));
            Assert.False(set.contains(40u));
            Assert.Equal(6u, set.GetTrimmedLength());

            ActiveSet<double, uint> other = new ActiveSet<double, uint>(new TetrahedronElement<uint>(), false);
            other.SetFlag(1);
            other.SetFlag(5);
            // Only the flag not already set counts.
            Assert.Equal(1u, set.OrFlags(other));
            Assert.Equal(2u, set.GetSetCount());

            Assert.True(set.ClearFlag(5));
            Assert.False(set.ClearFlag(5));
            Assert.Equal(1u, set.GetSetCount());
            Assert.Equal(2u, set.GetTrimmedLength());
        }
    }
}
