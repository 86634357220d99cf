using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.ComponentModel;
using devDept.Meshing;

internal static class DenseTextIO {
    /// <summary>
    /// Writes name as a line of its own, then the "rows x cols [[]" header, one column to a line
    /// and "]" on the last line, as read_unknown reads them back.
    /// </summary>
    public static void write_general<T>(StreamWriter writer, dense2D<T> matrix, string name) where T : new()
    {
        writer.Write("\n" + name + "\n");
        writer.Write(matrix.rows().ToString() + " x " + matrix.cols().ToString() + " [[]\n");
        for (uint j = 0; j < matrix.cols(); j++)
        {
            for (uint i = 0; i < matrix.rows(); i++)
            {
                writer.Write((matrix.getAt(i, j)?.ToString()) + " ");
            }
            writer.Write("\n");
        }
        writer.Write("]\n");
    }

    /// <summary>
    /// Reads the "rows x cols [[]" header and the rows times columns values that follow it, column
    /// by column, into matrix. Returns 0 when all were read, otherwise -1 and matrix is left as it
    /// was.
    /// </summary>
    public static int read_unknown<T>(StreamReader reader, dense2D<T> matrix) where T : new()
    {
        T v = default(T);
        List<T> data = new List<T>();
        string line;
        int cols = 0;
        int rows = 0;
        if (reader != null)
        {
            while ((line = reader.ReadLine()) != null)
            {
                if (line != string.Empty)
                {
                    if (line.Contains("[[]"))
                    {
                        string[] tokens = Regex.Split(line, " x ");
                        rows = Convert.ToInt32(tokens[0]);
                        cols = Convert.ToInt32(tokens[1].Split(' ')[0]);
                    }
                    else
                    {
                        string[] toks = line.Split('\r', ' ').Where(t => !string.IsNullOrEmpty(t)).ToArray();
                        foreach (string tok in toks)
                        {
                            var cvtr = TypeDescriptor.GetConverter(typeof(T));
                            if (cvtr.CanConvertFrom(tok.GetType()))
                            {
                                v = (T)cvtr.ConvertFrom(tok);
                            }
                            data.Add(v);
                        }
                    }
                    if (data.Count == (cols * rows)) break;
                }
            }
        }
        if (data.Count != (cols * rows)) return -1;
        dense2D<T> tmp = new dense2D<T>((uint)rows, (uint)cols);
        int k = 0;
        for (uint j = 0; j < tmp.cols(); j++)
        {
            for (uint i = 0; i < tmp.rows(); i++)
            {
                tmp.insertAt(i, j, data[k++]);
            }
        }
        matrix.CopyFrom(tmp);
        return 0;
    }
}
