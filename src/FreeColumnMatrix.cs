/*
 * Keeps a column-stored matrix whose released column indices go onto a free list so later
 * insertions can reuse them, and derives pair weights from that matrix for a mesh.
 * FreeColumnMatrix keeps its own row count as the column height, plus two pieces of free state: a
 * stack of released indices and a per-index flag list. A caller releases a column with
 * ReleaseColumn and takes one with AcquireColumnIndex, which reuses a free index or falls back to
 * cols(). CompactColumns later removes the free columns, shifts the kept data left and resets the
 * free state. Several steps run through runtime-bound call sites that are created once and cached
 * in nested static classes.
 */
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

internal sealed class FreeColumnMatrix<T> : dense2D<T> where T : new()
{
    /// <summary>
    /// Column height used for every reserve, resize and copy of column data; it is separate from
    /// the base row count, which GetBaseRowCount exposes.
    /// </summary>
    private uint rowCount;
    /// <summary>
    /// Per-index free markers, kept beside the freeColumns stack; an index past the end counts as
    /// not free.
    /// </summary>
    private List<bool> freeFlags = new List<bool>();
    /// <summary>
    /// Stack of released column indices; it can still hold indices that are no longer below cols()
    /// after a shrink, and PopFreeColumn discards those.
    /// </summary>
    private dense1D<uint> freeColumns = new dense1D<uint>();
    public FreeColumnMatrix()
    {
    }
    public FreeColumnMatrix(uint a)
    {
        rowCount = a;
    }
    /// <summary>
    /// Adopts another matrix's storage with i as the column height, then sizes the flag list's
    /// capacity to that matrix's column capacity.
    /// </summary>
    public void insert(dense2D<T> a, uint i)
    {
        rowCount = i;
        shallow_copy(a);
        ReserveFlags(a.cols_capacity());
    }
    public uint GetRowCount()
    {
        return rowCount;
    }
    public uint GetBaseRowCount()
    {
        return base.GetRowCount();
    }
    public uint ActiveColumnCount()
    {
        return cols() - CountFreeColumns();
    }
    public uint CountFreeColumns()
    {
        return DenseAlgorithms.CountMatching<uint>(freeColumns.begin(), freeColumns.end(), freeColumns, BinderNames.itd(-100404497), cols());
    }
    public bool ReserveColumn(uint a)
    {
        // Grows only the flag list's capacity; its Count is unchanged.
        ReserveFlags(a);
        return ReserveCell(rowCount, a);
    }
    public bool ReserveCell(uint a, uint i)
    {
        ReserveFlags(i);
        return reserve(a, i, 1u);
    }
    public void ClearPreserving()
    {
        clear();
        ResetFreeList();
    }
    public void ClearFully()
    {
        clear_hard();
        ResetFreeList();
    }
    /// <summary>
    /// Changes the column count only; the column height stays rowCount.
    /// </summary>
    public bool resize(uint a)
    {
        uint i = cols();
        if (a == i)
        {
            return true;
        }
        if (!base.resize(rowCount, a))
        {
            return false;
        }
        if (a < i)
        {
            // Runs after the base resize, so TrimFlags(0) cuts the flag list to the new, smaller
            // cols().
            TrimFlags(0u);
        }
        return true;
    }
    public bool resize(uint a, uint i)
    {
        return resize(i);
    }
    public void ShallowAssign(FreeColumnMatrix<T> a)
    {
        shallow_copy(a);
        CopyFreeState(a);
    }
    public void DeepCopyFrom(FreeColumnMatrix<T> a)
    {
        // Without this guard, CopyFreeState would clear freeColumns and then copy from that same
        // emptied list, losing the free list.
        if ((object)a == (object)this)
        {
            return;
        }
        copy(a);
        CopyFreeState(a);
    }
    /// <summary>
    /// Evaluates a &lt; cols() at run time; if that is false the false result is returned,
    /// otherwise it is combined with the negation of a bound member called on this with a. This
    /// keeps the short-circuit order, so the member is only called for an index below cols().
    /// </summary>
    public bool IsValidColumnDynamic(object a)
    {
        if (IsValidColumnSites.LessThanSite == null)
        {
            IsValidColumnSites.LessThanSite = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.LessThan, typeof(FreeColumnMatrix<T>), new[] { Argument(CSharpArgumentInfoFlags.None), Argument(CSharpArgumentInfoFlags.UseCompileTimeType) }));
        }
        object i = IsValidColumnSites.LessThanSite.Target(IsValidColumnSites.LessThanSite, a, cols());
        if (IsValidColumnSites.IsFalseSite == null)
        {
            IsValidColumnSites.IsFalseSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsFalse, typeof(FreeColumnMatrix<T>), new[] { Argument(CSharpArgumentInfoFlags.None) }));
        }
        object result;
        if (IsValidColumnSites.IsFalseSite.Target(IsValidColumnSites.IsFalseSite, i))
        {
            result = i;
        }
        else
        {
            if (IsValidColumnSites.ColumnCheckInvokeSite == null)
            {
                IsValidColumnSites.ColumnCheckInvokeSite = CallSite<Func<CallSite, FreeColumnMatrix<T>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100416040), null, typeof(FreeColumnMatrix<T>), new[] { Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.None) }));
            }
            if (IsValidColumnSites.NotSite == null)
            {
                IsValidColumnSites.NotSite = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Not, typeof(FreeColumnMatrix<T>), new[] { Argument(CSharpArgumentInfoFlags.None) }));
            }
            if (IsValidColumnSites.AndSite == null)
            {
                IsValidColumnSites.AndSite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical, ExpressionType.And, typeof(FreeColumnMatrix<T>), new[] { Argument(CSharpArgumentInfoFlags.None), Argument(CSharpArgumentInfoFlags.None) }));
            }
            object check = IsValidColumnSites.ColumnCheckInvokeSite.Target(IsValidColumnSites.ColumnCheckInvokeSite, this, a);
            result = IsValidColumnSites.AndSite.Target(IsValidColumnSites.AndSite, i, IsValidColumnSites.NotSite.Target(IsValidColumnSites.NotSite, check));
        }
        if (IsValidColumnSites.ConvertBoolSite == null)
        {
            IsValidColumnSites.ConvertBoolSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(FreeColumnMatrix<T>)));
        }
        return IsValidColumnSites.ConvertBoolSite.Target(IsValidColumnSites.ConvertBoolSite, result);
    }
    /// <summary>
    /// Grows the matrix by one column only when a equals cols(); any other index is written in
    /// place. It returns false only when that growth fails.
    /// </summary>
    public bool __construct(uint a, object i)
    {
        uint j = cols();
        bool m = true;
        if (a == j)
        {
            // Capacity doubles, with a floor of 8: with cols() at 0 it reserves 8 columns, with
            // cols() and capacity both 10 it reserves 20.
            if (a >= cols_capacity())
            {
                reserve(rowCount, Math.Max(8u, 2u * j), 1u);
            }
            m = base.resize(rowCount, j + 1u);
        }
        if (m)
        {
            if (AppendSites.AppendInvokeSite == null)
            {
                AppendSites.AppendInvokeSite = CallSite<Action<CallSite, Type, int, object, uint, FreeColumnMatrix<T>, uint>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100416059), null, typeof(FreeColumnMatrix<T>), new[] { Argument(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant), Argument(CSharpArgumentInfoFlags.None), Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType) }));
            }
            // Binds at run time to a static member on VectorMath, passing i, the storage offset of
            // column a, this matrix and the column height.
            AppendSites.AppendInvokeSite.Target(AppendSites.AppendInvokeSite, typeof(VectorMath), 0, i, base.data_col(a), this, rowCount);
        }
        return m;
    }
    /// <summary>
    /// Returns uint.MaxValue when the bound call on index i and value a converts to false;
    /// otherwise i, which may equal the old cols() when no free index was reusable.
    /// </summary>
    public uint AcquireColumnIndex(object a)
    {
        uint i = PopFreeColumn();
        if (AcquireSites.AcquireInvokeSite == null)
        {
            AcquireSites.AcquireInvokeSite = CallSite<Func<CallSite, FreeColumnMatrix<T>, uint, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100416462), null, typeof(FreeColumnMatrix<T>), new[] { Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.None) }));
        }
        if (AcquireSites.AcquireConvertSite == null)
        {
            AcquireSites.AcquireConvertSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(FreeColumnMatrix<T>)));
        }
        object constructed = AcquireSites.AcquireInvokeSite.Target(AcquireSites.AcquireInvokeSite, this, i, a);
        if (!AcquireSites.AcquireConvertSite.Target(AcquireSites.AcquireConvertSite, constructed))
        {
            i = uint.MaxValue;
        }
        return i;
    }
    public void ReleaseColumn(uint a)
    {
        MarkFree(a);
    }
    /// <summary>
    /// TrimFlags runs before pop_back so cols() still holds the old count and cols() minus a is the
    /// count left after truncation.
    /// </summary>
    public void TruncateColumns(uint a)
    {
        TrimFlags(a);
        pop_back(a);
    }
    /// <summary>
    /// Builds a buffer of cols() plus the free-list length, fills the first cols() slots, appends
    /// the free indices after them and sorts only that appended part. The range call over the two
    /// parts returns the new end, and the vector is cut to that length.
    /// </summary>
    public dense1D<uint> ListActiveColumns()
    {
        dense1D<uint> a = new dense1D<uint>(cols() + freeColumns.GetRowCount());
        uint i = a.begin() + cols();
        DenseAlgorithms.FillIndexed<uint>(a, 0u, i);
        DenseAlgorithms.AppendRange<uint>(freeColumns.begin(), freeColumns.end(), freeColumns, i, a.GetRowCount(), a);
        DenseAlgorithms.SortRange<uint>(i, freeColumns.GetRowCount(), a);
        i = DenseAlgorithms.MergeRanges<uint>(a.begin(), i, a, i, i + freeColumns.GetRowCount(), a);
        a.resize(i - a.begin());
        return a;
    }
    public dense1D<uint> CloneFreeList()
    {
        dense1D<uint> a = new dense1D<uint>();
        a.copy(freeColumns);
        return a;
    }
    /// <summary>
    /// Copies the columns listed by ListActiveColumns into a; ExtractActive does the same into a
    /// new matrix.
    /// </summary>
    public bool AppendActiveTo(dense2D<T> a)
    {
        return MatrixKernels.push_back<T, uint>((dense2D<T>)this, ListActiveColumns(), a);
    }
    public dense2D<T> ExtractActive()
    {
        dense2D<T> a = new dense2D<T>();
        MatrixKernels.push_back<T, uint>((dense2D<T>)this, ListActiveColumns(), a);
        return a;
    }

    public T functorMethod(uint a, uint i)
    {
        return base.functorMethod(a, i);
    }
    public uint data_col(uint a)
    {
        return base.data_col(a);
    }
    public vector_fixed<T> GetColumnVector(uint a)
    {
        return new vector_fixed<T>(data_col(a));
    }
    /// <summary>
    /// Removes free columns by moving each kept column down into the first unused slot, records
    /// each kept column's new index in a, and returns the new column count.
    /// </summary>
    public uint CompactColumns<V>(dense1D<V> a) where V : new()
    {
        uint i, j;
        uint m = cols();
        uint n, p;
        uint s = CountFreeColumns();
        uint v = begin();
        object x = uint.MaxValue;
        a.clear();
        if (CompactSites<V>.CompactInvokeSite == null)
        {
            CompactSites<V>.CompactInvokeSite = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100416449), null, typeof(FreeColumnMatrix<T>), new[] { Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.None) }));
        }
        // Prepares a through a runtime-bound call with the old column count and uint.MaxValue,
        // before any index is written.
        CompactSites<V>.CompactInvokeSite.Target(CompactSites<V>.CompactInvokeSite, a, m, x);
        if (s == 0u)
        {
            DenseAlgorithms.FillIndexed<V>(a, 0u, a.GetRowCount());
            return m;
        }
        // When every column is free nothing is moved; the matrix and free state are cleared and
        // the new count is 0.
        if (s == m)
        {
            ClearPreserving();
            return 0u;
        }
        DenseAlgorithms.SortRange<uint>(freeColumns.begin(), freeColumns.end(), freeColumns);
        // The sentinel is larger than any column index, so the scan below never reads past the
        // sorted free list.
        freeColumns.push_back(uint.MaxValue);
        n = freeColumns.begin();
        p = a.begin();
        j = i = 0u;
        // Example: 5 columns with free {3,1} sort to [1,3,MAX]; j=0 stays at 0, j=1 is skipped,
        // j=2 moves to 1, j=3 is skipped, j=4 moves to 2, and 3 is returned.
        while (j < m)
        {
            if (j < freeColumns.getAt(n))
            {
                if (i < j)
                {
                    // Columns are stored one after another, each rowCount elements long, so column
                    // j starts at begin() plus rowCount times j.
                    VectorMath.CopyDense2DRange<T>(v + rowCount * j, this, v + rowCount * i, this, rowCount);
                }
                object @as = i;
                if (CompactSites<V>.ShiftInvokeSite == null)
                {
                    CompactSites<V>.ShiftInvokeSite = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100416476), null, typeof(FreeColumnMatrix<T>), new[] { Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.UseCompileTimeType), Argument(CSharpArgumentInfoFlags.None) }));
                }
                // p advances with j, so the new index i is stored at the slot of the old index j.
                CompactSites<V>.ShiftInvokeSite.Target(CompactSites<V>.ShiftInvokeSite, a, p, @as);
                i++;
            }
            else
            {
                n++;
            }
            j++;
            p++;
        }
        // After the compaction the free list is stale and is cleared.
        base.resize(rowCount, i);
        ResetFreeList();
        return i;
    }
    private bool __is_free(uint a)
    {
        if ((long)(ulong)a >= freeFlags.Count)
        {
            return false;
        }
        return freeFlags[System.Convert.ToInt32(a)];
    }
    private void MarkFree(uint a)
    {
        // The index is pushed even if already listed; the flag list is grown with false entries so
        // that index a exists before it is set.
        freeColumns.push_back(a);
        if ((long)(ulong)a >= freeFlags.Count)
        {
            for (int i = freeFlags.Count - 1; i >= (long)(ulong)(a + 1u); i--)
            {
                freeFlags.RemoveAt(i);
            }
            for (int j = freeFlags.Count; j < (long)(ulong)(a + 1u); j++)
            {
                freeFlags.Insert(j, false);
            }
        }
        freeFlags[System.Convert.ToInt32(a)] = true;
    }
    /// <summary>
    /// Pops until an index below cols() appears; indices at or past cols() are dropped. With cols()
    /// at 5 and stack [2,7], 7 is dropped and 2 returned; with only [7], the result is clamped to
    /// 5, meaning a new column at the end.
    /// </summary>
    private uint PopFreeColumn()
    {
        uint a = cols();
        uint i = a;
        while (!freeColumns.empty() && i >= a)
        {
            i = freeColumns.back();
            freeColumns.pop_back();
        }
        if (i > a)
        {
            i = a;
        }
        // The flag is cleared only when the index falls within the flag list; an appended index
        // has no flag.
        if ((long)(ulong)i < freeFlags.Count)
        {
            freeFlags[System.Convert.ToInt32(i)] = false;
        }
        return i;
    }
    private void ResetFreeList()
    {
        freeColumns.clear();
        freeFlags.Clear();
    }
    private void CopyFreeState(FreeColumnMatrix<T> a)
    {
        freeColumns.clear();
        freeColumns.push_back(a.freeColumns, true);
        // A new list, so later changes to either matrix's flags do not reach the other.
        freeFlags = new List<bool>(a.freeFlags);
    }
    private void ReserveFlags(uint a)
    {
        if ((long)(ulong)a > freeFlags.Capacity)
        {
            freeFlags.Capacity = System.Convert.ToInt32(a);
        }
    }
    /// <summary>
    /// Shrinks the flag list to cols() minus a entries when it is longer; a shorter list is left as
    /// it is.
    /// </summary>
    private void TrimFlags(uint a)
    {
        uint i = cols();
        if ((long)(ulong)(i - a) < freeFlags.Count)
        {
            for (int j = freeFlags.Count - 1; j >= System.Convert.ToInt32(i - a); j--)
            {
                freeFlags.RemoveAt(j);
            }
            for (int m = freeFlags.Count; m < System.Convert.ToInt32(i - a); m++)
            {
                freeFlags.Insert(m, false);
            }
        }
    }
    internal bool IsValidColumn(object a)
    {
        return this.IsValidColumnDynamic(a);
    }
    internal void AssignCopy(FreeColumnMatrix<T> a)
    {
        this.DeepCopyFrom(a);
    }
    /// <summary>
    /// Builds argument info with no name for the runtime binder calls.
    /// </summary>
    private static CSharpArgumentInfo Argument(CSharpArgumentInfoFlags a)
    {
        return CSharpArgumentInfo.Create(a, null);
    }

    /// <summary>
    /// Call sites created on first use and cached in static fields, one set per closed generic
    /// type, shared by every instance of that type.
    /// </summary>
    private static class IsValidColumnSites
    {
        public static CallSite<Func<CallSite, object, uint, object>> LessThanSite;
        public static CallSite<Func<CallSite, FreeColumnMatrix<T>, object, object>> ColumnCheckInvokeSite;
        public static CallSite<Func<CallSite, object, object>> NotSite;
        public static CallSite<Func<CallSite, object, object, object>> AndSite;
        public static CallSite<Func<CallSite, object, bool>> IsFalseSite;
        public static CallSite<Func<CallSite, object, bool>> ConvertBoolSite;
    }
    private static class AppendSites
    {
        public static CallSite<Action<CallSite, Type, int, object, uint, FreeColumnMatrix<T>, uint>> AppendInvokeSite;
    }
    private static class AcquireSites
    {
        public static CallSite<Func<CallSite, FreeColumnMatrix<T>, uint, object, object>> AcquireInvokeSite;
        public static CallSite<Func<CallSite, object, bool>> AcquireConvertSite;
    }
    private static class CompactSites<V> where V : new()
    {
        public static CallSite<Action<CallSite, dense1D<V>, uint, object>> CompactInvokeSite;
        public static CallSite<Action<CallSite, dense1D<V>, uint, object>> ShiftInvokeSite;
    }
}


