/*
 * Reduces a symmetric band matrix to tridiagonal form by chasing bulges: each off-tridiagonal
 * entry of a row (upper) or column (lower) is removed by a plane rotation, and the entry each
 * rotation pushes outside the band is chased down the matrix by later rotations. All arithmetic on
 * vectors goes through the injected helpers, which generate a batch of rotations, generate one
 * rotation, or apply rotations to vector pairs, to 2-by-2 diagonal blocks or in batches. While the
 * sweep runs, d holds the rotation cosines and work holds the sines and the out-of-band entries,
 * so d and e receive the tridiagonal matrix only at the very end.
 */
using System;

/// <summary>
/// Reduces a symmetric band matrix to symmetric tridiagonal form by plane rotations, optionally
/// accumulating the rotations in an orthogonal matrix.
/// </summary>
internal sealed class ResultWriter3
{
    /// <summary>
    /// Each collaborator is reached through one method only: the two-sided block update, the
    /// batched rotation generator, the single rotation generator, the batched and single rotation
    /// appliers, the unit-matrix fill, the error log and the option-string match.
    /// </summary>
    private DataFrame dataFrame;
    private RowSelector rowSelector;
    private BranchIndexer branchIndexer;
    private TimeSeriesStore seriesStore;
    private Aggregator aggregator;
    private BlockCounter blockCounter;
    private ErrorReporter errorReporter;
    private ConnectivityMap connectivityMap;

    public ResultWriter3(DataFrame dataFrame, RowSelector rowSelector, BranchIndexer branchIndexer, TimeSeriesStore seriesStore, Aggregator aggregator, BlockCounter blockCounter, ErrorReporter errorReporter, ConnectivityMap connectivityMap)
    {
        this.dataFrame = dataFrame;
        this.rowSelector = rowSelector;
        this.branchIndexer = branchIndexer;
        this.seriesStore = seriesStore;
        this.aggregator = aggregator;
        this.blockCounter = blockCounter;
        this.errorReporter = errorReporter;
        this.connectivityMap = connectivityMap;
    }

    public ResultWriter3()
    {
        // The parameterless constructor gives the aggregator and the option matcher the same
        // ConnectivityMap instance.
        ConnectivityMap map = new ConnectivityMap();
        dataFrame = new DataFrame();
        rowSelector = new RowSelector();
        branchIndexer = new BranchIndexer();
        seriesStore = new TimeSeriesStore();
        aggregator = new Aggregator(map);
        blockCounter = new BlockCounter();
        errorReporter = new ErrorReporter();
        connectivityMap = map;
    }

