/*
 * The swap of two 1 by 1 blocks is done by a single plane rotation. Any swap involving a 2 by 2
 * block goes through a scratch copy of the diagonal block in d. A Sylvester equation for the
 * coupling block T12 is solved there, and one or two Householder reflectors are built from its
 * solution. These reflectors are tried on d, and only if the swapped copy stays within a threshold
 * are they applied to t and q. The below-diagonal entries are then set to zero. Finally, each 2 by
 * 2 block that was moved is put back into standard form by a further rotation.
 */
using System;
using devDept.Meshing;

/// <summary>
/// Swaps two adjacent diagonal blocks of order 1 or 2 of a matrix in real Schur form by an
/// orthogonal similarity transformation.
/// </summary>
internal sealed class BlockSwapper
{
    /// <summary>
    /// Leading dimension of d, which holds at most two 2 by 2 blocks, so order 4.
    /// </summary>
    private const int Ldd = 4;
    /// <summary>
    /// Leading dimension of x, the at most 2 by 2 solution of the Sylvester equation.
    /// </summary>
    private const int Ldx = 2;

    private ParameterProvider parameterProvider;
    private MatrixNormCalculator matrixNorm;
    private MatrixMultiplier matrixMultiplier;
    private RotationKernel rotationKernel;
    private ReflectorApplier reflectorApplier;
    private SmallReflectorApplier smallReflectorApplier;
    private RotationGenerator rotationGenerator;
    private SylvesterSolver sylvesterSolver;
    private BlockCounter blockCounter;

    /// <summary>
    /// Takes every helper from the caller, so one set of helpers can be shared across several
    /// swappers.
    /// </summary>
    public BlockSwapper(ParameterProvider parameterProvider, MatrixNormCalculator matrixNorm, MatrixMultiplier matrixMultiplier, RotationKernel rotationKernel, ReflectorApplier reflectorApplier, SmallReflectorApplier smallReflectorApplier, RotationGenerator rotationGenerator, SylvesterSolver sylvesterSolver, BlockCounter blockCounter)
    {
        this.parameterProvider = parameterProvider;
        this.matrixNorm = matrixNorm;
        this.matrixMultiplier = matrixMultiplier;
        this.rotationKernel = rotationKernel;
        this.reflectorApplier = reflectorApplier;
        this.smallReflectorApplier = smallReflectorApplier;
        this.rotationGenerator = rotationGenerator;
        this.sylvesterSolver = sylvesterSolver;
        this.blockCounter = blockCounter;
    }

    /// <summary>
    /// Builds its own helpers: one ConnectivityMap is shared by the norm, copy and small-reflector
    /// helpers, and one ParameterProvider by the rotation, reflector and Sylvester helpers.
    /// </summary>
    public BlockSwapper()
    {
        ConnectivityMap map = new ConnectivityMap();
        ParameterProvider provider = new ParameterProvider();
        ConfigReader configReader = new ConfigReader();
        HessenbergKernel hessenbergKernel = new HessenbergKernel(map, new ErrorReporter());
        parameterProvider = provider;
        matrixNorm = new MatrixNormCalculator(new Norm2Accumulator(), map);
        matrixMultiplier = new MatrixMultiplier(map);
        rotationKernel = new RotationKernel(provider, configReader);
        reflectorApplier = new ReflectorApplier(provider, configReader, new Clock(), new ParameterSet());
        smallReflectorApplier = new SmallReflectorApplier(map, hessenbergKernel, new PatchIndex(new ErrorReporter()));
        rotationGenerator = new RotationGenerator(provider);
        sylvesterSolver = new SylvesterSolver(new PivotSelector(), provider, new AuxiliaryRoutines(), new IntSequencer());
        blockCounter = new BlockCounter();
    }

