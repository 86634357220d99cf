/*
 * Validates the four option strings and the sizes, reports the first bad argument through
 * errorReporter and returns, then overwrites B in place. After the empty-size and zero-alpha
 * shortcuts, one of eight loop nests is chosen by side, transpose and triangle. Each nest orders
 * its rows or columns so that every entry of B it reads is still the input value when read.
 * Indices are 1-based and column-major, mapped into the arrays by the shift values.
 */
using System;

/// <summary>
/// Triangular matrix-matrix product on column-major storage.
/// </summary>
internal sealed class DiagonalAssembler
{
    private ConnectivityMap connectivityMap;
    private ErrorReporter errorReporter;

    public DiagonalAssembler(ConnectivityMap connectivityMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.errorReporter = errorReporter;
    }

    public DiagonalAssembler()
    {
        connectivityMap = new ConnectivityMap();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Overwrites the m by n matrix B with alpha * op(A) * B (side left) or alpha * B * op(A)
    /// (side right). A is the upper or lower triangle of a square matrix, with its own diagonal or
    /// a unit one, and op is A itself or its transpose. Bad arguments are reported with their
    /// position.
    /// </summary>
    public void MultiplyTriangular(string side, string uplo, string transA, string diag, int m, int n, double alpha, double[] a, int aOffset, int lda, ref double[] b, int bOffset, int ldb)
    {
        int i, j, k;
        bool left, upper, noTrans, nonUnit;
        double temp;
        int info;
        // With these shifts, a[i + j * lda + aShift] is A(i, j) for 1-based i and j; for example,
        // with aOffset 0 and lda 3, A(1, 1) lands at 1 + 3 - 1 - 3 = 0.
        int aShift = aOffset - 1 - lda;
        int bShift = bOffset - 1 - ldb;

        // The flags are tested against the same codes as in ProductDriver, SymmetricKernel and
        // BandedUpdater.
        left = connectivityMap.Matches(side, BinderNames.itd(-100406465));
        upper = connectivityMap.Matches(uplo, BinderNames.itd(-100406473));
        noTrans = connectivityMap.Matches(transA, BinderNames.itd(-100406489));
        nonUnit = connectivityMap.Matches(diag, BinderNames.itd(-100406489));
        info = 0;
        if (!left && !connectivityMap.Matches(side, BinderNames.itd(-100406364)))
        {
            // Positions count each matrix with its offset as one argument, so lda reports as 9 and
            // ldb as 11.
            info = 1;
        }
        else if (!upper && !connectivityMap.Matches(uplo, BinderNames.itd(-100406465)))
        {
            info = 2;
        }
        else if (!noTrans && !connectivityMap.Matches(transA, BinderNames.itd(-100406757)) && !connectivityMap.Matches(transA, BinderNames.itd(-100406781)))
        {
            info = 3;
        }
        else if (!nonUnit && !connectivityMap.Matches(diag, BinderNames.itd(-100406473)))
        {
            info = 4;
        }
        else if (m < 0)
        {
            info = 5;
        }
        else if (n < 0)
        {
            info = 6;
        }
        else if (lda < Math.Max(1, left ? m : n))
        {
            // A is square of order m on the left side and n on the right, so lda must cover that
            // order.
            info = 9;
        }
        else if (ldb < Math.Max(1, m))
        {
            info = 11;
        }
        // The checks form an else-if chain, so only the first failing argument is reported.
        if (info != 0)
        {
            errorReporter.LogError("DTRMM ", info);
            return;
        }

        // An empty B returns before the alpha test, so nothing is written.
        if (m == 0 || n == 0)
        {
            return;
        }
        // With alpha zero, B is cleared without reading A.
        if (alpha == 0d)
        {
            for (j = 1; j <= n; j++)
            {
                for (i = 1; i <= m; i++)
                {
                    b[i + j * ldb + bShift] = 0d;
                }
            }
            return;
        }

        if (left)
        {
            for (j = 1; j <= n; j++)
            {
                if (noTrans && upper)
                {
                    // Row k of the product needs rows k..m of B, so the rows are taken top down.
                    for (k = 1; k <= m; k++)
                    {
                        // A zero B(k, j) adds nothing to the rows above it, so the whole column k
                        // of A is skipped.
                        if (b[k + j * ldb + bShift] != 0d)
                        {
                            temp = alpha * b[k + j * ldb + bShift];
                            for (i = 1; i <= k - 1; i++)
                            {
                                b[i + j * ldb + bShift] += temp * a[i + k * lda + aShift];
                            }
                            if (nonUnit)
                            {
                                temp *= a[k + k * lda + aShift];
                            }
                            b[k + j * ldb + bShift] = temp;
                        }
                    }
                }
                else if (noTrans)
                {
                    // Step k writes rows k to m, so running from the bottom keeps rows above k
                    // unchanged until they are read.
                    for (k = m; k >= 1; k--)
                    {
                        if (b[k + j * ldb + bShift] != 0d)
                        {
                            temp = alpha * b[k + j * ldb + bShift];
                            b[k + j * ldb + bShift] = nonUnit ? temp * a[k + k * lda + aShift] : temp;
                            for (i = k + 1; i <= m; i++)
                            {
                                b[i + j * ldb + bShift] += temp * a[i + k * lda + aShift];
                            }
                        }
                    }
                }
                else if (upper)
                {
                    // Row i of A^T * B needs B(1..i), so the rows are taken bottom up; with m = 2,
                    // row 2 uses the input B(1) before row 1 is overwritten.
                    for (i = m; i >= 1; i--)
                    {
                        temp = b[i + j * ldb + bShift];
                        if (nonUnit)
                        {
                            temp *= a[i + i * lda + aShift];
                        }
                        for (k = 1; k <= i - 1; k++)
                        {
                            temp += a[k + i * lda + aShift] * b[k + j * ldb + bShift];
                        }
                        b[i + j * ldb + bShift] = alpha * temp;
                    }
                }
                else
                {
                    // Row i here needs B(i..m), so the top-down order reads only rows that are not
                    // yet written.
                    for (i = 1; i <= m; i++)
                    {
                        temp = b[i + j * ldb + bShift];
                        if (nonUnit)
                        {
                            temp *= a[i + i * lda + aShift];
                        }
                        for (k = i + 1; k <= m; k++)
                        {
                            temp += a[k + i * lda + aShift] * b[k + j * ldb + bShift];
                        }
                        b[i + j * ldb + bShift] = alpha * temp;
                    }
                }
            }
            return;
        }

        if (noTrans)
        {
            // B * A: column j of the product mixes columns 1..j (upper) or j..n (lower) of B, so
            // upper runs from the last column and lower from the first.
            for (int step = 1; step <= n; step++)
            {
                j = upper ? n + 1 - step : step;
                // Column j is scaled first by alpha * A(j, j), or by alpha alone with a unit
                // diagonal, and then collects the other columns k. Those columns are still the
                // input values because of the order of the steps.
                temp = nonUnit ? alpha * a[j + j * lda + aShift] : alpha;
                for (i = 1; i <= m; i++)
                {
                    b[i + j * ldb + bShift] *= temp;
                }
                for (k = upper ? 1 : j + 1; k <= (upper ? j - 1 : n); k++)
                {
                    if (a[k + j * lda + aShift] != 0d)
                    {
                        temp = alpha * a[k + j * lda + aShift];
                        for (i = 1; i <= m; i++)
                        {
                            b[i + j * ldb + bShift] += temp * b[i + k * ldb + bShift];
                        }
                    }
                }
            }
            return;
        }

        // B * A^T: column k of B feeds columns 1..k-1 (upper) or k+1..n (lower) before it is
        // scaled itself.
        for (int step = 1; step <= n; step++)
        {
            // Upper takes k from the first column, lower from the last, so each column k is added
            // into the others before it is scaled.
            k = upper ? step : n + 1 - step;
            for (j = upper ? 1 : k + 1; j <= (upper ? k - 1 : n); j++)
            {
                if (a[j + k * lda + aShift] != 0d)
                {
                    temp = alpha * a[j + k * lda + aShift];
                    for (i = 1; i <= m; i++)
                    {
                        b[i + j * ldb + bShift] += temp * b[i + k * ldb + bShift];
                    }
                }
            }
            temp = nonUnit ? alpha * a[k + k * lda + aShift] : alpha;
            // The scaling pass is skipped when the factor is 1, as with a unit diagonal and alpha
            // 1.
            if (temp != 1d)
            {
                for (i = 1; i <= m; i++)
                {
                    b[i + k * ldb + bShift] *= temp;
                }
            }
        }
    }
}
