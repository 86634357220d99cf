/*
 * Turns the worst per-column ratio of a matrix into a power weight, rate raised to the difference
 * between two such ratios, using the supplied mesh to count per column. The reference ratio can be
 * stored once with set_ref and compared against later matrices. A rate of 1 skips all counting,
 * because every weight is then 1.
 */
using System;

namespace devDept.Meshing
{
	internal sealed class PowerWeighting<dense_T, vector_fixed_T> : BoundsBox where dense_T : new() where vector_fixed_T : new()
	{
		private readonly ConstraintRecoveryMesh<dense_T, vector_fixed_T> mesh;

		private double rate;

		private double reference;

		public PowerWeighting(ConstraintRecoveryMesh<dense_T, vector_fixed_T> smooth_, double beta = 1)
		{

			mesh = smooth_;
			SetRate(beta);
		}

		/// <summary>
		/// This also resets the stored reference to 0, so any earlier set_ref is lost.
		/// </summary>
		public void SetRate(double beta)
		{

			rate = beta;
			reference = 0;
		}

		/// <summary>
		/// Example: rate = 0.5, from = 0.2 and to = 0.6 give 0.5^0.4 ≈ 0.758. A rate below 1
		/// shrinks the weight as to grows past from.
		/// </summary>
		public double val(double from, double to)
		{

			return Math.Pow(rate, to - from);
		}

		public double val(dense2D<vector_fixed_T> mat_, dense2D<vector_fixed_T> ref_)
		{

			double matValue;

			double refValue;

			if (rate == 1)
			{
				return 1;
			}
			matValue = WorstRatio(mat_);
			refValue = WorstRatio(ref_);
			return val(refValue, matValue);
		}

		public void set_ref(double value)
		{

			reference = value;
		}

		public void set_ref(dense2D<vector_fixed_T> matrix)
		{

			double value;

			// With rate 1, the reference is left as it was, because no weight will depend on it.
			if (rate == 1)
			{
				return;
			}
			value = WorstRatio(matrix);
			set_ref(value);
		}

		public double val(dense2D<vector_fixed_T> matrix)
		{

			double value;

			double refValue;

			if (rate == 1)
			{
				return 1;
			}
			value = WorstRatio(matrix);
			refValue = reference;
			return (Math.Pow(rate, value - refValue));
		}

		/// <summary>
		/// The compared ratio is 0 when rate &lt; 1 and 1 otherwise, so the result is rate^(0 −
		/// reference) or rate^(1 − reference).
		/// </summary>
		public double ReferenceWeight()
		{

			double value = (rate < 1 ? 0 : 1);

			double refValue = reference;

			return (Math.Pow(rate, value - refValue));
		}

		/// <summary>
		/// Each column starts at offset, and offset steps by the leading dimension. For each
		/// column, the count CountSatisfied returns is divided by that column's node count, and the
		/// largest quotient is kept. For example, columns giving 2/4 and 3/4 yield 0.75; a matrix
		/// with no columns yields 0.
		/// </summary>
		private double WorstRatio(dense2D<vector_fixed_T> matrix)
		{

			uint offset;

			double worst;

			uint column;

			uint count;

			uint columns = matrix.cols();

			uint leading = matrix.ld();

			offset = matrix.data();
			worst = 0;
			column = 0;
			while (column < columns)
			{
				count = TetrahedronElement<vector_fixed_T>.GetNodeCountFor(offset);

				uint satisfied = mesh.CountSatisfied(offset, matrix, offset + count);
				worst = Math.Max(worst, (double)satisfied / (double)count);
				column++;
				offset += leading;
			}
			return worst;
		}
	}
}
