/*
 * Applies k reflectors, whose vectors sit in the rows of a and whose scalars sit in tau, to c in
 * place, from either side and with or without transposition. ProcessBlock validates the arguments
 * and writes the optimal workspace size to workspace[workOffset], which is all a size query gets.
 * It then either hands the whole job to FaceStore.MultiplyByQ or walks the reflectors in blocks of
 * up to 64. For each block, FaceCollector builds a triangular factor in the work field and
 * BoundaryEnforcer applies that block to the matching part of c.
 */
#pragma warning disable 1591

using System;

internal sealed class BlockProcessor
{

    private ConnectivityMap _aik;
    private BlockSizer _xo;
    private BoundaryEnforcer _axw;
    private FaceCollector _mj;
    private FaceStore _t;
    private ErrorReporter _aul;

    /// <summary>
    /// Holds one block's triangular factor with leading dimension 65 and up to 64 columns, which is
    /// why nb is capped at 64; every call reuses this same buffer.
    /// </summary>
    private double[] work = new double[65 * 64];
    public BlockProcessor(ConnectivityMap a, BlockSizer i, BoundaryEnforcer j, FaceCollector m, FaceStore n, ErrorReporter p)
    {
        _aik = a;
        _xo = i;
        _axw = j;
        _mj = m;
        _t = n;
        _aul = p;
    }

    /// <summary>
    /// Builds the default collaborator graph, with one ConnectivityMap and one ErrorReporter shared
    /// by all components, so string matching and error logging go through the same instances.
    /// </summary>
    public BlockProcessor()
    {
        ConnectivityMap A = new ConnectivityMap();
        ScalingRules M = new ScalingRules();
        CounterSet I = new CounterSet();
        AuxiliaryRoutines O = new AuxiliaryRoutines();
        ErrorReporter N = new ErrorReporter();
        BlockSizer P = new BlockSizer(M, I);
        GemmKernel ae = new GemmKernel(A, N);
        DiagonalAssembler af = new DiagonalAssembler(A, N);
        BoundaryEnforcer Y = new BoundaryEnforcer(A, O, ae, af);
        HessenbergKernel ac = new HessenbergKernel(A, N);
        BlockPartitioner ad = new BlockPartitioner(A, N);
        FaceCollector Z = new FaceCollector(ac, ad, A);
        PatchIndex ag = new PatchIndex(N);
        BlockFactorizer ab = new BlockFactorizer(ac, ag, A);
        FaceStore X = new FaceStore(A, ab, N);

        _aik = A;
        _xo = P;
        _axw = Y;
        _mj = Z;
        _t = X;
        _aul = N;
    }

