using System;

/// <summary>
/// RQ factorization of a general matrix, one row at a time.
/// </summary>
internal sealed class DenseAssembler
{
    private BlockFactorizer blockFactorizer;
    private ReflectorApplier reflectorApplier;
    private ErrorReporter errorReporter;

    public DenseAssembler(BlockFactorizer blockFactorizer, ReflectorApplier reflectorApplier, ErrorReporter errorReporter)
    {
        this.blockFactorizer = blockFactorizer;
        this.reflectorApplier = reflectorApplier;
        this.errorReporter = errorReporter;
    }

    public DenseAssembler()
    {
        errorReporter = new ErrorReporter();
        blockFactorizer = new BlockFactorizer();
        reflectorApplier = new ReflectorApplier();
    }

    /// <summary>
    /// Factors the m by n matrix A as R * Q with k = min(m, n) reflectors. R is the upper
    /// trapezoid ending at A(m, n); row m - k + i left of it holds v(1:n-k+i-1) of H(i), whose unit
    /// entry is at n - k + i, and Q = H(1) ... H(k). work needs m entries. A negative info is minus
    /// the position of the bad argument.
    /// </summary>
    public void Factorize(int m, int n, ref double[] a, int aOffset, int lda, ref double[] tau, int tauOffset, ref double[] work, int workOffset, ref int info)
    {
        int i, k, row, column;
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
            errorReporter.LogError("DGERQ2", -info);
            return;
        }

        k = Math.Min(m, n);
        for (i = k; i >= 1; i--)
        {
            // H(i) annihilates A(m-k+i, 1:n-k+i-1) and is applied to the rows above from the
            // right.
            row = m - k + i;
            column = n - k + i;
            reflectorApplier.GenerateReflector(column, ref a[row + column * lda + aShift], ref a, row + lda + aShift, lda, ref tau[i + tauShift]);
            diagonal = a[row + column * lda + aShift];
            a[row + column * lda + aShift] = 1d;
            blockFactorizer.ApplyReflector(BinderNames.itd(-100406620), row - 1, column, a, row + lda + aShift, lda, tau[i + tauShift], ref a, aOffset, lda, ref work, workOffset);
            a[row + column * lda + aShift] = diagonal;
        }
    }
}
