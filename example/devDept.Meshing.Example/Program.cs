using System;
using System.IO;
using devDept.Meshing;

namespace devDept.Meshing.Example
{
    /// <summary>
    /// Uses the public API as a caller would: a cube boundary as mesh data input, the settings, the
    /// mesher, an extrusion, and save, load and print of the mesh data. Each step prints what it
    /// returns, or where it stops, and the program goes on.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // the boundary of the unit cube: 8 nodes, 12 triangles (2 per face)
            dense2D<double> pos = Table<double>(3, new double[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 0, 0, 1, 1, 0, 1, 1, 1, 1, 0, 1, 1 });
            dense2D<uint> connectT3 = Table<uint>(3, new uint[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4,
                                                                  1, 2, 6, 1, 6, 5, 2, 3, 7, 2, 7, 6, 3, 0, 4, 3, 4, 7 });
            Console.WriteLine("cube boundary: " + pos.cols() + " nodes, " + connectT3.cols() + " triangles");

            Tetramesh.data_type<double, uint> data = null;
            Step("mesh data from the boundary", () => { data = new Tetramesh.data_type<double, uint>(pos, connectT3); return data.pos.cols() + " nodes"; });

            Tetramesh.settings_type settings = new Tetramesh.settings_type();
            settings.optim_level = 5;
            settings.max_gradation = 0.3;
            Console.WriteLine("settings: mode " + settings.basic_mode + ", optim_level " + settings.optim_level + ", max_gradation " + settings.max_gradation);

            Step("mesher", () => new Tetramesh("no licence token"));

            // a unit square of 2 triangles extruded by 1 along z in 2 layers
            dense2D<double> pos2 = Table<double>(3, new double[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0 });
            dense2D<uint> connect2D = Table<uint>(3, new uint[] { 0, 1, 2, 0, 2, 3 });
            dense2D<uint> connect3D = new dense2D<uint>();
            Step("extrude_translate", () => GlobalMembers.extrude_translate<double, uint>(pos2, connect2D, new vector_fixed<double>(0, 0, 1), 2, connect3D)
                + " (elements " + connect3D.rows() + " x " + connect3D.cols() + ", nodes " + pos2.cols() + ")");

            string file = Path.Combine(Path.GetTempPath(), "cube.mesh.txt");
            if (data == null)
            {
                Console.WriteLine("save, load, print_info: skipped, there is no mesh data");
                return;
            }
            Step("save", () => { data.save(file); return file; });
            Tetramesh.data_type<double, uint> back = null;
            Step("load", () => { back = new Tetramesh.data_type<double, uint>(); return back.load(file) + " (" + back.pos.cols() + " nodes, " + back.connectB.cols() + " triangles)"; });
            Step("print_info", () => { StreamWriter writer = new StreamWriter(Console.OpenStandardOutput()); back.print_info(writer); writer.Flush(); return "done"; });
        }

        /// <summary>
        /// A table of the given row count, filled column by column from values.
        /// </summary>
        private static dense2D<T> Table<T>(uint rows, T[] values) where T : new()
        {
            dense2D<T> table = new dense2D<T>(rows, (uint)values.Length / rows);
            for (uint k = 0; k < values.Length; k++)
            {
                table.insertAt(k % rows, k / rows, values[k]);
            }
            return table;
        }

        /// <summary>
        /// Runs one step and prints what it returns, or the exception it stops on.
        /// </summary>
        private static void Step(string name, Func<object> step)
        {
            try
            {
                Console.WriteLine(name + ": " + step());
            }
            catch (Exception e)
            {
                Console.WriteLine(name + ": stopped, " + e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
