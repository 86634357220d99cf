using System;
using System.IO;

internal static class BannerPrinter
{
  public static void WriteBannerLine(StreamWriter writer, string left, string right, int width)
  {
    // The width argument is not used; left and right are joined by a single bar.
    string str = "" + left + "|" + right + "";
    writer.Write(str + "\n");
    Console.WriteLine(str);
  }

  public static void WriteFrame(string left, string right, int width)
  {
    int length1 = left.Length;
    int length2 = right.Length;
    // The padding result is discarded; a negative difference is clamped to zero
    // before conversion.
    _ = Convert.ToUInt32(Math.Max(0, width - length1 - length2 - 5)) / 2U;
    string line = new string(new char[256]);
    Console.WriteLine("");
    Console.WriteLine("");
    WriteSpan(line, 0, width, "");
    Console.WriteLine("");
  }

  private static void WriteSpan(string line, int start, int count, string tail)
  {
    // Writes count characters of line from start, then tail, on the console.
    Console.Write(line.Substring(start, count) + tail);
  }
}
