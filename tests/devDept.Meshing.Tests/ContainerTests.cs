using System.IO;
using System.Text;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using Xunit;

namespace devDept.Meshing.Tests
{
    public class ContainerTests
    {
        private static dense1D<double> Vector(params double[] values)
        {
            dense1D<double> v = new dense1D<double>();
            foreach (double x in values)
                v.push_back(x);
            return v;
        }

        private static double[] Values(dense1D<double> v)
        {
            double[] values = new double[v.GetRowCount()];
            for (uint i = 0; i < values.Length; i++)
                values[i] = v.getAt(i);
            return values;
        }

        [Fact]
        public void Dense1DFillsCopiesViewsAndSorts()
        {
            dense1D<double> v = Vector(3.0, 1.0, 2.0, 5.0);
            v.sort(0u, v.GetRowCount());
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 5.0 }, Values(v));

            // copy is deep: a later write to the copy leaves the source alone.
            dense1D<double> c = new dense1D<double>();
            Assert.True(c.copy(v));
            c.insert(0u, 9.0);
            Assert.Equal(1.0, v.getAt(0u));

            // A view shares the storage: it reads from its offset and its writes reach the source.
            dense1D<double> view = v.sub_vector(1u, 2u);
            Assert.Equal(new[] { 2.0, 3.0 }, Values(view));
            view.insert(1u, 7.0);
            Assert.Equal(7.0, v.getAt(2u));
            // A scalar assigned to the view fills its own elements only.
            view.CopyFrom(4.0);
            Assert.Equal(new[] { 1.0, 4.0, 4.0, 5.0 }, Values(v));

