using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Runtime.CompilerServices;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

/// <summary>
/// Weight for the link between two mesh nodes, with its values taken from the mesh's matrix and
/// vector.
/// </summary>
internal sealed class SimilarityWeight<T, U> where T : new() where U : new()
{
    private ConstraintRecoveryMesh<T, U> mesh;
    private bool useSolverMetric;
    public SimilarityWeight(ConstraintRecoveryMesh<T, U> a, bool i)
    {
        mesh = a;
        useSolverMetric = i;
    }
    public double ComputeWeight(uint a, uint i, bool j = true)
    {
        FreeColumnMatrix<T> m = mesh.Grid;
        ResizableVector<T> n = mesh.Weights;
        // A zero solver result is treated as no metric and falls back to distance, so a true zero
        // still yields the distance.
        double p = 0d;
        if (useSolverMetric)
        {
            p = mesh.GetActiveSolver().ComputeDistance(new vector_fixed<T>(m.data_col(a), m, System.Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM)), new vector_fixed<T>(m.data_col(i), m, System.Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM)));
        }
        if (p == 0d)
        {
            p = n.compute_length(m, a, i, false);
        }
        // With inversion on, values above 1 become reciprocals, so results stay in [0,1]: a
        // distance of 4 gives 0.25 while 0.5 stays 0.5.
        if (p > 1d & j)
        {
            p = 1d / p;
        }
        return p;
    }
    public double ComputeWeightFromPair(Edge<U> a, bool i = true)
    {
        // Node 0 and node 1 are passed in that order as the two column indices.
        object j = a.GetNode(0u);
        object m = a.GetNode(1u);
        if (WeightSites.WeightInvokeSite == null)
        {
            WeightSites.WeightInvokeSite = CallSite<Func<CallSite, SimilarityWeight<T, U>, object, object, bool, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100424048), null, typeof(SimilarityWeight<T, U>), new[] { Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.None), Argument(CSharpArgumentInfoFlags.None), Argument(CSharpArgumentInfoFlags.UseCompileTimeType) }));
        }
        if (WeightSites.WeightConvertSite == null)
        {
            WeightSites.WeightConvertSite = CallSite<Func<CallSite, object, double>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(double), typeof(SimilarityWeight<T, U>)));
        }
        object n = WeightSites.WeightInvokeSite.Target(WeightSites.WeightInvokeSite, this, j, m, i);
        return WeightSites.WeightConvertSite.Target(WeightSites.WeightConvertSite, n);
    }
    private static CSharpArgumentInfo Argument(CSharpArgumentInfoFlags a)
    {
        return CSharpArgumentInfo.Create(a, null);
    }

    private static class WeightSites
    {
        public static CallSite<Func<CallSite, SimilarityWeight<T, U>, object, object, bool, object>> WeightInvokeSite;
        public static CallSite<Func<CallSite, object, double>> WeightConvertSite;
    }
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
