/// <summary>
/// Builds a lower-triangular order by order matrix in target, one column at a time from the last to
/// the first, from the columns of source and the scalars in diagonal. A zero scalar zeroes that
/// target column from the diagonal down. Otherwise the part below the diagonal is formed from
/// source, scaled by the negated scalar, and then multiplied by the trailing triangle already
/// finished; the scalar goes on the diagonal. The backward order is needed because each column uses
/// the target columns to its right.
/// </summary>
sealed class PackedCholesky
{
    private HessenbergKernel hessenberg;
    private BlockPartitioner partitioner;
    private ErrorReporter errors;
    private ConnectivityMap connectivity;
    public PackedCholesky(HessenbergKernel hessenberg, BlockPartitioner partitioner, ErrorReporter errors, ConnectivityMap connectivity)
    {
        this.hessenberg = hessenberg;
        this.partitioner = partitioner;
        this.errors = errors;
        this.connectivity = connectivity;
        return;
    }
    public PackedCholesky()
    {
        ConnectivityMap connectivityMap;
        ErrorReporter errorReporter;
        HessenbergKernel kernel;
        BlockPartitioner blockPartitioner;
        connectivityMap = new ConnectivityMap();
        errorReporter = new ErrorReporter();
        kernel = new HessenbergKernel(connectivityMap, errorReporter);
        blockPartitioner = new BlockPartitioner(connectivityMap, errorReporter);
        this.hessenberg = kernel;
        this.partitioner = blockPartitioner;
        this.errors = errorReporter;
        this.connectivity = connectivityMap;
        return;
    }
    /// <summary>
    /// Only the first character of mode and side is checked, against "gi" and "o"; a mismatch
    /// reports 1 or 2 through errors and leaves target untouched.
    /// </summary>
    public void FactorizePacked(string mode, string side, int count, int order, double[] source, int sourceOffset, int sourceStride, double[] diagonal, int diagonalOffset, ref double[] target, int targetOffset, int targetStride)
    {
        int row = 0;
        int info = 0;
        int index = 0;
        int targetBase;
        int diagonalBase;
        int rowStart = 0;
        int sourceBase;
        // These bases put 1-based (i, j) at offset + (i-1) + (j-1)*stride for source and target,
        // and i at diagonalOffset + i - 1.
        sourceBase = -1 - sourceStride + sourceOffset;
        diagonalBase = -1 + diagonalOffset;
        targetBase = -1 - targetStride + targetOffset;
        mode = mode.Substring(0, 1);
        side = side.Substring(0, 1);
        info = 0;
        if (!this.connectivity.Matches(mode, "gi"))
            info = -1;
        else if (!this.connectivity.Matches(side, "o"))
            info = -2;
        if (info != 0)
        {
            this.errors.LogError("DGELQ2", -info);
            return;
        }
        row = order;
        while (row >= 1)
        {
            if (diagonal[row + diagonalBase] == 0)
            {
                // Zeroes rows row..order of target column row.
                rowStart = row * targetStride + targetBase;
                index = row;
                while (index <= order)
                {
                    target.SetValue(0d, index + rowStart);
                    index = index + 1;
                }
            }
            else
            {
                if (row < order)
                {
                    // Writes target column row below the diagonal, from source columns row+1
                    // onward against source column row, scaled by -diagonal[row].
                    this.hessenberg.dms("N", order - row, count, -diagonal[row + diagonalBase], source, row + 1 + sourceStride + sourceBase, sourceStride, source, row + sourceStride + sourceBase, sourceStride, 0d, ref target, row + 1 + row * targetStride + targetBase, 1);
                    // Multiplies that segment by the triangle in target rows and columns
                    // row+1..order, which earlier passes have already filled.
                    this.partitioner.MultiplyTriangular("ld", "N", "N", order - row, target, row + 1 + (row + 1) * targetStride + targetBase, targetStride, ref target, row + 1 + row * targetStride + targetBase, 1);
                }
                target.SetValue(diagonal[row + diagonalBase], row + row * targetStride + targetBase);
            }
            row = row + -1;
        }
        return;
    }
}
