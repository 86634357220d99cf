/*
 * Fills new rows of a dense matrix with points placed inside quadrilaterals, each a bilinear blend
 * of the quad's four corner rows. InterpolateColumns walks every column of coord and hands its
 * offset to InterpolateQuad. InterpolateQuad reads four corner indices at that offset and writes n
 * by n interior points. It records each new point's index back into coord and stores its blended
 * values in consecutive rows of @in starting at cr. When all four corners have positive finite
 * weights in nb, the points are spaced by those weights instead of evenly.
 */
using devDept.Meshing;

internal static partial class ContourExtractor
{
    //-----------------------
    // point placement
    //-----------------------

    public static void InterpolateQuad<T, V>(dense2D<T> @in, uint bo, dense2D<V> coord, uint m, uint n, uint cr, ResizableVector<T> nb)
       where T : new()
       where V : new()
    {
        uint bin = nb.DefaultTag;
        uint di, ei, fi, gi;
        double dv, ev, fv, gv;
        MutableScalar dd, ee, ff, gg;
        uint sz = nb.GetRowCount();
        uint u, vc, cc;
        vector_fixed<T> dd3, ee3, ff3, cd3;
        double rb, pb, zb, eb;
        bool kl;
        uint nl = @in.ld();

        // Four consecutive entries from offset bo are the corner node indices, taken in order
        // around the quad as d, e, f, g.
        uint coa = (dynamic)coord.getAt(bo),
            cob = (dynamic)coord.getAt(bo + 1),
            coc = (dynamic)coord.getAt(bo + 2),
            cod = (dynamic)coord.getAt(bo + 3);

        di = @in.data_col(coa);
        ei = @in.data_col(cob);
        fi = @in.data_col(coc);
        gi = @in.data_col(cod);
        // write coordinate of new data point
        cc = @in.data_col(cr);

        dd3 = new vector_fixed<T>(bin);
        cd3 = new vector_fixed<T>(bin);
        ee3 = new vector_fixed<T>(bin);
        ff3 = new vector_fixed<T>(bin);
        dd = new MutableScalar(0.0);
        ee = new MutableScalar(0.0);
        ff = new MutableScalar(0.0);
        gg = new MutableScalar(0.0);

        kl = false;

        // Edge vectors for d-e, e-f, g-f and d-g, which InterpolateBounds uses along with the
        // corner weights.
        VectorMath.SubtractDenseRows<T>(ei, @in, di, @in, 0, dd3, bin);
        VectorMath.SubtractDenseRows<T>(fi, @in, ei, @in, 0, cd3, bin);
        VectorMath.SubtractDenseRows<T>(fi, @in, gi, @in, 0, ee3, bin);
        VectorMath.SubtractDenseRows<T>(gi, @in, di, @in, 0, ff3, bin);

        // Weights are read only when all four corner indices lie inside nb; otherwise kl
        // stays false and the uniform spacing is used.
        if (sz > coa && sz > cob && sz > coc && sz > cod)
        {
            nb.get_val(coa, dd);
            nb.get_val(cob, ee);
            nb.get_val(coc, ff);
            nb.get_val(cod, gg);
            kl = dd.IsPositiveFinite() && ee.IsPositiveFinite() && ff.IsPositiveFinite() && gg.IsPositiveFinite();
        }

        // move index past coordinates 
        bo = bo + 4 + 4 * m;
        // loop over number of rows of rbf grid
        for (u = 0; u < n; ++u)
        {
            // loop over number of columns of rbf grid
            for (vc = 0; vc < n; ++vc)
            {
                // pick a grid point
                coord.insert(bo, (dynamic)cr);
                // bo and cr both advance once per grid point, so n*n indices are inserted and n*n
                // rows are written.
                ++bo;
                ++cr; // move pointer

                // compute coordinates in unit space (parameter space in bilinear patch)
                // as covered by grid
                dv = (vc + 1.0) / (n + 1.0);
                // Only interior parameters occur; for n=3 each of dv and ev takes 0.25, 0.5 and
                // 0.75, never 0 or 1.
                ev = (u + 1.0) / (n + 1.0);
                if (kl)
                {
                    fv = SegmentSampler.InterpolateBounds<T>(dd3, dv, dd, ee);
                    gv = SegmentSampler.InterpolateBounds<T>(ee3, dv, gg, ff);
                    rb = SegmentSampler.InterpolateBounds<T>(ff3, ev, dd, gg);
                    zb = SegmentSampler.InterpolateBounds<T>(cd3, ev, ee, ff);

                    // dv and ev become the intersection of two lines, one joining the points fv
                    // and gv on the d-e and g-f edges, the other joining rb and zb on the d-g and
                    // e-f edges.
                    pb = 1.0 - (fv - gv) * (rb - zb);
                    dv = (fv - rb * (fv - gv)) / pb;
                    ev = (rb - fv * (rb - zb)) / pb;
                }

                // The target row is zeroed first because the four steps below only add into it.
                VectorMath2.FillDenseRange<double, T>(0.0, cc, @in, bin);
                // The four weights sum to 1; at dv=ev=0.5 each corner contributes 0.25.
                eb = (1.0 - dv) * (1.0 - ev);

                VectorMath.AddScaledDenseRun((dynamic)eb, di, @in, cc, @in, bin);
                eb = dv * (1.0 - ev);

                VectorMath.AddScaledDenseRun((dynamic)eb, ei, @in, cc, @in, bin);
                eb = dv * ev;

                VectorMath.AddScaledDenseRun((dynamic)eb, fi, @in, cc, @in, bin);
                eb = (1.0 - dv) * ev;

                VectorMath.AddScaledDenseRun((dynamic)eb, gi, @in, cc, @in, bin);

                // Output rows are taken to lie nl apart, the leading dimension of @in.
                cc += nl;  // move pointer
            }
        }
    }

    public static void InterpolateColumns<T, V>(dense2D<T> @in, dense2D<V> coord, uint stride, uint dim, uint n, ResizableVector<T> tmp)
       where T : new()
       where V : new()
    {
        uint stop = coord.cols();
        uint das = 0;
        for (uint dind = 0; dind < stop; ++dind)
        {
            das = coord.data_col(dind);
            // stride becomes InterpolateQuad's m, dim becomes its grid size, and n becomes the
            // starting row cr for every column.
            InterpolateQuad<T, V>(@in, das, coord, stride, dim, n, tmp);
        }
    }
}
