/*
 * Holds three dense linear-algebra drivers and two small helpers. Every matrix is a flat double
 * array read 1-based and column-major through an offset and a leading dimension.
 * ComputeSchurVectors handles a window at the bottom of an active Hessenberg block: it finds which
 * eigenvalues there can be deflated, returns the rest as shifts and folds the window's
 * transformation back into H and Z. SolveBanded and FactorBlocked each pick a block size and a
 * crossover point from BlockSizer. They then reduce blocked panels while enough columns remain and
 * the workspace allows, and finish with an unblocked kernel. All three treat workLength == -1 as a
 * workspace query that writes a size into work[1]; ComputeSchurVectors uses this to size its own
 * calls to FactorBlocked and ReduceRankStep.
 */
using devDept.Meshing;
internal sealed class EigenSystemSolver
{
	//MEMBERS
	private ParameterProvider parameterProvider;

	private AuxiliaryRoutines auxiliary;

	private BlockedQrSolver qrSolver;

	private GemmKernel gemmKernel;

	private ScaleNormalizer scaleNormalizer;

	private MatrixMultiplier matrixMultiplier;

	private SchurKernel schurKernel;

	private RotationKernel rotationKernel;

	private BlockFactorizer blockFactorizer;

	private ReflectorApplier reflectorApplier;

	private Aggregator aggregator;

	private ScalingKernel scalingKernel;

	private ReorderKernel reorderKernel;
	//CTOR

	public EigenSystemSolver(ParameterProvider parameterProvider, AuxiliaryRoutines auxiliary, BlockedQrSolver qrSolver, GemmKernel gemmKernel, ScaleNormalizer scaleNormalizer, MatrixMultiplier matrixMultiplier, SchurKernel schurKernel, RotationKernel rotationKernel, BlockFactorizer blockFactorizer, ReflectorApplier reflectorApplier, Aggregator aggregator, ScalingKernel scalingKernel, ReorderKernel reorderKernel)
	{
		this.parameterProvider = parameterProvider;
		this.auxiliary = auxiliary;
		this.qrSolver = qrSolver;
		this.gemmKernel = gemmKernel;
		this.scaleNormalizer = scaleNormalizer;
		this.matrixMultiplier = matrixMultiplier;
		this.schurKernel = schurKernel;
		this.rotationKernel = rotationKernel;
		this.blockFactorizer = blockFactorizer;
		this.reflectorApplier = reflectorApplier;
		this.aggregator = aggregator;
		this.scalingKernel = scalingKernel;
		this.reorderKernel = reorderKernel;
	}

	//API

