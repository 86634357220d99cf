/*
 * Tests the text and binary readers and writers for dense tables, vectors and mesh files. Small
 * helpers build tables and lists and flatten them back into arrays for comparison. The round-trip
 * test writes five named sections into one stream, rewinds it, and reads each section back after
 * seeking its name line. The remaining tests check that a failed table read keeps the old
 * contents, and that mesh coordinates are parsed and stored before each reader stops.
 */
using System.IO;
using devDept.Meshing;
using Xunit;

namespace devDept.Meshing.Tests
{
    public class MeshDataTests
    {
        private static dense2D<T> Table<T>(uint rows, T[] values) where T : new()
        {
            // Values are placed column by column: index k goes to row k % rows and column k /
            // rows. With 3 rows and 12 values this gives a 3 by 4 table, and k = 3 lands at (0,
            // 1).
            dense2D<T> table = new dense2D<T>(rows, (uint)values.Length / rows);
            for (uint k = 0; k < values.Length; k++)
            {
                table.insertAt(k % rows, k / rows, values[k]);
            }
            return table;
        }

        private static dense1D<T> List<T>(T[] values) where T : new()
        {
            dense1D<T> list = new dense1D<T>();
            foreach (T v in values)
            {
                list.push_back(v);
            }
            return list;
        }

        private static T[] Values<T>(dense1D<T> table) where T : new()
        {
            // Flattens by calling getAt(k) for every index up to GetRowCount, so two tables
            // holding equal values in the same order compare equal.
            T[] values = new T[table.GetRowCount()];
            for (uint k = 0; k < values.Length; k++)
            {
                values[k] = table.getAt(k);
            }
            return values;
        }

        // load finds each section by its name line, as save's writers put it.
        private static void Seek(StreamReader reader, string name)
        {
            // Leaves the reader just after the matching line, so the next read starts at the
            // section body.
            while (reader.ReadLine() != name)
            {
            }
        }

        [Fact]
        public void SavedSectionsLoadBackAsTheSameTables()
        {
            // Columns are points: column 1 is (1.5, 0, 0), column 2 is (0, 2.25, 0) and column 3
            // is (0, 0, -1e-3).
            dense2D<double> pos = Table<double>(3, new double[] { 0, 0, 0, 1.5, 0, 0, 0, 2.25, 0, 0, 0, -1e-3 });
            dense2D<uint> connectB = Table<uint>(3, new uint[] { 0, 2, 1, 0, 1, 3, 1, 2, 3, 0, 3, 2 });
            dense1D<uint> isolated = List<uint>(new uint[] { 4, 7 });
            dense1D<double> metrics = List<double>(new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7 });
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            DenseTextIO.write_general<double>(writer, pos, "[pos]");
            // An empty section, read below into the prefilled connectE2, checks that reading
            // resizes the target to 0 by 0 rather than keeping its old 2 by 1 contents.
            DenseTextIO.write_general<uint>(writer, new dense2D<uint>(), "[connectE]");
            DenseTextIO.write_general<uint>(writer, connectB, "[connectB]");
            VectorTextIO.WriteMatrix<uint>(writer, isolated, "[isolated]", 20);
            VectorTextIO.WriteMatrix<double>(writer, metrics, "[metrics]", 6);
            // StreamWriter buffers its output, so the flush is needed before rewinding. Without it
            // the reader would see an incomplete stream.
            writer.Flush();
            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);

            dense2D<double> pos2 = new dense2D<double>();
            dense2D<uint> connectE2 = Table<uint>(2, new uint[] { 9, 9 });
            dense2D<uint> connectB2 = new dense2D<uint>();
            dense1D<uint> isolated2 = new dense1D<uint>();
            dense1D<double> metrics2 = new dense1D<double>();
            Seek(reader, "[pos]");
            Assert.Equal(0, DenseTextIO.read_unknown<double>(reader, pos2));
            Seek(reader, "[connectE]");
            Assert.Equal(0, DenseTextIO.read_unknown<uint>(reader, connectE2));
            Seek(reader, "[connectB]");
            Assert.Equal(0, DenseTextIO.read_unknown<uint>(reader, connectB2));
            Seek(reader, "[isolated]");
            Assert.Equal(0, VectorTextIO.ReadVector<uint>(reader, isolated2));
            Seek(reader, "[metrics]");
            // Unlike the other reads, this one also takes the section name.
            Assert.Equal(0, VectorTextIO.ReadIndexedRows<double>(reader, metrics2, "[metrics]"));

