/*
 * Validates its arguments, then calls kernel.ApplyReflector once for each k from 1 to count,
 * passing scalars[k], data from row k of matrix and a shrinking trailing part of target. side
 * chooses whether target is worked on from the left, through its rows, or from the right, through
 * its columns. A failed check sets info to the negated position of the first bad argument and
 * reports it under "DTBSM".
 */
using global::devDept.Meshing;
using System;
using System.Runtime.InteropServices.ComTypes;

internal sealed class ProductDriver
{
	private ConnectivityMap map;

	private BlockKernel kernel;

	private ErrorReporter errorReporter;

	public ProductDriver(ConnectivityMap map, BlockKernel kernel, ErrorReporter errorReporter)
	{
		this.map = map;
		this.kernel = kernel;
		this.errorReporter = errorReporter;
	}

	/// <summary>
	/// Builds its own collaborators; the single ConnectivityMap and ErrorReporter are shared with
	/// the kernels it creates.
	/// </summary>
	public ProductDriver()
	{
		ConnectivityMap newMap = new ConnectivityMap();
		ColumnUpdater updater = new ColumnUpdater();
		AuxiliaryRoutines auxiliary = new AuxiliaryRoutines();
		ErrorReporter reporter = new ErrorReporter();
		HessenbergKernel hessenberg = new HessenbergKernel(newMap, reporter);
		PatchIndex patchIndex = new PatchIndex(reporter);
		BlockKernel newKernel = new BlockKernel(updater, auxiliary, hessenberg, patchIndex, newMap);
		map = newMap;
		kernel = newKernel;
		errorReporter = reporter;
	}

	public void ValidateAndDispatch(string side, string diag, int rows, int cols, int count, int bandwidth, double[] matrix, int matrixOffset, int matrixLd, double[] scalars, int scalarsOffset, ref double[] target, int targetOffset, int targetLd, ref double[] work, int workLength, ref int info)
	{
		int k;
		bool left = false;
		bool unit = false;
		k = 0;
		int kEnd;
		int kStep;
		int kStart = 0;
		kEnd = 0;
		kStep = 0;
		int targetRow = 0;
		int matrixCol = 0;
		int targetCol = 0;
		int subRows = 0;
		int subCols = 0;
		int limit = 0;
		int matrixBase = -1 - matrixLd + matrixOffset;
		int scalarsBase = -1 + scalarsOffset;
		int targetBase = -1 - targetLd + targetOffset;
		side = side.Substring(0, 1);
		diag = diag.Substring(0, 1);
		info = 0;
		left = map.Matches(side, "L");
		// unit is set when diag begins with N; only N and T pass the check below.
		unit = map.Matches(diag, "N");
		if (left)
		{
			limit = rows;
		}
		else
		{
			limit = cols;
		}
		if (!left && !map.Matches(side, "R"))
		{
			info =  - 1;
		}
		else if (!unit && !map.Matches(diag, "T"))
		{
			info =  - 2;
		}
		else if (rows < 0)
		{
			info =  - 3;
		}
		else if (cols < 0)
		{
			info =  - 4;
		}
		else if (count < 0 || count > limit)
		{
			info =  - 5;
		}
		else if (bandwidth < 0 || (left && bandwidth > rows || !left && bandwidth > cols))
		{
			info =  - 6;
		}
		else if (matrixLd < System.Math.Max(1, count))
		{
			info =  - 8;
		}
		else if (targetLd < System.Math.Max(1, rows))
		{
			info =  - 11;
		}
		if (info != 0)
		{
			errorReporter.LogError("DTBSM",  - info);
			return;
		}
		// Empty problems return only after validation, so bad arguments are still reported.
		if (rows == 0 || cols == 0 || count == 0)
		{
			return;
		}
		// Left with "T", or right with "N", steps k forward from 1 to count. Every other
		// combination steps backward from count to 1.
		if (left && !unit || !left & unit)
		{
			kStart = 1;
			kEnd = count;
			kStep = 1;
		}
		else
		{
			kStart = count;
			kEnd = 1;
			kStep =  - 1;
		}
		// matrixCol, which is rows or cols minus bandwidth plus 1, is the column of matrix where
		// each step's data starts.
		if (left)
		{
			subCols = cols;
			matrixCol = rows - bandwidth + 1;
			targetCol = 1;
		}
		else
		{
			subRows = rows;
			matrixCol = cols - bandwidth + 1;
			targetRow = 1;
		}
		k = kStart;
		while (kStep >= 0 ? k <= kEnd : k >= kEnd)
		{
			// Each step works on target from row k down (left) or from column k on (right).
			// Example: for left, rows 5, bandwidth 2 and k 3, subRows is 3, targetRow is 3, and
			// the matrix data starts at entry (3, 4).
			if (left)
			{
				subRows = rows - k + 1;
				targetRow = k;
			}
			else
			{
				subCols = cols - k + 1;
				targetCol = k;
			}
			kernel.ApplyReflector(side, subRows, subCols, bandwidth, matrix, k + matrixCol * matrixLd + matrixBase, matrixLd, scalars[k + scalarsBase], ref target, targetRow + targetCol * targetLd + targetBase, targetLd, ref work, workLength);
			k += kStep;
		}
	}
}
