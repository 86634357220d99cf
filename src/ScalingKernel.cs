/// <summary>
/// Rewrites a square matrix in place around the index range low..high and then hands the middle
/// block to BandedEigenSolver. ReduceRankStep validates its arguments and stores an estimated work
/// size in work[1], returning there for a query. Otherwise it shifts columns low..high-1 one place
/// right while zeroing rows outside the copied range, and turns the columns outside that range into
/// identity columns. It then passes the reducedSize-square block at (low + 1, low + 1), with tau
/// from element low, to ReduceBandedSymmetric. The default constructor assembles the collaborator
/// graph, sharing one ErrorReporter and one BlockSizer between the solver and this class.
/// </summary>
internal sealed class ScalingKernel
{
    private BandedEigenSolver eigenSolver;

    private ErrorReporter errorReporter;

    private BlockSizer blockSizer;

    public ScalingKernel(BandedEigenSolver solver, ErrorReporter reporter, BlockSizer sizer)
    {
        this.eigenSolver = solver;
        this.errorReporter = reporter;
        this.blockSizer = sizer;
    }

    public ScalingKernel()
    {
        var errors = new ErrorReporter();
        var connectivity = new ConnectivityMap();
        var auxiliary = new AuxiliaryRoutines();
        var parameters = new ParameterSet();
        var scalingRules = new ScalingRules();
        var counters = new CounterSet();
        var gemm = new GemmKernel(connectivity, errors);
        var diagonalAssembler = new DiagonalAssembler(connectivity, errors);
        var boundaryEnforcer = new BoundaryEnforcer(connectivity, auxiliary, gemm, diagonalAssembler);
        var hessenberg = new HessenbergKernel(connectivity, errors);
        var partitioner = new BlockPartitioner(connectivity, errors);
        var faceCollector = new FaceCollector(hessenberg, partitioner, connectivity);
        var patchIndex = new PatchIndex(errors);
        var contextBuilder = new ContextBuilder(new BlockFactorizer(hessenberg, patchIndex, connectivity), parameters, errors);
        BlockSizer sizer;
        sizer = new BlockSizer(scalingRules, counters);
        BandedEigenSolver solver;
        solver = new BandedEigenSolver(boundaryEnforcer, faceCollector, contextBuilder, errors, sizer);
        this.eigenSolver = solver;
        this.errorReporter = errors;
        this.blockSizer = sizer;
    }

    public void ReduceRankStep(int size, int low, int high, ref double[] matrix, int matrixOffset, int leadingDim, double[] tau, int tauOffset, ref double[] work, int workOffset, int workLength, ref int info)
    {
        var row = 0;
        var column = 0;
        var reducedSize = 0;
        var columnStart = 0;
        var matrixAdjust = 0;
        var isQuery = false;
        var optimalWork = 0;
        var workAdjust = 0;
        var blockSize = 0;
        var previousColumnStart = 0;
        var tauAdjust = 0;
        var innerInfo = 0;
        column = 0;
        optimalWork = 0;
        blockSize = 0;
        reducedSize = 0;
        columnStart = 0;
        previousColumnStart = 0;
        // Element (r, c), counted from 1, is at matrixOffset + (r - 1) + (c - 1) * leadingDim;
        // with leadingDim 5, (3, 2) sits at offset 7.
        matrixAdjust = (-1 - leadingDim) + matrixOffset;
        tauAdjust = (-1) + tauOffset;
        workAdjust = (-1) + workOffset;
        info = 0;
        // For size 5, low 2 and high 4, reducedSize is 2. The checks below require 1 <= low <=
        // max(1, size) and min(low, size) <= high <= size.
        reducedSize = high - low;
        // A workLength of -1 asks only for the work estimate and skips the length check below.
        isQuery = workLength == (-1);
        if (size < 0)
        {
            info = (-1);
        }
        else if (low < 1 || low > System.Math.Max(1, size))
        {
            info = (-2);
        }
        else if (high < System.Math.Min(low, size) || high > size)
        {
            info = (-3);
        }
        else if (leadingDim < System.Math.Max(1, size))
        {
            info = (-5);
        }
        else if (workLength < System.Math.Max(1, reducedSize) && !isQuery)
        {
            info = (-8);
        }

        if (info == 0)
        {
            // The estimate is written only when every check passes. It is max(1, reducedSize)
            // times the block size, so 64 for reducedSize 2 if GetBlockSize returns 32.
            blockSize = blockSizer.GetBlockSize(1, BinderNames.itd(-100407171), BinderNames.itd(-100406518), reducedSize, reducedSize, reducedSize, (-1));
            optimalWork = System.Math.Max(1, reducedSize) * blockSize;
            work[1 + workAdjust] = optimalWork;
        }

        if (info != 0)
        {
            errorReporter.LogError(BinderNames.itd(-100406642), (-info));
            return;
        }

        if (isQuery)
        {
            return;
        }

        // For an empty matrix work[1] is set to 1 instead of the estimate.
        if (size == 0)
        {
            work[1 + workAdjust] = 1d;
            return;
        }

        // Columns go from high down to low + 1 because each copies rows column + 1..high from the
        // column to its left, which must not have been shifted yet.
        column = high;
        while (column >= (low + 1))
        {
            columnStart = (column * leadingDim) + matrixAdjust;
            row = 1;
            while (row <= column - 1)
            {
                matrix[row + columnStart] = 0d;
                row++;
            }

            columnStart = (column * leadingDim) + matrixAdjust;
            previousColumnStart = ((column - 1) * leadingDim) + matrixAdjust;
            row = column + 1;
            while (row <= high)
            {
                matrix[row + columnStart] = matrix[row + previousColumnStart];
                row++;
            }

            columnStart = (column * leadingDim) + matrixAdjust;
            row = high + 1;
            while (row <= size)
            {
                matrix[row + columnStart] = 0d;
                row++;
            }

            column--;
        }

        // Columns 1..low and high + 1..size become identity columns, zeroed with 1 on the
        // diagonal.
        column = 1;
        while (column <= low)
        {
            columnStart = (column * leadingDim) + matrixAdjust;
            row = 1;
            while (row <= size)
            {
                matrix[row + columnStart] = 0d;
                row++;
            }

            matrix[column + (column * leadingDim) + matrixAdjust] = 1d;
            column++;
        }

        column = high + 1;
        while (column <= size)
        {
            columnStart = (column * leadingDim) + matrixAdjust;
            row = 1;
            while (row <= size)
            {
                matrix[row + columnStart] = 0d;
                row++;
            }

            matrix[column + (column * leadingDim) + matrixAdjust] = 1d;
            column++;
        }

        // Skipped when low equals high. The solver's info goes to innerInfo, so info stays 0.
        if (reducedSize > 0)
        {
            eigenSolver.ReduceBandedSymmetric(reducedSize, reducedSize, reducedSize, ref matrix, low + 1 + ((low + 1) * leadingDim) + matrixAdjust, leadingDim, tau, low + tauAdjust, ref work, workOffset, workLength, ref innerInfo);
        }

        // The estimate is written again after the solver, which received the same work array.
        work[1 + workAdjust] = optimalWork;
        return;
    }
}
