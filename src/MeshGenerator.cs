/*
 * Checks the sizes of an n-by-n system, then passes the matrix and pivot array to the solver. If
 * that succeeds, it passes the same matrix, pivots and right-hand sides to the refiner. Status
 * flows through info: zero is success, a negative value marks the first bad argument, and a
 * nonzero solver result keeps the refiner from running.
 */
using System;
using devDept.Meshing;

internal sealed class MeshGenerator
{
	private TriangularBlockSolver solver;

	private Refiner refiner;

	private ErrorReporter errorReporter;

	public MeshGenerator(TriangularBlockSolver solver, Refiner refiner, ErrorReporter errorReporter)
	{
		this.solver = solver;
		this.refiner = refiner;
		this.errorReporter = errorReporter;
	}

	/// <summary>
	/// Builds the component graph itself. One ConnectivityMap, ErrorReporter, Context,
	/// LinearStepper and BoundaryMap are shared by several components, so solver and refiner use
	/// the same instances and report through the reporter kept here.
	/// </summary>
	public MeshGenerator()
	{
		ConnectivityMap connectivity = new ConnectivityMap();
		ErrorReporter reporter = new ErrorReporter();
		Context context = new Context();
		PivotSelector pivotSelector = new PivotSelector();
		ParameterSet parameterSet = new ParameterSet();
		IntSequencer sequencer = new IntSequencer();
		LinearStepper stepper = new LinearStepper();
		ScalingRules scalingRules = new ScalingRules();
		CounterSet counters = new CounterSet();
		GemmKernel gemmKernel = new GemmKernel(connectivity, reporter);
		ColumnMapper columnMapper = new ColumnMapper(context);
		DoubleBufferB buffer = new DoubleBufferB(context);
		IndexMapper indexMapper = new IndexMapper(context);
		RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, buffer, indexMapper);
		ParameterProvider parameterProvider = new ParameterProvider(connectivity, ruleBuilder);
		PatchIndex patchIndex = new PatchIndex(reporter);
		JacobianUpdater jacobianUpdater = new JacobianUpdater(parameterProvider, pivotSelector, patchIndex, parameterSet, sequencer, reporter);
		BoundaryMap boundaryMap = new BoundaryMap(connectivity, reporter);
		BlockSizer blockSizer = new BlockSizer(scalingRules, counters);
		TriangularBlockSolver triangularSolver = new TriangularBlockSolver(gemmKernel, jacobianUpdater, stepper, boundaryMap, reporter, blockSizer);
		Refiner meshRefiner = new Refiner(connectivity, stepper, boundaryMap, reporter);
		this.solver = triangularSolver;
		this.refiner = meshRefiner;
		this.errorReporter = reporter;
	}

	public void RunMeshing(int n, int nrhs, ref double[] matrix, int matrixOffset, int lda, ref int[] pivots, int pivotOffset, ref double[] rhs, int rhsOffset, int ldb, ref int info)
	{
		info = 0;
		// Checks run in order and stop at the first failure; the code is minus the argument's
		// position (n 1, nrhs 2, lda 4, ldb 7). For example, n = 5 and lda = 3 give info = -4.
		if (n < 0)
		{
			info = -1;
		}
		else if (nrhs < 0)
		{
			info = -2;
		}
		else if (lda < Math.Max(1, n))
		{
			info = -4;
		}
		else if (ldb < Math.Max(1, n))
		{
			info = -7;
		}
		if (info != 0)
		{
			// Reports the positive position and returns before the matrix or right-hand sides are
			// touched.
			this.errorReporter.LogError(BinderNames.itd(-100407110), -info);
			return;
		}
		this.solver.SolveTriangular(n, n, ref matrix, matrixOffset, lda, ref pivots, pivotOffset, ref info);
		if (info == 0)
		{
			this.refiner.SolveFactored(BinderNames.itd(-100406294), n, nrhs, matrix, matrixOffset, lda, pivots, pivotOffset, ref rhs, rhsOffset, ldb, ref info);
		}
	}
}
