using System;

/// <summary>
/// Triangular band solve on band storage.
/// </summary>
internal sealed class BlockSolver
{
    private ConnectivityMap connectivityMap;
    private ErrorReporter errorReporter;

    public BlockSolver(ConnectivityMap connectivityMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.errorReporter = errorReporter;
    }

    public BlockSolver()
    {
        connectivityMap = new ConnectivityMap();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Overwrites x with the solution of A * x = b or A^T * x = b, where A is an n by n upper or
    /// lower triangular band matrix with k off-diagonals, with its own diagonal or a unit one.
    /// Column j of A is column j of a: upper stores A(i, j) in row k + 1 + i - j, so the diagonal
    /// is row k + 1; lower stores it in row 1 + i - j, so the diagonal is row 1. No test for a
    /// zero diagonal is made. Bad arguments are reported with their position.
    /// </summary>
    public void SolveTriangularBand(string uplo, string trans, string diag, int n, int k, double[] a, int aOffset, int lda, ref double[] x, int xOffset, int incX)
    {
        int i, j, row;
        bool upper, noTrans, nonUnit;
        double temp;
        int info;
        int aShift = aOffset - 1 - lda;
        int xShift;

        // The flags are tested against the same codes as in BlockPartitioner.
        upper = connectivityMap.Matches(uplo, BinderNames.itd(-100406473));
        noTrans = connectivityMap.Matches(trans, BinderNames.itd(-100406489));
        nonUnit = connectivityMap.Matches(diag, BinderNames.itd(-100406489));
        info = 0;
        if (!upper && !connectivityMap.Matches(uplo, BinderNames.itd(-100406465)))
        {
            info = 1;
        }
        else if (!noTrans && !connectivityMap.Matches(trans, BinderNames.itd(-100406757)) && !connectivityMap.Matches(trans, BinderNames.itd(-100406781)))
        {
            info = 2;
        }
        else if (!nonUnit && !connectivityMap.Matches(diag, BinderNames.itd(-100406473)))
        {
            info = 3;
        }
        else if (n < 0)
        {
            info = 4;
        }
        else if (k < 0)
        {
            info = 5;
        }
        else if (lda < k + 1)
        {
            info = 7;
        }
        else if (incX == 0)
        {
            info = 9;
        }
        if (info != 0)
        {
            errorReporter.LogError("DTBSV ", info);
            return;
        }

        if (n == 0)
        {
            return;
        }
        // Entry i of x sits at i * incX + xShift; a negative step starts from the far end.
        xShift = (incX > 0 ? 1 : 1 - (n - 1) * incX) - incX + xOffset - 1;
        // The diagonal row of the band.
        int diagonalRow = upper ? k + 1 : 1;

        if (noTrans)
        {
            // Substitution by columns: backward for upper, forward for lower.
            for (int step = 1; step <= n; step++)
            {
                j = upper ? n + 1 - step : step;
                if (x[j * incX + xShift] != 0d)
                {
                    row = diagonalRow - j;
                    if (nonUnit)
                    {
                        x[j * incX + xShift] /= a[diagonalRow + j * lda + aShift];
                    }
                    temp = x[j * incX + xShift];
                    for (i = upper ? Math.Max(1, j - k) : j + 1; i <= (upper ? j - 1 : Math.Min(n, j + k)); i++)
                    {
                        x[i * incX + xShift] -= temp * a[row + i + j * lda + aShift];
                    }
                }
            }
            return;
        }

        // Substitution by rows with A^T: forward for upper, backward for lower.
        for (int step = 1; step <= n; step++)
        {
            j = upper ? step : n + 1 - step;
            temp = x[j * incX + xShift];
            row = diagonalRow - j;
            for (i = upper ? Math.Max(1, j - k) : j + 1; i <= (upper ? j - 1 : Math.Min(n, j + k)); i++)
            {
                temp -= a[row + i + j * lda + aShift] * x[i * incX + xShift];
            }
            if (nonUnit)
            {
                temp /= a[diagonalRow + j * lda + aShift];
            }
            x[j * incX + xShift] = temp;
        }
    }
}
