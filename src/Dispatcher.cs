using System;

/// <summary>
/// LU factorisation of a band matrix with partial pivoting, one column at a time.
/// </summary>
internal sealed class Dispatcher
{
    private PivotSelector pivotSelector;
    private PatchIndex patchIndex;
    private ParameterSet parameterSet;
    private IntSequencer intSequencer;
    private ErrorReporter errorReporter;

    public Dispatcher(PivotSelector pivotSelector, PatchIndex patchIndex, ParameterSet parameterSet, IntSequencer intSequencer, ErrorReporter errorReporter)
    {
        this.pivotSelector = pivotSelector;
        this.patchIndex = patchIndex;
        this.parameterSet = parameterSet;
        this.intSequencer = intSequencer;
        this.errorReporter = errorReporter;
    }

    public Dispatcher()
    {
        ErrorReporter reporter = new ErrorReporter();
        pivotSelector = new PivotSelector();
        patchIndex = new PatchIndex(reporter);
        parameterSet = new ParameterSet();
        intSequencer = new IntSequencer();
        errorReporter = reporter;
    }

    /// <summary>
    /// Factors the m by n band matrix A with kl sub- and ku superdiagonals as P * L * U. On entry
    /// rows kl + 1 to 2 * kl + ku + 1 of ab hold A, A(i, j) in row kl + ku + 1 + i - j of column
    /// j; the first kl rows are workspace. On exit U fills rows 1 to kl + ku + 1 (its
    /// superdiagonals grow by kl through the interchanges) and the multipliers of L the rows
    /// below. Row i was swapped with row pivots(i). info is 0, minus the position of a bad
    /// argument, or the first column i with a zero U(i, i), after which the factorisation still
    /// completes.
    /// </summary>
    public void FactorBand(int m, int n, int kl, int ku, ref double[] ab, int abOffset, int ldab, ref int[] pivots, int pivotsOffset, ref int info)
    {
        int i, j, pivot, subCount, lastColumn;
        int abShift = abOffset - 1 - ldab;
        int pivotShift = pivotsOffset - 1;
        // Row kv + 1 of the band holds the diagonal.
        int kv = ku + kl;

        info = 0;
        if (m < 0)
        {
            info = -1;
        }
        else if (n < 0)
        {
            info = -2;
        }
        else if (kl < 0)
        {
            info = -3;
        }
        else if (ku < 0)
        {
            info = -4;
        }
        else if (ldab < kl + kv + 1)
        {
            info = -6;
        }
        if (info != 0)
        {
            errorReporter.LogError("DGBTF2", -info);
            return;
        }

        if (m == 0 || n == 0)
        {
            return;
        }

        // Clear the fill-in rows of columns ku + 2 to kv, which the first interchanges reach.
        for (j = ku + 2; j <= Math.Min(kv, n); j++)
        {
            for (i = kv - j + 2; i <= kl; i++)
            {
                ab[i + j * ldab + abShift] = 0d;
            }
        }

        // lastColumn is the last column touched by the interchanges so far.
        lastColumn = 1;
        for (j = 1; j <= Math.Min(m, n); j++)
        {
            // Clear the fill-in rows of column j + kv.
            if (j + kv <= n)
            {
                for (i = 1; i <= kl; i++)
                {
                    ab[i + (j + kv) * ldab + abShift] = 0d;
                }
            }

            // subCount multipliers lie below the diagonal of column j.
            subCount = Math.Min(kl, m - j);
            pivot = pivotSelector.IndexOfMaxAbs(subCount + 1, ab, kv + 1 + j * ldab + abShift, 1);
            pivots[j + pivotShift] = pivot + j - 1;
            if (ab[kv + pivot + j * ldab + abShift] != 0d)
            {
                lastColumn = Math.Max(lastColumn, Math.Min(j + ku + pivot - 1, n));
                // A row of the matrix runs along a band diagonal, hence the step ldab - 1.
                if (pivot != 1)
                {
                    intSequencer.SwapVectors(lastColumn - j + 1, ref ab, kv + pivot + j * ldab + abShift, ldab - 1, ref ab, kv + 1 + j * ldab + abShift, ldab - 1);
                }
                if (subCount > 0)
                {
                    parameterSet.ScaleVector(subCount, 1d / ab[kv + 1 + j * ldab + abShift], ref ab, kv + 2 + j * ldab + abShift, 1);
                    if (lastColumn > j)
                    {
                        patchIndex.MultiplyBanded(subCount, lastColumn - j, -1d, ab, kv + 2 + j * ldab + abShift, 1, ab, kv + (j + 1) * ldab + abShift, ldab - 1, ref ab, kv + 1 + (j + 1) * ldab + abShift, ldab - 1);
                    }
                }
            }
            else if (info == 0)
            {
                info = j;
            }
        }
    }
}
