/*
 * Finds and tests nearby points for a centre point that has a scale. Each query builds an
 * axis-aligned box around the centre from search_rad, r2attr and the centre's scale, then gathers
 * point ids inside it from a grid, a cursor or an untyped source. Only candidates whose scale in p
 * is non-zero are measured. CollectNeighbors and FillNeighborhood return the neighbours within
 * search_rad, IsIsolated and IsCovered ask whether any such neighbour exists, and CheckCandidates
 * and IsPointCovered defer each candidate to a PathPlanner. The candidates and neighbors fields
 * are scratch buffers that all calls on one instance share, and several steps bind members at
 * runtime through call sites cached per point type.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

using devDept.Meshing;

internal sealed partial class BoundaryTracker<TItem> where TItem : new()
{
    /// <summary>
    /// Number of coordinates read from each point, taken from the sampler at construction; most
    /// vectors built here have this length.
    /// </summary>
    uint size;
    /// <summary>
    /// Distance limit: a candidate is a neighbour when EvaluatePair returns at most this value, and
    /// isolation needs a strictly greater distance.
    /// </summary>
    double search_rad;
    /// <summary>
    /// Extra factor on the search box half-width; see ComputeSearchBox.
    /// </summary>
    double r2attr;
    SegmentSampler sampler;
    /// <summary>
    /// Scratch list refilled by IsCovered and IsPointCovered on each call; both constructors
    /// reserve 512 entries for it.
    /// </summary>
    dense1D<TItem> candidates = new dense1D<TItem>();
    /// <summary>
    /// Scratch output of CollectNeighbors inside FillNeighborhood, overwritten on every call.
    /// </summary>
    dense1D<NeighborEntry> neighbors = new dense1D<NeighborEntry>();

    public BoundaryTracker(SegmentSampler sampler_)
    {
        // Defaults used when only a sampler is given; SetParameters can replace them later.
        search_rad = 0.7071067811865476; r2attr = 1.0;
        candidates.reserve(512u, 1u);
        sampler = sampler_;
        size = sampler.Size;
    }

    public BoundaryTracker(double search_rad_, double r2attr_, SegmentSampler sampler_)
    {
        search_rad = search_rad_; r2attr = r2attr_;
        candidates.reserve(512u, 1u);
        sampler = sampler_;
        size = sampler.Size;
    }

    /// <summary>
    /// New values apply from the next query on; size and the scratch buffers are left unchanged.
    /// </summary>
    public void SetParameters(double search_rad_, double r2attr_)
    {
        search_rad = search_rad_; r2attr = r2attr_;
    }

    /// <summary>
    /// Fills result with (distance, id) entries for grid points within search_rad of c, in the
    /// order the grid returns them. result is cleared first, so an empty grid or an empty box
    /// leaves it empty.
    /// </summary>
    public void CollectNeighbors<T>(vector_fixed<T> c, MutableScalar c_scale, ResizableVector<T> p,
        GridIndex<T> grid, dense1D<NeighborEntry> result) where T : new()
    {
        dense2D<T> pts = grid.GetGrid();
        vector_fixed<T> x0 = new vector_fixed<T>(size);
        vector_fixed<T> box_min = new vector_fixed<T>(size);
        vector_fixed<T> box_max = new vector_fixed<T>(size);
        MutableScalar scale = new MutableScalar();
        double dist;
        uint id;

        result.clear();
        if (grid.IsEmpty()) return;

        ComputeSearchBox<T>(c, c_scale, box_min, box_max);
        // The grid points in the search box are the candidates; each is measured below.
        dense1D<uint> cells = new dense1D<uint>();
        grid.CollectCells(box_min, box_max, uint.MaxValue, cells);

        // kept starts at result.begin() and grows with each push, so the resize at the end keeps
        // exactly the appended entries.
        uint kept = result.begin();
        for (uint i = cells.begin(); i != cells.end(); i++)
        {
            id = cells[i];
            p.get_val(id, scale);
            // Points whose scale in p is zero are skipped and never reach the distance test.
            if (scale.IsZero()) continue;

            VectorMath.CopyDense1DToVector<T, T>(pts.data_col(id), pts, 0u, x0, size);
            dist = SegmentSampler.EvaluatePair<T>(c, x0, (double)c_scale, (double)scale, false);
            // The bound is inclusive, so a distance exactly equal to search_rad is kept.
            if (dist <= search_rad)
            {
                result.push_back(new NeighborEntry(new Tuple<double, uint>(dist, id)));
                kept++;
            }
        }
        result.resize(kept - result.begin());
    }

    /// <summary>
    /// Lists the neighbours of point idx in ids_out and dist_out, index-aligned and in the order
    /// SortRange leaves them, with idx itself left out. Both outputs are cleared first.
    /// </summary>
    public void FillNeighborhood<T>(uint idx, ResizableVector<T> p, GridIndex<T> grid,
        dense1D<TItem> ids_out, dense1D<T> dist_out) where T : new()
    {
        dense2D<T> pts = grid.GetGrid();
        vector_fixed<T> x0 = new vector_fixed<T>(size);
        object column = pts.data_col(idx);

        // Created once per point type T and then cached. column is held as object, so the member
        // that copies it into x0 is resolved at runtime against its actual type.
        if (CopyCallSites<T>.InsertVectorSite == null)
        {
            CopyCallSites<T>.InsertVectorSite = CallSite<Action<CallSite, vector_fixed<T>, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Lookup(-100424148), null,
                    typeof(BoundaryTracker<TItem>),
                    new[] { Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.None) }));
        }
        CopyCallSites<T>.InsertVectorSite.Target(CopyCallSites<T>.InsertVectorSite, x0, column);

        MutableScalar scale = new MutableScalar();
        ids_out.clear();
        dist_out.clear();
        p.get_val(idx, scale);

        // Writes into the shared neighbors field, which replaces any result from an earlier call.
        CollectNeighbors<T>(x0, scale, p, grid, neighbors);
        DenseAlgorithms.SortRange<NeighborEntry>(neighbors.begin(), neighbors.end(), neighbors);

        for (uint i = neighbors.begin(); i != neighbors.end(); i++)
        {
            // Drops the query point itself if it was collected as its own neighbour.
            if (neighbors[i].Pair.Item2 == idx) continue;

            // Boxed as object so the runtime-bound calls below choose the overload for the actual
            // value types.
            object dist = neighbors[i].Pair.Item1;
            object id = neighbors[i].Pair.Item2;

            if (CopyCallSites<T>.InsertRowSite == null)
            {
                CopyCallSites<T>.InsertRowSite = CallSite<Action<CallSite, dense1D<T>, object>>.Create(
                    Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Lookup(-100424167), null,
                        typeof(BoundaryTracker<TItem>),
                        new[] { Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.None) }));
            }
            // dist_out and ids_out grow together, one entry for each kept neighbour.
            CopyCallSites<T>.InsertRowSite.Target(CopyCallSites<T>.InsertRowSite, dist_out, dist);

            if (CopyCallSites<T>.UpdateColumnSite == null)
            {
                CopyCallSites<T>.UpdateColumnSite = CallSite<Action<CallSite, dense1D<TItem>, object>>.Create(
                    Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Lookup(-100424186), null,
                        typeof(BoundaryTracker<TItem>),
                        new[] { Arg(CSharpArgumentInfoFlags.UseCompileTimeType), Arg(CSharpArgumentInfoFlags.None) }));
            }
            CopyCallSites<T>.UpdateColumnSite.Target(CopyCallSites<T>.UpdateColumnSite, ids_out, id);
        }
    }

    /// <summary>
    /// Returns true when no listed id with a non-zero scale lies within search_rad of c. The loop
    /// stops at the first one that does, and an empty list returns true.
    /// </summary>
    public bool IsIsolated<T>(vector_fixed<T> c, MutableScalar c_scale, dense2D<T> pts,
        ResizableVector<T> p, dense1D<TItem> ids) where T : new()
    {
        vector_fixed<T> x0 = new vector_fixed<T>(size);
        MutableScalar scale = new MutableScalar();
        bool isolated = true;

        for (uint i = ids.begin(); isolated && i != ids.end(); i++)
        {
            object item = ids.getAt(i);
            if (LookupCallSites<T>.ConvertSite == null)
            {
                LookupCallSites<T>.ConvertSite = CallSite<Func<CallSite, object, uint>>.Create(
                    Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(BoundaryTracker<TItem>)));
            }
            // Each TItem is turned into a uint id by a runtime conversion cached per T; an item
            // with no such conversion makes the binder throw here.
            uint id = LookupCallSites<T>.ConvertSite.Target(LookupCallSites<T>.ConvertSite, item);

            p.get_val(id, scale);
            if (!scale.IsZero())
            {
                VectorMath.CopyDense1DToVector<T, T>(pts.data_col(id), pts, 0u, x0, size);
                // isolated stays true only while every measured distance is strictly greater than
                // search_rad.
                isolated = SegmentSampler.EvaluatePair<T>(c, x0, (double)c_scale, (double)scale, false) > search_rad;
            }
        }
        return isolated;
    }

    /// <summary>
    /// Works like IsIsolated, but planner.IsShorterThan judges each active candidate with
    /// search_rad as the limit. Returns false at the first candidate for which that call returns
    /// false, and true for an empty list.
    /// </summary>
    public bool CheckCandidates<T>(vector_fixed<T> c, MutableScalar c_scale, dense2D<T> pts,
        ResizableVector<T> p, PathPlanner<T, TItem> planner, dense1D<TItem> ids) where T : new()
    {
        vector_fixed<T> x0 = new vector_fixed<T>(size);
        MutableScalar scale = new MutableScalar();
        // Both ids are passed as uint.MaxValue on every IsShorterThan call.
        uint from_id = uint.MaxValue;
        uint to_id = uint.MaxValue;
        bool ok = true;

        for (uint i = ids.begin(); ok && i != ids.end(); i++)
        {
            object item = ids.getAt(i);
            if (SearchCallSites<T>.ConvertIndexSite == null)
            {
                SearchCallSites<T>.ConvertIndexSite = CallSite<Func<CallSite, object, uint>>.Create(
                    Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(BoundaryTracker<TItem>)));
            }
            uint id = SearchCallSites<T>.ConvertIndexSite.Target(SearchCallSites<T>.ConvertIndexSite, item);

            p.get_val(id, scale);
            if (!scale.IsZero())
            {
                VectorMath.CopyDense1DToVector<T, T>(pts.data_col(id), pts, 0u, x0, size);
                ok = planner.IsShorterThan(c, from_id, c_scale, x0, to_id, scale, search_rad);
            }
        }
        return ok;
    }

    /// <summary>
    /// Returns true for an empty cursor. Otherwise copies the cursor's points inside the search box
    /// into candidates and returns the IsIsolated result for them.
    /// </summary>
    public bool IsCovered<T>(vector_fixed<T> c, MutableScalar c_scale, ResizableVector<T> p,
        BitColumnCursor<T, TItem> cursor) where T : new()
    {
        dense2D<T> pts = cursor.get_P();
        // These box vectors are sized from p.DefaultTag, not from size.
        vector_fixed<T> box_min = new vector_fixed<T>(p.DefaultTag);
        vector_fixed<T> box_max = new vector_fixed<T>(p.DefaultTag);

        if (cursor.empty()) return true;

        ComputeSearchBox<T>(c, c_scale, box_min, box_max);
        candidates.clear();
        cursor.copy_in_box(box_min, box_max, candidates.begin(), candidates);
        return IsIsolated<T>(c, c_scale, pts, p, candidates);
    }

    /// <summary>
    /// Takes the centre from column idx of the cursor's point matrix and its scale from p, then
    /// delegates to IsCovered.
    /// </summary>
    public bool IsCoveredAt<T>(uint idx, ResizableVector<T> p, BitColumnCursor<T, TItem> cursor) where T : new()
    {
        vector_fixed<T> c = new vector_fixed<T>(cursor.get_P().data_col(idx), cursor.get_P(), size);
        MutableScalar scale = new MutableScalar();
        p.get_val(idx, scale);
        return IsCovered<T>(c, scale, p, cursor);
    }

    /// <summary>
    /// Uses an untyped source: reads a point matrix and a flag from it through runtime-bound calls
    /// and returns true at once when the flag is true. Otherwise source fills candidates from the
    /// search box and CheckCandidates decides.
    /// </summary>
    public bool IsPointCovered<T>(vector_fixed<T> c, MutableScalar c_scale, ResizableVector<T> p,
        object source, PathPlanner<T, TItem> planner) where T : new()
    {
        if (RefineCallSites<T>.CastMatrixSite == null)
        {
            RefineCallSites<T>.CastMatrixSite = CallSite<Func<CallSite, object, dense2D<T>>>.Create(
                Binder.Convert(CSharpBinderFlags.None, typeof(dense2D<T>), typeof(BoundaryTracker<TItem>)));
        }
        if (RefineCallSites<T>.ReadDataSite == null)
        {
            RefineCallSites<T>.ReadDataSite = CallSite<Func<CallSite, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Lookup(-100424077), null,
                    typeof(BoundaryTracker<TItem>),
                    new[] { Arg(CSharpArgumentInfoFlags.None) }));
        }
        // The matrix is read before the flag is checked, so source must bind both members even
        // when the early return is taken.
        dense2D<T> pts = RefineCallSites<T>.CastMatrixSite.Target(RefineCallSites<T>.CastMatrixSite,
            RefineCallSites<T>.ReadDataSite.Target(RefineCallSites<T>.ReadDataSite, source));

        vector_fixed<T> box_min = new vector_fixed<T>(size);
        vector_fixed<T> box_max = new vector_fixed<T>(size);

        if (RefineCallSites<T>.IsTrueSite == null)
        {
            RefineCallSites<T>.IsTrueSite = CallSite<Func<CallSite, object, bool>>.Create(
                Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue,
                    typeof(BoundaryTracker<TItem>),
                    new[] { Arg(CSharpArgumentInfoFlags.None) }));
        }
        if (RefineCallSites<T>.ReadFlagSite == null)
        {
            RefineCallSites<T>.ReadFlagSite = CallSite<Func<CallSite, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Lookup(-100424072), null,
                    typeof(BoundaryTracker<TItem>),
                    new[] { Arg(CSharpArgumentInfoFlags.None) }));
        }
        // Any flag value that the runtime true operator accepts as true ends the check with true.
        if (RefineCallSites<T>.IsTrueSite.Target(RefineCallSites<T>.IsTrueSite,
            RefineCallSites<T>.ReadFlagSite.Target(RefineCallSites<T>.ReadFlagSite, source)))
        {
            return true;
        }

        ComputeSearchBox<T>(c, c_scale, box_min, box_max);
        candidates.clear();

        if (RefineCallSites<T>.ComputeSite == null)
        {
            RefineCallSites<T>.ComputeSite =
                CallSite<Action<CallSite, object, vector_fixed<T>, vector_fixed<T>, int, dense1D<TItem>>>.Create(
                    Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Lookup(-100424091), null,
                        typeof(BoundaryTracker<TItem>),
                        new[]
                        {
                            Arg(CSharpArgumentInfoFlags.None),
                            Arg(CSharpArgumentInfoFlags.UseCompileTimeType),
                            Arg(CSharpArgumentInfoFlags.UseCompileTimeType),
                            Arg(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant),
                            Arg(CSharpArgumentInfoFlags.UseCompileTimeType)
                        }));
        }
        // The literal 0 is bound as a constant int argument; the candidates list filled here then
        // goes to CheckCandidates.
        RefineCallSites<T>.ComputeSite.Target(RefineCallSites<T>.ComputeSite, source, box_min, box_max, 0, candidates);

        return CheckCandidates<T>(c, c_scale, pts, p, planner, candidates);
    }

    /// <summary>
    /// Box of half-width search_rad * r2attr * c_scale around c in each of the first size
    /// coordinates, r2attr bounding how much larger a neighbour's scale may be than c's, so the
    /// points within search_rad in the scaled distance lie in the box.
    /// </summary>
    void ComputeSearchBox<T>(vector_fixed<T> c, MutableScalar c_scale, vector_fixed<T> box_min, vector_fixed<T> box_max) where T : new()
    {
        // Example: search_rad 0.5, r2attr 2 and c_scale 3 give half 3, so c[k] = 10 yields the
        // range 7 to 13.
        double half = search_rad * r2attr * (double)c_scale;
        for (uint k = 0u; k < size; k++)
        {
            // dynamic arithmetic lets the unconstrained T be used as a number; a T that cannot add
            // or subtract a double fails at runtime.
            box_min[k] = (dynamic)((dynamic)c[k] - half);
            box_max[k] = (dynamic)((dynamic)c[k] + half);
        }
    }

    /// <summary>
    /// The argument descriptions carry no names, so every runtime-bound argument is positional.
    /// </summary>
    static CSharpArgumentInfo Arg(CSharpArgumentInfoFlags flags)
    {
        return CSharpArgumentInfo.Create(flags, null);
    }

    /// <summary>
    /// Pairs a distance with a point id for CollectNeighbors results; the parameterless constructor
    /// leaves Pair null.
    /// </summary>
    internal sealed class NeighborEntry
    {
        public Tuple<double, uint> Pair;

        public NeighborEntry()
        {
        }

        public NeighborEntry(Tuple<double, uint> pair)
        {
            Pair = pair;
        }
    }

    /// <summary>
    /// Each holder is generic in the point type, so each T used in a query keeps its own call
    /// sites, created on first use.
    /// </summary>
    private static class RefineCallSites<TPoint> where TPoint : new()
    {
        public static CallSite<Func<CallSite, object, object>> ReadDataSite;
        public static CallSite<Func<CallSite, object, dense2D<TPoint>>> CastMatrixSite;
        public static CallSite<Func<CallSite, object, object>> ReadFlagSite;
        public static CallSite<Func<CallSite, object, bool>> IsTrueSite;
        public static CallSite<Action<CallSite, object, vector_fixed<TPoint>, vector_fixed<TPoint>, int, dense1D<TItem>>> ComputeSite;
    }

    private static class ScaleCallSites<TPoint> where TPoint : new()
    {
        public static CallSite<Func<CallSite, object, double, object>> ScaleDoubleSite;
        public static CallSite<Func<CallSite, object, object>> ScaleReadSite;
        public static CallSite<Func<CallSite, object, bool>> ScaleTestSite;
        public static CallSite<Action<CallSite, Type, object, vector_fixed<TPoint>>> ScaleSetSite;
    }

    private static class CopyCallSites<TPoint> where TPoint : new()
    {
        public static CallSite<Action<CallSite, vector_fixed<TPoint>, object>> InsertVectorSite;
        public static CallSite<Action<CallSite, dense1D<TPoint>, object>> InsertRowSite;
        public static CallSite<Action<CallSite, dense1D<TItem>, object>> UpdateColumnSite;
    }

    private static class SearchCallSites<TPoint> where TPoint : new()
    {
        public static CallSite<Func<CallSite, object, uint>> ConvertIndexSite;
    }

    private static class LookupCallSites<TPoint> where TPoint : new()
    {
        public static CallSite<Func<CallSite, object, uint>> ConvertSite;
    }
}