    /// <summary>
    /// Reduces the order n band matrix with kd off-diagonals, stored in band rows of ab (upper or
    /// lower triangle as uplo says), to tridiagonal form Q^T * A * Q: d receives the diagonal and
    /// e the n - 1 off-diagonal entries. vect asks for Q to be formed from the unit matrix, for
    /// the rotations to be applied to the q given, or for no Q. ab is overwritten; work needs n
    /// entries. A bad argument sets info to minus its position and is reported.
    /// </summary>
    public void ReduceBandToTridiagonal(string vect, string uplo, int n, int kd, ref double[] ab, int abOffset, int ldab, ref double[] d, int dOffset, ref double[] e, int eOffset, ref double[] q, int qOffset, int ldq, ref double[] work, int workOffset, ref int info)
    {
        bool initQ, upper, wantQ;
        int i, i2, ibl, inca, incx, iqaend, iqb, iqend, j, j1, j1end, j1inc, j2, jend, jin, jinc, k, kd1, kdm1, kdn, l, last, lend, nq, nr, nrt;
        double temp = 0d;
        // Element (i, j) of ab sits at ab[i + j*ldab + abShift]; likewise for q.
        int abShift = abOffset - 1 - ldab;
        int qShift = qOffset - 1 - ldq;
        // The vectors are 1-based: d[i + dShift] is d(i), so d(1) lives at dOffset; e and work
        // work the same way.
        int dShift = dOffset - 1;
        int eShift = eOffset - 1;
        int workShift = workOffset - 1;

        // initQ picks the path that builds Q from the unit matrix; wantQ is also true for the
        // option that applies the rotations to the caller's q.
        initQ = connectivityMap.Matches(vect, BinderNames.itd(-100406444));
        wantQ = initQ || connectivityMap.Matches(vect, BinderNames.itd(-100406473));
        // The lower-triangle code is tested first, in the order the band eigenvalue driver
        // tests it.
        upper = !connectivityMap.Matches(uplo, BinderNames.itd(-100406465)) && connectivityMap.Matches(uplo, BinderNames.itd(-100406473));
        // kd1 is the number of band rows. incx = ldab - 1 steps from a(r, c) to a(r, c+1) in
        // either storage, so a vector with that stride runs along a row of A. iqend records the
        // last row of Q so far reached by the rotations.
        kd1 = kd + 1;
        kdm1 = kd - 1;
        incx = ldab - 1;
        iqend = 1;

        info = 0;
        // The checks stop at the first failure, so info names one argument only. ldq is checked
        // only when Q is wanted.
        if (!wantQ && !connectivityMap.Matches(vect, BinderNames.itd(-100406489)))
        {
            info = -1;
        }
        else if (!upper && !connectivityMap.Matches(uplo, BinderNames.itd(-100406465)))
        {
            info = -2;
        }
        else if (n < 0)
        {
            info = -3;
        }
        else if (kd < 0)
        {
            info = -4;
        }
        else if (ldab < kd1)
        {
            info = -6;
        }
        else if (ldq < Math.Max(1, n) && wantQ)
        {
            info = -10;
        }
        if (info != 0)
        {
            // Nothing is written to d, e, q or work before this return.
            errorReporter.LogError("DSBTRD", -info);
            return;
        }

        // An empty matrix returns after validation and leaves every output array as it was.
        if (n == 0)
        {
            return;
        }

        if (initQ)
        {
            // q must be the unit matrix before the first rotation, because the Q-accumulation
            // bounds below assume the untouched rows are still zero or one.
            aggregator.FillTriangularBand(BinderNames.itd(-100406414), n, n, 0d, 1d, ref q, qOffset, ldq);
        }

        // Rotations are generated and applied in vector operations of length nr over the index
        // set j1:j2:kd1; their cosines are kept in d and their sines in work.
        inca = kd1 * ldab;
        // kdn clamps the bandwidth to the matrix, so n = 3 with kd = 5 gives kdn = 2. inca steps
        // kd1 columns at a time, which matches the stride of the rotation index set.
        kdn = Math.Min(n - 1, kd);
        if (upper)
        {
            // With kd of 0 or 1 the matrix is already tridiagonal, so the code only copies the
            // band into d and e.
            if (kd > 1)
            {
                // nr counts the rotations in flight, and j1 and j2 are the first and last column
                // of their set. Trace for kd = 3 with a large n: the first pass moves j1 from 5 to
                // 8 and j2 from 1 to 4, and the new rotation then sets nr = 1 and j1 = 4 = i + k -
                // 1.
                nr = 0;
                j1 = kdn + 2;
                j2 = 1;
                // The last two rows already lie inside the tridiagonal band.
                for (i = 1; i <= n - 2; i++)
                {
                    // Reduce row i to tridiagonal form.
                    for (k = kdn + 1; k >= 2; k--)
                    {
                        // Every pass moves the whole rotation set kdn columns further down, which
                        // chases each bulge one band width.
                        j1 += kdn;
                        j2 += kdn;
                        if (nr > 0)
                        {
                            // Annihilate the entries created outside the band, then apply the
                            // rotations from the right.
                            rowSelector.GenerateRotations(nr, ref ab, 1 + (j1 - 1) * ldab + abShift, inca, ref work, j1 + workShift, kd1, ref d, j1 + dShift, kd1);
                            // nr >= 2*kd - 1 changes only the loop order: many rotations are
                            // applied in batches along the band rows, few are applied one at a
                            // time across kdm1 entries.
                            if (nr >= 2 * kd - 1)
                            {
                                for (l = 1; l <= kd - 1; l++)
                                {
                                    seriesStore.ApplyRotations(nr, ref ab, l + 1 + (j1 - 1) * ldab + abShift, inca, ref ab, l + j1 * ldab + abShift, inca, d, j1 + dShift, work, j1 + workShift, kd1);
                                }
                            }
                            else
                            {
                                // jend is the column of the last rotation in the set j1, j1 + kd1,
                                // up to jend.
                                jend = j1 + (nr - 1) * kd1;
                                for (jinc = j1; jinc <= jend; jinc += kd1)
                                {
                                    blockCounter.ApplyRotation(kdm1, ref ab, 2 + (jinc - 1) * ldab + abShift, 1, ref ab, 1 + jinc * ldab + abShift, 1, d[jinc + dShift], work[jinc + workShift]);
                                }
                            }
                        }

                        // For k > 2 the entry k - 1 places off the diagonal must go; k == 2 is the
                        // superdiagonal, which stays.
                        if (k > 2)
                        {
                            // If i + k - 1 is beyond n, that column does not exist and no rotation
                            // is made, but nr and j1 still advance as at every k > 2.
                            if (k <= n - i + 1)
                            {
                                // Annihilate a(i, i+k-1) within the band and apply the rotation
                                // from the right.
                                branchIndexer.GenerateRotation(ab[kd - k + 3 + (i + k - 2) * ldab + abShift], ab[kd - k + 2 + (i + k - 1) * ldab + abShift], ref d[i + k - 1 + dShift], ref work[i + k - 1 + workShift], ref temp);
                                // r takes the place of a(i, i+k-2). The cosine and sine are kept
                                // at index i + k - 1 of d and work, where the next passes read
                                // them as the head of the set.
                                ab[kd - k + 3 + (i + k - 2) * ldab + abShift] = temp;
                                // This covers rows i+1 to i+k-3 of columns i+k-2 and i+k-1.
                                blockCounter.ApplyRotation(k - 3, ref ab, kd - k + 4 + (i + k - 2) * ldab + abShift, 1, ref ab, kd - k + 3 + (i + k - 1) * ldab + abShift, 1, d[i + k - 1 + dShift], work[i + k - 1 + workShift]);
                            }
                            // Stepping j1 back by kdn + 1 makes the new rotation the first one of
                            // the set.
                            nr++;
                            j1 = j1 - kdn - 1;
                        }

                        // Apply the rotations from both sides to the diagonal blocks, then from
                        // the left.
                        if (nr > 0)
                        {
                            dataFrame.ApplyTwoSided(nr, ref ab, kd1 + (j1 - 1) * ldab + abShift, ref ab, kd1 + j1 * ldab + abShift, ref ab, kd + j1 * ldab + abShift, inca, d, j1 + dShift, work, j1 + workShift, kd1);
                            if (2 * kd - 1 < nr)
                            {
                                for (l = 1; l <= kd - 1; l++)
                                {
                                    // When j2 + l passes n, the last rotation would reach past the
                                    // matrix, so it is left out of this band row.
                                    nrt = j2 + l > n ? nr - 1 : nr;
                                    if (nrt > 0)
                                    {
                                        seriesStore.ApplyRotations(nrt, ref ab, kd - l + (j1 + l) * ldab + abShift, inca, ref ab, kd - l + 1 + (j1 + l) * ldab + abShift, inca, d, j1 + dShift, work, j1 + workShift, kd1);
                                    }
                                }
                            }
                            else
                            {
                                // j1end is the column of the last rotation but one. The last
                                // rotation is applied separately with lend = min(kdm1, n - j2)
                                // entries, so for n = 10, j2 = 9 and kd = 3 only one entry is
                                // rotated.
                                j1end = j1 + kd1 * (nr - 2);
                                if (j1end >= j1)
                                {
                                    for (jin = j1; jin <= j1end; jin += kd1)
                                    {
                                        // The stride incx makes these rotations act along rows of
                                        // A, from the left.
                                        blockCounter.ApplyRotation(kd - 1, ref ab, kd - 1 + (jin + 1) * ldab + abShift, incx, ref ab, kd + (jin + 1) * ldab + abShift, incx, d[jin + dShift], work[jin + workShift]);
                                    }
                                }
                                lend = Math.Min(kdm1, n - j2);
                                last = j1end + kd1;
                                if (lend > 0)
                                {
                                    blockCounter.ApplyRotation(lend, ref ab, kd - 1 + (last + 1) * ldab + abShift, incx, ref ab, kd + (last + 1) * ldab + abShift, incx, d[last + dShift], work[last + workShift]);
                                }
                            }
                        }

                        if (wantQ)
                        {
                            // Accumulate the rotations in Q; started from the unit matrix, only
                            // the rows that can be nonzero are touched.
                            if (initQ)
                            {
                                // Rows of Q past iqend still hold the unit matrix and are never
                                // touched.
                                iqend = Math.Max(iqend, j2);
                                i2 = Math.Max(0, k - 3);
                                // iqaend bounds the last row that can be nonzero for the first
                                // rotation of the set. It gains kd for each later rotation and is
                                // capped at iqend.
                                iqaend = 1 + i * kd;
                                if (k == 2)
                                {
                                    iqaend += kd;
                                }
                                iqaend = Math.Min(iqaend, iqend);
                                for (j = j1; j <= j2; j += kd1)
                                {
                                    // The integer division moves ibl back one row every kdm1
                                    // rotations. iqb = j - ibl is therefore the first row that can
                                    // be nonzero, and nq rows from iqb are rotated.
                                    ibl = i - i2 / kdm1;
                                    i2++;
                                    iqb = Math.Max(1, j - ibl);
                                    nq = 1 + iqaend - iqb;
                                    iqaend = Math.Min(iqaend + kd, iqend);
                                    blockCounter.ApplyRotation(nq, ref q, iqb + (j - 1) * ldq + qShift, 1, ref q, iqb + j * ldq + qShift, 1, d[j + dShift], work[j + workShift]);
                                }
                            }
                            else
                            {
                                for (j = j1; j <= j2; j += kd1)
                                {
                                    // A caller-supplied q is dense, so all n rows are rotated.
                                    blockCounter.ApplyRotation(n, ref q, 1 + (j - 1) * ldq + qShift, 1, ref q, 1 + j * ldq + qShift, 1, d[j + dShift], work[j + workShift]);
                                }
                            }
                        }

                        if (j2 + kdn > n)
                        {
                            // Keep j2 within the matrix.
                            nr--;
                            j2 = j2 - kdn - 1;
                        }

                        for (j = j1; j <= j2; j += kd1)
                        {
                            // Create the entry a(j-1, j+kd) outside the band and keep it in work.
                            work[j + kd + workShift] = work[j + workShift] * ab[1 + (j + kd) * ldab + abShift];
                            // a(j, j+kd) is scaled by the cosine, and the sine times its old value
                            // becomes the new bulge.
                            ab[1 + (j + kd) * ldab + abShift] = d[j + dShift] * ab[1 + (j + kd) * ldab + abShift];
                        }
                    }
                }
            }

            for (i = 1; i <= n - 1; i++)
            {
                // The superdiagonal is read from band row kd. When kd is 0 there is none, and e is
                // set to zeros.
                e[i + eShift] = kd > 0 ? ab[kd + (i + 1) * ldab + abShift] : 0d;
            }
            for (i = 1; i <= n; i++)
            {
                // d has held the cosines up to this point, so the diagonal must be copied in last.
                d[i + dShift] = ab[kd1 + i * ldab + abShift];
            }
        }
        else
        {
            // The lower branch mirrors the upper one with rows and columns swapped. a(r, c) sits
            // in band row 1 + r - c, so the diagonal is row 1 and the outermost diagonal is row
            // kd1.
            if (kd > 1)
            {
                nr = 0;
                j1 = kdn + 2;
                j2 = 1;
                for (i = 1; i <= n - 2; i++)
                {
                    // Reduce column i to tridiagonal form.
                    for (k = kdn + 1; k >= 2; k--)
                    {
                        j1 += kdn;
                        j2 += kdn;
                        if (nr > 0)
                        {
                            rowSelector.GenerateRotations(nr, ref ab, kd1 + (j1 - kd1) * ldab + abShift, inca, ref work, j1 + workShift, kd1, ref d, j1 + dShift, kd1);
                            // Here the batched order needs nr strictly greater than 2*kd - 1.
                            if (nr > 2 * kd - 1)
                            {
                                for (l = 1; l <= kd - 1; l++)
                                {
                                    seriesStore.ApplyRotations(nr, ref ab, kd1 - l + (j1 - kd1 + l) * ldab + abShift, inca, ref ab, kd1 - l + 1 + (j1 - kd1 + l) * ldab + abShift, inca, d, j1 + dShift, work, j1 + workShift, kd1);
                                }
                            }
                            else
                            {
                                jend = j1 + kd1 * (nr - 1);
                                for (jinc = j1; jinc <= jend; jinc += kd1)
                                {
                                    blockCounter.ApplyRotation(kdm1, ref ab, kd + (jinc - kd) * ldab + abShift, incx, ref ab, kd1 + (jinc - kd) * ldab + abShift, incx, d[jinc + dShift], work[jinc + workShift]);
                                }
                            }
                        }

                        if (k > 2)
                        {
                            if (k <= n - i + 1)
                            {
                                // Annihilate a(i+k-1, i) within the band and apply the rotation
                                // from the left.
                                branchIndexer.GenerateRotation(ab[k - 1 + i * ldab + abShift], ab[k + i * ldab + abShift], ref d[i + k - 1 + dShift], ref work[i + k - 1 + workShift], ref temp);
                                ab[k - 1 + i * ldab + abShift] = temp;
                                // The stride ldab - 1 runs along rows i+k-2 and i+k-1, covering
                                // columns i+1 to i+k-3.
                                blockCounter.ApplyRotation(k - 3, ref ab, k - 2 + (i + 1) * ldab + abShift, ldab - 1, ref ab, k - 1 + (i + 1) * ldab + abShift, ldab - 1, d[i + k - 1 + dShift], work[i + k - 1 + workShift]);
                            }
                            nr++;
                            j1 = j1 - kdn - 1;
                        }

                        // Apply the rotations from both sides to the diagonal blocks, then from
                        // the right.
                        if (nr > 0)
                        {
                            dataFrame.ApplyTwoSided(nr, ref ab, 1 + (j1 - 1) * ldab + abShift, ref ab, 1 + j1 * ldab + abShift, ref ab, 2 + (j1 - 1) * ldab + abShift, inca, d, j1 + dShift, work, j1 + workShift, kd1);
                            if (nr > 2 * kd - 1)
                            {
                                for (l = 1; l <= kd - 1; l++)
                                {
                                    // Same reason as in the upper branch: the last rotation is
                                    // skipped where it would reach past n.
                                    nrt = j2 + l > n ? nr - 1 : nr;
                                    if (nrt > 0)
                                    {
                                        seriesStore.ApplyRotations(nrt, ref ab, l + 2 + (j1 - 1) * ldab + abShift, inca, ref ab, l + 1 + j1 * ldab + abShift, inca, d, j1 + dShift, work, j1 + workShift, kd1);
                                    }
                                }
                            }
                            else
                            {
                                j1end = j1 + kd1 * (nr - 2);
                                if (j1end >= j1)
                                {
                                    for (j1inc = j1; j1inc <= j1end; j1inc += kd1)
                                    {
                                        blockCounter.ApplyRotation(kdm1, ref ab, 3 + (j1inc - 1) * ldab + abShift, 1, ref ab, 2 + j1inc * ldab + abShift, 1, d[j1inc + dShift], work[j1inc + workShift]);
                                    }
                                }
                                // The last rotation covers at most n - j2 entries.
                                lend = Math.Min(kdm1, n - j2);
                                last = j1end + kd1;
                                if (lend > 0)
                                {
                                    blockCounter.ApplyRotation(lend, ref ab, 3 + (last - 1) * ldab + abShift, 1, ref ab, 2 + last * ldab + abShift, 1, d[last + dShift], work[last + workShift]);
                                }
                            }
                        }

                        if (wantQ)
                        {
                            // The row bounds are the same as for the upper storage.
                            if (initQ)
                            {
                                iqend = Math.Max(iqend, j2);
                                i2 = Math.Max(0, k - 3);
                                iqaend = 1 + i * kd;
                                if (k == 2)
                                {
                                    iqaend += kd;
                                }
                                iqaend = Math.Min(iqaend, iqend);
                                for (j = j1; j <= j2; j += kd1)
                                {
                                    ibl = i - i2 / kdm1;
                                    i2++;
                                    iqb = Math.Max(1, j - ibl);
                                    nq = 1 + iqaend - iqb;
                                    iqaend = Math.Min(iqaend + kd, iqend);
                                    blockCounter.ApplyRotation(nq, ref q, iqb + (j - 1) * ldq + qShift, 1, ref q, iqb + j * ldq + qShift, 1, d[j + dShift], work[j + workShift]);
                                }
                            }
                            else
                            {
                                for (j = j1; j <= j2; j += kd1)
                                {
                                    blockCounter.ApplyRotation(n, ref q, 1 + (j - 1) * ldq + qShift, 1, ref q, 1 + j * ldq + qShift, 1, d[j + dShift], work[j + workShift]);
                                }
                            }
                        }

                        if (j2 + kdn > n)
                        {
                            // The bulge of the last rotation would fall outside the matrix.
                            nr--;
                            j2 = j2 - kdn - 1;
                        }

                        for (j = j1; j <= j2; j += kd1)
                        {
                            // Create the entry a(j+kd, j-1) outside the band and keep it in work.
                            work[j + kd + workShift] = work[j + workShift] * ab[kd1 + j * ldab + abShift];
                            // The out-of-band product is stored in work[j + kd], and a(j+kd, j)
                            // keeps the cosine-scaled part.
                            ab[kd1 + j * ldab + abShift] = d[j + dShift] * ab[kd1 + j * ldab + abShift];
                        }
                    }
                }
            }

            // The subdiagonal comes from band row 2.
            for (i = 1; i <= n - 1; i++)
            {
                e[i + eShift] = kd > 0 ? ab[2 + i * ldab + abShift] : 0d;
            }
            for (i = 1; i <= n; i++)
            {
                // The diagonal comes from band row 1, again read after the cosines are no longer
                // needed.
                d[i + dShift] = ab[1 + i * ldab + abShift];
            }
        }
    }
}
