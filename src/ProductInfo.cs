/*
 * Holds a product title and two text affixes, and prints a summary of a meshing result. The
 * summary covers hard node, edge and face counts as two parts and their sum, along with node,
 * face, subdomain and Steiner node counts, volume, quality, phase timings and any error or
 * warning. WriteReport sends every line to the console and then to a StreamWriter, after a banner
 * given to that writer. PrintReport writes only to the console, with a framed banner and
 * unformatted numbers. Affixes are read as each line is built, so SetAffixes must run first for
 * its text to appear.
 */
using System;
using System.IO;
using static devDept.Meshing.Tetramesh;

internal static class ProductInfo
{
	/// <summary>
	/// Returned by GetTitle; no other member here reads it.
	/// </summary>
	private static string title = "devDept.Meshing.Tetramesh.v2021";

	/// <summary>
	/// Appended to the node, face, ID, subdomain, volume, quality, Steiner and message lines;
	/// SetAffixes prepends to it.
	/// </summary>
	public static string Prefix = "";

	/// <summary>
	/// Appended only to the three hard node, edge and face lines.
	/// </summary>
	private static string suffix = "";

	/// <summary>
	/// The link line that save writes into the file header. Its text is not part of this source,
	/// so the line is left empty.
	/// </summary>
	public static string WEBLink = "";

	public static string GetTitle()
	{
		return ProductInfo.title;
	}

	/// <summary>
	/// Each call prepends rather than replaces, so text accumulates. Starting empty,
	/// SetAffixes("a", null) then SetAffixes("b", null) leaves Prefix as "ba"; a null argument adds
	/// nothing.
	/// </summary>
	public static void SetAffixes(string prefix, string suffixText)
	{
		ProductInfo.Prefix = ProductInfo.Prefix.Insert(0, prefix ?? "");
		ProductInfo.suffix = ProductInfo.suffix.Insert(0, suffixText ?? "");
	}

