using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using Xunit;

namespace devDept.Meshing.Tests
{
    public class GlobalMembersTests
    {
        /// <summary>
        /// Builds a point table with one column per point and x, y, z in rows 0 to 2. The row count
        /// is taken from the first column, so every column must have the same length and at least
        /// one must be given.
        /// </summary>
        private static dense2D<double> Points(params double[][] columns)
        {
            dense2D<double> p = new dense2D<double>((uint)columns[0].Length, (uint)columns.Length);
            for (uint j = 0; j < columns.Length; j++)
                for (uint i = 0; i < columns[j].Length; i++)
                    p.insertAt(i, j, columns[j][i]);
            return p;
        }

        /// <summary>
        /// Same column-per-entry layout for element tables, with one column of node ids per
        /// element.
        /// </summary>
        private static dense2D<uint> Cells(params uint[][] columns)
        {
            dense2D<uint> c = new dense2D<uint>((uint)columns[0].Length, (uint)columns.Length);
            for (uint j = 0; j < columns.Length; j++)
                for (uint i = 0; i < columns[j].Length; i++)
                    c.insertAt(i, j, columns[j][i]);
            return c;
        }

        /// <summary>
        /// Copies column j out so xUnit can compare it as a sequence.
        /// </summary>
        private static uint[] Column(dense2D<uint> c, uint j)
        {
            uint[] values = new uint[c.rows()];
            for (uint i = 0; i < values.Length; i++)
                values[i] = c.getAt(i, j);
            return values;
        }

        private static vector_fixed<double> Vec(double x, double y, double z)
        {
            return new vector_fixed<double>(x, y, z);
        }

        /// <summary>
        /// Six nodes on a 2 by 1 grid in the z = 0 plane: ids 0 to 2 along y = 0 and 3 to 5 along y
        /// = 1.
        /// </summary>
        private static dense2D<double> Strip()
        {
            return Points(new[] { 0.0, 0, 0 }, new[] { 1.0, 0, 0 }, new[] { 2.0, 0, 0 },
                          new[] { 0.0, 1, 0 }, new[] { 1.0, 1, 0 }, new[] { 2.0, 1, 0 });
        }

        [Fact]
        public void ExtrudeTranslateBuildsHexahedraLayerByLayerThenStopsAtTheHiddenNodeResize()
        {
            dense2D<double> pos = Strip();
            dense2D<uint> quads = Cells(new uint[] { 0, 1, 4, 3 }, new uint[] { 1, 2, 5, 4 });
            // Starts empty. The call sets it to 8-row hexahedra: the bottom quad's four nodes,
            // then the four above them.
            dense2D<uint> solids = new dense2D<uint>();

            // The coordinates of the new nodes are sized through a late-bound member whose name
            // is hidden; the elements are built before that.
            Assert.Throws<RuntimeBinderException>(() => GlobalMembers.extrude_translate(pos, quads, Vec(0, 0, 2), 2u, solids));

            // 2 quads x 2 layers. New ids follow first use: 0,1,4,3 -> 6..9, then 2 -> 10, 5 -> 11,
            // and each layer adds 6.
            Assert.Equal(8u, solids.rows());
            Assert.Equal(4u, solids.cols());
            // Columns come quad by quad, each quad's layers in order. Columns 0 and 1 are the
            // first quad's two layers, and the top of layer 1 is the bottom of layer 2.
            Assert.Equal(new uint[] { 0, 1, 4, 3, 6, 7, 8, 9 }, Column(solids, 0));
            Assert.Equal(new uint[] { 6, 7, 8, 9, 12, 13, 14, 15 }, Column(solids, 1));
            // Nodes 1 and 4 are shared with the first quad and reuse 7 and 8, so only 2 and 5 take
            // new ids, 10 and 11.
            Assert.Equal(new uint[] { 1, 2, 5, 4, 7, 10, 11, 8 }, Column(solids, 2));
            Assert.Equal(new uint[] { 7, 10, 11, 8, 13, 16, 17, 14 }, Column(solids, 3));
        }

        [Fact]
        public void ExtrudeTranslateRejectsBadInputBeforeTouchingTheMesh()
        {
            dense2D<double> pos = Strip();
            dense2D<uint> quads = Cells(new uint[] { 0, 1, 4, 3 });
            dense2D<uint> solids = new dense2D<uint>();

            // Each code here is minus the position of the bad argument: the fourth is zero, then
            // the fifth is negative.
            Assert.Equal(-4, GlobalMembers.extrude_translate(pos, quads, Vec(0, 0, 1), 0.0, 0.5, false, solids));
            Assert.Equal(-5, GlobalMembers.extrude_translate(pos, quads, Vec(0, 0, 1), 0.5, -1.0, false, solids));
            // A node id beyond the node count.
            Assert.Equal(-2, GlobalMembers.extrude_translate(pos, Cells(new uint[] { 0, 1, 9, 3 }), Vec(0, 0, 1), 0.5, 0.5, false, solids));
            // An existing target must have 6 or 8 rows.
            Assert.Equal(-7, GlobalMembers.extrude_translate(pos, quads, Vec(0, 0, 1), 0.5, 0.5, false, Cells(new uint[] { 0, 1, 2, 3 })));
            // Zero divisions is nothing to do.
            Assert.Equal(0, GlobalMembers.extrude_translate(pos, quads, Vec(0, 0, 1), 0u, solids));
            // None of the calls above wrote to solids or added nodes to pos.
            Assert.True(solids.empty());
            Assert.Equal(6u, pos.cols());
        }

