using System;
using devDept.Meshing;

/// <summary>
/// Deflation step of the divide and conquer eigensolver when only the eigenvectors of a dense
/// problem are updated (or none): merges the eigenvalues of two subproblems, deflates, and
/// records the permutation and rotations it applied so that they can be replayed later.
/// </summary>
internal sealed class PivotSelector2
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

    public PivotSelector2(PivotSelector pivotSelector, ParameterProvider parameterProvider, ConfigReader configReader, AuxiliaryRoutines auxiliary, MatrixMultiplier matrixMultiplier, ResultWriter resultWriter, BlockCounter blockCounter, ParameterSet parameterSet, ErrorReporter errorReporter)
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

    public PivotSelector2()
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
    /// Merges the eigenvalues d(1..cutpnt) and d(cutpnt+1..n) (sorted through indxq) for the
    /// rank-one update rho * z * z^T and deflates as the eigenvector-keeping variant does. k
    /// receives the number of values left, dlamda and w their poles and z entries. perm receives
    /// the permutation applied, givptr the number of rotations and givcol/givnum (two rows each)
    /// their column pairs and cosine/sine. With icompq 1 the qsiz rows of q are rotated and
    /// permuted too, through q2; with icompq 0 q is not touched. rho is made |2 rho|. A bad
    /// argument sets info to minus its position and is reported.
    /// </summary>
    public void MergeAndDeflate(int icompq, ref int k, int n, int qsiz, ref double[] d, int dOffset, ref double[] q, int qOffset, int ldq, ref int[] indxq, int indxqOffset, ref double rho, int cutpnt, ref double[] z, int zOffset, ref double[] dlamda, int dlamdaOffset, ref double[] q2, int q2Offset, int ldq2, ref double[] w, int wOffset, ref int[] perm, int permOffset, ref int givptr, ref int[] givcol, int givcolOffset, ref double[] givnum, int givnumOffset, ref int[] indxp, int indxpOffset, ref int[] indx, int indxOffset, ref int info)
    {
        double c, eps, s, t, tau, tol;
        int i, imax, j, jlam, jmax, jp, k2, n1, n1p1, n2;
        bool allDeflated;
        int dShift = dOffset - 1;
        int qShift = qOffset - 1 - ldq;
        int indxqShift = indxqOffset - 1;
        int zShift = zOffset - 1;
        int dlamdaShift = dlamdaOffset - 1;
        int q2Shift = q2Offset - 1 - ldq2;
        int wShift = wOffset - 1;
        int permShift = permOffset - 1;
        // Rotation p has its two entries at (1, p) and (2, p) of two-row arrays.
        int givcolShift = givcolOffset - 3;
        int givnumShift = givnumOffset - 3;
        int indxpShift = indxpOffset - 1;
        int indxShift = indxOffset - 1;

        info = 0;
        if (icompq < 0 || icompq > 1)
        {
            info = -1;
        }
        else if (n < 0)
        {
            info = -3;
        }
        else if (icompq == 1 && qsiz < n)
        {
            info = -4;
        }
        else if (ldq < Math.Max(1, n))
        {
            info = -7;
        }
        else if (cutpnt < Math.Min(1, n) || cutpnt > n)
        {
            info = -10;
        }
        else if (ldq2 < Math.Max(1, n))
        {
            info = -14;
        }
        if (info != 0)
        {
            errorReporter.LogError("DLAED8", -info);
            return;
        }

        // givptr is set before the quick return, since the caller reads it in every case.
        givptr = 0;
        if (n == 0)
        {
            return;
        }

        n1 = cutpnt;
        n2 = n - n1;
        n1p1 = n1 + 1;

        if (rho < 0d)
        {
            parameterSet.ScaleVector(n2, -1d, ref z, n1p1 + zShift, 1);
        }

        // Normalise z (two unit vectors joined) and fold the factor into rho.
        t = 1d / Math.Sqrt(2d);
        for (j = 1; j <= n; j++)
        {
            indx[j + indxShift] = j;
        }
        parameterSet.ScaleVector(n, t, ref z, zOffset, 1);
        rho = Math.Abs(2d * rho);

        // Sort the eigenvalues into increasing order.
        for (i = cutpnt + 1; i <= n; i++)
        {
            indxq[i + indxqShift] += cutpnt;
        }
        for (i = 1; i <= n; i++)
        {
            dlamda[i + dlamdaShift] = d[indxq[i + indxqShift] + dShift];
            w[i + wShift] = z[indxq[i + indxqShift] + zShift];
        }
        resultWriter.MergeIndices(n1, n2, dlamda, dlamdaOffset, 1, 1, ref indx, indxOffset);
        for (i = 1; i <= n; i++)
        {
            d[i + dShift] = dlamda[indx[i + indxShift] + dlamdaShift];
            z[i + zShift] = w[indx[i + indxShift] + wShift];
        }

        // The deflation tolerance.
        imax = pivotSelector.IndexOfMaxAbs(n, z, zOffset, 1);
        jmax = pivotSelector.IndexOfMaxAbs(n, d, dOffset, 1);
        eps = parameterProvider.GetParameter(BinderNames.itd(-100406380));
        tol = 8d * eps * Math.Abs(d[jmax + dShift]);

        // A negligible update only reorders q to follow the sorted d.
        if (rho * Math.Abs(z[imax + zShift]) <= tol)
        {
            k = 0;
            if (icompq == 0)
            {
                for (j = 1; j <= n; j++)
                {
                    perm[j + permShift] = indxq[indx[j + indxShift] + indxqShift];
                }
            }
            else
            {
                for (j = 1; j <= n; j++)
                {
                    perm[j + permShift] = indxq[indx[j + indxShift] + indxqShift];
                    auxiliary.CopyStrided(qsiz, q, 1 + perm[j + permShift] * ldq + qShift, 1, ref q2, 1 + j * ldq2 + q2Shift, 1);
                }
                matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), qsiz, n, q2, 1 + ldq2 + q2Shift, ldq2, ref q, 1 + ldq + qShift, ldq);
            }
            return;
        }

        // A value with a small z entry is deflated; two close values are rotated so that one z
        // entry vanishes, and the rotation is recorded.
        k = 0;
        k2 = n + 1;
        jlam = 0;
        allDeflated = true;
        for (j = 1; j <= n; j++)
        {
            if (rho * Math.Abs(z[j + zShift]) <= tol)
            {
                k2--;
                indxp[k2 + indxpShift] = j;
            }
            else
            {
                jlam = j;
                allDeflated = false;
                break;
            }
        }

        // The test on the largest z entry above keeps at least one value undeflated.
        if (!allDeflated)
        {
            for (j = jlam + 1; j <= n; j++)
            {
                if (rho * Math.Abs(z[j + zShift]) <= tol)
                {
                    k2--;
                    indxp[k2 + indxpShift] = j;
                    continue;
                }

                s = z[jlam + zShift];
                c = z[j + zShift];
                tau = configReader.Hypotenuse(c, s);
                t = d[j + dShift] - d[jlam + dShift];
                c /= tau;
                s = -s / tau;
                if (Math.Abs(t * c * s) <= tol)
                {
                    z[j + zShift] = tau;
                    z[jlam + zShift] = 0d;

                    givptr++;
                    givcol[1 + givptr * 2 + givcolShift] = indxq[indx[jlam + indxShift] + indxqShift];
                    givcol[2 + givptr * 2 + givcolShift] = indxq[indx[j + indxShift] + indxqShift];
                    givnum[1 + givptr * 2 + givnumShift] = c;
                    givnum[2 + givptr * 2 + givnumShift] = s;
                    if (icompq == 1)
                    {
                        blockCounter.ApplyRotation(qsiz, ref q, 1 + indxq[indx[jlam + indxShift] + indxqShift] * ldq + qShift, 1, ref q, 1 + indxq[indx[j + indxShift] + indxqShift] * ldq + qShift, 1, c, s);
                    }
                    t = d[jlam + dShift] * c * c + d[j + dShift] * s * s;
                    d[j + dShift] = d[jlam + dShift] * s * s + d[j + dShift] * c * c;
                    d[jlam + dShift] = t;
                    k2--;
                    i = 1;
                    while (k2 + i <= n && d[jlam + dShift] < d[indxp[k2 + i + indxpShift] + dShift])
                    {
                        indxp[k2 + i - 1 + indxpShift] = indxp[k2 + i + indxpShift];
                        indxp[k2 + i + indxpShift] = jlam;
                        i++;
                    }
                    indxp[k2 + i - 1 + indxpShift] = jlam;
                    jlam = j;
                }
                else
                {
                    k++;
                    w[k + wShift] = z[jlam + zShift];
                    dlamda[k + dlamdaShift] = d[jlam + dShift];
                    indxp[k + indxpShift] = jlam;
                    jlam = j;
                }
            }

            // Record the last eigenvalue.
            k++;
            w[k + wShift] = z[jlam + zShift];
            dlamda[k + dlamdaShift] = d[jlam + dShift];
            indxp[k + indxpShift] = jlam;
        }

        // Sort the values (and with icompq 1 the vectors, into q2): the k undeflated first, the
        // deflated ones in the last n - k slots.
        for (j = 1; j <= n; j++)
        {
            jp = indxp[j + indxpShift];
            dlamda[j + dlamdaShift] = d[jp + dShift];
            perm[j + permShift] = indxq[indx[jp + indxShift] + indxqShift];
            if (icompq == 1)
            {
                auxiliary.CopyStrided(qsiz, q, 1 + perm[j + permShift] * ldq + qShift, 1, ref q2, 1 + j * ldq2 + q2Shift, 1);
            }
        }

        // The deflated values and vectors go back into the last n - k slots of d and q.
        if (k < n)
        {
            auxiliary.CopyStrided(n - k, dlamda, k + 1 + dlamdaShift, 1, ref d, k + 1 + dShift, 1);
            if (icompq == 1)
            {
                matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), qsiz, n - k, q2, 1 + (k + 1) * ldq2 + q2Shift, ldq2, ref q, 1 + (k + 1) * ldq + qShift, ldq);
            }
        }
    }
}
