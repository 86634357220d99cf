using System;
using devDept.Meshing;

/// <summary>
/// Deflation step of the divide and conquer eigensolver when the eigenvectors of the whole
/// tridiagonal matrix are wanted: merges the eigenvalues of two subproblems and deflates those
/// that the rank-one update leaves (nearly) unchanged.
/// </summary>
internal sealed class ScaleContext
{
    private PivotSelector pivotSelector;
    private ParameterProvider parameterProvider;
    private ConfigReader configReader;
    private AuxiliaryRoutines auxiliary;
    private MatrixMultiplier matrixMultiplier;
    private ResultWriter resultWriter;
    private BlockCounter blockCounter;
    private ParameterSet parameterSet;
    private ErrorReporter errorReporter;

    public ScaleContext(PivotSelector pivotSelector, ParameterProvider parameterProvider, ConfigReader configReader, AuxiliaryRoutines auxiliary, MatrixMultiplier matrixMultiplier, ResultWriter resultWriter, BlockCounter blockCounter, ParameterSet parameterSet, ErrorReporter errorReporter)
    {
        this.pivotSelector = pivotSelector;
        this.parameterProvider = parameterProvider;
        this.configReader = configReader;
        this.auxiliary = auxiliary;
        this.matrixMultiplier = matrixMultiplier;
        this.resultWriter = resultWriter;
        this.blockCounter = blockCounter;
        this.parameterSet = parameterSet;
        this.errorReporter = errorReporter;
    }

    public ScaleContext()
    {
        pivotSelector = new PivotSelector();
        parameterProvider = new ParameterProvider();
        configReader = new ConfigReader();
        auxiliary = new AuxiliaryRoutines();
        matrixMultiplier = new MatrixMultiplier(new ConnectivityMap());
        resultWriter = new ResultWriter();
        blockCounter = new BlockCounter();
        parameterSet = new ParameterSet();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Merges the eigenvalues d(1..n1) and d(n1+1..n) of two subproblems, sorted through indxq,
    /// for the rank-one update rho * z * z^T (z, the last row of the first eigenvector block and
    /// the first row of the second, holds two unit vectors). Values with a negligible z entry,
    /// and values close to a neighbour (the pair is rotated in q so that one z entry vanishes),
    /// are deflated. k receives the number left for the secular equation, dlamda and w their
    /// poles and z entries, q2 their eigenvectors packed by column type (first block only, both,
    /// second block only, deflated); the deflated values and vectors go to the back of d and q,
    /// and coltyp(1..4) receives the count of each type. rho is made |2 rho| for the unit z.
    /// A bad argument sets info to minus its position and is reported.
    /// </summary>
    public void MergeAndDeflate(ref int k, int n, int n1, ref double[] d, int dOffset, ref double[] q, int qOffset, int ldq, ref int[] indxq, int indxqOffset, ref double rho, ref double[] z, int zOffset, ref double[] dlamda, int dlamdaOffset, ref double[] w, int wOffset, ref double[] q2, int q2Offset, ref int[] indx, int indxOffset, ref int[] indxc, int indxcOffset, ref int[] indxp, int indxpOffset, ref int[] coltyp, int coltypOffset, ref int info)
    {
        int[] ctot = new int[4];
        int[] psm = new int[4];
        double c, eps, s, t, tau, tol;
        int ct, i, imax, iq1, iq2, j, jmax, js, k2, n1p1, n2, nj, pj;
        bool allDeflated;
        int dShift = dOffset - 1;
        int qShift = qOffset - 1 - ldq;
        int indxqShift = indxqOffset - 1;
        int zShift = zOffset - 1;
        int dlamdaShift = dlamdaOffset - 1;
        int wShift = wOffset - 1;
        int q2Shift = q2Offset - 1;
        int indxShift = indxOffset - 1;
        int indxcShift = indxcOffset - 1;
        int indxpShift = indxpOffset - 1;
        int coltypShift = coltypOffset - 1;

        info = 0;
        if (n < 0)
        {
            info = -2;
        }
        else if (ldq < Math.Max(1, n))
        {
            info = -6;
        }
        else if (Math.Min(1, n / 2) > n1 || n / 2 < n1)
        {
            info = -3;
        }
        if (info != 0)
        {
            errorReporter.LogError("DLAED2", -info);
            return;
        }

        if (n == 0)
        {
            return;
        }

        n2 = n - n1;
        n1p1 = n1 + 1;

        if (rho < 0d)
        {
            parameterSet.ScaleVector(n2, -1d, ref z, n1p1 + zShift, 1);
        }

        // z joins two unit vectors, so its norm is sqrt(2); normalise it and fold the factor
        // into rho.
        t = 1d / Math.Sqrt(2d);
        parameterSet.ScaleVector(n, t, ref z, zOffset, 1);
        rho = Math.Abs(2d * rho);

        // Sort the eigenvalues into increasing order.
        for (i = n1p1; i <= n; i++)
        {
            indxq[i + indxqShift] += n1;
        }
        for (i = 1; i <= n; i++)
        {
            dlamda[i + dlamdaShift] = d[indxq[i + indxqShift] + dShift];
        }
        resultWriter.MergeIndices(n1, n2, dlamda, dlamdaOffset, 1, 1, ref indxc, indxcOffset);
        for (i = 1; i <= n; i++)
        {
            indx[i + indxShift] = indxq[indxc[i + indxcShift] + indxqShift];
        }

        // The deflation tolerance.
        imax = pivotSelector.IndexOfMaxAbs(n, z, zOffset, 1);
        jmax = pivotSelector.IndexOfMaxAbs(n, d, dOffset, 1);
        eps = parameterProvider.GetParameter(BinderNames.itd(-100406380));
        tol = 8d * eps * Math.Max(Math.Abs(d[jmax + dShift]), Math.Abs(z[imax + zShift]));

        // A negligible update only reorders q to follow the sorted d.
        if (rho * Math.Abs(z[imax + zShift]) <= tol)
        {
            k = 0;
            iq2 = 1;
            for (j = 1; j <= n; j++)
            {
                i = indx[j + indxShift];
                auxiliary.CopyStrided(n, q, 1 + i * ldq + qShift, 1, ref q2, iq2 + q2Shift, 1);
                dlamda[j + dlamdaShift] = d[i + dShift];
                iq2 += n;
            }
            matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), n, n, q2, q2Offset, n, ref q, qOffset, ldq);
            auxiliary.CopyStrided(n, dlamda, dlamdaOffset, 1, ref d, dOffset, 1);
            return;
        }

