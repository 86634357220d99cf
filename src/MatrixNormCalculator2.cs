/*
 * Computes a norm of a symmetric band matrix held in 1-based, column-major band storage. The first
 * character of norm selects the kind and the first character of uplo selects the stored triangle,
 * both compared through the ConnectivityMap. The max and one-norm branches scan the band directly,
 * with the one-norm branch also keeping per-row sums in work. The Frobenius branch passes partial
 * sums through the Norm2Accumulator.
 */
using System;

internal sealed class MatrixNormCalculator2
{
    Norm2Accumulator accumulator;
    ConnectivityMap map;

    public MatrixNormCalculator2(Norm2Accumulator accumulator_, ConnectivityMap map_)
    {
        accumulator = accumulator_;
        map = map_;
    }

    /// <summary>
    /// Creates its own collaborators; the other constructor shares the instances the caller passes
    /// in.
    /// </summary>
    public MatrixNormCalculator2()
    {
        Norm2Accumulator accumulator_ = new Norm2Accumulator();
        ConnectivityMap map_ = new ConnectivityMap();
        accumulator = accumulator_;
        map = map_;
    }

    // norm of a symmetric band matrix stored in ab (k off-diagonals, leading dimension ldab)
    public double ComputeNorm(string norm, string uplo, int n, int k, double[] ab, int ab_offset, int ldab,
        ref double[] work, int work_offset)
    {
        double value = 0.0;
        double sum = 0.0;
        double absa;
        double scale;
        int l;
        // These offsets make ab[i + j*ldab + o_ab] the 1-based entry (i, j): for i = j = 1 the
        // index is ab_offset, and each column step moves by ldab.
        int o_ab = -1 - ldab + ab_offset;
        int o_work = -1 + work_offset;

        // Only the first character of each string is compared; an empty string throws here.
        norm = norm.Substring(0, 1);
        uplo = uplo.Substring(0, 1);

        // n = 0 gives 0 without reading ab or work.
        if (n == 0)
        {
            value = 0.0;
        }
        else if (map.Matches(norm, BinderNames.Lookup(-100406406)))
        {
            // largest absolute entry
            value = 0.0;
            if (map.Matches(uplo, BinderNames.Lookup(-100406473)))
            {
                for (int j = 1; j <= n; j++)
                {
                    // In upper storage column j has its diagonal at row k+1 and at most j-1
                    // entries above it, so rows start at max(k+2-j, 1); with k = 2 and j = 1 only
                    // row 3 is read.
                    for (int i = Math.Max(k + 2 - j, 1); i <= k + 1; i++)
                    {
                        value = Math.Max(value, Math.Abs(ab[i + j * ldab + o_ab]));
                    }
                }
            }
            else
            {
                for (int j = 1; j <= n; j++)
                {
                    // In lower storage the diagonal is row 1 and column j has at most n-j entries
                    // below it, so the last column reads only row 1.
                    for (int i = 1; i <= Math.Min(n + 1 - j, k + 1); i++)
                    {
                        value = Math.Max(value, Math.Abs(ab[i + j * ldab + o_ab]));
                    }
                }
            }
        }
        else if (map.Matches(norm, BinderNames.Lookup(-100406505)) || map.Matches(norm, BinderNames.Lookup(-100406385))
            || norm == BinderNames.Lookup(-100405388))
        {
            // one norm, equal to the infinity norm for a symmetric matrix
            value = 0.0;
            if (map.Matches(uplo, BinderNames.Lookup(-100406473)))
            {
                // Column j adds each above-diagonal entry to its own sum and, by symmetry, to row
                // i's total in work. work[j] is first written at column j, because earlier columns
                // only touch lower indices, so work needs no zeroing in this branch.
                for (int j = 1; j <= n; j++)
                {
                    sum = 0.0;
                    l = k + 1 - j;
                    for (int i = Math.Max(1, j - k); i <= j - 1; i++)
                    {
                        absa = Math.Abs(ab[l + i + j * ldab + o_ab]);
                        sum += absa;
                        work[i + o_work] += absa;
                    }
                    work[j + o_work] = sum + Math.Abs(ab[k + 1 + j * ldab + o_ab]);
                }
                for (int i = 1; i <= n; i++)
                {
                    value = Math.Max(value, work[i + o_work]);
                }
            }
            else
            {
                // Here work[i] is added to before column i is reached, so it is zeroed first; work
                // must hold n entries from work_offset.
                for (int i = 1; i <= n; i++)
                {
                    work[i + o_work] = 0.0;
                }
                for (int j = 1; j <= n; j++)
                {
                    // When column j starts, work[j] already holds row j's entries left of the
                    // diagonal, so its total is complete after the loop and is compared at once.
                    sum = work[j + o_work] + Math.Abs(ab[1 + j * ldab + o_ab]);
                    l = 1 - j;
                    for (int i = j + 1; i <= Math.Min(n, j + k); i++)
                    {
                        absa = Math.Abs(ab[l + i + j * ldab + o_ab]);
                        sum += absa;
                        work[i + o_work] += absa;
                    }
                    value = Math.Max(value, sum);
                }
            }
        }
        else if (map.Matches(norm, BinderNames.Lookup(-100406356)) || map.Matches(norm, BinderNames.Lookup(-100406380)))
        {
            // Frobenius norm
            scale = 0.0;
            sum = 1.0;
            // Off-diagonal entries are accumulated once and the sum is doubled, since each appears
            // twice in the full matrix; with k = 0 only the diagonal is used.
            if (k > 0)
            {
                if (map.Matches(uplo, BinderNames.Lookup(-100406473)))
                {
                    for (int j = 2; j <= n; j++)
                    {
                        accumulator.AccumulateNorm(Math.Min(j - 1, k), ab, Math.Max(k + 2 - j, 1) + j * ldab + o_ab, 1,
                            ref scale, ref sum);
                    }
                    // l is the band row of the diagonal: k+1 in upper storage and 1 in lower.
                    l = k + 1;
                }
                else
                {
                    for (int j = 1; j <= n - 1; j++)
                    {
                        accumulator.AccumulateNorm(Math.Min(n - j, k), ab, 2 + j * ldab + o_ab, 1,
                            ref scale, ref sum);
                    }
                    l = 1;
                }
                sum *= 2.0;
            }
            else
            {
                l = 1;
            }
            // The diagonal is read with stride ldab, one entry per column starting at row l, and
            // scale and sum are then combined as scale * sqrt(sum).
            accumulator.AccumulateNorm(n, ab, l + ldab + o_ab, ldab, ref scale, ref sum);
            value = scale * Math.Sqrt(sum);
        }

        return value;
    }
}
