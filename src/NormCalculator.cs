/*
 * Computes a norm of a symmetric tridiagonal matrix, given as a diagonal of size entries and an
 * off-diagonal of size-1 entries, both read 1-based from their offsets. Only the first character
 * of norm picks the kind, through ConnectivityMap.Matches. An unmatched character, or a size of
 * zero or less, yields 0.
 */
using System;

internal sealed class NormCalculator
{
	private ConnectivityMap connectivityMap;

	private Norm2Accumulator accumulator;

	public NormCalculator(ConnectivityMap map, Norm2Accumulator norm2)
	{
		connectivityMap = map;
		accumulator = norm2;
	}

	public NormCalculator()
	{
		ConnectivityMap map = new ConnectivityMap();
		Norm2Accumulator norm2 = new Norm2Accumulator();
		connectivityMap = map;
		accumulator = norm2;
	}

	public double ComputeNorm(string norm, int size, double[] diagonal, int diagonalOffset, double[] offDiagonal, int offDiagonalOffset)
	{
		int index = 0;
		double result = 0d;
		int diagonalBase, offDiagonalBase;
		double sum;
		double scale = 0d;
		sum = 0d;
		diagonalBase = -1 + diagonalOffset;
		offDiagonalBase = -1 + offDiagonalOffset;
		norm = norm.Substring(0, 1);
		if (size <= 0)
		{
			result = 0d;
		}
		else
		{
			// Largest absolute value over all diagonal and off-diagonal entries.
			if (connectivityMap.Matches(norm, BinderNames.itd(-100406406)))
			{
				result = System.Math.Abs(diagonal[size + diagonalBase]);
				index = 1;
				while (index <= size - 1)
				{
					result = System.Math.Max(result, System.Math.Abs(diagonal[index + diagonalBase]));
					result = System.Math.Max(result, System.Math.Abs(offDiagonal[index + offDiagonalBase]));
					index++;
				}
			}
			else
			{
				if (connectivityMap.Matches(norm, BinderNames.itd(-100406385)) || norm == BinderNames.itd(-100405388) || connectivityMap.Matches(norm, BinderNames.itd(-100406505)))
				{
					if (size == 1)
					{
						result = System.Math.Abs(diagonal[1 + diagonalBase]);
					}
					else
					{
						// Largest absolute row sum; end rows have one off-diagonal neighbour and
						// inner rows have two. For diagonal 1,-4,2 and off-diagonal 3,1 the rows
						// give 4, 8 and 3, so the result is 8.
						result = System.Math.Max(System.Math.Abs(diagonal[1 + diagonalBase]) + System.Math.Abs(offDiagonal[1 + offDiagonalBase]), System.Math.Abs(offDiagonal[size - 1 + offDiagonalBase]) + System.Math.Abs(diagonal[size + diagonalBase]));
						index = 2;
						while (index <= size - 1)
						{
							result = System.Math.Max(result, System.Math.Abs(diagonal[index + diagonalBase]) + System.Math.Abs(offDiagonal[index + offDiagonalBase]) + System.Math.Abs(offDiagonal[index - 1 + offDiagonalBase]));
							index++;
						}
					}
				}
				else
				{
					if (connectivityMap.Matches(norm, BinderNames.itd(-100406356)) || connectivityMap.Matches(norm, BinderNames.itd(-100406380)))
					{
						scale = 0d;
						sum = 1d;
						if (size > 1)
						{
							// Off-diagonal entries are accumulated first and sum is doubled before
							// the diagonal pass, so they count twice; the result is scale times
							// the square root of sum.
							accumulator.AccumulateNorm(size - 1, offDiagonal, offDiagonalOffset, 1, ref scale, ref sum);
							sum *= 2d;
						}
						accumulator.AccumulateNorm(size, diagonal, diagonalOffset, 1, ref scale, ref sum);
						result = scale * System.Math.Sqrt(sum);
					}
				}
			}
		}
		return result;
	}
}