            Assert.True(v.resize(2u));
            Assert.Equal(new[] { 1.0, 4.0 }, Values(v));
        }

        [Fact]
        public void Dense1DResizeWithValueSetsTheLengthThenStopsAtTheHiddenFill()
        {
            dense1D<double> v = Vector(1.0);
            // The fill of the new slots goes through a late-bound member whose name is hidden.
            Assert.Throws<RuntimeBinderException>(() => v.resize(3u, 4.0));
            Assert.Equal(3u, v.GetRowCount());
            Assert.Equal(1.0, v.getAt(0u));
        }

        [Fact]
        public void Dense2DFillsResizesCopiesAndViewsColumns()
        {
            dense2D<double> m = new dense2D<double>(2u, 2u, 0.0);
            m.insertAt(1u, 0u, 1.0);
            m.insertAt(0u, 1u, 2.0);
            m.insertAt(1u, 1u, 3.0);
            Assert.True(m.__push_back(new vector_fixed<double>(4.0, 5.0)));
            Assert.Equal(3u, m.cols());
            Assert.Equal(5.0, m.getAt(1u, 2u));

            // A column view writes one element in place.
            dense2D<double>.segment_type col = m.seg(1u);
            col[0u] = 8.0;
            Assert.Equal(8.0, m.getAt(0u, 1u));
            Assert.Equal(6u, m.GetRowCount());

            // Growing the rows moves every column to the new lead and keeps its entries.
            Assert.True(m.resize(3u, 3u));
            Assert.Equal(3u, m.ld());
            Assert.Equal(new[] { 1.0, 3.0, 5.0 }, new[] { m.getAt(1u, 0u), m.getAt(1u, 1u), m.getAt(1u, 2u) });
            // A row ends one lead past its last column.
            Assert.Equal(m.begin() + 1u + 3u * 3u, m.row_cend(1u));

            dense2D<double> c = new dense2D<double>();
            Assert.True(c.copy(m));
            c.insertAt(0u, 1u, -1.0);
            Assert.Equal(8.0, m.getAt(0u, 1u));

            // A sub-matrix view reads through its offset: its (0,0) is (1,1) of m.
            dense2D<double> block = m.sub_matrix(1u, 1u, 2u, 2u);
            Assert.Equal(3.0, block.functorMethod(0u, 0u));
            Assert.Equal(5.0, block.functorMethod(0u, 1u));
        }

        [Fact]
        public void FixedVectorsAndMatricesAreAllocatedFilledAndCopied()
        {
            vector_fixed<double> v = new vector_fixed<double>(3u);
            v.CopyFrom(2.5);
            Assert.Equal(new[] { 2.5, 2.5, 2.5 }, new[] { v[0u], v[1u], v[2u] });

            vector_fixed<double> part = new vector_fixed<double>(1u, Vector(1.0, 2.0, 3.0), 2u);
            Assert.Equal(new[] { 2.0, 3.0 }, new[] { part[0u], part[1u] });

            matrix_fixed<double> a = new matrix_fixed<double>(1.0, 2u, 3u);
            a.insertAt(1u, 2u, 6.0);
            Assert.Equal(5u, a.data_col(2u) + 1u);
            Assert.Equal(6.0, a[5u]);
            matrix_fixed<double> b = new matrix_fixed<double>(a).CopyFrom(a);
            Assert.Equal(6.0, b.functorMethod(1u, 2u));
            Assert.Equal(1.0, b.functorMethod(0u, 0u));
        }

        [Fact]
        public void HistogramBinsSamplesAndReportsStatistics()
        {
            // Limits may come in any order; bin i covers (b[i], b[i+1]].
            histogram<double, uint> h = new histogram<double, uint>(Vector(1.0, 0.0, 0.5));
            foreach (double x in new[] { 0.25, 0.75, 1.0, -1.0, 0.0, 2.0 })
                h.process(x);

            Assert.Equal(2u, h.bins());
            Assert.Equal(1u, (uint)h.hits(0u));
            Assert.Equal(2u, (uint)h.hits(1u));
            Assert.Equal(3u, h.total_hits());
            Assert.Equal(2u, h.smaller());
            Assert.Equal(1u, h.larger());
            Assert.Equal(-1.0, h.min_value());
            Assert.Equal(2.0, h.max_value());
            // The sum takes every sample, the count only the binned ones: 3 / 3.
            Assert.Equal(1.0, h.mean_value(), 12);

            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            histogram<double, uint>.print(h, writer);
            writer.Flush();
            string text = Encoding.UTF8.GetString(stream.ToArray());
            Assert.Contains("Total hits: 3", text);
            Assert.Contains("Bin 1:", text);
        }

        [Fact]
        public void HistogramTakesTheFirstNLimitsAndBinsAVector()
        {
            histogram<double, uint> h = new histogram<double, uint>(2u, Vector(0.0, 1.0, 2.0));
            h.process(Vector(0.5, 1.5, 0.9));
            Assert.Equal(1u, h.bins());
            Assert.Equal(2u, h.total_hits());
            Assert.Equal(1u, h.larger());
        }
        [Fact]
        public void AddScalarToDenseAddsTheScalarToEachEntry()
        {
            // Two entries take the pair path, which runs without a hidden name.
            dense1D<double> v = Vector(4.0, 6.0);
            VectorMath2.AddScalarToDense(2.0, v);
            Assert.Equal(new[] { 6.0, 8.0 }, Values(v));
        }

        [Fact]
        public void ApplyTransform2DWritesThePairAndReturnsTheNextIndex()
        {
            dense2D<double> v = new dense2D<double>(2, 1), b = new dense2D<double>(2, 1);
            v.insertAt(0, 0, 5.0); v.insertAt(1, 0, 7.0);
            b.insertAt(0, 0, 1.0); b.insertAt(1, 0, 2.0);
            vector_fixed<double> w = new vector_fixed<double>(4u);
            Assert.Equal(3.0, VectorMath.ApplyTransform2D(2.0, 0u, v, 0u, b, 1u, w));
            Assert.Equal(new[] { 8.0, 10.0 }, new[] { w[1], w[2] });
        }
    }
}
