/*
 * Applies, or undoes, the left and right singular vectors of a divide-and-conquer decomposition to
 * `rhsCount` right-hand sides in `b`, using `bx` as the second buffer. `TransformPlanner` first
 * lays out a binary tree of subproblems in `iwork`. With `direction` 0, leaf blocks are multiplied
 * by `u`, the centre rows are copied, and `PassRunner` merges levels from the bottom up. With
 * `direction` 1, `PassRunner` works from the root down first, and the leaves are then multiplied
 * by `vt`. Both paths read the same per-level columns of the tree data.
 */
using System;
using devDept.Meshing;

sealed class FftRunner
{
    AuxiliaryRoutines auxiliary;
    GemmKernel gemm;
    PassRunner passRunner;
    TransformPlanner planner;
    ErrorReporter errors;
    public FftRunner(AuxiliaryRoutines auxiliaryRoutines, GemmKernel gemmKernel, PassRunner runner, TransformPlanner transformPlanner, ErrorReporter errorReporter)
    {
        auxiliary = auxiliaryRoutines;
        gemm = gemmKernel;
        passRunner = runner;
        planner = transformPlanner;
        errors = errorReporter;
    }
    /// <summary>
    /// Wires a default collaborator graph; one `ConnectivityMap`, `ErrorReporter` and `Context` are
    /// shared by the components built here.
    /// </summary>
    public FftRunner()
    {
        AuxiliaryRoutines auxiliaryRoutines = new AuxiliaryRoutines();
        ConnectivityMap connectivity = new ConnectivityMap();
        ErrorReporter errorReporter = new ErrorReporter();
        Context context = new Context();
        BlockCounter blockCounter = new BlockCounter();
        ParameterSet parameterSet = new ParameterSet();
        Clock clock = new Clock();
        TransformPlanner transformPlanner = new TransformPlanner();
        GemmKernel gemmKernel = new GemmKernel(connectivity, errorReporter);
        HessenbergKernel hessenberg = new HessenbergKernel(connectivity, errorReporter);
        MatrixMultiplier multiplier = new MatrixMultiplier(connectivity);
        ColumnMapper columnMapper = new ColumnMapper(context);
        DoubleBufferB doubleBuffer = new DoubleBufferB(context);
        IndexMapper indexMapper = new IndexMapper(context);
        RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, doubleBuffer, indexMapper);
        ParameterProvider parameterProvider = new ParameterProvider(connectivity, ruleBuilder);
        Scaler scaler = new Scaler(connectivity, parameterProvider, errorReporter);
        PassRunner runner = new PassRunner(auxiliaryRoutines, hessenberg, multiplier, scaler, blockCounter, parameterSet, errorReporter, context, clock);
        auxiliary = auxiliaryRoutines;
        gemm = gemmKernel;
        passRunner = runner;
        planner = transformPlanner;
        errors = errorReporter;
    }
    /// <summary>
    /// Reports the first bad argument as minus its position in `info`. `info` is also passed on to
    /// every `PassRunner` call.
    /// </summary>
    public void ExecuteButterflies(int direction, int minBlockSize, int order, int rhsCount, ref double[] b, int bOffset, int ldb, ref double[] bx, int bxOffset, int ldbx, double[] u, int uOffset, int ldu, double[] vt, int vtOffset, int[] k, int kOffset, double[] difl, int diflOffset, double[] difr, int difrOffset, double[] z, int zOffset, double[] poles, int polesOffset, int[] givptr, int givptrOffset, int[] givcol, int givcolOffset, int ldgcol, int[] perm, int permOffset, double[] givnum, int givnumOffset, double[] cosines, int cosinesOffset, double[] sines, int sinesOffset, ref double[] work, int workOffset, ref int[] iwork, int iworkOffset, ref int info)
    {
        int leftStart;
        int node = 0;
        int level, iworkShift, center, givensIndex, leftSize, doubleLevel, rightSize, rightStart;
        int subproblem = 0;
        center = 0;
        int levelNode = 0;
        int centerBase = 0;
        givensIndex = 0;
        int firstNode = 0;
        int lastNode = 0;
        level = 0;
        doubleLevel = 0;
        int leftBase, bShift, bxShift;
        int nodeCount = 0;
        leftBase = 0;
        int rightBase = 0;
        leftSize = 0;
        leftStart = 0;
        int extraRow, rightRows;
        int leftRows = 0;
        int levelCount = 0;
        rightSize = 0;
        rightStart = 0;
        rightRows = 0;
        extraRow = 0;
        // Each shift maps a 1-based (row, column) to a flat index, as in `b[i + j*ldb + bShift]`.
        // `vt`, `difl`, `difr`, `z`, `poles` and `givnum` all use leading dimension `ldu`; `perm`
        // and `givcol` use `ldgcol`.
        bShift = -1 - ldb + bOffset;
        bxShift = -1 - ldbx + bxOffset;
        int uShift = -1 - ldu + uOffset;
        int vtShift = -1 - ldu + vtOffset;
        int kShift = -1 + kOffset;
        int diflShift = -1 - ldu + diflOffset;
        int difrShift = -1 - ldu + difrOffset;
        int zShift = -1 - ldu + zOffset;
        int polesShift = -1 - ldu + polesOffset;
        int givptrShift = -1 + givptrOffset;
        int givcolShift = -1 - ldgcol + givcolOffset;
        int permShift = -1 - ldgcol + permOffset;
        int givnumShift = -1 - ldu + givnumOffset;
        int cosinesShift = -1 + cosinesOffset;
        int sinesShift = -1 + sinesOffset;
        iworkShift = -1 + iworkOffset;
        info = 0;
        // Checks run in argument order, so only the first failure is reported.
        if (direction < 0 || direction > 1)
        {
            info = -1;
        }
        else if (minBlockSize < 3)
        {
            info = -2;
        }
        else if (order < minBlockSize)
        {
            info = -3;
        }
        else if (rhsCount < 1)
        {
            info = -4;
        }
        else if (ldb < order)
        {
            info = -6;
        }
        else if (ldbx < order)
        {
            info = -8;
        }
        else if (ldu < order)
        {
            info = -10;
        }
        else if (ldgcol < order)
        {
            info = -19;
        }
        if (info != 0)
        {
            errors.LogError(BinderNames.itd(-100405595), -info);
            return;
        }
        // `iwork` is split into three runs of length `order`: node centres from 1, left sizes from
        // `1 + order`, and right sizes from `1 + 2*order`. The planner fills them and returns
        // `levelCount` and `nodeCount`.
        centerBase = 1;
        leftBase = centerBase + order;
        rightBase = leftBase + order;
        planner.BuildSubproblemTree(order, ref levelCount, ref nodeCount, ref iwork, centerBase + iworkShift, ref iwork, leftBase + iworkShift, ref iwork, rightBase + iworkShift, minBlockSize);
        if (direction != 1)
        {
            // Nodes are numbered level by level, so the leaves are the last half; for example,
            // `nodeCount` 7 gives leaves 4 to 7. Each leaf's left and right blocks of `b` are
            // multiplied by the matching square block of `u` into `bx`.
            node = (nodeCount + 1) / 2;
            for (; node <= nodeCount; node++)
            {
                subproblem = node - 1;
                center = iwork[centerBase + subproblem + iworkShift];
                leftSize = iwork[leftBase + subproblem + iworkShift];
                rightSize = iwork[rightBase + subproblem + iworkShift];
                leftStart = center - leftSize;
                rightStart = center + 1;
                gemm.Multiply(BinderNames.itd(-100406757), BinderNames.itd(-100406489), leftSize, rhsCount, leftSize, 1.00000000000000e+000, u, leftStart + ldu + uShift, ldu, b, leftStart + ldb + bShift, ldb, 0.00000000000000e+000, ref bx, leftStart + ldbx + bxShift, ldbx);
                gemm.Multiply(BinderNames.itd(-100406757), BinderNames.itd(-100406489), rightSize, rhsCount, rightSize, 1.00000000000000e+000, u, rightStart + ldu + uShift, ldu, b, rightStart + ldb + bShift, ldb, 0.00000000000000e+000, ref bx, rightStart + ldbx + bxShift, ldbx);
            }
            // The centre row of each node belongs to no leaf block, so it is copied from `b` to
            // `bx` directly.
            node = 1;
            for (; node <= nodeCount; node++)
            {
                center = iwork[centerBase + node - 1 + iworkShift];
                auxiliary.CopyStrided(rhsCount, b, center + ldb + bShift, ldb, ref bx, center + ldbx + bxShift, ldbx);
            }
            // `givensIndex` starts at `2^levelCount` and is decremented before each use. For 3
            // levels, nodes 4..7 get 7..4, nodes 2..3 get 3..2, and node 1 gets 1. The `direction`
            // 1 path gives each node the same index.
            givensIndex = (int)Math.Pow(2.00000000000000e+000, levelCount);
            extraRow = 0;
            level = levelCount;
            for (; level >= 1; level += -1)
            {
                // Level L holds nodes `2^(L-1)` through `2^L - 1`, and level 1 holds only the
                // root. Per-level data sits in column L for `perm`, `difl` and `z`, and in column
                // `2L - 1` for `givcol`, `givnum`, `poles` and `difr`.
                doubleLevel = 2 * level - 1;
                if (level == 1)
                {
                    firstNode = 1;
                    lastNode = 1;
                }
                else
                {
                    firstNode = (int)Math.Pow(2.00000000000000e+000, level - 1);
                    lastNode = 2 * firstNode - 1;
                }
                node = firstNode;
                for (; node <= lastNode; node++)
                {
                    levelNode = node - 1;
                    center = iwork[centerBase + levelNode + iworkShift];
                    leftSize = iwork[leftBase + levelNode + iworkShift];
                    rightSize = iwork[rightBase + levelNode + iworkShift];
                    leftStart = center - leftSize;
                    rightStart = center + 1;
                    givensIndex--;
                    // On this path `bx` is passed as the first array and `b` as the second; the
                    // `direction` 1 path swaps that order. `extraRow` stays 0 here.
                    passRunner.ApplySingularVectors(direction, leftSize, rightSize, extraRow, rhsCount, ref bx, leftStart + ldbx + bxShift, ldbx, ref b, leftStart + ldb + bShift, ldb, perm, leftStart + level * ldgcol + permShift, givptr[givensIndex + givptrShift], givcol, leftStart + doubleLevel * ldgcol + givcolShift, ldgcol, givnum, leftStart + doubleLevel * ldu + givnumShift, ldu, poles, leftStart + doubleLevel * ldu + polesShift, difl, leftStart + level * ldu + diflShift, difr, leftStart + doubleLevel * ldu + difrShift, z, leftStart + level * ldu + zShift, k[givensIndex + kShift], cosines[givensIndex + cosinesShift], sines[givensIndex + sinesShift], ref work, workOffset, ref info);
                }
            }
            return;
        }
        // The `direction` 1 path goes from the root down, and each level is walked from its last
        // node to its first so that `givensIndex` counts up 1, 2, 3, and so on.
        givensIndex = 0;
        level = 1;
        for (; level <= levelCount; level++)
        {
            doubleLevel = 2 * level - 1;
            if (level == 1)
            {
                firstNode = 1;
                lastNode = 1;
            }
            else
            {
                firstNode = (int)Math.Pow(2.00000000000000e+000, level - 1);
                lastNode = 2 * firstNode - 1;
            }
            node = lastNode;
            for (; node >= firstNode; node += -1)
            {
                levelNode = node - 1;
                center = iwork[centerBase + levelNode + iworkShift];
                leftSize = iwork[leftBase + levelNode + iworkShift];
                rightSize = iwork[rightBase + levelNode + iworkShift];
                leftStart = center - leftSize;
                rightStart = center + 1;
                // Only the last node of each level passes `extraRow` 0; every other node passes 1.
                if (node == lastNode)
                {
                    extraRow = 0;
                }
                else
                {
                    extraRow = 1;
                }
                givensIndex++;
                passRunner.ApplySingularVectors(direction, leftSize, rightSize, extraRow, rhsCount, ref b, leftStart + ldb + bShift, ldb, ref bx, leftStart + ldbx + bxShift, ldbx, perm, leftStart + level * ldgcol + permShift, givptr[givensIndex + givptrShift], givcol, leftStart + doubleLevel * ldgcol + givcolShift, ldgcol, givnum, leftStart + doubleLevel * ldu + givnumShift, ldu, poles, leftStart + doubleLevel * ldu + polesShift, difl, leftStart + level * ldu + diflShift, difr, leftStart + doubleLevel * ldu + difrShift, z, leftStart + level * ldu + zShift, k[givensIndex + kShift], cosines[givensIndex + cosinesShift], sines[givensIndex + sinesShift], ref work, workOffset, ref info);
            }
        }
        node = (nodeCount + 1) / 2;
        for (; node <= nodeCount; node++)
        {
            subproblem = node - 1;
            center = iwork[centerBase + subproblem + iworkShift];
            leftSize = iwork[leftBase + subproblem + iworkShift];
            rightSize = iwork[rightBase + subproblem + iworkShift];
            // On this path each `vt` leaf block is one row and column larger than the `u` block:
            // the left block always, and the right block except for the last leaf. For example,
            // `leftSize` 5 uses a 6-by-6 block.
            leftRows = leftSize + 1;
            if (node == nodeCount)
            {
                rightRows = rightSize;
            }
            else
            {
                rightRows = rightSize + 1;
            }
            leftStart = center - leftSize;
            rightStart = center + 1;
            gemm.Multiply(BinderNames.itd(-100406757), BinderNames.itd(-100406489), leftRows, rhsCount, leftRows, 1.00000000000000e+000, vt, leftStart + ldu + vtShift, ldu, b, leftStart + ldb + bShift, ldb, 0.00000000000000e+000, ref bx, leftStart + ldbx + bxShift, ldbx);
            gemm.Multiply(BinderNames.itd(-100406757), BinderNames.itd(-100406489), rightRows, rhsCount, rightRows, 1.00000000000000e+000, vt, rightStart + ldu + vtShift, ldu, b, rightStart + ldb + bShift, ldb, 0.00000000000000e+000, ref bx, rightStart + ldbx + bxShift, ldbx);
        }
    }
}
