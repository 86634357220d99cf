using System;
using devDept.Meshing;

/// <summary>
/// Deflation step of the bidiagonal divide and conquer SVD: merges the singular values of two
/// subproblems into one sorted set and deflates the values that can be set aside.
/// </summary>
internal sealed class StepEvaluator
{
    private ParameterProvider parameterProvider;
    private ConfigReader configReader;
    private AuxiliaryRoutines auxiliary;
    private MatrixMultiplier matrixMultiplier;
    private ResultWriter resultWriter;
    private Aggregator aggregator;
    private BlockCounter blockCounter;
    private ErrorReporter errorReporter;

    public StepEvaluator(ParameterProvider parameterProvider, ConfigReader configReader, AuxiliaryRoutines auxiliary, MatrixMultiplier matrixMultiplier, ResultWriter resultWriter, Aggregator aggregator, BlockCounter blockCounter, ErrorReporter errorReporter)
    {
        this.parameterProvider = parameterProvider;
        this.configReader = configReader;
        this.auxiliary = auxiliary;
        this.matrixMultiplier = matrixMultiplier;
        this.resultWriter = resultWriter;
        this.aggregator = aggregator;
        this.blockCounter = blockCounter;
        this.errorReporter = errorReporter;
    }

    public StepEvaluator()
    {
        ConnectivityMap map = new ConnectivityMap();
        parameterProvider = new ParameterProvider();
        configReader = new ConfigReader();
        auxiliary = new AuxiliaryRoutines();
        matrixMultiplier = new MatrixMultiplier(map);
        resultWriter = new ResultWriter();
        aggregator = new Aggregator(map);
        blockCounter = new BlockCounter();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Merges the sorted singular values d(2..nl+1) and d(nl+2..n) of the upper (nl rows) and
    /// lower (nr rows) subproblems, n = nl + nr + 1 and m = n + sqre, with the row [alpha, beta]
    /// that joins them. z receives the updating row, and values whose z entry is negligible, or
    /// that nearly equal a neighbour (the pair is rotated in u and vt so that one z entry
    /// vanishes), are deflated. k receives the number of values left for the secular equation;
    /// dsigma, u2 and vt2 receive those values and their vectors grouped by column type, the
    /// deflated values and vectors go to the back of d, u and vt, and coltyp(1..4) receives the
    /// count of each column type. idxq holds the permutations that sort each subproblem on entry.
    /// A bad argument sets info to minus its position and is reported.
    /// </summary>
    public void MergeAndDeflate(int nl, int nr, int sqre, ref int k, ref double[] d, int dOffset, ref double[] z, int zOffset, double alpha, double beta, ref double[] u, int uOffset, int ldu, ref double[] vt, int vtOffset, int ldvt, ref double[] dsigma, int dsigmaOffset, ref double[] u2, int u2Offset, int ldu2, ref double[] vt2, int vt2Offset, int ldvt2, ref int[] idxp, int idxpOffset, ref int[] idx, int idxOffset, ref int[] idxc, int idxcOffset, ref int[] idxq, int idxqOffset, ref int[] coltyp, int coltypOffset, ref int info)
    {
        int[] ctot = new int[4];
        int[] psm = new int[4];
        double c, eps, hlftol, s, tau, tol, z1;
        int ct, i, idxi, idxj, idxjp, j, jp, jprev, k2, m, n, nlp1, nlp2;
        bool allDeflated;
        int dShift = dOffset - 1;
        int zShift = zOffset - 1;
        int uShift = uOffset - 1 - ldu;
        int vtShift = vtOffset - 1 - ldvt;
        int dsigmaShift = dsigmaOffset - 1;
        int u2Shift = u2Offset - 1 - ldu2;
        int vt2Shift = vt2Offset - 1 - ldvt2;
        int idxpShift = idxpOffset - 1;
        int idxShift = idxOffset - 1;
        int idxcShift = idxcOffset - 1;
        int idxqShift = idxqOffset - 1;
        int coltypShift = coltypOffset - 1;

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
        if (info == 0)
        {
            if (ldu < n)
            {
                info = -10;
            }
            else if (ldvt < m)
            {
                info = -12;
            }
            else if (ldu2 < n)
            {
                info = -15;
            }
            else if (ldvt2 < m)
            {
                info = -17;
            }
        }
        if (info != 0)
        {
            errorReporter.LogError("DLASD2", -info);
            return;
        }

        nlp1 = nl + 1;
        nlp2 = nl + 2;

        // The first part of z, with the singular values of the first part of d moved one place
        // back.
        z1 = alpha * vt[nlp1 + nlp1 * ldvt + vtShift];
        z[1 + zShift] = z1;
        for (i = nl; i >= 1; i--)
        {
            z[i + 1 + zShift] = alpha * vt[i + nlp1 * ldvt + vtShift];
            d[i + 1 + dShift] = d[i + dShift];
            idxq[i + 1 + idxqShift] = idxq[i + idxqShift] + 1;
        }

        // The second part of z.
        for (i = nlp2; i <= m; i++)
        {
            z[i + zShift] = beta * vt[i + nlp2 * ldvt + vtShift];
        }

        for (i = 2; i <= nlp1; i++)
        {
            coltyp[i + coltypShift] = 1;
        }
        for (i = nlp2; i <= n; i++)
        {
            coltyp[i + coltypShift] = 2;
        }

        // Sort the singular values into increasing order; dsigma, idxc and the first column of
        // u2 serve as scratch.
        for (i = nlp2; i <= n; i++)
        {
            idxq[i + idxqShift] += nlp1;
        }
        for (i = 2; i <= n; i++)
        {
            dsigma[i + dsigmaShift] = d[idxq[i + idxqShift] + dShift];
            u2[i + ldu2 + u2Shift] = z[idxq[i + idxqShift] + zShift];
            idxc[i + idxcShift] = coltyp[idxq[i + idxqShift] + coltypShift];
        }
        resultWriter.MergeIndices(nl, nr, dsigma, 2 + dsigmaShift, 1, 1, ref idx, 2 + idxShift);
        for (i = 2; i <= n; i++)
        {
            idxi = 1 + idx[i + idxShift];
            d[i + dShift] = dsigma[idxi + dsigmaShift];
            z[i + zShift] = u2[idxi + ldu2 + u2Shift];
            coltyp[i + coltypShift] = idxc[idxi + idxcShift];
        }

        // The deflation tolerance.
        eps = parameterProvider.GetParameter(BinderNames.itd(-100406380));
        tol = Math.Max(Math.Abs(alpha), Math.Abs(beta));
        tol = 8d * eps * Math.Max(Math.Abs(d[n + dShift]), tol);

        // A value with a small z entry is moved to the end. Two values close together are rotated
        // so that one z entry vanishes, and that one is moved to the end.
        k = 1;
        k2 = n + 1;
        jprev = 0;
        allDeflated = true;
        for (j = 2; j <= n; j++)
        {
            if (Math.Abs(z[j + zShift]) <= tol)
            {
                k2--;
                idxp[k2 + idxpShift] = j;
                coltyp[j + coltypShift] = 4;
            }
            else
            {
                jprev = j;
                allDeflated = false;
                break;
            }
        }

        if (!allDeflated)
        {
            for (j = jprev + 1; j <= n; j++)
            {
                if (Math.Abs(z[j + zShift]) <= tol)
                {
                    k2--;
                    idxp[k2 + idxpShift] = j;
                    coltyp[j + coltypShift] = 4;
                }
                else if (Math.Abs(d[j + dShift] - d[jprev + dShift]) <= tol)
                {
                    // Deflation by a rotation of the two close values.
                    s = z[jprev + zShift];
                    c = z[j + zShift];
                    tau = configReader.Hypotenuse(c, s);
                    c /= tau;
                    s = -s / tau;
                    z[j + zShift] = tau;
                    z[jprev + zShift] = 0d;

                    // Apply the rotation to the left and right singular vectors.
                    idxjp = idxq[idx[jprev + idxShift] + 1 + idxqShift];
                    idxj = idxq[idx[j + idxShift] + 1 + idxqShift];
                    if (idxjp <= nlp1)
                    {
                        idxjp--;
                    }
                    if (idxj <= nlp1)
                    {
                        idxj--;
                    }
                    blockCounter.ApplyRotation(n, ref u, 1 + idxjp * ldu + uShift, 1, ref u, 1 + idxj * ldu + uShift, 1, c, s);
                    blockCounter.ApplyRotation(m, ref vt, idxjp + ldvt + vtShift, ldvt, ref vt, idxj + ldvt + vtShift, ldvt, c, s);
                    if (coltyp[j + coltypShift] != coltyp[jprev + coltypShift])
                    {
                        coltyp[j + coltypShift] = 3;
                    }
                    coltyp[jprev + coltypShift] = 4;
                    k2--;
                    idxp[k2 + idxpShift] = jprev;
                    jprev = j;
                }
                else
                {
                    k++;
                    u2[k + ldu2 + u2Shift] = z[jprev + zShift];
                    dsigma[k + dsigmaShift] = d[jprev + dShift];
                    idxp[k + idxpShift] = jprev;
                    jprev = j;
                }
            }

            // Record the last singular value.
            k++;
            u2[k + ldu2 + u2Shift] = z[jprev + zShift];
            dsigma[k + dsigmaShift] = d[jprev + dShift];
            idxp[k + idxpShift] = jprev;
        }

        // Count the columns of each type and form the permutation that groups them: type 1
        // first, then types 2, 3 and 4, from the second column on; likewise for the rows of vt.
        for (j = 2; j <= n; j++)
        {
            ct = coltyp[j + coltypShift];
            ctot[ct - 1]++;
        }
        psm[0] = 2;
        psm[1] = 2 + ctot[0];
        psm[2] = psm[1] + ctot[1];
        psm[3] = psm[2] + ctot[2];
        for (j = 2; j <= n; j++)
        {
            jp = idxp[j + idxpShift];
            ct = coltyp[jp + coltypShift];
            idxc[psm[ct - 1] + idxcShift] = j;
            psm[ct - 1]++;
        }

        // Sort the values and vectors into dsigma, u2 and vt2: the k undeflated ones first, the
        // deflated ones in the last n - k slots, the first column and row apart.
        for (j = 2; j <= n; j++)
        {
            jp = idxp[j + idxpShift];
            dsigma[j + dsigmaShift] = d[jp + dShift];
            idxj = idxq[idx[idxp[idxc[j + idxcShift] + idxpShift] + idxShift] + 1 + idxqShift];
            if (idxj <= nlp1)
            {
                idxj--;
            }
            auxiliary.CopyStrided(n, u, 1 + idxj * ldu + uShift, 1, ref u2, 1 + j * ldu2 + u2Shift, 1);
            auxiliary.CopyStrided(m, vt, idxj + ldvt + vtShift, ldvt, ref vt2, j + ldvt2 + vt2Shift, ldvt2);
        }

        // dsigma(1), dsigma(2) and z(1).
        dsigma[1 + dsigmaShift] = 0d;
        hlftol = tol / 2d;
        if (Math.Abs(dsigma[2 + dsigmaShift]) <= hlftol)
        {
            dsigma[2 + dsigmaShift] = hlftol;
        }
        c = 1d;
        s = 0d;
        if (m > n)
        {
            z[1 + zShift] = configReader.Hypotenuse(z1, z[m + zShift]);
            if (z[1 + zShift] <= tol)
            {
                c = 1d;
                s = 0d;
                z[1 + zShift] = tol;
            }
            else
            {
                c = z1 / z[1 + zShift];
                s = z[m + zShift] / z[1 + zShift];
            }
        }
        else
        {
            if (Math.Abs(z1) <= tol)
            {
                z[1 + zShift] = tol;
            }
            else
            {
                z[1 + zShift] = z1;
            }
        }

        // The rest of the updating row goes to z.
        auxiliary.CopyStrided(k - 1, u2, 2 + ldu2 + u2Shift, 1, ref z, 2 + zShift, 1);

        // The first column of u2, the first row of vt2 and the last row of vt.
        aggregator.FillTriangularBand(BinderNames.itd(-100406414), n, 1, 0d, 0d, ref u2, u2Offset, ldu2);
        u2[nlp1 + ldu2 + u2Shift] = 1d;
        if (m > n)
        {
            for (i = 1; i <= nlp1; i++)
            {
                vt[m + i * ldvt + vtShift] = -s * vt[nlp1 + i * ldvt + vtShift];
                vt2[1 + i * ldvt2 + vt2Shift] = c * vt[nlp1 + i * ldvt + vtShift];
            }
            for (i = nlp2; i <= m; i++)
            {
                vt2[1 + i * ldvt2 + vt2Shift] = s * vt[m + i * ldvt + vtShift];
                vt[m + i * ldvt + vtShift] = c * vt[m + i * ldvt + vtShift];
            }
        }
        else
        {
            auxiliary.CopyStrided(m, vt, nlp1 + ldvt + vtShift, ldvt, ref vt2, 1 + ldvt2 + vt2Shift, ldvt2);
        }
        if (m > n)
        {
            auxiliary.CopyStrided(m, vt, m + ldvt + vtShift, ldvt, ref vt2, m + ldvt2 + vt2Shift, ldvt2);
        }

        // The deflated values and vectors go to the back of d, u and vt.
        if (n > k)
        {
            auxiliary.CopyStrided(n - k, dsigma, k + 1 + dsigmaShift, 1, ref d, k + 1 + dShift, 1);
            matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), n, n - k, u2, 1 + (k + 1) * ldu2 + u2Shift, ldu2, ref u, 1 + (k + 1) * ldu + uShift, ldu);
            matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), n - k, m, vt2, k + 1 + ldvt2 + vt2Shift, ldvt2, ref vt, k + 1 + ldvt + vtShift, ldvt);
        }

        // coltyp(1..4) passes the column counts on.
        for (j = 1; j <= 4; j++)
        {
            coltyp[j + coltypShift] = ctot[j - 1];
        }
    }
}
