using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
#pragma warning disable 108, 114, 219, 162, 468, 1591

internal sealed partial class DynamicPredicates<T0> : IMeshContext where T0 : new()
{
    public static void SolveIteration<T>(dense2D<T> a, uint i, vector_fixed<T0> j, Edge<T0> m, ref vector_fixed<T> n, ref double p, ref vector_fixed<T> s, double v, bool x, ref double @as, ref bool by, ref bool @do, ref bool @if) where T : new()
    {
        bool @in;
        vector_fixed<T> @is;
        dynamic ld;
        dynamic on = m.GetNode(0u);
        dynamic @or = m.GetNode(1u);
        dynamic firstRow = InvokeDenseMember(ref VectorMixSites<T>.MixDenseA, -100409778, a, on);
        @is = new vector_fixed<T>(firstRow, a, 3);
        dynamic secondRow = InvokeDenseMember(ref VectorMixSites<T>.MixDenseB, -100409669, a, @or);
        vector_fixed<T> sz = new vector_fixed<T>(secondRow, a, 3);
        // When GetEdgeVertex finds a vertex, the move is rejected outright. All flags are cleared,
        // p is set to zero and also written into n, and s takes the first node's row.
        if (GetEdgeVertex(m, i, j) != uint.MaxValue)
        {
            @do = (@in = false);
            by = @in;
            p = 0;
            // Call sites are built lazily on first use and cached per T in VectorMixSites, so
            // later calls reuse the bound site.
            if (VectorMixSites<T>.MixAssignVector == null)
            {
                VectorMixSites<T>.MixAssignVector = CreateMemberSite<Action<CallSite, vector_fixed<T>, object>>(
                    CSharpBinderFlags.ResultDiscarded,
                    BinderNames.GetName(-100403745),
                    CSharpArgumentInfoFlags.UseCompileTimeType,
                    CSharpArgumentInfoFlags.None);
            }
            VectorMixSites<T>.MixAssignVector.Target(VectorMixSites<T>.MixAssignVector, n, p);
            s = @is;
            return;
        }
        EvaluateCandidate<T>(a, i, j, @is, sz, ref n, ref p, ref s, v, x, ref @as, ref by, ref @do, ref @if);
        // A candidate that passed both checks and did not set @if is still rejected if either
        // endpoint of m gives a result other than uint.MaxValue.
        if (by && @do && !@if)
        {
            object @and = m.GetNode(0u);
            object col = m.GetNode(1u);
            ld = (dynamic)InvokeNodeMember(ref VectorMixSites<T>.MixBuildUintA, -100409696, @and, i, j) != uint.MaxValue;
            if (ld || (dynamic)InvokeNodeMember(ref VectorMixSites<T>.MixBuildUintB, -100409683, col, i, j) != uint.MaxValue)
            {
                @do = (@in = false);
                by = @in;
            }
        }
    }
    /// <summary>
    /// Crossing of the segment from p0 to p1 with the triangle whose node ids start at i in j
    /// (coordinates in a, three rows). local gets the coordinates of the crossing point along the
    /// triangle's edges from its first node, t its parameter on the segment and point the point
    /// itself; distance is the distance from p0 to the triangle's plane. crosses is set when the
    /// segment meets the plane, within when the point lies inside both the segment and the
    /// triangle (ends and sides included only when inclusive, each with the tolerance), and
    /// parallel when the segment runs along the plane; then nothing else is computed.
    /// </summary>
    private static void EvaluateCandidate<T>(dense2D<T> a, uint i, vector_fixed<T0> j, vector_fixed<T> p0, vector_fixed<T> p1, ref vector_fixed<T> local, ref double t, ref vector_fixed<T> point, double tolerance, bool inclusive, ref double distance, ref bool crosses, ref bool within, ref bool parallel) where T : new()
    {
        double[] o = new double[3], e1 = new double[3], e2 = new double[3], d = new double[3], w = new double[3];
        uint n0 = System.Convert.ToUInt32(j[i]), n1 = System.Convert.ToUInt32(j[i + 1u]), n2 = System.Convert.ToUInt32(j[i + 2u]);
        for (uint r = 0u; r < 3u; r++)
        {
            o[r] = System.Convert.ToDouble(a.getAt(r, n0));
            e1[r] = System.Convert.ToDouble(a.getAt(r, n1)) - o[r];
            e2[r] = System.Convert.ToDouble(a.getAt(r, n2)) - o[r];
            d[r] = System.Convert.ToDouble(p1[r]) - System.Convert.ToDouble(p0[r]);
            w[r] = System.Convert.ToDouble(p0[r]) - o[r];
        }
        double[] normal = { e1[1] * e2[2] - e1[2] * e2[1], e1[2] * e2[0] - e1[0] * e2[2], e1[0] * e2[1] - e1[1] * e2[0] };
        double area = Math.Sqrt(normal[0] * normal[0] + normal[1] * normal[1] + normal[2] * normal[2]);
        double length = Math.Sqrt(d[0] * d[0] + d[1] * d[1] + d[2] * d[2]);
        double denominator = normal[0] * d[0] + normal[1] * d[1] + normal[2] * d[2];
        double height = normal[0] * w[0] + normal[1] * w[1] + normal[2] * w[2];
        distance = area > 0.0 ? Math.Abs(height) / area : 0.0;
        parallel = Math.Abs(denominator) <= 1e-12 * area * length;
        if (parallel)
        {
            crosses = within = false;
            t = 0.0;
            return;
        }
        crosses = true;
        t = -height / denominator;
        double[] x = new double[3];
        for (uint r = 0u; r < 3u; r++)
        {
            x[r] = w[r] + t * d[r];
            dynamic coordinate = o[r] + x[r];
            point[r] = (T)coordinate;
        }
        // x = u e1 + v e2, solved on the normal equations of the two edges.
        double a11 = e1[0] * e1[0] + e1[1] * e1[1] + e1[2] * e1[2];
        double a12 = e1[0] * e2[0] + e1[1] * e2[1] + e1[2] * e2[2];
        double a22 = e2[0] * e2[0] + e2[1] * e2[1] + e2[2] * e2[2];
        double b1 = e1[0] * x[0] + e1[1] * x[1] + e1[2] * x[2];
        double b2 = e2[0] * x[0] + e2[1] * x[1] + e2[2] * x[2];
        double det = a11 * a22 - a12 * a12;
        double u = (a22 * b1 - a12 * b2) / det;
        double v = (a11 * b2 - a12 * b1) / det;
        dynamic first = u, second = v;
        local[0] = (T)first;
        local[1] = (T)second;
        if (inclusive)
        {
            within = t >= -tolerance && t <= 1.0 + tolerance && u >= -tolerance && v >= -tolerance && u + v <= 1.0 + tolerance;
        }
        else
        {
            within = t > tolerance && t < 1.0 - tolerance && u > tolerance && v > tolerance && u + v < 1.0 - tolerance;
        }
    }
    public static bool SolveAndCheck<T>(dense2D<T> a, uint i, vector_fixed<T0> j, Edge<T0> m, double n, bool p) where T : new()
    {
        vector_fixed<T> x = new vector_fixed<T>(2u);
        vector_fixed<T> @as = new vector_fixed<T>(3u);
        double by = 0;
        double @do = 0;
        bool s;
        bool v;
        s = (v = false);
        bool @if = false;
        SolveIteration<T>(a, i, j, m, ref x, ref by, ref @as, n, p, ref @do, ref s, ref v, ref @if);
        // Both flags from SolveIteration must be true; a rejected or early-exit evaluation always
        // returns false.
        return (s & v);
    }
    private void UpdateDenseVector<T>(dense2D<T> a, ref vector_fixed<T> i) where T : new()
    {
        ComputeCentroids<T>(a, ref i);
    }
    private static void FillMatrixColumn<T>(matrix_fixed<T> a, uint i, vector_fixed<T0> j, ref vector_fixed<T> m) where T : new()
    {
        OrientTriangle<T>(a, i, j, ref m);
    }
    private static void FillDenseColumn<T>(dense2D<T> a, uint i, vector_fixed<T0> j, ref vector_fixed<T> m) where T : new()
    {
        ChooseTriangleVertex<T>(a, i, j, ref m);
    }
    private uint CountIndices(Edge<T0> a)
        => GetNodeIndexOf(a);
    private static uint FindIndex(Edge<T0> a, uint i, vector_fixed<T0> j)
        => GetEdgeVertex(a, i, j);
    private static uint FindIndexAt(uint a, uint i, uint j, vector_fixed<T0> m)
        => GetThirdVertex(a, i, j, m);
    private void StoreObjectVector<T>(object a, ref vector_fixed<T> i) where T : new()
    {
        ApplyMethod<T>(a, ref i);
    }
    private static void StoreObjectAt<T>(object a, uint i, vector_fixed<T0> j, ref vector_fixed<T> m) where T : new()
    {
        ChooseTriangleVertex<T>((dense2D<T>)a, i, j, ref m);
    }
    private uint ResolveOffset(uint a)
        => FindNodeIndex(a);
    private static uint ResolveOffsetAt(uint a, uint i, vector_fixed<T0> j)
        => FindMatchIndex(a, i, j);
    internal void FinalizeState()
        => FlipEdge();

