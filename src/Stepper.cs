using System;
using devDept.Meshing;

/// <summary>
/// Deflation step of the bidiagonal divide and conquer SVD when only singular values (and the
/// factored form of the vectors) are kept: merges the singular values of two subproblems and
/// records the permutation and rotations applied.
/// </summary>
internal sealed class Stepper
{
    private AuxiliaryRoutines auxiliary;
    private ResultWriter resultWriter;
    private BlockCounter blockCounter;
    private ErrorReporter errorReporter;
    private ParameterProvider parameterProvider;
    private ConfigReader configReader;

    public Stepper(AuxiliaryRoutines auxiliary, ResultWriter resultWriter, BlockCounter blockCounter, ErrorReporter errorReporter, ParameterProvider parameterProvider, ConfigReader configReader)
    {
        this.auxiliary = auxiliary;
        this.resultWriter = resultWriter;
        this.blockCounter = blockCounter;
        this.errorReporter = errorReporter;
        this.parameterProvider = parameterProvider;
        this.configReader = configReader;
    }

    public Stepper()
    {
        auxiliary = new AuxiliaryRoutines();
        resultWriter = new ResultWriter();
        blockCounter = new BlockCounter();
        errorReporter = new ErrorReporter();
        parameterProvider = new ParameterProvider();
        configReader = new ConfigReader();
    }