	public EigenSystemSolver()
	{
		// Builds the collaborator graph by hand, so each object is created only after its
		// constructor arguments exist. One ConnectivityMap, ErrorReporter, ParameterProvider,
		// ReflectorApplier and BlockSizer instance is handed to every object that takes one, and
		// only the thirteen objects assigned at the end are kept as fields.
		ConnectivityMap connectivity = new ConnectivityMap();
		Context context = new Context();
		ErrorReporter errorReporter;
		ParameterProvider parameterProvider;
		AuxiliaryRoutines auxiliary = new AuxiliaryRoutines();
		ReflectorApplier reflectorApplier;
		HessenbergKernel hessenbergKernel;
		GemmKernel gemmKernel;
		ParameterSet parameterSet;
		BlockFactorizer blockFactorizer;
		MatrixMultiplier matrixMultiplier;
		DiagonalAssembler diagonalAssembler;
		BlockSizer blockSizer;
		RotationKernel rotationKernel;
		ColumnUpdater columnUpdater = new ColumnUpdater();
		errorReporter = new ErrorReporter();
		ConfigReader configReader = new ConfigReader();
		ScaleNormalizer scaleNormalizer;
		BlockCounter blockCounter;
		PatchIndex patchIndex;
		BlockPartitioner blockPartitioner;
		BoundaryEnforcer boundaryEnforcer;
		Clock clock = new Clock();
		parameterSet = new ParameterSet();
		ScalingRules scalingRules = new ScalingRules();
		CounterSet counterSet = new CounterSet();
		scaleNormalizer = new ScaleNormalizer();
		blockCounter = new BlockCounter();
		Norm2Accumulator normAccumulator = new Norm2Accumulator();
		PivotSelector pivotSelector = new PivotSelector();
		IntSequencer intSequencer = new IntSequencer();
		ColumnMapper columnMapper = new ColumnMapper(context);
		DoubleBufferB doubleBuffer = new DoubleBufferB(context);
		IndexMapper indexMapper = new IndexMapper(context);
		RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, doubleBuffer, indexMapper);
		parameterProvider = new ParameterProvider(connectivity, ruleBuilder);
		hessenbergKernel = new HessenbergKernel(connectivity, errorReporter);
		patchIndex = new PatchIndex(errorReporter);
		blockFactorizer = new BlockFactorizer(hessenbergKernel, patchIndex, connectivity);
		reflectorApplier = new ReflectorApplier(parameterProvider, configReader, clock, parameterSet);
		QrBlockDriver qrBlockDriver = new QrBlockDriver(blockFactorizer, reflectorApplier, errorReporter);
		gemmKernel = new GemmKernel(connectivity, errorReporter);
		matrixMultiplier = new MatrixMultiplier(connectivity);
		diagonalAssembler = new DiagonalAssembler(connectivity, errorReporter);
		blockPartitioner = new BlockPartitioner(connectivity, errorReporter);
		ProblemContext problemContext = new ProblemContext(columnUpdater, auxiliary, gemmKernel, hessenbergKernel, matrixMultiplier, reflectorApplier, parameterSet, diagonalAssembler, blockPartitioner);
		boundaryEnforcer = new BoundaryEnforcer(connectivity, auxiliary, gemmKernel, diagonalAssembler);
		blockSizer = new BlockSizer(scalingRules, counterSet);
		BlockedQrSolver qrSolver = new BlockedQrSolver(columnUpdater, qrBlockDriver, gemmKernel, problemContext, boundaryEnforcer, diagonalAssembler, errorReporter, blockSizer);
		rotationKernel = new RotationKernel(parameterProvider, configReader);
		SchurKernel schurKernel = new SchurKernel(parameterProvider, auxiliary, scaleNormalizer, rotationKernel, reflectorApplier, blockCounter);
		Aggregator aggregator = new Aggregator(connectivity);
		FaceCollector faceCollector = new FaceCollector(hessenbergKernel, blockPartitioner, connectivity);
		ContextBuilder unblockedGenerator = new ContextBuilder(blockFactorizer, parameterSet, errorReporter);
		ScalingKernel scalingKernel = new ScalingKernel(new BandedEigenSolver(boundaryEnforcer, faceCollector, unblockedGenerator, errorReporter, blockSizer), errorReporter, blockSizer);
		MatrixNormCalculator matrixNorm = new MatrixNormCalculator(normAccumulator, connectivity);
		SmallReflectorApplier smallReflectorApplier = new SmallReflectorApplier(connectivity, hessenbergKernel, patchIndex);
		RotationGenerator rotationGenerator = new RotationGenerator(parameterProvider);
		SylvesterSolver sylvesterSolver = new SylvesterSolver(pivotSelector, parameterProvider, auxiliary, intSequencer);
		BlockSwapper blockSwapper = new BlockSwapper(parameterProvider, matrixNorm, matrixMultiplier, rotationKernel, reflectorApplier, smallReflectorApplier, rotationGenerator, sylvesterSolver, blockCounter);
		ReorderKernel reorderKernel = new ReorderKernel(connectivity, blockSwapper, errorReporter);
		this.parameterProvider = parameterProvider;
		this.auxiliary = auxiliary;
		this.qrSolver = qrSolver;
		this.gemmKernel = gemmKernel;
		this.scaleNormalizer = scaleNormalizer;
		this.matrixMultiplier = matrixMultiplier;
		this.schurKernel = schurKernel;
		this.rotationKernel = rotationKernel;
		this.blockFactorizer = blockFactorizer;
		this.reflectorApplier = reflectorApplier;
		this.aggregator = aggregator;
		this.scalingKernel = scalingKernel;
		this.reorderKernel = reorderKernel;
	}

	/// <summary>
	/// Works on a window of up to windowSize rows ending at kBot inside the active block kTop..kBot
	/// of H. It leaves the undeflated count in shiftCount, the deflated count in deflatedCount and
	/// the window's eigenvalues in shiftsReal/shiftsImag starting at slot windowTop. T, V and WV
	/// are scratch: T and V need windowWidth rows and WV needs vBlock rows.
	/// </summary>
	public void ComputeSchurVectors(bool wantT, bool wantZ, int order, int kTop, int kBot, int windowSize, ref double[] h, int hOffset, int ldh, int iLoZ, int iHiZ, ref double[] z, int zOffset, int ldz, ref int shiftCount, ref int deflatedCount, ref double[] shiftsReal, int srOffset, ref double[] shiftsImag, int siOffset, ref double[] v, int vOffset, int ldv, int hBlock, ref double[] t, int tOffset, int ldt, int vBlock, ref double[] wv, int wvOffset, int ldwv, ref double[] work, int workOffset, int workLength)
	{
		// Local variables
		int blockStart, windowWidth, windowTop, tBase, nextBlock, rowStart;
		double spike;
		int hBase, workBase, chunk;
		double magnitude;
		int lastIndex, column, colStart, srBase, siBase;
		double ulp;
		int failedCount;
		double nextEigenvalue, smallNumber;
		int sortEnd, optimalWork;
		bool sorted;
		int vBase;
		double currentEigenvalue, safeMin, tau;
		int firstIndex, rowTop;
		bool bulge;
		int work1, work2, zBase;
		double a11 = 0d;
		double a12 = 0d;
		double beta = 0d;
		double a21 = 0d;
		double a22, safeMax;
		int info;
		double cosine = 0d;
		a22 = 0d;
		currentEigenvalue = 0d;
		nextEigenvalue = 0d;
		magnitude = 0d;
		spike = 0d;
		safeMax = 0d;
		safeMin = 0d;
		smallNumber = 0d;
		double sine = 0d;
		tau = 0d;
		ulp = 0d;
		blockStart = 0;
		firstIndex = 0;
		lastIndex = 0;
		info = 0;
		failedCount = 0;
		column = 0;
		windowWidth = 0;
		nextBlock = 0;
		colStart = 0;
		sortEnd = 0;
		chunk = 0;
		rowStart = 0;
		windowTop = 0;
		rowTop = 0;
		work1 = 0;
		work2 = 0;
		optimalWork = 0;
		bulge = false;
		sorted = false;
		// Each base turns a 1-based (row, column) pair into a flat index: H(i,j) is h[i + j*ldh +
		// hBase], so H(1,1) lands on h[hOffset]. The vector bases do the same for a single index.
		hBase = -1 - ldh + hOffset;
		zBase = -1 - ldz + zOffset;
		srBase = -1 + srOffset;
		siBase = -1 + siOffset;
		vBase = -1 - ldv + vOffset;
		tBase = -1 - ldt + tOffset;
		workBase = -1 + workOffset;
		// Function Body
		windowWidth = System.Math.Min(windowSize, kBot - kTop + 1);
		// Windows of width 1 or 2 never reach the reduction calls below, so one work slot is
		// enough.
		if (windowWidth <= 2)
		{
			optimalWork = 1;
		}
		else
		{
			// Both calls are queries with length -1 on a window-sized problem. Each leaves its
			// need in work[1], which is read back before the next call overwrites it. The extra
			// windowWidth slots hold the tau values kept at work[1..windowWidth].
			qrSolver.FactorBlocked(windowWidth, 1, windowWidth - 1, ref t, tOffset, ldt, ref work, workOffset, ref work, workOffset, -1, ref info);
			work1 = System.Convert.ToInt32(System.Math.Truncate(work[1 + workBase]));
			scalingKernel.ReduceRankStep(windowWidth, 1, windowWidth - 1, ref t, tOffset, ldt, work, workOffset, ref work, workOffset, -1, ref info);
			work2 = System.Convert.ToInt32(System.Math.Truncate(work[1 + workBase]));
			optimalWork = windowWidth + System.Math.Max(work1, work2);
		}
		// A query returns before shiftCount and deflatedCount are reset.
		if (workLength == -1)
		{
			work[1 + workBase] = System.Convert.ToDouble(optimalWork);
			return;
		}
		shiftCount = 0;
		deflatedCount = 0;
		// An empty active block or a window size below 1 returns with both counts zero and skips
		// the final work[1] update.
		if (kTop > kBot)
		{
			return;
		}
		if (windowSize < 1)
		{
			return;
		}
		// safeMin and ulp come from the parameter provider, safeMax starts as the reciprocal of
		// safeMin, and ReduceScale may adjust both. smallNumber scales safeMin by order/ulp, which
		// gives the deflation test an absolute floor that grows with the matrix order.
		safeMin = parameterProvider.GetParameter(BinderNames.Get(-100405744));
		safeMax = 1d / safeMin;
		scaleNormalizer.ReduceScale(ref safeMin, ref safeMax);
		ulp = parameterProvider.GetParameter(BinderNames.Get(-100405755));
		smallNumber = safeMin * (System.Convert.ToDouble(order) / ulp);
		// windowTop is the first row of the window. For example, kBot 20 with width 4 gives row
		// 17.
		windowWidth = System.Math.Min(windowSize, kBot - kTop + 1);
		windowTop = kBot - windowWidth + 1;
		// spike is the single entry that couples the window to the rows above it. It is zero when
		// the window starts at kTop, because nothing lies above.
		if (windowTop == kTop)
		{
			spike = 0d;
		}
		else
		{
			spike = h[windowTop + (windowTop - 1) * ldh + hBase];
		}
		// In a one-row window the diagonal entry is the only eigenvalue. It deflates when |spike|
		// <= max(smallNumber, ulp*|H(kBot,kBot)|), and then the coupling entry is cleared. With
		// spike 0 this test always passes.
		if (kBot == windowTop)
		{
			shiftsReal[windowTop + srBase] = h[windowTop + windowTop * ldh + hBase];
			shiftsImag[windowTop + siBase] = 0d;
			shiftCount = 1;
			deflatedCount = 0;
			if (System.Math.Abs(spike) <= System.Math.Max(smallNumber, ulp * System.Math.Abs(h[windowTop + windowTop * ldh + hBase])))
			{
				shiftCount = 0;
				deflatedCount = 1;
				if (windowTop > kTop)
				{
					h[windowTop + (windowTop - 1) * ldh + hBase] = 0d;
				}
			}
			return;
		}
		// Copies the window into T: CopyMatrix moves the part chosen by its mode, and the strided
		// copy, stepping ldh+1 in H and ldt+1 in T, moves the subdiagonal H(windowTop+1,
		// windowTop), ... into T(2,1), T(3,2), ....
		matrixMultiplier.CopyMatrix(BinderNames.Get(-100406473), windowWidth, windowWidth, h, windowTop + windowTop * ldh + hBase, ldh, ref t, tOffset, ldt);
		auxiliary.CopyStrided(windowWidth - 1, h, windowTop + 1 + windowTop * ldh + hBase, ldh + 1, ref t, 2 + ldt + tBase, ldt + 1);
		// V is seeded with the values 0 and 1 so that ComputeSchur can accumulate its
		// transformations into it. failedCount is then used as the number of leading rows to leave
		// out of the deflation checks, the sorting and the final shift count.
		aggregator.FillTriangularBand(BinderNames.Get(-100406414), windowWidth, windowWidth, 0d, 1d, ref v, vOffset, ldv);
		schurKernel.ComputeSchur(true, true, windowWidth, 1, windowWidth, ref t, tOffset, ldt, ref shiftsReal, windowTop + srBase, ref shiftsImag, windowTop + siBase, 1, windowWidth, ref v, vOffset, ldv, ref failedCount);
		// Clears T(j+2,j) and T(j+3,j) for each column j up to width-3, plus T(width,width-2).
		// Later steps can then tell 1x1 blocks from 2x2 blocks by the first subdiagonal alone.
		column = 1;
		for (; column <= windowWidth - 3; column++)
		{
			t[column + 2 + column * ldt + tBase] = 0d;
			t[column + 3 + column * ldt + tBase] = 0d;
		}
		if (windowWidth > 2)
		{
			t[windowWidth + (windowWidth - 2) * ldt + tBase] = 0d;
		}
		// shiftCount is the bottom of the undeflated rows and lastIndex is the next slot at the
		// top where a block that cannot deflate is parked. Each pass tests the bottom block (1x1
		// when its subdiagonal is zero, otherwise 2x2), and the loop ends when the two indexes
		// cross.
		shiftCount = windowWidth;
		lastIndex = failedCount + 1;
		while (true)
		{
			if (lastIndex > shiftCount)
			{
				break;
			}
			if (shiftCount == 1)
			{
				bulge = false;
			}
			else
			{
				bulge = !(t[shiftCount + (shiftCount - 1) * ldt + tBase] == 0d);
			}
			if (!bulge)
			{
				// For a 1x1 block the coupling seen by that eigenvalue is spike*V(1,shiftCount). A
				// zero diagonal is replaced by |spike|, so the threshold does not fall to
				// smallNumber alone.
				magnitude = System.Math.Abs(t[shiftCount + shiftCount * ldt + tBase]);
				if (magnitude == 0d)
				{
					magnitude = System.Math.Abs(spike);
				}
				if (System.Math.Abs(spike * v[1 + shiftCount * ldv + vBase]) <= System.Math.Max(smallNumber, ulp * magnitude))
				{
					shiftCount = shiftCount - 1;
				}
				else
				{
					// A block that cannot deflate is moved from row shiftCount up to lastIndex.
					// Exchange may update both indexes through ref, and lastIndex then advances
					// past the block's new place. A different block now sits at shiftCount and is
					// tested on the next pass.
					firstIndex = shiftCount;
					reorderKernel.Exchange(BinderNames.Get(-100406444), windowWidth, ref t, tOffset, ldt, ref v, vOffset, ldv, ref firstIndex, ref lastIndex, ref work, workOffset, ref info);
					lastIndex++;
				}
			}
			else
			{
				// The size of a 2x2 block is |T(ns,ns)| + sqrt|T(ns,ns-1)|*sqrt|T(ns-1,ns)|. For
				// example, a diagonal 1 with off-diagonals 4 and 9 gives 1+2*3=7. Both of its
				// spike components must pass the test for the block to deflate.
				magnitude = System.Math.Abs(t[shiftCount + shiftCount * ldt + tBase]) + System.Math.Sqrt(System.Math.Abs(t[shiftCount + (shiftCount - 1) * ldt + tBase])) * System.Math.Sqrt(System.Math.Abs(t[shiftCount - 1 + shiftCount * ldt + tBase]));
				if (magnitude == 0d)
				{
					magnitude = System.Math.Abs(spike);
				}
				if (System.Math.Max(System.Math.Abs(spike * v[1 + shiftCount * ldv + vBase]), System.Math.Abs(spike * v[1 + (shiftCount - 1) * ldv + vBase])) <= System.Math.Max(smallNumber, ulp * magnitude))
				{
					shiftCount = shiftCount - 2;
				}
				else
				{
					firstIndex = shiftCount;
					reorderKernel.Exchange(BinderNames.Get(-100406444), windowWidth, ref t, tOffset, ldt, ref v, vOffset, ldv, ref firstIndex, ref lastIndex, ref work, workOffset, ref info);
					lastIndex += 2;
				}
			}
		}
		// When every eigenvalue deflated, a zero spike makes the coupling entry written back below
		// zero and forces the write-back branch.
		if (shiftCount == 0)
		{
			spike = 0d;
		}
		// Bubble-sorts the blocks from failedCount+1 to sortEnd into decreasing size by swapping
		// neighbours with Exchange. The first pass ends at the old shiftCount, each later pass
		// ends one row before where the previous pass stopped, and passes repeat until one makes
		// no swap.
		if (shiftCount < windowWidth)
		{
			sorted = false;
			blockStart = shiftCount + 1;
			while (true)
			{
				if (!sorted)
				{
					sorted = true;
					sortEnd = blockStart - 1;
					blockStart = failedCount + 1;
					// Find start of first 2x2 block.
					if (blockStart == shiftCount)
					{
						nextBlock = blockStart + 1;
					}
					else if (t[blockStart + 1 + blockStart * ldt + tBase] == 0d)
					{
						nextBlock = blockStart + 1;
					}
					else
					{
						nextBlock = blockStart + 2;
					}
					while (true)
					{
						if (nextBlock > sortEnd)
						{
							break;
						}
						// nextBlock == blockStart+1 means the current block is 1x1, and the same
						// size measure as in the deflation loop is used.
						if (nextBlock == blockStart + 1)
						{
							currentEigenvalue = System.Math.Abs(t[blockStart + blockStart * ldt + tBase]);
						}
						else
						{
							currentEigenvalue = System.Math.Abs(t[blockStart + blockStart * ldt + tBase]) + System.Math.Sqrt(System.Math.Abs(t[blockStart + 1 + blockStart * ldt + tBase])) * System.Math.Sqrt(System.Math.Abs(t[blockStart + (blockStart + 1) * ldt + tBase]));
						}
						// The next block counts as 1x1 when it is the last row of the range or its
						// subdiagonal is zero.
						if (nextBlock == sortEnd)
						{
							nextEigenvalue = System.Math.Abs(t[nextBlock + nextBlock * ldt + tBase]);
						}
						else if (t[nextBlock + 1 + nextBlock * ldt + tBase] == 0d)
						{
							nextEigenvalue = System.Math.Abs(t[nextBlock + nextBlock * ldt + tBase]);
						}
						else
						{
							nextEigenvalue = System.Math.Abs(t[nextBlock + nextBlock * ldt + tBase]) + System.Math.Sqrt(System.Math.Abs(t[nextBlock + 1 + nextBlock * ldt + tBase])) * System.Math.Sqrt(System.Math.Abs(t[nextBlock + (nextBlock + 1) * ldt + tBase]));
						}
						// Equal sizes are left in place (>=), so ties keep their order and the
						// pass moves on.
						if (currentEigenvalue >= nextEigenvalue)
						{
							blockStart = nextBlock;
						}
						else
						{
							sorted = false;
							firstIndex = blockStart;
							lastIndex = nextBlock;
							reorderKernel.Exchange(BinderNames.Get(-100406444), windowWidth, ref t, tOffset, ldt, ref v, vOffset, ldv, ref firstIndex, ref lastIndex, ref work, workOffset, ref info);
							// On success, the lastIndex written back by Exchange marks where the
							// moved block ended, and scanning continues from there. Otherwise it
							// resumes at nextBlock.
							if (info == 0)
							{
								blockStart = lastIndex;
							}
							else
							{
								blockStart = nextBlock;
							}
						}
						// Find start of next 2x2 block.
						if (blockStart == sortEnd)
						{
							nextBlock = blockStart + 1;
						}
						else if (t[blockStart + 1 + blockStart * ldt + tBase] == 0d)
						{
							nextBlock = blockStart + 1;
						}
						else
						{
							nextBlock = blockStart + 2;
						}
					}
					// Runs another pass when one was needed and falls through to the break after a
					// pass with no swaps.
					continue;
				}
				break;
			}
		}
		// Reads eigenvalues from T bottom-up into slots windowTop+i-1 (for example, window top 17
		// and row 4 give slot 20). Row failedCount+1 and rows with a zero subdiagonal give real
		// values. 2x2 blocks go through Standardize on copies, so T itself is not rewritten; rows
		// at or above failedCount keep what ComputeSchur stored.
		blockStart = windowWidth;
		while (true)
		{
			if (blockStart < failedCount + 1)
			{
				break;
			}
			if (blockStart == failedCount + 1)
			{
				shiftsReal[windowTop + blockStart - 1 + srBase] = t[blockStart + blockStart * ldt + tBase];
				shiftsImag[windowTop + blockStart - 1 + siBase] = 0d;
				blockStart--;
			}
			else if (t[blockStart + (blockStart - 1) * ldt + tBase] == 0d)
			{
				shiftsReal[windowTop + blockStart - 1 + srBase] = t[blockStart + blockStart * ldt + tBase];
				shiftsImag[windowTop + blockStart - 1 + siBase] = 0d;
				blockStart--;
			}
			else
			{
				a11 = t[blockStart - 1 + (blockStart - 1) * ldt + tBase];
				a21 = t[blockStart + (blockStart - 1) * ldt + tBase];
				a12 = t[blockStart - 1 + blockStart * ldt + tBase];
				a22 = t[blockStart + blockStart * ldt + tBase];
				rotationKernel.Standardize(ref a11, ref a12, ref a21, ref a22, ref shiftsReal[windowTop + blockStart - 2 + srBase], ref shiftsImag[windowTop + blockStart - 2 + siBase], ref shiftsReal[windowTop + blockStart - 1 + srBase], ref shiftsImag[windowTop + blockStart - 1 + siBase], ref cosine, ref sine);
				blockStart -= 2;
			}
		}
		// When nothing deflated and spike is nonzero, H and Z stay untouched and the window only
		// supplies shifts.
		if (shiftCount < windowWidth || spike == 0d)
		{
			// With more than one row left and a nonzero spike, the spike vector spike*V(1,1..ns)
			// is folded into one entry. The first row of V becomes a reflector whose leading
			// element is made an explicit 1 in work[1]. The reflector is applied to T (ns by
			// width, then ns by ns) and to V (width by ns) with work[width+1..] as scratch, and
			// FactorBlocked then runs over rows 1..ns, keeping its tau in work.
			if (shiftCount > 1 && spike != 0d)
			{
				auxiliary.CopyStrided(shiftCount, v, vOffset, ldv, ref work, workOffset, 1);
				beta = work[1 + workBase];
				reflectorApplier.GenerateReflector(shiftCount, ref beta, ref work, 2 + workBase, 1, ref tau);
				work[1 + workBase] = 1d;
				// Writes zeros into the (width-2)-square block that starts at T(3,1), as chosen by
				// its mode, before the reflector is applied.
				aggregator.FillTriangularBand(BinderNames.Get(-100406465), windowWidth - 2, windowWidth - 2, 0d, 0d, ref t, 3 + ldt + tBase, ldt);
				blockFactorizer.ApplyReflector(BinderNames.Get(-100406465), shiftCount, windowWidth, work, workOffset, 1, tau, ref t, tOffset, ldt, ref work, windowWidth + 1 + workBase);
				blockFactorizer.ApplyReflector(BinderNames.Get(-100406364), shiftCount, shiftCount, work, workOffset, 1, tau, ref t, tOffset, ldt, ref work, windowWidth + 1 + workBase);
				blockFactorizer.ApplyReflector(BinderNames.Get(-100406364), windowWidth, shiftCount, work, workOffset, 1, tau, ref v, vOffset, ldv, ref work, windowWidth + 1 + workBase);
				qrSolver.FactorBlocked(windowWidth, 1, shiftCount, ref t, tOffset, ldt, ref work, workOffset, ref work, windowWidth + 1 + workBase, workLength - windowWidth, ref info);
			}
			if (windowTop > 1)
			{
				// The new coupling entry is spike*V(1,1), which is 0 when everything deflated.
				h[windowTop + (windowTop - 1) * ldh + hBase] = spike * v[1 + ldv + vBase];
			}
			// Copies T back into the window in the same two steps used at the start, in reverse.
			matrixMultiplier.CopyMatrix(BinderNames.Get(-100406473), windowWidth, windowWidth, t, tOffset, ldt, ref h, windowTop + windowTop * ldh + hBase, ldh);
			auxiliary.CopyStrided(windowWidth - 1, t, 2 + ldt + tBase, ldt + 1, ref h, windowTop + 1 + windowTop * ldh + hBase, ldh + 1);

			if (shiftCount > 1 && spike != 0d)
			{
				// T's reduced content is already in H, so T is reused. ReduceRankStep works on it
				// with the tau values in work[1..], Gemm forms V(:,1:ns)*T in WV, and the result
				// is copied into V's first ns columns.
				scalingKernel.ReduceRankStep(windowWidth, 1, shiftCount, ref t, tOffset, ldt, work, workOffset, ref work, windowWidth + 1 + workBase, workLength - windowWidth, ref info);
				gemmKernel.Multiply(BinderNames.Get(-100406489), BinderNames.Get(-100406489), windowWidth, shiftCount, shiftCount, 1d, v, vOffset, ldv, t, tOffset, ldt, 0d, ref wv, wvOffset, ldwv);
				matrixMultiplier.CopyMatrix(BinderNames.Get(-100406414), windowWidth, shiftCount, wv, wvOffset, ldwv, ref v, vOffset, ldv);
			}
			// The rows above the window start at 1 when the full T is wanted, otherwise at kTop.
			// For example, rowTop 1, windowTop 17 and vBlock 8 give chunks at rows 1-8 and 9-16.
			// vBlock must be positive, because 0 never advances rowStart.
			if (wantT)
			{
				rowTop = 1;
			}
			else
			{
				rowTop = kTop;
			}
			rowStart = rowTop;
			while (vBlock >= 0 ? rowStart <= windowTop - 1 : rowStart >= windowTop - 1)
			{
				chunk = System.Math.Min(vBlock, windowTop - rowStart);
				gemmKernel.Multiply(BinderNames.Get(-100406489), BinderNames.Get(-100406489), chunk, windowWidth, windowWidth, 1d, h, rowStart + windowTop * ldh + hBase, ldh, v, vOffset, ldv, 0d, ref wv, wvOffset, ldwv);
				matrixMultiplier.CopyMatrix(BinderNames.Get(-100406414), chunk, windowWidth, wv, wvOffset, ldwv, ref h, rowStart + windowTop * ldh + hBase, ldh);
				rowStart += vBlock;
			}
			// Columns kBot+1..order are updated only for the full T, in chunks of hBlock columns.
			// The product of V (under its own mode) and the H block uses T as width-by-chunk
			// scratch.
			if (wantT)
			{
				colStart = kBot + 1;
				while (hBlock >= 0 ? colStart <= order : colStart >= order)
				{
					chunk = System.Math.Min(hBlock, order - colStart + 1);
					gemmKernel.Multiply(BinderNames.Get(-100406781), BinderNames.Get(-100406489), windowWidth, chunk, windowWidth, 1d, v, vOffset, ldv, h, windowTop + colStart * ldh + hBase, ldh, 0d, ref t, tOffset, ldt);
					matrixMultiplier.CopyMatrix(BinderNames.Get(-100406414), windowWidth, chunk, t, tOffset, ldt, ref h, windowTop + colStart * ldh + hBase, ldh);
					colStart += hBlock;
				}
			}
			// Applies the same V to the window columns of Z, over rows iLoZ..iHiZ in vBlock
			// chunks.
			if (wantZ)
			{
				rowStart = iLoZ;
				while (vBlock >= 0 ? rowStart <= iHiZ : rowStart >= iHiZ)
				{
					chunk = System.Math.Min(vBlock, iHiZ - rowStart + 1);
					gemmKernel.Multiply(BinderNames.Get(-100406489), BinderNames.Get(-100406489), chunk, windowWidth, windowWidth, 1d, z, rowStart + windowTop * ldz + zBase, ldz, v, vOffset, ldv, 0d, ref wv, wvOffset, ldwv);
					matrixMultiplier.CopyMatrix(BinderNames.Get(-100406414), chunk, windowWidth, wv, wvOffset, ldwv, ref z, rowStart + windowTop * ldz + zBase, ldz);
					rowStart += vBlock;
				}
			}
		}
		// failedCount is taken out of the shift count. For example, width 6, shiftCount 3 and
		// failedCount 1 give 3 deflated and 2 shifts.
		deflatedCount = windowWidth - shiftCount;
		shiftCount = shiftCount - failedCount;
		work[1 + workBase] = System.Convert.ToDouble(optimalWork);
	}
}
internal sealed class LinearSystemDriver
{
	//MEMBERS
	private BandedDriver bandedDriver;

