/*
 * Dense numerical kernels, an element-quality weight and a small scale tracker, mostly written in
 * column-major, 1-based style: each array index has an offset-derived base subtracted so loops can
 * count from 1. The solver routines first check their arguments, report a positive code through
 * ErrorReporter and return early, then return at once on empty sizes. ConstrainedSolver and
 * TriangularBlockSolver each carve one caller-supplied work array into consecutive segments and
 * pass segment starts to helper objects. Those helpers share the instances wired in the
 * parameterless constructors, so a default-built solver uses one ErrorReporter and one Context for
 * all of its parts.
 */
using System;
using System.Collections.Generic;
using devDept.Meshing;

/// <summary>
/// Holds a set of uint indices for membership tests; adding an index twice keeps one copy, and
/// ClearIndices empties it so the object can be reused.
/// </summary>
internal sealed class TraversalContext {
    private HashSet<uint> indices = new HashSet<uint>();

    public TraversalContext() {
    }

    public void ClearIndices() {
        indices.Clear();
    }

    public void AddIndex(uint index) {
        indices.Add(index);
    }

    public bool ContainsIndex(uint index) {
        return indices.Contains(index);
    }
}

/// <summary>
/// Performs a general rank-one update on a column-major matrix, using the error reporter given at
/// construction or one of its own.
/// </summary>
internal sealed class PatchIndex {
    private ErrorReporter errorReporter;

    public PatchIndex(ErrorReporter reporter) {
        errorReporter = reporter;
    }

    public PatchIndex() {
        var reporter = new ErrorReporter();
        errorReporter = reporter;
    }

    /// <summary>
    /// Adds alpha * x[row] * y[col] to matrix element (row, col) for a rows × cols block with
    /// leading dimension lda; x is read at stride incX and y at stride incY. On bad arguments the
    /// matrix is left untouched.
    /// </summary>
    public void MultiplyBanded(int rows, int cols, double alpha, double[] x, int xOffset, int incX, double[] y, int yOffset, int incY, ref double[] matrix, int matrixOffset, int lda) {
        int row, col, yIndex, info;
        double temp = 0d;
        int xIndex = 0;
        int colStart;
        int xStart = 0;
        int xBase = -1 + xOffset;
        int yBase = -1 + yOffset;
        // Subtracting lda as well lets col * lda reach column col's start. With offset 0 and lda
        // 4, element (2,3) is 2 + 12 - 1 - 4 = 9 = (3-1)*4 + (2-1).
        int matrixBase = -1 - lda + matrixOffset;
        // Codes are positive here, unlike the negative info the solvers below return; checks run
        // in order, so only the first failing argument is reported.
        info = 0;
        if (rows < 0) {
            info = 1;
        } else if (cols < 0) {
            info = 2;
        } else if (incX == 0) {
            info = 5;
        } else if (incY == 0) {
            info = 7;
        } else if (lda < Math.Max(1, rows)) {
            info = 9;
        }
        if (info != 0) {
            errorReporter.LogError(BinderNames.itd(-100407274), info);
            return;
        }
        // A zero alpha can add nothing, so the matrix is left exactly as given.
        if (rows == 0 || cols == 0 || alpha == 0d) {
            return;
        }
        // A negative stride walks y from its far end: with cols 3 and incY -2, yIndex starts at 5
        // and visits 5, 3, 1.
        if (incY > 0) {
            yIndex = 1;
        } else {
            yIndex = 1 - (cols - 1) * incY;
        }
        // The unit-stride case reads x[row] directly instead of keeping a separate running index.
        if (incX == 1) {
            for (col = 1; col <= cols; col++) {
                // A zero y entry skips the whole column, so x values in that column are never read
                // or multiplied.
                if (y[yIndex + yBase] != 0d) {
                    temp = alpha * y[yIndex + yBase];
                    colStart = col * lda + matrixBase;
                    for (row = 1; row <= rows; row++) {
                        matrix[row + colStart] += x[row + xBase] * temp;
                    }
                }
                yIndex += incY;
            }
            return;
        }
        // Same far-end start rule as for y, applied to x with rows entries.
        if (incX > 0) {
            xStart = 1;
        } else {
            xStart = 1 - (rows - 1) * incX;
        }
        for (col = 1; col <= cols; col++) {
            if (y[yIndex + yBase] != 0d) {
                temp = alpha * y[yIndex + yBase];
                xIndex = xStart;
                colStart = col * lda + matrixBase;
                for (row = 1; row <= rows; row++) {
                    matrix[row + colStart] += x[xIndex + xBase] * temp;
                    xIndex += incX;
                }
            }
            yIndex += incY;
        }
    }
}

