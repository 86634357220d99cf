using System;
using devDept.Meshing;

/// <summary>
/// Reduces a panel of columns of a general matrix towards Hessenberg form and returns the
/// matrices the blocked reduction needs to update the rest of the matrix.
/// </summary>
internal sealed class ProblemContext
{
    private ColumnUpdater columnUpdater;
    private AuxiliaryRoutines auxiliary;
    private GemmKernel gemmKernel;
    private HessenbergKernel hessenbergKernel;
    private MatrixMultiplier matrixMultiplier;
    private ReflectorApplier reflectorApplier;
    private ParameterSet parameterSet;
    private DiagonalAssembler diagonalAssembler;
    private BlockPartitioner blockPartitioner;

    public ProblemContext(ColumnUpdater columnUpdater, AuxiliaryRoutines auxiliary, GemmKernel gemmKernel, HessenbergKernel hessenbergKernel, MatrixMultiplier matrixMultiplier, ReflectorApplier reflectorApplier, ParameterSet parameterSet, DiagonalAssembler diagonalAssembler, BlockPartitioner blockPartitioner)
    {
        this.columnUpdater = columnUpdater;
        this.auxiliary = auxiliary;
        this.gemmKernel = gemmKernel;
        this.hessenbergKernel = hessenbergKernel;
        this.matrixMultiplier = matrixMultiplier;
        this.reflectorApplier = reflectorApplier;
        this.parameterSet = parameterSet;
        this.diagonalAssembler = diagonalAssembler;
        this.blockPartitioner = blockPartitioner;
    }

