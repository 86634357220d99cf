using System;
using devDept.Meshing;

internal static partial class MatrixAlgorithms
{
	/// <summary>
	/// Extend on the right a dense 2D rectangular matrix by adding a column from a given vector.  
	/// </summary>
	/// <param name="vector">Vector that populates the new rightmost column</param>
	/// <param name="matrix">Dense matrix that will have a added column at the end</param>
	public static bool push_back<T, S>(vector_fixed<T> vector, dense2D<S> matrix) where T : new() where S : new()
	{
		var rows = vector.size();
		var cols = matrix.cols();
		// An empty matrix accepts a vector of any length. Otherwise the vector length must equal
		// the current row count, or false is returned and nothing changes.
		var ok = matrix.empty() || vector.size() == matrix.rows();
		// A zero-length vector adds no column but still returns true when the size check passed.
		if (ok && rows > 0U)
		{
			var isFull = cols == matrix.cols_capacity();
			if (isFull)
			{
				// When full, capacity grows to at least 4 columns and otherwise doubles, so
				// repeated pushes don't reallocate every time. For example, 0 columns reserve 4,
				// and 5 full columns reserve 10.
				matrix.reserve(rows, Math.Max(4u, 2U * cols), 1U);
			}

			// If resize fails, false is returned and the new column is left unwritten.
			ok = matrix.resize(rows, cols + 1U);
			if (ok)
			{
				// The old column count "cols" is the zero-based index of the column just added.
				var column = matrix.data_col(cols);
				VectorMath.CopyVectorToDense1D<T, S>(0U, vector, column, matrix, rows);
			}
		}

		return ok;
	}

	public static void LuDecompose<T>(T scale, matrix_fixed<double> matrix, vector_fixed<T> input, vector_fixed<T> output) where T : new()
	{
		uint outIndex;
		uint row;
		uint col;
		double sum;
		uint inIndex;
		var rowCount = matrix.rows();
		var colCount = matrix.cols();
		dynamic factor = scale;
		outIndex = 0U;
		for (row = 0U; row < rowCount; row++)
		{
			sum = 0.0;
			inIndex = 0U;
			for (col = 0U; col < colCount; col++)
			{
				dynamic item = input[inIndex];
				// The row sum is kept in double, and each product with the T entry is resolved at
				// run time through dynamic.
				sum = sum + matrix.functorMethod(row, col) * item;
				inIndex++;
			}

			// This adds to the output entry instead of replacing it, so the output must already
			// hold valid values. Input needs at least as many entries as the matrix has columns,
			// and output at least as many as it has rows.
			output[outIndex] = output[outIndex] + factor * sum;
			outIndex++;
		}
	}

	public static void SolveMatrixVector<T>(T scale, matrix_fixed<T> matrix, vector_fixed<T> input, vector_fixed<T> output, int increment) where T : new()
	{
		SolveMatrixVectorCore(scale, matrix, input, output, increment);
	}

	/// <summary>
	/// Implements output + scale*(matrix*input) -> output for a matrix of at most 12 entries
	/// </summary>
	/// <param name="scale">scalar multiplier of the product; zero leaves the output unchanged</param>
	/// <param name="matrix">matrix that multiplies the vector "input"</param>
	/// <param name="input">vector multiplied by the matrix</param>
	/// <param name="output">vector that receives the scaled product</param>
	/// <param name="increment">the increment of the output vector</param>
	public static void SolveFixedLu<T>(T scale, matrix_fixed<double> matrix, vector_fixed<T> input, vector_fixed<T> output, int increment = 1) where T : new()
	{
		dynamic valueToCheck = 0.0;
		// A zero scale returns before any work, leaving the output untouched. The comparison is
		// bound at run time against the double 0.0.
		if (scale == valueToCheck)
		{
			return;
		}

		// Only matrices with at most 12 entries are multiplied here.
		if (matrix.entries() <= 12U)
		{
			LuDecompose(scale, matrix, input, output); 
		}
	}