/// <summary>
/// Scales a coefficient vector and two bounds by their largest magnitude, hands them to
/// StepEvaluator.MergeAndDeflate and then ResultWriter2.SolveMergedProblem, undoes the scaling and
/// merges the index list. The two stages talk only through segments of work and intWork and the
/// rank value.
/// </summary>
internal sealed class ConstrainedSolver {
    private ResultWriter resultWriter;

    private Scaler scaler;

    private StepEvaluator stepEvaluator;

    private ResultWriter2 resultWriter2;

    private ErrorReporter errorReporter;

    public ConstrainedSolver(ResultWriter writer, Scaler scalerInstance, StepEvaluator evaluator, ResultWriter2 writer2, ErrorReporter reporter) {
        resultWriter = writer;
        scaler = scalerInstance;
        stepEvaluator = evaluator;
        resultWriter2 = writer2;
        errorReporter = reporter;
    }

    /// <summary>
    /// Builds the full dependency graph itself; one ConnectivityMap, Context and ErrorReporter are
    /// shared by every component created here.
    /// </summary>
    public ConstrainedSolver() {
        var writer = new ResultWriter();
        var connectivity = new ConnectivityMap();
        var context = new Context();
        var reporter = new ErrorReporter();
        var config = new ConfigReader();
        var routines = new AuxiliaryRoutines();
        var counter = new BlockCounter();
        var clock = new Clock();
        var accumulator = new Accumulator();
        var columnMapper = new ColumnMapper(context);
        var buffer = new DoubleBufferB(context);
        var indexMapper = new IndexMapper(context);
        var rules = new RuleBuilder(context, columnMapper, buffer, indexMapper);
        var parameters = new ParameterProvider(connectivity, rules);
        var scalerInstance = new Scaler(connectivity, parameters, reporter);
        var multiplier = new MatrixMultiplier(connectivity);
        var aggregator = new Aggregator(connectivity);
        var evaluator = new StepEvaluator(parameters, config, routines, multiplier, writer, aggregator, counter, reporter);
        var gemm = new GemmKernel(connectivity, reporter);
        var evaluator2 = new Evaluator2(new PipelineAdapter(parameters), accumulator, parameters);
        var writer2 = new ResultWriter2(context, clock, routines, gemm, multiplier, scalerInstance, evaluator2, reporter);
        resultWriter = writer;
        scaler = scalerInstance;
        stepEvaluator = evaluator;
        resultWriter2 = writer2;
        errorReporter = reporter;
    }

