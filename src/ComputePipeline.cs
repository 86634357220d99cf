/*
 * Computes results for a banded matrix stored column by column with 1-based, Fortran-style
 * indexing, writing into values and, optionally, into vectors. RunPipeline checks its arguments
 * first. It then rescales the matrix when its norm falls outside bounds derived from two provider
 * parameters. Next it calls resultWriter.ReduceBandToTridiagonal, then either
 * fallback.ComputeEigenvalues or engine.ComputeEigenpairs. Finally it divides the scaling back out
 * of values. The collaborators share one ConnectivityMap and one ErrorReporter, which the
 * parameterless constructor wires together.
 */
using System;
using devDept.Meshing;

internal sealed class ComputePipeline
{
	private ConnectivityMap connectivity;

	private ParameterProvider parameterProvider;

	private MatrixNormCalculator2 normCalculator;

	private Scaler scaler;

	private ResultWriter3 resultWriter;

	private ParameterSet parameterSet;

	private ExecutionEngine engine;

	private FallbackProcessor fallback;

	private ErrorReporter reporter;

	/// <summary>
	/// Stores the collaborators as given, with no null checks; RunPipeline dereferences them on its
	/// main path, so they must be non-null before it is called.
	/// </summary>
	public ComputePipeline(ConnectivityMap map, ParameterProvider provider, MatrixNormCalculator2 norm, Scaler matrixScaler, ResultWriter3 writer, ParameterSet parameters, ExecutionEngine executionEngine, FallbackProcessor fallbackProcessor, ErrorReporter errorReporter)
	{
		connectivity = map;
		parameterProvider = provider;
		normCalculator = norm;
		scaler = matrixScaler;
		resultWriter = writer;
		parameterSet = parameters;
		engine = executionEngine;
		fallback = fallbackProcessor;
		reporter = errorReporter;
	}