            Assert.Equal(new uint[] { 3, 4 }, new uint[] { pos2.rows(), pos2.cols() });
            Assert.Equal(Values<double>(pos), Values<double>(pos2));
            Assert.Equal(new uint[] { 0, 0 }, new uint[] { connectE2.rows(), connectE2.cols() });
            Assert.Equal(new uint[] { 3, 4 }, new uint[] { connectB2.rows(), connectB2.cols() });
            Assert.Equal(Values<uint>(connectB), Values<uint>(connectB2));
            Assert.Equal(new uint[] { 4, 7 }, Values<uint>(isolated2));
            Assert.Equal(Values<double>(metrics), Values<double>(metrics2));
        }

        [Fact]
        public void TruncatedTableFailsAndLeavesTheTable()
        {
            // The header announces a 3 by 2 table, but only four numbers follow.
            StreamReader reader = new StreamReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("3 x 2 [[]\n1 2 3\n4\n")));
            dense2D<uint> table = Table<uint>(1, new uint[] { 8 });
            // A failed read returns -1 and must not touch the target, which keeps its 1 by 1 shape
            // and value 8.
            Assert.Equal(-1, DenseTextIO.read_unknown<uint>(reader, table));
            Assert.Equal(new uint[] { 1, 1, 8 }, new uint[] { table.rows(), table.cols(), table.getAt(0, 0) });
        }
        // ReadAsciiMesh: coordinates are dot-decimal whatever the current culture; the reader
        // stores the facet's corners, then stops on a hidden member name (-100424663).
        [Fact]
        public void TextMeshCoordinatesAreReadWithADotUnderACommaCulture()
        {
            string text = BinderNames.itd(-100424202) + " part\nfacet normal 0 0 1\n" + BinderNames.itd(-100424225)
                + "\nvertex 0 0 0\nvertex 1.5 0 0\nvertex 0 2.25 0\n" + BinderNames.itd(-100424242) + "\n" + BinderNames.itd(-100424648) + "\n";
            StreamReader reader = new StreamReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(text)));
            dense2D<double> coordinates = new dense2D<double>();
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // Under de-DE the comma is the decimal separator, so a culture-dependent parse would
            // misread "1.5".
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Throws<Microsoft.CSharp.RuntimeBinder.RuntimeBinderException>(() => Domain.ReadAsciiMesh<double, uint>(reader, coordinates, new dense2D<uint>()));
            }
            finally
            {
                // Restored in finally so that later tests run under the original culture.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
            // Rows are axes and columns are corners: (0, 1) is the x of the second corner, and (1,
            // 2) is the y of the third.
            Assert.Equal(1.5, coordinates.getAt(0u, 1u));
            Assert.Equal(2.25, coordinates.getAt(1u, 2u));
        }

        // ReadBinaryMesh: the facet count and the corner floats are read and stored; the reader
        // then stops on a hidden member name (-100424682) after the first facet.
        [Fact]
        public void BinaryMeshStoresTheCornersOfItsFirstFacet()
        {
            string path = Path.GetTempFileName();
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // The file layout is an 80-byte header, then an int facet count of 1, then twelve
                // floats and a two-byte trailer.
                writer.Write(new byte[80]);
                writer.Write(1);
                // The first three floats are the normal (0, 0, 1), followed by the corners
                // (0,0,0), (1,0,0) and (0,2,0).
                foreach (float v in new float[] { 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 2, 0 })
                {
                    writer.Write(v);
                }
                writer.Write((ushort)0);
            }
            dense2D<double> coordinates = new dense2D<double>();
            Assert.Throws<Microsoft.CSharp.RuntimeBinder.RuntimeBinderException>(() => Domain.ReadBinaryMesh<double, uint>(path, coordinates, new dense2D<uint>()));
            // Assert.Throws catches the exception, so the delete still runs.
            File.Delete(path);
            // Three columns means all three corners of the single facet were stored.
            Assert.Equal(3u, coordinates.cols());
            Assert.Equal(1.0, coordinates.getAt(0u, 1u));
            Assert.Equal(2.0, coordinates.getAt(1u, 2u));
        }
    }
}
