using System;

/// <summary>
/// Forms the orthogonal factor of a QR factorization explicitly, one reflector at a time.
/// </summary>
internal sealed class ContextBuilder
{
    private BlockFactorizer blockFactorizer;
    private ParameterSet parameterSet;
    private ErrorReporter errorReporter;

    public ContextBuilder(BlockFactorizer blockFactorizer, ParameterSet parameterSet, ErrorReporter errorReporter)
    {
        this.blockFactorizer = blockFactorizer;
        this.parameterSet = parameterSet;
        this.errorReporter = errorReporter;
    }

    public ContextBuilder()
    {
        blockFactorizer = new BlockFactorizer();
        parameterSet = new ParameterSet();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Overwrites the m by n matrix A, which holds k reflectors as ProductSolver.Factorize leaves
    /// them, with the first n columns of Q = H(1) ... H(k). Needs m >= n >= k; work needs n
    /// entries. A negative info is minus the position of the bad argument.
    /// </summary>
    public void FormQ(int m, int n, int k, ref double[] a, int aOffset, int lda, double[] tau, int tauOffset, ref double[] work, int workOffset, ref int info)
    {
        int i, j, row;
        int aShift = aOffset - 1 - lda;
        int tauShift = tauOffset - 1;

        info = 0;
        if (m < 0)
        {
            info = -1;
        }
        else if (n < 0 || n > m)
        {
            info = -2;
        }
        else if (k < 0 || k > n)
        {
            info = -3;
        }
        else if (lda < Math.Max(1, m))
        {
            info = -5;
        }
        if (info != 0)
        {
            errorReporter.LogError("DORG2R", -info);
            return;
        }
        if (n <= 0)
        {
            return;
        }

        // Columns k+1 to n start as columns of the unit matrix.
        for (j = k + 1; j <= n; j++)
        {
            for (row = 1; row <= m; row++)
            {
                a[row + j * lda + aShift] = 0d;
            }
            a[j + j * lda + aShift] = 1d;
        }
        for (i = k; i >= 1; i--)
        {
            // H(i) is applied to A(i:m, i+1:n), then column i becomes H(i) * e(i).
            if (i < n)
            {
                a[i + i * lda + aShift] = 1d;
                blockFactorizer.ApplyReflector(BinderNames.itd(-100406731), m - i + 1, n - i, a, i + i * lda + aShift, 1, tau[i + tauShift], ref a, i + (i + 1) * lda + aShift, lda, ref work, workOffset);
            }
            if (i < m)
            {
                parameterSet.ScaleVector(m - i, -tau[i + tauShift], ref a, i + 1 + i * lda + aShift, 1);
            }
            a[i + i * lda + aShift] = 1d - tau[i + tauShift];
            for (row = 1; row <= i - 1; row++)
            {
                a[row + i * lda + aShift] = 0d;
            }
        }
    }
}