    /// <summary>
    /// Requires lowerCount ≥ 1, upperCount ≥ 1 and mode 0 or 1; failures set info to -1, -2 or -3
    /// and log its positive value. coeffs holds size = lowerCount + upperCount + 1 entries.
    /// </summary>
    public void SolveConstrained(int lowerCount, int upperCount, int mode, ref double[] coeffs, int coeffsOffset, ref double lower, ref double upper, ref double[] first, int firstOffset, int firstStride, ref double[] second, int secondOffset, int secondStride, ref int[] indices, int indicesOffset, ref int[] intWork, int intWorkOffset, ref double[] work, int workOffset, ref int info) {
        int coeffBase = -1 + coeffsOffset;
        int intBase = -1 + intWorkOffset;
        int workBase = -1 + workOffset;
        info = 0;
        if (lowerCount < 1) {
            info = -1;
        } else if (upperCount < 1) {
            info = -2;
        } else if (mode < 0 || mode > 1) {
            info = -3;
        }
        if (info != 0) {
            errorReporter.LogError(BinderNames.itd(-100405985), -info);
            return;
        }
        int size = lowerCount + upperCount + 1;
        int extendedSize = size + mode;
        int leadingRows = size;
        int leadingExtended = extendedSize;
        // Work layout: w1 holds extendedSize values, w2 size values, w3 a size × size block, w4 an
        // extendedSize × extendedSize block, and w5 the rest. With counts 2 and 3 and mode 1, size
        // 6 and extendedSize 7 give starts 1, 8, 14, 50, 99; intWork starts are 1, 7, 13, 19.
        int w1 = 1;
        int w2 = w1 + extendedSize;
        int w3 = w2 + size;
        int w4 = w3 + leadingRows * size;
        int w5 = w4 + leadingExtended * extendedSize;
        int iw1 = 1;
        int iw2 = iw1 + size;
        int iw3 = iw2 + size;
        int iw4 = iw3 + size;
        double scale = Math.Max(Math.Abs(lower), Math.Abs(upper));
        // Entry lowerCount+1 is overwritten with zero before the maximum is taken, so its incoming
        // value never affects scale.
        coeffs[lowerCount + 1 + coeffBase] = 0d;
        for (int k = 1; k <= size; k++) {
            if (Math.Abs(coeffs[k + coeffBase]) > scale) {
                scale = Math.Abs(coeffs[k + coeffBase]);
            }
        }
        // lower and upper are divided by the same scale next, so everything MergeAndDeflate
        // receives shares one scale; the later call passes the two factors in reverse order.
        scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, scale, 1d, size, 1, ref coeffs, coeffsOffset, size, ref info);
        lower = lower / scale;
        upper = upper / scale;
        // rank is set by MergeAndDeflate and passed to SolveMergedProblem twice, once as rank and
        // once through rankCopy.
        int rank = 0;
        stepEvaluator.MergeAndDeflate(lowerCount, upperCount, mode, ref rank, ref coeffs, coeffsOffset, ref work, w1 + workBase, lower, upper, ref first, firstOffset, firstStride, ref second, secondOffset, secondStride, ref work, w2 + workBase, ref work, w3 + workBase, leadingRows, ref work, w4 + workBase, leadingExtended, ref intWork, iw4 + intBase, ref intWork, iw1 + intBase, ref intWork, iw2 + intBase, ref indices, indicesOffset, ref intWork, iw3 + intBase, ref info);
        int rankCopy = rank;
        // Reads the same segments MergeAndDeflate filled (w1–w4, iw2, iw3) and also uses w5, so
        // the two calls must run in this order on the same work arrays.
        resultWriter2.SolveMergedProblem(lowerCount, upperCount, mode, rank, ref coeffs, coeffsOffset, ref work, w5 + workBase, rankCopy, ref work, w2 + workBase, ref first, firstOffset, firstStride, work, w3 + workBase, leadingRows, ref second, secondOffset, secondStride, ref work, w4 + workBase, leadingExtended, intWork, iw2 + intBase, intWork, iw3 + intBase, ref work, w1 + workBase, ref info);
        // If the solve reports a problem, coeffs stay in scaled form and indices are not merged.
        if (info != 0) {
            return;
        }
        scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, 1d, scale, size, 1, ref coeffs, coeffsOffset, size, ref info);
        // The first rank entries and the remaining size - rank entries are merged, the first read
        // forward (stride 1) and the second backward (stride -1).
        int leadingCount = rank;
        int trailingCount = size - rank;
        resultWriter.MergeIndices(leadingCount, trailingCount, coeffs, coeffsOffset, 1, -1, ref indices, indicesOffset);
    }
}

/// <summary>
/// Takes a routine name and an error code from the argument checks above; its body changes only its
/// local copy of the name.
/// </summary>
internal sealed class ErrorReporter {
    public ErrorReporter() {
    }

    public void LogError(string routine, int code) {
        // Keeps at most the first six characters of the routine name; a shorter name stays whole.
        routine = routine.Substring(0, Math.Min(6, routine.Length));
    }
}