        // Columns of the first block are type 1, of the second type 3; a rotation mixing the two
        // makes type 2, and deflated columns are type 4.
        for (i = 1; i <= n1; i++)
        {
            coltyp[i + coltypShift] = 1;
        }
        for (i = n1p1; i <= n; i++)
        {
            coltyp[i + coltypShift] = 3;
        }

        k = 0;
        k2 = n + 1;
        pj = 0;
        allDeflated = true;
        for (j = 1; j <= n; j++)
        {
            nj = indx[j + indxShift];
            if (rho * Math.Abs(z[nj + zShift]) <= tol)
            {
                // Deflation by a small z entry.
                k2--;
                coltyp[nj + coltypShift] = 4;
                indxp[k2 + indxpShift] = nj;
            }
            else
            {
                pj = nj;
                allDeflated = false;
                break;
            }
        }

        // The test on the largest z entry above keeps at least one value undeflated.
        if (!allDeflated)
        {
            for (j++; j <= n; j++)
            {
                nj = indx[j + indxShift];
                if (rho * Math.Abs(z[nj + zShift]) <= tol)
                {
                    k2--;
                    coltyp[nj + coltypShift] = 4;
                    indxp[k2 + indxpShift] = nj;
                    continue;
                }

                // Are the two eigenvalues close enough to deflate?
                s = z[pj + zShift];
                c = z[nj + zShift];
                tau = configReader.Hypotenuse(c, s);
                t = d[nj + dShift] - d[pj + dShift];
                c /= tau;
                s = -s / tau;
                if (Math.Abs(t * c * s) <= tol)
                {
                    z[nj + zShift] = tau;
                    z[pj + zShift] = 0d;
                    if (coltyp[nj + coltypShift] != coltyp[pj + coltypShift])
                    {
                        coltyp[nj + coltypShift] = 2;
                    }
                    coltyp[pj + coltypShift] = 4;
                    blockCounter.ApplyRotation(n, ref q, 1 + pj * ldq + qShift, 1, ref q, 1 + nj * ldq + qShift, 1, c, s);
                    t = d[pj + dShift] * c * c + d[nj + dShift] * s * s;
                    d[nj + dShift] = d[pj + dShift] * s * s + d[nj + dShift] * c * c;
                    d[pj + dShift] = t;
                    k2--;
                    InsertDeflated(pj, k2, n, d, dShift, ref indxp, indxpShift);
                    pj = nj;
                }
                else
                {
                    k++;
                    dlamda[k + dlamdaShift] = d[pj + dShift];
                    w[k + wShift] = z[pj + zShift];
                    indxp[k + indxpShift] = pj;
                    pj = nj;
                }
            }

            // Record the last eigenvalue.
            k++;
            dlamda[k + dlamdaShift] = d[pj + dShift];
            w[k + wShift] = z[pj + zShift];
            indxp[k + indxpShift] = pj;
        }

