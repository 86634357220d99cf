/*
 * Applies the reflectors held in matrix and tau to target, from the left or right, in blocks when
 * work allows. ProcessMatrixBlock checks its arguments, reports the first bad one through
 * ErrorReporter and answers workspace-size queries. It then either hands the whole job to
 * ProductDriver or loops over reflector blocks, building each block in workspace with
 * PackedCholesky and applying it with BlockWriter. Matrices are column-major, with 1-based indices
 * mapped through offsets.
 */
using System;

internal sealed class SolverFacade
{
	private ConnectivityMap connectivityMap;

	private BlockSizer blockSizer;

	private BlockWriter blockWriter;

	private PackedCholesky packedCholesky;

	private ProductDriver productDriver;

	private ErrorReporter errorReporter;

	/// <summary>
	/// Scratch of 65 by 64 entries (4160): leading dimension 65 is passed to both block calls, and
	/// blockSize is capped at 64.
	/// </summary>
	private double[] workspace = new double[4160];

	public SolverFacade(ConnectivityMap map, BlockSizer sizer, BlockWriter writer, PackedCholesky cholesky, ProductDriver driver, ErrorReporter reporter)
	{
		connectivityMap = map;
		blockSizer = sizer;
		blockWriter = writer;
		packedCholesky = cholesky;
		productDriver = driver;
		errorReporter = reporter;
	}

	/// <summary>
	/// Builds the whole component graph itself; one ConnectivityMap and one ErrorReporter are
	/// shared by every component that takes them.
	/// </summary>
	public SolverFacade()
	{
		ConnectivityMap map = new ConnectivityMap();
		ScalingRules rules = new ScalingRules();
		ErrorReporter reporter;
		AuxiliaryRoutines auxiliary;
		HessenbergKernel hessenberg;
		CounterSet counters = new CounterSet();
		auxiliary = new AuxiliaryRoutines();
		reporter = new ErrorReporter();
		ColumnUpdater updater = new ColumnUpdater();
		BlockSizer sizer = new BlockSizer(rules, counters);
		GemmKernel gemm = new GemmKernel(map, reporter);
		DiagonalAssembler diagonal = new DiagonalAssembler(map, reporter);
		BlockWriter writer = new BlockWriter(map, auxiliary, gemm, diagonal, reporter);
		hessenberg = new HessenbergKernel(map, reporter);
		BlockPartitioner partitioner = new BlockPartitioner(map, reporter);
		PackedCholesky cholesky = new PackedCholesky(hessenberg, partitioner, reporter, map);
		PatchIndex patchIndex = new PatchIndex(reporter);
		BlockKernel blockKernel = new BlockKernel(updater, auxiliary, hessenberg, patchIndex, map);
		ProductDriver driver = new ProductDriver(map, blockKernel, reporter);
		connectivityMap = map;
		blockSizer = sizer;
		blockWriter = writer;
		packedCholesky = cholesky;
		productDriver = driver;
		errorReporter = reporter;
	}

