/*
 * Performs one merge step of a tree-structured divide-and-conquer computation on a size-by-size
 * problem, selected by its level and its index within that level. After argument checks it carves
 * the shared work and intWork arrays into regions and finds the problem's slot in the qPointers,
 * permPointers and givensPointers tables. It then calls collaborators in order: BoundsAdjuster
 * builds a vector into work, PivotSelector2 merges and deflates, RatioTester solves for the count
 * that merge returns, and in mode 1 GemmKernel updates q. Each step also fills the next slot of a
 * pointer table, which is where the next problem's storage begins.
 */
using devDept.Meshing;
internal sealed class RevisedSimplexDriver
{
    private GemmKernel gemmKernel;

    private PivotSelector2 pivotSelector;

    private RatioTester ratioTester;

    private BoundsAdjuster boundsAdjuster;

    private ResultWriter resultWriter;

    private ErrorReporter errorReporter;

    public RevisedSimplexDriver(GemmKernel gemm, PivotSelector2 pivot, RatioTester ratio, BoundsAdjuster bounds, ResultWriter writer, ErrorReporter reporter)
    {
        this.gemmKernel = gemm;
        this.pivotSelector = pivot;
        this.ratioTester = ratio;
        this.boundsAdjuster = bounds;
        this.resultWriter = writer;
        this.errorReporter = reporter;
    }

    /// <summary>
    /// One ErrorReporter instance is shared by every collaborator built here that takes one and by
    /// this driver. The ResultWriter handed to PivotSelector2 is the same one kept here.
    /// </summary>
    public RevisedSimplexDriver()
    {
        var connectivity = new ConnectivityMap();
        var errors = new ErrorReporter();
        var context = new Context();
        var auxiliary = new AuxiliaryRoutines();
        var basePivotSelector = new PivotSelector();
        var configReader = new ConfigReader();
        var writer = new ResultWriter();
        var blockCounter = new BlockCounter();
        var parameters = new ParameterSet();
        var clock = new Clock();
        var countTracker = new CountTracker();
        var gemm = new GemmKernel(connectivity, errors);
        var columnMapper = new ColumnMapper(context);
        var doubleBuffer = new DoubleBufferB(context);
        var indexMapper = new IndexMapper(context);
        var ruleBuilder = new RuleBuilder(context, columnMapper, doubleBuffer, indexMapper);
        ParameterProvider parameterProvider;
        parameterProvider = new ParameterProvider(connectivity, ruleBuilder);
        var multiplier = new MatrixMultiplier(connectivity);
        PivotSelector2 pivot;
        pivot = new PivotSelector2(basePivotSelector, parameterProvider, configReader, auxiliary, multiplier, writer, blockCounter, parameters, errors);
        var pipeline = new PipelineAdapter(parameterProvider);
        ChildIndexer childIndexer;
        childIndexer = new ChildIndexer(parameterProvider, countTracker, pipeline);
        RatioTester ratio;
        ratio = new RatioTester(context, clock, auxiliary, childIndexer, errors);
        var hessenberg = new HessenbergKernel(connectivity, errors);
        BoundsAdjuster bounds;
        bounds = new BoundsAdjuster(auxiliary, hessenberg, blockCounter, errors);
        this.gemmKernel = gemm;
        this.pivotSelector = pivot;
        this.ratioTester = ratio;
        this.boundsAdjuster = bounds;
        this.resultWriter = writer;
        this.errorReporter = errors;
    }

