using devDept.Meshing;
/// <summary>
/// Reduces an upper trapezoidal matrix to upper triangular form by Householder reflections applied from the right.
/// </summary>
internal sealed class TriangularSolver {
    private ReflectorApplier reflectorApplier;
    private BlockKernel kernel;

    public TriangularSolver(ReflectorApplier applier, BlockKernel blockKernel) {
        reflectorApplier = applier;
        kernel = blockKernel;
    }

    public TriangularSolver() {
        ConnectivityMap connectivity = new ConnectivityMap();
        Context context = new Context();
        ConfigReader config = new ConfigReader();
        Clock clock = new Clock();
        ParameterSet parameters = new ParameterSet();
        ColumnUpdater columnUpdater = new ColumnUpdater();
        AuxiliaryRoutines auxiliary = new AuxiliaryRoutines();
        ErrorReporter reporter = new ErrorReporter();
        ColumnMapper columnMapper = new ColumnMapper(context);
        DoubleBufferB buffer = new DoubleBufferB(context);
        IndexMapper indexMapper = new IndexMapper(context);
        RuleBuilder rules = new RuleBuilder(context, columnMapper, buffer, indexMapper);
        ReflectorApplier applier = new ReflectorApplier(new ParameterProvider(connectivity, rules), config, clock, parameters);
        HessenbergKernel hessenberg = new HessenbergKernel(connectivity, reporter);
        PatchIndex patches = new PatchIndex(reporter);
        BlockKernel blockKernel = new BlockKernel(columnUpdater, auxiliary, hessenberg, patches, connectivity);
        reflectorApplier = applier;
        kernel = blockKernel;
    }

    /// <summary>
    /// Reduces the rows-by-columns upper trapezoidal matrix stored in a to upper triangular form.
    /// </summary>
    public void SolveTriangular(int rows, int columns, int trailing, ref double[] a, int offsetA, int lda, ref double[] tau, int offsetTau, ref double[] work, int offsetWork) {
        int i = 0;
        // Shift so that a[i + j * lda + shiftA] addresses 1-based row i, column j in column-major
        // storage. For example, i = j = 1 gives offsetA.
        int shiftA = -1 - lda + offsetA;
        int shiftTau = -1 + offsetTau;

        // With no rows there is nothing to reduce, and tau is left untouched.
        if (rows == 0) {
            return;
        }

    /* a square matrix is already triangular: all reflector factors are zero */

        if (rows == columns) {
            for (i = 1; i <= columns; i++) {
                tau[i + shiftTau] = 0d;
            }
            return;
        }

    /* generate the reflector for each row, last row first, and apply it to the rows above */

        for (i = rows; i >= 1; i += -1) {
            // Rows go last to first, so each reflector is applied only to the rows above it. It
            // spans the diagonal entry plus the last `trailing` columns.
            reflectorApplier.GenerateReflector(trailing + 1, ref a[i + i * lda + shiftA], ref a, i + (columns - trailing + 1) * lda + shiftA, lda, ref tau[i + shiftTau]);
            // Updates rows 1 to i-1 over columns i to `columns`. When i is 1 the row count is
            // zero.
            kernel.ApplyReflector(BinderNames.itd(-100406620), i - 1, columns - i + 1, trailing, a, i + (columns - trailing + 1) * lda + shiftA, lda, tau[i + shiftTau], ref a, 1 + i * lda + shiftA, lda, ref work, offsetWork);
        }
    }
}