	/// <summary>
	/// The full console copy comes first, then the same figures go to writer.
	/// </summary>
	public static void WriteReport<T, V>(devDept.Meshing.Tetramesh.data_type<T, V> a, StreamWriter writer) where T : new() where V : new()
	{
		string text = new string('\0', 256);
		BannerPrinter.WriteBannerLine(writer, "The devDept version written in C++ (dd3 v.2021).", Domain.GetDefaultLabel(), 40);
		// Write adds no line break, so line separation depends on what Prefix and suffix hold; the
		// timing lines carry neither.
		Console.Write("Number of hard nodes:      " + a.hard_nodes_out.ToString() + " + " + a.hard_nodes_in.ToString() + " = " + (a.hard_nodes_out + a.hard_nodes_in).ToString() + ProductInfo.suffix);
		Console.Write("Number of hard edges:      " + a.hard_edges_out.ToString() + " + " + a.hard_edges_in.ToString() + " = " + (a.hard_edges_out + a.hard_edges_in).ToString() + ProductInfo.suffix);
		Console.Write("Number of hard faces:      " + a.hard_faces_out.ToString() + " + " + a.hard_faces_in.ToString() + " = " + (a.hard_faces_out + a.hard_faces_in).ToString() + ProductInfo.suffix);
		Console.Write("Number of nodes:           " + a.nods.ToString() + ProductInfo.Prefix);
		Console.Write("Number of faces:           " + a.nefs.ToString() + ProductInfo.Prefix);
		Console.Write("Number of unenforced IDs:  " + a.unenforced_boundary_IDs.GetRowCount().ToString() + ProductInfo.Prefix);
		Console.Write("Number of subdomains:      " + a.subdomains.ToString() + ProductInfo.Prefix);
		// F8 prints eight decimals, so a volume of 0.5 becomes 0.50000000, with the digits and
		// separator following the current culture.
		text = string.Format("Sum of element volumes:   {0}", a.volume.ToString("F8"));
		Console.Write(text + ProductInfo.Prefix);
		string str = string.Format("The minimum tetra quality:  {0}", a.Qmin.ToString("F8")) + string.Format(" (best achievable:  " + a.best_achievable_min_quality.ToString("F8") + ")", Array.Empty<object>());
		text = str;
		Console.Write(text + ProductInfo.Prefix);
		Console.Write("Number of Steiner nodes:   " + a.Steiner_nodes.ToString() + ProductInfo.Prefix);
		// Times are cast to float before formatting, so they show float precision rather than the
		// full double value.
		Console.Write("Front progression time:    " + ((float)a.front_time).ToString() + " seconds.");
		Console.Write("Refinement time:           " + ((float)a.refine_time).ToString() + " seconds.");
		Console.Write("Elastic smoothing time:    " + ((float)a.optim_time).ToString() + " seconds.");
		writer.Write("Number of hard nodes:      " + a.hard_nodes_out.ToString() + " + " + a.hard_nodes_in.ToString() + " = " + (a.hard_nodes_out + a.hard_nodes_in).ToString() + ProductInfo.suffix);
		writer.Write("Number of hard edges:      " + a.hard_edges_out.ToString() + " + " + a.hard_edges_in.ToString() + " = " + (a.hard_edges_out + a.hard_edges_in).ToString() + ProductInfo.suffix);
		writer.Write("Number of hard faces:      " + a.hard_faces_out.ToString() + " + " + a.hard_faces_in.ToString() + " = " + (a.hard_faces_out + a.hard_faces_in).ToString() + ProductInfo.suffix);
		writer.Write("Number of nodes:           " + a.nods.ToString() + ProductInfo.Prefix);
		writer.Write("Number of faces:           " + a.nefs.ToString() + ProductInfo.Prefix);
		writer.Write("Number of unenforced IDs:  " + a.unenforced_boundary_IDs.GetRowCount().ToString() + ProductInfo.Prefix);
		writer.Write("Number of subdomains:      " + a.subdomains.ToString() + ProductInfo.Prefix);
		text = string.Format("Sum of element volumes:   {0}", a.volume.ToString("F8"));
		// Unlike the console copy, the file's volume and quality lines end with WriteLine instead
		// of Prefix.
		writer.WriteLine(text);
		string text2 = string.Format("The minimum tetra quality:  {0}", a.Qmin.ToString("F8"));
		str = text2 + string.Format(" (best achievable:  " + a.best_achievable_min_quality.ToString("F8") + ")", Array.Empty<object>());
		text = str;
		writer.WriteLine(text);
		writer.Write("Number of Steiner nodes:   " + a.Steiner_nodes.ToString() + ProductInfo.Prefix);
		writer.Write("Front progression time:    " + ((float)a.front_time).ToString() + " seconds.");
		writer.Write("Refinement time:           " + ((float)a.refine_time).ToString() + " seconds.");
		writer.Write("Elastic smoothing time:    " + ((float)a.optim_time).ToString() + " seconds.");
		// A speed at or above float.MaxValue, an infinite speed, or
		// a NaN speed (which fails the comparison) prints only the time.
		if (a.speed < float.MaxValue)
		{
			Console.Write("Total meshing time:         " + ((float)a.total_time).ToString() + " seconds. Speed:  " + ((float)a.speed).ToString() + " tetra/second.");
			writer.Write("Total meshing time:         " + ((float)a.total_time).ToString() + " seconds. Speed:  " + ((float)a.speed).ToString() + " tetra/second.");
		}
		else
		{
			Console.Write("Total meshing time:         " + ((float)a.total_time).ToString() + " seconds. ");
			writer.Write("Total meshing time:         " + ((float)a.total_time).ToString() + " seconds. ");
		}
		// An error returns early, so a warning set at the same time is not printed; both codes
		// print as their integer enum values.
		if (a.error_code != data_type<T, V>.error_type.CM2_NO_ERROR)
		{
			int errorCode = (int)a.error_code;
			Console.Write("***Error Code: " + errorCode.ToString() + " in subroutine " + a.msg1 + " : ");
			Console.Write(a.msg2 + ProductInfo.Prefix);
			writer.Write("***Error Code: " + errorCode.ToString() + " in subroutine " + a.msg1 + " : ");
			writer.Write(a.msg2 + ProductInfo.Prefix);
			return;
		}
		if (a.warning_code != data_type<T, V>.warning_type.CM2_NO_WARNING)
		{
			int warningCode = (int)a.warning_code;
			Console.Write("Warning Code " + warningCode.ToString() + " in subroutine " + a.msg1 + " : ");
			Console.Write(a.msg2 + ProductInfo.Prefix);
			writer.Write("Warning Code " + warningCode.ToString() + " in subroutine " + a.msg1 + " : ");
			writer.Write(a.msg2 + ProductInfo.Prefix);
		}
	}

