/*
 * Reads and writes flat lists of values in a bracketed text layout: a "rows x cols [[]" header,
 * whitespace-separated tokens, and a closing "]". The three readers pull lines from a StreamReader
 * and turn each token into the element type with its TypeDescriptor converter. They stop once the
 * count given by the header is reached, then fill the given dense1D. Each reader calls clear on
 * the target first, so its earlier contents are dropped. WriteMatrix writes the type name, an "N x
 * 1 [[]" header and the values rowSpan to a line, and PrintMatrix writes a similar layout to the
 * console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.ComponentModel;
using devDept.Meshing;

internal static class VectorTextIO {
    /// <summary>
    /// Returns 0 when the number of parsed values equals rows times cols from the header, otherwise
    /// -1. For example, the header "2 x 3 [[]" expects 6 tokens, and the loop stops after the
    /// sixth. Values are pushed into the vector only after the loop, so a short read still fills it
    /// with the partial data while returning -1.
    /// </summary>
    public static int ReadVector<T>(StreamReader reader, dense1D<T> vector) where T : new()
    {
        T v = default(T);
        vector.clear();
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
                        // Splitting "3 x 1 [[]" on " x " gives "3" and "1 [[]", so rows is 3 and
                        // cols is the first word of the rest, 1; a non-numeric part makes
                        // Convert.ToInt32 throw.
                        string[] tokens = Regex.Split(line, " x ");
                        rows = Convert.ToInt32(tokens[0]);
                        if (tokens[1] == string.Empty) cols = 0;
                        else cols = Convert.ToInt32(tokens[1].Split(' ')[0]);
                        // A header that also holds "[]]" closes the list on the same line, so no
                        // value lines are read.
                        if (line.Contains("[]]"))
                        {
                            break;
                        }
                    }
                    else
                    {
                        string[] toks = line.Split('\r', ' ').Where(t => !string.IsNullOrEmpty(t)).ToArray();
                        foreach (string tok in toks)
                        {
                            var cvtr = TypeDescriptor.GetConverter(typeof(T));
                            // When the converter cannot take a string, v keeps the previous
                            // token's value (or default) and that value is added again.
                            if (cvtr.CanConvertFrom(tok.GetType()))
                            {
                                v = (T)cvtr.ConvertFrom(tok);
                            }
                            data.Add(v);
                        }
                    }
                    // This check runs after every non-empty line, including the header, so a
                    // header with 0 rows or 0 columns ends the loop at once.
                    if (data.Count == (cols * rows)) break;
                }
            }
            foreach (T _data in data)
            {
                vector.push_back(_data);
            }
        }
        if (data.Count == (cols * rows)) return 0;
        return -1;
    }

    /// <summary>
    /// The first number of the header is the count to read, matching the "N x 1" header from
    /// WriteMatrix. Tokens after "[[]" on the header line are parsed as values. It returns 0
    /// whatever number of values was read.
    /// </summary>
    public static int ReadIndexedRows<T>(StreamReader reader, dense1D<T> vector, string macroName) where T : new()
    {
        int cols = 0;
        vector.clear();
        string line;
        List<T> data = new List<T>();
        string[] toks;
        if (reader != null)
        {
            while ((line = reader.ReadLine()) != null)
            {
                if (line != string.Empty)
                {
                    if (line.Contains("[[]"))
                    {
                        cols = Convert.ToInt32(Regex.Split(line, " x ")[0]);
                    }
                    if (line.Contains("[[]"))
                    {

                        // Keeps only the text after the "[[]" marker, so the header prefix is not
                        // parsed as values.
                        line = line.Substring(line.IndexOf("[[]") + 3);
                    }
                    // On the last line, ']' is also a split character, so the closing bracket
                    // never reaches the converter; the empty pieces left by the split are filtered
                    // out.
                    if (line.Contains(" ]"))
                    {
                        toks = line.Split('\r', ' ', ']');
                        List<string> toks_ = new List<string>(toks);
                        toks_.ToList().Remove("]");
                        toks = toks.Where(t => !string.IsNullOrEmpty(t)).ToArray();
                    }
                    else
                    {
                        toks = line.Split('\r', ' ');
                        toks = toks.Where(t => !string.IsNullOrEmpty(t)).ToArray();
                    }

                    foreach (string _tok in toks)
                    {
                        
                        var cvtr = TypeDescriptor.GetConverter(typeof(T));
                        if (cvtr.CanConvertFrom(_tok.GetType()))
                        {
                            T v = (T)cvtr.ConvertFrom(_tok);
                            data.Add(v);
                        }
                        else
                        {
                            // The fallback parses the token as Int32 and adds it through dynamic,
                            // which fails at run time unless int converts to T.
                            dynamic tok = Convert.ToInt32(_tok);
                            data.Add(tok);
                        }
                    }

                    if (data.Count == cols) break;
                }

            }
            foreach (T _data in data)
            {
                vector.push_back(_data);
            }
        }
        return 0;
    }

    /// <summary>
    /// Any line with an "x" is taken as the header, and size becomes rows times cols, so "2 x 2"
    /// then "1 2" and "3 4" gives size 4 and stops after the second value line. Values go in at
    /// increasing positions through ans. It returns 0 only when the row count reaches size, and -1
    /// otherwise or when reader is null.
    /// </summary>
    public static int ReadMatrix<V>(dense1D<V> vector, System.IO.StreamReader reader) where V : new()
    {
        V v = default(V);
        uint ans = 0;
        vector.clear();

        string line;
        uint size = 0;

        if (reader != null)
        {
            while ((line = reader.ReadLine()) != null)
            {
                if (line != string.Empty)
                {
                    if (line.Contains("]"))
                    {
                        // Trim removes ']' only at the two ends, so "1 2]" becomes "1 2" and a
                        // line holding only "]" becomes empty.
                        line = line.Trim(']');
                    }
                    if (line.Contains("x"))
                    {
                        string[] array = System.Text.RegularExpressions.Regex.Split(line, " x ");
                        size = Convert.ToUInt32(array[0]) * Convert.ToUInt32(array[1]);
                    }
                    else
                    {
                        var toks = line.Split('\r', ' ').Where(t => !string.IsNullOrEmpty(t)).ToArray();

                        foreach (string tok in toks)
                        {
                            var cvtr = TypeDescriptor.GetConverter(typeof(V));
                            if (cvtr.CanConvertFrom(tok.GetType()))
                            {
                                // As in ReadVector, a token the converter cannot take repeats the
                                // previous value.
                                v = (V)cvtr.ConvertFrom(tok);
                            }
                            vector.insert(ans, v);
                            ans++;
                        }
                    }
                    if (vector.GetRowCount() == size) break;
                }
            }
            if (vector.GetRowCount() == size) return 0;
        }
        return -1;
    }

    /// <summary>
    /// Writes type as a line of its own, then the "N x 1 [[]" header, the values rowSpan to a line
    /// and "]" on the last line, as ReadVector and ReadIndexedRows read them back.
    /// rowSpan must be above zero; with 0, size &gt;= rowSpan stays true and size never shrinks.
    /// </summary>
    public static void WriteMatrix<V>(StreamWriter writer, dense1D<V> vector, string type, uint rowSpan) where V : new()
    {
        uint size = vector.GetRowCount();
        uint it = vector.begin();

        // START
        writer.Write("\n" + type + "\n");
        writer.Write(size.ToString() + " x 1 [[]\n");
        if (type == "color3d")
        {
            // With size 7 and rowSpan 3, this writes two full lines of 3 values, each ended by
            // "\r", which ReadLine treats as a line break. The remaining value follows on the last
            // line before "\n]".
            while (size >= rowSpan)
            {
                size -= rowSpan;
                for (uint r = 0; r < rowSpan; r++)
                {
                    writer.Write((vector.getAt(it)?.ToString()) + " ");
                    it++;
                }
                writer.Write("\r");
            }
            while (size-- > 0)
            {
                writer.Write((vector.getAt(it)?.ToString()) + " ");
                it++;
            }
        }
        else
        {
            while (size >= rowSpan)
            {
                size -= rowSpan;
                for (uint r = 0; r < rowSpan; r++)
                {
                    writer.Write((vector.getAt(it)?.ToString()) + " ");
                    it++;
                }
                writer.Write("\r");
            }
            while (size-- > 0)
            {
                writer.Write((vector.getAt(it)?.ToString()) + " ");
                it++;
            }
        }
        writer.Write("\n]\n");
        // END
    }

    /// <summary>
    /// The header here is "N x " with no "[[]" marker, followed by rowSpan values per console line
    /// and a final "]". As in WriteMatrix, rowSpan must be above zero, or the first loop never
    /// ends.
    /// </summary>
    public static void PrintMatrix<V>(dense1D<V> vector, uint rowSpan) where V : new()
    {
        uint size = vector.GetRowCount();
        uint it = vector.begin();

        Console.Write(size.ToString() + " x ");
        while (size >= rowSpan)
        {
            size -= rowSpan;
            for (uint r = 0; r < rowSpan; r++)
            {
                Console.Write(vector.getAt(it)?.ToString() + " ");
                it++;
            }
            Console.WriteLine();
        }
        while (size-- > 0)
        {
            Console.Write(vector.getAt(it)?.ToString() + " ");
            it++;
        }
        Console.WriteLine("]");
    }
}
