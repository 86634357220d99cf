/*
 * Combines the two halves of a size×size problem split after row split. SolveBlock checks its
 * arguments, then copies two matrix rows into work. ScaleContext merges and deflates the halves,
 * and ResultRefiner solves whatever remains. ResultWriter then builds permutation. info carries
 * argument errors as negative codes, plus whatever the called steps set.
 */
using System;
using devDept.Meshing;

sealed class SolverPipeline
{
	private AuxiliaryRoutines auxiliary;
	private ScaleContext scaleContext;
	private ResultRefiner refiner;
	private ResultWriter writer;
	private ErrorReporter errorReporter;

	public SolverPipeline(AuxiliaryRoutines auxiliary, ScaleContext scaleContext, ResultRefiner refiner, ResultWriter writer, ErrorReporter errorReporter)
	{
		this.auxiliary = auxiliary;
		this.scaleContext = scaleContext;
		this.refiner = refiner;
		this.writer = writer;
		this.errorReporter = errorReporter;
	}


	/// <summary>
	/// One ConnectivityMap, one Context and one ErrorReporter are shared, so ScaleContext,
	/// GemmKernel, ResultRefiner and this pipeline report to the same reporter.
	/// </summary>
	public SolverPipeline()
	{
		AuxiliaryRoutines auxiliary = new AuxiliaryRoutines();
		ParameterProvider parameters;
		ResultWriter writer;
		MatrixMultiplier multiplier;
		PivotSelector pivots = new PivotSelector();
		ConnectivityMap connectivity = new ConnectivityMap();
		ErrorReporter reporter;
		Context context = new Context();
		ConfigReader config = new ConfigReader();
		writer = new ResultWriter();
		BlockCounter blockCounter = new BlockCounter();
		ParameterSet parameterSet = new ParameterSet();
		reporter = new ErrorReporter();
		Clock clock = new Clock();
		CountTracker countTracker = new CountTracker();
		ColumnMapper columnMapper = new ColumnMapper(context);
		DoubleBufferB buffer = new DoubleBufferB(context);
		IndexMapper indexMapper = new IndexMapper(context);
		RuleBuilder rules = new RuleBuilder(context, columnMapper, buffer, indexMapper);
		parameters = new ParameterProvider(connectivity, rules);
		multiplier = new MatrixMultiplier(connectivity);
		ScaleContext scale = new ScaleContext(pivots, parameters, config, auxiliary, multiplier, writer, blockCounter, parameterSet, reporter);
		GemmKernel gemm = new GemmKernel(connectivity, reporter);
		PipelineAdapter adapter = new PipelineAdapter(parameters);
		ChildIndexer childIndexer = new ChildIndexer(parameters, countTracker, adapter);
		Aggregator aggregator = new Aggregator(connectivity);
		ResultRefiner resultRefiner = new ResultRefiner(context, clock, auxiliary, gemm, multiplier, childIndexer, aggregator, reporter);
		this.auxiliary = auxiliary;
		scaleContext = scale;
		refiner = resultRefiner;
		this.writer = writer;
		errorReporter = reporter;
	}


	public void SolveBlock(int size, ref double[] diagonal, int diagonalOffset, ref double[] matrix, int matrixOffset, int leadingDim, ref int[] permutation, int permutationOffset, ref double scale, int split, ref double[] work, int workOffset, ref int[] iwork, int iworkOffset, ref int info)
	{
		int workBase, iworkBase;
		int iwSizes = 0;
		int index = 0;
		int wLower;
		int wUpper = 0;
		int iwColumns, wScratch, wValues, deflated;
		int iwPerm = 0;
		iwColumns = 0;
		int next;
		int iwGivens = 0;
		wScratch = 0;
		int wRefine = 0;
		wValues = 0;
		wLower = 0;
		deflated = 0;
		int kept = 0;
		int remaining = 0;
		next = 0;

		// Element (i, j), both 1-based, is matrix[i + j*leadingDim + matrixBase]. Example:
		// matrixOffset=0, leadingDim=5 puts (1,1) at index 0.
		int matrixBase = -1 - leadingDim + matrixOffset;
		int permutationBase = -1 + permutationOffset;
		workBase = -1 + workOffset;
		iworkBase = -1 + iworkOffset;
		info = 0;
		// Only the first failing check is reported, and the reporter gets its positive number. A
		// split outside [min(1,size/2), size/2] gives -7; for example, size=7 allows split from 1
		// to 3.
		if (size < 0)
		{
			info = -1;
		}
		else if (leadingDim < Math.Max(1, size))
		{
			info = -4;
		}
		else if (Math.Min(1, size / 2) > split || size / 2 < split)
		{
			info = -7;
		}
		if (info != 0)
		{
			errorReporter.LogError(BinderNames.itd(-100405355), -info);
			return;
		}
		if (size == 0)
		{
			return;
		}
		// work and iwork are each cut into four consecutive slices of length size. Example:
		// size=10 places the slices at 1, 11, 21 and 31.
		wLower = 1;
		wUpper = wLower + size;
		wValues = wUpper + size;
		wScratch = wValues + size;
		iwPerm = 1;
		iwColumns = iwPerm + size;
		iwSizes = iwColumns + size;
		iwGivens = iwSizes + size;
		// The first slice receives row split over columns 1..split, followed by row split+1 over
		// columns split+1..size.
		auxiliary.CopyStrided(split, matrix, split + leadingDim + matrixBase, leadingDim, ref work, wLower + workBase, 1);
		next = split + 1;
		auxiliary.CopyStrided(size - split, matrix, next + next * leadingDim + matrixBase, leadingDim, ref work, wLower + split + workBase, 1);
		scaleContext.MergeAndDeflate(ref deflated, size, split, ref diagonal, diagonalOffset, ref matrix, matrixOffset, leadingDim, ref permutation, permutationOffset, ref scale, ref work, wLower + workBase, ref work, wUpper + workBase, ref work, wValues + workBase, ref work, wScratch + workBase, ref iwork, iwPerm + iworkBase, ref iwork, iwColumns + iworkBase, ref iwork, iwGivens + iworkBase, ref iwork, iwSizes + iworkBase, ref info);
		if (info == 0)
		{
			if (deflated != 0)
			{
				// The refinement area starts past wScratch at a length built from the first three
				// iwSizes counts, weighted by split and size-split.
				wRefine = (iwork[iwSizes + iworkBase] + iwork[iwSizes + 1 + iworkBase]) * split + (iwork[iwSizes + 1 + iworkBase] + iwork[iwSizes + 2 + iworkBase]) * (size - split) + wScratch;
				refiner.SolveMergedProblem(deflated, size, split, ref diagonal, diagonalOffset, ref matrix, matrixOffset, leadingDim, scale, ref work, wUpper + workBase, work, wScratch + workBase, iwork, iwColumns + iworkBase, iwork, iwSizes + iworkBase, ref work, wValues + workBase, ref work, wRefine + workBase, ref info);
				if (info == 0)
				{
					kept = deflated;
					remaining = size - deflated;
					// MergeIndices receives strides 1 and -1 over diagonal when it fills
					// permutation.
					writer.MergeIndices(kept, remaining, diagonal, diagonalOffset, 1, -1, ref permutation, permutationOffset);
					return;
				}
			}
			else
			{
				// With nothing remaining after deflation, permutation becomes the identity
				// 1..size. If a called step sets info, permutation is not written.
				index = 1;
				for (; index <= size; index++)
				{
					permutation[index + permutationBase] = index;
				}
			}
		}
	}
}
