/*
 * Rewrites the matrix equation as a linear system in the n1 * n2 entries of X and factors it. The
 * size is coded as k = 2*n1 + n2 - 2, giving 1 for 1 by 1, 2 for 1 by 2, 3 for 2 by 1 and 4 for 2
 * by 2. The two-unknown cases look up the factored entries in static tables indexed by the pivot
 * position. The four-unknown case builds t16 and swaps rows and columns explicitly. In every case
 * a pivot below its threshold is replaced by that threshold with info 1, and the right-hand side
 * is scaled down before back substitution when a quotient could grow too large.
 */
using System;
using devDept.Meshing;

/// <summary>
/// Solves the small Sylvester equation op(TL) * X + isgn * X * op(TR) = scale * B with TL and TR
/// of order 1 or 2, as the swapping of Schur blocks needs.
/// </summary>
internal sealed class SylvesterSolver
{
    // Where u12, l21 and u22 sit in the 2 by 2 system once the pivot is in place, and whether the
    // pivot swaps the unknowns or the right-hand sides, for each of the four pivot positions.
    private static readonly int[] upperOffDiagonal = { 3, 4, 1, 2 };
    /// <summary>
    /// Indexed by ipiv - 1, where tmp holds the 2 by 2 matrix by columns (a11, a21, a12, a22). For
    /// ipiv 1, entries 3, 2 and 4 give u12 = a12, l21 = a21 / a11 and u22 = a22, with no swaps.
    /// </summary>
    private static readonly int[] lowerOffDiagonal = { 2, 1, 4, 3 };
    private static readonly int[] upperDiagonal = { 4, 3, 2, 1 };
    /// <summary>
    /// ipiv 3 or 4 puts a second-column entry in the pivot, so the two unknowns trade places; ipiv
    /// 2 or 4 puts a second-row entry there, so the right-hand sides trade places.
    /// </summary>
    private static readonly bool[] swapsUnknowns = { false, false, true, true };
    private static readonly bool[] swapsRightHandSides = { false, true, false, true };

    private PivotSelector pivotSelector;
    private ParameterProvider parameterProvider;
    private AuxiliaryRoutines auxiliary;
    private IntSequencer intSequencer;

    public SylvesterSolver(PivotSelector pivotSelector, ParameterProvider parameterProvider, AuxiliaryRoutines auxiliary, IntSequencer intSequencer)
    {
        this.pivotSelector = pivotSelector;
        this.parameterProvider = parameterProvider;
        this.auxiliary = auxiliary;
        this.intSequencer = intSequencer;
    }

    public SylvesterSolver()
    {
        pivotSelector = new PivotSelector();
        parameterProvider = new ParameterProvider();
        auxiliary = new AuxiliaryRoutines();
        intSequencer = new IntSequencer();
    }

