using System;
using devDept.Meshing;

/// <summary>
/// Secular equation step of the bidiagonal divide and conquer SVD: finds the updated singular
/// values of the merged problem and its singular vectors.
/// </summary>
internal sealed class ResultWriter2
{
    private Context context;
    private Clock clock;
    private AuxiliaryRoutines auxiliary;
    private GemmKernel gemmKernel;
    private MatrixMultiplier matrixMultiplier;
    private Scaler scaler;
    private Evaluator2 evaluator;
    private ErrorReporter errorReporter;

    public ResultWriter2(Context context, Clock clock, AuxiliaryRoutines auxiliary, GemmKernel gemmKernel, MatrixMultiplier matrixMultiplier, Scaler scaler, Evaluator2 evaluator, ErrorReporter errorReporter)
    {
        this.context = context;
        this.clock = clock;
        this.auxiliary = auxiliary;
        this.gemmKernel = gemmKernel;
        this.matrixMultiplier = matrixMultiplier;
        this.scaler = scaler;
        this.evaluator = evaluator;
        this.errorReporter = errorReporter;
    }

    public ResultWriter2()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        ParameterProvider provider = new ParameterProvider();
        context = new Context();
        clock = new Clock();
        auxiliary = new AuxiliaryRoutines();
        gemmKernel = new GemmKernel(map, reporter);
        matrixMultiplier = new MatrixMultiplier(map);
        scaler = new Scaler(map, provider, reporter);
        evaluator = new Evaluator2(new PipelineAdapter(provider), new Accumulator(), provider);
        errorReporter = reporter;
    }

    /// <summary>
    /// Finds the k undeflated singular values d(1..k) of the merged problem from the poles dsigma
    /// and the updating row z left by the deflation step, and updates the singular vectors: u
    /// (n by n) from u2 and vt (m by m) from vt2, with n = nl + nr + 1 and m = n + sqre. idxc
    /// groups the columns by type and ctot holds the count of each type. q (k by k) is scratch.
    /// A bad argument sets info to minus its position and is reported; a root that does not
    /// converge leaves the root finder's info.
    /// </summary>
    public void SolveMergedProblem(int nl, int nr, int sqre, int k, ref double[] d, int dOffset, ref double[] q, int qOffset, int ldq, ref double[] dsigma, int dsigmaOffset, ref double[] u, int uOffset, int ldu, double[] u2, int u2Offset, int ldu2, ref double[] vt, int vtOffset, int ldvt, ref double[] vt2, int vt2Offset, int ldvt2, int[] idxc, int idxcOffset, int[] ctot, int ctotOffset, ref double[] z, int zOffset, ref int info)
    {
        int ctemp, i, j, jc, ktemp, m, n, nlp1, nlp2, nrp1;
        double rho, temp;
        int dShift = dOffset - 1;
        int qShift = qOffset - 1 - ldq;
        int dsigmaShift = dsigmaOffset - 1;
        int uShift = uOffset - 1 - ldu;
        int u2Shift = u2Offset - 1 - ldu2;
        int vtShift = vtOffset - 1 - ldvt;
        int vt2Shift = vt2Offset - 1 - ldvt2;
        int idxcShift = idxcOffset - 1;
        int ctotShift = ctotOffset - 1;
        int zShift = zOffset - 1;

        info = 0;
        if (nl < 1)
        {
            info = -1;
        }
        else if (nr < 1)
        {
            info = -2;
        }
        else if (sqre != 1 && sqre != 0)
        {
            info = -3;
        }
        n = nl + nr + 1;
        m = n + sqre;
        nlp1 = nl + 1;
        nlp2 = nl + 2;
        if (info == 0)
        {
            if (k < 1 || k > n)
            {
                info = -4;
            }
            else if (ldq < k)
            {
                info = -7;
            }
            else if (ldu < n)
            {
                info = -10;
            }
            else if (ldu2 < n)
            {
                info = -12;
            }
            else if (ldvt < m)
            {
                info = -14;
            }
            else if (ldvt2 < m)
            {
                info = -16;
            }
        }
        if (info != 0)
        {
            errorReporter.LogError("DLASD3", -info);
            return;
        }

        if (k == 1)
        {
            d[1 + dShift] = Math.Abs(z[1 + zShift]);
            auxiliary.CopyStrided(m, vt2, 1 + ldvt2 + vt2Shift, ldvt2, ref vt, 1 + ldvt + vtShift, ldvt);
            if (z[1 + zShift] > 0d)
            {
                auxiliary.CopyStrided(n, u2, 1 + ldu2 + u2Shift, 1, ref u, 1 + ldu + uShift, 1);
            }
            else
            {
                for (i = 1; i <= n; i++)
                {
                    u[i + ldu + uShift] = -u2[i + ldu2 + u2Shift];
                }
            }
            return;
        }

        // Make every difference dsigma(i) - dsigma(j) computable to high relative accuracy.
        for (i = 1; i <= k; i++)
        {
            dsigma[i + dsigmaShift] = context.Add(dsigma[i + dsigmaShift], dsigma[i + dsigmaShift]) - dsigma[i + dsigmaShift];
        }

        // Keep a copy of z in the first column of q, then normalise z.
        auxiliary.CopyStrided(k, z, zOffset, 1, ref q, qOffset, 1);
        rho = clock.EuclideanNorm(k, z, zOffset, 1);
        scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, rho, 1d, k, 1, ref z, zOffset, k, ref info);
        rho *= rho;

        // The new singular values: column j of u receives d - sigma(j), column j of vt d + sigma(j).
        for (j = 1; j <= k; j++)
        {
            evaluator.SolveSecularRoot(k, j, dsigma, dsigmaOffset, z, zOffset, ref u, 1 + j * ldu + uShift, rho, ref d[j + dShift], ref vt, 1 + j * ldvt + vtShift, ref info);
            if (info != 0)
            {
                return;
            }
        }

        // Recompute z from the roots so that the vectors come out orthogonal.
        for (i = 1; i <= k; i++)
        {
            z[i + zShift] = u[i + k * ldu + uShift] * vt[i + k * ldvt + vtShift];
            for (j = 1; j <= i - 1; j++)
            {
                z[i + zShift] *= u[i + j * ldu + uShift] * vt[i + j * ldvt + vtShift] / (dsigma[i + dsigmaShift] - dsigma[j + dsigmaShift]) / (dsigma[i + dsigmaShift] + dsigma[j + dsigmaShift]);
            }
            for (j = i; j <= k - 1; j++)
            {
                z[i + zShift] *= u[i + j * ldu + uShift] * vt[i + j * ldvt + vtShift] / (dsigma[i + dsigmaShift] - dsigma[j + 1 + dsigmaShift]) / (dsigma[i + dsigmaShift] + dsigma[j + 1 + dsigmaShift]);
            }
            z[i + zShift] = IntegerMath.CopySign(Math.Sqrt(Math.Abs(z[i + zShift])), q[i + ldq + qShift]);
        }

        // Left singular vectors of the modified diagonal matrix into q, with what the right ones
        // need kept in vt.
        for (i = 1; i <= k; i++)
        {
            vt[1 + i * ldvt + vtShift] = z[1 + zShift] / u[1 + i * ldu + uShift] / vt[1 + i * ldvt + vtShift];
            u[1 + i * ldu + uShift] = -1d;
            for (j = 2; j <= k; j++)
            {
                vt[j + i * ldvt + vtShift] = z[j + zShift] / u[j + i * ldu + uShift] / vt[j + i * ldvt + vtShift];
                u[j + i * ldu + uShift] = dsigma[j + dsigmaShift] * vt[j + i * ldvt + vtShift];
            }
            temp = clock.EuclideanNorm(k, u, 1 + i * ldu + uShift, 1);
            q[1 + i * ldq + qShift] = u[1 + i * ldu + uShift] / temp;
            for (j = 2; j <= k; j++)
            {
                jc = idxc[j + idxcShift];
                q[j + i * ldq + qShift] = u[jc + i * ldu + uShift] / temp;
            }
        }

        // Update the left singular vector matrix.
        if (k == 2)
        {
            gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), n, k, k, 1d, u2, u2Offset, ldu2, q, qOffset, ldq, 0d, ref u, uOffset, ldu);
        }
        else
        {
            if (ctot[1 + ctotShift] > 0)
            {
                gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), nl, k, ctot[1 + ctotShift], 1d, u2, 1 + 2 * ldu2 + u2Shift, ldu2, q, 2 + ldq + qShift, ldq, 0d, ref u, 1 + ldu + uShift, ldu);
                if (ctot[3 + ctotShift] > 0)
                {
                    ktemp = 2 + ctot[1 + ctotShift] + ctot[2 + ctotShift];
                    gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), nl, k, ctot[3 + ctotShift], 1d, u2, 1 + ktemp * ldu2 + u2Shift, ldu2, q, ktemp + ldq + qShift, ldq, 1d, ref u, 1 + ldu + uShift, ldu);
                }
            }
            else if (ctot[3 + ctotShift] > 0)
            {
                ktemp = 2 + ctot[1 + ctotShift] + ctot[2 + ctotShift];
                gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), nl, k, ctot[3 + ctotShift], 1d, u2, 1 + ktemp * ldu2 + u2Shift, ldu2, q, ktemp + ldq + qShift, ldq, 0d, ref u, 1 + ldu + uShift, ldu);
            }
            else
            {
                matrixMultiplier.CopyMatrix(BinderNames.itd(-100406356), nl, k, u2, u2Offset, ldu2, ref u, uOffset, ldu);
            }
            auxiliary.CopyStrided(k, q, 1 + ldq + qShift, ldq, ref u, nlp1 + ldu + uShift, ldu);
            ktemp = 2 + ctot[1 + ctotShift];
            ctemp = ctot[2 + ctotShift] + ctot[3 + ctotShift];
            gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), nr, k, ctemp, 1d, u2, nlp2 + ktemp * ldu2 + u2Shift, ldu2, q, ktemp + ldq + qShift, ldq, 0d, ref u, nlp2 + ldu + uShift, ldu);
        }

        // The right singular vectors of the modified diagonal matrix, into q.
        for (i = 1; i <= k; i++)
        {
            temp = clock.EuclideanNorm(k, vt, 1 + i * ldvt + vtShift, 1);
            q[i + ldq + qShift] = vt[1 + i * ldvt + vtShift] / temp;
            for (j = 2; j <= k; j++)
            {
                jc = idxc[j + idxcShift];
                q[i + j * ldq + qShift] = vt[jc + i * ldvt + vtShift] / temp;
            }
        }

        // Update the right singular vector matrix.
        if (k == 2)
        {
            gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), k, m, k, 1d, q, qOffset, ldq, vt2, vt2Offset, ldvt2, 0d, ref vt, vtOffset, ldvt);
            return;
        }
        ktemp = 1 + ctot[1 + ctotShift];
        gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), k, nlp1, ktemp, 1d, q, 1 + ldq + qShift, ldq, vt2, 1 + ldvt2 + vt2Shift, ldvt2, 0d, ref vt, 1 + ldvt + vtShift, ldvt);
        ktemp = 2 + ctot[1 + ctotShift] + ctot[2 + ctotShift];
        if (ktemp <= ldvt2)
        {
            gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), k, nlp1, ctot[3 + ctotShift], 1d, q, 1 + ktemp * ldq + qShift, ldq, vt2, ktemp + ldvt2 + vt2Shift, ldvt2, 1d, ref vt, 1 + ldvt + vtShift, ldvt);
        }

        ktemp = ctot[1 + ctotShift] + 1;
        nrp1 = nr + sqre;
        if (ktemp > 1)
        {
            for (i = 1; i <= k; i++)
            {
                q[i + ktemp * ldq + qShift] = q[i + ldq + qShift];
            }
            for (i = nlp2; i <= m; i++)
            {
                vt2[ktemp + i * ldvt2 + vt2Shift] = vt2[1 + i * ldvt2 + vt2Shift];
            }
        }
        ctemp = 1 + ctot[2 + ctotShift] + ctot[3 + ctotShift];
        gemmKernel.Multiply(BinderNames.itd(-100406489), BinderNames.itd(-100406489), k, nrp1, ctemp, 1d, q, 1 + ktemp * ldq + qShift, ldq, vt2, ktemp + nlp2 * ldvt2 + vt2Shift, ldvt2, 0d, ref vt, 1 + nlp2 * ldvt + vtShift, ldvt);
    }
}
