/*
 * Computes result := alpha*A*source + beta*result for a symmetric order-by-order matrix A stored
 * column-major. Only the triangle chosen by uplo is read. Arguments are checked first, and the
 * first bad one is reported through ErrorReporter with a numeric code. Result is then scaled by
 * beta, and one pass over the triangle adds the alpha term, using each stored off-diagonal entry
 * for both its row and its mirrored column. Negative vector steps walk source and result
 * backwards.
 */
using System;
using System.Linq;

using integer = System.Int32;
using doublereal = System.Double;

sealed internal class BandedMatrixKernel
{
	/// <summary>
	/// Only used to compare the first letter of uplo with "U" and "L".
	/// </summary>
	private ConnectivityMap connectivityMap;
	private ErrorReporter errorReporter;
	public BandedMatrixKernel(ConnectivityMap map, ErrorReporter reporter)
	{
		connectivityMap = map;
		errorReporter = reporter;
	}
	/// <summary>
	/// Creates a private ConnectivityMap and ErrorReporter for this instance rather than sharing
	/// them.
	/// </summary>
	public BandedMatrixKernel()
	{
		ConnectivityMap map = new ConnectivityMap();
		ErrorReporter reporter = new ErrorReporter();
		connectivityMap = map;
		errorReporter = reporter;
	}
	public void SymmetricBandMultiply(string uplo, integer order, doublereal alpha, double[] matrix, integer matrixOffset, integer leadingDim, double[] source, integer sourceOffset, integer sourceStep, double beta, ref double[] result, integer resultOffset, integer resultStep)
	{
		integer row, column;
		doublereal sum, scaled = 0.0;
		sum = 0.0;
		row = 0;
		integer columnOffset, resultColumn, sourceColumn, sourceRow;
		integer resultRow;
		column = 0;
		sourceColumn = 0;
		resultColumn = 0;
		integer matrixBase, sourceBase, resultBase;
		integer info = 0, sourceStart = 0, resultStart = 0;
		// Offsets are shifted so 1-based indices work directly: A(i,j) sits at i + j*leadingDim +
		// matrixBase, which is matrixOffset + (i-1) + (j-1)*leadingDim, so A(1,1) is
		// matrix[matrixOffset].
		matrixBase = -1 - leadingDim + matrixOffset;
		sourceBase = -1 + sourceOffset;
		resultBase = -1 + resultOffset;
		// Only the first character of uplo counts, so uplo must not be empty.
		uplo = uplo.Substring(0, 1);
		info = 0;
		// Checks run in this order and only the first failure sets info: 1 for uplo, 2 for a
		// negative order, 5 for leadingDim below max(1, order), 7 and 10 for a zero source or
		// result step.
		if (!connectivityMap.Matches(uplo, "U") && !connectivityMap.Matches(uplo, "L"))
		{
			info = 1;
		}
		else if (order < 0)
		{
			info = 2;
		}
		else if (leadingDim < Math.Max(1, order))
		{
			info = 5;
		}
		else if (sourceStep == 0)
		{
			info = 7;
		}
		else if (resultStep == 0)
		{
			info = 10;
		}
		if (info != 0)
		{
			errorReporter.LogError("SLANGE", info);
			return;
		}
		// With no rows, or with alpha 0 and beta 1, the result would not change, so it is left
		// untouched.
		if (order == 0 || alpha == 0.0 && beta == 1.0)
		{
			return;
		}
		if (sourceStep > 0)
		{
			sourceStart = 1;
		}
		else
		{
			// With a negative step the first logical element is at the far end: order 4 and step
			// -2 give start 7, and the walk visits 7, 5, 3, 1.
			sourceStart = 1 - (order - 1) * sourceStep;
		}
		if (resultStep > 0)
		{
			resultStart = 1;
		}
		else
		{
			resultStart = 1 - (order - 1) * resultStep;
		}
		//     Set  result := beta*result
		if (beta != 1.0)
		{
			if (resultStep == 1)
			{
				// Zero is assigned rather than multiplied in, so earlier contents of result,
				// including NaN, are discarded.
				if (beta == 0.0)
				{
					row = 1;
					for (; row <= order; row++)
					{
						result[row + resultBase] = 0.0;
					}
				}
				else
				{
					row = 1;
					for (; row <= order; row++)
					{
						result[row + resultBase] *= beta;
					}
				}
			}
			else
			{
				resultRow = resultStart;
				if (beta == 0.0)
				{
					row = 1;
					for (; row <= order; row++)
					{
						result[resultRow + resultBase] = 0.0;
						resultRow += resultStep;
					}
				}
				else
				{
					row = 1;
					for (; row <= order; row++)
					{
						result[resultRow + resultBase] *= beta;
						resultRow += resultStep;
					}
				}
			}
		}
		// After the beta scaling there is no alpha term left to add.
		if (alpha == 0.0)
		{
			return;
		}
		//     Start the operations. In this version the elements of A are
		//     accessed sequentially with one pass through the triangular part
		//     of A.
		if (connectivityMap.Matches(uplo, "U"))
		{
			//        Form  result := alpha*A*source + result.
			if (sourceStep == 1 && resultStep == 1)
			{
				// For column j, each stored A(i,j) above the diagonal adds alpha*x(j)*A(i,j) to
				// result(i). Standing in for A(j,i), it also adds A(i,j)*x(i) to sum. Row j then
				// gets the diagonal term plus alpha*sum.
				column = 1;
				for (; column <= order; column++)
				{
					scaled = alpha * source[column + sourceBase];
					sum = 0.0;
					columnOffset = column * leadingDim + matrixBase;
					row = 1;
					for (; row <= column - 1; row++)
					{
						result[row + resultBase] += scaled * matrix[row + columnOffset];
						sum += matrix[row + columnOffset] * source[row + sourceBase];
					}
					result[column + resultBase] += scaled * matrix[column + column * leadingDim + matrixBase] + alpha * sum;
				}
			}
			else
			{
				// Row positions restart from the vector starts for every column because the upper
				// part of column j runs from row 1 to j-1.
				sourceColumn = sourceStart;
				resultColumn = resultStart;
				column = 1;
				for (; column <= order; column++)
				{
					scaled = alpha * source[sourceColumn + sourceBase];
					sum = 0.0;
					sourceRow = sourceStart;
					resultRow = resultStart;
					columnOffset = column * leadingDim + matrixBase;
					row = 1;
					for (; row <= column - 1; row++)
					{
						result[resultRow + resultBase] += scaled * matrix[row + columnOffset];
						sum += matrix[row + columnOffset] * source[sourceRow + sourceBase];
						sourceRow += sourceStep;
						resultRow += resultStep;
					}
					result[resultColumn + resultBase] += scaled * matrix[column + column * leadingDim + matrixBase] + alpha * sum;
					sourceColumn += sourceStep;
					resultColumn += resultStep;
				}
			}
		}
		else
		{
			//        Form  result := alpha*A*source + result.
			if (sourceStep == 1 && resultStep == 1)
			{
				column = 1;
				for (; column <= order; column++)
				{
					scaled = alpha * source[column + sourceBase];
					sum = 0.0;
					result[column + resultBase] += scaled * matrix[column + column * leadingDim + matrixBase];
					columnOffset = column * leadingDim + matrixBase;
					row = column + 1;
					for (; row <= order; row++)
					{
						result[row + resultBase] += scaled * matrix[row + columnOffset];
						sum += matrix[row + columnOffset] * source[row + sourceBase];
					}
					result[column + resultBase] += alpha * sum;
				}
			}
			else
			{
				sourceColumn = sourceStart;
				resultColumn = resultStart;
				column = 1;
				for (; column <= order; column++)
				{
					scaled = alpha * source[sourceColumn + sourceBase];
					sum = 0.0;
					result[resultColumn + resultBase] += scaled * matrix[column + column * leadingDim + matrixBase];
					// Row positions begin at the diagonal entry and are advanced before each use,
					// matching row = column+1.
					sourceRow = sourceColumn;
					resultRow = resultColumn;
					columnOffset = column * leadingDim + matrixBase;
					row = column + 1;
					for (; row <= order; row++)
					{
						sourceRow += sourceStep;
						resultRow += resultStep;
						result[resultRow + resultBase] += scaled * matrix[row + columnOffset];
						sum += matrix[row + columnOffset] * source[sourceRow + sourceBase];
					}
					result[resultColumn + resultBase] += alpha * sum;
					sourceColumn += sourceStep;
					resultColumn += resultStep;
				}
			}
		}
	}
}