        // Count the columns of each type and form the permutation that groups the four types.
        for (j = 1; j <= n; j++)
        {
            ct = coltyp[j + coltypShift];
            ctot[ct - 1]++;
        }
        psm[0] = 1;
        psm[1] = 1 + ctot[0];
        psm[2] = psm[1] + ctot[1];
        psm[3] = psm[2] + ctot[2];
        k = n - ctot[3];
        for (j = 1; j <= n; j++)
        {
            js = indxp[j + indxpShift];
            ct = coltyp[js + coltypShift];
            indx[psm[ct - 1] + indxShift] = js;
            indxc[psm[ct - 1] + indxcShift] = j;
            psm[ct - 1]++;
        }

        // Pack the eigenvectors into q2 by type: the undeflated first, holding only the rows of
        // their blocks, the deflated ones last and whole; z keeps the matching eigenvalues.
        i = 1;
        iq1 = 1;
        iq2 = 1 + (ctot[0] + ctot[1]) * n1;
        for (j = 1; j <= ctot[0]; j++)
        {
            js = indx[i + indxShift];
            auxiliary.CopyStrided(n1, q, 1 + js * ldq + qShift, 1, ref q2, iq1 + q2Shift, 1);
            z[i + zShift] = d[js + dShift];
            i++;
            iq1 += n1;
        }
        for (j = 1; j <= ctot[1]; j++)
        {
            js = indx[i + indxShift];
            auxiliary.CopyStrided(n1, q, 1 + js * ldq + qShift, 1, ref q2, iq1 + q2Shift, 1);
            auxiliary.CopyStrided(n2, q, n1 + 1 + js * ldq + qShift, 1, ref q2, iq2 + q2Shift, 1);
            z[i + zShift] = d[js + dShift];
            i++;
            iq1 += n1;
            iq2 += n2;
        }
        for (j = 1; j <= ctot[2]; j++)
        {
            js = indx[i + indxShift];
            auxiliary.CopyStrided(n2, q, n1 + 1 + js * ldq + qShift, 1, ref q2, iq2 + q2Shift, 1);
            z[i + zShift] = d[js + dShift];
            i++;
            iq2 += n2;
        }
        iq1 = iq2;
        for (j = 1; j <= ctot[3]; j++)
        {
            js = indx[i + indxShift];
            auxiliary.CopyStrided(n, q, 1 + js * ldq + qShift, 1, ref q2, iq2 + q2Shift, 1);
            iq2 += n;
            z[i + zShift] = d[js + dShift];
            i++;
        }

        // The deflated values and vectors go back into the last n - k slots of d and q.
        if (k < n)
        {
            matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), n, ctot[3], q2, iq1 + q2Shift, n, ref q, 1 + (k + 1) * ldq + qShift, ldq);
            auxiliary.CopyStrided(n - k, z, k + 1 + zShift, 1, ref d, k + 1 + dShift, 1);
        }

        // coltyp(1..4) passes the counts on.
        for (j = 1; j <= 4; j++)
        {
            coltyp[j + coltypShift] = ctot[j - 1];
        }
    }

    // Puts the deflated index pj into the deflated list from slot k2 on, which is kept in
    // decreasing order of d.
    private static void InsertDeflated(int pj, int k2, int n, double[] d, int dShift, ref int[] indxp, int indxpShift)
    {
        int i = 1;
        while (k2 + i <= n && d[pj + dShift] < d[indxp[k2 + i + indxpShift] + dShift])
        {
            indxp[k2 + i - 1 + indxpShift] = indxp[k2 + i + indxpShift];
            indxp[k2 + i + indxpShift] = pj;
            i++;
        }
        indxp[k2 + i - 1 + indxpShift] = pj;
    }
}
