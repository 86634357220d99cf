/*
 * Checks the sizes of a banded problem, divides the shared real and integer workspaces into fixed
 * regions, and scales the values and both bounds by one common magnitude. It then runs the
 * merge-and-deflate step and the polynomial-basis solve. Both phases work on the same work arrays
 * at the offsets computed in Solve. The default constructor gives every collaborator one shared
 * error reporter, parameter provider, connectivity map and context. On success the values are
 * scaled back and the index list is merged around the rank.
 */
using devDept.Meshing;
internal sealed class ProblemSolver {
    private AuxiliaryRoutines auxiliary;
    private ResultWriter resultWriter;
    private Scaler scaler;
    private Stepper stepper;
    private Finalizer finalizer;
    private ErrorReporter errorReporter;
    public ProblemSolver(AuxiliaryRoutines auxiliaryRoutines, ResultWriter writer, Scaler scalerRoutine, Stepper stepperRoutine, Finalizer finalizerRoutine, ErrorReporter reporter) {
        auxiliary = auxiliaryRoutines;
        resultWriter = writer;
        scaler = scalerRoutine;
        stepper = stepperRoutine;
        finalizer = finalizerRoutine;
        errorReporter = reporter;
    }
    /// <summary>
    /// Builds the default graph. One Context feeds the mappers and rule builder, one
    /// ConnectivityMap is shared by the parameter provider, scaler and aggregator, and the same
    /// ErrorReporter and AuxiliaryRoutines go to every routine that takes them.
    /// </summary>
    public ProblemSolver() {
        Context context;
        ErrorReporter reporter;
        ParameterProvider parameterProvider;
        AuxiliaryRoutines auxiliaryRoutines = new AuxiliaryRoutines();
        ResultWriter writer = new ResultWriter();
        ConnectivityMap connectivity = new ConnectivityMap();
        context = new Context();
        reporter = new ErrorReporter();
        Scaler scalerRoutine;
        BlockCounter blockCounter = new BlockCounter();
        ConfigReader configReader = new ConfigReader();
        Accumulator accumulator = new Accumulator();
        DotProductKernel kernel = new DotProductKernel();
        Clock clock = new Clock();
        ColumnMapper columnMapper = new ColumnMapper(context);
        DoubleBufferB doubleBuffer = new DoubleBufferB(context);
        IndexMapper indexMapper = new IndexMapper(context);
        RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, doubleBuffer, indexMapper);
        parameterProvider = new ParameterProvider(connectivity, ruleBuilder);
        scalerRoutine = new Scaler(connectivity, parameterProvider, reporter);
        Stepper stepperRoutine = new Stepper(auxiliaryRoutines, writer, blockCounter, reporter, parameterProvider, configReader);
        Evaluator2 evaluator = new Evaluator2(new PipelineAdapter(parameterProvider), accumulator, parameterProvider);
        Aggregator aggregator = new Aggregator(connectivity);
        Finalizer finalizerRoutine = new Finalizer(auxiliaryRoutines, scalerRoutine, evaluator, aggregator, reporter, kernel, context, clock);
        auxiliary = auxiliaryRoutines;
        resultWriter = writer;
        scaler = scalerRoutine;
        stepper = stepperRoutine;
        finalizer = finalizerRoutine;
        errorReporter = reporter;
    }
    public void Solve(int mode, int lowerCount, int upperCount, int extraFlag, ref double[] values, int valuesOffset, ref double[] first, int firstOffset, ref double[] second, int secondOffset, ref double lowerBound, ref double upperBound, ref int[] indices, int indicesOffset, ref int[] flags, int flagsOffset, ref int count, ref int[] pivots, int pivotsOffset, int pivotsLength, ref double[] matrix, int matrixOffset, int leadingDimension, ref double[] output, int outputOffset, ref double[] third, int thirdOffset, ref double[] fourth, int fourthOffset, ref double[] weights, int weightsOffset, ref int rank, ref double residual, ref double tolerance, ref double[] work, int workOffset, ref int[] integerWork, int integerWorkOffset, ref int info) {
        int total;
        double scale;
        int workBase;
        int k = 0;
        int workA, workB;
        int integerWorkA = 0;
        int workC, extendedSize, valuesBase;
        int integerWorkB = 0;
        workA = 0;
        workC = 0;
        int workD = 0;
        workB = 0;
        extendedSize = 0;
        total = 0;
        int leading = 0;
        int trailing = 0;
        scale = 0d;
        // Subtracting one turns the 1-based indices used below into array positions, so index k
        // maps to valuesOffset + k - 1.
        valuesBase = -1 + valuesOffset;
        // output is read column-major with leadingDimension rows: element (i, j) sits at
        // outputOffset + (i - 1) + (j - 1) * leadingDimension.
        int outputBase = -1 - leadingDimension + outputOffset;
        workBase = -1 + workOffset;
        int integerWorkBase = -1 + integerWorkOffset;
        info = 0;
        // total counts the lower part, the upper part and one middle entry; extendedSize adds one
        // more slot when extraFlag is 1.
        total = lowerCount + upperCount + 1;
        extendedSize = total + extraFlag;
        // Only the first failing check is kept, and its negated code goes to the error reporter;
        // pivotsLength and leadingDimension must each be at least total.
        if (mode < 0 || mode > 1) {
            info = -1;
        } else if (lowerCount < 1) {
            info = -2;
        } else if (upperCount < 1) {
            info = -3;
        } else if (extraFlag < 0 || extraFlag > 1) {
            info = -4;
        } else if (pivotsLength < total) {
            info = -14;
        } else if (leadingDimension < total) {
            info = -16;
        }
        if (info != 0) {
            errorReporter.LogError(BinderNames.itd(-100405920), -info);
            return;
        }
        // Lays out consecutive work regions. With lowerCount 2, upperCount 3 and extraFlag 1,
        // total is 6 and extendedSize is 7, so A starts at 1, B at 7, C at 14 and D at 21.
        // integerWork gives its first region 2 * total entries, so B starts at 13.
        workA = 1;
        workB = workA + total;
        workC = workB + extendedSize;
        workD = workC + extendedSize;
        integerWorkA = 1;
        integerWorkB = integerWorkA + total + total;
        // Because scale covers both bounds, the divided bounds lie within [-1, 1].
        scale = System.Math.Max(System.Math.Abs(lowerBound), System.Math.Abs(upperBound));
        // The middle entry is cleared before the scan, so it never sets scale.
        values[lowerCount + 1 + valuesBase] = 0d;
        k = 1;
        for (; k <= total; k++) {
            if (System.Math.Abs(values[k + valuesBase]) > scale) {
                scale = System.Math.Abs(values[k + valuesBase]);
            }
        }
        scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, scale, 1d, total, 1, ref values, valuesOffset, total, ref info);
        lowerBound = lowerBound / scale;
        upperBound = upperBound / scale;
        // The stepper gets work regions B, C and D alongside first and second, region A, and both
        // integer regions, and it receives rank by reference.
        stepper.MergeAndDeflate(mode, lowerCount, upperCount, extraFlag, ref rank, ref values, valuesOffset, ref weights, weightsOffset, ref work, workB + workBase, ref first, firstOffset, ref work, workC + workBase, ref second, secondOffset, ref work, workD + workBase, lowerBound, upperBound, ref work, workA + workBase, ref integerWork, integerWorkA + integerWorkBase, ref integerWork, integerWorkB + integerWorkBase, ref indices, indicesOffset, ref flags, flagsOffset, ref count, ref pivots, pivotsOffset, pivotsLength, ref matrix, matrixOffset, leadingDimension, ref residual, ref tolerance, ref info);
        finalizer.SolvePolynomialBasis(mode, rank, ref values, valuesOffset, ref weights, weightsOffset, ref first, firstOffset, ref second, secondOffset, ref third, thirdOffset, ref fourth, fourthOffset, leadingDimension, ref work, workA + workBase, ref work, workB + workBase, ref info);
        // A failed solve returns its info, with nothing copied out or scaled back.
        if (info != 0) {
            return;
        }
        // Column 1 of output gets the first rank values and column 2 the first rank entries of
        // region A, both still scaled.
        if (mode == 1) {
            auxiliary.CopyStrided(rank, values, valuesOffset, 1, ref output, 1 + leadingDimension + outputBase, 1);
            auxiliary.CopyStrided(rank, work, workA + workBase, 1, ref output, 1 + 2 * leadingDimension + outputBase, 1);
        }
        // This is the same call as before, with the two scale arguments swapped.
        scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, 1d, scale, total, 1, ref values, valuesOffset, total, ref info);
        // The first rank values form the leading group and the remaining total - rank form the
        // trailing group.
        leading = rank;
        trailing = total - rank;
        resultWriter.MergeIndices(leading, trailing, values, valuesOffset, 1, -1, ref indices, indicesOffset);
    }
}
