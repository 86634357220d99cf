using System;

/// <summary>
/// Moves a diagonal block of a matrix in real Schur form to another position by orthogonal
/// similarity transformations, swapping it past its neighbours one block at a time.
/// </summary>
internal sealed class ReorderKernel
{
    private ConnectivityMap connectivityMap;
    private BlockSwapper blockSwapper;
    private ErrorReporter errorReporter;

    public ReorderKernel(ConnectivityMap connectivityMap, BlockSwapper blockSwapper, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.blockSwapper = blockSwapper;
        this.errorReporter = errorReporter;
    }

    public ReorderKernel()
    {
        connectivityMap = new ConnectivityMap();
        blockSwapper = new BlockSwapper();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Moves the diagonal block of t (order n, upper quasi-triangular) that starts at row ifst
    /// to row ilst, keeping 2 by 2 blocks together. compq asks for the transformation to be
    /// accumulated into q, or not. On return ifst and ilst point to the first rows of the moved
    /// block at its old and new places (a row inside a 2 by 2 block is moved to its first row).
    /// If a swap is rejected because it would change the eigenvalues too much, info is 1 and ilst
    /// tells where the block stopped. A bad argument sets info to minus its position and is
    /// reported. work needs n entries.
    /// </summary>
    public void Exchange(string compq, int n, ref double[] t, int tOffset, int ldt, ref double[] q, int qOffset, int ldq, ref int ifst, ref int ilst, ref double[] work, int workOffset, ref int info)
    {
        bool wantQ;
        int here, nbf, nbl, nbnext;
        int tShift = tOffset - 1 - ldt;

        info = 0;
        wantQ = connectivityMap.Matches(compq, BinderNames.itd(-100406444));
        if (!wantQ && !connectivityMap.Matches(compq, BinderNames.itd(-100406489)))
        {
            info = -1;
        }
        else if (n < 0)
        {
            info = -2;
        }
        else if (ldt < Math.Max(1, n))
        {
            info = -4;
        }
        else if (ldq < 1 || wantQ && ldq < Math.Max(1, n))
        {
            info = -6;
        }
        else if ((ifst < 1 || ifst > n) && n > 0)
        {
            info = -7;
        }
        else if ((ilst < 1 || ilst > n) && n > 0)
        {
            info = -8;
        }
        if (info != 0)
        {
            errorReporter.LogError("DTREXC", -info);
            return;
        }

        if (n <= 1)
        {
            return;
        }

        // The first row of the block to move, and its order.
        if (ifst > 1 && t[ifst + (ifst - 1) * ldt + tShift] != 0d)
        {
            ifst--;
        }
        nbf = 1;
        if (ifst < n && t[ifst + 1 + ifst * ldt + tShift] != 0d)
        {
            nbf = 2;
        }

        // The first row of the block at the target place, and its order.
        if (ilst > 1 && t[ilst + (ilst - 1) * ldt + tShift] != 0d)
        {
            ilst--;
        }
        nbl = 1;
        if (ilst < n && t[ilst + 1 + ilst * ldt + tShift] != 0d)
        {
            nbl = 2;
        }

        if (ifst == ilst)
        {
            return;
        }

        if (ifst < ilst)
        {
            // Move the block down.
            if (nbf == 2 && nbl == 1)
            {
                ilst--;
            }
            if (nbf == 1 && nbl == 2)
            {
                ilst++;
            }
            here = ifst;
            do
            {
                if (nbf == 1 || nbf == 2)
                {
                    // The block is 1 by 1 or 2 by 2: swap it with the next one below.
                    nbnext = 1;
                    if (here + nbf + 1 <= n && t[here + nbf + 1 + (here + nbf) * ldt + tShift] != 0d)
                    {
                        nbnext = 2;
                    }
                    blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here, nbf, nbnext, ref work, workOffset, ref info);
                    if (info != 0)
                    {
                        ilst = here;
                        return;
                    }
                    here += nbnext;

                    // A 2 by 2 block may have split into two 1 by 1 blocks.
                    if (nbf == 2 && t[here + 1 + here * ldt + tShift] == 0d)
                    {
                        nbf = 3;
                    }
                }
                else
                {
                    // The block has split into two 1 by 1 blocks, swapped one at a time.
                    nbnext = 1;
                    if (here + 3 <= n && t[here + 3 + (here + 2) * ldt + tShift] != 0d)
                    {
                        nbnext = 2;
                    }
                    blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here + 1, 1, nbnext, ref work, workOffset, ref info);
                    if (info != 0)
                    {
                        ilst = here;
                        return;
                    }
                    if (nbnext == 1)
                    {
                        blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here, 1, nbnext, ref work, workOffset, ref info);
                        here++;
                    }
                    else
                    {
                        // The next 2 by 2 block may have split.
                        if (t[here + 2 + (here + 1) * ldt + tShift] == 0d)
                        {
                            nbnext = 1;
                        }
                        if (nbnext == 2)
                        {
                            blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here, 1, nbnext, ref work, workOffset, ref info);
                            if (info != 0)
                            {
                                ilst = here;
                                return;
                            }
                            here += 2;
                        }
                        else
                        {
                            blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here, 1, 1, ref work, workOffset, ref info);
                            blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here + 1, 1, 1, ref work, workOffset, ref info);
                            here += 2;
                        }
                    }
                }
            }
            while (here < ilst);
        }
        else
        {
            // Move the block up.
            here = ifst;
            do
            {
                if (nbf == 1 || nbf == 2)
                {
                    // The block is 1 by 1 or 2 by 2: swap it with the next one above.
                    nbnext = 1;
                    if (here >= 3 && t[here - 1 + (here - 2) * ldt + tShift] != 0d)
                    {
                        nbnext = 2;
                    }
                    blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here - nbnext, nbnext, nbf, ref work, workOffset, ref info);
                    if (info != 0)
                    {
                        ilst = here;
                        return;
                    }
                    here -= nbnext;

                    // A 2 by 2 block may have split into two 1 by 1 blocks.
                    if (nbf == 2 && t[here + 1 + here * ldt + tShift] == 0d)
                    {
                        nbf = 3;
                    }
                }
                else
                {
                    // The block has split into two 1 by 1 blocks, swapped one at a time.
                    nbnext = 1;
                    if (here >= 3 && t[here - 1 + (here - 2) * ldt + tShift] != 0d)
                    {
                        nbnext = 2;
                    }
                    blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here - nbnext, nbnext, 1, ref work, workOffset, ref info);
                    if (info != 0)
                    {
                        ilst = here;
                        return;
                    }
                    if (nbnext == 1)
                    {
                        blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here, nbnext, 1, ref work, workOffset, ref info);
                        here--;
                    }
                    else
                    {
                        // The next 2 by 2 block may have split.
                        if (t[here + (here - 1) * ldt + tShift] == 0d)
                        {
                            nbnext = 1;
                        }
                        if (nbnext == 2)
                        {
                            blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here - 1, 2, 1, ref work, workOffset, ref info);
                            if (info != 0)
                            {
                                ilst = here;
                                return;
                            }
                            here -= 2;
                        }
                        else
                        {
                            blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here, 1, 1, ref work, workOffset, ref info);
                            blockSwapper.SwapBlocks(wantQ, n, ref t, tOffset, ldt, ref q, qOffset, ldq, here - 1, 1, 1, ref work, workOffset, ref info);
                            here -= 2;
                        }
                    }
                }
            }
            while (here > ilst);
        }
        ilst = here;
    }
}