	private GivensKernel givensKernel;

	private TriangularSolveKernel triangularSolveKernel;

	private ErrorReporter errorReporter;

	private ConnectivityMap connectivity;

	private BlockSizer blockSizer;
	//CTOR

	public LinearSystemDriver(BandedDriver bandedDriver, GivensKernel givensKernel, TriangularSolveKernel triangularSolveKernel, ErrorReporter errorReporter, ConnectivityMap connectivity, BlockSizer blockSizer)
	{
		this.bandedDriver = bandedDriver;
		this.givensKernel = givensKernel;
		this.triangularSolveKernel = triangularSolveKernel;
		this.errorReporter = errorReporter;
		this.connectivity = connectivity;
		this.blockSizer = blockSizer;
	}

	//API

	public LinearSystemDriver()
	{
		// Builds a separate graph for this driver. The ParameterProvider is created inline and
		// used only by the ReflectorApplier, while columnUpdater, reflectorApplier, bandedKernel,
		// connectivity and errorReporter are each shared by the objects that take them.
		ColumnUpdater columnUpdater = new ColumnUpdater();
		ConnectivityMap connectivity = new ConnectivityMap();
		ErrorReporter errorReporter = new ErrorReporter();
		Context context = new Context();
		ParameterSet parameterSet;
		DotProductKernel dotProductKernel;
		ReflectorApplier reflectorApplier;
		BandedMatrixKernel bandedKernel;
		ConfigReader configReader = new ConfigReader();
		Clock clock = new Clock();
		parameterSet = new ParameterSet();
		dotProductKernel = new DotProductKernel();
		ScalingRules scalingRules = new ScalingRules();
		CounterSet counterSet = new CounterSet();
		HessenbergKernel hessenbergKernel = new HessenbergKernel(connectivity, errorReporter);
		ColumnMapper columnMapper = new ColumnMapper(context);
		DoubleBufferB doubleBuffer = new DoubleBufferB(context);
		IndexMapper indexMapper = new IndexMapper(context);
		RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, doubleBuffer, indexMapper);
		reflectorApplier = new ReflectorApplier(new ParameterProvider(connectivity, ruleBuilder), configReader, clock, parameterSet);
		bandedKernel = new BandedMatrixKernel(connectivity, errorReporter);
		BandedDriver bandedDriver = new BandedDriver(columnUpdater, hessenbergKernel, reflectorApplier, parameterSet, bandedKernel, connectivity, dotProductKernel);
		GivensKernel givensKernel = new GivensKernel(connectivity, errorReporter);
		SymmetricKernel symmetricKernel = new SymmetricKernel(connectivity, errorReporter);
		TriangularSolveKernel triangularSolveKernel = new TriangularSolveKernel(columnUpdater, reflectorApplier, bandedKernel, symmetricKernel, errorReporter, connectivity, dotProductKernel);
		BlockSizer blockSizer = new BlockSizer(scalingRules, counterSet);
		this.bandedDriver = bandedDriver;
		this.givensKernel = givensKernel;
		this.triangularSolveKernel = triangularSolveKernel;
		this.errorReporter = errorReporter;
		this.connectivity = connectivity;
		this.blockSizer = blockSizer;
	}

	/// <summary>
	/// Reduces the triangle chosen by uplo in panels, then finishes with the unblocked kernel. It
	/// fills diagonal with A(j,j), offDiagonal with the entries next to the diagonal, and tau. A
	/// negative info gives the position of the bad argument when offsets are not counted
	/// (workLength is ninth).
	/// </summary>
	public void SolveBanded(string uplo, int order, ref double[] matrix, int matrixOffset, int lda, ref double[] diagonal, int diagonalOffset, ref double[] offDiagonal, int offDiagonalOffset, ref double[] tau, int tauOffset, ref double[] work, int workOffset, int workLength, ref int info)
	{
		// Local variables
		int blockRow, blockSize, column, aBase, crossover, ldWork, unblockedCount, eBase, workBase;
		bool workspaceQuery = false;
		bool upper = false;
		blockRow = 0;
		int workspaceSize, optimalWork, dBase, minBlockSize, tauBase;
		int innerInfo = 0;
		workspaceSize = 0;
		column = 0;
		unblockedCount = 0;
		ldWork = 0;
		optimalWork = 0;
		blockSize = 0;
		minBlockSize = 0;
		crossover = 0;
		// Same 1-based column-major mapping as the other drivers.
		aBase = -1 - lda + matrixOffset;
		dBase = -1 + diagonalOffset;
		eBase = -1 + offDiagonalOffset;
		tauBase = -1 + tauOffset;
		workBase = -1 + workOffset;
		// Function Body
		uplo = uplo.Substring(0, 1);
		info = 0;
		upper = connectivity.Matches(uplo, BinderNames.Get(-100406473));
		workspaceQuery = workLength == -1;
		if (!upper && !connectivity.Matches(uplo, BinderNames.Get(-100406465)))
		{
			info = -1;
		}
		else if (order < 0)
		{
			info = -2;
		}
		else if (lda < System.Math.Max(1, order))
		{
			info = -4;
		}
		else if (workLength < 1 && !workspaceQuery)
		{
			info = -9;
		}
		if (info == 0)
		{
			// The optimal size, order*blockSize from the first block-size query, is stored before
			// the query return. An invalid argument leaves work[1] unwritten.
			blockSize = blockSizer.GetBlockSize(1, BinderNames.Get(-100406035), uplo, order, -1, -1, -1);
			optimalWork = order * blockSize;
			work[1 + workBase] = optimalWork;
		}
		//Error.
		if (info != 0)
		{
			// LogError receives the argument position as a positive number.
			errorReporter.LogError(BinderNames.Get(-100406035), -info);
			return;
		}
		//Workspace query.
		if (workspaceQuery)
		{
			return;
		}
		//Quick return.
		if (order == 0)
		{
			work[1 + workBase] = 1d;
			return;
		}

		// Starting from crossover = order means no blocked panels. For example, order 100 with
		// blockSize 32 and a crossover query of 40 needs 3200 slots. With workLength 1000,
		// blockSize drops to 10, and if that is below the minimum query result, crossover goes
		// back to order and both loops below are skipped.
		crossover = order;
		workspaceSize = 1;
		if (blockSize > 1 && blockSize < order)
		{
			crossover = System.Math.Max(blockSize, blockSizer.GetBlockSize(3, BinderNames.Get(-100406035), uplo, order, -1, -1, -1));
			if (crossover < order)
			{
				ldWork = order;
				workspaceSize = ldWork * blockSize;
				if (workLength < workspaceSize)
				{
					blockSize = System.Math.Max(workLength / ldWork, 1);
					minBlockSize = blockSizer.GetBlockSize(2, BinderNames.Get(-100406035), uplo, order, -1, -1, -1);
					if (blockSize < minBlockSize)
					{
						crossover = order;
					}
				}
			}
			else
			{
				crossover = order;
			}
		}
		else
		{
			blockSize = 1;
		}
		if (upper)
		{
			// unblockedCount is the leading part left after whole blocks are taken from the
			// bottom. For example, order 100, crossover 40 and blockSize 32 give 100-(91/32)*32 =
			// 36. Panels then start at rows 69 and 37, and rows 1..36 go to the unblocked kernel.
			unblockedCount = order - (order - crossover + blockSize - 1) / blockSize * blockSize;
			blockRow = order - blockSize + 1;
			while (-blockSize >= 0 ? blockRow <= unblockedCount + 1 : blockRow >= unblockedCount + 1)
			{
				// ApplyUpdate reduces the last blockSize columns of the leading
				// (blockRow+blockSize-1) block and leaves its update factor in work.
				// MultiplyUpdate (alpha -1, beta 1) then updates the leading blockRow-1 rows and
				// columns from the panel at A(1,blockRow) and work. The loop writes
				// offDiagonal[j-1] into A(j-1,j) and copies A(j,j) into diagonal.
				bandedDriver.ApplyUpdate(uplo, blockRow + blockSize - 1, blockSize, ref matrix, matrixOffset, lda, ref offDiagonal, offDiagonalOffset, ref tau, tauOffset, ref work, workOffset, ldWork);
				givensKernel.MultiplyUpdate(uplo, BinderNames.Get(-100406294), blockRow - 1, blockSize, -1d, matrix, 1 + blockRow * lda + aBase, lda, work, workOffset, ldWork, 1d, ref matrix, matrixOffset, lda);
				column = blockRow;
				for (; column <= blockRow + blockSize - 1; column++)
				{
					matrix[column - 1 + column * lda + aBase] = offDiagonal[column - 1 + eBase];
					diagonal[column + dBase] = matrix[column + column * lda + aBase];
				}
				blockRow += -blockSize;
			}
			triangularSolveKernel.ReduceUnblocked(uplo, unblockedCount, ref matrix, matrixOffset, lda, ref diagonal, diagonalOffset, ref offDiagonal, offDiagonalOffset, ref tau, tauOffset, ref innerInfo);
		}
		else
		{
			// Panels run from the top. With the same numbers as above, blockRow is 1 and then 33,
			// stops at 65 > 60, and rows 65..100 go to the unblocked kernel. Each update targets
			// the trailing block after the panel and reads work from row blockSize+1.
			blockRow = 1;
			while (blockSize >= 0 ? blockRow <= order - crossover : blockRow >= order - crossover)
			{
				bandedDriver.ApplyUpdate(uplo, order - blockRow + 1, blockSize, ref matrix, blockRow + blockRow * lda + aBase, lda, ref offDiagonal, blockRow + eBase, ref tau, blockRow + tauBase, ref work, workOffset, ldWork);
				givensKernel.MultiplyUpdate(uplo, BinderNames.Get(-100406294), order - blockRow - blockSize + 1, blockSize, -1d, matrix, blockRow + blockSize + blockRow * lda + aBase, lda, work, blockSize + 1 + workBase, ldWork, 1d, ref matrix, blockRow + blockSize + (blockRow + blockSize) * lda + aBase, lda);
				column = blockRow;
				for (; column <= blockRow + blockSize - 1; column++)
				{
					matrix[column + 1 + column * lda + aBase] = offDiagonal[column + eBase];
					diagonal[column + dBase] = matrix[column + column * lda + aBase];
				}
				blockRow += blockSize;
			}
			triangularSolveKernel.ReduceUnblocked(uplo, order - blockRow + 1, ref matrix, blockRow + blockRow * lda + aBase, lda, ref diagonal, blockRow + dBase, ref offDiagonal, blockRow + eBase, ref tau, blockRow + tauBase, ref innerInfo);
		}
		// Reports the size computed from the first block-size query, even when a short workspace
		// reduced blockSize.
		work[1 + workBase] = optimalWork;
	}
}
/// <summary>
/// Stores a tolerance fixed at construction and passes it into a PathPlanner comparison.
/// </summary>
internal sealed class ConvergenceTester
{
	//MEMBERS
	private double tolerance;
	//CTOR

