/*
 * Moves the right-hand sides of a least squares solve through one merge level of a bidiagonal SVD,
 * either forward (icompq 0) or backward (icompq 1). Each direction copies rows between b and bx,
 * so each block combination reads one array and writes the other. The work vector holds one column
 * of coefficients at a time and is rebuilt for each j. The default constructor wires up its own
 * collaborators; the other constructor stores the ones it is given.
 */
using System;
using devDept.Meshing;

/// <summary>
/// Applies the factors of one merge step of the bidiagonal divide and conquer SVD, in factored
/// form, to a set of right-hand sides: the back-transformation step of the least squares solver.
/// </summary>
internal sealed class PassRunner
{
    private AuxiliaryRoutines auxiliary;
    private HessenbergKernel hessenbergKernel;
    private MatrixMultiplier matrixMultiplier;
    private Scaler scaler;
    private BlockCounter blockCounter;
    private ParameterSet parameterSet;
    private ErrorReporter errorReporter;
    private Context context;
    private Clock clock;

    /// <summary>
    /// Stores the collaborators exactly as passed; nothing here creates or checks them.
    /// </summary>
    public PassRunner(AuxiliaryRoutines auxiliary, HessenbergKernel hessenbergKernel, MatrixMultiplier matrixMultiplier, Scaler scaler, BlockCounter blockCounter, ParameterSet parameterSet, ErrorReporter errorReporter, Context context, Clock clock)
    {
        this.auxiliary = auxiliary;
        this.hessenbergKernel = hessenbergKernel;
        this.matrixMultiplier = matrixMultiplier;
        this.scaler = scaler;
        this.blockCounter = blockCounter;
        this.parameterSet = parameterSet;
        this.errorReporter = errorReporter;
        this.context = context;
        this.clock = clock;
    }

    public PassRunner()
    {
        // The map and the reporter are shared by the kernel, multiplier and scaler, so those
        // helpers and ApplySingularVectors report errors to the same ErrorReporter.
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        auxiliary = new AuxiliaryRoutines();
        hessenbergKernel = new HessenbergKernel(map, reporter);
        matrixMultiplier = new MatrixMultiplier(map);
        scaler = new Scaler(map, new ParameterProvider(), reporter);
        blockCounter = new BlockCounter();
        parameterSet = new ParameterSet();
        errorReporter = reporter;
        context = new Context();
        clock = new Clock();
    }

