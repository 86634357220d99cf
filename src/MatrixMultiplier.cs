using System;

/// <summary>
/// Copies all or a triangle of a column-major matrix.
/// </summary>
internal sealed class MatrixMultiplier
{
    private ConnectivityMap connectivityMap;

    public MatrixMultiplier(ConnectivityMap connectivityMap)
    {
        this.connectivityMap = connectivityMap;
    }

    public MatrixMultiplier()
    {
        connectivityMap = new ConnectivityMap();
    }

    /// <summary>
    /// Copies the m by n matrix A into B: only the upper trapezoid when uplo names the upper part,
    /// only the lower trapezoid when it names the lower part, and every entry for any other flag.
    /// </summary>
    public void CopyMatrix(string uplo, int m, int n, double[] a, int aOffset, int lda, ref double[] b, int bOffset, int ldb)
    {
        int i, j, first, last;
        int aShift = aOffset - 1 - lda;
        int bShift = bOffset - 1 - ldb;
        // uplo is tested against the same codes as in BlockPartitioner.
        bool upper = connectivityMap.Matches(uplo, BinderNames.itd(-100406473));
        bool lower = !upper && connectivityMap.Matches(uplo, BinderNames.itd(-100406465));

        for (j = 1; j <= n; j++)
        {
            first = lower ? j : 1;
            last = upper ? Math.Min(j, m) : m;
            for (i = first; i <= last; i++)
            {
                b[i + j * ldb + bShift] = a[i + j * lda + aShift];
            }
        }
    }
}