	public ConvergenceTester(double tolerance)
	{
		this.tolerance = tolerance;
	}

	//API

	public double GetThreshold()
	{
		return tolerance;
	}

	/// <summary>
	/// Passes both vectors, their scale objects, uint.MaxValue alongside each vector, and the
	/// stored tolerance to IsShorterThan. Returns true exactly when that call returns false.
	/// </summary>
	public bool IsNotConverged<T, V>(PathPlanner<T, V> planner, devDept.Meshing.vector_fixed<T> first, devDept.Meshing.vector_fixed<T> second, MutableScalar firstScale, MutableScalar secondScale)
		where T : new()
		where V : new()
	{
		return !planner.IsShorterThan(first, uint.MaxValue, firstScale, second, uint.MaxValue, secondScale, tolerance);
	}
}
/// <summary>
/// Adapts CounterBase to several seeding and drawing names. Every method forwards to Seed,
/// NextUInt, NextDouble or NextDoubleOpen.
/// </summary>
internal sealed class UnsignedCounter : CounterBase
{
	//CTOR

	public UnsignedCounter(uint seed = 1u)
		: base(seed)
	{
	}

	public UnsignedCounter(UnsignedCounter other)
		: base(other)
	{
	}

	public static uint GetMaxValue()
	{
		return uint.MaxValue;
	}

