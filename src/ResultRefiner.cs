using System;

/// <summary>
/// Secular equation step of the divide and conquer eigensolver: finds the updated eigenvalues of
/// the merged problem and multiplies its eigenvectors back into those of the subproblems.
/// </summary>
internal sealed class ResultRefiner
{
    private Context context;
    private Clock clock;
    private AuxiliaryRoutines auxiliary;
    private GemmKernel gemmKernel;
    private MatrixMultiplier matrixMultiplier;
    private ChildIndexer childIndexer;
    private Aggregator aggregator;
    private ErrorReporter errorReporter;

    public ResultRefiner(Context context, Clock clock, AuxiliaryRoutines auxiliary, GemmKernel gemmKernel, MatrixMultiplier matrixMultiplier, ChildIndexer childIndexer, Aggregator aggregator, ErrorReporter errorReporter)
    {
        this.context = context;
        this.clock = clock;
        this.auxiliary = auxiliary;
        this.gemmKernel = gemmKernel;
        this.matrixMultiplier = matrixMultiplier;
        this.childIndexer = childIndexer;
        this.aggregator = aggregator;
        this.errorReporter = errorReporter;
    }

    public ResultRefiner()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        context = new Context();
        clock = new Clock();
        auxiliary = new AuxiliaryRoutines();
        gemmKernel = new GemmKernel(map, reporter);
        matrixMultiplier = new MatrixMultiplier(map);
        childIndexer = new ChildIndexer();
        aggregator = new Aggregator(map);
        errorReporter = reporter;
    }

    /// <summary>
    /// Finds the k roots d(1..k) of the secular equation with poles dlamda, weights w and
    /// rho, the updated eigenvalues of the merged problem of order n (n1 in the first block),
    /// and forms their eigenvectors in q from q2, the undeflated eigenvectors packed by the
    /// deflation step, with indx and ctot describing the column types. The weights are first
    /// recomputed from the roots so that the eigenvectors come out orthogonal. s is scratch of
    /// (n1 + 1) * k entries at least. A bad argument sets info to minus its position and is
    /// reported; a root that does not converge leaves the root finder's info.
    /// </summary>
    public void SolveMergedProblem(int k, int n, int n1, ref double[] d, int dOffset, ref double[] q, int qOffset, int ldq, double rho, ref double[] dlamda, int dlamdaOffset, double[] q2, int q2Offset, int[] indx, int indxOffset, int[] ctot, int ctotOffset, ref double[] w, int wOffset, ref double[] s, int sOffset, ref int info)
    {
        int i, ii, iq2, j, n12, n2, n23;
        double temp;
        int dShift = dOffset - 1;
        int qShift = qOffset - 1 - ldq;
        int dlamdaShift = dlamdaOffset - 1;
        int indxShift = indxOffset - 1;
        int ctotShift = ctotOffset - 1;
        int wShift = wOffset - 1;
        int sShift = sOffset - 1;

        info = 0;
        if (k < 0)
        {
            info = -1;
        }
        else if (n < k)
        {
            info = -2;
        }
        else if (ldq < Math.Max(1, n))
        {
            info = -6;
        }
        if (info != 0)
        {
            errorReporter.LogError("DLAED3", -info);
            return;
        }

        if (k == 0)
        {
            return;
        }

        // Make every difference dlamda(i) - dlamda(j) computable to high relative accuracy.
        for (i = 1; i <= k; i++)
        {
            dlamda[i + dlamdaShift] = context.Add(dlamda[i + dlamdaShift], dlamda[i + dlamdaShift]) - dlamda[i + dlamdaShift];
        }

        for (j = 1; j <= k; j++)
        {
            childIndexer.ComputeEigenvalue(k, j, dlamda, dlamdaOffset, w, wOffset, ref q, 1 + j * ldq + qShift, rho, ref d[j + dShift], ref info);
            if (info != 0)
            {
                return;
            }
        }

        if (k == 2)
        {
            // The root finder returned the eigenvectors themselves; only reorder them.
            for (j = 1; j <= k; j++)
            {
                w[1 + wShift] = q[1 + j * ldq + qShift];
                w[2 + wShift] = q[2 + j * ldq + qShift];
                ii = indx[1 + indxShift];
                q[1 + j * ldq + qShift] = w[ii + wShift];
                ii = indx[2 + indxShift];
                q[2 + j * ldq + qShift] = w[ii + wShift];
            }
        }
        else if (k > 2)
        {
            // Recompute w from the roots.
            auxiliary.CopyStrided(k, w, wOffset, 1, ref s, sOffset, 1);
            auxiliary.CopyStrided(k, q, qOffset, ldq + 1, ref w, wOffset, 1);
            for (j = 1; j <= k; j++)
            {
                for (i = 1; i <= j - 1; i++)
                {
                    w[i + wShift] *= q[i + j * ldq + qShift] / (dlamda[i + dlamdaShift] - dlamda[j + dlamdaShift]);
                }
                for (i = j + 1; i <= k; i++)
                {
                    w[i + wShift] *= q[i + j * ldq + qShift] / (dlamda[i + dlamdaShift] - dlamda[j + dlamdaShift]);
                }
            }
            for (i = 1; i <= k; i++)
            {
                w[i + wShift] = IntegerMath.CopySign(Math.Sqrt(-w[i + wShift]), s[i + sShift]);
            }

            // Eigenvectors of the rank-one modified diagonal matrix.
            for (j = 1; j <= k; j++)
            {
                for (i = 1; i <= k; i++)
                {
                    s[i + sShift] = w[i + wShift] / q[i + j * ldq + qShift];
                }
                temp = clock.EuclideanNorm(k, s, sOffset, 1);
                for (i = 1; i <= k; i++)
                {
                    ii = indx[i + indxShift];
                    q[i + j * ldq + qShift] = s[ii + sShift] / temp;
                }
            }
        }

        // The updated eigenvectors: the second block's rows from the types that reach it, then
        // the first block's.
        n2 = n - n1;
        n12 = ctot[1 + ctotShift] + ctot[2 + ctotShift];
        n23 = ctot[2 + ctotShift] + ctot[3 + ctotShift];

        matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), n23, k, q, ctot[1 + ctotShift] + 1 + ldq + qShift, ldq, ref s, sOffset, n23);
        iq2 = n1 * n12 + 1;
        if (n23 != 0)
        {
            gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), n2, k, n23, 1d, q2, iq2 - 1 + q2Offset, n2, s, sOffset, n23, 0d, ref q, n1 + 1 + ldq + qShift, ldq);
        }
        else
        {
            aggregator.FillTriangularBand(BinderNames.itd(-100406414), n2, k, 0d, 0d, ref q, n1 + 1 + ldq + qShift, ldq);
        }

        matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), n12, k, q, qOffset, ldq, ref s, sOffset, n12);
        if (n12 != 0)
        {
            gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), n1, k, n12, 1d, q2, q2Offset, n1, s, sOffset, n12, 0d, ref q, qOffset, ldq);
        }
        else
        {
            aggregator.FillTriangularBand(BinderNames.itd(-100406414), n1, k, 0d, 0d, ref q, qOffset, ldq);
        }
    }
}