	/// <summary>
	/// Builds the default graph. The ConnectivityMap, ErrorReporter, ParameterProvider, Scaler,
	/// ConfigReader, ErrorAccumulator and ColumnIndex are each shared by several collaborators, and
	/// both norm calculators use the same Norm2Accumulator.
	/// </summary>
	public ComputePipeline()
	{
		ConnectivityMap map = new ConnectivityMap();
		Context context = new Context();
		ErrorReporter errorReporter;
		ParameterProvider provider;
		Scaler matrixScaler;
		Norm2Accumulator normAccumulator = new Norm2Accumulator();
		errorReporter = new ErrorReporter();
		ConfigReader configReader;
		ErrorAccumulator errorAccumulator;
		BranchIndexer branchIndexer;
		Aggregator aggregator;
		NormCalculator normCalc;
		ColumnIndex columnIndex;
		DataFrame dataFrame = new DataFrame();
		RowSelector rowSelector = new RowSelector();
		TimeSeriesStore seriesStore = new TimeSeriesStore();
		BlockCounter blockCounter = new BlockCounter();
		ParameterSet parameters = new ParameterSet();
		configReader = new ConfigReader();
		errorAccumulator = new ErrorAccumulator();
		GivensRotation rotation = new GivensRotation();
		IntSequencer sequencer = new IntSequencer();
		ColumnMapper columnMapper = new ColumnMapper(context);
		DoubleBufferB buffer = new DoubleBufferB(context);
		IndexMapper indexMapper = new IndexMapper(context);
		RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, buffer, indexMapper);
		provider = new ParameterProvider(map, ruleBuilder);
		MatrixNormCalculator2 norm = new MatrixNormCalculator2(normAccumulator, map);
		matrixScaler = new Scaler(map, provider, errorReporter);
		branchIndexer = new BranchIndexer(provider);
		aggregator = new Aggregator(map);
		ResultWriter3 writer = new ResultWriter3(dataFrame, rowSelector, branchIndexer, seriesStore, aggregator, blockCounter, errorReporter, map);
		normCalc = new NormCalculator(map, normAccumulator);
		BoundsChecker boundsChecker = new BoundsChecker(map, errorReporter);
		columnIndex = new ColumnIndex(map, errorReporter);
		ExecutionEngine executionEngine = new ExecutionEngine(map, provider, normCalc, configReader, errorAccumulator, rotation, branchIndexer, matrixScaler, aggregator, boundsChecker, columnIndex, sequencer, errorReporter);
		FallbackProcessor fallbackProcessor = new FallbackProcessor(provider, normCalc, configReader, errorAccumulator, matrixScaler, columnIndex, errorReporter);
		connectivity = map;
		parameterProvider = provider;
		normCalculator = norm;
		scaler = matrixScaler;
		resultWriter = writer;
		parameterSet = parameters;
		engine = executionEngine;
		fallback = fallbackProcessor;
		reporter = errorReporter;
	}

	/// <summary>
	/// count is the matrix order and rows the number of off-diagonals; the band occupies
	/// leadingDim-by-count entries of matrix starting at matrixOffset. On return info is 0, a
	/// negative code for the first invalid argument, or whatever the final solver sets.
	/// </summary>
	public void RunPipeline(string jobType, string jobSide, int count, int rows, ref double[] matrix, int matrixOffset, int leadingDim, ref double[] values, int valuesOffset, ref double[] vectors, int vectorsOffset, int vectorsLeadingDim, ref double[] work, int workOffset, ref int info)
	{
		double norm;
		bool wantVectors;
		int workStart;
		int scaled;
		double scaleFactor;
		int workBase;
		bool upper = false;
		wantVectors = false;
		int scaledCount;
		int workNext;
		double upperBound;
		double lowerBound;
		double ratio;
		double denominator;
		int matrixBase;
		int valuesBase;
		int vectorsBase;
		int status = 0;
		scaledCount = 0;
		workStart = 0;
		workNext = 0;
		scaled = 0;
		norm = 0d;
		denominator = 0d;
		upperBound = 0d;
		lowerBound = 0d;
		scaleFactor = 0d;
		ratio = 0d;
		// The bases map 1-based (row, column) pairs onto the flat arrays: element (i, j) sits at i
		// + j*leadingDim + matrixBase, so (1, 1) maps to matrixOffset and (2, 3) maps to
		// matrixOffset + 1 + 2*leadingDim.
		matrixBase = -1 - leadingDim + matrixOffset;
		valuesBase = -1 + valuesOffset;
		vectorsBase = -1 - vectorsLeadingDim + vectorsOffset;
		workBase = -1 + workOffset;
		// Only the first character of each job string is compared; an empty string throws here,
		// before any validation runs.
		jobType = jobType.Substring(0, 1);
		jobSide = jobSide.Substring(0, 1);
		wantVectors = connectivity.Matches(jobType, BinderNames.itd(-100406444));
		upper = connectivity.Matches(jobSide, BinderNames.itd(-100406465));
		// Checks run in order and only the first failure is kept, so a bad jobType hides a bad
		// count; the negated code is what LogError receives.
		info = 0;
		if (!(wantVectors) && !connectivity.Matches(jobType, BinderNames.itd(-100406489)))
			info = -1;
		else if (!(upper) && !connectivity.Matches(jobSide, BinderNames.itd(-100406473)))
			info = -2;
		else if (count < 0)
			info = -3;
		else if (rows < 0)
			info = -4;
		else if (leadingDim < rows + 1)
			info = -6;
		else if (vectorsLeadingDim < 1 || wantVectors && vectorsLeadingDim < count)
			info = -9;
		if (info != 0)
		{
			reporter.LogError(BinderNames.itd(-100406109), -info);
			return;
		}
		// An empty matrix needs no work and leaves info at 0.
		if (count == 0)
			return;
		// A 1-by-1 matrix needs no solver: its single stored entry is copied (band row 1 when
		// upper is true, row rows+1 otherwise), and the single vector entry is set to 1.
		if (count == 1)
		{
			if (upper)
				values[1 + valuesBase] = matrix[1 + leadingDim + matrixBase];
			else
				values[1 + valuesBase] = matrix[rows + 1 + leadingDim + matrixBase];
			if (wantVectors)
				vectors[1 + vectorsLeadingDim + vectorsBase] = 1;
			return;
		}
		// The two bounds are reciprocal square roots. For example, a ratio of 1e-300 gives
		// lowerBound 1e-150 and upperBound 1e150, so the matrix is rescaled only when its norm
		// leaves that window.
		double numerator = parameterProvider.GetParameter(BinderNames.itd(-100406345));
		denominator = parameterProvider.GetParameter(BinderNames.itd(-100405380));
		ratio = numerator / denominator;
		double inverseRatio = 1d / ratio;
		lowerBound = System.Math.Sqrt(ratio);
		upperBound = System.Math.Sqrt(inverseRatio);

		norm = normCalculator.ComputeNorm(BinderNames.itd(-100406406), jobSide, count, rows, matrix, matrixOffset, leadingDim, ref work, workOffset);
		scaled = 0;
		// A zero norm is excluded so the division never has a zero divisor. Otherwise the factor
		// moves the norm exactly onto the violated bound: norm 1e-200 with lowerBound 1e-150 gives
		// scaleFactor 1e50.
		if (norm > 0d && norm < lowerBound)
		{
			scaled = 1;
			scaleFactor = lowerBound / norm;
		}
		else if (norm > upperBound)
		{
			scaled = 1;
			scaleFactor = upperBound / norm;
		}
		if (scaled == 1)
		{
			// The two calls differ only in the type code passed for the storage side; both
			// multiply the band by scaleFactor.
			if (upper)
				scaler.ScaleMatrix(BinderNames.itd(-100406436), rows, rows, 1d, scaleFactor, count, count, ref matrix, matrixOffset, leadingDim, ref info);
			else
				scaler.ScaleMatrix(BinderNames.itd(-100406887), rows, rows, 1d, scaleFactor, count, count, ref matrix, matrixOffset, leadingDim, ref info);
		}
		// work is split in two. The count entries starting at workStart receive an output of the
		// reduction and are passed on to the solver. Everything from workNext onward is handed
		// over separately.
		workStart = 1;
		workNext = workStart + count;
		resultWriter.ReduceBandToTridiagonal(jobType, jobSide, count, rows, ref matrix, matrixOffset, leadingDim, ref values, valuesOffset, ref work, workStart + workBase, ref vectors, vectorsOffset, vectorsLeadingDim, ref work, workNext + workBase, ref status);
		if (!(wantVectors))
			fallback.ComputeEigenvalues(count, ref values, valuesOffset, ref work, workStart + workBase, ref info);
		else
		{
			engine.ComputeEigenpairs(jobType, count, ref values, valuesOffset, ref work, workStart + workBase, ref vectors, vectorsOffset, vectorsLeadingDim, ref work, workNext + workBase, ref info);
		}

		// Only values that were produced are unscaled: info 0 means all count of them, while a
		// positive info k covers the first k-1, so info 4 rescales values 1 to 3.
		if (scaled == 1)
		{
			if (info == 0)
				scaledCount = count;
			else
				scaledCount = info - 1;
			parameterSet.ScaleVector(scaledCount, 1d / scaleFactor, ref values, valuesOffset, 1);
		}
	}

}
