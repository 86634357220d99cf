/*
 * Applies the orthogonal transform held as elementary reflectors in `a` (with scalars in `tau`) to
 * the matrix `c`, from the left or the right, plain or transposed, and writes the result back into
 * `c`. After checking arguments and reporting the optimal workspace size, it either hands the
 * whole job to the unblocked `FallbackRunner` or walks the reflectors in blocks. For each block,
 * `FaceCollector` builds a triangular factor in the shared `triangularFactor` buffer, and
 * `BoundaryEnforcer` then applies that block to the trailing part of `c`. The block order depends
 * on `side` and `trans`.
 */
using System;

sealed class BlockedMultiplier
{
    ConnectivityMap connectivity;
    BlockSizer blockSizer;
    BoundaryEnforcer boundaryEnforcer;
    FaceCollector faceCollector;
    FallbackRunner fallback;
    ErrorReporter errorReporter;
    /// <summary>
    /// Holds the triangular factor for one block: 4160 = 65 * 64, room for up to 64 columns at
    /// leading dimension 65. This matches the cap of 64 on the block size and the 65 passed with
    /// every use. It is reused and overwritten for each block and each call.
    /// </summary>
    double[] triangularFactor = new double[4160];
    public BlockedMultiplier(ConnectivityMap connectivityMap, BlockSizer sizer, BoundaryEnforcer enforcer, FaceCollector collector, FallbackRunner fallbackRunner, ErrorReporter reporter)
    {
        connectivity = connectivityMap;
        blockSizer = sizer;
        boundaryEnforcer = enforcer;
        faceCollector = collector;
        fallback = fallbackRunner;
        errorReporter = reporter;
    }
    /// <summary>
    /// Builds a default set of collaborators in which every component that takes a
    /// `ConnectivityMap` or `ErrorReporter` shares the same instance.
    /// </summary>
    public BlockedMultiplier()
    {
        ConnectivityMap connectivityMap = new ConnectivityMap();
        ScalingRules scalingRules = new ScalingRules();
        CounterSet counters = new CounterSet();
        AuxiliaryRoutines auxiliary = new AuxiliaryRoutines();
        ErrorReporter reporter = new ErrorReporter();
        BlockSizer sizer = new BlockSizer(scalingRules, counters);
        GemmKernel gemmKernel = new GemmKernel(connectivityMap, reporter);
        DiagonalAssembler diagonalAssembler = new DiagonalAssembler(connectivityMap, reporter);
        BoundaryEnforcer enforcer = new BoundaryEnforcer(connectivityMap, auxiliary, gemmKernel, diagonalAssembler);
        HessenbergKernel hessenberg = new HessenbergKernel(connectivityMap, reporter);
        BlockPartitioner partitioner = new BlockPartitioner(connectivityMap, reporter);
        FaceCollector collector = new FaceCollector(hessenberg, partitioner, connectivityMap);
        PatchIndex patchIndex = new PatchIndex(reporter);
        BlockFactorizer factorizer = new BlockFactorizer(hessenberg, patchIndex, connectivityMap);
        FallbackRunner fallbackRunner = new FallbackRunner(connectivityMap, factorizer, reporter);
        connectivity = connectivityMap;
        blockSizer = sizer;
        boundaryEnforcer = enforcer;
        faceCollector = collector;
        fallback = fallbackRunner;
        errorReporter = reporter;
    }
    /// <summary>
    /// Arrays are read 1-based and column-major through their offsets. On return `info` is 0 or
    /// minus the position of the first bad argument. `lwork` of -1 only asks for the workspace
    /// size.
    /// </summary>
    public void MultiplyMatrices(string side, string trans, int rows, int columns, int reflectorCount, ref double[] a, int aOffset, int lda, double[] tau, int tauOffset, ref double[] c, int cOffset, int ldc, ref double[] work, int workOffset, int lwork, ref int info)
    {
        int index, blockSize;
        bool left = false;
        int workRows, order;
        bool noTranspose;
        int lastIndex, step;
        bool queryOnly = false;
        noTranspose = false;
        index = 0;
        int firstIndex = 0;
        lastIndex = 0;
        step = 0;
        int blockWidth = 0;
        int rowStart = 0;
        int workNeeded, columnStart, ldWork, optimalWork, rowCount, minBlock, columnCount, workShift, tOffset, aShift, tauShift, cShift;
        int fallbackInfo = 0;
        workNeeded = 0;
        columnStart = 0;
        ldWork = 0;
        optimalWork = 0;
        rowCount = 0;
        blockSize = 0;
        minBlock = 0;
        columnCount = 0;
        order = 0;
        workRows = 0;
        tOffset = 0;
        // These shifts turn 1-based indices into flat positions: element (i, j) of `a` is `a[i +
        // j*lda + aShift]`, so (1, 1) lands on `aOffset`. The same holds for `c` with `ldc`, and
        // for `tau` and `work` with a single index.
        aShift = -1 - lda + aOffset;
        tauShift = -1 + tauOffset;
        cShift = -1 - ldc + cOffset;
        workShift = -1 + workOffset;
        // Only the first character of `side` and `trans` is compared.
        side = side.Substring(0, 1);
        trans = trans.Substring(0, 1);
        info = 0;
        left = connectivity.Matches(side, BinderNames.itd(-100406465));
        noTranspose = connectivity.Matches(trans, BinderNames.itd(-100406489));
        queryOnly = lwork == -1;
        // `order` is the dimension the reflectors act on: `rows` from the left, `columns` from the
        // right. `workRows` is the other dimension and gives the workspace length per block
        // column.
        if (left)
        {
            order = rows;
            workRows = columns;
        }
        else
        {
            order = columns;
            workRows = rows;
        }
        if (!left && !connectivity.Matches(side, BinderNames.itd(-100406364)))
        {
            info = -1;
        }
        else if (!noTranspose && !connectivity.Matches(trans, BinderNames.itd(-100406757)))
        {
            info = -2;
        }
        else if (rows < 0)
        {
            info = -3;
        }
        else if (columns < 0)
        {
            info = -4;
        }
        else if (reflectorCount < 0 || reflectorCount > order)
        {
            info = -5;
        }
        else if (lda < Math.Max(1, order))
        {
            info = -7;
        }
        else if (ldc < Math.Max(1, rows))
        {
            info = -10;
        }
        else if (lwork < Math.Max(1, workRows) && !queryOnly)
        {
            info = -12;
        }
        if (info == 0)
        {
            // The block size is capped at 64 so a block fits `triangularFactor`. The optimal
            // workspace is `workRows * blockSize`; for example, 100 * 32 = 3200, stored in the
            // first work slot even for a size query.
            blockSize = Math.Min(64, blockSizer.GetBlockSize(1, BinderNames.itd(-100407029), side + trans, rows, columns, reflectorCount, -1));
            optimalWork = Math.Max(1, workRows) * blockSize;
            work[1 + workShift] = optimalWork;
        }
        if (info != 0)
        {
            errorReporter.LogError(BinderNames.itd(-100407029), -info);
            return;
        }
        if (queryOnly)
        {
            return;
        }
        // With nothing to apply, the method reports a minimal workspace of 1 and leaves `c`
        // unchanged.
        if (rows == 0 || columns == 0 || reflectorCount == 0)
        {
            work[1 + workShift] = 1.00000000000000e+000;
            return;
        }
        minBlock = 2;
        ldWork = workRows;
        // If blocking is worthwhile but `lwork` is too small, the block shrinks to the number of
        // columns the workspace can hold. For example, `lwork` 500 with `workRows` 100 gives 5.
        // `minBlock` then comes from a second sizer query and is at least 2.
        if (blockSize > 1 && blockSize < reflectorCount)
        {
            workNeeded = workRows * blockSize;
            if (lwork < workNeeded)
            {
                blockSize = lwork / ldWork;
                minBlock = Math.Max(2, blockSizer.GetBlockSize(2, BinderNames.itd(-100407029), side + trans, rows, columns, reflectorCount, -1));
            }
        }
        else
        {
            workNeeded = workRows;
        }
        // The unblocked path is used when the block is below `minBlock` or a single block would
        // cover all reflectors. Its status goes to `fallbackInfo`, not `info`.
        if (blockSize < minBlock || blockSize >= reflectorCount)
        {
            fallback.MultiplyByQ(side, trans, rows, columns, reflectorCount, ref a, aOffset, lda, tau, tauOffset, ref c, cOffset, ldc, ref work, workOffset, ref fallbackInfo);
        }
        else
        {
            // Blocks run forward from 1 for left-with-transpose or right-without-transpose, and
            // backward otherwise. Going backward, reflectorCount 10 and blockSize 4 give
            // firstIndex (9/4)*4+1 = 9, so the blocks start at 9, 5 and 1 with widths 2, 4 and 4.
            if (left && !noTranspose || !left & noTranspose)
            {
                firstIndex = 1;
                lastIndex = reflectorCount;
                step = blockSize;
            }
            else
            {
                firstIndex = (reflectorCount - 1) / blockSize * blockSize + 1;
                lastIndex = 1;
                step = -blockSize;
            }
            // The dimension of `c` that the reflectors do not act on stays whole. The other
            // dimension is narrowed for each block inside the loop.
            if (left)
            {
                columnCount = columns;
                columnStart = 1;
            }
            else
            {
                rowCount = rows;
                rowStart = 1;
            }
            index = firstIndex;
            while (step >= 0 ? index <= lastIndex : index >= lastIndex)
            {
                blockWidth = Math.Min(blockSize, reflectorCount - index + 1);
                // Forms the factor from the block's reflectors, which are stored in `a` from
                // diagonal position (index, index) down `order - index + 1` rows, using the `tau`
                // entries from `index` onward.
                faceCollector.FormTriangularFactor(BinderNames.itd(-100406569), BinderNames.itd(-100406591), order - index + 1, blockWidth, ref a, index + index * lda + aShift, lda, tau, index + tauShift, ref triangularFactor, tOffset, 65);
                // A block starting at `index` touches only rows (or columns) from `index` onward,
                // so only that trailing part of `c` is passed on.
                if (left)
                {
                    rowCount = rows - index + 1;
                    rowStart = index;
                }
                else
                {
                    columnCount = columns - index + 1;
                    columnStart = index;
                }
                // `work` serves as scratch with leading dimension `ldWork` while the block is
                // applied.
                boundaryEnforcer.ApplyBlockReflector(side, trans, BinderNames.itd(-100406569), BinderNames.itd(-100406591), rowCount, columnCount, blockWidth, a, index + index * lda + aShift, lda, triangularFactor, tOffset, 65, ref c, rowStart + columnStart * ldc + cShift, ldc, ref work, workOffset, ldWork);
                index += step;
            }
        }
        // The optimal size is stored again because the fallback and block updates used `work` as
        // scratch and overwrote its first slot.
        work[1 + workShift] = optimalWork;
    }
}