    /// <summary>
    /// Arrays are indexed from 1, and each offset names where element 1 sits. On return info is 0,
    /// or a negative code from the first failed check.
    /// </summary>
    public void SolveLinearStep(int computeMode, int size, int qSize, int totalLevels, int currentLevel, int currentProblem, ref double[] d, int dOffset, ref double[] q, int qOffset, int leadingDimQ, ref int[] indexQ, int indexQOffset, ref double rho, int cutPoint, ref double[] qStore, int qStoreOffset, ref int[] qPointers, int qPointersOffset, ref int[] permPointers, int permPointersOffset, ref int[] permutation, int permutationOffset, ref int[] givensPointers, int givensPointersOffset, ref int[] givensColumns, int givensColumnsOffset, ref double[] givensValues, int givensValuesOffset, ref double[] work, int workOffset, ref int[] intWork, int intWorkOffset, ref int info)
    {
        var problemPointer = default(int);
        var index = default(int);
        var deflatedCount = default(int);
        var workAdjust = default(int);
        var qPointersAdjust = default(int);
        var givensPointersAdjust = default(int);
        var zStart = default(int);
        var q2Leading = default(int);
        var lambdaStart = 0;
        var q2Start = default(int);
        var wStart = default(int);
        var levelPointer = default(int);
        var permPointersAdjust = default(int);
        var indexStart = 0;
        var indexPermStart = 0;
        q2Start = 0;
        var sStart = 0;
        wStart = 0;
        zStart = 0;
        deflatedCount = 0;
        q2Leading = 0;
        var firstCount = 0;
        var secondCount = 0;
        levelPointer = 0;
        var qStoreAdjust = default(int);
        var intWorkAdjust = default(int);
        // Each adjust is the offset minus one, so 1-based index i lands at i + adjust. The givens
        // arrays subtract 3 because they hold two entries per column, so column p starts at offset
        // + 2(p - 1).
        var indexQAdjust = (-1) + indexQOffset;
        qStoreAdjust = (-1) + qStoreOffset;
        qPointersAdjust = (-1) + qPointersOffset;
        permPointersAdjust = (-1) + permPointersOffset;
        var permutationAdjust = (-1) + permutationOffset;
        givensPointersAdjust = (-1) + givensPointersOffset;
        var givensColumnsAdjust = (-3) + givensColumnsOffset;
        var givensValuesAdjust = (-3) + givensValuesOffset;
        workAdjust = (-1) + workOffset;
        intWorkAdjust = (-1) + intWorkOffset;
        info = 0;
        if (computeMode < 0 || computeMode > 1)
        {
            info = (-1);
        }
        else if (size < 0)
        {
            info = (-2);
        }
        else if (computeMode == 1 && qSize < size)
        {
            info = (-4);
        }
        else if (leadingDimQ < System.Math.Max(1, size))
        {
            info = (-9);
        }
        else if (System.Math.Min(1, size) > cutPoint || size < cutPoint)
        {
            // Reached when cutPoint lies outside min(1, size)..size; for size 0 only cutPoint 0
            // passes.
            info = (-12);
        }

        if (info != 0)
        {
            // The reporter gets the positive code while info keeps the negative one.
            errorReporter.LogError(BinderNames.itd(-100405290), (-info));
            return;
        }

        // A zero-size problem returns with info 0 before any array is touched.
        if (size == 0)
        {
            return;
        }

        if (computeMode == 1)
        {
            q2Leading = qSize;
        }
        else
        {
            q2Leading = size;
        }

        // work holds z, lambda and w vectors of length size, then the q2 block with q2Leading
        // rows, then s. For size 4 in mode 0 they start at 1, 5, 9, 13 and 29.
        zStart = 1;
        lambdaStart = zStart + size;
        wStart = lambdaStart + size;
        q2Start = wStart + size;
        sStart = q2Start + (size * q2Leading);
        indexStart = 1;
        indexPermStart = indexStart + size + size + size;
        // Slots for earlier levels are skipped by adding 2^(totalLevels - i) for each, after a
        // base of 1 + 2^totalLevels. With totalLevels 3 and currentLevel 2, levelPointer is 1 + 8
        // + 4 = 13 and problemPointer is 13 + currentProblem.
        levelPointer = 1 + (int)System.Math.Pow(2d, totalLevels);
        index = 1;
        while (index <= currentLevel - 1)
        {
            levelPointer += (int)System.Math.Pow(2d, totalLevels - index);
            index++;
        }

        problemPointer = levelPointer + currentProblem;
        // The vector is written at z; the lambda region, at zStart + size, is passed as a second
        // output.
        boundsAdjuster.BuildUpdatingVector(size, totalLevels, currentLevel, currentProblem, permPointers, permPointersOffset, permutation, permutationOffset, givensPointers, givensPointersOffset, givensColumns, givensColumnsOffset, givensValues, givensValuesOffset, qStore, qStoreOffset, qPointers, qPointersOffset, ref work, zStart + workAdjust, ref work, zStart + size + workAdjust, ref info);
        // At the deepest level, storage for this problem starts at 1 in all three pointer arrays.
        // MergeAndDeflate below reads its permutation and givens starts from these slots.
        if (currentLevel == totalLevels)
        {
            qPointers[problemPointer + qPointersAdjust] = 1;
            permPointers[problemPointer + permPointersAdjust] = 1;
            givensPointers[problemPointer + givensPointersAdjust] = 1;
        }

        // Besides the count in deflatedCount, MergeAndDeflate writes into the next givens pointer slot a value
        // relative to this problem's start.
        pivotSelector.MergeAndDeflate(computeMode, ref deflatedCount, size, qSize, ref d, dOffset, ref q, qOffset, leadingDimQ, ref indexQ, indexQOffset, ref rho, cutPoint, ref work, zStart + workAdjust, ref work, lambdaStart + workAdjust, ref work, q2Start + workAdjust, q2Leading, ref work, wStart + workAdjust, ref permutation, permPointers[problemPointer + permPointersAdjust] + permutationAdjust, ref givensPointers[problemPointer + 1 + givensPointersAdjust], ref givensColumns, 1 + (givensPointers[problemPointer + givensPointersAdjust] * 2) + givensColumnsAdjust, ref givensValues, 1 + (givensPointers[problemPointer + givensPointersAdjust] * 2) + givensValuesAdjust, ref intWork, indexPermStart + intWorkAdjust, ref intWork, indexStart + intWorkAdjust, ref info);
        // Each problem uses size permutation entries, so the next problem's permutation starts
        // size entries later.
        permPointers[problemPointer + 1 + permPointersAdjust] = permPointers[problemPointer + permPointersAdjust] + size;
        // Adding this problem's start makes the stored value absolute, so the next problem's
        // givens storage follows this one's.
        givensPointers[problemPointer + 1 + givensPointersAdjust] += givensPointers[problemPointer + givensPointersAdjust];
        if (deflatedCount != 0)
        {
            // Solves for the deflatedCount values returned by MergeAndDeflate. It stores the
            // result in qStore at this problem's Q slot as a square block with leading dimension
            // deflatedCount.
            ratioTester.SolveSecularRange(deflatedCount, 1, deflatedCount, size, ref d, dOffset, ref work, sStart + workAdjust, deflatedCount, rho, ref work, lambdaStart + workAdjust, ref work, wStart + workAdjust, ref qStore, qPointers[problemPointer + qPointersAdjust] + qStoreAdjust, deflatedCount, ref info);
            // On a nonzero info none of the steps below run: the next Q slot and indexQ are left
            // unset, and the method ends with the solver's info.
            if (info == 0)
            {
                if (computeMode == 1)
                {
                    // With alpha 1 and beta 0, q is overwritten by the qSize-by-deflatedCount
                    // product of the q2 block and the new square block; in mode 0 q is not changed
                    // here.
                    gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), qSize, deflatedCount, deflatedCount, 1d, work, q2Start + workAdjust, q2Leading, qStore, qPointers[problemPointer + qPointersAdjust] + qStoreAdjust, deflatedCount, 0d, ref q, qOffset, leadingDimQ);
                }

                // The next Q slot begins after the deflatedCount squared entries just stored; for
                // deflatedCount 3 that is 9 entries later.
                qPointers[problemPointer + 1 + qPointersAdjust] = qPointers[problemPointer + qPointersAdjust] + (int)System.Math.Pow(deflatedCount, 2d);
                firstCount = deflatedCount;
                secondCount = size - deflatedCount;
                // indexQ is built from d split into a first part of deflatedCount entries and a
                // second of size - deflatedCount.
                resultWriter.MergeIndices(firstCount, secondCount, d, dOffset, 1, (-1), ref indexQ, indexQOffset);
                return;
            }
        }
        else
        {
            // When the count is zero no Q block is stored, so the next slot repeats this one and
            // indexQ becomes the identity 1..size.
            qPointers[problemPointer + 1 + qPointersAdjust] = qPointers[problemPointer + qPointersAdjust];
            index = 1;
            while (index <= size)
            {
                indexQ[index + indexQAdjust] = index;
                index++;
            }

            return;
        }
    }
}