        [Fact]
        public void ExtrudeTranslateOfAMixedFaceTablePadsTheWedges()
        {
            // A triangle in a 4-row table leaves its fourth node unset; it gives a wedge whose two
            // last rows stay unset, and the unset entry gets no new node.
            dense2D<double> pos = Strip();
            // uint.MaxValue marks the unset fourth node.
            dense2D<uint> faces = Cells(new uint[] { 0, 1, 4, 3 }, new uint[] { 1, 2, 5, uint.MaxValue });
            dense2D<uint> solids = new dense2D<uint>();

            Assert.Throws<RuntimeBinderException>(() => GlobalMembers.extrude_translate(pos, faces, Vec(0, 0, 1), 1u, solids));

            Assert.Equal(new uint[] { 0, 1, 4, 3, 6, 7, 8, 9 }, Column(solids, 0));
            // Node 1 already got 7 from the first quad, so only 2 and 5 take new ids.
            Assert.Equal(new uint[] { 1, 2, 5, 7, 10, 11, uint.MaxValue, uint.MaxValue }, Column(solids, 1));
        }

        [Fact]
        public void ExtrudeSpiralBuildsTheElementsThenStopsAtTheHiddenRotationResize()
        {
            // A unit square set off from the axis by 1 in x.
            dense2D<double> pos = Points(new[] { 1.0, 0, 0 }, new[] { 2.0, 0, 0 }, new[] { 2.0, 1, 0 }, new[] { 1.0, 1, 0 });
            dense2D<uint> quad = Cells(new uint[] { 0, 1, 2, 3 });
            dense2D<uint> solids = new dense2D<uint>();

            Assert.Throws<RuntimeBinderException>(() => GlobalMembers.extrude_spiral(pos, quad, Vec(0, 0, 0), Vec(0, 0, 1.5), Vec(0, 0, 1), 1u, solids));

            // One layer: the new nodes 4 to 7 follow the quad's nodes in order.
            Assert.Equal(new uint[] { 0, 1, 2, 3, 4, 5, 6, 7 }, Column(solids, 0));
            Assert.Equal(1u, solids.cols());

            // The spiral codes run one lower than the translation's.
            Assert.Equal(-5, GlobalMembers.extrude_spiral(pos, quad, Vec(0, 0, 0), Vec(0, 0, 1), Vec(0, 0, 1), 0.0, 1.0, false, solids));
            // Here the bad argument is ninth and the code is -8.
            Assert.Equal(-8, GlobalMembers.extrude_spiral(pos, quad, Vec(0, 0, 0), Vec(0, 0, 1), Vec(0, 0, 1), 1.0, 1.0, false, Cells(new uint[] { 0, 1, 2, 3 })));
        }

        /// <summary>
        /// Six times the signed volume of tetrahedron t, as the triple product of its edges from
        /// t[0]. Swapping any two nodes flips the sign. For 0, 1, 2, 3 with the points above it is
        /// 1.
        /// </summary>
        private static double Volume(dense2D<double> p, uint[] t)
        {
            double[] u = new double[3], v = new double[3], w = new double[3];
            for (uint k = 0; k < 3; k++)
            {
                u[k] = p.getAt(k, t[1]) - p.getAt(k, t[0]);
                v[k] = p.getAt(k, t[2]) - p.getAt(k, t[0]);
                w[k] = p.getAt(k, t[3]) - p.getAt(k, t[0]);
            }
            return u[0] * (v[1] * w[2] - v[2] * w[1]) - u[1] * (v[0] * w[2] - v[2] * w[0]) + u[2] * (v[0] * w[1] - v[1] * w[0]);
        }

        [Fact]
        public void FlipTH4ReversesEveryTetrahedron()
        {
            dense2D<double> pos = Points(new[] { 0.0, 0, 0 }, new[] { 1.0, 0, 0 }, new[] { 0.0, 1, 0 }, new[] { 0.0, 0, 1 }, new[] { 1.0, 1, 1 });
            dense2D<uint> tets = Cells(new uint[] { 0, 1, 2, 3 }, new uint[] { 1, 2, 3, 4 });
            double before0 = Volume(pos, Column(tets, 0)), before1 = Volume(pos, Column(tets, 1));

            // 0 means every column was flipped.
            Assert.Equal(0, GlobalMembers.flip_TH4(tets));

            // Only the sign changes, so exact equality holds.
            Assert.Equal(-before0, Volume(pos, Column(tets, 0)));
            Assert.Equal(-before1, Volume(pos, Column(tets, 1)));
            // Nodes 1 and 2 swap; nodes 0 and 3 stay.
            Assert.Equal(new uint[] { 0, 2, 1, 3 }, Column(tets, 0));
            // A 3-row table is not a tetrahedron table.
            Assert.Equal(-1, GlobalMembers.flip_TH4(Cells(new uint[] { 0, 1, 2 })));
        }

