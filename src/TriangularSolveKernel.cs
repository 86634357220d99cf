using System;
using devDept.Meshing;

/// <summary>
/// Reduces a symmetric matrix to symmetric tridiagonal form by an orthogonal similarity
/// transformation, one column at a time (the unblocked code of the tridiagonal reduction).
/// </summary>
internal sealed class TriangularSolveKernel
{
    private ColumnUpdater columnUpdater;
    private ReflectorApplier reflectorApplier;
    private BandedMatrixKernel bandedKernel;
    private SymmetricKernel symmetricKernel;
    private ErrorReporter errorReporter;
    private ConnectivityMap connectivityMap;
    private DotProductKernel dotProductKernel;

    public TriangularSolveKernel(ColumnUpdater columnUpdater, ReflectorApplier reflectorApplier, BandedMatrixKernel bandedKernel, SymmetricKernel symmetricKernel, ErrorReporter errorReporter, ConnectivityMap connectivityMap, DotProductKernel dotProductKernel)
    {
        this.columnUpdater = columnUpdater;
        this.reflectorApplier = reflectorApplier;
        this.bandedKernel = bandedKernel;
        this.symmetricKernel = symmetricKernel;
        this.errorReporter = errorReporter;
        this.connectivityMap = connectivityMap;
        this.dotProductKernel = dotProductKernel;
    }

    public TriangularSolveKernel()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        columnUpdater = new ColumnUpdater();
        reflectorApplier = new ReflectorApplier(new ParameterProvider(), new ConfigReader(), new Clock(), new ParameterSet());
        bandedKernel = new BandedMatrixKernel(map, reporter);
        symmetricKernel = new SymmetricKernel(map, reporter);
        errorReporter = reporter;
        connectivityMap = map;
        dotProductKernel = new DotProductKernel();
    }

    /// <summary>
    /// Reduces the symmetric matrix a of order n, stored in the triangle uplo names, to
    /// tridiagonal form Q^T * A * Q: d receives the diagonal and e the n - 1 off-diagonal
    /// entries. Q is the product of n - 1 reflectors, whose scalars go to tau and whose vectors
    /// overwrite the rest of the triangle (above the superdiagonal, or below the subdiagonal). A
    /// bad argument sets info to minus its position and is reported.
    /// </summary>
    public void ReduceUnblocked(string uplo, int n, ref double[] a, int aOffset, int lda, ref double[] d, int dOffset, ref double[] e, int eOffset, ref double[] tau, int tauOffset, ref int info)
    {
        bool upper;
        int i;
        double alpha, taui;
        int aShift = aOffset - 1 - lda;
        int dShift = dOffset - 1;
        int eShift = eOffset - 1;
        int tauShift = tauOffset - 1;

        info = 0;
        upper = connectivityMap.Matches(uplo, BinderNames.itd(-100406473));
        if (!upper && !connectivityMap.Matches(uplo, BinderNames.itd(-100406465)))
        {
            info = -1;
        }
        else if (n < 0)
        {
            info = -2;
        }
        else if (lda < Math.Max(1, n))
        {
            info = -4;
        }
        if (info != 0)
        {
            errorReporter.LogError("DSYTD2", -info);
            return;
        }

        if (n <= 0)
        {
            return;
        }

        taui = 0d;
        if (upper)
        {
            // Reduce the upper triangle, from the last column back.
            for (i = n - 1; i >= 1; i--)
            {
                // The reflector H(i) annihilates a(1:i-1, i+1).
                reflectorApplier.GenerateReflector(i, ref a[i + (i + 1) * lda + aShift], ref a, 1 + (i + 1) * lda + aShift, 1, ref taui);
                e[i + eShift] = a[i + (i + 1) * lda + aShift];
                if (taui != 0d)
                {
                    // Apply H(i) from both sides to a(1:i, 1:i): x = tau * A * v into tau(1:i),
                    // w = x - tau/2 * (x^T v) * v, then A = A - v * w^T - w * v^T.
                    a[i + (i + 1) * lda + aShift] = 1d;
                    bandedKernel.SymmetricBandMultiply(uplo, i, taui, a, aOffset, lda, a, 1 + (i + 1) * lda + aShift, 1, 0d, ref tau, tauOffset, 1);
                    alpha = -0.5 * taui * dotProductKernel.StridedDot(i, tau, tauOffset, 1, a, 1 + (i + 1) * lda + aShift, 1);
                    columnUpdater.AddScaledVector(i, alpha, a, 1 + (i + 1) * lda + aShift, 1, ref tau, tauOffset, 1);
                    symmetricKernel.ApplyGeneralProduct(uplo, i, -1d, a, 1 + (i + 1) * lda + aShift, 1, tau, tauOffset, 1, ref a, aOffset, lda);
                    a[i + (i + 1) * lda + aShift] = e[i + eShift];
                }
                d[i + 1 + dShift] = a[i + 1 + (i + 1) * lda + aShift];
                tau[i + tauShift] = taui;
            }
            d[1 + dShift] = a[1 + lda + aShift];
        }
        else
        {
            // Reduce the lower triangle, from the first column on.
            for (i = 1; i <= n - 1; i++)
            {
                // The reflector H(i) annihilates a(i+2:n, i).
                reflectorApplier.GenerateReflector(n - i, ref a[i + 1 + i * lda + aShift], ref a, Math.Min(i + 2, n) + i * lda + aShift, 1, ref taui);
                e[i + eShift] = a[i + 1 + i * lda + aShift];
                if (taui != 0d)
                {
                    // Apply H(i) from both sides to a(i+1:n, i+1:n), with tau(i:n-1) as scratch.
                    a[i + 1 + i * lda + aShift] = 1d;
                    bandedKernel.SymmetricBandMultiply(uplo, n - i, taui, a, i + 1 + (i + 1) * lda + aShift, lda, a, i + 1 + i * lda + aShift, 1, 0d, ref tau, i + tauShift, 1);
                    alpha = -0.5 * taui * dotProductKernel.StridedDot(n - i, tau, i + tauShift, 1, a, i + 1 + i * lda + aShift, 1);
                    columnUpdater.AddScaledVector(n - i, alpha, a, i + 1 + i * lda + aShift, 1, ref tau, i + tauShift, 1);
                    symmetricKernel.ApplyGeneralProduct(uplo, n - i, -1d, a, i + 1 + i * lda + aShift, 1, tau, i + tauShift, 1, ref a, i + 1 + (i + 1) * lda + aShift, lda);
                    a[i + 1 + i * lda + aShift] = e[i + eShift];
                }
                d[i + dShift] = a[i + i * lda + aShift];
                tau[i + tauShift] = taui;
            }
            d[n + dShift] = a[n + n * lda + aShift];
        }
    }
}