	public void ProcessMatrixBlock(string side, string trans, int rowCount, int columnCount, int reflectorCount, int trailingCount, double[] matrix, int matrixOffset, int matrixLeading, double[] tau, int tauOffset, ref double[] target, int targetOffset, int targetLeading, ref double[] work, int workOffset, int workLength, ref int info)
	{
		int blockStart, blockSize;
		bool left = false;
		int workColumns;
		bool notran;
		int loopEnd, step, offsetColumn, optimalWork;
		bool queryOnly = false;
		notran = false;
		int loopStart, currentBlock, targetRow, requiredWork, targetColumn, workLeading, rowsToApply, minimumBlock, columnsToApply, reflectorLimit, workBase, scratchOffset, matrixBase;
		string transT = new string(' ', 1);
		blockStart = 0;
		loopStart = 0;
		loopEnd = 0;
		step = 0;
		currentBlock = 0;
		targetRow = 0;
		int tauBase, targetBase;
		int innerInfo = 0;
		requiredWork = 0;
		offsetColumn = 0;
		targetColumn = 0;
		workLeading = 0;
		optimalWork = 0;
		rowsToApply = 0;
		blockSize = 0;
		minimumBlock = 0;
		columnsToApply = 0;
		reflectorLimit = 0;
		workColumns = 0;
		scratchOffset = 0;
		// Element (i,j) sits at i + j*matrixLeading + matrixBase, so with offset 0 and leading 10,
		// (1,1) maps to index 0. Target uses the same scheme, and tau and work are 1-based
		// vectors.
		matrixBase = -1 - matrixLeading + matrixOffset;
		tauBase = -1 + tauOffset;
		targetBase = -1 - targetLeading + targetOffset;
		workBase = -1 + workOffset;
		side = side.Substring(0, 1);
		trans = trans.Substring(0, 1);
		info = 0;
		left = connectivityMap.Matches(side, BinderNames.itd(-100406465));
		notran = connectivityMap.Matches(trans, BinderNames.itd(-100406489));
		queryOnly = workLength == -1;
		if (left)
		{
			reflectorLimit = rowCount;
			workColumns = System.Math.Max(1, columnCount);
		}
		else
		{
			reflectorLimit = columnCount;
			workColumns = System.Math.Max(1, rowCount);
		}
		// Only the first failing check sets info: -1 side, -2 trans, -3 rowCount, -4 columnCount,
		// -5 reflectorCount outside 0..reflectorLimit, -6 trailingCount, -8 and -11 leading
		// dimensions.
		if (!left && !connectivityMap.Matches(side, BinderNames.itd(-100406364)))
		{
			info = -1;
		}
		else
		{
			if (!notran && !connectivityMap.Matches(trans, BinderNames.itd(-100406757)))
			{
				info = -2;
			}
			else
			{
				if (rowCount < 0)
				{
					info = -3;
				}
				else
				{
					if (columnCount < 0)
					{
						info = -4;
					}
					else
					{
						if (reflectorCount < 0 || reflectorCount > reflectorLimit)
						{
							info = -5;
						}
						else
						{
							if (trailingCount < 0 || (left && trailingCount > rowCount || !left && trailingCount > columnCount))
							{
								info = -6;
							}
							else
							{
								if (matrixLeading < System.Math.Max(1, reflectorCount))
								{
									info = -8;
								}
								else
								{
									if (targetLeading < System.Math.Max(1, rowCount))
									{
										info = -11;
									}
								}
							}
						}
					}
				}
			}
		}
		if (info == 0)
		{
			if (rowCount == 0 || columnCount == 0)
			{
				optimalWork = 1;
			}
			else
			{
				// The block size from BlockSizer is capped at 64 to fit workspace. Work's first
				// entry gets workColumns times that size even if the size check below fails, and a
				// workLength of -1 skips that check.
				blockSize = System.Math.Min(64, blockSizer.GetBlockSize(1, BinderNames.itd(-100406900), side + trans, rowCount, columnCount, reflectorCount, -1));
				optimalWork = workColumns * blockSize;
			}
			work[1 + workBase] = optimalWork;
			if (workLength < System.Math.Max(1, workColumns) && !queryOnly)
			{
				info = -13;
			}
		}
		if (info != 0)
		{
			errorReporter.LogError(BinderNames.itd(-100406203), -info);
			return;
		}
		if (queryOnly)
		{
			return;
		}
		if (rowCount == 0 || columnCount == 0)
		{
			work[1 + workBase] = 1d;
			return;
		}
		minimumBlock = 2;
		workLeading = workColumns;
		// When work is too short for a full block, blockSize drops to the number of
		// workColumns-long columns that fit, so workLength 1000 and workColumns 100 give 10. A
		// minimum block size of at least 2 is then fetched.
		if (blockSize > 1 && blockSize < reflectorCount)
		{
			requiredWork = workColumns * blockSize;
			if (workLength < requiredWork)
			{
				blockSize = workLength / workLeading;
				minimumBlock = System.Math.Max(2, blockSizer.GetBlockSize(2, BinderNames.itd(-100406900), side + trans, rowCount, columnCount, reflectorCount, -1));
			}
		}
		else
		{
			requiredWork = workColumns;
		}
		// A block below the minimum, or one covering all reflectors, goes to the unblocked
		// ProductDriver path.
		if (blockSize < minimumBlock || blockSize >= reflectorCount)
		{
			productDriver.ValidateAndDispatch(side, trans, rowCount, columnCount, reflectorCount, trailingCount, matrix, matrixOffset, matrixLeading, tau, tauOffset, ref target, targetOffset, targetLeading, ref work, workOffset, ref innerInfo);
		}
		else
		{
			// Forward order when exactly one of left and notran is set. Otherwise the loop runs
			// backward from the last block's start, so 10 reflectors in blocks of 4 start at 9, 5,
			// 1.
			if (left && !notran || !left & notran)
			{
				loopStart = 1;
				loopEnd = reflectorCount;
				step = blockSize;
			}
			else
			{
				loopStart = (reflectorCount - 1) / blockSize * blockSize + 1;
				loopEnd = 1;
				step = -blockSize;
			}
			if (left)
			{
				columnsToApply = columnCount;
				targetColumn = 1;
				offsetColumn = rowCount - trailingCount + 1;
			}
			else
			{
				rowsToApply = rowCount;
				targetRow = 1;
				offsetColumn = columnCount - trailingCount + 1;
			}
			// transT is set to the other of the two trans codes the checks accept.
			if (notran)
			{
				IntegerMath.AssignFixedLength(ref transT, BinderNames.itd(-100406757));
			}
			else
			{
				IntegerMath.AssignFixedLength(ref transT, BinderNames.itd(-100406489));
			}
			blockStart = loopStart;
			while (step >= 0 ? blockStart <= loopEnd : blockStart >= loopEnd)
			{
				// The last block may be shorter: with 10 reflectors and blockSize 4, the block at
				// 9 has 2.
				currentBlock = System.Math.Min(blockSize, reflectorCount - blockStart + 1);
				// Builds the block in workspace from the matrix columns starting at (blockStart,
				// offsetColumn). ApplyBlockReflector then reads it at the same offset and leading
				// dimension 65, updating target only from row or column blockStart on.
				packedCholesky.FactorizePacked(BinderNames.itd(-100407284), BinderNames.itd(-100406994), trailingCount, currentBlock, matrix, blockStart + offsetColumn * matrixLeading + matrixBase, matrixLeading, tau, blockStart + tauBase, ref workspace, scratchOffset, 65);
				if (left)
				{
					rowsToApply = rowCount - blockStart + 1;
					targetRow = blockStart;
				}
				else
				{
					columnsToApply = columnCount - blockStart + 1;
					targetColumn = blockStart;
				}
				blockWriter.ApplyBlockReflector(side, transT, BinderNames.itd(-100407284), BinderNames.itd(-100406994), rowsToApply, columnsToApply, currentBlock, trailingCount, matrix, blockStart + offsetColumn * matrixLeading + matrixBase, matrixLeading, workspace, scratchOffset, 65, ref target, targetRow + targetColumn * targetLeading + targetBase, targetLeading, ref work, workOffset, workLeading);
				blockStart += step;
			}
		}
		// Stores the optimal size again, since work is passed by reference to the calls above.
		work[1 + workBase] = optimalWork;
	}
}