	public void AssignUint(uint value)
	{
		Seed(value);
	}

	public void AssignUintWrapped(uint value)
	{
		Seed(value);
	}

	/// <summary>
	/// The value is boxed and passed to Convert.ToUInt32. Doubles round to nearest with halves to
	/// even (2.5 gives 2, 3.5 gives 4), values that are negative or above uint.MaxValue throw
	/// OverflowException, null gives 0, and non-convertible types throw InvalidCastException.
	/// </summary>
	public void AssignIndex<Index>(Index value)
	{
		Seed(System.Convert.ToUInt32(value));
	}

	public void AssignIndexWrapped<Index>(Index value)
	{
		Seed(System.Convert.ToUInt32(value));
	}

	public uint functorMethod()
	{
		return NextUInt();
	}

	/// <summary>
	/// The draw is reduced modulo bound: a draw of 17 with bound 5 gives 2, and a bound of 0 throws
	/// DivideByZeroException.
	/// </summary>
	public uint functorMethod(uint bound)
	{
		return NextUInt() % bound;
	}

	public uint NextModuloValue(uint bound)
	{
		return NextUInt() % bound;
	}

	public double ReadDouble()
	{
		return NextDouble();
	}

	public double ReadScaled(double scale)
	{
		return NextDouble() * scale;
	}