    private static object InvokeDenseMember<T>(ref CallSite<Func<CallSite, dense2D<T>, object, object>> site, int nameKey, dense2D<T> a, object node) where T : new()
    {
        if (site == null)
        {
            site = CreateMemberSite<Func<CallSite, dense2D<T>, object, object>>(
                CSharpBinderFlags.None,
                BinderNames.GetName(nameKey),
                CSharpArgumentInfoFlags.UseCompileTimeType,
                CSharpArgumentInfoFlags.None);
        }
        return site.Target(site, a, node);
    }
    private static object InvokeNodeMember(ref CallSite<Func<CallSite, Type, object, uint, vector_fixed<T0>, object>> site, int nameKey, object node, uint i, vector_fixed<T0> j)
    {
        if (site == null)
        {
            site = CreateMemberSite<Func<CallSite, Type, object, uint, vector_fixed<T0>, object>>(
                CSharpBinderFlags.None,
                BinderNames.GetName(nameKey),
                CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType,
                CSharpArgumentInfoFlags.None,
                CSharpArgumentInfoFlags.UseCompileTimeType,
                CSharpArgumentInfoFlags.UseCompileTimeType);
        }
        // The first argument is the static type itself, which matches the IsStaticType flag, so
        // the named member is called as a static method.
        return site.Target(site, typeof(DynamicPredicates<T0>), node, i, j);
    }
    /// <summary>
    /// Builds an InvokeMember binder in the context of DynamicPredicates&lt;T0&gt;, with one
    /// argument info for each flag in the order given.
    /// </summary>
    private static CallSite<TDelegate> CreateMemberSite<TDelegate>(CSharpBinderFlags flags, string name, params CSharpArgumentInfoFlags[] argumentFlags) where TDelegate : class
    {
        CSharpArgumentInfo[] arguments = new CSharpArgumentInfo[argumentFlags.Length];
        for (int k = 0; k < argumentFlags.Length; k++)
        {
            arguments[k] = CSharpArgumentInfo.Create(argumentFlags[k], null);
        }
        return CallSite<TDelegate>.Create(Binder.InvokeMember(flags, name, null, typeof(DynamicPredicates<T0>), arguments));
    }

