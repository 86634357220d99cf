using System;

/// <summary>
/// Multiplies a matrix by the orthogonal factor of a QL factorization, one reflector at a time.
/// </summary>
internal sealed class QlReflectorApplier
{
    private ConnectivityMap connectivityMap;
    private BlockFactorizer blockFactorizer;
    private ErrorReporter errorReporter;

    public QlReflectorApplier(ConnectivityMap connectivityMap, BlockFactorizer blockFactorizer, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.blockFactorizer = blockFactorizer;
        this.errorReporter = errorReporter;
    }

    public QlReflectorApplier()
    {
        connectivityMap = new ConnectivityMap();
        blockFactorizer = new BlockFactorizer();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Overwrites the m by n matrix C with Q * C or Q^T * C (side "L") or C * Q or C * Q^T, trans
    /// "N" selecting Q, where Q = H(k) ... H(1) and column i of a holds the vector of H(i) above
    /// its unit entry at row order - k + i, order being m (left) or n. work needs n (left) or m
    /// (right) entries. A negative info is minus the position of the bad argument.
    /// </summary>
    public void Multiply(string side, string trans, int m, int n, int k, ref double[] a, int aOffset, int lda, double[] tau, int tauOffset, ref double[] c, int cOffset, int ldc, ref double[] work, int workOffset, ref int info)
    {
        int i, first, last, step, order, rowCount, columnCount;
        bool left, noTranspose;
        double diagonal;
        int aShift = aOffset - 1 - lda;
        int tauShift = tauOffset - 1;

        info = 0;
        left = connectivityMap.Matches(side, BinderNames.itd(-100406465));
        noTranspose = connectivityMap.Matches(trans, BinderNames.itd(-100406489));
        order = left ? m : n;
        if (!left && !connectivityMap.Matches(side, BinderNames.itd(-100406364)))
        {
            info = -1;
        }
        else if (!noTranspose && !connectivityMap.Matches(trans, BinderNames.itd(-100406757)))
        {
            info = -2;
        }
        else if (m < 0)
        {
            info = -3;
        }
        else if (n < 0)
        {
            info = -4;
        }
        else if (k < 0 || k > order)
        {
            info = -5;
        }
        else if (lda < Math.Max(1, order))
        {
            info = -7;
        }
        else if (ldc < Math.Max(1, m))
        {
            info = -10;
        }
        if (info != 0)
        {
            errorReporter.LogError("DORM2L", -info);
            return;
        }
        if (m == 0 || n == 0 || k == 0)
        {
            return;
        }

        // Q * C and C * Q^T apply H(1) first, the other two H(k) first.
        if (left && noTranspose || !left && !noTranspose)
        {
            first = 1;
            last = k;
            step = 1;
        }
        else
        {
            first = k;
            last = 1;
            step = -1;
        }
        rowCount = m;
        columnCount = n;
        for (i = first; step > 0 ? i <= last : i >= last; i += step)
        {
            // H(i) touches the first order - k + i rows (left) or columns of C, with its unit
            // entry at the last of them.
            if (left)
            {
                rowCount = m - k + i;
            }
            else
            {
                columnCount = n - k + i;
            }
            diagonal = a[order - k + i + i * lda + aShift];
            a[order - k + i + i * lda + aShift] = 1d;
            blockFactorizer.ApplyReflector(side, rowCount, columnCount, a, 1 + i * lda + aShift, 1, tau[i + tauShift], ref c, cOffset, ldc, ref work, workOffset);
            a[order - k + i + i * lda + aShift] = diagonal;
        }
    }
}