    /// <summary>
    /// Solves op(TL) * X + isgn * X * op(TR) = scale * B for the n1 by n2 matrix X (n1, n2 each 1
    /// or 2, isgn 1 or -1), op transposing when transLeft or transRight is set, by Gaussian
    /// elimination with complete pivoting. scale (at most 1) is chosen to keep X from overflowing
    /// and xnorm receives the infinity norm of X. info is 1 when a pivot had to be perturbed
    /// because TL and -isgn * TR have (nearly) common eigenvalues.
    /// </summary>
    public void Solve(bool transLeft, bool transRight, int isgn, int n1, int n2, double[] tl, int tlOffset, int ldtl, double[] tr, int trOffset, int ldtr, double[] b, int bOffset, int ldb, ref double scale, ref double[] x, int xOffset, int ldx, ref double xnorm, ref int info)
    {
        bool bswap, xswap;
        int i, ip, ipiv, ipsv, j, jp, jpsv, k;
        double bet, eps, gam, l21, sgn, smin, smlnum, tau1, temp, u11, u12, u22, xmax;
        // jpiv records the column swaps of the 4 by 4 elimination. tmp holds the 2 by 2 matrix or
        // the 4 by 4 solution, and btmp holds the right-hand side.
        int[] jpiv = new int[4];
        double[] btmp = new double[4];
        double[] t16 = new double[16];
        double[] tmp = new double[4];
        double[] x2 = new double[2];
        // With these shifts, entry (i, j) of each column-major array sits at offset + (i - 1) + (j
        // - 1) * ld.
        int tlShift = tlOffset - 1 - ldtl;
        int trShift = trOffset - 1 - ldtr;
        int bShift = bOffset - 1 - ldb;
        int xShift = xOffset - 1 - ldx;
        // t16(i, j) sits at t16[i + 4*j - 5].
        const int t16Shift = -5;

        info = 0;
        // An empty X returns with info 0, leaving scale, x and xnorm as they were.
        if (n1 == 0 || n2 == 0)
        {
            return;
        }

        eps = parameterProvider.GetParameter(BinderNames.itd(-100406481));
        // smlnum serves as the floor below which a divisor or pivot is treated as zero.
        smlnum = parameterProvider.GetParameter(BinderNames.itd(-100406281)) / eps;
        sgn = isgn;

        double tl11 = tl[1 + ldtl + tlShift];
        double tr11 = tr[1 + ldtr + trShift];
        // For example, n1 2 and n2 1 give k = 2 + 2 + 1 - 2 = 3, the 2 by 1 case.
        k = n1 + n1 + n2 - 2;
        if (k == 1)
        {
            // 1 by 1: tl11 * x11 + sgn * x11 * tr11 = b11.
            tau1 = tl11 + sgn * tr11;
            bet = Math.Abs(tau1);
            // With tl11 3, tr11 -3 and isgn 1, tau1 is 0, so it becomes smlnum and info becomes 1
            // rather than dividing by zero.
            if (bet <= smlnum)
            {
                tau1 = smlnum;
                bet = smlnum;
                info = 1;
            }
            scale = 1d;
            gam = Math.Abs(b[1 + ldb + bShift]);
            // If |b11| / bet could exceed 1 / smlnum, scale 1 / |b11| brings the right-hand side
            // to magnitude 1, so x11 stays bounded by 1 / bet.
            if (smlnum * gam > bet)
            {
                scale = 1d / gam;
            }
            x[1 + ldx + xShift] = b[1 + ldb + bShift] * scale / tau1;
            xnorm = Math.Abs(x[1 + ldx + xShift]);
            return;
        }

        if (k == 2 || k == 3)
        {
            if (k == 2)
            {
                // 1 by 2: tl11 * [x11 x12] + sgn * [x11 x12] * op(TR) = [b11 b12].
                double tr12 = tr[1 + 2 * ldtr + trShift];
                double tr21 = tr[2 + ldtr + trShift];
                double tr22 = tr[2 + 2 * ldtr + trShift];
                // smin is eps times the largest entry involved, but never below smlnum; pivots at
                // or below it are perturbed.
                smin = Math.Max(eps * Math.Max(Math.Abs(tl11), Math.Max(Math.Max(Math.Abs(tr11), Math.Abs(tr12)), Math.Max(Math.Abs(tr21), Math.Abs(tr22)))), smlnum);
                // The unknowns are x11 and x12. Without transposition, row one of the system reads
                // tl11 + sgn*tr11 and sgn*tr21 (tmp[0] and tmp[2]).
                tmp[0] = tl11 + sgn * tr11;
                tmp[3] = tl11 + sgn * tr22;
                if (transRight)
                {
                    tmp[1] = sgn * tr21;
                    tmp[2] = sgn * tr12;
                }
                else
                {
                    tmp[1] = sgn * tr12;
                    tmp[2] = sgn * tr21;
                }
                btmp[0] = b[1 + ldb + bShift];
                btmp[1] = b[1 + 2 * ldb + bShift];
            }
            else
            {
                // 2 by 1: op(TL) * [x11; x21] + sgn * [x11; x21] * tr11 = [b11; b21].
                double tl12 = tl[1 + 2 * ldtl + tlShift];
                double tl21 = tl[2 + ldtl + tlShift];
                double tl22 = tl[2 + 2 * ldtl + tlShift];
                smin = Math.Max(eps * Math.Max(Math.Abs(tr11), Math.Max(Math.Max(Math.Abs(tl11), Math.Abs(tl12)), Math.Max(Math.Abs(tl21), Math.Abs(tl22)))), smlnum);
                tmp[0] = tl11 + sgn * tr11;
                tmp[3] = tl22 + sgn * tr11;
                // Transposing TL decides which off-diagonal entry lands in a21 (tmp[1]) and which
                // in a12 (tmp[2]).
                if (transLeft)
                {
                    tmp[1] = tl12;
                    tmp[2] = tl21;
                }
                else
                {
                    tmp[1] = tl21;
                    tmp[2] = tl12;
                }
                btmp[0] = b[1 + ldb + bShift];
                btmp[1] = b[2 + ldb + bShift];
            }

            // Solve the 2 by 2 system with complete pivoting; pivots near zero become smin.
            ipiv = pivotSelector.IndexOfMaxAbs(4, tmp, 0, 1);
            u11 = tmp[ipiv - 1];
            if (Math.Abs(u11) <= smin)
            {
                info = 1;
                u11 = smin;
            }
            u12 = tmp[upperOffDiagonal[ipiv - 1] - 1];
            l21 = tmp[lowerOffDiagonal[ipiv - 1] - 1] / u11;
            // u22 is the entry opposite the pivot minus u12 * l21, the value left after one
            // elimination step.
            u22 = tmp[upperDiagonal[ipiv - 1] - 1] - u12 * l21;
            xswap = swapsUnknowns[ipiv - 1];
            bswap = swapsRightHandSides[ipiv - 1];
            if (Math.Abs(u22) <= smin)
            {
                info = 1;
                u22 = smin;
            }
            // When the pivot came from row two, the right-hand sides trade places before the
            // elimination is applied to the second one.
            if (bswap)
            {
                temp = btmp[1];
                btmp[1] = btmp[0] - l21 * temp;
                btmp[0] = temp;
            }
            else
            {
                btmp[1] -= l21 * btmp[0];
            }
            scale = 1d;
            // If either back-substitution quotient could exceed about 1 / (2 smlnum), both
            // right-hand sides are scaled so the larger has magnitude 0.5, and scale reports that
            // factor.
            if (2d * smlnum * Math.Abs(btmp[1]) > Math.Abs(u22) || 2d * smlnum * Math.Abs(btmp[0]) > Math.Abs(u11))
            {
                scale = 0.5 / Math.Max(Math.Abs(btmp[0]), Math.Abs(btmp[1]));
                btmp[0] *= scale;
                btmp[1] *= scale;
            }
            x2[1] = btmp[1] / u22;
            x2[0] = btmp[0] / u11 - u12 / u11 * x2[1];
            // Undoes the column swap, so x2[0] again belongs to the first unknown.
            if (xswap)
            {
                temp = x2[1];
                x2[1] = x2[0];
                x2[0] = temp;
            }
            x[1 + ldx + xShift] = x2[0];
            // xnorm is the infinity norm: for one row it is the sum of both magnitudes, for one
            // column the larger of them.
            if (n1 == 1)
            {
                x[1 + 2 * ldx + xShift] = x2[1];
                xnorm = Math.Abs(x[1 + ldx + xShift]) + Math.Abs(x[1 + 2 * ldx + xShift]);
            }
            else
            {
                x[2 + ldx + xShift] = x2[1];
                xnorm = Math.Max(Math.Abs(x[1 + ldx + xShift]), Math.Abs(x[2 + ldx + xShift]));
            }
            return;
        }

        // 2 by 2: the equivalent 4 by 4 system, solved with complete pivoting; pivots near zero
        // become smin.
        double tl12b = tl[1 + 2 * ldtl + tlShift];
        double tl21b = tl[2 + ldtl + tlShift];
        double tl22b = tl[2 + 2 * ldtl + tlShift];
        double tr12b = tr[1 + 2 * ldtr + trShift];
        double tr21b = tr[2 + ldtr + trShift];
        double tr22b = tr[2 + 2 * ldtr + trShift];
        smin = Math.Max(Math.Max(Math.Abs(tr11), Math.Abs(tr12b)), Math.Max(Math.Abs(tr21b), Math.Abs(tr22b)));
        smin = Math.Max(smin, Math.Max(Math.Max(Math.Abs(tl11), Math.Abs(tl12b)), Math.Max(Math.Abs(tl21b), Math.Abs(tl22b))));
        smin = Math.Max(eps * smin, smlnum);
        btmp[0] = 0d;
        // Passing a source stride of 0 copies btmp[0], just set to zero, into all 16 entries,
        // clearing t16 before it is filled.
        auxiliary.CopyStrided(16, btmp, 0, 0, ref t16, 0, 1);
        // Unknowns and equations follow btmp's order: x11, x21, x12, x22. Each diagonal entry
        // pairs one TL diagonal with one TR diagonal; for example (2,2) is tl22 + sgn*tr11, for
        // x21.
        t16[1 + 4 + t16Shift] = tl11 + sgn * tr11;
        t16[2 + 8 + t16Shift] = tl22b + sgn * tr11;
        t16[3 + 12 + t16Shift] = tl11 + sgn * tr22b;
        t16[4 + 16 + t16Shift] = tl22b + sgn * tr22b;
        if (transLeft)
        {
            t16[1 + 8 + t16Shift] = tl21b;
            t16[2 + 4 + t16Shift] = tl12b;
            t16[3 + 16 + t16Shift] = tl21b;
            t16[4 + 12 + t16Shift] = tl12b;
        }
        else
        {
            t16[1 + 8 + t16Shift] = tl12b;
            t16[2 + 4 + t16Shift] = tl21b;
            t16[3 + 16 + t16Shift] = tl12b;
            t16[4 + 12 + t16Shift] = tl21b;
        }
        // TR terms couple x11 with x12 and x21 with x22, two positions apart. transRight decides
        // whether tr12 or tr21 sits above the diagonal.
        if (transRight)
        {
            t16[1 + 12 + t16Shift] = sgn * tr12b;
            t16[2 + 16 + t16Shift] = sgn * tr12b;
            t16[3 + 4 + t16Shift] = sgn * tr21b;
            t16[4 + 8 + t16Shift] = sgn * tr21b;
        }
        else
        {
            t16[1 + 12 + t16Shift] = sgn * tr21b;
            t16[2 + 16 + t16Shift] = sgn * tr21b;
            t16[3 + 4 + t16Shift] = sgn * tr12b;
            t16[4 + 8 + t16Shift] = sgn * tr12b;
        }
        btmp[0] = b[1 + ldb + bShift];
        btmp[1] = b[2 + ldb + bShift];
        btmp[2] = b[1 + 2 * ldb + bShift];
        btmp[3] = b[2 + 2 * ldb + bShift];

        // Elimination.
        ipsv = 1;
        jpsv = 1;
        // Each of the first three steps picks the largest remaining entry, scanning rows and then
        // columns. Because the test is >=, ties go to the last entry scanned.
        for (i = 1; i <= 3; i++)
        {
            xmax = 0d;
            for (ip = i; ip <= 4; ip++)
            {
                for (jp = i; jp <= 4; jp++)
                {
                    if (Math.Abs(t16[ip + 4 * jp + t16Shift]) >= xmax)
                    {
                        xmax = Math.Abs(t16[ip + 4 * jp + t16Shift]);
                        ipsv = ip;
                        jpsv = jp;
                    }
                }
            }
            if (ipsv != i)
            {
                // Row swaps use stride 4 and also move the right-hand side. Column swaps use
                // stride 1 and are only recorded in jpiv, because they permute the unknowns.
                intSequencer.SwapVectors(4, ref t16, ipsv + 4 + t16Shift, 4, ref t16, i + 4 + t16Shift, 4);
                temp = btmp[i - 1];
                btmp[i - 1] = btmp[ipsv - 1];
                btmp[ipsv - 1] = temp;
            }
            if (jpsv != i)
            {
                intSequencer.SwapVectors(4, ref t16, 1 + 4 * jpsv + t16Shift, 1, ref t16, 1 + 4 * i + t16Shift, 1);
            }
            jpiv[i - 1] = jpsv;
            if (Math.Abs(t16[i + 4 * i + t16Shift]) < smin)
            {
                info = 1;
                t16[i + 4 * i + t16Shift] = smin;
            }
            for (j = i + 1; j <= 4; j++)
            {
                // Multipliers are stored below the diagonal and applied to btmp right away, so no
                // separate forward solve is needed.
                t16[j + 4 * i + t16Shift] /= t16[i + 4 * i + t16Shift];
                btmp[j - 1] -= t16[j + 4 * i + t16Shift] * btmp[i - 1];
                for (k = i + 1; k <= 4; k++)
                {
                    t16[j + 4 * k + t16Shift] -= t16[j + 4 * i + t16Shift] * t16[i + 4 * k + t16Shift];
                }
            }
        }
        // The loop checks only the first three pivots, so the last one is checked here.
        if (Math.Abs(t16[4 + 16 + t16Shift]) < smin)
        {
            info = 1;
            t16[4 + 16 + t16Shift] = smin;
        }
        scale = 1d;
        // If any back-substitution quotient could exceed about 1 / (8 smlnum), all four right-hand
        // sides are scaled so the largest has magnitude 0.125.
        if (8d * smlnum * Math.Abs(btmp[0]) > Math.Abs(t16[1 + 4 + t16Shift]) || 8d * smlnum * Math.Abs(btmp[1]) > Math.Abs(t16[2 + 8 + t16Shift]) || 8d * smlnum * Math.Abs(btmp[2]) > Math.Abs(t16[3 + 12 + t16Shift]) || 8d * smlnum * Math.Abs(btmp[3]) > Math.Abs(t16[4 + 16 + t16Shift]))
        {
            scale = 0.125 / Math.Max(Math.Max(Math.Abs(btmp[0]), Math.Abs(btmp[1])), Math.Max(Math.Abs(btmp[2]), Math.Abs(btmp[3])));
            btmp[0] *= scale;
            btmp[1] *= scale;
            btmp[2] *= scale;
            btmp[3] *= scale;
        }
        // Back substitution runs from k = 4 down to 1, multiplying by the reciprocal of each
        // pivot.
        for (i = 1; i <= 4; i++)
        {
            k = 5 - i;
            temp = 1d / t16[k + 4 * k + t16Shift];
            tmp[k - 1] = btmp[k - 1] * temp;
            for (j = k + 1; j <= 4; j++)
            {
                tmp[k - 1] -= temp * t16[k + 4 * j + t16Shift] * tmp[j - 1];
            }
        }
        // Column swaps are undone in reverse order (k = 3, 2, 1), so each unknown returns to its
        // original place.
        for (i = 1; i <= 3; i++)
        {
            k = 4 - i;
            if (jpiv[k - 1] != k)
            {
                temp = tmp[k - 1];
                tmp[k - 1] = tmp[jpiv[k - 1] - 1];
                tmp[jpiv[k - 1] - 1] = temp;
            }
        }
        x[1 + ldx + xShift] = tmp[0];
        x[2 + ldx + xShift] = tmp[1];
        x[1 + 2 * ldx + xShift] = tmp[2];
        x[2 + 2 * ldx + xShift] = tmp[3];
        // Infinity norm of X: row one is tmp[0] and tmp[2], row two is tmp[1] and tmp[3].
        xnorm = Math.Max(Math.Abs(tmp[0]) + Math.Abs(tmp[2]), Math.Abs(tmp[1]) + Math.Abs(tmp[3]));
    }
}