/// <summary>
/// Rates tetrahedral elements by dividing a face-quality measure by a reference amount derived from
/// element size and the reference dimension.
/// </summary>
internal sealed class ElementList<T0> where T0 : new() {
    private uint referenceDim = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);

    private TetrahedronElement<T0> element = new TetrahedronElement<T0>();

    public ElementList() {
    }

    /// <summary>
    /// Raises size to the power of referenceDim (squared for 2, cubed for 3, unchanged otherwise)
    /// and multiplies by GetVolumeFromEdge(1). With dimension 3 and size 2, the result is 8 times
    /// that unit value.
    /// </summary>
    public double ComputeScale(MutableScalar size) {
        double unitVolume = TetrahedronElement<T0>.GetVolumeFromEdge(1d);
        double result = (double)size;
        if (referenceDim == 2) {
            result *= result;
        }
        if (referenceDim == 3) {
            result = result * result * result;
        }
        result *= unitVolume;
        return result;
    }

    /// <summary>
    /// Averages sizes over element index through Domain.ComputeAverage, then converts the average
    /// with ComputeScale.
    /// </summary>
    public double ComputeWeight<T>(ResizableVector<T> sizes, uint index, dense2D<T0> nodes) where T : new() {
        var size = new MutableScalar();
        Domain.ComputeAverage<T, T0>(sizes, new TetrahedronElement<T0>(index, nodes), size);
        return ComputeScale(size);
    }

    /// <summary>
    /// Returns 0 whenever the weight is not positive, so a zero average size gives 0 instead of
    /// dividing; quality 0.6 over weight 0.3 gives 2.
    /// </summary>
    public double WeightedRatio<T>(dense2D<T> points, ResizableVector<T> sizes, uint index, dense2D<T0> nodes) where T : new() {
        double quality = TetrahedronElement<T0>.ComputeFaceQuality<T>(points, index, nodes);
        double weight = ComputeWeight<T>(sizes, index, nodes);
        double ratio = 0d;
        if (weight > 0d) {
            ratio = quality / weight;
        }
        return ratio;
    }

    /// <summary>
    /// Same ratio as WeightedRatio, but takes an already known size and skips the averaging step.
    /// </summary>
    public double ScaledRatio<T>(dense2D<T> points, MutableScalar size, uint index, dense2D<T0> nodes) where T : new() {
        double quality = TetrahedronElement<T0>.ComputeFaceQuality<T>(points, index, nodes);
        double weight = ComputeScale(size);
        double ratio = 0d;
        if (weight > 0d) {
            ratio = quality / weight;
        }
        return ratio;
    }

    /// <summary>
    /// Returns the face quality alone, with no size weighting.
    /// </summary>
    public double AccumulateWeighted<T>(dense2D<T> points, uint index, dense2D<T0> nodes) where T : new() {
        return TetrahedronElement<T0>.ComputeFaceQuality<T>(points, index, nodes);
    }
}

/// <summary>
/// Tracks a base scale, a current scale and a virtual scale that can move away from the current one
/// and be reset back to it.
/// </summary>
internal sealed class ResettableScale {
    public float BaseScale;

    public float CurrentScale;

    public float VirtualScale;

    public ResettableScale() {
        SetScales(0f, 0f);
    }

    public ResettableScale(float baseScale = 0f, float current = 0f) {
        SetScales(baseScale, current);
    }

    public void SetScales(float baseScale, float current) {
        BaseScale = baseScale;
        // Both setters keep VirtualScale equal to CurrentScale, so a reset or re-set discards any
        // virtual change.
        CurrentScale = VirtualScale = current;
    }

    public void ResetScales() {
        SetScales(0f, 0f);
    }

    public double CurrentRatio(bool normalize = true) {
        return Ratio(CurrentScale, normalize);
    }

    public double virtual_val(bool normalize = true) {
        return Ratio(VirtualScale, normalize);
    }

    /// <summary>
    /// Copies current into virtual; BaseScale is untouched.
    /// </summary>
    public void virtual_reset() {
        VirtualScale = CurrentScale;
    }