/// <summary>
/// Gives a weight between two grid columns of a mesh, from the active solver's distance or from the
/// mesh weight vector.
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
        double p = 0d;
        if (useSolverMetric)
        {
            // Compares the two columns as fixed vectors of the reference dimension.
            p = mesh.GetActiveSolver().ComputeDistance(new vector_fixed<T>(m.data_col(a), m, System.Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM)), new vector_fixed<T>(m.data_col(i), m, System.Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM)));
        }
        // A zero distance, or the solver metric being off, falls back to the length that the
        // weight vector computes for the two columns.
        if (p == 0d)
        {
            p = n.compute_length(m, a, i, false);
        }
        // When j is set, values above 1 are inverted: a distance of 4 gives 0.25, while 0.5 stays
        // 0.5.
        if (p > 1d & j)
        {
            p = 1d / p;
        }
        return p;
    }
    /// <summary>
    /// Takes the edge's two nodes as runtime-typed values, calls a runtime-bound member of this
    /// object with them and i, and converts the result to double.
    /// </summary>
    public double ComputeWeightFromPair(Edge<U> a, bool i = true)
    {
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

    /// <summary>
    /// Cached call sites for ComputeWeightFromPair, created on first use and shared per closed
    /// generic type.
    /// </summary>
    private static class WeightSites
    {
        public static CallSite<Func<CallSite, SimilarityWeight<T, U>, object, object, bool, object>> WeightInvokeSite;
        public static CallSite<Func<CallSite, object, double>> WeightConvertSite;
    }
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