    public void ProcessBlock(string side, string trans, int m, int n, int k, ref double[] a, int aOffset, int lda, double[] tau, int tauOffset, ref double[] c, int cOffset, int ldc, ref double[] workspace, int workOffset, int lwork, ref int info)
    {
        int nb, i;
        bool left = false;
        int nw, ib;
        bool notran;
        int i2, i3, lwkopt, nq;
        bool lquery = false;
        notran = false;
        int i1, iws, ldwork, mi, nbmin, ni, tOffset;
        string transt = new string(' ', 1);
        i = 0;
        i1 = 0;
        i2 = 0;
        i3 = 0;
        ib = 0;
        int tauAdj;
        int iinfo = 0;
        iws = 0;
        ldwork = 0;
        lwkopt = 0;
        mi = 0;
        nb = 0;
        ni = 0;
        nq = 0;
        nw = 0;
        nbmin = 0;
        tOffset = 0;
        // aAdj turns a 1-based (row, column) of a into a flat index at row + column*lda + aAdj, so
        // i + lda + aAdj is row i of column 1, that is aOffset + i - 1; tauAdj and workAdj do the
        // same for the 1-based vectors.
        int aAdj = -1 - lda + aOffset;
        tauAdj = -1 + tauOffset;
        int workAdj = -1 + workOffset;
        // Only the first character of side and trans takes part in the comparisons below.
        side = side.Substring(0, 1);
        trans = trans.Substring(0, 1);
        info = 0;

        left = _aik.Matches(side, BinderNames.itd(-100406465));
        notran = _aik.Matches(trans, BinderNames.itd(-100406489));
        // An lwork of -1 asks only for the optimal workspace size.
        lquery = lwork == -1;

        // nq is the reflector length (rows of c from the left, columns from the right), and nw is
        // the workspace row length, kept at least 1 even when the other dimension is 0.
        if (left)
        {
            nq = m;
            nw = Math.Max(1, n);
        }
        else
        {
            nq = n;
            nw = Math.Max(1, m);
        }

        // Check for Errors
        if (!left && !_aik.Matches(side, BinderNames.itd(-100406364)))
        {
            // Each negative info value names the position of the first bad argument, and only the
            // first failing check is kept.
            info = -1;
        }
        else if (!notran && !_aik.Matches(trans, BinderNames.itd(-100406757)))
        {
            info = -2;
        }
        else if (m < 0)
        {
            info = -3;
        }
        else if (n < 0)
        {
            info = -4;
        }
        else if (k < 0 || k > nq)
        {
            info = -5;
        }
        else if (lda < Math.Max(1, k))
        {
            info = -7;
        }
        else if (ldc < Math.Max(1, m))
        {
            info = -10;
        }

        if (info == 0)
        {
            if (m == 0 || n == 0)
            {
                lwkopt = 1;
            }
            else
            {
                // For example, a left call with m = 100 and n = 50 gives nq = 100 and nw = 50, and
                // a block size of 32 then gives lwkopt = 1600.
                nb = Math.Min(64, _xo.GetBlockSize(1, BinderNames.itd(-100406900), side + trans, m, n, k, -1));
                lwkopt = nw * nb;
            }
            workspace[1 + workAdj] = lwkopt;

            // During a size query a short lwork is not an error, since the optimum has already
            // been stored above.
            if (lwork < nw && !lquery)
            {
                info = -12;
            }
        }

        // Return if there are errors
        if (info != 0)
        {
            _aul.LogError(BinderNames.itd(-100406900), -info);
            return;
        }

        // Quick return if possible
        if (lquery)
        {
            return;
        }

        if (m == 0 || n == 0)
        {
            return;
        }

        nbmin = 2;
        ldwork = nw;
        // If lwork cannot hold nw*nb, nb shrinks to what fits (lwork = 800 with nw = 50 gives nb =
        // 16), and nbmin is then queried instead of staying at 2.
        if (nb > 1 && nb < k)
        {
            iws = nw * nb;
            if (lwork < iws)
            {
                nb = lwork / ldwork;
                nbmin = Math.Max(2, _xo.GetBlockSize(2, BinderNames.itd(-100406900), side + trans, m, n, k, -1));
            }
        }
        else
        {
            iws = nw;
        }

        // Blocking is dropped when the shrunken nb is below nbmin or when a single block would
        // cover all k reflectors.
        if (nb < nbmin || nb >= k)
        {
            // Unblocked code
            _t.MultiplyByQ(side, trans, m, n, k, ref a, aOffset, lda, tau, tauOffset, ref c, cOffset, ldc, ref workspace, workOffset, ref iinfo);
        }
        else
        {
            // Blocked code
            if (left && !notran || !left & notran)
            {
                // For these two side/trans combinations the blocks run forward from 1; otherwise
                // they start at the last block and run back.
                i1 = 1;
                i2 = k;
                i3 = nb;
            }
            else
            {
                // (k - 1) / nb * nb + 1 is the first index of the last block: k = 10 and nb = 4
                // give 9, followed by 5 and then 1.
                i1 = (k - 1) / nb * nb + 1;
                i2 = 1;
                i3 = -nb;
            }

            // The dimension of c that the reflectors span in full stays fixed here, and the other
            // one is set per block inside the loop.
            if (left)
            {
                ni = n;
            }
            else
            {
                mi = m;
            }

            // transt receives the other of the two accepted trans values, so each block is applied
            // with the opposite transposition to trans.
            if (notran)
            {
                IntegerMath.AssignFixedLength(ref transt, BinderNames.itd(-100406757));
            }
            else
            {
                IntegerMath.AssignFixedLength(ref transt, BinderNames.itd(-100406489));
            }

            i = i1;
            while (i3 >= 0 ? i <= i2 : i >= i2)
            {
                // The last block can be short: with k = 10, nb = 4 and i = 9, ib is 2.
                ib = Math.Min(nb, k - i + 1);

                _mj.FormTriangularFactor(BinderNames.itd(-100407284), BinderNames.itd(-100406994), nq - k + i + ib - 1, ib, ref a, i + lda + aAdj, lda, tau, i + tauAdj, ref work, tOffset, 65);

                if (left)
                {
                    // Block i covers the leading nq - k + i + ib - 1 rows (or columns) of c, the
                    // same length that was passed to FormTriangularFactor.
                    mi = m - k + i + ib - 1;
                }
                else
                {
                    ni = n - k + i + ib - 1;
                }

                _axw.ApplyBlockReflector(side, transt, BinderNames.itd(-100407284), BinderNames.itd(-100406994), mi, ni, ib, a, i + lda + aAdj, lda, work, tOffset, 65, ref c, cOffset, ldc, ref workspace, workOffset, ldwork);

                i += i3;
            }
        }

        // The optimum is stored again because workspace has been passed to the helpers as scratch.
        workspace[1 + workAdj] = lwkopt;
    }
}
