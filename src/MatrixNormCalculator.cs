/*
 * Computes one norm of a column-major matrix held in a flat array with an offset and leading
 * dimension, chosen by the first letter of norm: the largest absolute entry, the largest column
 * sum, the largest row sum, or the Frobenius norm. Zero rows or columns, or a letter that matches
 * none of the cases, give 0.
 */
using global::devDept.Meshing;
using System;
using System.Runtime.InteropServices.ComTypes;

internal sealed class MatrixNormCalculator
{
	private Norm2Accumulator accumulator;

	private ConnectivityMap map;

	public MatrixNormCalculator(Norm2Accumulator accumulator, ConnectivityMap map)
	{
		this.accumulator = accumulator;
		this.map = map;
	}

	public MatrixNormCalculator()
	{
		Norm2Accumulator newAccumulator = new Norm2Accumulator();
		ConnectivityMap newMap = new ConnectivityMap();
		accumulator = newAccumulator;
		map = newMap;
	}

	public double ComputeMatrixNorm(string norm, int rows, int cols, double[] matrix, int matrixOffset, int matrixLd, ref double[] work, int workOffset)
	{
		int row = 0;
		int col = 0;
		double value;
		double sum;
		int matrixBase;
		int workBase;
		double scale = 0;
		sum = 0;
		value = 0;
		// With these bases, entry (row, col), counted from 1, sits at row + col·matrixLd +
		// matrixBase; for offset 0 and matrixLd 5, entry (2, 3) is index 11.
		matrixBase =  - 1 - matrixLd + matrixOffset;
		workBase =  - 1 + workOffset;
		norm = norm.Substring(0, 1);
		if (System.Math.Min(rows, cols) == 0)
		{
			value = 0;
		}
		else if (map.Matches(norm, "M"))
		{
			value = 0;
			col = 1;
			for (; col <= cols; col++)
			{
				row = 1;
				for (; row <= rows; row++)
				{
					value = System.Math.Max(value, System.Math.Abs(matrix[row + col * matrixLd + matrixBase]));
				}
			}
		}
		else if (map.Matches(norm, ("1")) || norm == ("O"))
		{
			value = 0;
			col = 1;
			for (; col <= cols; col++)
			{
				sum = 0;
				row = 1;
				for (; row <= rows; row++)
				{
					sum += System.Math.Abs(matrix[row + col * matrixLd + matrixBase]);
				}
				value = System.Math.Max(value, sum);
			}
		}
		else if (map.Matches(norm, ("I")))
		{
			// work must hold at least rows entries from workOffset; it collects each row's
			// absolute sum across all columns.
			row = 1;
			for (; row <= rows; row++)
			{
				work[row + workBase] = 0;
			}
			col = 1;
			for (; col <= cols; col++)
			{
				row = 1;
				for (; row <= rows; row++)
				{
					work[row + workBase] += System.Math.Abs(matrix[row + col * matrixLd + matrixBase]);
				}
			}
			value = 0;
			row = 1;
			for (; row <= rows; row++)
			{
				value = System.Math.Max(value, work[row + workBase]);
			}
		}
		else if (map.Matches(norm, ("F")) || map.Matches(norm, ("E")))
		{
			// Starting from scale 0 and sum 1, the accumulator updates the pair column by column,
			// and the norm is scale·√sum.
			scale = 0;
			sum = 1;
			col = 1;
			for (; col <= cols; col++)
			{
				accumulator.AccumulateNorm(rows, matrix, 1 + col * matrixLd + matrixBase, 1, ref scale, ref sum);
			}
			value = scale * System.Math.Sqrt(sum);
		}
		return value;
	}
}