    /// <summary>
    /// With normalize set and value above the base, returns base / value, else value / base, so
    /// positive inputs give at most 1. With base 4, both 8 and 2 give 0.5.
    /// </summary>
    private double Ratio(double value, bool normalize) {
        double reference = BaseScale;
        if (normalize && value > reference) {
            value = reference / value;
        } else {
            value /= reference;
        }
        return value;
    }
}

/// <summary>
/// Factors a rows × cols column-major matrix in panels with row pivoting: each panel is factored by
/// JacobianUpdater, its pivots are made global and applied across the matrix, the block row to its
/// right is solved, and the trailing block is updated by gemm.
/// </summary>
internal sealed class TriangularBlockSolver {
    private GemmKernel gemm;

    private JacobianUpdater jacobianUpdater;

    private LinearStepper stepper;

    private BoundaryMap boundaryMap;

    private ErrorReporter errorReporter;

    private BlockSizer blockSizer;

    public TriangularBlockSolver(GemmKernel gemmKernel, JacobianUpdater updater, LinearStepper linearStepper, BoundaryMap map, ErrorReporter reporter, BlockSizer sizer) {
        gemm = gemmKernel;
        jacobianUpdater = updater;
        stepper = linearStepper;
        boundaryMap = map;
        errorReporter = reporter;
        blockSizer = sizer;
    }

    public TriangularBlockSolver() {
        var connectivity = new ConnectivityMap();
        var reporter = new ErrorReporter();
        var context = new Context();
        var pivotSelector = new PivotSelector();
        var parameterSet = new ParameterSet();
        var sequencer = new IntSequencer();
        var linearStepper = new LinearStepper();
        var scalingRules = new ScalingRules();
        var counters = new CounterSet();
        var gemmKernel = new GemmKernel(connectivity, reporter);
        var columnMapper = new ColumnMapper(context);
        var buffer = new DoubleBufferB(context);
        var indexMapper = new IndexMapper(context);
        var rules = new RuleBuilder(context, columnMapper, buffer, indexMapper);
        var parameters = new ParameterProvider(connectivity, rules);
        var patchIndex = new PatchIndex(reporter);
        var updater = new JacobianUpdater(parameters, pivotSelector, patchIndex, parameterSet, sequencer, reporter);
        var map = new BoundaryMap(connectivity, reporter);
        var sizer = new BlockSizer(scalingRules, counters);
        gemm = gemmKernel;
        jacobianUpdater = updater;
        stepper = linearStepper;
        boundaryMap = map;
        errorReporter = reporter;
        blockSizer = sizer;
    }