    public ProblemContext()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        ParameterSet parameters = new ParameterSet();
        columnUpdater = new ColumnUpdater();
        auxiliary = new AuxiliaryRoutines();
        gemmKernel = new GemmKernel(map, reporter);
        hessenbergKernel = new HessenbergKernel(map, reporter);
        matrixMultiplier = new MatrixMultiplier(map);
        reflectorApplier = new ReflectorApplier(new ParameterProvider(), new ConfigReader(), new Clock(), parameters);
        parameterSet = parameters;
        diagonalAssembler = new DiagonalAssembler(map, reporter);
        blockPartitioner = new BlockPartitioner(map, reporter);
    }

    /// <summary>
    /// Reduces the first nb columns of the n by (n - k + 1) matrix a (the columns from k on of
    /// the whole matrix) so that the entries below the k-th subdiagonal vanish, as
    /// Q^T * A * Q with Q = I - V * T * V^T. The reflector vectors V go below the subdiagonal
    /// of a and their scalars to tau; t (nb by nb, upper triangular) and y = A * V * T (n by nb)
    /// are returned for the update of the rest of the matrix.
    /// </summary>
    public void ReducePanel(int n, int k, int nb, ref double[] a, int aOffset, int lda, ref double[] tau, int tauOffset, ref double[] t, int tOffset, int ldt, ref double[] y, int yOffset, int ldy)
    {
        int i;
        double ei = 0d;
        int aShift = aOffset - 1 - lda;
        int tauShift = tauOffset - 1;
        int tShift = tOffset - 1 - ldt;
        int yShift = yOffset - 1 - ldy;
        string noTrans = BinderNames.itd(-100406489);
        string trans = BinderNames.itd(-100406757);
        string lower = BinderNames.itd(-100406465);
        string upper = BinderNames.itd(-100406473);
        string unit = BinderNames.itd(-100406473);
        string nonUnit = BinderNames.itd(-100406489);

        if (n <= 1)
        {
            return;
        }

        for (i = 1; i <= nb; i++)
        {
            if (i > 1)
            {
                // Update column i: a(k+1:n, i) -= Y * V^T, with V the rows k+i-1 of a.
                hessenbergKernel.dms(noTrans, n - k, i - 1, -1d, y, k + 1 + ldy + yShift, ldy, a, k + i - 1 + lda + aShift, lda, 1d, ref a, k + 1 + i * lda + aShift, 1);

                // Apply I - V * T^T * V^T to this column b from the left, with the last column of
                // t as scratch: w = V1^T b1 + V2^T b2, w = T^T w, b2 -= V2 w, b1 -= V1 w.
                auxiliary.CopyStrided(i - 1, a, k + 1 + i * lda + aShift, 1, ref t, 1 + nb * ldt + tShift, 1);
                blockPartitioner.MultiplyTriangular(lower, trans, unit, i - 1, a, k + 1 + lda + aShift, lda, ref t, 1 + nb * ldt + tShift, 1);
                hessenbergKernel.dms(trans, n - k - i + 1, i - 1, 1d, a, k + i + lda + aShift, lda, a, k + i + i * lda + aShift, 1, 1d, ref t, 1 + nb * ldt + tShift, 1);
                blockPartitioner.MultiplyTriangular(upper, trans, nonUnit, i - 1, t, tOffset, ldt, ref t, 1 + nb * ldt + tShift, 1);
                hessenbergKernel.dms(noTrans, n - k - i + 1, i - 1, -1d, a, k + i + lda + aShift, lda, t, 1 + nb * ldt + tShift, 1, 1d, ref a, k + i + i * lda + aShift, 1);
                blockPartitioner.MultiplyTriangular(lower, noTrans, unit, i - 1, a, k + 1 + lda + aShift, lda, ref t, 1 + nb * ldt + tShift, 1);
                columnUpdater.AddScaledVector(i - 1, -1d, t, 1 + nb * ldt + tShift, 1, ref a, k + 1 + i * lda + aShift, 1);

                a[k + i - 1 + (i - 1) * lda + aShift] = ei;
            }

            // The reflector H(i) annihilates a(k+i+1:n, i).
            reflectorApplier.GenerateReflector(n - k - i + 1, ref a[k + i + i * lda + aShift], ref a, Math.Min(k + i + 1, n) + i * lda + aShift, 1, ref tau[i + tauShift]);
            ei = a[k + i + i * lda + aShift];
            a[k + i + i * lda + aShift] = 1d;

            // y(k+1:n, i).
            hessenbergKernel.dms(noTrans, n - k, n - k - i + 1, 1d, a, k + 1 + (i + 1) * lda + aShift, lda, a, k + i + i * lda + aShift, 1, 0d, ref y, k + 1 + i * ldy + yShift, 1);
            hessenbergKernel.dms(trans, n - k - i + 1, i - 1, 1d, a, k + i + lda + aShift, lda, a, k + i + i * lda + aShift, 1, 0d, ref t, 1 + i * ldt + tShift, 1);
            hessenbergKernel.dms(noTrans, n - k, i - 1, -1d, y, k + 1 + ldy + yShift, ldy, t, 1 + i * ldt + tShift, 1, 1d, ref y, k + 1 + i * ldy + yShift, 1);
            parameterSet.ScaleVector(n - k, tau[i + tauShift], ref y, k + 1 + i * ldy + yShift, 1);

            // t(1:i, i).
            parameterSet.ScaleVector(i - 1, -tau[i + tauShift], ref t, 1 + i * ldt + tShift, 1);
            blockPartitioner.MultiplyTriangular(upper, noTrans, nonUnit, i - 1, t, tOffset, ldt, ref t, 1 + i * ldt + tShift, 1);
            t[i + i * ldt + tShift] = tau[i + tauShift];
        }
        a[k + nb + nb * lda + aShift] = ei;

        // y(1:k, 1:nb).
        matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), k, nb, a, 1 + 2 * lda + aShift, lda, ref y, yOffset, ldy);
        diagonalAssembler.MultiplyTriangular(BinderNames.itd(-100406364), lower, noTrans, unit, k, nb, 1d, a, k + 1 + lda + aShift, lda, ref y, yOffset, ldy);
        if (n > k + nb)
        {
            gemmKernel.Multiply(noTrans, noTrans, k, nb, n - k - nb, 1d, a, 1 + (2 + nb) * lda + aShift, lda, a, k + 1 + nb + lda + aShift, lda, 1d, ref y, yOffset, ldy);
        }
        diagonalAssembler.MultiplyTriangular(BinderNames.itd(-100406364), upper, noTrans, nonUnit, k, nb, 1d, t, tOffset, ldt, ref y, yOffset, ldy);
    }
}
