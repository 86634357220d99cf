/*
 * Interpolates between sample values of any type T that supports addition, subtraction and scaling
 * by a double, resolving those operators at runtime through dynamic. It offers linear,
 * two-parameter, bilinear and three-parameter blends. The vector_fixed entry points read the first
 * two or three coordinates as objects and make a cached dynamic static call on
 * DynamicInterpolator, so overload resolution uses the coordinates' runtime types. Each nested
 * cache class keeps one call site per closed T, built on first use and reused afterwards.
 */
using System;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

internal static class DynamicInterpolator
{
    public static T Lerp<T>(double t, T start, T end)
    {
        dynamic to = end;
        dynamic from = start;
        // Returns start at t = 0 and end at t = 1; for example t = 0.25, start = 2, end = 10 gives
        // 2 + 0.25 * 8 = 4. Values of t outside [0, 1] extrapolate.
        return start + t * (to - from);
    }

    public static T DoubleLerp<T>(double u, double v, T p0, T p1, T p2)
    {
        dynamic d0 = p0;
        dynamic d1 = p1;
        dynamic d2 = p2;
        // Weights are measured from p2: u = v = 0 yields p2, u = 1, v = 0 yields p0, and u = 0, v
        // = 1 yields p1.
        return p2 + (u * (d0 - d2) + v * (d1 - d2));
    }

    public static T LerpVectorTriple<T>(vector_fixed<T> coords, T p0, T p1, T p2) where T : new()
    {
        object u = coords[0u];
        object v = coords[1u];
        // The site is created once per T; later calls skip this block and reuse the cached binder.
        if (VectorTripleSiteCache<T>.InvokeSite == null)
        {
            // Coordinate arguments carry flag None so their runtime types pick the overload; the
            // point arguments keep their compile-time type T, and the first slot marks the static
            // call target.
            VectorTripleSiteCache<T>.InvokeSite = CallSite<Func<CallSite, Type, object, object, T, T, T, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Get(-100414835), null, typeof(DynamicInterpolator), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
            }));
        }
        dynamic result = VectorTripleSiteCache<T>.InvokeSite.Target(VectorTripleSiteCache<T>.InvokeSite, typeof(DynamicInterpolator), u, v, p0, p1, p2);
        return result;
    }

    public static T BilinearLerp<T>(double u, double v, T c0, T c1, T c2, T c3)
    {
        // Maps u and v from [-1, 1] to [0, 1]: -1 becomes 0, 0 becomes 0.5, 1 becomes 1.
        u = 0.5 * (u + 1.0);
        v = 0.5 * (v + 1.0);
        dynamic d0 = c0;
        dynamic d1 = c1;
        dynamic d2 = c2;
        dynamic d3 = c3;
        // Blends along u on the c0-c1 edge and the c3-c2 edge. Both results are converted to
        // double, so each must be convertible to double at runtime.
        double bottom = c0 + u * (d1 - d0);
        double top = c3 + u * (d2 - d3);
        dynamic lower = bottom;
        dynamic upper = top;
        // Corners map as c0 at (-1, -1), c1 at (1, -1), c2 at (1, 1) and c3 at (-1, 1). At u = v =
        // 0 the result is the average of the two edge midpoints.
        return lower + v * (upper - lower);
    }

    public static T LerpVectorQuad<T>(vector_fixed<T> coords, T c0, T c1, T c2, T c3) where T : new()
    {
        object u = coords[0u];
        object v = coords[1u];
        // Same lazy per-T creation as the triple case, with a site typed for four points.
        if (VectorQuadSiteCache<T>.InvokeSite == null)
        {
            VectorQuadSiteCache<T>.InvokeSite = CallSite<Func<CallSite, Type, object, object, T, T, T, T, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Get(-100414726), null, typeof(DynamicInterpolator), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
            }));
        }
        dynamic result = VectorQuadSiteCache<T>.InvokeSite.Target(VectorQuadSiteCache<T>.InvokeSite, typeof(DynamicInterpolator), u, v, c0, c1, c2, c3);
        return result;
    }

    public static T TrilinearLerp<T>(double u, double v, double w, T p0, T p1, T p2, T p3)
    {
        dynamic d0 = p0;
        dynamic d1 = p1;
        dynamic d2 = p2;
        dynamic d3 = p3;
        // Measured from p3: all weights zero yield p3, and a weight of 1 on u, v or w alone yields
        // p0, p1 or p2.
        return p3 + (u * (d0 - d3) + (v * (d1 - d3) + w * (d2 - d3)));
    }

    public static T LerpVector3Quad<T>(vector_fixed<T> coords, T p0, T p1, T p2, T p3) where T : new()
    {
        object u = coords[0u];
        object v = coords[1u];
        // Reads a third coordinate, so coords must hold at least three entries here and at least
        // two for the other vector methods.
        object w = coords[2u];
        if (VectorQuad3SiteCache<T>.InvokeSite == null)
        {
            VectorQuad3SiteCache<T>.InvokeSite = CallSite<Func<CallSite, Type, object, object, object, T, T, T, T, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Get(-100414745), null, typeof(DynamicInterpolator), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
            }));
        }
        // The dynamic result is converted back to T on return, which throws at runtime if the
        // bound call yields an incompatible value.
        dynamic result = VectorQuad3SiteCache<T>.InvokeSite.Target(VectorQuad3SiteCache<T>.InvokeSite, typeof(DynamicInterpolator), u, v, w, p0, p1, p2, p3);
        return result;
    }

    /// <summary>
    /// Each lwu overload forwards unchanged to the public method with the same parameter shape.
    /// </summary>
    private static T lwu<T>(double t, T start, T end)
    {
        return Lerp<T>(t, start, end);
    }

    private static T lwu<T>(double u, double v, T p0, T p1, T p2)
    {
        return DoubleLerp<T>(u, v, p0, p1, p2);
    }

    private static T lwu<T>(double u, double v, T c0, T c1, T c2, T c3)
    {
        return BilinearLerp<T>(u, v, c0, c1, c2, c3);
    }

    private static T lwu<T>(double u, double v, double w, T p0, T p1, T p2, T p3)
    {
        return TrilinearLerp<T>(u, v, w, p0, p1, p2, p3);
    }

    /// <summary>
    /// Being generic, each closed TValue gets its own static InvokeSite field, so sites for
    /// different element types never collide.
    /// </summary>
    private static class VectorTripleSiteCache<TValue> where TValue : new()
    {
        public static CallSite<Func<CallSite, Type, object, object, TValue, TValue, TValue, object>> InvokeSite;
    }

    private static class VectorQuadSiteCache<TValue> where TValue : new()
    {
        public static CallSite<Func<CallSite, Type, object, object, TValue, TValue, TValue, TValue, object>> InvokeSite;
    }

    private static class VectorQuad3SiteCache<TValue> where TValue : new()
    {
        public static CallSite<Func<CallSite, Type, object, object, object, TValue, TValue, TValue, TValue, object>> InvokeSite;
    }
}
