using System;

/// <summary>
/// QR factorization of a general matrix, one column at a time.
/// </summary>
internal sealed class ProductSolver
{
    private BlockFactorizer blockFactorizer;
    private ReflectorApplier reflectorApplier;
    private ErrorReporter errorReporter;

    public ProductSolver(BlockFactorizer blockFactorizer, ReflectorApplier reflectorApplier, ErrorReporter errorReporter)
    {
        this.blockFactorizer = blockFactorizer;
        this.reflectorApplier = reflectorApplier;
        this.errorReporter = errorReporter;
    }

    public ProductSolver()
    {
        errorReporter = new ErrorReporter();
        blockFactorizer = new BlockFactorizer();
        reflectorApplier = new ReflectorApplier();
    }

    /// <summary>
    /// Factors the m by n matrix A as Q * R. R is left on and above the diagonal; below it, column
    /// i holds v(i+1:m) of H(i) = I - tau(i) * v * v^T, and Q = H(1) ... H(min(m, n)). work needs
    /// n entries. A negative info is minus the position of the bad argument.
    /// </summary>
    public void Factorize(int m, int n, ref double[] a, int aOffset, int lda, ref double[] tau, int tauOffset, ref double[] work, int workOffset, ref int info)
    {
        int i;
        double diagonal;
        int aShift = aOffset - 1 - lda;
        int tauShift = tauOffset - 1;

        info = 0;
        if (m < 0)
        {
            info = -1;
        }
        else if (n < 0)
        {
            info = -2;
        }
        else if (lda < Math.Max(1, m))
        {
            info = -4;
        }
        if (info != 0)
        {
            errorReporter.LogError("DGEQR2", -info);
            return;
        }

        for (i = 1; i <= Math.Min(m, n); i++)
        {
            // H(i) annihilates A(i+1:m, i); on the last row the vector part is empty.
            reflectorApplier.GenerateReflector(m - i + 1, ref a[i + i * lda + aShift], ref a, Math.Min(i + 1, m) + i * lda + aShift, 1, ref tau[i + tauShift]);
            if (i < n)
            {
                // H(i) is applied to A(i:m, i+1:n) from the left, with the unit entry in place.
                diagonal = a[i + i * lda + aShift];
                a[i + i * lda + aShift] = 1d;
                blockFactorizer.ApplyReflector(BinderNames.itd(-100406731), m - i + 1, n - i, a, i + i * lda + aShift, 1, tau[i + tauShift], ref a, i + (i + 1) * lda + aShift, lda, ref work, workOffset);
                a[i + i * lda + aShift] = diagonal;
            }
        }
    }
}