	public static void SolveDenseWithPivot<T>(T scale, dense2D<T> matrix, uint startRow, vector_fixed<T> input, uint position, dense1D<T> output, int increment) where T : new()
	{
		SolveDenseBlock(scale, matrix, startRow, input, position, output, increment);
	}

	public static void SolveDenseBlocks<T>(T scale, dense2D<T> matrix, uint startRow, vector_fixed<T> input, uint position, dense1D<T> output, int increment) where T : new()
	{
		SolveDenseWithPivot(scale, matrix, startRow, input, position, output, increment);
	}

	/// <summary>
	/// Adds scale times the product of the matrix columns with the vector "input" to the output vector
	/// </summary>
	/// <param name="scale">scalar multiplier of the product; zero leaves the output unchanged</param>
	/// <param name="matrix">dense matrix whose columns multiply the vector "input"</param>
	/// <param name="input">vector multiplied by the matrix columns</param>
	/// <param name="output">vector that receives the scaled product</param>
	/// <param name="increment">the increment of the output vector</param>
	public static void SolveDenseSystem<T>(T scale, dense2D<T> matrix, vector_fixed<T> input, dense1D<T> output, int increment = 1) where T : new()
	{
		dynamic value = 0;
		// A zero scale leaves the output untouched. The comparison uses an int zero bound at run
		// time.
		if (scale == value)
		{
			return;
		}

		// Matrices with at most 12 entries use the direct column loop. Larger ones go through the
		// block path starting at input row 0.
		if (matrix.entries() <= 12U)
		{
			MultiplyDenseColumns(scale, matrix, 0U, input, output.begin(), output);
		}
		else
		{
			SolveDenseBlocks(scale, matrix, 0U, input, output.begin(), output, increment);
		}
	}

	public static void SolveDenseBlock<T>(T scale, dense2D<T> matrix, uint startRow, vector_fixed<T> input, uint position, dense1D<T> output, int increment) where T : new()
	{
		MultiplyDenseColumns(scale, matrix, startRow, input, position, output);
	}

	/// <summary>
	/// For each matrix column, adds scale times its product with the vector "input" (read from "startRow") to the output entry, starting at "position"
	/// </summary>
	/// <param name="scale">scalar multiplier of each product</param>
	/// <param name="matrix">dense matrix</param>
	/// <param name="startRow">first index read from the vector "input"</param>
	/// <param name="input">vector multiplied by the matrix columns</param>
	/// <param name="position">first output entry</param>
	/// <param name="output">output vector</param>
	public static void MultiplyDenseColumns<T>(T scale, dense2D<T> matrix, uint startRow, vector_fixed<T> input, uint position, dense1D<T> output) where T : new()
	{
		uint col;
		uint index;
		T sum;
		uint row;
		var rowCount = matrix.rows();
		var colCount = matrix.cols();
		dynamic zero = 0;
		sum = zero;
		col = 0U;
		while (col < colCount)
		{
			sum = zero;
			// Column c is dotted with input[startRow..startRow+rows-1], and the result is added to
			// output[position+c]. This is the transposed product, so output needs one entry per
			// column from "position".
			index = startRow;
			row = 0U;
			while (row < rowCount)
			{
				dynamic entry = matrix.functorMethod(row, col);
				sum += entry * input[index];
				row += 1U;
				index += 1U;
			}

			dynamic total = sum;
			// This accumulates into the existing output entry rather than overwriting it.
			output[position] = output.getAt(position) + scale * total;
			col += 1U;
			position += 1U;
		}
	}

	/// <summary>
	/// Runs the dense solve with a unit scale
	/// </summary>
	/// <param name="matrix">dense matrix</param>
	/// <param name="input">vector multiplied by the matrix</param>
	/// <param name="output">the output vector</param>
	/// <param name="increment">the increment of the output vector</param>
	public static void DispatchDenseSolve<T>(dense2D<T> matrix, vector_fixed<T> input, dense1D<T> output, int increment = 1) where T : new()
	{
		// A unit scale passes the nonzero check, so the plain product is added to the output.
		dynamic valueToCheck = 1.0;
		SolveDense(valueToCheck, matrix, input, output, increment);
	}