	/// <summary>
	/// Console-only variant: it uses WriteFrame for the banner and formats volume and quality with
	/// plain ToString rather than eight fixed decimals.
	/// </summary>
	public static void PrintReport<T, V>(devDept.Meshing.Tetramesh.data_type<T, V> a) where T : new() where V : new()
	{
		BannerPrinter.WriteFrame("The devDept version written in C++ (dd3 v.2021).", Domain.GetDefaultLabel(), 40);
		Console.Write("Number of hard nodes:      " + a.hard_nodes_out.ToString() + " + " + a.hard_nodes_in.ToString() + " = " + (a.hard_nodes_out + a.hard_nodes_in).ToString() + ProductInfo.suffix);
		Console.Write("Number of hard edges:      " + a.hard_edges_out.ToString() + " + " + a.hard_edges_in.ToString() + " = " + (a.hard_edges_out + a.hard_edges_in).ToString() + ProductInfo.suffix);
		Console.Write("Number of hard faces:      " + a.hard_faces_out.ToString() + " + " + a.hard_faces_in.ToString() + " = " + (a.hard_faces_out + a.hard_faces_in).ToString() + ProductInfo.suffix);
		Console.Write("Number of nodes:           " + a.nods.ToString() + ProductInfo.Prefix);
		Console.Write("Number of faces:           " + a.nefs.ToString() + ProductInfo.Prefix);
		Console.Write("Number of unenforced IDs:  " + a.unenforced_boundary_IDs.GetRowCount().ToString() + ProductInfo.Prefix);
		Console.Write("Number of subdomains:      " + a.subdomains.ToString() + ProductInfo.Prefix);
		Console.Write("Sum of element volumes:   " + a.volume.ToString() + ProductInfo.Prefix);
		Console.Write("The minimum tetra quality:  " + a.Qmin.ToString() + " (best achievable:  " + a.best_achievable_min_quality.ToString() + ProductInfo.Prefix);
		Console.Write("Number of Steiner nodes:   " + a.Steiner_nodes.ToString() + ProductInfo.Prefix);
		Console.Write("Front progression time:    " + ((float)a.front_time).ToString() + " seconds.");
		Console.Write("Refinement time:           " + ((float)a.refine_time).ToString() + " seconds.");
		Console.Write("Elastic smoothing time:    " + ((float)a.optim_time).ToString() + " seconds.");
		if (a.speed < float.MaxValue)
		{
			Console.Write("Total meshing time:         " + ((float)a.total_time).ToString() + " seconds. Speed:  " + ((float)a.speed).ToString() + " tetra/second.");
		}
		else
		{
			Console.Write("Total meshing time:         " + ((float)a.total_time).ToString() + " seconds. ");
		}
		// Errors take priority here as well, and the warning check is skipped once an error is
		// printed.
		if (a.error_code != data_type<T, V>.error_type.CM2_NO_ERROR)
		{
			int errorCode = (int)a.error_code;
			Console.Write("***Error Code: " + errorCode.ToString() + " in subroutine " + a.msg1 + " : ");
			Console.Write(a.msg2 + ProductInfo.Prefix);
			return;
		}
		if (a.warning_code != data_type<T, V>.warning_type.CM2_NO_WARNING)
		{
			int warningCode = (int)a.warning_code;
			Console.Write("Warning Code " + warningCode.ToString() + " in subroutine " + a.msg1 + " : ");
			Console.Write(a.msg2 + ProductInfo.Prefix);
		}
	}
}
