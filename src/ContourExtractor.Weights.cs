/*
 * Generates interior sample points for one triangle, writing them into new columns of A and
 * appending their indices to conn. The triangle's three vertex indices are read from conn at i,
 * and each vertex's column in A is located. Each new point is the third vertex plus weighted
 * multiples of the two edge vectors from it. If Nbin holds positive finite values for all three
 * vertices, the weights are first passed through SegmentSampler.InterpolateBounds.
 */
using devDept.Meshing;

internal static partial class ContourExtractor
{
    /// <summary>
    /// n selects how many points are written, starting at column k. Only n == 1 and n == 3 write
    /// anything.
    /// </summary>
    static public void FillWeights<T, V>(dense2D<T> A, uint i, dense2D<V> conn, uint m, uint n, uint k, ResizableVector<T> Nbin) where T : new() where V : new()
    {
        uint Nd = Nbin.DefaultTag;
        uint destCol;
        double alfa1, alfa2;
        MutableScalar wx;
        vector_fixed<T> x1, x2;
        MutableScalar temp1, temp2;
        bool usouCotas;
        dynamic t1, t2, t3;
        uint binCount = Nbin.GetRowCount();
        uint t1h, t2h, t3h;
        uint lda = A.ld();
        // The three consecutive entries at i, i+1 and i+2 are the triangle's vertex indices. Their
        // columns in A give Pt1, Pt2 and Pt3.
        dynamic first = conn.getAt(i);
        t1h = first;
        dynamic second = conn.getAt(i + 1);
        t2h = second;
        dynamic third = conn.getAt(i + 2);
        t3h = third;
        uint Pt1, Pt2, Pt3;
        Pt1 = A.data_col(t1h);
        Pt2 = A.data_col(t2h);
        Pt3 = A.data_col(t3h);
        destCol = A.data_col(k);
        x1 = new vector_fixed<T>(Nd);
        x2 = new vector_fixed<T>(Nd);
        temp1 = new MutableScalar(0.0);
        temp2 = new MutableScalar(0.0);
        wx = new MutableScalar(0.0);
        usouCotas = false;
        // x1 = P1 - P3 and x2 = P2 - P3 over Nd entries, so each point is P3 + alfa1*x1 +
        // alfa2*x2.
        VectorMath.SubtractDenseRows<T>(Pt1, A, Pt3, A, 0, x1, Nd);
        VectorMath.SubtractDenseRows<T>(Pt2, A, Pt3, A, 0, x2, Nd);
        // Nbin is read only when every vertex index is below its row count; otherwise usouCotas
        // stays false and the plain weights are used.
        if (binCount > t1h && binCount > t2h && binCount > t3h)
        {
            Nbin.get_val(t1h, temp1);
            Nbin.get_val(t2h, temp2);
            Nbin.get_val(t3h, wx);
            usouCotas = temp1.IsPositiveFinite() && temp2.IsPositiveFinite() && wx.IsPositiveFinite();
        }
        // The insert position skips the three vertex entries plus 3*m further entries.
        i = i + (3 + (3 * m));
        // With weights 1/3 and 1/3, P3 + (P1-P3)/3 + (P2-P3)/3 gives (P1+P2+P3)/3, the centroid.
        if (n == 1)
        {
            t1 = k;
            conn.insert(i, t1);
            i++;
            k++;
            alfa1 = alfa2 = 1.0 / 3.0;
            if (usouCotas)
            {
                alfa1 = SegmentSampler.InterpolateBounds<T>(x1, alfa1, wx, temp1);
                alfa2 = SegmentSampler.InterpolateBounds<T>(x2, alfa2, wx, temp2);
            }
            t2 = alfa1;
            t3 = alfa2;
            // The column is first set to P3, then both scaled edges are added to it.
            VectorMath.CopyDense2DRange<T>(Pt3, A, destCol, A, Nd);

            VectorMath.AddScaledBlock(t2, 0, x1, destCol, A, Nd);
            VectorMath.AddScaledBlock(t3, 0, x2, destCol, A, Nd);
            return;
        }
        // Three points are written with weights (1/6,1/6), (1/3,1/6) and (1/6,1/3), each at a
        // fresh index k.
        if (n == 3)
        {
            t1 = k;
            conn.insert(i, t1);
            i++;
            k++;
            alfa1 = alfa2 = 1.0 / 6.0;
            if (usouCotas)
            {
                alfa1 = SegmentSampler.InterpolateBounds<T>(x1, alfa1, wx, temp1);
                alfa2 = SegmentSampler.InterpolateBounds<T>(x2, alfa2, wx, temp2);
            }
            t2 = alfa1;
            t3 = alfa2;
            VectorMath.CopyDense2DRange<T>(Pt3, A, destCol, A, Nd);

            VectorMath.AddScaledBlock(t2, 0, x1, destCol, A, Nd);
            VectorMath.AddScaledBlock(t3, 0, x2, destCol, A, Nd);

            t1 = k;
            conn.insert(i, t1);
            i++;
            k++;
            // Consecutive new points occupy adjacent columns, lda apart.
            destCol = destCol + lda;
            alfa1 = 1.0 / 3.0;
            alfa2 = 1.0 / 6.0;
            if (usouCotas)
            {
                alfa1 = SegmentSampler.InterpolateBounds<T>(x1, alfa1, wx, temp1);
                alfa2 = SegmentSampler.InterpolateBounds<T>(x2, alfa2, wx, temp2);
            }
            t2 = alfa1;
            t3 = alfa2;
            VectorMath.CopyDense2DRange<T>(Pt3, A, destCol, A, Nd);

            VectorMath.AddScaledBlock(t2, 0, x1, destCol, A, Nd);
            VectorMath.AddScaledBlock(t3, 0, x2, destCol, A, Nd);

            t1 = k;
            conn.insert(i, t1);
            i++;
            k++;
            destCol = destCol + lda;
            // Last point, weighted toward P2.
            alfa1 = 1.0 / 6.0;
            alfa2 = 1.0 / 3.0;
            if (usouCotas)
            {
                alfa1 = SegmentSampler.InterpolateBounds<T>(x1, alfa1, wx, temp1);
                alfa2 = SegmentSampler.InterpolateBounds<T>(x2, alfa2, wx, temp2);
            }
            t2 = alfa1;
            t3 = alfa2;
            VectorMath.CopyDense2DRange<T>(Pt3, A, destCol, A, Nd);

            VectorMath.AddScaledBlock(t2, 0, x1, destCol, A, Nd);
            VectorMath.AddScaledBlock(t3, 0, x2, destCol, A, Nd);
        }
    }
}