    /// <summary>
    /// Merges the sorted singular values d(2..nl+1) and d(nl+2..n) of two subproblems
    /// (n = nl + nr + 1, m = n + sqre) joined by the row [alpha, beta], using vf and vl, the first
    /// and last components of the right singular vectors, to form z. Deflates as the
    /// full-vector variant does; k receives the number of values left, dsigma their poles and z
    /// their entries, and vf, vl are permuted and rotated alike. With icompq 1, perm receives the
    /// permutation, givptr the number of rotations and givcol/givnum (ldgcol and ldgnum rows,
    /// two columns) their rows and cosine/sine; c and s receive the rotation that folds the extra
    /// column in when sqre is 1. A bad argument sets info to minus its position and is reported.
    /// </summary>
    public void MergeAndDeflate(int icompq, int nl, int nr, int sqre, ref int k, ref double[] d, int dOffset, ref double[] z, int zOffset, ref double[] zw, int zwOffset, ref double[] vf, int vfOffset, ref double[] vfw, int vfwOffset, ref double[] vl, int vlOffset, ref double[] vlw, int vlwOffset, double alpha, double beta, ref double[] dsigma, int dsigmaOffset, ref int[] idx, int idxOffset, ref int[] idxp, int idxpOffset, ref int[] idxq, int idxqOffset, ref int[] perm, int permOffset, ref int givptr, ref int[] givcol, int givcolOffset, int ldgcol, ref double[] givnum, int givnumOffset, int ldgnum, ref double c, ref double s, ref int info)
    {
        double eps, hlftol, tau, tol, z1;
        int i, idxi, idxj, idxjp, j, jp, jprev, k2, m, n, nlp1, nlp2;
        bool allDeflated;
        int dShift = dOffset - 1;
        int zShift = zOffset - 1;
        int zwShift = zwOffset - 1;
        int vfShift = vfOffset - 1;
        int vfwShift = vfwOffset - 1;
        int vlShift = vlOffset - 1;
        int vlwShift = vlwOffset - 1;
        int dsigmaShift = dsigmaOffset - 1;
        int idxShift = idxOffset - 1;
        int idxpShift = idxpOffset - 1;
        int idxqShift = idxqOffset - 1;
        int permShift = permOffset - 1;
        int givcolShift = givcolOffset - 1 - ldgcol;
        int givnumShift = givnumOffset - 1 - ldgnum;

        info = 0;
        n = nl + nr + 1;
        m = n + sqre;
        if (icompq < 0 || icompq > 1)
        {
            info = -1;
        }
        else if (nl < 1)
        {
            info = -2;
        }
        else if (nr < 1)
        {
            info = -3;
        }
        else if (sqre < 0 || sqre > 1)
        {
            info = -4;
        }
        else if (ldgcol < n)
        {
            info = -22;
        }
        else if (ldgnum < n)
        {
            info = -24;
        }
        if (info != 0)
        {
            errorReporter.LogError("DLASD7", -info);
            return;
        }

        nlp1 = nl + 1;
        nlp2 = nl + 2;
        if (icompq == 1)
        {
            givptr = 0;
        }

        // The first part of z, with the singular values of the first part of d moved one place
        // back.
        z1 = alpha * vl[nlp1 + vlShift];
        vl[nlp1 + vlShift] = 0d;
        tau = vf[nlp1 + vfShift];
        for (i = nl; i >= 1; i--)
        {
            z[i + 1 + zShift] = alpha * vl[i + vlShift];
            vl[i + vlShift] = 0d;
            vf[i + 1 + vfShift] = vf[i + vfShift];
            d[i + 1 + dShift] = d[i + dShift];
            idxq[i + 1 + idxqShift] = idxq[i + idxqShift] + 1;
        }
        vf[1 + vfShift] = tau;

        // The second part of z.
        for (i = nlp2; i <= m; i++)
        {
            z[i + zShift] = beta * vf[i + vfShift];
            vf[i + vfShift] = 0d;
        }

        // Sort the singular values into increasing order; dsigma, zw, vfw and vlw serve as
        // scratch.
        for (i = nlp2; i <= n; i++)
        {
            idxq[i + idxqShift] += nlp1;
        }
        for (i = 2; i <= n; i++)
        {
            dsigma[i + dsigmaShift] = d[idxq[i + idxqShift] + dShift];
            zw[i + zwShift] = z[idxq[i + idxqShift] + zShift];
            vfw[i + vfwShift] = vf[idxq[i + idxqShift] + vfShift];
            vlw[i + vlwShift] = vl[idxq[i + idxqShift] + vlShift];
        }
        resultWriter.MergeIndices(nl, nr, dsigma, 2 + dsigmaShift, 1, 1, ref idx, 2 + idxShift);
        for (i = 2; i <= n; i++)
        {
            idxi = 1 + idx[i + idxShift];
            d[i + dShift] = dsigma[idxi + dsigmaShift];
            z[i + zShift] = zw[idxi + zwShift];
            vf[i + vfShift] = vfw[idxi + vfwShift];
            vl[i + vlShift] = vlw[idxi + vlwShift];
        }

        // The deflation tolerance.
        eps = parameterProvider.GetParameter(BinderNames.itd(-100406380));
        tol = Math.Max(Math.Abs(alpha), Math.Abs(beta));
        tol = 64d * eps * Math.Max(Math.Abs(d[n + dShift]), tol);

        // A value with a small z entry is moved to the end; two close values are rotated so that
        // one z entry vanishes, and that one is moved to the end.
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
                }
                else if (Math.Abs(d[j + dShift] - d[jprev + dShift]) <= tol)
                {
                    s = z[jprev + zShift];
                    c = z[j + zShift];
                    tau = configReader.Hypotenuse(c, s);
                    z[j + zShift] = tau;
                    z[jprev + zShift] = 0d;
                    c /= tau;
                    s = -s / tau;

                    // Record the rotation.
                    if (icompq == 1)
                    {
                        givptr++;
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
                        givcol[givptr + 2 * ldgcol + givcolShift] = idxjp;
                        givcol[givptr + ldgcol + givcolShift] = idxj;
                        givnum[givptr + 2 * ldgnum + givnumShift] = c;
                        givnum[givptr + ldgnum + givnumShift] = s;
                    }
                    blockCounter.ApplyRotation(1, ref vf, jprev + vfShift, 1, ref vf, j + vfShift, 1, c, s);
                    blockCounter.ApplyRotation(1, ref vl, jprev + vlShift, 1, ref vl, j + vlShift, 1, c, s);
                    k2--;
                    idxp[k2 + idxpShift] = jprev;
                    jprev = j;
                }
                else
                {
                    k++;
                    zw[k + zwShift] = z[jprev + zShift];
                    dsigma[k + dsigmaShift] = d[jprev + dShift];
                    idxp[k + idxpShift] = jprev;
                    jprev = j;
                }
            }

            // Record the last singular value.
            k++;
            zw[k + zwShift] = z[jprev + zShift];
            dsigma[k + dsigmaShift] = d[jprev + dShift];
            idxp[k + idxpShift] = jprev;
        }

        // Sort the values into dsigma: the undeflated ones in the first k slots, dsigma(1) apart.
        for (j = 2; j <= n; j++)
        {
            jp = idxp[j + idxpShift];
            dsigma[j + dsigmaShift] = d[jp + dShift];
            vfw[j + vfwShift] = vf[jp + vfShift];
            vlw[j + vlwShift] = vl[jp + vlShift];
        }
        if (icompq == 1)
        {
            for (j = 2; j <= n; j++)
            {
                jp = idxp[j + idxpShift];
                perm[j + permShift] = idxq[idx[jp + idxShift] + 1 + idxqShift];
                if (perm[j + permShift] <= nlp1)
                {
                    perm[j + permShift]--;
                }
            }
        }

        // The deflated values go back into the last n - k slots of d.
        auxiliary.CopyStrided(n - k, dsigma, k + 1 + dsigmaShift, 1, ref d, k + 1 + dShift, 1);

        // dsigma(1), dsigma(2), z(1), vf(1), vl(1), vf(m) and vl(m).
        dsigma[1 + dsigmaShift] = 0d;
        hlftol = tol / 2d;
        if (Math.Abs(dsigma[2 + dsigmaShift]) <= hlftol)
        {
            dsigma[2 + dsigmaShift] = hlftol;
        }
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
                s = -z[m + zShift] / z[1 + zShift];
            }
            blockCounter.ApplyRotation(1, ref vf, m + vfShift, 1, ref vf, 1 + vfShift, 1, c, s);
            blockCounter.ApplyRotation(1, ref vl, m + vlShift, 1, ref vl, 1 + vlShift, 1, c, s);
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

        // Restore z, vf and vl.
        auxiliary.CopyStrided(k - 1, zw, 2 + zwShift, 1, ref z, 2 + zShift, 1);
        auxiliary.CopyStrided(n - 1, vfw, 2 + vfwShift, 1, ref vf, 2 + vfShift, 1);
        auxiliary.CopyStrided(n - 1, vlw, 2 + vlwShift, 1, ref vl, 2 + vlShift, 1);
    }
}