	/// <summary>
	/// Runs the fixed-size solve with a unit scale
	/// </summary>
	/// <param name="matrix">matrix that multiplies the vector "input"</param>
	/// <param name="input">vector multiplied by the matrix</param>
	/// <param name="output">the output vector</param>
	/// <param name="increment">the increment of the output vector</param>
	public static void DispatchFixedSolve<T>(matrix_fixed<double> matrix, vector_fixed<T> input, vector_fixed<T> output, int increment = 1) where T : new()
	{
		dynamic scale = 1;
		SolveFixed(scale, matrix, input, output, increment);
	}

	public static void SolveMatrixVectorCore<T>(T scale, matrix_fixed<T> matrix, vector_fixed<T> input, vector_fixed<T> output, int increment) where T : new()
	{
		var rowCount = matrix.rows();
		var colCount = matrix.cols();
		dynamic factor = scale;
		for (uint row = 0U; row < rowCount; row++)
		{
			dynamic sum = new T();
			for (uint col = 0U; col < colCount; col++)
			{
				dynamic item = input[col];
				sum = sum + matrix.functorMethod(row, col) * item;
			}

			output[row] = output[row] + factor * sum;
		}
	}

	/// <summary>
	/// Combines the off-diagonal entries of a 3x3 matrix with the components of the vector in cross-product form
	/// </summary>
	/// <param name="vector">vector whose components are combined</param>
	/// <param name="matrix">3x3 matrix</param>
	public static void ComputeCrossProductMatrix<T>(vector_fixed<T> vector, matrix_fixed<T> matrix) where T : new()
	{
		// Adds the skew-symmetric cross-product matrix of the vector to the off-diagonal entries:
		// (0,1) gets -z, (1,0) +z, (0,2) +y, (2,0) -y, (1,2) -x and (2,1) +x. The diagonal is
		// untouched. For example, the vector (1,2,3) subtracts 3 from entry (0,1) and adds 3 to
		// entry (1,0).
		dynamic entry01 = matrix.functorMethod(0U, 1U);
		dynamic component = vector[2U];
		matrix.insertAt(0, 1, entry01 - component);
		dynamic entry10 = matrix.functorMethod(1U, 0U);
		matrix.insertAt(1, 0, entry10 + component);
		dynamic entry02 = matrix.functorMethod(0U, 2U);
		// Each component is read once and applied with opposite signs to a symmetric pair of
		// entries.
		component = vector[1U];
		matrix.insertAt(0, 2, entry02 + component);
		dynamic entry20 = matrix.functorMethod(2U, 0U);
		matrix.insertAt(2, 0, entry20 - component);
		dynamic entry12 = matrix.functorMethod(1U, 2U);
		component = vector[0U];
		matrix.insertAt(1, 2, entry12 - component);
		dynamic entry21 = matrix.functorMethod(2U, 1U);
		matrix.insertAt(2, 1, entry21 + component);
	}

	private static void SolveFixed<T>(T scale, matrix_fixed<double> matrix, vector_fixed<T> input, vector_fixed<T> output, int increment = 1) where T : new()
	{
		SolveFixedLu(scale, matrix, input, output, increment);
	}

	private static void SolveFixed<T>(matrix_fixed<double> matrix, vector_fixed<T> input, vector_fixed<T> output, int increment = 1) where T : new()
	{
		DispatchFixedSolve(matrix, input, output, increment);
	}

	private static void SolveDense<T>(T scale, dense2D<T> matrix, vector_fixed<T> input, dense1D<T> output, int increment = 1) where T : new()
	{
		SolveDenseSystem(scale, matrix, input, output, increment);
	}

	private static void SolveDense<T>(dense2D<T> matrix, vector_fixed<T> input, dense1D<T> output, int increment = 1) where T : new()
	{
		DispatchDenseSolve(matrix, input, output, increment);
	}
}
