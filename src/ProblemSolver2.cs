/*
 * Solves the problem held in diagonal d and off-diagonal e by divide and conquer. ComputeHierarchy
 * halves the rows until every piece is at most the BlockSizer size and subtracts |e| at each cut.
 * It solves each leaf with ExecutionEngine.ComputeEigenpairs, then joins neighbouring pieces level
 * by level through SolverPipeline.SolveBlock (icompq 2) or RevisedSimplexDriver.SolveLinearStep
 * (icompq 0 or 1). The bookkeeping areas in iwork and work are laid out before the leaf pass, and
 * every later step indexes into them. A final pass uses the order table at indxq to reorder d and,
 * for icompq 1 or 2, the columns of q.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;
internal sealed class ProblemSolver2 {
    private AuxiliaryRoutines auxiliary;
    private GemmKernel gemm;
    private MatrixMultiplier multiplier;
    private SolverPipeline pipeline;
    private RevisedSimplexDriver simplexDriver;
    private ExecutionEngine engine;
    private ErrorReporter errorReporter;
    private BlockSizer blockSizer;
    public ProblemSolver2(AuxiliaryRoutines auxiliary, GemmKernel gemm, MatrixMultiplier multiplier, SolverPipeline pipeline, RevisedSimplexDriver simplexDriver, ExecutionEngine engine, ErrorReporter errorReporter, BlockSizer blockSizer) {
        this.auxiliary = auxiliary;
        this.gemm = gemm;
        this.multiplier = multiplier;
        this.pipeline = pipeline;
        this.simplexDriver = simplexDriver;
        this.engine = engine;
        this.errorReporter = errorReporter;
        this.blockSizer = blockSizer;
    }
    /// <summary>
    /// Builds the whole collaborator graph itself. One ErrorReporter, one ConnectivityMap and one
    /// Context instance are each handed to every component here that takes one.
    /// </summary>
    public ProblemSolver2() {
        AuxiliaryRoutines auxiliary;
        ConnectivityMap connectivity;
        ErrorReporter errorReporter;
        ParameterProvider parameters;
        Context context;
        ResultWriter writer;
        MatrixMultiplier multiplier;
        ConfigReader configReader;
        BlockCounter blockCounter;
        GemmKernel gemm;
        PivotSelector pivotSelector;
        context = new Context();
        configReader = new ConfigReader();
        writer = new ResultWriter();
        blockCounter = new BlockCounter();
        ParameterSet parameterSet = new ParameterSet();
        Clock clock = new Clock();
        ChildIndexer childIndexer;
        Aggregator aggregator;
        CountTracker countTracker = new CountTracker();
        Norm2Accumulator normAccumulator = new Norm2Accumulator();
        ErrorAccumulator errorAccumulator = new ErrorAccumulator();
        GivensRotation givens = new GivensRotation();
        IntSequencer sequencer = new IntSequencer();
        ScalingRules scalingRules = new ScalingRules();
        CounterSet counters = new CounterSet();
        auxiliary = new AuxiliaryRoutines();
        connectivity = new ConnectivityMap();
        errorReporter = new ErrorReporter();
        gemm = new GemmKernel(connectivity, errorReporter);
        multiplier = new MatrixMultiplier(connectivity);
        ColumnMapper columnMapper = new ColumnMapper(context);
        DoubleBufferB doubleBuffer = new DoubleBufferB(context);
        IndexMapper indexMapper = new IndexMapper(context);
        RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, doubleBuffer, indexMapper);
        parameters = new ParameterProvider(connectivity, ruleBuilder);
        pivotSelector = new PivotSelector();
        ScaleContext scaleContext = new ScaleContext(pivotSelector, parameters, configReader, auxiliary, multiplier, writer, blockCounter, parameterSet, errorReporter);
        PipelineAdapter adapter = new PipelineAdapter(parameters);
        childIndexer = new ChildIndexer(parameters, countTracker, adapter);
        aggregator = new Aggregator(connectivity);
        ResultRefiner refiner = new ResultRefiner(context, clock, auxiliary, gemm, multiplier, childIndexer, aggregator, errorReporter);
        SolverPipeline pipeline = new SolverPipeline(auxiliary, scaleContext, refiner, writer, errorReporter);
        PivotSelector2 pivotSelector2 = new PivotSelector2(pivotSelector, parameters, configReader, auxiliary, multiplier, writer, blockCounter, parameterSet, errorReporter);
        RatioTester ratioTester = new RatioTester(context, clock, auxiliary, childIndexer, errorReporter);
        HessenbergKernel hessenberg = new HessenbergKernel(connectivity, errorReporter);
        BoundsAdjuster boundsAdjuster = new BoundsAdjuster(auxiliary, hessenberg, blockCounter, errorReporter);
        RevisedSimplexDriver simplexDriver = new RevisedSimplexDriver(gemm, pivotSelector2, ratioTester, boundsAdjuster, writer, errorReporter);
        NormCalculator normCalculator = new NormCalculator(connectivity, normAccumulator);
        BranchIndexer branchIndexer = new BranchIndexer(parameters);
        Scaler scaler = new Scaler(connectivity, parameters, errorReporter);
        BoundsChecker boundsChecker = new BoundsChecker(connectivity, errorReporter);
        ColumnIndex columnIndex = new ColumnIndex(connectivity, errorReporter);
        ExecutionEngine engine = new ExecutionEngine(connectivity, parameters, normCalculator, configReader, errorAccumulator, givens, branchIndexer, scaler, aggregator, boundsChecker, columnIndex, sequencer, errorReporter);
        BlockSizer blockSizer = new BlockSizer(scalingRules, counters);
        this.auxiliary = auxiliary;
        this.gemm = gemm;
        this.multiplier = multiplier;
        this.pipeline = pipeline;
        this.simplexDriver = simplexDriver;
        this.engine = engine;
        this.errorReporter = errorReporter;
        this.blockSizer = blockSizer;
    }
    /// <summary>
    /// Returns early with info set on bad arguments or on a failing leaf or merge step; otherwise
    /// info ends at 0.
    /// </summary>
    public void ComputeHierarchy(int icompq, int qsiz, int n, ref double[] d, int dStart, ref double[] e, int eStart, ref double[] q, int qStart, int ldq, ref double[] qstore, int qstoreStart, int ldqs, ref double[] work, int workStart, ref int[] iwork, int iworkStart, ref int info) {
        int i, j, k, submat, smm1, matsiz, msd2, spm1, spm2, subpbs, tlvls, curr, curlvl, smlsiz, lgn, indxq;
        int curprb = 0;
        int iprmpt = 0;
        int iperm = 0;
        int iqptr = 0;
        int igivpt = 0;
        int igivcl = 0;
        int igivnm = 0;
        int iq = 0;
        int iwrem = 0;
        // Arrays are read 1-based through these offsets: element i of d is d[i + dOff], and entry
        // (r, c) of column-major q is q[r + c*ldq + qOff].
        int dOff = dStart - 1;
        int eOff = eStart - 1;
        int qOff = qStart - 1 - ldq;
        int qstoreOff = qstoreStart - 1 - ldqs;
        int workOff = workStart - 1;
        int iworkOff = iworkStart - 1;
        info = 0;
        // The else-if chain records only the first bad argument, as a negative number giving its
        // position; the log receives that position as a positive value.
        if (icompq < 0 || icompq > 2) {
            info = -1;
        } else if (icompq == 1 && qsiz < Math.Max(0, n)) {
            info = -2;
        } else if (n < 0) {
            info = -3;
        } else if (ldq < Math.Max(1, n)) {
            info = -7;
        } else if (ldqs < Math.Max(1, n)) {
            info = -9;
        }
        if (info != 0) {
            errorReporter.LogError(BinderNames.itd(-100405334), -info);
            return;
        }
        // An empty problem is still argument-checked before returning.
        if (n == 0) {
            return;
        }
        smlsiz = blockSizer.GetBlockSize(9, BinderNames.itd(-100405334), BinderNames.itd(-100406518), 0, 0, 0, 0);
        iwork[1 + iworkOff] = n;
        subpbs = 1;
        tlvls = 0;
        // iwork[1..subpbs] holds piece sizes. The last piece always gets a rounded-up half, so it
        // is the largest, and testing it alone decides whether any piece is still too big.
        while (iwork[subpbs + iworkOff] > smlsiz) {
            // Walking j downward lets size j be split in place into slots 2j-1 (floor half) and 2j
            // (ceil half) before those slots' old values are read. Example: n = 10 with smlsiz 4
            // goes [10] → [5,5] → [2,3,2,3], leaving tlvls at 2.
            for (j = subpbs; j >= 1; j--) {
                iwork[2 * j + iworkOff] = (iwork[j + iworkOff] + 1) / 2;
                iwork[2 * j - 1 + iworkOff] = iwork[j + iworkOff] / 2;
            }
            tlvls++;
            subpbs *= 2;
        }
        // Prefix sums turn sizes into last-row indices, so [2,3,2,3] becomes [2,5,7,10].
        for (j = 2; j <= subpbs; j++) {
            iwork[j + iworkOff] += iwork[j - 1 + iworkOff];
        }
        spm1 = subpbs - 1;
        // At each cut between rows smm1 and submat, |e(smm1)| is taken off both neighbouring
        // diagonal entries. e itself is left in place and is later passed to the merge for that
        // cut.
        for (i = 1; i <= spm1; i++) {
            submat = iwork[i + iworkOff] + 1;
            smm1 = submat - 1;
            d[smm1 + dOff] -= Math.Abs(e[smm1 + eOff]);
            d[submat + dOff] -= Math.Abs(e[smm1 + eOff]);
        }
        indxq = 4 * n + 3;
        if (icompq != 2) {
            // lgn is the ceiling of log2 n, and the increments correct the truncated
            // floating-point logarithm. Example: n = 10 gives 3, then 4 because 8 < 10.
            lgn = Convert.ToInt32(Math.Truncate(Math.Log(Convert.ToDouble(n)) / Math.Log(2.0)));
            if (Math.Pow(2.0, lgn) < n) {
                lgn++;
            }
            if (Math.Pow(2.0, lgn) < n) {
                lgn++;
            }
            // For icompq 0 and 1 the merge tables follow indxq's n entries in iwork: iprmpt and
            // iperm take n*lgn each, iqptr takes n+2, then igivpt and igivcl take n*lgn each.
            iprmpt = indxq + n + 1;
            iperm = iprmpt + n * lgn;
            iqptr = iperm + n * lgn;
            igivpt = iqptr + n + 2;
            igivcl = igivpt + n * lgn;
            igivnm = 1;
            // work is split likewise: 2*n*lgn entries from igivnm, then n²+1 from iq for the leaf
            // blocks, and the rest from iwrem.
            iq = igivnm + 2 * n * lgn;
            iwrem = iq + (int)Math.Pow(n, 2.0) + 1;
            for (i = 0; i <= subpbs; i++) {
                iwork[iprmpt + i + iworkOff] = 1;
                iwork[igivpt + i + iworkOff] = 1;
            }
            // iqptr's first entry of 1 makes the first leaf block start exactly at work[iq].
            iwork[iqptr + iworkOff] = 1;
        }
        curr = 0;
        // Leaf pass: piece i covers rows submat through iwork[i+1], and the first piece starts at
        // row 1.
        for (i = 0; i <= spm1; i++) {
            if (i == 0) {
                submat = 1;
                matsiz = iwork[1 + iworkOff];
            } else {
                submat = iwork[i + iworkOff] + 1;
                matsiz = iwork[i + 1 + iworkOff] - iwork[i + iworkOff];
            }
            if (icompq == 2) {
                // For icompq 2 the leaf result goes straight into q's diagonal block starting at
                // (submat, submat).
                engine.ComputeEigenpairs(BinderNames.itd(-100406505), matsiz, ref d, submat + dOff, ref e, submat + eOff, ref q, submat + submat * ldq + qOff, ldq, ref work, workStart, ref info);
                if (info != 0) {
                    // The failure code packs where the piece starts and its size. Example: submat
                    // 3, matsiz 2 and n 10 give 33 + 3 + 1 = 37.
                    info = submat * (n + 1) + submat + matsiz - 1;
                    return;
                }
            } else {
                // Otherwise the matsiz×matsiz result is placed in work at the start recorded in
                // iwork[iqptr+curr], with leading dimension matsiz.
                engine.ComputeEigenpairs(BinderNames.itd(-100406505), matsiz, ref d, submat + dOff, ref e, submat + eOff, ref work, iq - 1 + iwork[iqptr + curr + iworkOff] + workOff, matsiz, ref work, workStart, ref info);
                if (info != 0) {
                    info = submat * (n + 1) + submat + matsiz - 1;
                    return;
                }
                if (icompq == 1) {
                    // With icompq 1, this piece's qsiz×matsiz columns of q and the leaf block go
                    // to GemmKernel.Multiply with alpha 1 and beta 0, writing the matching columns
                    // of qstore.
                    gemm.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), qsiz, matsiz, matsiz, 1.0, q, 1 + submat * ldq + qOff, ldq, work, iq - 1 + iwork[iqptr + curr + iworkOff] + workOff, matsiz, 0.0, ref qstore, 1 + submat * ldqs + qstoreOff, ldqs);
                }
                // Each block uses matsiz² entries, so the next block starts that far on. Example:
                // sizes 2 then 3 give starts 1, 5 and 14.
                iwork[iqptr + curr + 1 + iworkOff] = iwork[iqptr + curr + iworkOff] + (int)Math.Pow(matsiz, 2.0);
                curr++;
            }
            // indxq gets the local order 1..matsiz for each piece, and the merge calls receive
            // that slice at indxq + submat.
            k = 1;
            for (j = submat; j <= iwork[i + 1 + iworkOff]; j++) {
                iwork[indxq + j + iworkOff] = k;
                k++;
            }
        }
        curlvl = 1;
        // Merge pass: each level joins adjacent pairs of pieces, halving subpbs, while curlvl
        // counts levels from 1 until one piece spans all n rows.
        while (subpbs > 1) {
            spm2 = subpbs - 2;
            for (i = 0; i <= spm2; i += 2) {
                // The first pair starts at row 1, and its left part is exactly the first piece,
                // whose end is iwork[1].
                if (i == 0) {
                    submat = 1;
                    matsiz = iwork[2 + iworkOff];
                    msd2 = iwork[1 + iworkOff];
                    curprb = 0;
                } else {
                    submat = iwork[i + iworkOff] + 1;
                    matsiz = iwork[i + 2 + iworkOff] - iwork[i + iworkOff];
                    // matsiz/2 equals the left part because splitting always gave the left half
                    // the rounded-down size.
                    msd2 = matsiz / 2;
                    curprb++;
                }
                if (icompq == 2) {
                    // The e entry at the cut (row submat+msd2-1) is passed by ref, along with the
                    // pieces' indxq slice and the iwork area just past the subpbs end indices.
                    pipeline.SolveBlock(matsiz, ref d, submat + dOff, ref q, submat + submat * ldq + qOff, ldq, ref iwork, indxq + submat + iworkOff, ref e[submat + msd2 - 1 + eOff], msd2, ref work, workStart, ref iwork, subpbs + 1 + iworkOff, ref info);
                } else {
                    // This path also receives the level counters and every table offset computed
                    // above, so those offsets must stay consistent with that layout.
                    simplexDriver.SolveLinearStep(icompq, matsiz, qsiz, tlvls, curlvl, curprb, ref d, submat + dOff, ref qstore, 1 + submat * ldqs + qstoreOff, ldqs, ref iwork, indxq + submat + iworkOff, ref e[submat + msd2 - 1 + eOff], msd2, ref work, iq + workOff, ref iwork, iqptr + iworkOff, ref iwork, iprmpt + iworkOff, ref iwork, iperm + iworkOff, ref iwork, igivpt + iworkOff, ref iwork, igivcl + iworkOff, ref work, igivnm + workOff, ref work, iwrem + workOff, ref iwork, subpbs + 1 + iworkOff, ref info);
                }
                if (info != 0) {
                    info = submat * (n + 1) + submat + matsiz - 1;
                    return;
                }
                // This compacts the end table for the next level. The write never hits a slot that
                // a later pair in the same level still reads, because i/2+1 is below every index
                // those pairs use.
                iwork[i / 2 + 1 + iworkOff] = iwork[i + 2 + iworkOff];
            }
            subpbs /= 2;
            curlvl++;
        }
        // iwork[indxq+i] now names the row holding the i-th value in final order. Values are
        // gathered into work and copied back to d, and for icompq 1 the matching qstore column
        // becomes column i of q.
        if (icompq == 1) {
            for (i = 1; i <= n; i++) {
                j = iwork[indxq + i + iworkOff];
                work[i + workOff] = d[j + dOff];
                auxiliary.CopyStrided(qsiz, qstore, 1 + j * ldqs + qstoreOff, 1, ref q, 1 + i * ldq + qOff, 1);
            }
            auxiliary.CopyStrided(n, work, workStart, 1, ref d, dStart, 1);
            return;
        }
        if (icompq == 2) {
            for (i = 1; i <= n; i++) {
                j = iwork[indxq + i + iworkOff];
                work[i + workOff] = d[j + dOff];
                // Columns are gathered into work past its first n entries as an n×n block with
                // leading dimension n, then copied over q in one call. Writing straight into q
                // would overwrite columns still to be read.
                auxiliary.CopyStrided(n, q, 1 + j * ldq + qOff, 1, ref work, n * i + 1 + workOff, 1);
            }
            auxiliary.CopyStrided(n, work, workStart, 1, ref d, dStart, 1);
            multiplier.CopyMatrix(BinderNames.itd(-100406414), n, n, work, n + 1 + workOff, n, ref q, qStart, ldq);
            return;
        }
        // icompq 0 reorders only the values.
        for (i = 1; i <= n; i++) {
            j = iwork[indxq + i + iworkOff];
            work[i + workOff] = d[j + dOff];
        }
        auxiliary.CopyStrided(n, work, workStart, 1, ref d, dStart, 1);
    }
}