	/// <summary>
	/// Same scaling as ReadScaled, but the draw comes from NextDoubleOpen instead of NextDouble.
	/// </summary>
	public double ScaledValue(double scale)
	{
		return NextDoubleOpen() * scale;
	}

	/// <summary>
	/// The bound is converted as in AssignIndex, so a null bound becomes 0 and the modulo throws.
	/// </summary>
	public uint functorMethod<Index>(Index bound)
	{
		return NextUInt() % System.Convert.ToUInt32(bound);
	}

	public uint NextModuloIndexed<Index>(Index bound)
	{
		return NextUInt() % System.Convert.ToUInt32(bound);
	}
}
internal sealed class BlockedQrSolver
{
	//MEMBERS
	private ColumnUpdater columnUpdater;

	private QrBlockDriver qrBlockDriver;

	private GemmKernel gemmKernel;

	private ProblemContext problemContext;

	private BoundaryEnforcer boundaryEnforcer;

	private DiagonalAssembler diagonalAssembler;

	private ErrorReporter errorReporter;

	private BlockSizer blockSizer;

	/// <summary>
	/// 4160 is 65*64: a block with leading dimension 65 and up to 64 columns, which is why
	/// blockSize is capped at 64 and 65 is passed with it. It is instance state, reused by every
	/// call.
	/// </summary>
	private double[] reflectorBlock = new double[4160];
	//CTOR