        [Fact]
        public void TabsGivesTheAbsoluteValueOfAnyNumericType()
        {
            // The result keeps the argument's type; unsigned values come back unchanged.
            Assert.Equal(3.5, GlobalMembers.Tabs(-3.5));
            Assert.Equal(4, GlobalMembers.Tabs(-4));
            Assert.Equal(7u, GlobalMembers.Tabs(7u));
            Assert.Equal((byte)9, GlobalMembers.Tabs((byte)9));
        }

        [Fact]
        public void ConvertTH4ChecksItsArgumentsThenStopsAtTheHiddenElementKind()
        {
            dense2D<double> pos = Points(new[] { 0.0, 0, 0 }, new[] { 1.0, 0, 0 }, new[] { 0.0, 1, 0 }, new[] { 0.0, 0, 1 });
            dense2D<uint> tet = Cells(new uint[] { 0, 1, 2, 3 });

            // A 2-row point table has no z and is rejected first.
            Assert.Equal(-1, GlobalMembers.convert_TH4(Points(new[] { 0.0, 0 }, new[] { 1.0, 0 }, new[] { 0.0, 1 }, new[] { 1.0, 1 }), tet, 1u, 0u, 0u));
            // Node 7 is beyond the four points.
            Assert.Equal(-5, GlobalMembers.convert_TH4(pos, Cells(new uint[] { 0, 1, 2, 7 }), 1u, 0u, 0u));
            Assert.Equal(-7, GlobalMembers.convert_TH4(pos, tet, 1u, 2u, 0u));
            Assert.Equal(-12, GlobalMembers.convert_TH4(pos, tet, 1u, 0u, 2u));
            // Boundary triangles need 3 + 3 Ne + Nft rows.
            Assert.Equal(-8, GlobalMembers.convert_TH4(pos, tet, 1u, 0u, 0u, Cells(new uint[] { 0, 1, 2 }), new dense2D<uint>()));

            // Valid input reaches the edge pass, whose element kind is read through a hidden
            // member; nothing is resized before it.
            Assert.Throws<RuntimeBinderException>(() => GlobalMembers.convert_TH4(pos, tet, 1u, 0u, 0u));
            // The failed call changed neither table.
            Assert.Equal(4u, tet.rows());
            Assert.Equal(4u, pos.cols());
        }

        private static dense1D<uint> UIntVector(params uint[] values)
        {
            dense1D<uint> v = new dense1D<uint>();
            foreach (uint x in values)
                v.push_back(x);
            return v;
        }

        private static dense1D<double> Vector(params double[] values)
        {
            dense1D<double> v = new dense1D<double>();
            foreach (double x in values)
                v.push_back(x);
            return v;
        }

        [Fact]
        public void InterpolateMetricsChecksTheBackgroundMesh()
        {
            // Valid input goes on to the background-mesh index, whose constructor stops on a
            // hidden member name; these checks come before it.
            dense2D<double> pos = Points(new[] { 0.0, 0, 0 }, new[] { 1.0, 0, 0 }, new[] { 0.0, 1, 0 }, new[] { 0.0, 0, 1 }, new[] { 0.25, 0.25, 0.25 });
            dense2D<uint> tet = Cells(new uint[] { 0, 1, 2, 3 });
            // No face of the single tetrahedron has a neighbor.
            dense2D<uint> neighbors = Cells(new uint[] { uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue });
            // Nodes 0 to 3 attach to element 0; the interior node 4 is unset.
            dense1D<uint> attached = UIntVector(0, 0, 0, 0, uint.MaxValue);
            dense1D<double> metrics = Vector(1, 2, 3, 4, 0);

            // Each call breaks one argument, and the code is minus its position: a 3-row element
            // table, two neighbor columns for one element, and two entries for five nodes.
            Assert.Equal(-2, GlobalMembers.interpolate_metrics(pos, Cells(new uint[] { 0, 1, 2 }), neighbors, attached, metrics, false));
            Assert.Equal(-3, GlobalMembers.interpolate_metrics(pos, tet, Cells(new uint[] { 0, 1, 2, 3 }, new uint[] { 0, 1, 2, 3 }), attached, metrics, false));
            Assert.Equal(-4, GlobalMembers.interpolate_metrics(pos, tet, neighbors, UIntVector(0, 0), metrics, false));
            Assert.Equal(-5, GlobalMembers.interpolate_metrics(pos, tet, neighbors, attached, Vector(1, 2), false));
            Assert.Equal(-6, GlobalMembers.interpolate_metrics(pos, tet, neighbors, attached, metrics, UIntVector(9), false));
            // The tensor form wants one 6-row column per node.
            Assert.Equal(-5, GlobalMembers.interpolate_metrics(pos, tet, neighbors, attached, new dense2D<double>(3u, 5u), false));
        }
    }
}
