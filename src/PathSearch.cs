/*
 * Runs a cost-ordered search over cells stored in compressed adjacency form. areaOffsets[i] to
 * areaOffsets[i+1] bound cell i's entries in neighborIndices, and cellVertices maps each cell to
 * its vertex. FindPaths seeds a heap, kept by Domain.ReinsertLastHeapItem and ShrinkHeap, with
 * every cell–neighbour pair whose cost from a dynamic call on target exceeds threshold. It then
 * takes entries from the root, drops entries made stale by a newer stamp in flags, and asks
 * PreservesQuality whether the pair may change the first vertex's value. PreservesQuality combines
 * PassesRestriction with line searches driven by SearchState.functorMethod. Dynamic call sites are
 * built on first use and cached in static nested classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

#region Search Filter for Neighbours
/// <summary>
///   <para>Cost ordered search over neighbouring cells</para>
/// </summary>
/// <typeparam name="T0">Vertex class</typeparam>
internal sealed class PathSearch<T0> where T0 : new()
{
    /// <summary>
    /// Receiver of every dynamic cost and evaluate call; it is also handed to SearchState as its
    /// search context.
    /// </summary>
    private object target;
    private ResizableVector<T0> values;

    public PathSearch(object target, ResizableVector<T0> values) { this.target = target; this.values = values; }

    /// <summary>
    /// Builds binder argument info with no argument name. UseCompileTimeType makes the binder use
    /// the argument's static type, and None leaves the type to runtime.
    /// </summary>
    private static CSharpArgumentInfo Arg(CSharpArgumentInfoFlags flags)
    {
        return CSharpArgumentInfo.Create(flags, null);
    }

    /// <summary>
    /// Returns 0 when there are no cells or threshold is Double.MaxValue. Returns -199 when flags
    /// or labels cannot be resized or the queue and the queued counter disagree. Otherwise it
    /// returns dim, the count of accepted pairs whose cell flag read 0 just before acceptance.
    /// Vertex values change in place through PreservesQuality.
    /// </summary>
    public int FindPaths<V>(dense2D<T0> mesh, dense1D<V> areaOffsets, dense1D<V> neighborIndices, dense1D<V> cellVertices,
                        dense1D<V> flags, int fillValue, double threshold, ResizableVector<T0> values) where V : new()
    {
        uint cellIndex;
        List<Tuple<float, vector_fixed<V>>> queue; uint cursor; double cost; uint neighbor, queued, stamp;
        dynamic blocked; uint other, last;
        // The offsets table has one row more than there are cells, so 5 rows describe 4 cells
        // whose slices are [o0,o1) through [o3,o4).
        uint sz = areaOffsets.GetRowCount() - 1u;
        queue = new List<Tuple<float, vector_fixed<V>>>();
        uint firstVertex; dense1D<object> labels = new dense1D<object>(); dense1D<V> col = new dense1D<V>();
        cost = 0; neighbor = 0; stamp = 0; uint otherVertex; uint dim = 0;
        vector_fixed<V> pair = new vector_fixed<V>(3u);
        if (sz == 0 || threshold == Double.MaxValue)
        {
            return 0;
        }
        dynamic entryStamp, entryCell, entryNeighbor;
        uint pairStamp;
        dynamic cellFlag, otherFlag;
        uint neighborVertex; string label; bool flagsMarked;
        // UInt32.MaxValue is the fill passed for flags. Cells whose flag still equals it are
        // skipped when seeding, and their vertices are the ones collected into col.
        object unset = UInt32.MaxValue;
        if (CallSiteCache<V>.ResizeInvokeSite == null)
        {
            CallSiteCache<V>.ResizeInvokeSite = CallSite<Func<CallSite, dense1D<V>, uint, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414783), null, typeof(PathSearch<T0>),
                    new[] { Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.None) }));
        }
        // The dynamic result is negated, so a false result marks the resize as failed and the
        // method returns -199 below.
        blocked = !(dynamic)CallSiteCache<V>.ResizeInvokeSite.Target(CallSiteCache<V>.ResizeInvokeSite, flags, sz, unset);
        if (blocked || !labels.resize(sz, (object)fillValue))
        {
            return -199;
        }
        object zero = 0u;
        if (CallSiteCache<V>.InvokeMarkerSite == null)
        {
            CallSiteCache<V>.InvokeMarkerSite = CallSite<Func<CallSite, Type, dense1D<V>, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414770), null, typeof(PathSearch<T0>),
                    new[] { Arg(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.None) }));
        }
        // flagsMarked decides whether col is filled later; when it is true col stays empty and
        // PreservesQuality skips its line search.
        flagsMarked = (bool)(dynamic)CallSiteCache<V>.InvokeMarkerSite.Target(CallSiteCache<V>.InvokeMarkerSite, typeof(VectorMath2), flags, zero);
        queued = 0;
        for (cellIndex = 0; cellIndex < sz; cellIndex++)
        {
            dynamic flag = flags.getAt(cellIndex);
            if (flag == UInt32.MaxValue)
            {
                continue;
            }
            firstVertex = (uint)(dynamic)cellVertices.getAt(cellIndex);
            // The cell's slice of neighborIndices runs from begin() plus offset i up to, but
            // excluding, begin() plus offset i+1.
            cursor = (uint)(neighborIndices.begin() + (dynamic)areaOffsets.getAt(cellIndex));
            last = (uint)(neighborIndices.begin() + (dynamic)areaOffsets.getAt(cellIndex + 1u));
            while (cursor < last)
            {
                other = (uint)(dynamic)neighborIndices.getAt(cursor);
                ++cursor;
                otherVertex = (uint)(dynamic)cellVertices.getAt(other);
                if (CallSiteCache<V>.ComputeCostSite == null)
                {
                    CallSiteCache<V>.ComputeCostSite = CallSite<Func<CallSite, object, dense2D<T0>, ResizableVector<T0>, uint, uint, object>>.Create(
                        Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100415173), null, typeof(PathSearch<T0>),
                            new[] { Arg(CSharpArgumentInfoFlags.None), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType) }));
                }
                cost = (double)(dynamic)CallSiteCache<V>.ComputeCostSite.Target(CallSiteCache<V>.ComputeCostSite, target, mesh, values, firstVertex, otherVertex);
                if (cost > threshold)
                {
                    // Heap costs are stored as float, so clamping to float.MaxValue keeps a very
                    // large double cost finite instead of becoming infinity on the cast.
                    cost = Math.Min(cost, (double)float.MaxValue);
                    // Each entry carries the stamp current when it was queued, the cell and the
                    // neighbour; the stamp is what lets outdated entries be skipped later.
                    entryStamp = stamp;
                    entryCell = cellIndex;
                    entryNeighbor = other;
                    queue.Add(Tuple.Create<float, vector_fixed<V>>((float)cost, new vector_fixed<V>(entryStamp, entryCell, entryNeighbor)));
                    // Sifts the entry just appended at the end of the list into its heap position.
                    Domain.ReinsertLastHeapItem<V>(0, queue.Count, queue);
                    // queued mirrors queue.Count; any mismatch after an insert ends the method
                    // with -199.
                    if (queue.Count != ++queued)
                    {
                        return -199;
                    }
                }
            }
        }
        while (queue.Count > 0)
        {
            cost = queue[0].Item1; pair = queue[0].Item2;
            Domain.ShrinkHeap<V>(0, queue.Count, queue);
            // ShrinkHeap re-places the last entry from the root over the entry already read from
            // queue[0], and leaves that last entry's old copy at the end for RemoveAt.
            queue.RemoveAt(queue.Count - 1);
            queued--;
            // Unpacks the entry in the order it was built: stamp, then cell, then neighbour.
            pairStamp = (uint)(dynamic)pair[0u];
            cellIndex = (uint)(dynamic)pair[1u];
            other = (uint)(dynamic)pair[2u];

            cellFlag = flags.getAt(cellIndex);
            otherFlag = flags.getAt(other);
            // Lazy deletion: a cell accepted after this entry was queued carries a larger stamp.
            // For example, an entry queued with stamp 0 is dropped once the cell's flag has been
            // set to 1.
            if (cellFlag > pairStamp)
            {
                continue;
            }
            // A newer stamp on the neighbour also outdates the entry, but a neighbour whose flag
            // is UInt32.MaxValue passes this test.
            if (otherFlag > pairStamp && otherFlag < UInt32.MaxValue)
            {
                continue;
            }
            firstVertex = (uint)(dynamic)cellVertices.getAt(cellIndex);
            otherVertex = (uint)(dynamic)cellVertices.getAt(other);
            // col is rebuilt for every entry taken, so vertices from an earlier pair never carry
            // over.
            col.clear();
            if (!flagsMarked)
            {
                cursor = (uint)(neighborIndices.begin() + (dynamic)areaOffsets.getAt(cellIndex));
                last = (uint)(neighborIndices.begin() + (dynamic)areaOffsets.getAt(cellIndex + 1u));
                while (cursor < last)
                {
                    neighbor = (uint)(dynamic)neighborIndices.getAt(cursor);
                    ++cursor;
                    dynamic neighborFlag = flags.getAt(neighbor);
                    // Only neighbours flagged UInt32.MaxValue add their vertex to col, and these
                    // are the vertices functorMethod penalises.
                    if (neighborFlag == UInt32.MaxValue)
                    {
                        col.push_back(cellVertices.getAt(neighbor));
                    }
                }
            }
            if (CallSiteCache<V>.InvokeStringSite == null)
            {
                CallSiteCache<V>.InvokeStringSite = CallSite<Func<CallSite, object, object>>.Create(
                    Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100415200), null, typeof(PathSearch<T0>),
                        new[] { Arg(CSharpArgumentInfoFlags.None) }));
            }
            // The cell's stored label is converted to a string through a dynamic call.
            // PreservesQuality may rewrite it via ref, and the result is stored back only on
            // acceptance.
            label = (string)(dynamic)CallSiteCache<V>.InvokeStringSite.Target(CallSiteCache<V>.InvokeStringSite, labels[cellIndex]);
            if (PreservesQuality<V>(mesh, values, firstVertex, otherVertex, col, threshold, ref label))
            {
                labels.insert(cellIndex, label);
                dynamic currentFlag = flags.getAt(cellIndex);
                // This test reads the flag before the new stamp is passed in, so dim counts
                // acceptances where the cell's flag was 0 at that moment.
                if (currentFlag == 0)
                {
                    dim++;
                }
                // stamp grows by one per accepted pair, so the first acceptance uses 1 and later
                // ones use larger values; the staleness checks compare against these.
                stamp++;
                object stampValue = stamp;
                if (CallSiteCache<V>.InsertSite == null)
                {
                    CallSiteCache<V>.InsertSite = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(
                        Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100415187), null, typeof(PathSearch<T0>),
                            new[] { Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.None) }));
                }
                // Hands flags, the cell and the new stamp to a dynamic call. The flags compared in
                // the staleness checks are read from this same vector.
                CallSiteCache<V>.InsertSite.Target(CallSiteCache<V>.InsertSite, flags, cellIndex, stampValue);
                dynamic firstOffset = areaOffsets.getAt(cellIndex);
                dynamic lastOffset = areaOffsets.getAt(cellIndex + 1u);
                cursor = (uint)(neighborIndices.begin() + firstOffset);
                last = (uint)(neighborIndices.begin() + lastOffset);
                // After acceptance the cell's whole neighbour slice is requeued with costs
                // recomputed from the cell's vertex, all carrying the new stamp.
                while (cursor < last)
                {
                    neighbor = (uint)(dynamic)neighborIndices.getAt(cursor);
                    ++cursor;
                    neighborVertex = (uint)(dynamic)cellVertices.getAt(neighbor);
                    if (CallSiteCache<V>.ComputeCostSite2 == null)
                    {
                        CallSiteCache<V>.ComputeCostSite2 = CallSite<Func<CallSite, object, dense2D<T0>, ResizableVector<T0>, uint, uint, object>>.Create(
                            Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100415206), null, typeof(PathSearch<T0>),
                                new[] { Arg(CSharpArgumentInfoFlags.None), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType) }));
                    }
                    cost = (double)(dynamic)CallSiteCache<V>.ComputeCostSite2.Target(CallSiteCache<V>.ComputeCostSite2, target, mesh, values, firstVertex, neighborVertex);
                    if (cost > threshold)
                    {
                        cost = Math.Min(cost, (double)float.MaxValue);
                        entryStamp = stamp;
                        entryCell = cellIndex;
                        entryNeighbor = neighbor;
                        queue.Add(Tuple.Create<float, vector_fixed<V>>((float)cost, new vector_fixed<V>(entryStamp, entryCell, entryNeighbor)));
                        Domain.ReinsertLastHeapItem<V>(0, queue.Count, queue);
                        if (queue.Count != ++queued)
                        {
                            return -199;
                        }
                        dynamic neighborFlag = flags.getAt(neighbor);
                        // When the neighbour's flag is not UInt32.MaxValue, a mirrored entry is
                        // also queued with the same cost and with cell and neighbour swapped, so
                        // the neighbour gets a turn as the first vertex.
                        if (neighborFlag != UInt32.MaxValue)
                        {
                            entryStamp = stamp;
                            entryCell = cellIndex;
                            entryNeighbor = neighbor;
                            queue.Add(Tuple.Create<float, vector_fixed<V>>((float)cost, new vector_fixed<V>(entryStamp, entryNeighbor, entryCell)));
                            Domain.ReinsertLastHeapItem<V>(0, queue.Count, queue);
                            if (queue.Count != ++queued)
                            {
                                return -199;
                            }
                        }
                    }
                }
            }
        }
        // Reached once the heap is empty; every accepted pair may have added entries, and stale
        // ones were discarded on the way.
        return (int)dim;
    }
    #region Check whether merging will decay quality
    /// <summary>
    ///   <para>protection of quality and level of the mesh from merging </para>
    /// </summary>
    /// <typeparam name="V">Neighbour index class</typeparam>
    private bool PreservesQuality<V>(dense2D<T0> mesh, ResizableVector<T0> values, uint first, uint second, dense1D<V> neighbors, double threshold, ref String label) where V : new()
    {
        bool ok;
        MutableScalar result;
        MutableScalar firstValue = new MutableScalar();
        double dist, weight;
        SearchState<V> state;
        MutableScalar secondValue = new MutableScalar();
        result = new MutableScalar();
        weight = 0;
        ok = false;
        // PassesRestriction fills weight and may replace label. weight starts at 0, so the pair is
        // rejected unless it is raised above 0.001.
        ok = PassesRestriction(mesh, values, first, second, threshold, ref label, ref weight);
        ok &= weight > 0.001;
        // With an empty col the line search is skipped and the weight from PassesRestriction is
        // used as it stands.
        if (ok && !neighbors.empty())
        {
            state = new SearchState<V>(mesh, values, first, second, target, threshold, neighbors, label);
            // initialDist is the penalty at position 0, the baseline the tuned position has to
            // beat.
            double initialDist = dist = state.functorMethod(0);
            if (dist > 0 && dist < Double.MaxValue)
            {
                double lower = 0;
                double upper = weight;
                // Searches [0, weight]: first a sampling pass with 6 samples, then a bracketed
                // search given 0 and 0.001. Both update weight and dist through ref.
                DynamicOptimizer.DispatchSampleSearchNamed(ref lower, ref weight, ref upper, state, 6u, ref dist);
                DynamicOptimizer.DispatchBracketedSearch(ref lower, ref weight, ref upper, state, 0d, 0.001, ref dist);
            }
            else if (dist == Double.MaxValue)
            {
                // A rejected position 0 counts as penalty 0 here while initialDist stays
                // Double.MaxValue. The comparison below then depends only on weight exceeding
                // 0.001.
                dist = 0d;
            }
            // Trace: if the penalty at 0 is already 0, no search runs and dist equals initialDist,
            // so ok becomes false.
            ok = weight > 0.001 && dist < initialDist;
        }
        if (ok)
        {
            values.get_val(first, firstValue);
            values.get_val(second, secondValue);
            // result receives the value TryBoundedRange derives from weight and the two vertex
            // values. A failure there ends the merge with false.
            ok = MutableScalar.TryBoundedRange(weight, firstValue, secondValue, result);
            if (ok)
            {
                // For these two mode strings the candidate is combined with the first value
                // through TryMaxOf or TryMinOf. functorMethod applies the same step, so the
                // searched point matches the value written.
                if (label == BinderNames.itd(-100405388))
                {
                    ok = MutableScalar.TryMaxOf(firstValue, result, result);
                }
                if (label == BinderNames.itd(-100414740))
                {
                    ok = MutableScalar.TryMinOf(firstValue, result, result);
                }
                if (ok)
                {
                    // The ratio of the old first value to the candidate must exceed 1.000000000001
                    // before anything is written.
                    ok = MutableScalar.Ratio((double)firstValue, (double)result) > 1.000000000001;
                }
                if (ok)
                {
                    // Only an accepted pair writes, and only to the first vertex; the second
                    // vertex's value is read but not changed here.
                    values.set_val(first, (double)result);
                }
            }
        }
        return ok;
    }
    #endregion
    /// <summary>
    /// Quality and level restriction for merging
    /// </summary>
    private bool PassesRestriction(dense2D<T0> mesh, ResizableVector<T0> values, uint first, uint second, double threshold, ref String label, ref double weight)
    {
        bool ok = false;
        String evaluated = null;
        if (EvaluateCallSiteCache.EvaluateSite == null)
        {
            EvaluateCallSiteCache.EvaluateSite = CallSite<InvokeDelegate<CallSite, object, dense2D<T0>, ResizableVector<T0>, uint, uint, double, string, double>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100415225), null, typeof(PathSearch<T0>),
                    new[] { Arg(CSharpArgumentInfoFlags.None), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsRef), Arg(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsRef) }));
        }
        // The dynamic evaluate call on target fills evaluated and weight through ref, and its
        // return value is discarded.
        EvaluateCallSiteCache.EvaluateSite.Target(EvaluateCallSiteCache.EvaluateSite, target, mesh, values, first, second, threshold, ref evaluated, ref weight);
        // A weight of 1e-12 or less leaves ok false. Otherwise, a label equal to one particular
        // string adopts the evaluated label, and the pair passes only when the labels then match.
        if (weight > 0.000000000001)
        {
            if (label == BinderNames.itd(-100415220))
            {
                label = evaluated;
            }
            ok = label.ToString() == evaluated;
        }
        return ok;
    }
    /// <summary>
    /// Captures one PreservesQuality call's pair, neighbours and mode, so the line searches can
    /// call functorMethod repeatedly with only a position.
    /// </summary>
    internal sealed class SearchState<T1> where T1 : new()
    {
        public readonly dense2D<T0> mesh;
        public readonly ResizableVector<T0> values;
        public readonly uint startIndex;
        public readonly Object searchContext;
        /// <summary>
        /// Holds the threshold passed from PreservesQuality, the level each neighbour cost is
        /// measured against.
        /// </summary>
        public readonly double weight;
        public readonly dense1D<T1> neighbors;
        public readonly String mode;
        public MutableScalar startValue = new MutableScalar(); public MutableScalar endValue = new MutableScalar();
        public SearchState(dense2D<T0> mesh, ResizableVector<T0> values, uint startIndex, uint endIndex, Object searchContext, double weight, dense1D<T1> neighbors, String mode)
        {
            this.mesh = mesh;
            this.values = values;
            this.startIndex = startIndex;
            this.searchContext = searchContext;
            this.weight = weight;
            this.neighbors = neighbors;
            this.mode = mode;
            // Only the two endpoint values are kept; endIndex itself is not stored.
            values.get_val(startIndex, startValue);
            values.get_val(endIndex, endValue);
        }
        /// <summary>
        /// The penalty at a position is the sum of squared excesses of each neighbour's cost over
        /// weight. For example, costs 3 and 5 against weight 4 give 0 + 1 = 1. A position the range
        /// rejects gives Double.MaxValue.
        /// </summary>
        public double functorMethod(double position)
        {
            MutableScalar point;
            double excess, sum;
            uint k;
            uint count = neighbors.GetRowCount();
            point = new MutableScalar(); sum = 0;
            // point is the candidate value at this position between startValue and endValue.
            if (!MutableScalar.TryBoundedRange(position, startValue, endValue, point))
            {
                return Double.MaxValue;
            }
            // The mode strings are compared just as in PreservesQuality, so the penalty is
            // measured at the value that would actually be written.
            if (mode == BinderNames.itd(-100405388))
            {
                MutableScalar.TryMaxOf(startValue, point, point);
            }
            if (mode == BinderNames.itd(-100414740))
            {
                MutableScalar.TryMinOf(startValue, point, point);
            }
            for (k = 0; k < count; k++)
            {
                uint vertex = (uint)(dynamic)neighbors[k];
                if (FunctorCallSites.CostSite == null)
                {
                    FunctorCallSites.CostSite = CallSite<Func<CallSite, object, dense2D<T0>, ResizableVector<T0>, uint, uint, MutableScalar, object>>.Create(
                        Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414757), null, typeof(PathSearch<T0>.SearchState<T1>),
                            new[] { Arg(CSharpArgumentInfoFlags.None), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.UseCompileTimeType) }));
                }
                // Cost from the start vertex to this neighbour vertex, evaluated with the
                // candidate point.
                dynamic vertexCost = FunctorCallSites.CostSite.Target(FunctorCallSites.CostSite, searchContext, mesh, values, startIndex, vertex, point);
                excess = (double)(vertexCost - weight);
                if (excess > 0)
                {
                    // Squaring an excess of sqrt(double.MaxValue) or more would overflow, so the
                    // sum saturates to Double.MaxValue and the loop stops early.
                    if (excess < Math.Sqrt(double.MaxValue))
                    {
                        sum += excess * excess;
                    }
                    else
                    {
                        sum = Double.MaxValue;
                        break;
                    }
                }
            }
            return sum;
        }
        /// <summary>
        /// Call site for the neighbour cost; one is built per closed SearchState type on first use
        /// and then reused.
        /// </summary>
        private static class FunctorCallSites
        {
            public static CallSite<Func<CallSite, object, dense2D<T0>, ResizableVector<T0>, uint, uint, MutableScalar, object>> CostSite;
        }
    }
    /// <summary>
    /// Because this class sits inside a generic class, each pair of type arguments gets its own set
    /// of call sites. Each site is built when its null check first fails and is reused afterwards.
    /// </summary>
    private static class CallSiteCache<T1> where T1 : new()
    {
        public static CallSite<Func<CallSite, dense1D<T1>, uint, object, object>> ResizeInvokeSite;
        public static CallSite<Func<CallSite, Type, dense1D<T1>, object, object>> InvokeMarkerSite;
        public static CallSite<Func<CallSite, object, dense2D<T0>, ResizableVector<T0>, uint, uint, object>> ComputeCostSite;
        public static CallSite<Func<CallSite, object, object>> InvokeStringSite;
        public static CallSite<Action<CallSite, dense1D<T1>, uint, object>> InsertSite;
        /// <summary>
        /// Bound with a different member-name lookup than ComputeCostSite and used for the costs
        /// computed when requeuing after an acceptance.
        /// </summary>
        public static CallSite<Func<CallSite, object, dense2D<T0>, ResizableVector<T0>, uint, uint, object>> ComputeCostSite2;
    }
    /// <summary>
    /// Holds the evaluate call site used by PassesRestriction, one per T0, built on first use.
    /// </summary>
    private static class EvaluateCallSiteCache
    {
        public static CallSite<InvokeDelegate<CallSite, object, dense2D<T0>, ResizableVector<T0>, uint, uint, double, string, double>> EvaluateSite;
    }
}
#endregion