    /// <summary>
    /// With icompq 0 applies the left singular vector factors of the merge of nl and nr rows
    /// (n = nl + nr + 1, m = n + sqre) to the nrhs columns of b, through bx: the recorded
    /// rotations (givptr of them, rows in givcol, cosine/sine in givnum), the permutation perm,
    /// then the inverse of the left singular vector matrix, given by k, poles, difl, difr and z.
    /// With icompq 1 applies the right singular vector factors in reverse order, from b into
    /// bx and back into b, including the rotation c, s of the extra column when sqre is 1. work
    /// needs k entries. A bad argument sets info to minus its position and is reported.
    /// </summary>
    public void ApplySingularVectors(int icompq, int nl, int nr, int sqre, int nrhs, ref double[] b, int bOffset, int ldb, ref double[] bx, int bxOffset, int ldbx, int[] perm, int permOffset, int givptr, int[] givcol, int givcolOffset, int ldgcol, double[] givnum, int givnumOffset, int ldgnum, double[] poles, int polesOffset, double[] difl, int diflOffset, double[] difr, int difrOffset, double[] z, int zOffset, int k, double c, double s, ref double[] work, int workOffset, ref int info)
    {
        double diflj, difrj = 0d, dj, dsigj, dsigjp = 0d, temp;
        int i, j, m, n, nlp1;
        // Each shift turns 1-based (row, column) indices into a flat index: (i, j) of b is at i +
        // j*ldb + bShift = bOffset + (i-1) + (j-1)*ldb, so (1, 1) lands on bOffset.
        int bShift = bOffset - 1 - ldb;
        int bxShift = bxOffset - 1 - ldbx;
        int permShift = permOffset - 1;
        int givcolShift = givcolOffset - 1 - ldgcol;
        int givnumShift = givnumOffset - 1 - ldgnum;
        // poles and difr are laid out with ldgnum as their leading dimension, the same as givnum,
        // so column c of poles starts at 1 + c*ldgnum + polesShift.
        int polesShift = polesOffset - 1 - ldgnum;
        int diflShift = diflOffset - 1;
        int difrShift = difrOffset - 1 - ldgnum;
        int zShift = zOffset - 1;
        int workShift = workOffset - 1;

        // The checks stop at the first failure; for example, ldb below n gives -7 even when later
        // arguments are also bad.
        info = 0;
        n = nl + nr + 1;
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
        else if (nrhs < 1)
        {
            info = -5;
        }
        else if (ldb < n)
        {
            info = -7;
        }
        else if (ldbx < n)
        {
            info = -9;
        }
        else if (givptr < 0)
        {
            info = -11;
        }
        else if (ldgcol < n)
        {
            info = -13;
        }
        else if (ldgnum < n)
        {
            info = -15;
        }
        else if (k < 1)
        {
            info = -20;
        }
        if (info != 0)
        {
            // LogError receives the positive position, and nothing in b or bx has been touched
            // yet.
            errorReporter.LogError("DLALS0", -info);
            return;
        }

        // m adds the extra column when sqre is 1; for example, nl 2, nr 3, sqre 1 gives n 6 and m
        // 7.
        m = n + sqre;
        nlp1 = nl + 1;

        if (icompq == 0)
        {
            // Apply back the rotations, from the left.
            for (i = 1; i <= givptr; i++)
            {
                // Rotation i mixes rows givcol(i,2) and givcol(i,1) of b across all nrhs columns,
                // with givnum(i,2) and givnum(i,1) as its cosine and sine.
                blockCounter.ApplyRotation(nrhs, ref b, givcol[i + 2 * ldgcol + givcolShift] + ldb + bShift, ldb, ref b, givcol[i + ldgcol + givcolShift] + ldb + bShift, ldb, givnum[i + 2 * ldgnum + givnumShift], givnum[i + ldgnum + givnumShift]);
            }

            // Permute the rows of b into bx.
            auxiliary.CopyStrided(nrhs, b, nlp1 + ldb + bShift, ldb, ref bx, 1 + ldbx + bxShift, ldbx);
            // Row nlp1 of b goes to row 1 of bx, and row i of bx takes row perm(i) of b; perm(1)
            // is never read.
            for (i = 2; i <= n; i++)
            {
                auxiliary.CopyStrided(nrhs, b, perm[i + permShift] + ldb + bShift, ldb, ref bx, i + ldbx + bxShift, ldbx);
            }

            // Apply the inverse of the left singular vector matrix to bx.
            if (k == 1)
            {
                // With one undeflated value, row 1 of bx becomes row 1 of b, and its sign is
                // flipped when z(1) is negative.
                auxiliary.CopyStrided(nrhs, bx, bxOffset, ldbx, ref b, bOffset, ldb);
                if (z[1 + zShift] < 0d)
                {
                    parameterSet.ScaleVector(nrhs, -1d, ref b, bOffset, ldb);
                }
            }
            else
            {
                // Each pass builds in work the k coefficients for row j of b and combines the
                // first k rows of bx with them. Only bx is read, so rows of b written for earlier
                // j do not disturb later passes.
                for (j = 1; j <= k; j++)
                {
                    diflj = difl[j + diflShift];
                    dj = poles[j + ldgnum + polesShift];
                    // dsigj holds the negated second column of poles, so the sums passed to
                    // context.Add pair pole i with minus pole j.
                    dsigj = -poles[j + 2 * ldgnum + polesShift];
                    if (j < k)
                    {
                        // The next pole and difr value exist only for j below k; for j = k, difrj
                        // and dsigjp keep their values from the previous pass.
                        difrj = -difr[j + ldgnum + difrShift];
                        dsigjp = -poles[j + 1 + 2 * ldgnum + polesShift];
                    }
                    // A zero z entry or a zero pole gives a zero coefficient, and no division is
                    // performed for it.
                    if (z[j + zShift] == 0d || poles[j + 2 * ldgnum + polesShift] == 0d)
                    {
                        work[j + workShift] = 0d;
                    }
                    else
                    {
                        work[j + workShift] = -poles[j + 2 * ldgnum + polesShift] * z[j + zShift] / diflj / (poles[j + 2 * ldgnum + polesShift] + dj);
                    }
                    for (i = 1; i <= j - 1; i++)
                    {
                        if (z[i + zShift] == 0d || poles[i + 2 * ldgnum + polesShift] == 0d)
                        {
                            work[i + workShift] = 0d;
                        }
                        else
                        {
                            work[i + workShift] = poles[i + 2 * ldgnum + polesShift] * z[i + zShift] / (context.Add(poles[i + 2 * ldgnum + polesShift], dsigj) - diflj) / (poles[i + 2 * ldgnum + polesShift] + dj);
                        }
                    }
                    for (i = j + 1; i <= k; i++)
                    {
                        if (z[i + zShift] == 0d || poles[i + 2 * ldgnum + polesShift] == 0d)
                        {
                            work[i + workShift] = 0d;
                        }
                        else
                        {
                            work[i + workShift] = poles[i + 2 * ldgnum + polesShift] * z[i + zShift] / (context.Add(poles[i + 2 * ldgnum + polesShift], dsigjp) + difrj) / (poles[i + 2 * ldgnum + polesShift] + dj);
                        }
                    }
                    // work(1) is forced to -1 after the loops, replacing whatever was computed for
                    // it, and the norm is taken only after that.
                    work[1 + workShift] = -1d;
                    temp = clock.EuclideanNorm(k, work, workOffset, 1);
                    // Writes row j of b with stride ldb, and beta 0 means its old contents are not
                    // used.
                    hessenbergKernel.dms(BinderNames.itd(-100406757), k, nrhs, 1d, bx, bxOffset, ldbx, work, workOffset, 1, 0d, ref b, j + ldb + bShift, ldb);
                    // Row j is rescaled with temp, the norm of the final work vector, as the from
                    // value and 1 as the to value.
                    scaler.ScaleMatrix(BinderNames.itd(-100406430), 0, 0, temp, 1d, 1, nrhs, ref b, j + ldb + bShift, ldb, ref info);
                }
            }

            // The deflated rows of bx go to b as they are.
            if (k < Math.Max(m, n))
            {
                // Rows k+1 to n are deflated, so they are copied across unchanged; with k equal to
                // n, nothing is copied.
                matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), n - k, nrhs, bx, k + 1 + ldbx + bxShift, ldbx, ref b, k + 1 + ldb + bShift, ldb);
            }
        }
        else
        {
            // Apply back the new right singular vector matrix to b.
            if (k == 1)
            {
                // The inverse direction with one value only moves row 1 of b into bx.
                auxiliary.CopyStrided(nrhs, b, bOffset, ldb, ref bx, bxOffset, ldbx);
            }
            else
            {
                // Reads the first k rows of b and writes row j of bx, so the source rows stay
                // intact across all j.
                for (j = 1; j <= k; j++)
                {
                    dsigj = poles[j + 2 * ldgnum + polesShift];
                    if (z[j + zShift] == 0d)
                    {
                        work[j + workShift] = 0d;
                    }
                    else
                    {
                        work[j + workShift] = -z[j + zShift] / difl[j + diflShift] / (dsigj + poles[j + ldgnum + polesShift]) / difr[j + 2 * ldgnum + difrShift];
                    }
                    for (i = 1; i <= j - 1; i++)
                    {
                        // These two loops test z(j), not z(i), so a zero z(j) zeroes every
                        // coefficient of this pass.
                        if (z[j + zShift] == 0d)
                        {
                            work[i + workShift] = 0d;
                        }
                        else
                        {
                            work[i + workShift] = z[j + zShift] / (context.Add(dsigj, -poles[i + 1 + 2 * ldgnum + polesShift]) - difr[i + ldgnum + difrShift]) / (dsigj + poles[i + ldgnum + polesShift]) / difr[i + 2 * ldgnum + difrShift];
                        }
                    }
                    for (i = j + 1; i <= k; i++)
                    {
                        if (z[j + zShift] == 0d)
                        {
                            work[i + workShift] = 0d;
                        }
                        else
                        {
                            work[i + workShift] = z[j + zShift] / (context.Add(dsigj, -poles[i + 2 * ldgnum + polesShift]) - difl[i + diflShift]) / (dsigj + poles[i + ldgnum + polesShift]) / difr[i + 2 * ldgnum + difrShift];
                        }
                    }
                    hessenbergKernel.dms(BinderNames.itd(-100406757), k, nrhs, 1d, b, bOffset, ldb, work, workOffset, 1, 0d, ref bx, j + ldbx + bxShift, ldbx);
                }
            }

            // With sqre 1, apply back the rotation of the right null space.
            if (sqre == 1)
            {
                // Row m of b is brought into bx first, and then the extra column's rotation mixes
                // rows 1 and m of bx.
                auxiliary.CopyStrided(nrhs, b, m + ldb + bShift, ldb, ref bx, m + ldbx + bxShift, ldbx);
                blockCounter.ApplyRotation(nrhs, ref bx, 1 + ldbx + bxShift, ldbx, ref bx, m + ldbx + bxShift, ldbx, c, s);
            }
            if (k < Math.Max(m, n))
            {
                matrixMultiplier.CopyMatrix(BinderNames.itd(-100406414), n - k, nrhs, b, k + 1 + ldb + bShift, ldb, ref bx, k + 1 + ldbx + bxShift, ldbx);
            }

            // Permute the rows back into b.
            auxiliary.CopyStrided(nrhs, bx, 1 + ldbx + bxShift, ldbx, ref b, nlp1 + ldb + bShift, ldb);
            if (sqre == 1)
            {
                // Row m is outside the permutation, so with sqre 1 it is copied back separately.
                auxiliary.CopyStrided(nrhs, bx, m + ldbx + bxShift, ldbx, ref b, m + ldb + bShift, ldb);
            }
            for (i = 2; i <= n; i++)
            {
                auxiliary.CopyStrided(nrhs, bx, i + ldbx + bxShift, ldbx, ref b, perm[i + permShift] + ldb + bShift, ldb);
            }

            // Apply back the rotations in reverse order.
            for (i = givptr; i >= 1; i--)
            {
                // Rotations run from givptr down to 1 with the sine negated, which undoes the
                // forward sweep in the icompq 0 branch.
                blockCounter.ApplyRotation(nrhs, ref b, givcol[i + 2 * ldgcol + givcolShift] + ldb + bShift, ldb, ref b, givcol[i + ldgcol + givcolShift] + ldb + bShift, ldb, givnum[i + 2 * ldgnum + givnumShift], -givnum[i + ldgnum + givnumShift]);
            }
        }
    }
}