    /// <summary>
    /// Validation yields info -1, -2 or -4 and logs its positive value; a positive info on return
    /// holds a global index derived from the first panel that reports one.
    /// </summary>
    public void SolveTriangular(int rows, int cols, ref double[] matrix, int matrixOffset, int lda, ref int[] pivots, int pivotsOffset, ref int info) {
        int start, blockSize, block, row;
        int blockInfo = 0;
        int matrixBase = -1 - lda + matrixOffset;
        int pivotBase = -1 + pivotsOffset;
        info = 0;
        if (rows < 0) {
            info = -1;
        } else if (cols < 0) {
            info = -2;
        } else if (lda < Math.Max(1, rows)) {
            info = -4;
        }
        if (info != 0) {
            errorReporter.LogError(BinderNames.itd(-100407154), -info);
            return;
        }
        if (rows == 0 || cols == 0) {
            return;
        }
        // A block size of at most 1, or one covering the whole smaller dimension, gives a single
        // unblocked FactorizeLU call.
        block = blockSizer.GetBlockSize(1, BinderNames.itd(-100407154), BinderNames.itd(-100406518), rows, cols, -1, -1);
        if (block <= 1 || block >= Math.Min(rows, cols)) {
            jacobianUpdater.FactorizeLU(rows, cols, ref matrix, matrixOffset, lda, ref pivots, pivotsOffset, ref info);
            return;
        }
        start = 1;
        // block exceeds 1 here, so only the ascending branch runs: with 100 × 100 and block 32,
        // start is 1, 33, 65, 97, and the last panel has 4 columns.
        while (block >= 0 ? start <= Math.Min(rows, cols) : start >= Math.Min(rows, cols)) {
            blockSize = Math.Min(Math.Min(rows, cols) - start + 1, block);
            // The panel begins at (start, start) and spans all rows below it, so blockInfo and
            // pivots come back relative to that corner.
            jacobianUpdater.FactorizeLU(rows - start + 1, blockSize, ref matrix, start + start * lda + matrixBase, lda, ref pivots, start + pivotBase, ref blockInfo);
            // Only the first positive blockInfo is kept, shifted to a global position: blockInfo 2
            // at start 33 gives info 34.
            if (info == 0 && blockInfo > 0) {
                info = blockInfo + start - 1;
            }
            // Panel-relative pivots become global ones: pivot 5 in the panel starting at 33
            // becomes 37.
            for (row = start; row <= Math.Min(rows, start + blockSize - 1); row++) {
                pivots[row + pivotBase] = start - 1 + pivots[row + pivotBase];
            }
            // Applies the panel's interchanges to the start - 1 columns on its left; none exist
            // for the first panel.
            stepper.SwapRows(start - 1, ref matrix, matrixOffset, lda, start, start + blockSize - 1, pivots, pivotsOffset, 1);
            if (start + blockSize <= cols) {
                // Columns right of the panel get the same interchanges first. SolveTriangularMatrix and the gemm
                // update, with factors -1 and 1, then read those swapped rows, so this order must
                // stay.
                stepper.SwapRows(cols - start - blockSize + 1, ref matrix, 1 + (start + blockSize) * lda + matrixBase, lda, start, start + blockSize - 1, pivots, pivotsOffset, 1);
                // Overwrites the block row right of the panel using the panel's top blockSize ×
                // blockSize triangle.
                boundaryMap.SolveTriangularMatrix(BinderNames.itd(-100406731), BinderNames.itd(-100406750), BinderNames.itd(-100406294), BinderNames.itd(-100406738), blockSize, cols - start - blockSize + 1, 1d, matrix, start + start * lda + matrixBase, lda, ref matrix, start + (start + blockSize) * lda + matrixBase, lda);
                // The trailing block below and right of the panel subtracts the product of the
                // panel part below the diagonal and the block row just solved, only when rows
                // remain below the panel.
                if (start + blockSize <= rows) {
                    gemm.Multiply(BinderNames.itd(-100406294), BinderNames.itd(-100406294), rows - start - blockSize + 1, cols - start - blockSize + 1, blockSize, -1d, matrix, start + blockSize + start * lda + matrixBase, lda, matrix, start + (start + blockSize) * lda + matrixBase, lda, 1d, ref matrix, start + blockSize + (start + blockSize) * lda + matrixBase, lda);
                }
            }
            start += block;
        }
    }
}

/// <summary>
/// Solves one column per pole with Evaluator2.SolveSecularRoot, rebuilds the weights from products
/// of the returned work values, then forms each column vector, normalizes it and projects it onto
/// first and last, replacing both.
/// </summary>
internal sealed class Finalizer {
    private AuxiliaryRoutines routines;

    private Scaler scaler;

    private Evaluator2 evaluator;

    private Aggregator aggregator;

    private ErrorReporter errorReporter;

    private DotProductKernel dotKernel;

    private Context context;

    private Clock clock;

    public Finalizer(AuxiliaryRoutines auxiliary, Scaler scalerInstance, Evaluator2 evaluatorInstance, Aggregator aggregatorInstance, ErrorReporter reporter, DotProductKernel kernel, Context contextInstance, Clock clockInstance) {
        routines = auxiliary;
        scaler = scalerInstance;
        evaluator = evaluatorInstance;
        aggregator = aggregatorInstance;
        errorReporter = reporter;
        dotKernel = kernel;
        context = contextInstance;
        clock = clockInstance;
    }

