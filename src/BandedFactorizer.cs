/*
 * Computes a QR factorization with column pivoting of a column-major matrix held in a flat array
 * with an offset and a leading dimension, using 1-based index arithmetic throughout. Columns the
 * caller flags in the pivot array are moved to the front and factored first without pivoting, and
 * the reflectors from that step are then applied to the trailing columns. The remaining free
 * columns are factored with norm-based pivoting, in blocks while enough columns remain before the
 * crossover point and one column at a time after it. The first work slot doubles as output and
 * returns the largest workspace size any step reported.
 */
using System;
using System.Linq;
using devDept.Meshing;

/// <summary>
/// Holds the collaborators the factorization delegates to; one constructor takes them ready-made
/// and the other builds a complete set.
/// </summary>
sealed class BandedFactorizer
{
    private MeshAssembler assembler;
    private PivotedQrFactorizer qrFactorizer;
    private PivotedQrFactor qrFactor;
    private BlockedMultiplier multiplier;
    private IntSequencer sequencer;
    private ErrorReporter errorReporter;
    private BlockSizer blockSizer;
    private Clock clock;
    public BandedFactorizer(MeshAssembler assembler, PivotedQrFactorizer qrFactorizer, PivotedQrFactor qrFactor, BlockedMultiplier multiplier, IntSequencer sequencer, ErrorReporter errorReporter, BlockSizer blockSizer, Clock clock)
    {
        this.assembler = assembler;
        this.qrFactorizer = qrFactorizer;
        this.qrFactor = qrFactor;
        this.multiplier = multiplier;
        this.sequencer = sequencer;
        this.errorReporter = errorReporter;
        this.blockSizer = blockSizer;
        this.clock = clock;
        return;
    }
    /// <summary>
    /// Creates every dependency locally; connectivity, errors, clockInstance, sequencerInstance,
    /// reflector and sizer are each passed to several collaborators, so those collaborators share
    /// one instance.
    /// </summary>
    public BandedFactorizer()
    {
        ConnectivityMap connectivity;
        ErrorReporter errors;
        Context context;
        ConfigReader config;
        Clock clockInstance;
        IntSequencer sequencerInstance;
        HessenbergKernel hessenberg;
        BlockFactorizer blockFactorizer;
        ParameterProvider parameterProvider;
        ReflectorApplier reflector;
        BlockSizer sizer;
        PivotSelector pivotSelector;
        GemmKernel gemm;
        DiagonalAssembler diagonal;
        BoundaryEnforcer boundary;
        FaceCollector faceCollector;
        ParameterSet parameters;
        AuxiliaryRoutines auxiliary;
        ScalingRules scaling;
        PatchIndex patchIndex;
        CounterSet counters;
        ProductSolver productSolver;
        DoubleBufferB doubleBuffer;
        ColumnMapper columnMapper;
        IndexMapper indexMapper;
        RuleBuilder ruleBuilder;
        BlockPartitioner partitioner;
        MeshAssembler meshAssembler;
        PivotedQrFactorizer pivotedFactorizer;
        PivotedQrFactor pivotedFactor;
        FallbackRunner fallback;
        BlockedMultiplier blockedMultiplier;
        connectivity = new ConnectivityMap();
        errors = new ErrorReporter();
        context = new Context();
        config = new ConfigReader();
        clockInstance = new Clock();
        parameters = new ParameterSet();
        auxiliary = new AuxiliaryRoutines();
        scaling = new ScalingRules();
        counters = new CounterSet();
        sequencerInstance = new IntSequencer();
        pivotSelector = new PivotSelector();
        hessenberg = new HessenbergKernel(connectivity, errors);
        patchIndex = new PatchIndex(errors);
        blockFactorizer = new BlockFactorizer(hessenberg, patchIndex, connectivity);
        columnMapper = new ColumnMapper(context);
        doubleBuffer = new DoubleBufferB(context);
        indexMapper = new IndexMapper(context);
        ruleBuilder = new RuleBuilder(context, columnMapper, doubleBuffer, indexMapper);
        parameterProvider = new ParameterProvider(connectivity, ruleBuilder);
        reflector = new ReflectorApplier(parameterProvider, config, clockInstance, parameters);
        productSolver = new ProductSolver(blockFactorizer, reflector, errors);
        gemm = new GemmKernel(connectivity, errors);
        diagonal = new DiagonalAssembler(connectivity, errors);
        boundary = new BoundaryEnforcer(connectivity, auxiliary, gemm, diagonal);
        partitioner = new BlockPartitioner(connectivity, errors);
        faceCollector = new FaceCollector(hessenberg, partitioner, connectivity);
        sizer = new BlockSizer(scaling, counters);
        meshAssembler = new MeshAssembler(productSolver, boundary, faceCollector, errors, sizer);
        pivotedFactorizer = new PivotedQrFactorizer(blockFactorizer, reflector, sequencerInstance, pivotSelector, parameterProvider, clockInstance);
        pivotedFactor = new PivotedQrFactor(gemm, hessenberg, reflector, sequencerInstance, pivotSelector, parameterProvider, clockInstance);
        fallback = new FallbackRunner(connectivity, blockFactorizer, errors);
        blockedMultiplier = new BlockedMultiplier(connectivity, sizer, boundary, faceCollector, fallback, errors);
        this.assembler = meshAssembler;
        this.qrFactorizer = pivotedFactorizer;
        this.qrFactor = pivotedFactor;
        this.multiplier = blockedMultiplier;
        this.sequencer = sequencerInstance;
        this.errorReporter = errors;
        this.blockSizer = sizer;
        this.clock = clockInstance;
        return;
    }
    /// <summary>
    /// On entry a nonzero pivots entry marks a column to factor first; on exit entry j holds the
    /// original index of the column now in position j. tau receives reflector scalars, info 0 or
    /// the negated position of the first bad argument, and workSize -1 asks only for the workspace
    /// size.
    /// </summary>
    public void FactorizeBanded(int rows, int columns, ref double[] matrix, int matrixOffset, int leadingDim, ref int[] pivots, int pivotOffset, ref double[] tau, int tauOffset, ref double[] work, int workOffset, int workSize, ref int info)
    {
        int column;
        int fixedCount;
        int workBase;
        int workUsed;
        int blockSize;
        int freeColumns;
        int pivotBase;
        int minDim;
        int fixedRows;
        int matrixBase;
        int crossover;
        int freeRows;
        int freeMin;
        bool query = default(bool);
        int blockColumns;
        int optimalWork;
        int minWorkspace;
        int minBlock;
        int topLimit;
        int tauBase;
        int factored = 0;
        query = false;
        workUsed = 0;
        column = 0;
        blockColumns = 0;
        optimalWork = 0;
        minDim = 0;
        minWorkspace = 0;
        fixedRows = 0;
        blockSize = 0;
        minBlock = 0;
        fixedCount = 0;
        crossover = 0;
        freeRows = 0;
        freeMin = 0;
        freeColumns = 0;
        topLimit = 0;
        // With these bases 1-based (i, j) addresses matrixOffset + (i-1) + (j-1)*leadingDim, so
        // (1,1) is matrixOffset and (2,3) is matrixOffset + 1 + 2*leadingDim.
        matrixBase = -1 - leadingDim + matrixOffset;
        pivotBase = -1 + pivotOffset;
        tauBase = -1 + tauOffset;
        workBase = -1 + workOffset;
        info = 0;
        // A query still checks the arguments and stores the size, but factors nothing.
        query = workSize == -1;
        if (rows < 0)
            info = -1;
        else if (columns < 0)
            info = -2;
        else if (leadingDim < Math.Max(1, rows))
            info = -4;
        if (info == 0)
        {
            minDim = Math.Min(rows, columns);
            if (minDim == 0)
            {
                workUsed = 1;
                optimalWork = 1;
            }
            else
            {
                // 3*columns+1 is the smallest accepted workspace; the optimum adds a block of
                // columns, e.g. columns = 10 and blockSize = 32 give 2*10 + 11*32 = 372.
                workUsed = 3 * columns + 1;
                blockSize = this.blockSizer.GetBlockSize(1, "DGSQRF", " ", rows, columns, -1, -1);
                optimalWork = 2 * columns + (columns + 1) * blockSize;
            }
            work[1 + workBase] = optimalWork;
            // Too little workspace is an error only outside a query, so a query with workSize -1
            // still gets its answer.
            if (workSize < workUsed && !query)
                info = -8;
        }
        if (info != 0)
        {
            // Reports the positive argument position: 1 for rows, 2 for columns, 4 for leadingDim,
            // 8 for workSize.
            this.errorReporter.LogError("DGESDD", -info);
            return;
        }
        if (query)
            return;
        // An empty matrix needs no work; work[workOffset] already holds 1.
        if (minDim == 0)
            return;
        // fixedCount is the next front position for a flagged column. With pivots 0,1,0: column 1
        // gets 1, column 2 is flagged and swapped into position 1, and the result is 2,1,3 with
        // one fixed column.
        fixedCount = 1;
        for (column = 1; column <= columns; column++)
        {
            if (pivots[column + pivotBase] != 0)
            {
                if (column != fixedCount)
                {
                    this.sequencer.SwapVectors(rows, ref matrix, 1 + column * leadingDim + matrixBase, 1, ref matrix, 1 + fixedCount * leadingDim + matrixBase, 1);
                    // Position column takes the original index of the column it received; that
                    // entry was already rewritten earlier in the loop, because fixedCount <
                    // column.
                    pivots[column + pivotBase] = pivots[fixedCount + pivotBase];
                    pivots[fixedCount + pivotBase] = column;
                }
                else
                    pivots[column + pivotBase] = column;
                fixedCount = fixedCount + 1;
            }
            else
                pivots[column + pivotBase] = column;
        }
        // The loop leaves fixedCount one past the last flagged column, so this makes it the count
        // of flagged columns.
        fixedCount = fixedCount - 1;
        if (fixedCount > 0)
        {
            fixedRows = Math.Min(rows, fixedCount);
            // At most rows flagged columns can yield reflectors, hence the Min with rows.
            this.assembler.FactorizeBlocked(rows, fixedRows, ref matrix, matrixOffset, leadingDim, ref tau, tauOffset, ref work, workOffset, workSize, ref info);
            // Each callee reports its own workspace need in work[workOffset]; keeping the maximum
            // makes the final value cover every step.
            workUsed = Math.Max(workUsed, Convert.ToInt32(Math.Truncate(work[1 + workBase])));
            if (fixedRows < columns)
            {
                // Applies the fixed block's reflectors to the columns after fixedRows, so the
                // later norms and pivoting see updated columns; both mode arguments come from
                // BinderNames.itd.
                this.multiplier.MultiplyMatrices(BinderNames.itd(-100406731), BinderNames.itd(-100406701), rows, columns - fixedRows, fixedRows, ref matrix, matrixOffset, leadingDim, tau, tauOffset, ref matrix, 1 + (fixedRows + 1) * leadingDim + matrixBase, leadingDim, ref work, workOffset, workSize, ref info);
                workUsed = Math.Max(workUsed, Convert.ToInt32(Math.Truncate(work[1 + workBase])));
            }
        }
        if (fixedCount < minDim)
        {
            // Only the trailing (rows - fixedCount) by (columns - fixedCount) part still needs
            // pivoted factoring.
            freeRows = rows - fixedCount;
            freeColumns = columns - fixedCount;
            freeMin = minDim - fixedCount;
            blockSize = this.blockSizer.GetBlockSize(1, "DGSQRF", " ", freeRows, freeColumns, -1, -1);
            minBlock = 2;
            crossover = 0;
            // Blocking is considered only for a block larger than 1 and smaller than the free
            // square size; crossover, from query kind 3, is the number of trailing columns left to
            // the unblocked routine.
            if (blockSize > 1 && blockSize < freeMin)
            {
                crossover = Math.Max(0, this.blockSizer.GetBlockSize(3, "DGSQRF", " ", freeRows, freeColumns, -1, -1));
                if (crossover < freeMin)
                {
                    minWorkspace = 2 * freeColumns + (freeColumns + 1) * blockSize;
                    workUsed = Math.Max(workUsed, minWorkspace);
                    if (workSize < minWorkspace)
                    {
                        // A short workspace shrinks the block to fit: freeColumns = 10 and
                        // workSize = 200 give (200 - 20) / 11 = 16, while minBlock from query kind
                        // 2 sets the smallest block still used.
                        blockSize = (workSize - 2 * freeColumns) / (freeColumns + 1);
                        minBlock = Math.Max(2, this.blockSizer.GetBlockSize(2, "DGSQRF", " ", freeRows, freeColumns, -1, -1));
                    }
                }
            }
            for (column = fixedCount + 1; column <= columns; column++)
            {
                // Two copies of each free column's norm below the fixed rows are stored, in
                // work[column] and work[columns + column], and passed to the factoring routines as
                // separate arrays.
                work[column + workBase] = this.clock.EuclideanNorm(freeRows, matrix, fixedCount + 1 + column * leadingDim + matrixBase, 1);
                work[columns + column + workBase] = work[column + workBase];
            }
            // If the block fell below minBlock, every free column goes to the unblocked routine.
            if (blockSize >= minBlock && blockSize < freeMin && crossover < freeMin)
            {
                column = fixedCount + 1;
                topLimit = minDim - crossover;
                while (column <= topLimit)
                {
                    // The last block is cut short so no block passes topLimit = minDim -
                    // crossover.
                    blockColumns = Math.Min(blockSize, topLimit - column + 1);
                    // Work is split into the two norm copies, then scratch areas at 2*columns + 1
                    // and 2*columns + blockColumns + 1; factored reports how many columns were
                    // finished.
                    this.qrFactor.FactorColumns(rows, columns - column + 1, column - 1, blockColumns, ref factored, ref matrix, 1 + column * leadingDim + matrixBase, leadingDim, ref pivots, column + pivotBase, ref tau, column + tauBase, ref work, column + workBase, ref work, columns + column + workBase, ref work, 2 * columns + 1 + workBase, ref work, 2 * columns + blockColumns + 1 + workBase, columns - column + 1);
                    // Advancing by factored rather than blockColumns lets the callee stop partway
                    // through a block.
                    column = column + factored;
                }
            }
            else
                column = fixedCount + 1;
            if (column <= minDim)
            {
                // Finishes the free columns the blocked loop left, up to minDim, with the same
                // norm arrays.
                this.qrFactorizer.UpdatePivotedColumns(rows, columns - column + 1, column - 1, ref matrix, 1 + column * leadingDim + matrixBase, leadingDim, ref pivots, column + pivotBase, ref tau, column + tauBase, ref work, column + workBase, ref work, columns + column + workBase, ref work, 2 * columns + 1 + workBase);
            }
        }
        // Overwrites the entry value with the largest need seen, so the caller can size the next
        // call.
        work[1 + workBase] = workUsed;
    }
}
