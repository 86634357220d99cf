using System;
using System.IO;
using devDept.Meshing;
using static devDept.Meshing.Tetramesh;

/// <summary>
/// Progress, cancel and error context of one meshing run. The run's context wraps the root of a
/// WeightedTree; each stage or batch gets a child context over a child node of that tree. Every
/// context of a run shares one error state and one progress callback with the root, so an error
/// raised through a batch is seen by the run.
/// </summary>
internal sealed class BatchControl<T0, T1> where T0 : new() where T1 : new()
{
	/// <summary>
	/// message naming the error or warning
	/// </summary>
	public string message;
	/// <summary>
	/// details of the error or warning
	/// </summary>
	public string details;

	private readonly BatchControl<T0, T1> root;
	private readonly WeightedTree node;
	private readonly settings_type settings;
	private readonly UpdateProgressDelegate progress;
	private data_type<T0, T1>.error_type errorCode;
	private data_type<T0, T1>.warning_type warningCode;
	private string text;
	private int lastPercent;

	public BatchControl(settings_type settings, WeightedTree tree, data_type<T0, T1>.error_type error, data_type<T0, T1>.warning_type warning,
		string msg1, string msg2, UpdateProgressDelegate pBar)
	{
		root = this;
		node = tree;
		this.settings = settings;
		progress = pBar;
		errorCode = error;
		warningCode = warning;
		message = msg1;
		details = msg2;
		text = string.Empty;
		lastPercent = -1;
	}

	private BatchControl(BatchControl<T0, T1> parent, WeightedTree tree)
	{
		root = parent.root;
		node = tree;
		settings = parent.settings;
		progress = parent.progress;
	}

	/// <summary>
	/// A batch of count steps taking weight of this context's progress.
	/// </summary>
	public BatchControl<T0, T1> StartBatch(double weight, uint count)
	{
		return new BatchControl<T0, T1>(this, node.AddWeightedChild(weight, count));
	}

	/// <summary>
	/// The context of one of the stages set up before the run (see ProgressStage).
	/// </summary>
	public BatchControl<T0, T1> GetOption(int stage)
	{
		return new BatchControl<T0, T1>(this, node.GetChild(stage));
	}

	/// <summary>
	/// Marks the last count batches started from this context as done.
	/// </summary>
	public void EndStage(uint count)
	{
		int children = node.GetChildCount();
		for (int k = Math.Max(0, children - (int)count); k < children; k++)
		{
			node.ResetChild(k);
		}
		root.Report();
	}

	/// <summary>
	/// Marks the whole context as done; the progress is reported if a is true.
	/// </summary>
	public void MarkDone(bool a)
	{
		node.ClearChildren();
		if (a)
		{
			root.Report();
		}
	}

	/// <summary>
	/// Marks the stage a as done; the progress is reported if i is true.
	/// </summary>
	public void MarkStageDone(int a, bool i)
	{
		node.ResetChild(a);
		if (i)
		{
			root.Report();
		}
	}

	/// <summary>
	/// Counts a more steps done.
	/// </summary>
	public void Advance(uint a)
	{
		node.AddConsumed(a);
		root.Report();
	}

	/// <summary>
	/// Sets the number of steps done to a.
	/// </summary>
	public void SetStepsDone(uint a)
	{
		node.SetConsumed(a);
		root.Report();
	}

	/// <summary>
	/// Writes a message of importance a (0 the highest) to the settings' output file, if any.
	/// </summary>
	public void WriteLog(uint a, string i)
	{
		StreamWriter output = root.settings.outputFile;
		if (output != null)
		{
			output.WriteLine(new string(' ', 2 * (int)a) + i);
		}
	}
	public void WriteLog<A>(uint a, string i, A j)
	{
		WriteLog(a, i + " " + j);
	}
	public void WriteLog<A, B>(uint a, string i, A j, B m)
	{
		WriteLog(a, i + " " + j + " " + m);
	}

	public data_type<T0, T1>.error_type GetErrorCode()
	{
		return root.errorCode;
	}
	public data_type<T0, T1>.warning_type GetWarningCode()
	{
		return root.warningCode;
	}

	/// <summary>
	/// True once an error has been raised.
	/// </summary>
	public bool HasError()
	{
		return root.errorCode != data_type<T0, T1>.error_type.CM2_NO_ERROR;
	}

	/// <summary>
	/// Raises error a with its messages. The first error of a run is kept; its messages replace
	/// those of any warning.
	/// </summary>
	public void ReportError(data_type<T0, T1>.error_type a, string i, string j)
	{
		if (root.HasError())
		{
			return;
		}
		root.errorCode = a;
		root.message = i;
		root.details = j;
		WriteLog(0, i);
	}

	/// <summary>
	/// Raises warning a. The first warning of a run is kept, and its messages are stored only
	/// while no error holds them.
	/// </summary>
	public void make_warning(data_type<T0, T1>.warning_type a, string i, string j)
	{
		if (root.warningCode != data_type<T0, T1>.warning_type.CM2_NO_WARNING)
		{
			return;
		}
		root.warningCode = a;
		if (!root.HasError())
		{
			root.message = i;
			root.details = j;
		}
		WriteLog(0, i);
	}

	/// <summary>
	/// Clears the error and its messages.
	/// </summary>
	public void ClearError()
	{
		root.errorCode = data_type<T0, T1>.error_type.CM2_NO_ERROR;
		root.message = string.Empty;
		root.details = string.Empty;
	}

	/// <summary>
	/// True once the user has set settings.interrupt_hdl; the first time, the interruption
	/// warning is raised.
	/// </summary>
	public bool IsInterrupted()
	{
		if (!root.settings.interrupt_hdl)
		{
			return false;
		}
		make_warning(data_type<T0, T1>.warning_type.CM2_INTERRUPTION, string.Empty, string.Empty);
		return true;
	}

	/// <summary>
	/// Sets the text shown with the progress and reports it.
	/// </summary>
	public void SetProgressText(string a)
	{
		root.text = a;
		root.lastPercent = -1;
		root.Report();
	}

	/// <summary>
	/// Calls the progress callback with the progress of the whole run, in percent, whenever the
	/// percent or the text has changed.
	/// </summary>
	private void Report()
	{
		if (progress == null)
		{
			return;
		}
		int percent = (int)(node.Evaluate() * 100.0);
		if (percent != lastPercent)
		{
			lastPercent = percent;
			progress(text, percent);
		}
	}
}