    internal sealed class TriangleOrder
    {
        public TriangleOrder()
        {
        }
        public static int functorMethod(DynamicPredicates<T0> a, DynamicPredicates<T0> i)
        {
            return TriangleOrder.functorMethod(a.NodeVector, i.NodeVector);
        }
        public static int functorMethod(vector_fixed<T0> a, vector_fixed<T0> i)
        {
            uint a1 = VectorMath2.VectorEndIndex<T0>(a);
            uint i1 = VectorMath2.VectorEndIndex<T0>(i);
            dynamic a1value = a[a1];
            // The comparison gives up at once when the values at the two end indices differ, so 0
            // means unrelated as well as not comparable.
            if (a1value != i[i1])
            {
                return 0;
            }
            // Each array has room for five indices: three copied from position 0 and a pair stored
            // from position 3.
            uint[] array6 = new uint[5];
            uint[] array7 = new uint[5];
            VectorMath.CopyVector3ToUints<T0>(0u, a, 0u, array6);
            VectorMath.StoreIndexPair<T0>(0u, a, 3u, array6);
            VectorMath.CopyVector3ToUints<T0>(0u, i, 0u, array7);
            VectorMath.StoreIndexPair<T0>(0u, i, 3u, array7);
            // Same orientation: the two vertices after the matched end index follow in the same
            // order in both triangles. This relies on a1 + 2 and i1 + 2 staying below 5, the
            // length of both index arrays.
            if (array6[(int)a1 + 1] == array7[(int)i1 + 1] && array6[(int)a1 + 2] == array7[(int)i1 + 2])
            {
                return 1;
            }
            // Reversed orientation: the same two vertices appear swapped, so the triangles share
            // them with opposite winding.
            if (array6[(int)a1 + 1] == array7[(int)i1 + 2] && array6[(int)a1 + 2] == array7[(int)i1 + 1])
            {
                return -1;
            }
            return 0;
        }
    }
    internal sealed class HashTableComparer : IEqualityComparer<DynamicPredicates<T0>>
    {
        public int Mask;
        public int Count;
        public int Capacity;
        public DynamicPredicates<T0> LastCompared;
        /// <summary>
        /// The requested size is rounded through PowerOfTwoMask, and Capacity is always Mask + 1.
        /// </summary>
        public HashTableComparer(int a = 8)
        {
            Mask = DynamicAlgorithms.PowerOfTwoMask(a);
            Capacity = Mask + 1;
            Count = 0;
        }
        public void Reinitialize(int a)
        {
            Mask = DynamicAlgorithms.PowerOfTwoMask(a);
            Capacity = Mask + 1;
            Count = 0;
        }
        public bool Equals(DynamicPredicates<T0> a, DynamicPredicates<T0> i)
        {
            // Two triangles count as equal when they share the edge in either orientation, 1 or
            // -1. LastCompared records a on a match and i otherwise.
            if (TriangleOrder.functorMethod(a, i) != 0)
            {
                LastCompared = a;
                return true;
            }
            LastCompared = i;
            return false;
        }
        public int GetHashCode(DynamicPredicates<T0> a)
        {
            // The hash covers every row of NodeVector and is then masked to the current capacity,
            // so hashes taken before a Grow do not match the new mask.
            return (int)DynamicAlgorithms.HashRange<T0>(0u, a.NodeVector, a.NodeVector.size()) & Mask;
        }
        public bool Grow()
        {
            // Growth happens only once Count exceeds Capacity, so the load factor must pass 1.0
            // first; exactly equal does not grow. Count is never changed here, so the caller must
            // keep it up to date.
            if (1f < System.Convert.ToDouble(Count) / System.Convert.ToDouble(Capacity))
            {
                int b = Capacity;
                // Small tables grow eightfold and larger ones twofold. For example, 64 becomes
                // 512, and 512 becomes 1024.
                if (b < 512)
                {
                    b *= 8;
                }
                else
                {
                    b *= 2;
                }
                // Capacity stays a power of two, so Mask = Capacity - 1 keeps GetHashCode inside
                // the bucket range.
                Mask = b - 1;
                Capacity = b;
                return true;
            }
            return false;
        }
    }
    private static class VectorMixSites<T1> where T1 : new()
    {
        public static CallSite<Func<CallSite, dense2D<T1>, object, object>> MixDenseA;
        public static CallSite<Func<CallSite, dense2D<T1>, object, object>> MixDenseB;
        public static CallSite<Action<CallSite, vector_fixed<T1>, object>> MixAssignVector;
        public static CallSite<Func<CallSite, Type, object, uint, vector_fixed<T0>, object>> MixBuildUintA;
        public static CallSite<Func<CallSite, Type, object, uint, vector_fixed<T0>, object>> MixBuildUintB;
    }
}
