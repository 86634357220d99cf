/*
 * Computes measures of triangles: signed or unsigned doubled area, corner angles and a shape
 * quality clamped to [-1, 1]. The triangles' entries are read from table a and a connectivity
 * vector j, which holds three entries per element starting at offset i. BuildElementMatrix fills a
 * two-column edge matrix that the determinant and quality code then reads, while the corner code
 * reads coordinates from a directly. Members are invoked and T values are combined through dynamic
 * call sites, held in three nested static caches, one per closed generic type. A row count of
 * exactly 2 selects the planar path, and any other count selects the spatial one.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal sealed partial class DynamicPredicates<T0> : IMeshContext 
    where T0 : new()
{
/// <summary>
/// Fills the two columns of m from the element's three entries in j. Column 0 comes from a static
/// VectorMath member that is given values looked up in a for the first and third entries. Column 1
/// comes from a second such member, given values for the second and third entries. Both member
/// names come from BinderNames, so the third entry is the shared vertex of both columns. m must
/// already have a.rows() rows and two columns.
/// </summary>
public static void BuildElementMatrix<T> (devDept.Meshing.dense2D <T> a, uint i , devDept.Meshing.vector_fixed <T0> j, devDept.Meshing.matrix_fixed <T> m)  
    where T : new()
{
    object n;
    object p;
    object s;
    // Reads j[i], j[i + 1] and j[i + 2], so i + 2 must lie inside j. The three entries are boxed
    // into object so that the dynamic sites below can take them.
    n = j[i];
    p = j[i + 1u];
    s = j[i + 2u];
    // Each site is built only when its cached field is still null, so only the first call per T
    // pays for binding. Later calls reuse the site and its cached rules.
    if ((DynamicPredicates<T0>.DenseCopySites<T>.CopyBlock == null)) {
        DynamicPredicates<T0>.DenseCopySites<T>.CopyBlock = CallSite<Action<CallSite, System.Type, object, 
          devDept.Meshing.dense2D<T>, object, devDept.Meshing.dense2D<T>, uint, 
          devDept.Meshing.matrix_fixed<T>, uint>>.Create(Binder.InvokeMember(
          CSharpBinderFlags.ResultDiscarded, BinderNames.GetName(-100409577), null, 
          typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | 
            CSharpArgumentInfoFlags.IsStaticType, null), 
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), 
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null)}));
    }
    if ((DynamicPredicates<T0>.DenseCopySites<T>.CopyGetFirst == null)) {
        DynamicPredicates<T0>.DenseCopySites<T>.CopyGetFirst = CallSite<Func<CallSite, 
          devDept.Meshing.dense2D<T>, object, object>>.Create(Binder.InvokeMember(
          CSharpBinderFlags.None, BinderNames.GetName(-100409572), null, 
          typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
            null)}));
    }
    if ((DynamicPredicates<T0>.DenseCopySites<T>.CopyGetSecond == null)) {
        DynamicPredicates<T0>.DenseCopySites<T>.CopyGetSecond = CallSite<Func<CallSite, 
          devDept.Meshing.dense2D<T>, object, object>>.Create(Binder.InvokeMember(
          CSharpBinderFlags.None, BinderNames.GetName(-100409591), null, 
          typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
            null)}));
    }
    // Invokes the member on the static type VectorMath (the IsStaticType flag), with the results
    // of the two lookups, the table a twice, column 0 of m, m itself and its row count. The result
    // is discarded.
    DynamicPredicates<T0>.DenseCopySites<T>.CopyBlock.Target(DynamicPredicates<T0>.DenseCopySites<T>.CopyBlock, typeof(VectorMath), DynamicPredicates<T0>.DenseCopySites<T>.CopyGetFirst.Target(
      DynamicPredicates<T0>.DenseCopySites<T>.CopyGetFirst, a, n), a, DynamicPredicates<T0>.DenseCopySites<T>.CopyGetSecond.Target(DynamicPredicates<T0>.DenseCopySites<T>.CopyGetSecond, 
      a, s), a, m.data_col(0u), m, m.rows());
    // This second block mirrors the first. It uses its own sites, member names and lookups, and
    // writes column 1 instead of column 0.
    if ((DynamicPredicates<T0>.DenseCopySites<T>.CopyBlockTwo == null)) {
        DynamicPredicates<T0>.DenseCopySites<T>.CopyBlockTwo = CallSite<Action<CallSite, System.Type, object, 
          devDept.Meshing.dense2D<T>, object, devDept.Meshing.dense2D<T>, uint, 
          devDept.Meshing.matrix_fixed<T>, uint>>.Create(Binder.InvokeMember(
          CSharpBinderFlags.ResultDiscarded, BinderNames.GetName(-100409482), null, 
          typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | 
            CSharpArgumentInfoFlags.IsStaticType, null), 
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), 
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null)}));
    }
    if ((DynamicPredicates<T0>.DenseCopySites<T>.CopyGetThird == null)) {
        DynamicPredicates<T0>.DenseCopySites<T>.CopyGetThird = CallSite<Func<CallSite, 
          devDept.Meshing.dense2D<T>, object, object>>.Create(Binder.InvokeMember(
          CSharpBinderFlags.None, BinderNames.GetName(-100409501), null, 
          typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
            null)}));
    }
    if ((DynamicPredicates<T0>.DenseCopySites<T>.CopyGetFourth == null)) {
        DynamicPredicates<T0>.DenseCopySites<T>.CopyGetFourth = CallSite<Func<CallSite, 
          devDept.Meshing.dense2D<T>, object, object>>.Create(Binder.InvokeMember(
          CSharpBinderFlags.None, BinderNames.GetName(-100409496), null, 
          typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
            null)}));
    }
    // Pairs the second entry p with the shared third entry s. Swapping p and s here would reverse
    // the edge direction and flip the sign of Determinant2D.
    DynamicPredicates<T0>.DenseCopySites<T>.CopyBlockTwo.Target(DynamicPredicates<T0>.DenseCopySites<T>.CopyBlockTwo, typeof(VectorMath), DynamicPredicates<T0>.DenseCopySites<T>.CopyGetThird.Target(
      DynamicPredicates<T0>.DenseCopySites<T>.CopyGetThird, a, p), a, DynamicPredicates<T0>.DenseCopySites<T>.CopyGetFourth.Target(DynamicPredicates<T0>.DenseCopySites<T>.CopyGetFourth, 
      a, s), a, m.data_col(1u), m, m.rows());
}

/// <summary>
/// Returns twice the triangle's area. For a two-row table, the value is the signed 2x2 determinant,
/// positive when the columns turn counter-clockwise. For any other row count, it is the unsigned
/// length of the cross product. For example, columns (1,0) and (0,1) give 1, so the area is 0.5.
/// </summary>
public static double ComputeElementMeasure<T> (devDept.Meshing.dense2D <T> a, uint i, devDept.Meshing.vector_fixed <T0> j)  
    where T : new()
{
    double m1;
    devDept.Meshing.matrix_fixed <T> n;
    devDept.Meshing.matrix_fixed <T> p;
    m1 = 0d;
    // Only a row count of exactly 2 takes the planar branch. Every other count builds a 3x2
    // matrix, so a table with more than three rows still uses three rows.
    if ((a.rows() == 2u)) {
        n = new devDept.Meshing.matrix_fixed <T>(2u, 2u);
        DynamicPredicates<T0>.BuildElementMatrix <T>(a, i, j, n);
        m1 = DynamicPredicates<T>.Determinant2D <T>(n);
    }
    else {
        p = new devDept.Meshing.matrix_fixed <T>(3u, 2u);
        DynamicPredicates<T0>.BuildElementMatrix <T>(a, i, j, p);

        m1 = DynamicPredicates<T>.Determinant3D <T>(p);
    }

    return m1;
}

/// <summary>
/// Returns the angle in radians at corner m (0, 1 or 2) of the element at offset i. The three
/// vertex entries are turned into coordinate offsets through dynamic lookups on a, and the planar
/// or spatial angle routine is then applied.
/// </summary>
public static double ComputeCornerMeasure<T> (devDept.Meshing.dense2D <T> a, uint i, devDept.Meshing.vector_fixed <T0> j, uint m)  
    where T : new()
{
    // p lists the other two corners in cyclic order. Corner m uses entries p[m] and p[m + 1], so m
    // = 0 gives 1,2, m = 1 gives 2,0 and m = 2 gives 0,1. An m of 3 or more would read past the
    // end of p and throw.
    double n; var p = new uint[] {1u, 2u, 0u, 1u}; uint s; uint v; uint x;
    if ((DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeA == null)) {
        DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeA = CallSite<Func<CallSite, object, uint>>.Create(
          Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicPredicates<T0>)));
    }
    if ((DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetA == null)) {
        DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetA = CallSite<Func<CallSite, 
          devDept.Meshing.dense2D<T>, object, object>>.Create(Binder.InvokeMember(
          CSharpBinderFlags.None, BinderNames.GetName(-100409534), null, 
          typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
            null)}));
    }
    // A dynamic member call on a maps the entry j[i + m] to an object, and the IndexSize site
    // converts it to uint. This gives s, the offset of the corner's own coordinates. A value that
    // cannot convert to uint makes the binder throw at run time.
    s = DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeA.Target(DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeA, DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetA.Target(
      DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetA, a, j[i + m]));
    if ((DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeB == null)) {
        DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeB = CallSite<Func<CallSite, object, uint>>.Create(
          Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicPredicates<T0>)));
    }
    if ((DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetB == null)) {
        DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetB = CallSite<Func<CallSite, 
          devDept.Meshing.dense2D<T>, object, object>>.Create(Binder.InvokeMember(
          CSharpBinderFlags.None, BinderNames.GetName(-100409521), null, 
          typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
            null)}));
    }
    // Gives v, the offset of the next vertex in cyclic order, which is the first edge's far end.
    v = DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeB.Target(DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeB, DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetB.Target(
      DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetB, a, j[i + p[(int)m]]));
    if ((DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeC == null)) {
        DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeC = CallSite<Func<CallSite, object, uint>>.Create(
          Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicPredicates<T0>)));
    }
    if ((DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetC == null)) {
        DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetC = CallSite<Func<CallSite, 
          devDept.Meshing.dense2D<T>, object, object>>.Create(Binder.InvokeMember(
          CSharpBinderFlags.None, BinderNames.GetName(-100409420), null, 
          typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
          CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
            null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
            null)}));
    }
    // Gives x, the offset of the vertex after that, which is the second edge's far end. Together
    // with v it fixes the turn direction that gives CornerAngle2D its sign.
    x = DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeC.Target(DynamicPredicates<T0>.DenseIndexSites<T>.IndexSizeC, DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetC.Target(
      DynamicPredicates<T0>.DenseIndexSites<T>.IndexGetC, a, j[i + p[(int)m + 1]]));
    n = 0d;
    // In the plane, a counter-clockwise element gives positive angles and a clockwise one negative
    // angles. In space, the angle is always in [0, π].
    if ((a.rows() == 2u)) {
        n = DynamicPredicates<T0>.CornerAngle2D <T>(s, v, x, a);
    }
     else {
         n = DynamicPredicates<T0>.CornerAngle3D <T>(s, v, x, a);
     }

    return n;
}

/// <summary>
/// Returns the smallest corner angle over VertexCount2 corners. If that count is zero, the loop
/// never runs and double.MaxValue comes back. ComputeCornerMeasure only accepts corner indices up
/// to 2, so the count must not exceed 3.
/// </summary>
public static double MinCornerMeasure<T> (devDept.Meshing.dense2D <T> a, uint i, devDept.Meshing.vector_fixed <T0> j)  
    where T : new()
{
    // Starting at double.MaxValue lets any real angle replace it on the first comparison.
    double m = double.MaxValue;
    double n;
    // VertexCount2.Value is boxed and converted to uint. A negative or non-integral value throws
    // from Convert.ToUInt32 rather than wrapping around.
    uint p = System.Convert.ToUInt32((object)DynamicPredicates<T0>.VertexCount2.Value);
    uint s;
    // In the plane, a clockwise element gives negative angles, so its minimum is negative. This
    // lets callers detect inverted elements by sign.
    for (s = 0u; (s < p); s++) {
        n = DynamicPredicates<T0>.ComputeCornerMeasure <T>(a, i, j, s);
        if ((n < m)) {
            m = n;
        }
    }

    return m;
}

/// <summary>
/// Scores the triangle as 2√3 × twice its area ÷ (longest side × perimeter). An equilateral
/// triangle scores exactly 1, smaller angles push the score toward 0, and a clockwise planar
/// triangle scores negative.
/// </summary>
private static double GetShapeQuality<T> (devDept.Meshing.matrix_fixed <T> a)  
    where T : new()
{
    double m, n, p;
    double s2;
    double result;
    double scale;
    // 3.4641016151377544 is 2√3, the factor that maps the equilateral ratio to 1. With side L,
    // twice the area is (√3/2)L² and the longest side times the perimeter is 3L². Their ratio is
    // √3/6, and √3/6 × 2√3 = 1.
    scale = 3.4641016151377544d;
    n = 0;
    p = 0;
    m = 0;
    result = 0d;
    double v;
    // ComputeEdgeTerms sorts the sides into n ≥ p ≥ m and returns twice the area, signed only for
    // a 2x2 matrix.
    v = DynamicPredicates<T0>.ComputeEdgeTerms <T>(a, ref n, ref p, ref m);
    // s2 is the perimeter. For a 3-4-5 right triangle, s2 = 12, n becomes 5 × 12 = 60, v is 12,
    // and the result is 2√3 × 12 / 60 ≈ 0.693.
    s2 = m + p + n;
    n *= s2;
    // When every edge has zero length, n is 0 and the result stays 0 instead of dividing by zero.
    if ((n > 0d)) {
        result = scale * (v / n);
    }
     
    // The clamps keep the score in [-1, 1] when rounding pushes a near-equilateral triangle
    // slightly past 1.
    if ((result > 1d)) {
        result = 1d;
    }
     
    if ((result < -1d)) {
        result = -1d;
    }
     

    return result;
}

/// <summary>
/// This overload takes connectivity as a dense2D of T0 and fills the edge matrix through
/// ScatterTriangleColumns instead of BuildElementMatrix. The quality step and its range are the
/// same.
/// </summary>
public static double geometric_quality<T> (devDept.Meshing.dense2D <T> a, uint i, devDept.Meshing.dense2D <T0> j)  
    where T : new()
{
    double m1;
    devDept.Meshing.matrix_fixed <T> n;
    devDept.Meshing.matrix_fixed <T> p;
    m1 = 0d;
    if ((a.rows() == 2u)) {
        n = new devDept.Meshing.matrix_fixed <T>(2u, 2u);
        DynamicPredicates<T0>.ScatterTriangleColumns <T>(a, i, j, n);
        m1 = DynamicPredicates<T0>.GetShapeQuality <T>(n);
    }
    else {
        p = new devDept.Meshing.matrix_fixed <T>(3u, 2u);
        DynamicPredicates<T0>.ScatterTriangleColumns <T>(a, i, j, p);
        m1 = DynamicPredicates<T0>.GetShapeQuality <T>(p);
    }
     

    return m1;
}

/// <summary>
/// Signed determinant of a 2x2 edge matrix: twice the signed area of the triangle.
/// </summary>
public static double Determinant2D<T> (devDept.Meshing.matrix_fixed <T> a)
    where T : new()
{
    // Reads a(0,0)·a(1,1) − a(1,0)·a(0,1). With columns (3,0) and (0,4), this gives 3·4 − 0·0 =
    // 12.
    return System.Convert.ToDouble(a.functorMethod(0u, 0u)) * System.Convert.ToDouble(a.functorMethod(1u, 1u))
         - System.Convert.ToDouble(a.functorMethod(1u, 0u)) * System.Convert.ToDouble(a.functorMethod(0u, 1u));
}

/// <summary>
/// Measure of a 3x2 edge matrix: the length of the cross product of its two columns, twice the
/// area of the triangle. It has no sign.
/// </summary>
public static double Determinant3D<T> (devDept.Meshing.matrix_fixed <T> a)
    where T : new()
{
    double[] u = new double[3], v = new double[3];
    for (uint r = 0u; r < 3u; r++) {
        u[r] = System.Convert.ToDouble(a.functorMethod(r, 0u));
        v[r] = System.Convert.ToDouble(a.functorMethod(r, 1u));
    }
    // These are the components of the cross product of column 0 and column 1. Its length is
    // |u||v|·sin of the angle between the columns.
    double x = u[1] * v[2] - u[2] * v[1];
    double y = u[2] * v[0] - u[0] * v[2];
    double z = u[0] * v[1] - u[1] * v[0];
    return Math.Sqrt(x * x + y * y + z * z);
}

/// <summary>
/// Angle, in radians, at the vertex whose coordinates start at s, between the edges toward the
/// vertices at v and x of the planar table a. It is signed: negative when v, x turn clockwise.
/// </summary>
public static double CornerAngle2D<T> (uint s, uint v, uint x, devDept.Meshing.dense2D <T> a)
    where T : new()
{
    // s, v and x are offsets into a as read by getAt, with y stored at the next offset. Both edge
    // vectors start at the vertex at s.
    double ux = System.Convert.ToDouble(a.getAt(v)) - System.Convert.ToDouble(a.getAt(s));
    double uy = System.Convert.ToDouble(a.getAt(v + 1u)) - System.Convert.ToDouble(a.getAt(s + 1u));
    double wx = System.Convert.ToDouble(a.getAt(x)) - System.Convert.ToDouble(a.getAt(s));
    double wy = System.Convert.ToDouble(a.getAt(x + 1u)) - System.Convert.ToDouble(a.getAt(s + 1u));
    // Atan2 of the cross and dot products gives an angle in (−π, π]. For s at (0,0), v at (1,0)
    // and x at (0,1), cross is 1 and dot is 0, so the result is π/2. Swapping v and x gives −π/2.
    return Math.Atan2(ux * wy - uy * wx, ux * wx + uy * wy);
}

/// <summary>
/// Angle, in radians and without sign, at the vertex whose coordinates start at s, between the
/// edges toward the vertices at v and x of the spatial table a.
/// </summary>
public static double CornerAngle3D<T> (uint s, uint v, uint x, devDept.Meshing.dense2D <T> a)
    where T : new()
{
    double[] u = new double[3], w = new double[3];
    for (uint r = 0u; r < 3u; r++) {
        // Each vertex has three coordinates at consecutive offsets, starting at its offset.
        u[r] = System.Convert.ToDouble(a.getAt(v + r)) - System.Convert.ToDouble(a.getAt(s + r));
        w[r] = System.Convert.ToDouble(a.getAt(x + r)) - System.Convert.ToDouble(a.getAt(s + r));
    }
    double cx = u[1] * w[2] - u[2] * w[1];
    double cy = u[2] * w[0] - u[0] * w[2];
    double cz = u[0] * w[1] - u[1] * w[0];
    // The cross product's length is never negative, so Atan2 returns a value in [0, π]. The dot
    // product alone fixes whether the angle is acute or obtuse.
    return Math.Atan2(Math.Sqrt(cx * cx + cy * cy + cz * cz), u[0] * w[0] + u[1] * w[1] + u[2] * w[2]);
}

/// <summary>
/// Side lengths of the triangle whose edge matrix a holds two edges from a common vertex: n gets
/// the longest, p and m the other two. Returns twice the area (signed for a 2x2 matrix), the
/// numerator of GetShapeQuality.
/// </summary>
public static double ComputeEdgeTerms<T> (devDept.Meshing.matrix_fixed <T> a, ref double n, ref double p, ref double m)
    where T : new()
{
    // first and second are the squared lengths of the two edge columns. third is the squared
    // length of their difference, which is the triangle's remaining side.
    double first = 0d, second = 0d, third = 0d;
    for (uint r = 0u; r < a.rows(); r++) {
        double u = System.Convert.ToDouble(a.functorMethod(r, 0u));
        double w = System.Convert.ToDouble(a.functorMethod(r, 1u));
        first += u * u;
        second += w * w;
        // For columns (3,0) and (0,4), the sums are 9, 16 and 25, giving sides 3, 4 and 5.
        third += (u - w) * (u - w);
    }
    double[] sides = { Math.Sqrt(first), Math.Sqrt(second), Math.Sqrt(third) };
    // The sort makes the output independent of which column holds the longer edge. Ties are
    // harmless, because only the largest value and the sum are used downstream.
    Array.Sort(sides);
    n = sides[2];
    p = sides[1];
    m = sides[0];
    // The determinant is taken from the matrix itself, not from the sorted sides. A clockwise 2x2
    // matrix therefore keeps its negative sign for GetShapeQuality.
    return a.rows() == 2u ? DynamicPredicates<T0>.Determinant2D <T>(a) : DynamicPredicates<T0>.Determinant3D <T>(a);
}

/// <summary>
/// This overload takes connectivity as a vector_fixed of T0 and builds the edge matrix through
/// BuildElementMatrix. It returns the same [-1, 1] score as GetShapeQuality.
/// </summary>
public static double geometric_quality<T> (devDept.Meshing.dense2D <T> a, uint i, devDept.Meshing.vector_fixed <T0> j)  
    where T : new()
{
    double m1;
    devDept.Meshing.matrix_fixed <T> n;
    devDept.Meshing.matrix_fixed <T> p;
    m1 = 0d;
    if ((a.rows() == 2u)) {
        n = new devDept.Meshing.matrix_fixed <T>(2u, 2u);
        DynamicPredicates<T0>.BuildElementMatrix <T>(a, i, j, n);
        m1 = DynamicPredicates<T0>.GetShapeQuality <T>(n);
    }
    else {
        p = new devDept.Meshing.matrix_fixed <T>(3u, 2u);
        DynamicPredicates<T0>.BuildElementMatrix <T>(a, i, j, p);
        m1 = DynamicPredicates<T0>.GetShapeQuality <T>(p);
    }
     

    return m1;
}

/// <summary>
/// For each component index below m.size(), stores (x[n] + z[n] + ba[n]) × Coefficient in m[n].
/// Here x, z and ba are the segments of a selected by the element's three entries in j. Each
/// segment must have at least m.size() components.
/// </summary>
public static void AccumulateSegmentTerms<T> (devDept.Meshing.dense2D <T> a, uint i, devDept.Meshing.vector_fixed <T0> j, 
    devDept.Meshing.vector_fixed <T> m)  
    where T : new()
{
    uint n;
    uint p;
    uint s;
    uint v;
    devDept.Meshing.dense2D <T>.segment_type x;
    devDept.Meshing.dense2D <T>.segment_type z;
    devDept.Meshing.dense2D <T>.segment_type ba;
    // The output's length, not the segments' length, sets how many components are written.
    p = m.size();
    if ((DynamicPredicates<T0>.UintIndexSites<T>.UintIndexA == null)) {
        DynamicPredicates<T0>.UintIndexSites<T>.UintIndexA = CallSite<Func<CallSite, object, uint>>.Create(
          Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicPredicates<T0>)));
    }
    // Each connectivity entry is converted to uint through its own dynamic site. A value that is
    // not convertible makes the binder throw before any output is written.
    s = DynamicPredicates<T0>.UintIndexSites<T>.UintIndexA.Target(DynamicPredicates<T0>.UintIndexSites<T>.UintIndexA, j[i]);
    if ((DynamicPredicates<T0>.UintIndexSites<T>.UintIndexB == null)) {
        DynamicPredicates<T0>.UintIndexSites<T>.UintIndexB = CallSite<Func<CallSite, object, uint>>.Create(
          Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicPredicates<T0>)));
    }
    v = DynamicPredicates<T0>.UintIndexSites<T>.UintIndexB.Target(DynamicPredicates<T0>.UintIndexSites<T>.UintIndexB, j[i + 1u]);
    if ((DynamicPredicates<T0>.UintIndexSites<T>.UintIndexC == null)) {
        DynamicPredicates<T0>.UintIndexSites<T>.UintIndexC = CallSite<Func<CallSite, object, uint>>.Create(
          Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicPredicates<T0>)));
    }
    n = DynamicPredicates<T0>.UintIndexSites<T>.UintIndexC.Target(DynamicPredicates<T0>.UintIndexSites<T>.UintIndexC, j[i + 2u]);
    // The segments are fetched before the loop. This lets n, which held the third index, be reused
    // as the loop counter without changing which segment ba refers to.
    x = a.seg(s);
    z = a.seg(v);
    ba = a.seg(n);
    // All the sites are checked inside the loop, but they are created only on the first pass of
    // the first call for this T.
    for (n = 0u; (n < p); n++) {
        if ((DynamicPredicates<T0>.UintIndexSites<T>.IndexReadA == null)) {
            DynamicPredicates<T0>.UintIndexSites<T>.IndexReadA = CallSite<Func<CallSite, object, T>>.Create(
              Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(DynamicPredicates<T0>)));
        }
        if ((DynamicPredicates<T0>.UintIndexSites<T>.IndexScale == null)) {
            DynamicPredicates<T0>.UintIndexSites<T>.IndexScale = CallSite<Func<CallSite, double, object, object>>.Create(
              Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Multiply, 
              typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
              CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
                null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
                null)}));
        }
        if ((DynamicPredicates<T0>.UintIndexSites<T>.IndexStoreB == null)) {
            DynamicPredicates<T0>.UintIndexSites<T>.IndexStoreB = CallSite<Func<CallSite, object, T, object>>.Create(
              Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, 
              typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
              CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
                null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
                null)}));
        }
        if ((DynamicPredicates<T0>.UintIndexSites<T>.IndexStoreA == null)) {
            DynamicPredicates<T0>.UintIndexSites<T>.IndexStoreA = CallSite<Func<CallSite, object, T, object>>.Create(
              Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, 
              typeof(DynamicPredicates<T0>), new CSharpArgumentInfo[] {
              CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, 
                null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, 
                null)}));
        }
        // Evaluation runs x[n] + z[n] first, then adds ba[n], then multiplies by Coefficient (a
        // double on the left), and finally converts back to T. Each operator is resolved at run
        // time against T's own operators.
        m[n] = DynamicPredicates<T0>.UintIndexSites<T>.IndexReadA.Target(DynamicPredicates<T0>.UintIndexSites<T>.IndexReadA, DynamicPredicates<T0>.UintIndexSites<T>.IndexScale.Target(
          DynamicPredicates<T0>.UintIndexSites<T>.IndexScale, DynamicPredicates<T0>.Coefficient, DynamicPredicates<T0>.UintIndexSites<T>.IndexStoreB.Target(DynamicPredicates<T0>.UintIndexSites<T>.IndexStoreB, 
          DynamicPredicates<T0>.UintIndexSites<T>.IndexStoreA.Target(DynamicPredicates<T0>.UintIndexSites<T>.IndexStoreA, x[n], z[n]), ba[n])));
    }

}

/// <summary>
/// Caches the sites for AccumulateSegmentTerms. Each closed T has its own static copy, and every
/// field stays null until its first use.
/// </summary>
private static class UintIndexSites<T> where T : new()
{
    public static CallSite<Func<CallSite, object, uint>> UintIndexA;
    public static CallSite<Func<CallSite, object, uint>> UintIndexB;
    public static CallSite<Func<CallSite, object, uint>> UintIndexC;
    public static CallSite<Func<CallSite, object, T>> IndexReadA;
    public static CallSite<Func<CallSite, double, object, object>> IndexScale;
    public static CallSite<Func<CallSite, object, T, object>> IndexStoreB;
    public static CallSite<Func<CallSite, object, T, object>> IndexStoreA;
}

/// <summary>
/// Caches the lookup and uint-conversion sites for ComputeCornerMeasure, one pair per corner vertex
/// and one set per closed T.
/// </summary>
private static class DenseIndexSites<T> where T : new()
{
    public static CallSite<Func<CallSite, object, uint>> IndexSizeA;
    public static CallSite<Func<CallSite, dense2D<T>, object, object>> IndexGetA;
    public static CallSite<Func<CallSite, object, uint>> IndexSizeB;
    public static CallSite<Func<CallSite, dense2D<T>, object, object>> IndexGetB;
    public static CallSite<Func<CallSite, object, uint>> IndexSizeC;
    public static CallSite<Func<CallSite, dense2D<T>, object, object>> IndexGetC;
}

/// <summary>
/// Caches the two invoke sites and four lookup sites for BuildElementMatrix, so that binding
/// happens once per closed T rather than on every element.
/// </summary>
private static class DenseCopySites<T> where T : new()
{
    public static CallSite<Action<CallSite, Type, object, dense2D<T>, object, dense2D<T>, uint, matrix_fixed<T>, uint>> CopyBlock;
    public static CallSite<Func<CallSite, dense2D<T>, object, object>> CopyGetFirst;
    public static CallSite<Func<CallSite, dense2D<T>, object, object>> CopyGetSecond;
    public static CallSite<Action<CallSite, Type, object, dense2D<T>, object, dense2D<T>, uint, matrix_fixed<T>, uint>> CopyBlockTwo;
    public static CallSite<Func<CallSite, dense2D<T>, object, object>> CopyGetThird;
    public static CallSite<Func<CallSite, dense2D<T>, object, object>> CopyGetFourth;
}
}
