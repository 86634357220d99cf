using System;

/// <summary>
/// Forms the updating vector z of a merge step of the divide and conquer eigensolver from the
/// eigenvector blocks, permutations and rotations stored by the earlier merges.
/// </summary>
internal sealed class BoundsAdjuster
{
    private AuxiliaryRoutines auxiliary;
    private HessenbergKernel hessenbergKernel;
    private BlockCounter blockCounter;
    private ErrorReporter errorReporter;

    public BoundsAdjuster(AuxiliaryRoutines auxiliary, HessenbergKernel hessenbergKernel, BlockCounter blockCounter, ErrorReporter errorReporter)
    {
        this.auxiliary = auxiliary;
        this.hessenbergKernel = hessenbergKernel;
        this.blockCounter = blockCounter;
        this.errorReporter = errorReporter;
    }

    public BoundsAdjuster()
    {
        ErrorReporter reporter = new ErrorReporter();
        auxiliary = new AuxiliaryRoutines();
        hessenbergKernel = new HessenbergKernel(new ConnectivityMap(), reporter);
        blockCounter = new BlockCounter();
        errorReporter = reporter;
    }

    /// <summary>
    /// Builds z (n entries) for problem curpbm at level curlvl of a tree of tlvls levels: the last
    /// row of the first block's eigenvectors and the first row of the second's, taken from the
    /// deepest stored blocks in q (located by qptr) and carried up through each level's rotations
    /// (givptr, givcol, givnum), permutation (prmptr, perm) and stored eigenvector blocks. ztemp
    /// is scratch of n entries. A negative n gives info -1, reported.
    /// </summary>
    public void BuildUpdatingVector(int n, int tlvls, int curlvl, int curpbm, int[] prmptr, int prmptrOffset, int[] perm, int permOffset, int[] givptr, int givptrOffset, int[] givcol, int givcolOffset, double[] givnum, int givnumOffset, double[] q, int qOffset, int[] qptr, int qptrOffset, ref double[] z, int zOffset, ref double[] ztemp, int ztempOffset, ref int info)
    {
        int bsiz1, bsiz2, curr, i, k, mid, psiz1, psiz2, ptr, zptr1;
        int prmptrShift = prmptrOffset - 1;
        int permShift = permOffset - 1;
        int givptrShift = givptrOffset - 1;
        // Rotation p has its two entries at (1, p) and (2, p) of two-row arrays.
        int givcolShift = givcolOffset - 3;
        int givnumShift = givnumOffset - 3;
        int qShift = qOffset - 1;
        int qptrShift = qptrOffset - 1;
        int zShift = zOffset - 1;
        int ztempShift = ztempOffset - 1;

        info = 0;
        if (n < 0)
        {
            info = -1;
            errorReporter.LogError("DLAEDA", -info);
            return;
        }

        if (n == 0)
        {
            return;
        }

        // The first entry of the second half.
        mid = n / 2 + 1;

        // Gather the last and first rows of the two deepest blocks into the middle of z. The
        // block sizes come from the square roots of the stored sizes, rounded.
        ptr = 1;
        curr = ptr + curpbm * (1 << curlvl) + (1 << (curlvl - 1)) - 1;
        bsiz1 = (int)(0.5 + Math.Sqrt(qptr[curr + 1 + qptrShift] - qptr[curr + qptrShift]));
        bsiz2 = (int)(0.5 + Math.Sqrt(qptr[curr + 2 + qptrShift] - qptr[curr + 1 + qptrShift]));
        for (k = 1; k <= mid - bsiz1 - 1; k++)
        {
            z[k + zShift] = 0d;
        }
        auxiliary.CopyStrided(bsiz1, q, qptr[curr + qptrShift] + bsiz1 - 1 + qShift, bsiz1, ref z, mid - bsiz1 + zShift, 1);
        auxiliary.CopyStrided(bsiz2, q, qptr[curr + 1 + qptrShift] + qShift, bsiz2, ref z, mid + zShift, 1);
        for (k = mid + bsiz2; k <= n; k++)
        {
            z[k + zShift] = 0d;
        }

        // Climb the levels 1 .. curlvl-1, applying each level's rotations and permutation and
        // multiplying by its eigenvector blocks.
        ptr = (1 << tlvls) + 1;
        for (k = 1; k <= curlvl - 1; k++)
        {
            curr = ptr + curpbm * (1 << (curlvl - k)) + (1 << (curlvl - k - 1)) - 1;
            psiz1 = prmptr[curr + 1 + prmptrShift] - prmptr[curr + prmptrShift];
            psiz2 = prmptr[curr + 2 + prmptrShift] - prmptr[curr + 1 + prmptrShift];
            zptr1 = mid - psiz1;

            for (i = givptr[curr + givptrShift]; i <= givptr[curr + 1 + givptrShift] - 1; i++)
            {
                blockCounter.ApplyRotation(1, ref z, zptr1 + givcol[1 + i * 2 + givcolShift] - 1 + zShift, 1, ref z, zptr1 + givcol[2 + i * 2 + givcolShift] - 1 + zShift, 1, givnum[1 + i * 2 + givnumShift], givnum[2 + i * 2 + givnumShift]);
            }
            for (i = givptr[curr + 1 + givptrShift]; i <= givptr[curr + 2 + givptrShift] - 1; i++)
            {
                blockCounter.ApplyRotation(1, ref z, mid - 1 + givcol[1 + i * 2 + givcolShift] + zShift, 1, ref z, mid - 1 + givcol[2 + i * 2 + givcolShift] + zShift, 1, givnum[1 + i * 2 + givnumShift], givnum[2 + i * 2 + givnumShift]);
            }

            for (i = 0; i <= psiz1 - 1; i++)
            {
                ztemp[i + 1 + ztempShift] = z[zptr1 + perm[prmptr[curr + prmptrShift] + i + permShift] - 1 + zShift];
            }
            for (i = 0; i <= psiz2 - 1; i++)
            {
                ztemp[psiz1 + i + 1 + ztempShift] = z[mid + perm[prmptr[curr + 1 + prmptrShift] + i + permShift] - 1 + zShift];
            }

            bsiz1 = (int)(0.5 + Math.Sqrt(qptr[curr + 1 + qptrShift] - qptr[curr + qptrShift]));
            bsiz2 = (int)(0.5 + Math.Sqrt(qptr[curr + 2 + qptrShift] - qptr[curr + 1 + qptrShift]));
            if (bsiz1 > 0)
            {
                hessenbergKernel.dms(BinderNames.itd(-100406757), bsiz1, bsiz1, 1d, q, qptr[curr + qptrShift] + qShift, bsiz1, ztemp, ztempOffset, 1, 0d, ref z, zptr1 + zShift, 1);
            }
            auxiliary.CopyStrided(psiz1 - bsiz1, ztemp, bsiz1 + 1 + ztempShift, 1, ref z, zptr1 + bsiz1 + zShift, 1);
            if (bsiz2 > 0)
            {
                hessenbergKernel.dms(BinderNames.itd(-100406757), bsiz2, bsiz2, 1d, q, qptr[curr + 1 + qptrShift] + qShift, bsiz2, ztemp, psiz1 + 1 + ztempShift, 1, 0d, ref z, mid + zShift, 1);
            }
            auxiliary.CopyStrided(psiz2 - bsiz2, ztemp, psiz1 + bsiz2 + 1 + ztempShift, 1, ref z, mid + bsiz2 + zShift, 1);

            ptr += 1 << (tlvls - k);
        }
    }
}
