/*
 * Performs column-pivoted Householder QR on rows offset+1 to rowCount of a column-major matrix,
 * one column per step. Each step moves the column with the largest partial norm into place and
 * records the swap in pivots. It then builds a reflector with ReflectorApplier and applies it to
 * the trailing columns through BlockFactorizer. Finally it downdates the remaining columns'
 * partial norms, recomputing a norm with Clock when the cheap update has lost too much.
 * partialNorms and exactNorms are read and updated in place.
 */
using System;
using System.Linq;

using integer = System.Int32;
using doublereal = System.Double;
using devDept.Meshing;

sealed internal class PivotedQrFactorizer
{
	private BlockFactorizer blockFactorizer;
	private ReflectorApplier reflectorApplier;
	private IntSequencer sequencer;
	private PivotSelector pivotSelector;
	private ParameterProvider parameterProvider;
	private Clock clock;
	public PivotedQrFactorizer(BlockFactorizer factorizer, ReflectorApplier applier, IntSequencer intSequencer, PivotSelector selector, ParameterProvider provider, Clock normClock)
	{
		blockFactorizer = factorizer;
		reflectorApplier = applier;
		sequencer = intSequencer;
		pivotSelector = selector;
		parameterProvider = provider;
		clock = normClock;
	}
	/// <summary>
	/// Builds the whole dependency graph itself, so each instance owns separate collaborators.
	/// </summary>
	public PivotedQrFactorizer()
	{
		ConnectivityMap connectivityMap = new ConnectivityMap();
		ErrorReporter errorReporter = new ErrorReporter();
		Context context = new Context();
		Clock normClock;
		ParameterProvider provider;
		ConfigReader configReader = new ConfigReader();
		normClock = new Clock();
		ParameterSet parameterSet = new ParameterSet();
		IntSequencer intSequencer = new IntSequencer();
		PivotSelector selector = new PivotSelector();
		HessenbergKernel hessenbergKernel = new HessenbergKernel(connectivityMap, errorReporter);
		PatchIndex patchIndex = new PatchIndex(errorReporter);
		BlockFactorizer factorizer = new BlockFactorizer(hessenbergKernel, patchIndex, connectivityMap);
		ColumnMapper columnMapper = new ColumnMapper(context);
		DoubleBufferB doubleBuffer = new DoubleBufferB(context);
		IndexMapper indexMapper = new IndexMapper(context);
		RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, doubleBuffer, indexMapper);
		provider = new ParameterProvider(connectivityMap, ruleBuilder);
		ReflectorApplier applier = new ReflectorApplier(provider, configReader, normClock, parameterSet);
		blockFactorizer = factorizer;
		reflectorApplier = applier;
		sequencer = intSequencer;
		pivotSelector = selector;
		parameterProvider = provider;
		clock = normClock;
	}
	public void UpdatePivotedColumns(integer rowCount, integer columnCount, integer offset, ref doublereal[] matrix, integer matrixOffset, integer leadingDim, ref integer[] pivots, integer pivotsOffset, ref doublereal[] tau, integer tauOffset, ref doublereal[] partialNorms, integer partialNormsOffset, ref doublereal[] exactNorms, integer exactNormsOffset, ref doublereal[] work, integer workOffset)
	{
		integer column = 0, other, row, matrixBase, partialBase, pivot;
		doublereal ratio;
		integer exactBase, pivotsBase, tauBase;
		integer saved = 0;
		other = 0;
		integer steps = 0;
		row = 0;
		pivot = 0;
		doublereal diagonal = 0.0;
		ratio = 0.0;
		doublereal tolerance = 0.0;
		matrixBase = -1 - leadingDim + matrixOffset;
		pivotsBase = -1 + pivotsOffset;
		tauBase = -1 + tauOffset;
		partialBase = -1 + partialNormsOffset;
		exactBase = -1 + exactNormsOffset;
		integer workBase = -1 + workOffset;
		// The steps stop at whichever runs out first, the remaining rows or the columns.
		steps = Math.Min(rowCount - offset, columnCount);
		// Threshold for judging when a downdated norm has lost too much accuracy; it is the square
		// root of a value from parameterProvider.
		tolerance = Math.Sqrt(parameterProvider.GetParameter(BinderNames.itd(-100406422)));
		column = 1;
		for (; column <= steps; column++)
		{
			row = offset + column;
			// The search starts at column, so adding column-1 turns the returned position into a
			// column number.
			pivot = column - 1 + pivotSelector.IndexOfMaxAbs(columnCount - column + 1, partialNorms, column + partialBase, 1);
			if (pivot != column)
			{
				sequencer.SwapVectors(rowCount, ref matrix, 1 + pivot * leadingDim + matrixBase, 1, ref matrix, 1 + column * leadingDim + matrixBase, 1);
				saved = pivots[pivot + pivotsBase];
				pivots[pivot + pivotsBase] = pivots[column + pivotsBase];
				pivots[column + pivotsBase] = saved;
				// Only the pivot slot needs the displaced column's norms; the slot at column is
				// never read again because later updates start at column+1.
				partialNorms[pivot + partialBase] = partialNorms[column + partialBase];
				exactNorms[pivot + exactBase] = exactNorms[column + exactBase];
			}
			if (row < rowCount)
			{
				reflectorApplier.GenerateReflector(rowCount - row + 1, ref matrix[row + column * leadingDim + matrixBase], ref matrix, row + 1 + column * leadingDim + matrixBase, 1, ref tau[column + tauBase]);
			}
			else
			{
				// On the last row the reflector has length 1.
				reflectorApplier.GenerateReflector(1, ref matrix[rowCount + column * leadingDim + matrixBase], ref matrix, rowCount + column * leadingDim + matrixBase, 1, ref tau[column + tauBase]);
			}
			if (column < columnCount)
			{
				diagonal = matrix[row + column * leadingDim + matrixBase];
				// The diagonal is set to 1 while the reflector is applied, so the stored vector
				// reads with a unit head; the diagonal is restored afterwards.
				matrix[row + column * leadingDim + matrixBase] = 1.0;
				blockFactorizer.ApplyReflector(BinderNames.itd(-100406731), rowCount - row + 1, columnCount - column, matrix, row + column * leadingDim + matrixBase, 1, tau[column + tauBase], ref matrix, row + (column + 1) * leadingDim + matrixBase, leadingDim, ref work, 1 + workBase);
				matrix[row + column * leadingDim + matrixBase] = diagonal;
			}
			other = column + 1;
			for (; other <= columnCount; other++)
			{
				// Columns whose norm is already zero are skipped, which also avoids dividing by
				// zero.
				if (partialNorms[other + partialBase] != 0.0)
				{
					// ratio is the squared share of the norm left after removing this row's entry:
					// norm 5 and entry 3 give 1 - 0.36 = 0.64, and the norm becomes 5*0.8 = 4.
					ratio = 1.0 - Math.Pow(Math.Abs(matrix[row + other * leadingDim + matrixBase]) / partialNorms[other + partialBase], 2.0);
					ratio = Math.Max(ratio, 0.0);
					// When the drop relative to the reference norm is at or below tolerance, the
					// norm is recomputed from row+1 onward and becomes the new reference. With no
					// rows left, both norms become zero.
					if (ratio * Math.Pow(partialNorms[other + partialBase] / exactNorms[other + exactBase], 2.0) <= tolerance)
					{
						if (row < rowCount)
						{
							partialNorms[other + partialBase] = clock.EuclideanNorm(rowCount - row, matrix, row + 1 + other * leadingDim + matrixBase, 1);
							exactNorms[other + exactBase] = partialNorms[other + partialBase];
						}
						else
						{
							partialNorms[other + partialBase] = 0.0;
							exactNorms[other + exactBase] = 0.0;
						}
					}
					else
					{
						partialNorms[other + partialBase] *= Math.Sqrt(ratio);
					}
				}
			}
		}
	}
}