    public Finalizer() {
        var auxiliary = new AuxiliaryRoutines();
        var connectivity = new ConnectivityMap();
        var contextInstance = new Context();
        var reporter = new ErrorReporter();
        var accumulator = new Accumulator();
        var kernel = new DotProductKernel();
        var clockInstance = new Clock();
        var columnMapper = new ColumnMapper(contextInstance);
        var buffer = new DoubleBufferB(contextInstance);
        var indexMapper = new IndexMapper(contextInstance);
        var rules = new RuleBuilder(contextInstance, columnMapper, buffer, indexMapper);
        var parameters = new ParameterProvider(connectivity, rules);
        var scalerInstance = new Scaler(connectivity, parameters, reporter);
        var evaluatorInstance = new Evaluator2(new PipelineAdapter(parameters), accumulator, parameters);
        var aggregatorInstance = new Aggregator(connectivity);
        routines = auxiliary;
        scaler = scalerInstance;
        evaluator = evaluatorInstance;
        aggregator = aggregatorInstance;
        errorReporter = reporter;
        dotKernel = kernel;
        context = contextInstance;
        clock = clockInstance;
    }

    /// <summary>
    /// Requires mode 0 or 1, count ≥ 1 and rightDiffStride ≥ count; failures give info -1, -2 or
    /// -9. rightDiff is a column-major block whose first column gets negated work values and, for
    /// mode 1, whose second column gets column norms.
    /// </summary>
    public void SolvePolynomialBasis(int mode, int count, ref double[] values, int valuesOffset, ref double[] weights, int weightsOffset, ref double[] first, int firstOffset, ref double[] last, int lastOffset, ref double[] leftDiff, int leftDiffOffset, ref double[] rightDiff, int rightDiffOffset, int rightDiffStride, ref double[] poles, int polesOffset, ref double[] work, int workOffset, ref int info) {
        int k;
        int col;
        double leftValue = 0d;
        double rightValue = 0d;
        double negPole = 0d;
        double negNextPole = 0d;
        int valuesBase = -1 + valuesOffset;
        int weightsBase = -1 + weightsOffset;
        int leftBase = -1 + leftDiffOffset;
        int rightBase = -1 - rightDiffStride + rightDiffOffset;
        int polesBase = -1 + polesOffset;
        int workBase = -1 + workOffset;
        info = 0;
        if (mode < 0 || mode > 1) {
            info = -1;
        } else if (count < 1) {
            info = -2;
        } else if (rightDiffStride < count) {
            info = -9;
        }
        if (info != 0) {
            errorReporter.LogError(BinderNames.itd(-100405922), -info);
            return;
        }
        // A single weight needs no root solve: its magnitude is the value, and mode 1 also writes
        // 1 to leftDiff[2] and to rightDiff's second column.
        if (count == 1) {
            values[1 + valuesBase] = Math.Abs(weights[1 + weightsBase]);
            leftDiff[1 + leftBase] = values[1 + valuesBase];
            if (mode == 1) {
                leftDiff[2 + leftBase] = 1d;
                rightDiff[1 + 2 * rightDiffStride + rightBase] = 1d;
            }
            return;
        }
        // Every pole passes through this rewrite before any pole difference below is formed.
        for (k = 1; k <= count; k++) {
            poles[k + polesBase] = context.Add(poles[k + polesBase], poles[k + polesBase]) - poles[k + polesBase];
        }
        // work is split into three length-count segments; w2Prev + k and w3Prev + k address entry
        // k. With count 4 the segments start at 1, 5 and 9, and entry 2 of the third lives at 10.
        int w1 = 1;
        int w2 = w1 + count;
        int w3 = w2 + count;
        int w2Prev = w2 - 1;
        int w3Prev = w3 - 1;
        double norm = clock.EuclideanNorm(count, weights, weightsOffset, 1);
        // Weights are scaled by norm before the per-column solves, and norm is squared before it
        // is passed to SolveSecularRoot.
        scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, norm, 1d, count, 1, ref weights, weightsOffset, count, ref info);
        norm *= norm;
        // The third segment is filled with both fill values 1, so the products below accumulate
        // from that start.
        aggregator.FillTriangularBand(BinderNames.itd(-100406414), count, 1, 1d, 1d, ref work, w3 + workBase, count);
        int rightColBase = rightDiffStride + rightBase;
        for (col = 1; col <= count; col++) {
            // Each column fills values[col] and the first two work segments; a nonzero info stops
            // here with weights still scaled.
            evaluator.SolveSecularRoot(count, col, poles, polesOffset, weights, weightsOffset, ref work, w1 + workBase, norm, ref values[col + valuesBase], ref work, w2 + workBase, ref info);
            if (info != 0) {
                return;
            }
            work[w3Prev + col + workBase] = work[w3Prev + col + workBase] * work[col + workBase] * work[w2Prev + col + workBase];
            leftDiff[col + leftBase] = -work[col + workBase];
            // rightColBase picks rightDiff's first column, so entry col there gets the negated
            // work value of the next index.
            rightDiff[col + rightColBase] = -work[col + 1 + workBase];
            // The k = col case is handled separately, so k never equals col and p_k - p_col in
            // these divisors is never formed as the same pole minus itself.
            for (k = 1; k <= col - 1; k++) {
                work[w3Prev + k + workBase] = work[w3Prev + k + workBase] * work[k + workBase] * work[w2Prev + k + workBase] / (poles[k + polesBase] - poles[col + polesBase]) / (poles[k + polesBase] + poles[col + polesBase]);
            }
            for (k = col + 1; k <= count; k++) {
                work[w3Prev + k + workBase] = work[w3Prev + k + workBase] * work[k + workBase] * work[w2Prev + k + workBase] / (poles[k + polesBase] - poles[col + polesBase]) / (poles[k + polesBase] + poles[col + polesBase]);
            }
        }
        for (k = 1; k <= count; k++) {
            // Each weight becomes the square root of its accumulated product's magnitude, combined
            // through CopySign with the current weight.
            weights[k + weightsBase] = IntegerMath.CopySign(Math.Sqrt(Math.Abs(work[w3Prev + k + workBase])), weights[k + weightsBase]);
        }
        for (col = 1; col <= count; col++) {
            leftValue = leftDiff[col + leftBase];
            double value = values[col + valuesBase];
            negPole = -poles[col + polesBase];
            // For the last column these stay from the previous pass, but the k > col loop is then
            // empty and never reads them.
            if (col < count) {
                rightValue = -rightDiff[col + rightDiffStride + rightBase];
                negNextPole = -poles[col + 1 + polesBase];
            }
            work[col + workBase] = -weights[col + weightsBase] / leftValue / (poles[col + polesBase] + value);
            for (k = 1; k <= col - 1; k++) {
                // Entries before col divide by their distance to pole col shifted by leftValue;
                // entries after col use pole col+1 shifted by rightValue, measuring from the
                // nearer neighbour.
                work[k + workBase] = weights[k + weightsBase] / (context.Add(poles[k + polesBase], negPole) - leftValue) / (poles[k + polesBase] + value);
            }
            for (k = col + 1; k <= count; k++) {
                work[k + workBase] = weights[k + weightsBase] / (context.Add(poles[k + polesBase], negNextPole) + rightValue) / (poles[k + polesBase] + value);
            }
            // Both projections divide by this norm, so they are taken against the unit-length
            // column.
            double columnNorm = clock.EuclideanNorm(count, work, workOffset, 1);
            // The second and third segments are free to reuse now, since their earlier contents
            // have already gone into the new weights.
            work[w2Prev + col + workBase] = dotKernel.StridedDot(count, work, workOffset, 1, first, firstOffset, 1) / columnNorm;
            work[w3Prev + col + workBase] = dotKernel.StridedDot(count, work, workOffset, 1, last, lastOffset, 1) / columnNorm;
            if (mode == 1) {
                rightDiff[col + 2 * rightDiffStride + rightBase] = columnNorm;
            }
        }
        // first and last are replaced only after all columns are done, because every dot product
        // above still reads their original values.
        routines.CopyStrided(count, work, w2 + workBase, 1, ref first, firstOffset, 1);
        routines.CopyStrided(count, work, w3 + workBase, 1, ref last, lastOffset, 1);
    }
}
