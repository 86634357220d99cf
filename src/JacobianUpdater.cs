using System;
using devDept.Meshing;

/// <summary>
/// LU factorisation of a dense matrix with partial pivoting, one column at a time.
/// </summary>
internal sealed class JacobianUpdater
{
    private ParameterProvider parameterProvider;
    private PivotSelector pivotSelector;
    private PatchIndex patchIndex;
    private ParameterSet parameterSet;
    private IntSequencer intSequencer;
    private ErrorReporter errorReporter;

    public JacobianUpdater(ParameterProvider parameterProvider, PivotSelector pivotSelector, PatchIndex patchIndex, ParameterSet parameterSet, IntSequencer intSequencer, ErrorReporter errorReporter)
    {
        this.parameterProvider = parameterProvider;
        this.pivotSelector = pivotSelector;
        this.patchIndex = patchIndex;
        this.parameterSet = parameterSet;
        this.intSequencer = intSequencer;
        this.errorReporter = errorReporter;
    }

    public JacobianUpdater()
    {
        ErrorReporter reporter = new ErrorReporter();
        parameterProvider = new ParameterProvider();
        pivotSelector = new PivotSelector();
        patchIndex = new PatchIndex(reporter);
        parameterSet = new ParameterSet();
        intSequencer = new IntSequencer();
        errorReporter = reporter;
    }

    /// <summary>
    /// Factors the m by n matrix A as P * L * U in place: the multipliers of the unit lower
    /// factor below the diagonal, U on and above it. Row i was swapped with row pivots(i). info is
    /// 0, minus the position of a bad argument, or the first column i with a zero U(i, i), after
    /// which the factorisation still completes.
    /// </summary>
    public void FactorizeLU(int m, int n, ref double[] a, int aOffset, int lda, ref int[] pivots, int pivotsOffset, ref int info)
    {
        int i, j, pivot;
        double safeMinimum;
        int aShift = aOffset - 1 - lda;
        int pivotShift = pivotsOffset - 1;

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
            errorReporter.LogError("DGETF2", -info);
            return;
        }

        if (m == 0 || n == 0)
        {
            return;
        }

        // The safe minimum, asked with the same code as in Scaler: below it the reciprocal of a
        // pivot would overflow, so the column is divided instead.
        safeMinimum = parameterProvider.GetParameter(BinderNames.itd(-100406281));

        for (j = 1; j <= Math.Min(m, n); j++)
        {
            pivot = j - 1 + pivotSelector.IndexOfMaxAbs(m - j + 1, a, j + j * lda + aShift, 1);
            pivots[j + pivotShift] = pivot;
            if (a[pivot + j * lda + aShift] != 0d)
            {
                if (pivot != j)
                {
                    intSequencer.SwapVectors(n, ref a, j + lda + aShift, lda, ref a, pivot + lda + aShift, lda);
                }
                if (j < m)
                {
                    if (Math.Abs(a[j + j * lda + aShift]) >= safeMinimum)
                    {
                        parameterSet.ScaleVector(m - j, 1d / a[j + j * lda + aShift], ref a, j + 1 + j * lda + aShift, 1);
                    }
                    else
                    {
                        for (i = 1; i <= m - j; i++)
                        {
                            a[j + i + j * lda + aShift] /= a[j + j * lda + aShift];
                        }
                    }
                }
            }
            else if (info == 0)
            {
                info = j;
            }

            // Subtract the rank-one update from the trailing matrix.
            if (j < Math.Min(m, n))
            {
                patchIndex.MultiplyBanded(m - j, n - j, -1d, a, j + 1 + j * lda + aShift, 1, a, j + (j + 1) * lda + aShift, lda, ref a, j + 1 + (j + 1) * lda + aShift, lda);
            }
        }
    }
}