	public BlockedQrSolver(ColumnUpdater columnUpdater, QrBlockDriver qrBlockDriver, GemmKernel gemmKernel, ProblemContext problemContext, BoundaryEnforcer boundaryEnforcer, DiagonalAssembler diagonalAssembler, ErrorReporter errorReporter, BlockSizer blockSizer)
	{
		this.columnUpdater = columnUpdater;
		this.qrBlockDriver = qrBlockDriver;
		this.gemmKernel = gemmKernel;
		this.problemContext = problemContext;
		this.boundaryEnforcer = boundaryEnforcer;
		this.diagonalAssembler = diagonalAssembler;
		this.errorReporter = errorReporter;
		this.blockSizer = blockSizer;
	}

	//API

	public BlockedQrSolver()
	{
		// Builds its own collaborator graph, separate from any instance built by
		// EigenSystemSolver. The ParameterProvider is created inline for the ReflectorApplier
		// only.
		ConnectivityMap connectivity;
		ErrorReporter errorReporter;
		Context context;
		GemmKernel gemmKernel;
		DiagonalAssembler diagonalAssembler;
		ColumnUpdater columnUpdater = new ColumnUpdater();
		connectivity = new ConnectivityMap();
		errorReporter = new ErrorReporter();
		context = new Context();
		ParameterSet parameterSet;
		AuxiliaryRoutines auxiliary;
		HessenbergKernel hessenbergKernel;
		ReflectorApplier reflectorApplier;
		ConfigReader configReader = new ConfigReader();
		Clock clock = new Clock();
		parameterSet = new ParameterSet();
		auxiliary = new AuxiliaryRoutines();
		ScalingRules scalingRules = new ScalingRules();
		CounterSet counterSet = new CounterSet();
		hessenbergKernel = new HessenbergKernel(connectivity, errorReporter);
		PatchIndex patchIndex = new PatchIndex(errorReporter);
		BlockFactorizer blockFactorizer = new BlockFactorizer(hessenbergKernel, patchIndex, connectivity);
		ColumnMapper columnMapper = new ColumnMapper(context);
		DoubleBufferB doubleBuffer = new DoubleBufferB(context);
		IndexMapper indexMapper = new IndexMapper(context);
		RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, doubleBuffer, indexMapper);
		reflectorApplier = new ReflectorApplier(new ParameterProvider(connectivity, ruleBuilder), configReader, clock, parameterSet);
		QrBlockDriver qrBlockDriver = new QrBlockDriver(blockFactorizer, reflectorApplier, errorReporter);
		gemmKernel = new GemmKernel(connectivity, errorReporter);
		MatrixMultiplier matrixMultiplier = new MatrixMultiplier(connectivity);
		diagonalAssembler = new DiagonalAssembler(connectivity, errorReporter);
		BlockPartitioner blockPartitioner = new BlockPartitioner(connectivity, errorReporter);
		ProblemContext problemContext = new ProblemContext(columnUpdater, auxiliary, gemmKernel, hessenbergKernel, matrixMultiplier, reflectorApplier, parameterSet, diagonalAssembler, blockPartitioner);
		BoundaryEnforcer boundaryEnforcer = new BoundaryEnforcer(connectivity, auxiliary, gemmKernel, diagonalAssembler);
		BlockSizer blockSizer = new BlockSizer(scalingRules, counterSet);
		this.columnUpdater = columnUpdater;
		this.qrBlockDriver = qrBlockDriver;
		this.gemmKernel = gemmKernel;
		this.problemContext = problemContext;
		this.boundaryEnforcer = boundaryEnforcer;
		this.diagonalAssembler = diagonalAssembler;
		this.errorReporter = errorReporter;
		this.blockSizer = blockSizer;
	}

	/// <summary>
	/// Reduces rows and columns iLo..iHi with reflectors in panels, then finishes unblocked,
	/// writing order-1 tau values. A negative info gives the bad argument's position when offsets
	/// are not counted (workLength is eighth).
	/// </summary>
	public void FactorBlocked(int order, int iLo, int iHi, ref double[] matrix, int matrixOffset, int lda, ref double[] tau, int tauOffset, ref double[] work, int workOffset, int workLength, ref int info)
	{
		// Local variables
		int column, blockWidth, blockSize, aBase, step, ldWork, activeCount, workspaceSize, minBlockSize, crossover, workBase;
		bool workspaceQuery = false;
		column = 0;
		blockWidth = 0;
		int tauBase, optimalWork;
		double savedEntry;
		int blockOffset;
		int innerInfo = 0;
		workspaceSize = 0;
		step = 0;
		ldWork = 0;
		optimalWork = 0;
		blockSize = 0;
		minBlockSize = 0;
		activeCount = 0;
		crossover = 0;
		savedEntry = 0d;
		blockOffset = 0;
		// Function Body
		aBase = -1 - lda + matrixOffset;
		tauBase = -1 + tauOffset;
		workBase = -1 + workOffset;
		info = 0;
		// work[1] is written before validation, so a query or an error still leaves
		// order*blockSize there. ComputeSchurVectors reads this value back in its own query.
		blockSize = System.Math.Min(64, blockSizer.GetBlockSize(1, BinderNames.Get(-100406653), BinderNames.Get(-100406518), order, iLo, iHi, -1));
		optimalWork = order * blockSize;
		work[1 + workBase] = optimalWork;
		workspaceQuery = workLength == -1;
		if (order < 0)
		{
			info = -1;
		}
		else if (iLo < 1 || iLo > System.Math.Max(1, order))
		{
			info = -2;
		}
		else if (iHi < System.Math.Min(iLo, order) || iHi > order)
		{
			info = -3;
		}
		else if (lda < System.Math.Max(1, order))
		{
			info = -5;
		}
		else if (workLength < System.Math.Max(1, order) && !workspaceQuery)
		{
			info = -8;
		}
		// Error.
		if (info != 0)
		{
			errorReporter.LogError(BinderNames.Get(-100406653), -info);
			return;
		}
		// Workspace query.
		if (workspaceQuery)
		{
			return;
		}
		// tau entries outside iLo..iHi-1 are zeroed. For example, order 10, iLo 3 and iHi 8 clear
		// tau 1, 2, 8 and 9. Math.Max(1, iHi) keeps the start at 1 when iHi is 0.
		column = 1;
		for (; column <= iLo - 1; column++)
		{
			tau[column + tauBase] = 0d;
		}
		column = System.Math.Max(1, iHi);
		for (; column <= order - 1; column++)
		{
			tau[column + tauBase] = 0d;
		}

		// With one active row or none there is nothing to reduce, so one slot is reported.
		activeCount = iHi - iLo + 1;
		if (activeCount <= 1)
		{
			work[1 + workBase] = 1d;
			return;
		}

		blockSize = System.Math.Min(64, blockSizer.GetBlockSize(1, BinderNames.Get(-100406653), BinderNames.Get(-100406518), order, iLo, iHi, -1));
		minBlockSize = 2;
		workspaceSize = 1;
		// Determine when to cross over from blocked to unblocked code.
		if (blockSize > 1 && blockSize < activeCount)
		{
			// Determine if workspace is large enough for blocked code.
			crossover = System.Math.Max(blockSize, blockSizer.GetBlockSize(3, BinderNames.Get(-100406653), BinderNames.Get(-100406518), order, iLo, iHi, -1));
			// For example, order 200, blockSize 32 and crossover 128 need 6400 slots. With
			// workLength 3000 and a minimum of 2, blockSize becomes 3000/200 = 15. Below 400 slots
			// it becomes 1, which sends all work to the unblocked path.
			if (crossover < activeCount)
			{
				workspaceSize = order * blockSize;
				// Reduce nb while workspace is insufficient.
				if (workLength < workspaceSize)
				{
					minBlockSize = System.Math.Max(2, blockSizer.GetBlockSize(2, BinderNames.Get(-100406653), BinderNames.Get(-100406518), order, iLo, iHi, -1));
					if (workLength >= order * minBlockSize)
					{
						blockSize = workLength / order;
					}
					else
					{
						blockSize = 1;
					}
				}
			}
		}
		ldWork = order;
		// When the block is too small or covers every active column, the blocked loop is skipped
		// and the unblocked kernel starts at iLo.
		if (blockSize < minBlockSize || blockSize >= activeCount)
		{
			column = iLo;
		}
		else
		{
			column = iLo;
			// Panels stop once fewer than crossover+1 columns remain. With the numbers above (iLo
			// 1, iHi 200, blockSize 15, crossover 128), panels start at columns 1, 16, 31, 46 and
			// 61, and the unblocked kernel takes over at 76.
			while (blockSize >= 0 ? column <= iHi - 1 - crossover : column >= iHi - 1 - crossover)
			{
				blockWidth = System.Math.Min(blockSize, iHi - column);
				// Reduces blockWidth columns from column. Its triangular factor goes to
				// reflectorBlock and a companion block goes to work (ldWork = order rows), and the
				// calls below consume both.
				problemContext.ReducePanel(iHi, column, blockWidth, ref matrix, 1 + column * lda + aBase, lda, ref tau, column + tauBase, ref reflectorBlock, blockOffset, 65, ref work, workOffset, ldWork);
				// The entry at A(column+blockWidth, column+blockWidth-1) is set to 1 only for the
				// Gemm, which reads the panel from that row as an explicit unit leading element.
				// The saved value is restored right after.
				savedEntry = matrix[column + blockWidth + (column + blockWidth - 1) * lda + aBase];
				matrix[column + blockWidth + (column + blockWidth - 1) * lda + aBase] = 1d;
				// With alpha -1, updates rows 1..iHi of columns column+blockWidth..iHi, using work
				// and the panel with inner dimension blockWidth.
				gemmKernel.Multiply(BinderNames.Get(-100406294), BinderNames.Get(-100406701), iHi, iHi - column - blockWidth + 1, blockWidth, -1d, work, workOffset, ldWork, matrix, column + blockWidth + column * lda + aBase, lda, 1d, ref matrix, 1 + (column + blockWidth) * lda + aBase, lda);
				matrix[column + blockWidth + (column + blockWidth - 1) * lda + aBase] = savedEntry;
				// Combines the first column rows of work with the (blockWidth-1) triangle at
				// A(column+1, column). Each resulting work column is then subtracted from rows
				// 1..column of matrix column column+step+1.
				diagonalAssembler.MultiplyTriangular(BinderNames.Get(-100406620), BinderNames.Get(-100406750), BinderNames.Get(-100406701), BinderNames.Get(-100406738), column, blockWidth - 1, 1d, matrix, column + 1 + column * lda + aBase, lda, ref work, workOffset, ldWork);
				step = 0;
				for (; step <= blockWidth - 2; step++)
				{
					columnUpdater.AddScaledVector(column, -1d, work, ldWork * step + 1 + workBase, 1, ref matrix, 1 + (column + step + 1) * lda + aBase, 1);
				}
				// Applies the panel's reflectors with reflectorBlock to rows column+1..iHi and
				// columns column+blockWidth..order, using work as scratch.
				boundaryEnforcer.ApplyBlockReflector(BinderNames.Get(-100406731), BinderNames.Get(-100406701), BinderNames.Get(-100406569), BinderNames.Get(-100406591), iHi - column, order - column - blockWidth + 1, blockWidth, matrix, column + 1 + column * lda + aBase, lda, reflectorBlock, blockOffset, 65, ref matrix, column + 1 + (column + blockWidth) * lda + aBase, lda, ref work, workOffset, ldWork);
				column += blockSize;
			}
		}
		// Finishes from where the blocked loop stopped (or from iLo) up to iHi. innerInfo is not
		// checked.
		qrBlockDriver.ReduceUnblocked(order, column, iHi, ref matrix, matrixOffset, lda, ref tau, tauOffset, ref work, workOffset, ref innerInfo);
		// Reports workspaceSize, which is 1 unless the blocked path sized it. In that case it is
		// order*blockSize from before any reduction for a short workspace, for example 6400 even
		// after blockSize dropped to 15.
		work[1 + workBase] = workspaceSize;
	}
}
