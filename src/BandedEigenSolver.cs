/// <summary>
/// Overwrites a column-major matrix holding reflectorCount reflectors, with their scalar factors in
/// tau, block by block from the last columns to the first. Block sizes and the crossover come from
/// BlockSizer; the trailing columns past the last full block go through ContextBuilder.FormQ in one
/// call. Each earlier block, when columns lie to its right, gets a triangular factor from
/// FaceCollector that BoundaryEnforcer applies to those columns, and then FormQ runs on the block
/// itself. Argument errors go to ErrorReporter, and work[workStart] reports the work length.
/// </summary>
sealed class BandedEigenSolver
{
  BoundaryEnforcer boundaryEnforcer;
  FaceCollector faceCollector;
  ContextBuilder contextBuilder;
  ErrorReporter errorReporter;
  BlockSizer blockSizer;
  public BandedEigenSolver(BoundaryEnforcer boundaryEnforcer,FaceCollector faceCollector,ContextBuilder contextBuilder,ErrorReporter errorReporter,BlockSizer blockSizer)
  {
    this.boundaryEnforcer = boundaryEnforcer;
    this.faceCollector = faceCollector;
    this.contextBuilder = contextBuilder;
    this.errorReporter = errorReporter;
    this.blockSizer = blockSizer;
  }
  /// <summary>
  /// Wires a default object graph: one ConnectivityMap and one ErrorReporter are shared by the
  /// kernels, and that reporter is also the one this solver logs to.
  /// </summary>
  public BandedEigenSolver()
  {
    ConnectivityMap connectivity = new ConnectivityMap();
    AuxiliaryRoutines auxiliary = new AuxiliaryRoutines();
    ErrorReporter reporter = new ErrorReporter();
    ParameterSet parameters = new ParameterSet();
    ScalingRules scaling = new ScalingRules();
    CounterSet counters = new CounterSet();
    GemmKernel gemm = new GemmKernel(connectivity, reporter);
    DiagonalAssembler diagonal = new DiagonalAssembler(connectivity, reporter);
    BoundaryEnforcer enforcer = new BoundaryEnforcer(connectivity, auxiliary, gemm, diagonal);
    HessenbergKernel hessenberg = new HessenbergKernel(connectivity, reporter);
    BlockPartitioner partitioner = new BlockPartitioner(connectivity, reporter);
    FaceCollector collector = new FaceCollector(hessenberg, partitioner, connectivity);
    PatchIndex patchIndex = new PatchIndex(reporter);
    ContextBuilder builder = new ContextBuilder(new BlockFactorizer(hessenberg, patchIndex, connectivity), parameters, reporter);
    BlockSizer sizer = new BlockSizer(scaling, counters);
    boundaryEnforcer = enforcer;
    faceCollector = collector;
    contextBuilder = builder;
    errorReporter = reporter;
    blockSizer = sizer;
  }
  public void ReduceBandedSymmetric(int rows,int cols,int reflectorCount,ref double[] matrix,int matrixOffset,int leadingDim,double[] tau,int tauStart,ref double[] work,int workStart,int workLength,ref int info)
  {
    int row;
    int blockSize;
    int lastBlockColumn;
    int currentBlock;
    int column;
    int matrixBase;
    int workLeadingDim;
    int innerRow;
    int crossover;
    int requiredWork;
    int columnOffset;
    int workBase;
    bool workQuery = false;
    row = 0;
    currentBlock = 0;
    int blockStart;
    int minBlockSize;
    int tauBase;
    int optimalWork;
    int innerInfo = 0;
    requiredWork = 0;
    column = 0;
    blockStart = 0;
    lastBlockColumn = 0;
    innerRow = 0;
    workLeadingDim = 0;
    optimalWork = 0;
    blockSize = 0;
    minBlockSize = 0;
    crossover = 0;
    columnOffset = 0;
    // The bases turn 1-based indices into array positions: element (row, col) is at row +
    // col*leadingDim + matrixBase, so (1,1) is at matrixOffset.
    matrixBase = -1 - leadingDim + matrixOffset;
    tauBase = -1 + tauStart;
    workBase = -1 + workStart;
    info = 0;
    // Block size comes from BlockSizer query 1; the optimal work length, max(1, cols) times that
    // size, is stored in work[workStart] before the arguments are checked.
    blockSize = blockSizer.GetBlockSize(1, BinderNames.itd(-100407171), BinderNames.itd(-100406518), rows, cols, reflectorCount, -1);
    optimalWork = System.Math.Max(1, cols) * blockSize;
    work[1 + workBase] = optimalWork;
    // A workLength of -1 only asks for the work size, which is already stored; the argument checks
    // still run first.
    workQuery = workLength == -1;
    // Each code is the negated position of the failing argument: -1 rows, -2 cols, -3
    // reflectorCount, -5 leadingDim, -8 workLength; the reporter receives the positive position.
    if (rows < 0)
      info = -1;
    else if (cols < 0 || cols > rows)
      info = -2;
    else if (reflectorCount < 0 || reflectorCount > cols)
      info = -3;
    else if (leadingDim < System.Math.Max(1, rows))
      info = -5;
    else if (workLength < System.Math.Max(1, cols) && !workQuery)
      info = -8;
    if (info != 0)
    {
{
      errorReporter.LogError((BinderNames.itd(-100407171)), -info);
      return;
    }
    }
    if (workQuery)
      return;
    if (cols <= 0)
    {
{
      work[1 + workBase] = 1.0;
      return;
    }
    }
    minBlockSize = 2;
    crossover = 0;
    requiredWork = cols;
    // Blocking is tried only when the block size is above 1 and below reflectorCount; query 3
    // gives the crossover, and the unblocked path is kept unless it is below reflectorCount.
    if (blockSize > 1 && blockSize < reflectorCount)
    {
{
      crossover = System.Math.Max(0, blockSizer.GetBlockSize(3, BinderNames.itd(-100407171), BinderNames.itd(-100406518), rows, cols, reflectorCount, -1));
      if (crossover < reflectorCount)
      {
{
        workLeadingDim = cols;
        requiredWork = workLeadingDim * blockSize;
        // If the workspace cannot hold cols by blockSize, the block shrinks to what fits, and
        // query 2 gives the smallest block still used, at least 2.
        if (workLength < requiredWork)
        {
{
          blockSize = workLength / workLeadingDim;
          minBlockSize = System.Math.Max(2, blockSizer.GetBlockSize(2, BinderNames.itd(-100407171), BinderNames.itd(-100406518), rows, cols, reflectorCount, -1));
        }
        }
      }
      }
    }
    }
    // blockStart is the first column of the last full block: with reflectorCount 10, crossover 2
    // and blockSize 3 it is (7/3)*3 = 6, and lastBlockColumn is min(10, 9) = 9.
    if (blockSize >= minBlockSize && blockSize < reflectorCount && crossover < reflectorCount)
    {
{
      blockStart = ((reflectorCount - crossover - 1) / blockSize) * blockSize;
      lastBlockColumn = System.Math.Min(reflectorCount, blockStart + blockSize);
      // Rows 1 to lastBlockColumn of every column past lastBlockColumn are zeroed before FormQ
      // fills the trailing part.
      for (column = lastBlockColumn + 1; column <= cols; ++column)
      {
{
        columnOffset = column * leadingDim + matrixBase;
        for (row = 1; row <= lastBlockColumn; ++row)
        {
          matrix[row + columnOffset] = 0.0;
        }
      }
      }
    }
    }
    else
    {
      lastBlockColumn = 0;
    }
    // Columns after lastBlockColumn, or all columns when blocking is off, go through FormQ in one
    // call.
    if (lastBlockColumn < cols)
    {
{
      contextBuilder.FormQ(rows - lastBlockColumn, cols - lastBlockColumn, reflectorCount - lastBlockColumn, ref matrix, lastBlockColumn + 1 + (lastBlockColumn + 1) * leadingDim + matrixBase, leadingDim, tau, lastBlockColumn + 1 + tauBase, ref work, workStart, ref innerInfo);
    }
    }
    if (lastBlockColumn > 0)
    {
{
      row = blockStart + 1;
      // blockSize is positive, so the step is negative and the loop runs while row >= 1; in the
      // example row takes 7, 4 and 1.
      while (-blockSize >= 0 ? row <= 1 : row >= 1)
      {
{
        // The block is cut at reflectorCount: at row 7 with 10 reflectors it has min(3, 4) = 3
        // columns.
        currentBlock = System.Math.Min(blockSize, reflectorCount - row + 1);
        // Only when columns lie right of the block is its triangular factor built in work at
        // workStart and applied to them, with work from workStart + currentBlock as scratch.
        if (row + currentBlock <= cols)
        {
{
          faceCollector.FormTriangularFactor((BinderNames.itd(-100406569)), (BinderNames.itd(-100406591)), rows - row + 1, currentBlock, ref matrix, row + row * leadingDim + matrixBase, leadingDim, tau, row + tauBase, ref work, workStart, workLeadingDim);
          boundaryEnforcer.ApplyBlockReflector((BinderNames.itd(-100406731)), (BinderNames.itd(-100406294)), (BinderNames.itd(-100406569)), (BinderNames.itd(-100406591)), rows - row + 1, cols - row - currentBlock + 1, currentBlock, matrix, row + row * leadingDim + matrixBase, leadingDim, work, workStart, workLeadingDim, ref matrix, row + (row + currentBlock) * leadingDim + matrixBase, leadingDim, ref work, currentBlock + 1 + workBase, workLeadingDim);
        }
        }
        contextBuilder.FormQ(rows - row + 1, currentBlock, currentBlock, ref matrix, row + row * leadingDim + matrixBase, leadingDim, tau, row + tauBase, ref work, workStart, ref innerInfo);
        for (column = row; column <= row + currentBlock - 1; ++column)
        {
{
          columnOffset = column * leadingDim + matrixBase;
          // After FormQ on the block, the rows above it in the block's columns are zeroed.
          for (innerRow = 1; innerRow <= row - 1; ++innerRow)
          {
            matrix[innerRow + columnOffset] = 0.0;
          }
        }
        }
        row += -blockSize;
      }
      }
    }
    }
    // work[workStart] ends with the length needed: cols, or cols times the block size chosen
    // before any shrink when blocking was considered.
    work[1 + workBase] = requiredWork;
  }
}