    /// <summary>
    /// Swaps the adjacent diagonal blocks T11 (order n1, starting at row j1) and T22 (order n2)
    /// of the order n upper quasi-triangular matrix t, each of order 1 or 2, by an orthogonal
    /// similarity; with wantQ the transformation is accumulated into the columns of q. A swap
    /// involving a 2 by 2 block is tried on a copy first and rejected, with info 1 and t left as
    /// it was, if it would change the eigenvalues too much. work needs n entries.
    /// </summary>
    public void SwapBlocks(bool wantQ, int n, ref double[] t, int tOffset, int ldt, ref double[] q, int qOffset, int ldq, int j1, int n1, int n2, ref double[] work, int workOffset, ref int info)
    {
        // Scratch copy of the diagonal block of order n1 + n2; only this copy is changed before
        // the swap is accepted.
        double[] d = new double[Ldd * 4];
        // Householder vectors of length 3: u for a 1/2 or 2/1 swap, u1 and u2 for a 2/2 swap.
        double[] u = new double[3];
        double[] u1 = new double[3];
        double[] u2 = new double[3];
        double[] x = new double[Ldx * 2];
        int j2, j3, j4, nd;
        double cs, dnorm, eps, scale, smlnum, sn, t11, t22, t33, tau, tau1, tau2, temp, thresh, wi1, wi2, wr1, wr2, xnorm;
        int ierr = 0;
        // With 1-based i and j, t(i, j) sits at t[i + j*ldt + tShift]; for tOffset 0 and ldt 5,
        // t(1, 1) maps to 1 + 5 - 6 = 0.
        int tShift = tOffset - 1 - ldt;
        int qShift = qOffset - 1 - ldq;
        // d(i, j) sits at d[i + Ldd*j + dShift], x(i, j) at x[i + Ldx*j + xShift].
        const int dShift = -1 - Ldd;
        const int xShift = -1 - Ldx;

        info = 0;
        if (n == 0 || n1 == 0 || n2 == 0)
        {
            return;
        }
        // T22 would start past row n, so nothing is swapped and info stays 0; for example n = 4,
        // j1 = 4, n1 = 1 gives 5 > 4.
        if (j1 + n1 > n)
        {
            return;
        }

        j2 = j1 + 1;
        j3 = j1 + 2;
        j4 = j1 + 3;
        // These are filled through ref parameters, so they must be assigned before the calls.
        cs = 0d;
        sn = 0d;
        temp = 0d;

        if (n1 == 1 && n2 == 1)
        {
            // Two 1 by 1 blocks: one rotation does the interchange.
            t11 = t[j1 + j1 * ldt + tShift];
            t22 = t[j2 + j2 * ldt + tShift];
            // The rotation is built from T(j1, j2) and the difference of the two diagonal entries,
            // which is what moves t22 to the top.
            rotationGenerator.GenerateRotation(t[j1 + j2 * ldt + tShift], t22 - t11, ref cs, ref sn, ref temp);
            // Rows j1 and j2 are rotated only over the columns right of the block, n - j1 - 1 of
            // them; for n = 5 and j1 = 2 these are columns 4 and 5.
            if (j3 <= n)
            {
                blockCounter.ApplyRotation(n - j1 - 1, ref t, j1 + j3 * ldt + tShift, ldt, ref t, j2 + j3 * ldt + tShift, ldt, cs, sn);
            }
            // Columns j1 and j2 are rotated over the j1 - 1 rows above the block, which is none
            // when j1 = 1.
            blockCounter.ApplyRotation(j1 - 1, ref t, 1 + j1 * ldt + tShift, 1, ref t, 1 + j2 * ldt + tShift, 1, cs, sn);
            // The diagonal entries are exchanged directly instead of being rotated, and T(j1, j2)
            // is left as it is.
            t[j1 + j1 * ldt + tShift] = t22;
            t[j2 + j2 * ldt + tShift] = t11;
            if (wantQ)
            {
                blockCounter.ApplyRotation(n, ref q, 1 + j1 * ldq + qShift, 1, ref q, 1 + j2 * ldq + qShift, 1, cs, sn);
            }
            return;
        }

        // At least one 2 by 2 block: copy the diagonal block of order n1 + n2 to d and take its
        // norm for the threshold of the swap test.
        nd = n1 + n2;
        matrixMultiplier.CopyMatrix(BinderNames.itd(-100406356), nd, nd, t, j1 + j1 * ldt + tShift, ldt, ref d, 0, Ldd);
        dnorm = matrixNorm.ComputeMatrixNorm(BinderNames.itd(-100406406), nd, nd, d, 0, Ldd, ref work, workOffset);
        eps = parameterProvider.GetParameter(BinderNames.itd(-100406481));
        smlnum = parameterProvider.GetParameter(BinderNames.itd(-100406281)) / eps;
        // The floor smlnum keeps the threshold above zero even when the block norm is zero.
        thresh = Math.Max(10d * eps * dnorm, smlnum);

        // Solve T11 * X - X * T22 = scale * T12 for X.
        scale = 0d;
        xnorm = 0d;
        // T11 is d(1,1), T22 is d(n1+1, n1+1) and T12 is d(1, n1+1); the n1 by n2 solution lands
        // in x, scaled by scale.
        sylvesterSolver.Solve(false, false, -1, n1, n2, d, 0, Ldd, d, n1 + 1 + Ldd * (n1 + 1) + dShift, Ldd, d, 1 + Ldd * (n1 + 1) + dShift, Ldd, ref scale, ref x, 0, Ldx, ref xnorm, ref ierr);

        if (n1 == 1)
        {
            // n1 = 1, n2 = 2: a reflector H with (scale, x11, x12) * H = (0, 0, *).
            u[0] = scale;
            u[1] = x[1 + Ldx + xShift];
            u[2] = x[1 + 2 * Ldx + xShift];
            tau = 0d;
            // u[2] is passed as the reflector's leading value and u[0..1] as its vector, so H
            // leaves only the third position nonzero.
            reflectorApplier.GenerateReflector(3, ref u[2], ref u, 0, 1, ref tau);
            // Overwritten by the unit entry, so that u is the full reflector vector used by every
            // ApplyReflector call below.
            u[2] = 1d;
            // Saved before t changes, because the old 1 by 1 block must end up at T(j3, j3).
            t11 = t[j1 + j1 * ldt + tShift];

            // Swap provisionally on d, and reject the swap if it moves the eigenvalues too far.
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406465), 3, 3, u, 0, tau, ref d, 0, Ldd, ref work, workOffset);
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), 3, 3, u, 0, tau, ref d, 0, Ldd, ref work, workOffset);
            // After an exact swap, d(3,1) and d(3,2) would be zero and d(3,3) would equal t11; if
            // the largest deviation exceeds thresh, the swap is refused before t or q are touched.
            if (Math.Max(Math.Abs(d[3 + Ldd + dShift]), Math.Max(Math.Abs(d[3 + 2 * Ldd + dShift]), Math.Abs(d[3 + 3 * Ldd + dShift] - t11))) > thresh)
            {
                info = 1;
                return;
            }

            // Accept the swap: apply the transformation to all of t.
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406465), 3, n - j1 + 1, u, 0, tau, ref t, j1 + j1 * ldt + tShift, ldt, ref work, workOffset);
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), j2, 3, u, 0, tau, ref t, 1 + j1 * ldt + tShift, ldt, ref work, workOffset);
            // The entries are set exactly, so no rounding residue stays below the new diagonal
            // block.
            t[j3 + j1 * ldt + tShift] = 0d;
            t[j3 + j2 * ldt + tShift] = 0d;
            t[j3 + j3 * ldt + tShift] = t11;
            if (wantQ)
            {
                smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), n, 3, u, 0, tau, ref q, 1 + j1 * ldq + qShift, ldq, ref work, workOffset);
            }
        }
        else if (n2 == 1)
        {
            // n1 = 2, n2 = 1: a reflector H with H * (-x11, -x21, scale) = (*, 0, 0).
            u[0] = -x[1 + Ldx + xShift];
            u[1] = -x[2 + Ldx + xShift];
            u[2] = scale;
            tau = 0d;
            reflectorApplier.GenerateReflector(3, ref u[0], ref u, 1, 1, ref tau);
            u[0] = 1d;
            // The old 1 by 1 block, which must end up at T(j1, j1).
            t33 = t[j3 + j3 * ldt + tShift];

            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406465), 3, 3, u, 0, tau, ref d, 0, Ldd, ref work, workOffset);
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), 3, 3, u, 0, tau, ref d, 0, Ldd, ref work, workOffset);
            // In this layout the moved scalar is at d(1,1), and the entries under it, d(2,1) and
            // d(3,1), must be negligible.
            if (Math.Max(Math.Abs(d[2 + Ldd + dShift]), Math.Max(Math.Abs(d[3 + Ldd + dShift]), Math.Abs(d[1 + Ldd + dShift] - t33))) > thresh)
            {
                info = 1;
                return;
            }

            // Here the right application (rows 1..j3) comes first, and the left one starts at
            // column j2, because column j1 below the diagonal is written directly afterwards.
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), j3, 3, u, 0, tau, ref t, 1 + j1 * ldt + tShift, ldt, ref work, workOffset);
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406465), 3, n - j1, u, 0, tau, ref t, j1 + j2 * ldt + tShift, ldt, ref work, workOffset);
            t[j1 + j1 * ldt + tShift] = t33;
            t[j2 + j1 * ldt + tShift] = 0d;
            t[j3 + j1 * ldt + tShift] = 0d;
            if (wantQ)
            {
                smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), n, 3, u, 0, tau, ref q, 1 + j1 * ldq + qShift, ldq, ref work, workOffset);
            }
        }
        else
        {
            // n1 = n2 = 2: reflectors H1 and H2 with
            // H2 * H1 * [-x11 -x12; -x21 -x22; scale 0; 0 scale] = [* *; 0 *; 0 0; 0 0].
            u1[0] = -x[1 + Ldx + xShift];
            u1[1] = -x[2 + Ldx + xShift];
            u1[2] = scale;
            tau1 = 0d;
            reflectorApplier.GenerateReflector(3, ref u1[0], ref u1, 1, 1, ref tau1);
            u1[0] = 1d;

            // temp is chosen so that u2 equals rows 2 to 4 of H1 applied to the second column
            // (-x12, -x22, 0, scale); H2 then acts on what H1 left.
            temp = -tau1 * (x[1 + 2 * Ldx + xShift] + u1[1] * x[2 + 2 * Ldx + xShift]);
            u2[0] = -temp * u1[1] - x[2 + 2 * Ldx + xShift];
            u2[1] = -temp * u1[2];
            u2[2] = scale;
            tau2 = 0d;
            reflectorApplier.GenerateReflector(3, ref u2[0], ref u2, 1, 1, ref tau2);
            u2[0] = 1d;

            // H1 acts on rows and columns 1..3 of d, and H2 on rows and columns 2..4.
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406465), 3, 4, u1, 0, tau1, ref d, 0, Ldd, ref work, workOffset);
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), 4, 3, u1, 0, tau1, ref d, 0, Ldd, ref work, workOffset);
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406465), 3, 4, u2, 0, tau2, ref d, 2 + Ldd + dShift, Ldd, ref work, workOffset);
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), 4, 3, u2, 0, tau2, ref d, 1 + 2 * Ldd + dShift, Ldd, ref work, workOffset);
            // The swap is accepted only if the lower-left 2 by 2 block of d, rows 3 and 4 by
            // columns 1 and 2, stays below thresh.
            if (Math.Max(Math.Max(Math.Abs(d[3 + Ldd + dShift]), Math.Abs(d[3 + 2 * Ldd + dShift])), Math.Max(Math.Abs(d[4 + Ldd + dShift]), Math.Abs(d[4 + 2 * Ldd + dShift]))) > thresh)
            {
                info = 1;
                return;
            }

            // H1 covers rows j1..j3 and H2 covers rows j2..j4; both right applications span rows
            // 1..j4.
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406465), 3, n - j1 + 1, u1, 0, tau1, ref t, j1 + j1 * ldt + tShift, ldt, ref work, workOffset);
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), j4, 3, u1, 0, tau1, ref t, 1 + j1 * ldt + tShift, ldt, ref work, workOffset);
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406465), 3, n - j1 + 1, u2, 0, tau2, ref t, j2 + j1 * ldt + tShift, ldt, ref work, workOffset);
            smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), j4, 3, u2, 0, tau2, ref t, 1 + j2 * ldt + tShift, ldt, ref work, workOffset);
            // The lower-left 2 by 2 block is set to exact zeros after the transformation.
            t[j3 + j1 * ldt + tShift] = 0d;
            t[j3 + j2 * ldt + tShift] = 0d;
            t[j4 + j1 * ldt + tShift] = 0d;
            t[j4 + j2 * ldt + tShift] = 0d;
            if (wantQ)
            {
                smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), n, 3, u1, 0, tau1, ref q, 1 + j1 * ldq + qShift, ldq, ref work, workOffset);
                smallReflectorApplier.ApplyReflector(BinderNames.itd(-100406364), n, 3, u2, 0, tau2, ref q, 1 + j2 * ldq + qShift, ldq, ref work, workOffset);
            }
        }

        wr1 = 0d;
        wi1 = 0d;
        wr2 = 0d;
        wi2 = 0d;
        // The old T22 now leads at j1; if it is 2 by 2, Standardize rewrites it in place and
        // returns the rotation (cs, sn), which must also be applied to the rest of rows and
        // columns j1, j2 and to q.
        if (n2 == 2)
        {
            // Standardise the new leading 2 by 2 block.
            rotationKernel.Standardize(ref t[j1 + j1 * ldt + tShift], ref t[j1 + j2 * ldt + tShift], ref t[j2 + j1 * ldt + tShift], ref t[j2 + j2 * ldt + tShift], ref wr1, ref wi1, ref wr2, ref wi2, ref cs, ref sn);
            blockCounter.ApplyRotation(n - j1 - 1, ref t, j1 + (j1 + 2) * ldt + tShift, ldt, ref t, j2 + (j1 + 2) * ldt + tShift, ldt, cs, sn);
            blockCounter.ApplyRotation(j1 - 1, ref t, 1 + j1 * ldt + tShift, 1, ref t, 1 + j2 * ldt + tShift, 1, cs, sn);
            if (wantQ)
            {
                blockCounter.ApplyRotation(n, ref q, 1 + j1 * ldq + qShift, 1, ref q, 1 + j2 * ldq + qShift, 1, cs, sn);
            }
        }
        if (n1 == 2)
        {
            // Standardise the new trailing 2 by 2 block.
            j3 = j1 + n2;
            j4 = j3 + 1;
            rotationKernel.Standardize(ref t[j3 + j3 * ldt + tShift], ref t[j3 + j4 * ldt + tShift], ref t[j4 + j3 * ldt + tShift], ref t[j4 + j4 * ldt + tShift], ref wr1, ref wi1, ref wr2, ref wi2, ref cs, ref sn);
            // The row update is skipped when the block ends at row n, since no columns lie to its
            // right.
            if (j3 + 2 <= n)
            {
                blockCounter.ApplyRotation(n - j3 - 1, ref t, j3 + (j3 + 2) * ldt + tShift, ldt, ref t, j4 + (j3 + 2) * ldt + tShift, ldt, cs, sn);
            }
            blockCounter.ApplyRotation(j3 - 1, ref t, 1 + j3 * ldt + tShift, 1, ref t, 1 + j4 * ldt + tShift, 1, cs, sn);
            if (wantQ)
            {
                blockCounter.ApplyRotation(n, ref q, 1 + j3 * ldq + qShift, 1, ref q, 1 + j4 * ldq + qShift, 1, cs, sn);
            }
        }
    }
}
