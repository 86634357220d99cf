/*
 * These routines take index data stored in dense1D and dense2D containers and derive counting,
 * ranking and column-structure results from it, addressing elements by uint offsets from begin().
 * Arithmetic and comparisons on element values go through dynamic call sites, because V is an open
 * type parameter. BuildCumulativeIndex assigns first-appearance ranks through a lookup table.
 * ComputeSparseStructure and ComputeDenseFactorization both flatten a dense matrix column by
 * column and then hand off to ComputeFactorColumns or EliminateColumns; FactorizeDense runs the
 * two in sequence. ComputeReachableSet groups input positions by value with a counting sort. The
 * int-returning methods report 0 on success and a negative code otherwise.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

/// <summary>
/// Static, so there is no instance state. The only state that persists between calls is the
/// call-site caches in the nested generic classes, each of which keeps one set of fields per
/// element type V.
/// </summary>
internal static class DenseSolver2
{
    /// <summary>
    /// A generic nested static class gets its own static fields for each type argument, so every V
    /// has its own copy of these call sites. Each field stays null until BuildCumulativeIndex first
    /// needs it, and the bound rules are then reused on later calls.
    /// </summary>
    private static class RankCallSites<T0> where T0 : new()
    {
        /// <summary>
        /// Calls a member, whose name BinderNames.itd resolves, on a dense1D with one dynamic
        /// argument and discards the result. It is used only in the resetAll branch.
        /// </summary>
        public static CallSite<Action<CallSite, dense1D<T0>, object>> SetSentinel;

        /// <summary>
        /// Binds == between a V and a dynamic operand. The result is itself dynamic and needs
        /// IsTruthy to become a bool.
        /// </summary>
        public static CallSite<Func<CallSite, T0, object, object>> EqualsSentinel;

        public static CallSite<Func<CallSite, object, bool>> IsTruthy;

        /// <summary>
        /// AddIndex binds uint + dynamic and ToUintIndex converts the sum back to uint. Together
        /// they turn an element value into a slot of the lookup table.
        /// </summary>
        public static CallSite<Func<CallSite, uint, object, object>> AddIndex;

        public static CallSite<Func<CallSite, object, uint>> ToUintIndex;

        /// <summary>
        /// Calls a member on lookup with a uint slot and a dynamic value, discarding the result. In
        /// the first pass the value is always the sentinel.
        /// </summary>
        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> AppendIndex;

        /// <summary>
        /// EqualsTarget through ToUintOffset repeat the sentinel test and the slot arithmetic for
        /// the second pass, each in its own cache field.
        /// </summary>
        public static CallSite<Func<CallSite, T0, object, object>> EqualsTarget;

        public static CallSite<Func<CallSite, object, bool>> IsTruthyTarget;

        public static CallSite<Func<CallSite, uint, object, object>> AddOffset;

        public static CallSite<Func<CallSite, object, uint>> ToUintOffset;

        /// <summary>
        /// Together with IsTruthyLookup, this tests whether the lookup slot still reads as the
        /// sentinel. That test decides whether a value is being seen for the first time.
        /// </summary>
        public static CallSite<Func<CallSite, T0, object, object>> EqualsLookup;

        public static CallSite<Func<CallSite, object, bool>> IsTruthyLookup;

        /// <summary>
        /// Calls a member on lookup with the slot and the boxed running rank.
        /// </summary>
        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> AppendLookup;
    }

    /// <summary>
    /// Walks values twice. The first pass prepares the lookup slots that the values point to. The
    /// second pass gives each first-seen value the next rank, pushes it into unique and passes the
    /// slot's lookup entry to values.insert. Returns 0 on success, or -199 if lookup cannot be
    /// resized or if the number of pushed values differs from the number of ranks handed out.
    /// </summary>
    public static int BuildCumulativeIndex<V>(dense1D<V> values, dense1D<V> unique, dense1D<V> lookup, bool resetAll) where V : new()
    {
        uint index;

        uint position;

        uint slot;

        object sentinel;

        uint found;

        uint lookupBase;

        // Taken before anything is written, so both passes walk the same number of elements even
        // though values.insert runs inside the second pass.
        uint count = values.GetRowCount();

        // Boxed as object so that it compares against V elements through dynamic binding. Elements
        // equal to uint.MaxValue are skipped by both passes.
        sentinel = uint.MaxValue;
        // Both outputs are cleared up front, so empty input returns 0 with unique and lookup left
        // empty.
        unique.clear();
        lookup.clear();

        if (values.empty())
        {
            return 0;
        }

        // Allocation
        uint lookupSize = DynamicAlgorithms.MaxFiniteValue<V>(values) + 1u;

        // The table is sized one past MaxFiniteValue so that each admitted value can serve
        // directly as an offset from lookup.begin(). If resize reports false, the method returns
        // -199 before any slot is touched.
        if (!lookup.resize(lookupSize))
        {
            return -199;
        }

        // With resetAll, the sentinel goes to a single member call on the whole lookup. Otherwise
        // only the slots named by the values are visited, one call per non-sentinel element.
        if (resetAll)
        {
            if (RankCallSites<V>.SetSentinel == null)
            {
                RankCallSites<V>.SetSentinel = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403685), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            RankCallSites<V>.SetSentinel.Target(RankCallSites<V>.SetSentinel, lookup, sentinel);
        }
        else
        {
            // index and lookupBase are offsets from begin(). Together with position they advance
            // in step through the count elements.
            index = values.begin();

            lookupBase = lookup.begin();

            position = 0u;

            while (position < count)
            {
                if (RankCallSites<V>.IsTruthy == null)
                {
                    RankCallSites<V>.IsTruthy = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                if (RankCallSites<V>.EqualsSentinel == null)
                {
                    RankCallSites<V>.EqualsSentinel = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                // The dynamic == result is converted to bool. Elements equal to the sentinel fall
                // through without any lookup call.
                if (!RankCallSites<V>.IsTruthy.Target(RankCallSites<V>.IsTruthy, RankCallSites<V>.EqualsSentinel.Target(RankCallSites<V>.EqualsSentinel, values.getAt(index), sentinel)))
                {
                    object value = values.getAt(index);

                    if (RankCallSites<V>.ToUintIndex == null)
                    {
                        RankCallSites<V>.ToUintIndex = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                    }

                    if (RankCallSites<V>.AddIndex == null)
                    {
                        RankCallSites<V>.AddIndex = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    // For example, with lookupBase 0 an element of value 7 maps to slot 7. The
                    // second pass uses the same formula, so both passes address the same slots.
                    slot = RankCallSites<V>.ToUintIndex.Target(RankCallSites<V>.ToUintIndex, RankCallSites<V>.AddIndex.Target(RankCallSites<V>.AddIndex, lookupBase, value));

                    if (RankCallSites<V>.AppendIndex == null)
                    {
                        RankCallSites<V>.AppendIndex = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403712), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    // The slot and the sentinel go to a member of lookup. Elements that repeat a
                    // value produce the same call again.
                    RankCallSites<V>.AppendIndex.Target(RankCallSites<V>.AppendIndex, lookup, slot, sentinel);
                }

                position++;
                index++;
            }
        }

        // Check how many symbols are found
        index = values.begin();

        lookupBase = lookup.begin();

        // found counts the first sightings and also serves as the next rank, so ranks run 0, 1, 2
        // in order of first appearance.
        position = found = 0u;

        // The ranking pass. It visits elements in storage order, so which value gets which rank
        // depends on that order.
        while (position < count)
        {
            if (RankCallSites<V>.IsTruthyTarget == null)
            {
                RankCallSites<V>.IsTruthyTarget = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            if (RankCallSites<V>.EqualsTarget == null)
            {
                RankCallSites<V>.EqualsTarget = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            // Sentinel elements are neither ranked, pushed into unique nor passed to
            // values.insert.
            if (!RankCallSites<V>.IsTruthyTarget.Target(RankCallSites<V>.IsTruthyTarget, RankCallSites<V>.EqualsTarget.Target(RankCallSites<V>.EqualsTarget, values.getAt(index), sentinel)))
            {
                object value = values.getAt(index);

                if (RankCallSites<V>.ToUintOffset == null)
                {
                    RankCallSites<V>.ToUintOffset = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                }

                if (RankCallSites<V>.AddOffset == null)
                {
                    RankCallSites<V>.AddOffset = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                // Same slot arithmetic as the first pass. Example: values 5, 2, 5 with lookupBase
                // 0 visit slots 5, 2, 5 in that order.
                slot = RankCallSites<V>.ToUintOffset.Target(RankCallSites<V>.ToUintOffset, RankCallSites<V>.AddOffset.Target(RankCallSites<V>.AddOffset, lookupBase, value));

                if (RankCallSites<V>.IsTruthyLookup == null)
                {
                    RankCallSites<V>.IsTruthyLookup = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                if (RankCallSites<V>.EqualsLookup == null)
                {
                    RankCallSites<V>.EqualsLookup = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                // A slot that still reads as the sentinel marks a value not yet ranked. In the 5,
                // 2, 5 example this check decides whether the second 5 is pushed again, which
                // depends on what the rank call wrote at slot 5.
                if (RankCallSites<V>.IsTruthyLookup.Target(RankCallSites<V>.IsTruthyLookup, RankCallSites<V>.EqualsLookup.Target(RankCallSites<V>.EqualsLookup, lookup.getAt(slot), sentinel)))
                {
                    // unique receives values in first-appearance order, one push per rank.
                    unique.push_back(values.getAt(index));

                    // The rank is boxed because the member is bound dynamically.
                    object rank = found;

                    if (RankCallSites<V>.AppendLookup == null)
                    {
                        RankCallSites<V>.AppendLookup = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403699), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    // This runs before found is incremented, so the rank passed is the count of
                    // values found before this one.
                    RankCallSites<V>.AppendLookup.Target(RankCallSites<V>.AppendLookup, lookup, slot, rank);

                    found++;
                }

                // Runs for every non-sentinel element and comes after the rank call. A first
                // sighting therefore reads its slot after the rank call has run.
                values.insert(index, lookup.getAt(slot));
            }

            position++;
            index++;
        }

        // The number of pushes into unique must equal found. Otherwise -199 is returned, while the
        // partly filled outputs are left in place.
        if (unique.GetRowCount() != found)
        {
            return -199;
        }

        return 0;
    }

    /// <summary>
    /// Per-V cache of the call sites used by IsCompleteSequence, created lazily on first need.
    /// </summary>
    private static class EmptyCheckCallSites<T0> where T0 : new()
    {
        /// <summary>
        /// Binds a static member call on the Type passed as the first argument. The IsStaticType
        /// flag makes the binder treat that argument as a static type, not an instance.
        /// </summary>
        public static CallSite<Func<CallSite, Type, dense1D<T0>, object, object>> FillFromType;

        public static CallSite<Func<CallSite, object, bool>> ToBool;

        /// <summary>
        /// Binds != between a dynamic value and a uint.
        /// </summary>
        public static CallSite<Func<CallSite, object, uint, object>> NotEqualsSize;

        public static CallSite<Func<CallSite, object, bool>> IsTruthyEmpty;
    }

    /// <summary>
    /// Returns a bool instead of a status code. In the general case the check holds when values
    /// passes IsSorted and its last element equals the row count of sequence.
    /// </summary>
    public static bool IsCompleteSequence<V>(dense1D<V> values, dense1D<V> sequence) where V : new()
    {
        // If both are empty the result is true. If values is empty but sequence is not, it is
        // false.
        if (values.empty())
        {
            return sequence.empty();
        }

        object last;

        if (sequence.empty())
        {
            // Boxed so the static member receives 0 as a dynamic uint argument.
            object zero = 0u;

            if (EmptyCheckCallSites<V>.ToBool == null)
            {
                EmptyCheckCallSites<V>.ToBool = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(DenseSolver2)));
            }

            if (EmptyCheckCallSites<V>.FillFromType == null)
            {
                EmptyCheckCallSites<V>.FillFromType = CallSite<Func<CallSite, Type, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100403590), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            // When sequence is empty, the answer comes from a static VectorMath2 member called
            // with values and 0, with the result converted to bool.
            return EmptyCheckCallSites<V>.ToBool.Target(EmptyCheckCallSites<V>.ToBool, EmptyCheckCallSites<V>.FillFromType.Target(EmptyCheckCallSites<V>.FillFromType, typeof(VectorMath2), values, zero));
        }

        // An unsorted values vector fails at once, before the last element is read.
        if (!MeshArrayHelpers.IsSorted<V>(values))
        {
            return false;
        }

        // back() is read only after the two empty cases are handled, so it always has an element
        // to return.
        last = values.back();

        if (EmptyCheckCallSites<V>.IsTruthyEmpty == null)
        {
            EmptyCheckCallSites<V>.IsTruthyEmpty = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
        }

        if (EmptyCheckCallSites<V>.NotEqualsSize == null)
        {
            EmptyCheckCallSites<V>.NotEqualsSize = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)}));
        }

        // Example: values 0, 1, 3 is sorted and ends in 3, so a sequence with 3 rows yields true
        // and one with 4 rows yields false.
        if (EmptyCheckCallSites<V>.IsTruthyEmpty.Target(EmptyCheckCallSites<V>.IsTruthyEmpty, EmptyCheckCallSites<V>.NotEqualsSize.Target(EmptyCheckCallSites<V>.NotEqualsSize, last, sequence.GetRowCount())))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Per-V cache of the call sites used by ComputeSparseStructure, created lazily on first need.
    /// </summary>
    private static class LeadingRowCallSites<T0> where T0 : new()
    {
        /// <summary>
        /// The second argument is flagged as a compile-time constant int. The call always passes
        /// the literal 1.
        /// </summary>
        public static CallSite<Action<CallSite, dense1D<T0>, int, object>> SetFirstEntry;

        /// <summary>
        /// A static VectorMath2 member called with a dynamic row count and the columnStarts vector.
        /// </summary>
        public static CallSite<Action<CallSite, Type, object, dense1D<T0>>> AssignLeadingRow;
    }

    /// <summary>
    /// Flattens the matrix column by column into values, prepares columnStarts (cols + 1 entries)
    /// from the row count, and passes both to ComputeFactorColumns. That call fills patternStarts
    /// and patternIndices and supplies the return value. The matrix entries themselves are used as
    /// indices there, with uint.MaxValue treated as an empty entry.
    /// </summary>
    public static int ComputeSparseStructure<V>(dense2D<V> matrix, dense1D<V> patternStarts, dense1D<V> patternIndices, bool resetAll) where V : new()
    {
        dense1D<V> values;

        // rows, cols and stride are read once. The copy loop below relies on stride being the
        // distance between the starts of consecutive columns.
        uint rows = matrix.rows();

        dense1D<V> columnStarts;

        uint source;

        uint cols = matrix.cols();

        uint column;

        uint stride = matrix.ld();

        // Sized cols + 1 so that entry c + 1 can bound column c.
        columnStarts = new dense1D<V>(cols + 1u);

        values = new dense1D<V>();

        // Both pattern outputs are emptied before anything can fail, so on early return they never
        // carry data from an earlier call.
        patternStarts.clear();

        patternIndices.clear();

        object rowCount;

        // An empty matrix skips the flattening. patternStarts instead receives one member call
        // with the constant 1 and 0, and the method returns 0.
        if (matrix.empty())
        {
            object zero = 0u;

            if (LeadingRowCallSites<V>.SetFirstEntry == null)
            {
                LeadingRowCallSites<V>.SetFirstEntry = CallSite<Action<CallSite, dense1D<V>, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403609), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            LeadingRowCallSites<V>.SetFirstEntry.Target(LeadingRowCallSites<V>.SetFirstEntry, patternStarts, 1, zero);

            return 0;
        }

        // When rows equals stride the columns are already packed back to back, so as_vector is
        // used as is. Any other stride needs the copy below.
        if (rows == stride)
        {
            values = matrix.as_vector();
        }
        else
        {
            // rows * cols entries are reserved for the packed copy. If resize reports false, the
            // method returns -199 with the pattern outputs already cleared.
            if (!values.resize(rows * cols))
            {
                return -199;
            }

            source = matrix.begin();

            uint target = values.begin();

            column = 0u;

            // Each pass copies one column of rows entries, and target advances through the ref
            // argument. Example: rows 3, stride 5, cols 2 reads offsets 0–2 and 5–7 into 0–5.
            while (column < cols)
            {
                DenseAlgorithms.AssignEach<V>(source, source + rows, matrix, ref target, values);

                column++;

                source += stride;
            }
        }

        // columnStarts is first filled over its full length by FillIndexed and then passed with
        // the row count to a static VectorMath2 member. ComputeFactorColumns later reads
        // consecutive entries of it as the bounds of each column's run in values.
        DenseAlgorithms.FillIndexed<V>(columnStarts, 0u, columnStarts.GetRowCount());

        rowCount = rows;

        if (LeadingRowCallSites<V>.AssignLeadingRow == null)
        {
            LeadingRowCallSites<V>.AssignLeadingRow = CallSite<Action<CallSite, Type, object, dense1D<V>>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403604), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)}));
        }

        LeadingRowCallSites<V>.AssignLeadingRow.Target(LeadingRowCallSites<V>.AssignLeadingRow, typeof(VectorMath2), rowCount, columnStarts);

        // The resetAll flag passes straight through to ComputeFactorColumns.
        return ComputeFactorColumns<V>(columnStarts, values, patternStarts, patternIndices, resetAll);
    }

    /// <summary>
    /// Per-V cache for EliminateColumns. The plain fields serve the counting walk and the fields
    /// named Tail serve the filling walk, so the two walks never share a bound rule.
    /// </summary>
    private static class ElimCallSites<T0> where T0 : new()
    {
        public static CallSite<Action<CallSite, dense1D<T0>, int, object>> ResetSingleEntry;

        public static CallSite<Action<CallSite, dense1D<T0>, object>> ClearHead;

        public static CallSite<Action<CallSite, dense1D<T0>, int, object>> ResetEntry;

        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> SetIndexedValue;

        public static CallSite<Func<CallSite, object, uint>> ToUintFirst;

        public static CallSite<Func<CallSite, object, uint>> ToUintSecond;

        public static CallSite<Func<CallSite, object, uint>> ToUintThird;

        public static CallSite<Func<CallSite, uint, object, object>> AddBase;

        public static CallSite<Func<CallSite, object, uint>> ToUintBase;

        public static CallSite<Func<CallSite, uint, object, object>> AddBaseOffset;

        public static CallSite<Func<CallSite, object, uint>> ToUintColumnStart;

        public static CallSite<Func<CallSite, object, uint>> ToUintColumnEnd;

        /// <summary>
        /// NotEqualsMarker, NotEqualsIndex, AndFlags and IsFalseFlag together evaluate row !=
        /// marker &amp;&amp; mark != column on dynamic values.
        /// </summary>
        public static CallSite<Func<CallSite, uint, object, object>> NotEqualsMarker;

        public static CallSite<Func<CallSite, object, uint, object>> NotEqualsIndex;

        /// <summary>
        /// BinaryOperationLogical binds the conditional form of And. Combined with the IsFalse test
        /// in the caller, this gives the short-circuit behaviour of &amp;&amp;.
        /// </summary>
        public static CallSite<Func<CallSite, object, object, object>> AndFlags;

        public static CallSite<Func<CallSite, object, bool>> IsFalseFlag;

        public static CallSite<Func<CallSite, object, bool>> IsTruthyFlag;

        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> AppendFlagged;

        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> AppendMarked;

        /// <summary>
        /// Calls a member on marks with the marker alone before the filling walk, mirroring
        /// ClearHead before the counting walk.
        /// </summary>
        public static CallSite<Action<CallSite, dense1D<T0>, object>> AssignTail;

        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> SetIndexedTail;

        public static CallSite<Func<CallSite, object, uint>> ToUintTail;

        public static CallSite<Func<CallSite, object, uint>> ToUintTailEnd;

        public static CallSite<Func<CallSite, object, uint>> ToUintTailStart;

        public static CallSite<Func<CallSite, uint, object, object>> AddTailBase;

        public static CallSite<Func<CallSite, object, uint>> ToUintTailBase;

        public static CallSite<Func<CallSite, uint, object, object>> AddTailOffset;

        public static CallSite<Func<CallSite, object, uint>> ToUintTailRange;

        public static CallSite<Func<CallSite, object, uint>> ToUintTailItem;

        public static CallSite<Func<CallSite, uint, object, object>> NotEqualsTailMarker;

        public static CallSite<Func<CallSite, object, uint, object>> NotEqualsTailIndex;

        public static CallSite<Func<CallSite, object, object, object>> AndTailFlags;

        public static CallSite<Func<CallSite, object, bool>> IsFalseTailFlag;

        public static CallSite<Func<CallSite, object, bool>> IsTruthyTailFlag;

        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> AppendTailFlagged;

        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> AppendTailMarked;
    }

    /// <summary>
    /// Per-V cache for ComputeFactorColumns, created lazily. Several fields bind an operation other
    /// than their name suggests, so read the ExpressionType at each creation site.
    /// </summary>
    private static class ColumnCallSites<T0> where T0 : new()
    {
        public static CallSite<Action<CallSite, dense1D<T0>, int, object>> ResetFirstEntry;

        public static CallSite<Func<CallSite, object, uint>> ToUintLeft;

        public static CallSite<Func<CallSite, object, uint>> ToUintRight;

        public static CallSite<Action<CallSite, dense1D<T0>, object>> AssignFirst;

        public static CallSite<Action<CallSite, Type, object, uint, uint>> AssignRange;

        /// <summary>
        /// Binds != against a constant uint, which is always uint.MaxValue at the call site. It
        /// does not bind an addition.
        /// </summary>
        public static CallSite<Func<CallSite, object, uint, object>> AddRangeOffset;

        public static CallSite<Func<CallSite, object, bool>> IsTruthyRange;

        public static CallSite<Func<CallSite, dense1D<T0>, object, object>> SelectRangeItem;

        /// <summary>
        /// Binds unary Increment, which yields the operand plus one; the caller stores the result
        /// back through AssignRangeItem.
        /// </summary>
        public static CallSite<Func<CallSite, object, object>> IncrementValue;

        public static CallSite<Action<CallSite, dense1D<T0>, object, object>> AssignRangeItem;

        public static CallSite<Func<CallSite, dense1D<T0>, object, object>> SelectRangeValue;

        /// <summary>
        /// Binds unary Not. Its result goes to IsTruthyCount to decide the failure branch after the
        /// prefix sum.
        /// </summary>
        public static CallSite<Func<CallSite, object, object>> NegateValue;

        public static CallSite<Func<CallSite, object, bool>> IsTruthyCount;

        /// <summary>
        /// Binds Add between a dynamic value and a V, namely values.begin() plus a columnStarts
        /// entry.
        /// </summary>
        public static CallSite<Func<CallSite, object, T0, object>> AddValueToTerm;

        public static CallSite<Func<CallSite, object, uint>> ToUintValue;

        public static CallSite<Func<CallSite, object, uint, object>> NotEqualsMaxValue;

        public static CallSite<Func<CallSite, object, bool>> IsTruthyMax;

        public static CallSite<Func<CallSite, dense1D<T0>, object, object>> SelectMatchItem;

        public static CallSite<Func<CallSite, object, uint>> ToUintMatch;

        public static CallSite<Func<CallSite, object, object>> IncrementMatch;

        public static CallSite<Action<CallSite, dense1D<T0>, object, object>> AssignMatchItem;

        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> AssignMatchCount;
    }

    /// <summary>
    /// A counting sort over the entries of values. It first tallies how often each non-empty entry
    /// occurs, prefix-sums the tallies into patternStarts, and then walks the columns in order,
    /// writing each column number into patternIndices at the next cursor for that entry. Entries
    /// equal to uint.MaxValue are skipped in both walks. Returns 0, or -199 if patternStarts cannot
    /// be resized or the check on patternIndices fails.
    /// </summary>
    public static int ComputeFactorColumns<V>(dense1D<V> columnStarts, dense1D<V> values, dense1D<V> patternStarts, dense1D<V> patternIndices, bool resetAll) where V : new()
    {
        dense1D<V> counts;

        uint position;

        uint first;

        Tuple<uint, uint> bounds;

        uint column;

        object value;

        object entry;

        object zero;

        uint index;

        object count;

        object previous;

        object item;

        uint start;

        uint end;

        uint last;

        // This would wrap if columnStarts were empty, but that case returns below before
        // columnCount is read.
        uint columnCount = columnStarts.GetRowCount() - 1u;

        // Starts at (uint.MaxValue, 0) and is replaced through ref by ExpandBounds. Item1 marks
        // where resetting and summing begin, and Item2 sizes patternStarts.
        bounds = new Tuple<uint, uint>(uint.MaxValue, 0u);

        counts = new dense1D<V>();

        zero = 0u;

        patternStarts.clear();

        patternIndices.clear();

        // With no column bounds there is nothing to count. patternStarts gets one member call with
        // the constant 1 and 0, and the method returns 0.
        if (columnStarts.GetRowCount() <= 1u)
        {
            if (ColumnCallSites<V>.ResetFirstEntry == null)
            {
                ColumnCallSites<V>.ResetFirstEntry = CallSite<Action<CallSite, dense1D<V>, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403623), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            ColumnCallSites<V>.ResetFirstEntry.Target(ColumnCallSites<V>.ResetFirstEntry, patternStarts, 1, zero);

            return 0;
        }

        uint row;

        object front = columnStarts.front();

        object back = columnStarts.back();

        if (ColumnCallSites<V>.ToUintLeft == null)
        {
            ColumnCallSites<V>.ToUintLeft = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
        }

        // first and last come from the first and last columnStarts entries. They limit both the
        // bounds scan and the tally loop to that range of values.
        first = ColumnCallSites<V>.ToUintLeft.Target(ColumnCallSites<V>.ToUintLeft, front);

        if (ColumnCallSites<V>.ToUintRight == null)
        {
            ColumnCallSites<V>.ToUintRight = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
        }

        last = ColumnCallSites<V>.ToUintRight.Target(ColumnCallSites<V>.ToUintRight, back);

        // ExpandBounds sees only the entries from first to last, so entries outside that range
        // never widen bounds.
        DynamicAlgorithms.ExpandBounds<V>(values.sub_vector(first, last - first), ref bounds);

        // Item2 + 3 slots leave room for the two-slot shift of the tally slice, plus one slot that
        // pop_back removes at the end.
        if (!patternStarts.resize(bounds.Item2 + 3u))
        {
            return -199;
        }

        // resetAll sends 0 to a single member of patternStarts. Otherwise a static VectorMath2
        // member receives 0 together with the range from begin() + Item1 to the end, so slots
        // below Item1 are not passed.
        if (resetAll)
        {
            if (ColumnCallSites<V>.AssignFirst == null)
            {
                ColumnCallSites<V>.AssignFirst = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403642), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            ColumnCallSites<V>.AssignFirst.Target(ColumnCallSites<V>.AssignFirst, patternStarts, zero);
        }
        else
        {
            if (ColumnCallSites<V>.AssignRange == null)
            {
                ColumnCallSites<V>.AssignRange = CallSite<Action<CallSite, Type, object, uint, uint>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403533), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)}));
            }

            ColumnCallSites<V>.AssignRange.Target(ColumnCallSites<V>.AssignRange, typeof(VectorMath2), zero, patternStarts.begin() + bounds.Item1, patternStarts.GetRowCount() - bounds.Item1);
        }

        // Tallies go through the sub-vector starting at offset 2, and the fill walk later reads
        // the one starting at offset 1. After the prefix sum, this one-slot shift lets the slot
        // read for an entry hold the sums of the tallies below it.
        counts = patternStarts.sub_vector(2u, patternStarts.GetRowCount() - 2u);

        position = values.begin() + first;

        index = first;

        // The tally walk covers offsets first to last of values.
        while (index < last)
        {
            value = values.getAt(position);

            if (ColumnCallSites<V>.IsTruthyRange == null)
            {
                ColumnCallSites<V>.IsTruthyRange = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            if (ColumnCallSites<V>.AddRangeOffset == null)
            {
                ColumnCallSites<V>.AddRangeOffset = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)}));
            }

            // Only entries different from uint.MaxValue are tallied.
            if (ColumnCallSites<V>.IsTruthyRange.Target(ColumnCallSites<V>.IsTruthyRange, ColumnCallSites<V>.AddRangeOffset.Target(ColumnCallSites<V>.AddRangeOffset, value, uint.MaxValue)))
            {
                value = values.getAt(position);

                if (ColumnCallSites<V>.SelectRangeItem == null)
                {
                    ColumnCallSites<V>.SelectRangeItem = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100403528), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                // Reads the current tally for this entry through a member of counts named via
                // BinderNames.itd, indexed by the entry itself.
                count = ColumnCallSites<V>.SelectRangeItem.Target(ColumnCallSites<V>.SelectRangeItem, counts, value);

                previous = count;

                if (ColumnCallSites<V>.IncrementValue == null)
                {
                    ColumnCallSites<V>.IncrementValue = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Increment, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                count = ColumnCallSites<V>.IncrementValue.Target(ColumnCallSites<V>.IncrementValue, previous);

                if (ColumnCallSites<V>.AssignRangeItem == null)
                {
                    ColumnCallSites<V>.AssignRangeItem = CallSite<Action<CallSite, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403547), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                // Stores the incremented tally back at the same entry. Example: entries 1, 0, 1
                // leave tallies of 1 for key 0 and 2 for key 1.
                ColumnCallSites<V>.AssignRangeItem.Target(ColumnCallSites<V>.AssignRangeItem, counts, value, count);
            }

            index++;
            position++;
        }

        // The prefix sum starts at Item1, so slots below it are neither summed nor changed.
        MeshArrayHelpers.PrefixSumInto<V>(counts.begin() + bounds.Item1, counts.end(), counts, counts.begin() + bounds.Item1, counts);

        // The final slot after the prefix sum is taken as the total number of entries, which must
        // fit into patternIndices.
        object total = counts.back();

        if (ColumnCallSites<V>.IsTruthyCount == null)
        {
            ColumnCallSites<V>.IsTruthyCount = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
        }

        if (ColumnCallSites<V>.NegateValue == null)
        {
            ColumnCallSites<V>.NegateValue = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Not, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
        }

        if (ColumnCallSites<V>.SelectRangeValue == null)
        {
            ColumnCallSites<V>.SelectRangeValue = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100403566), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
        }

        // A member of patternIndices is called with the total. If the logical negation of its
        // result is true, the outputs are not filled.
        if (ColumnCallSites<V>.IsTruthyCount.Target(ColumnCallSites<V>.IsTruthyCount, ColumnCallSites<V>.NegateValue.Target(ColumnCallSites<V>.NegateValue, ColumnCallSites<V>.SelectRangeValue.Target(ColumnCallSites<V>.SelectRangeValue, patternIndices, total))))
        {
            // clear_hard on patternStarts runs before -199 is returned, so a failed call does not
            // leave partial starts behind.
            patternStarts.clear_hard();
            return -199;
        }

        // Switches to the slice starting at offset 1. Its entries now act as write cursors, each
        // advanced once per entry placed.
        counts = patternStarts.sub_vector(1u, patternStarts.GetRowCount() - 1u);

        start = values.begin() + first;

        column = 0u;

        // Columns are visited in ascending order. Within each key's group, column numbers are
        // therefore written in ascending order.
        while (column < columnCount)
        {
            object valuesBegin = values.begin();

            if (ColumnCallSites<V>.ToUintValue == null)
            {
                ColumnCallSites<V>.ToUintValue = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
            }

            if (ColumnCallSites<V>.AddValueToTerm == null)
            {
                ColumnCallSites<V>.AddValueToTerm = CallSite<Func<CallSite, object, V, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)}));
            }

            // end is values.begin() plus columnStarts[column + 1]. start carries over from the
            // previous column, so consecutive columns cover adjacent runs.
            end = ColumnCallSites<V>.ToUintValue.Target(ColumnCallSites<V>.ToUintValue, ColumnCallSites<V>.AddValueToTerm.Target(ColumnCallSites<V>.AddValueToTerm, valuesBegin, columnStarts.getAt(column + 1u)));

            for (position = start; position < end; position++)
            {
                entry = values.getAt(position);

                if (ColumnCallSites<V>.IsTruthyMax == null)
                {
                    ColumnCallSites<V>.IsTruthyMax = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                if (ColumnCallSites<V>.NotEqualsMaxValue == null)
                {
                    ColumnCallSites<V>.NotEqualsMaxValue = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)}));
                }

                // Entries equal to uint.MaxValue are skipped, matching the tally walk, so the
                // number of writes matches the total checked above.
                if (ColumnCallSites<V>.IsTruthyMax.Target(ColumnCallSites<V>.IsTruthyMax, ColumnCallSites<V>.NotEqualsMaxValue.Target(ColumnCallSites<V>.NotEqualsMaxValue, entry, uint.MaxValue)))
                {
                    if (ColumnCallSites<V>.SelectMatchItem == null)
                    {
                        ColumnCallSites<V>.SelectMatchItem = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100403553), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    item = ColumnCallSites<V>.SelectMatchItem.Target(ColumnCallSites<V>.SelectMatchItem, counts, entry);

                    if (ColumnCallSites<V>.ToUintMatch == null)
                    {
                        ColumnCallSites<V>.ToUintMatch = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                    }

                    // The cursor value before the increment becomes the row of patternIndices that
                    // receives this column.
                    row = ColumnCallSites<V>.ToUintMatch.Target(ColumnCallSites<V>.ToUintMatch, item);

                    previous = item;

                    if (ColumnCallSites<V>.IncrementMatch == null)
                    {
                        ColumnCallSites<V>.IncrementMatch = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Increment, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    item = ColumnCallSites<V>.IncrementMatch.Target(ColumnCallSites<V>.IncrementMatch, previous);

                    if (ColumnCallSites<V>.AssignMatchItem == null)
                    {
                        ColumnCallSites<V>.AssignMatchItem = CallSite<Action<CallSite, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403580), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    // The incremented cursor is stored back, so the next entry with the same key
                    // goes to the following row.
                    ColumnCallSites<V>.AssignMatchItem.Target(ColumnCallSites<V>.AssignMatchItem, counts, entry, item);

                    object columnValue = column;

                    if (ColumnCallSites<V>.AssignMatchCount == null)
                    {
                        ColumnCallSites<V>.AssignMatchCount = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403471), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    // Example: if column 1 holds keys 0 and 1, the current cursor row for key 0
                    // and then for key 1 each receive the value 1.
                    ColumnCallSites<V>.AssignMatchCount.Target(ColumnCallSites<V>.AssignMatchCount, patternIndices, row, columnValue);
                }
            }

            column++;

            // The next column's run begins where this one ended.
            start = end;
        }

        // Drops the trailing slot that the Item2 + 3 sizing reserved.
        patternStarts.pop_back();

        return 0;
    }

    /// <summary>
    /// Builds resultStarts and resultIndices from patternStarts and patternIndices. For column c it
    /// gathers the rows held in every source column that c's pattern lists. marks stamps rows with
    /// c so that each row is taken once per column. Two identical walks run: the first only counts
    /// into resultStarts, the second writes the rows. Returns 0, or -199 if a resize fails.
    /// </summary>
    public static int EliminateColumns<V>(dense1D<V> columnStarts, dense1D<V> values, dense1D<V> patternStarts, dense1D<V> patternIndices, dense1D<V> resultStarts, dense1D<V> resultIndices) where V : new()
    {
        uint column;

        dense1D<V> marks = new dense1D<V>();

        uint row;

        uint total;

        object differs;

        uint source;

        uint columnCount;

        object marker;

        uint entry;

        uint position;

        uint start;

        uint end;

        uint stop;

        object columnValue;

        object bound;

        object zero = 0u;

        // The outputs are cleared first, so they start with no data from an earlier call.
        resultStarts.clear();

        resultIndices.clear();

        // With no values, resultStarts gets one member call with the constant 1 and 0, and the
        // method returns 0.
        if (values.empty())
        {
            if (ElimCallSites<V>.ResetSingleEntry == null)
            {
                ElimCallSites<V>.ResetSingleEntry = CallSite<Action<CallSite, dense1D<V>, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403458), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            ElimCallSites<V>.ResetSingleEntry.Target(ElimCallSites<V>.ResetSingleEntry, resultStarts, 1, zero);

            return 0;
        }

        // patternStarts has one more entry than there are columns, so it must hold at least one
        // entry here.
        columnCount = patternStarts.GetRowCount() - 1u;

        if (!resultStarts.resize(columnCount + 1u))
        {
            return -199;
        }

        // marks holds one slot per column, and rows read from values index into it. On failure the
        // already-sized resultStarts is hard-cleared before -199 is returned.
        if (!marks.resize(columnCount))
        {
            resultStarts.clear_hard();
            return -199;
        }

        // uint.MaxValue serves as the "no row" marker. Rows equal to it are never taken.
        marker = uint.MaxValue;

        if (ElimCallSites<V>.ClearHead == null)
        {
            ElimCallSites<V>.ClearHead = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403477), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
        }

        ElimCallSites<V>.ClearHead.Target(ElimCallSites<V>.ClearHead, marks, marker);

        // total is a running count across all columns, so each value passed for column + 1 is
        // cumulative.
        total = 0u;

        if (ElimCallSites<V>.ResetEntry == null)
        {
            ElimCallSites<V>.ResetEntry = CallSite<Action<CallSite, dense1D<V>, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403504), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
        }

        // The 0 for entry 0 gives the first column a zero start.
        ElimCallSites<V>.ResetEntry.Target(ElimCallSites<V>.ResetEntry, resultStarts, 0, zero);

        // The counting walk. Only totals are recorded here and nothing is written to
        // resultIndices.
        for (column = 0u; column < columnCount; column++)
        {
            columnValue = column;

            if (ElimCallSites<V>.SetIndexedValue == null)
            {
                ElimCallSites<V>.SetIndexedValue = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403491), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            // marks receives column at index column before any rows are visited. If that call
            // stores the value, the column's own row is then seen as already stamped and is
            // skipped.
            ElimCallSites<V>.SetIndexedValue.Target(ElimCallSites<V>.SetIndexedValue, marks, column, columnValue);

            object startValue = patternStarts.getAt(column);

            if (ElimCallSites<V>.ToUintFirst == null)
            {
                ElimCallSites<V>.ToUintFirst = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
            }

            uint first = ElimCallSites<V>.ToUintFirst.Target(ElimCallSites<V>.ToUintFirst, startValue);

            object stopValue = patternStarts.getAt(column + 1u);

            if (ElimCallSites<V>.ToUintSecond == null)
            {
                ElimCallSites<V>.ToUintSecond = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
            }

            // The pattern of this column occupies patternIndices entries first up to stop.
            stop = ElimCallSites<V>.ToUintSecond.Target(ElimCallSites<V>.ToUintSecond, stopValue);

            object countValue;

            for (entry = first; entry < stop; entry++)
            {
                object indexValue = patternIndices.getAt(entry);

                if (ElimCallSites<V>.ToUintThird == null)
                {
                    ElimCallSites<V>.ToUintThird = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                }

                // Each pattern entry names a source column whose run in values is scanned.
                source = ElimCallSites<V>.ToUintThird.Target(ElimCallSites<V>.ToUintThird, indexValue);

                bound = columnStarts.getAt(source);

                if (ElimCallSites<V>.ToUintBase == null)
                {
                    ElimCallSites<V>.ToUintBase = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                }

                if (ElimCallSites<V>.AddBase == null)
                {
                    ElimCallSites<V>.AddBase = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                start = ElimCallSites<V>.ToUintBase.Target(ElimCallSites<V>.ToUintBase, ElimCallSites<V>.AddBase.Target(ElimCallSites<V>.AddBase, values.begin(), bound));

                bound = columnStarts.getAt(source + 1u);

                if (ElimCallSites<V>.ToUintColumnStart == null)
                {
                    ElimCallSites<V>.ToUintColumnStart = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                }

                if (ElimCallSites<V>.AddBaseOffset == null)
                {
                    ElimCallSites<V>.AddBaseOffset = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                // The source column's run is values.begin() plus columnStarts[source] up to
                // values.begin() plus columnStarts[source + 1].
                end = ElimCallSites<V>.ToUintColumnStart.Target(ElimCallSites<V>.ToUintColumnStart, ElimCallSites<V>.AddBaseOffset.Target(ElimCallSites<V>.AddBaseOffset, values.begin(), bound));

                for (position = start; position < end; position++)
                {
                    object rowEntry = values.getAt(position);

                    if (ElimCallSites<V>.ToUintColumnEnd == null)
                    {
                        ElimCallSites<V>.ToUintColumnEnd = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                    }

                    // The value stored in values is read as a row and used as an index into marks.
                    row = ElimCallSites<V>.ToUintColumnEnd.Target(ElimCallSites<V>.ToUintColumnEnd, rowEntry);

                    object mark = marks.getAt(row);

                    if (ElimCallSites<V>.IsTruthyFlag == null)
                    {
                        ElimCallSites<V>.IsTruthyFlag = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    if (ElimCallSites<V>.NotEqualsMarker == null)
                    {
                        ElimCallSites<V>.NotEqualsMarker = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    differs = ElimCallSites<V>.NotEqualsMarker.Target(ElimCallSites<V>.NotEqualsMarker, row, marker);

                    if (ElimCallSites<V>.IsFalseFlag == null)
                    {
                        ElimCallSites<V>.IsFalseFlag = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsFalse, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    object flag;

                    // This emulates row != marker && mark != column. When row equals the marker,
                    // differs is false and mark is never compared.
                    if (!ElimCallSites<V>.IsFalseFlag.Target(ElimCallSites<V>.IsFalseFlag, differs))
                    {
                        if (ElimCallSites<V>.AndFlags == null)
                        {
                            ElimCallSites<V>.AndFlags = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical, ExpressionType.And, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                        }

                        if (ElimCallSites<V>.NotEqualsIndex == null)
                        {
                            ElimCallSites<V>.NotEqualsIndex = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)}));
                        }

                        flag = ElimCallSites<V>.AndFlags.Target(ElimCallSites<V>.AndFlags, differs, ElimCallSites<V>.NotEqualsIndex.Target(ElimCallSites<V>.NotEqualsIndex, mark, column));
                    }
                    else
                    {
                        flag = differs;
                    }

                    // A row not yet stamped with this column is stamped and counted. A repeat
                    // within the same column then fails the mark check.
                    if (ElimCallSites<V>.IsTruthyFlag.Target(ElimCallSites<V>.IsTruthyFlag, flag))
                    {
                        columnValue = column;

                        if (ElimCallSites<V>.AppendFlagged == null)
                        {
                            ElimCallSites<V>.AppendFlagged = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403510), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                        }

                        ElimCallSites<V>.AppendFlagged.Target(ElimCallSites<V>.AppendFlagged, marks, row, columnValue);

                        total++;
                    }
                }
            }

            countValue = total;

            if (ElimCallSites<V>.AppendMarked == null)
            {
                ElimCallSites<V>.AppendMarked = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403913), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            // resultStarts[column + 1] receives the running total. Example: if column 0 gathers 2
            // rows and column 1 gathers 3, the totals stored are 2 and 5.
            ElimCallSites<V>.AppendMarked.Target(ElimCallSites<V>.AppendMarked, resultStarts, column + 1u, countValue);
        }

        // resultIndices is sized to the grand total. If resize fails, resultStarts is hard-cleared
        // and -199 is returned.
        if (!resultIndices.resize(total))
        {
            resultStarts.clear_hard();
            return -199;
        }

        // total restarts at zero and becomes the write position for the filling walk.
        total = 0u;

        if (ElimCallSites<V>.AssignTail == null)
        {
            ElimCallSites<V>.AssignTail = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403908), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
        }

        // marks receives the marker again before the second walk. The walk needs marks free of
        // stamps from the first pass, because a leftover stamp equal to the current column would
        // skip a row and leave resultIndices short of the counted total.
        ElimCallSites<V>.AssignTail.Target(ElimCallSites<V>.AssignTail, marks, marker);

        // The filling walk repeats the counting walk step for step. Each row admitted here lands
        // at position total, so it must admit exactly the rows counted before.
        for (column = 0u; column < columnCount; column++)
        {
            columnValue = column;

            if (ElimCallSites<V>.SetIndexedTail == null)
            {
                ElimCallSites<V>.SetIndexedTail = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403927), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            // Same self-stamp as in the first walk, so both walks exclude the same rows.
            ElimCallSites<V>.SetIndexedTail.Target(ElimCallSites<V>.SetIndexedTail, marks, column, columnValue);

            object startValue = patternStarts.getAt(column);

            if (ElimCallSites<V>.ToUintTail == null)
            {
                ElimCallSites<V>.ToUintTail = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
            }

            uint first = ElimCallSites<V>.ToUintTail.Target(ElimCallSites<V>.ToUintTail, startValue);

            object stopValue = patternStarts.getAt(column + 1u);

            if (ElimCallSites<V>.ToUintTailEnd == null)
            {
                ElimCallSites<V>.ToUintTailEnd = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
            }

            stop = ElimCallSites<V>.ToUintTailEnd.Target(ElimCallSites<V>.ToUintTailEnd, stopValue);

            for (entry = first; entry < stop; entry++)
            {
                object indexValue = patternIndices.getAt(entry);

                if (ElimCallSites<V>.ToUintTailStart == null)
                {
                    ElimCallSites<V>.ToUintTailStart = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                }

                source = ElimCallSites<V>.ToUintTailStart.Target(ElimCallSites<V>.ToUintTailStart, indexValue);

                object lower = columnStarts.getAt(source);

                if (ElimCallSites<V>.ToUintTailBase == null)
                {
                    ElimCallSites<V>.ToUintTailBase = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                }

                if (ElimCallSites<V>.AddTailBase == null)
                {
                    ElimCallSites<V>.AddTailBase = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                start = ElimCallSites<V>.ToUintTailBase.Target(ElimCallSites<V>.ToUintTailBase, ElimCallSites<V>.AddTailBase.Target(ElimCallSites<V>.AddTailBase, values.begin(), lower));

                object upper = columnStarts.getAt(source + 1u);

                if (ElimCallSites<V>.ToUintTailRange == null)
                {
                    ElimCallSites<V>.ToUintTailRange = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                }

                if (ElimCallSites<V>.AddTailOffset == null)
                {
                    ElimCallSites<V>.AddTailOffset = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                end = ElimCallSites<V>.ToUintTailRange.Target(ElimCallSites<V>.ToUintTailRange, ElimCallSites<V>.AddTailOffset.Target(ElimCallSites<V>.AddTailOffset, values.begin(), upper));

                for (position = start; position < end; position++)
                {
                    object rowValue = values.getAt(position);

                    if (ElimCallSites<V>.ToUintTailItem == null)
                    {
                        ElimCallSites<V>.ToUintTailItem = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DenseSolver2)));
                    }

                    row = ElimCallSites<V>.ToUintTailItem.Target(ElimCallSites<V>.ToUintTailItem, rowValue);

                    object mark = marks.getAt(row);

                    if (ElimCallSites<V>.IsTruthyTailFlag == null)
                    {
                        ElimCallSites<V>.IsTruthyTailFlag = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    if (ElimCallSites<V>.NotEqualsTailMarker == null)
                    {
                        ElimCallSites<V>.NotEqualsTailMarker = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    differs = ElimCallSites<V>.NotEqualsTailMarker.Target(ElimCallSites<V>.NotEqualsTailMarker, row, marker);

                    if (ElimCallSites<V>.IsFalseTailFlag == null)
                    {
                        ElimCallSites<V>.IsFalseTailFlag = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsFalse, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                    }

                    object flag;

                    if (!ElimCallSites<V>.IsFalseTailFlag.Target(ElimCallSites<V>.IsFalseTailFlag, differs))
                    {
                        if (ElimCallSites<V>.AndTailFlags == null)
                        {
                            ElimCallSites<V>.AndTailFlags = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical, ExpressionType.And, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                        }

                        if (ElimCallSites<V>.NotEqualsTailIndex == null)
                        {
                            ElimCallSites<V>.NotEqualsTailIndex = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)}));
                        }

                        flag = ElimCallSites<V>.AndTailFlags.Target(ElimCallSites<V>.AndTailFlags, differs, ElimCallSites<V>.NotEqualsTailIndex.Target(ElimCallSites<V>.NotEqualsTailIndex, mark, column));
                    }
                    else
                    {
                        flag = differs;
                    }

                    if (ElimCallSites<V>.IsTruthyTailFlag.Target(ElimCallSites<V>.IsTruthyTailFlag, flag))
                    {
                        columnValue = column;

                        if (ElimCallSites<V>.AppendTailFlagged == null)
                        {
                            ElimCallSites<V>.AppendTailFlagged = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403946), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                        }

                        // The row is stamped first so that it is not written twice for this
                        // column.
                        ElimCallSites<V>.AppendTailFlagged.Target(ElimCallSites<V>.AppendTailFlagged, marks, row, columnValue);

                        rowValue = row;

                        if (ElimCallSites<V>.AppendTailMarked == null)
                        {
                            ElimCallSites<V>.AppendTailMarked = CallSite<Action<CallSite, dense1D<V>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403965), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                        }

                        // The row is written at the current total, which stays within the
                        // resultIndices size because both walks admit the same rows.
                        ElimCallSites<V>.AppendTailMarked.Target(ElimCallSites<V>.AppendTailMarked, resultIndices, total, rowValue);

                        total++;
                    }
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Per-V cache of the call sites used by ComputeDenseFactorization, created lazily on first
    /// need.
    /// </summary>
    private static class PrefixCallSites<T0> where T0 : new()
    {
        public static CallSite<Action<CallSite, dense1D<T0>, int, object>> ResetPrefixEntry;

        public static CallSite<Action<CallSite, Type, object, dense1D<T0>>> AssignPrefix;
    }

    /// <summary>
    /// Flattens the matrix exactly as ComputeSparseStructure does and then calls EliminateColumns.
    /// patternStarts and patternIndices are only read here, so they must already hold a structure,
    /// such as the one FactorizeDense builds.
    /// </summary>
    public static int ComputeDenseFactorization<V>(dense2D<V> matrix, dense1D<V> patternStarts, dense1D<V> patternIndices, dense1D<V> resultStarts, dense1D<V> resultIndices) where V : new()
    {
        dense1D<V> values;

        uint rows = matrix.rows();

        dense1D<V> columnStarts;

        uint source;

        uint cols = matrix.cols();

        uint column;

        uint stride = matrix.ld();

        columnStarts = new dense1D<V>(cols + 1u);

        values = new dense1D<V>();

        object zero = 0u;

        // Only the result outputs are cleared. The pattern vectors are inputs and keep their
        // contents.
        resultStarts.clear();

        resultIndices.clear();

        // An empty matrix gives resultStarts one member call with the constant 1 and 0, and the
        // method returns 0.
        if (matrix.empty())
        {
            if (PrefixCallSites<V>.ResetPrefixEntry == null)
            {
                PrefixCallSites<V>.ResetPrefixEntry = CallSite<Action<CallSite, dense1D<V>, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403960), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            PrefixCallSites<V>.ResetPrefixEntry.Target(PrefixCallSites<V>.ResetPrefixEntry, resultStarts, 1, zero);

            return 0;
        }

        object rowCount;

        // Same packed-or-copy choice as in ComputeSparseStructure: as_vector when rows equals
        // stride, otherwise a column-by-column copy into rows * cols entries.
        if (rows == stride)
        {
            values = matrix.as_vector();
        }
        else
        {
            if (!values.resize(rows * cols))
            {
                return -199;
            }

            source = matrix.begin();

            uint target = values.begin();

            column = 0u;

            while (column < cols)
            {
                DenseAlgorithms.AssignEach<V>(source, source + rows, matrix, ref target, values);

                column++;

                source += stride;
            }
        }

        // columnStarts is built the same way as in ComputeSparseStructure, so EliminateColumns
        // sees the same column runs that produced the pattern.
        DenseAlgorithms.FillIndexed<V>(columnStarts, 0u, columnStarts.GetRowCount());

        rowCount = rows;

        if (PrefixCallSites<V>.AssignPrefix == null)
        {
            PrefixCallSites<V>.AssignPrefix = CallSite<Action<CallSite, Type, object, dense1D<V>>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403851), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)}));
        }

        PrefixCallSites<V>.AssignPrefix.Target(PrefixCallSites<V>.AssignPrefix, typeof(VectorMath2), rowCount, columnStarts);

        return EliminateColumns<V>(columnStarts, values, patternStarts, patternIndices, resultStarts, resultIndices);
    }

    /// <summary>
    /// Runs the two stages in order on the same matrix and keeps the intermediate pattern in local
    /// vectors. The matrix is flattened once in each stage.
    /// </summary>
    public static int FactorizeDense<V>(dense2D<V> matrix, dense1D<V> resultStarts, dense1D<V> resultIndices) where V : new()
    {
        dense1D<V> patternStarts = new dense1D<V>();

        dense1D<V> patternIndices = new dense1D<V>();

        // resetAll is always true here, so patternStarts is reset through the single member call
        // and not by range.
        int result = ComputeSparseStructure<V>(matrix, patternStarts, patternIndices, true);

        // The second stage runs only if the first returned a non-negative code. Otherwise that
        // code is returned and the result outputs are left untouched.
        if (result >= 0)
        {
            result = ComputeDenseFactorization<V>(matrix, patternStarts, patternIndices, resultStarts, resultIndices);
        }

        return result;
    }

    /// <summary>
    /// Per-V cache for ComputeReachableSet, created lazily on first need. AssignElement and
    /// IncrementCandidate are shared between its two loops.
    /// </summary>
    private static class TriangularCallSites<T0> where T0 : new()
    {
        public static CallSite<Func<CallSite, object, T0>> ConvertToElement;

        /// <summary>
        /// Binds != between two dynamic operands. It does not bind an addition.
        /// </summary>
        public static CallSite<Func<CallSite, object, object, object>> AddElement;

        public static CallSite<Func<CallSite, object, bool>> IsTruthyElement;

        public static CallSite<Func<CallSite, uint, object, object>> AddPrefix;

        public static CallSite<Func<CallSite, dense1D<T0>, object, object>> SelectElement;

        public static CallSite<Func<CallSite, uint, object, object>> AddSuffix;

        public static CallSite<Action<CallSite, dense1D<T0>, object, object>> AssignElement;

        public static CallSite<Func<CallSite, object, object, object>> EqualsCandidate;

        public static CallSite<Func<CallSite, object, bool>> IsTruthyCandidate;

        public static CallSite<Func<CallSite, uint, object, object>> AddCandidate;

        public static CallSite<Func<CallSite, dense1D<T0>, object, object>> SelectCandidate;

        public static CallSite<Func<CallSite, object, object>> IncrementCandidate;

        public static CallSite<Func<CallSite, uint, object, object>> AddCandidateOffset;

        public static CallSite<Action<CallSite, dense1D<T0>, object, object>> AssignCandidate;

        public static CallSite<Action<CallSite, dense1D<T0>, object>> AssignTailEntry;
    }

    /// <summary>
    /// A stable counting sort of input positions by value. Values equal to uint.MaxValue are
    /// skipped. order receives the positions grouped by value, in ascending input order within each
    /// group, and starts keeps the boundaries of the groups. Returns 0, -1 when MaxFiniteValue
    /// reports uint.MaxValue, or -199 when a resize fails.
    /// </summary>
    public static int ComputeReachableSet<V>(dense1D<object> input, dense1D<V> order, dense1D<V> starts) where V : new()
    {
        uint index;

        uint position;

        uint offset;

        object marker;

        uint count = input.GetRowCount();

        order.clear();

        starts.clear();

        // The 0 is converted to V once and becomes the fill value for starts. marker is then
        // reused as the skip value inside the loops.
        marker = 0;

        if (TriangularCallSites<V>.ConvertToElement == null)
        {
            TriangularCallSites<V>.ConvertToElement = CallSite<Func<CallSite, object, V>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(V), typeof(DenseSolver2)));
        }

        uint maxValue;

        V zero = TriangularCallSites<V>.ConvertToElement.Target(TriangularCallSites<V>.ConvertToElement, marker);

        // Empty input still leaves starts with one entry, the converted zero.
        if (input.empty())
        {
            starts.resize(1u, zero);
            return 0;
        }

        maxValue = DynamicAlgorithms.MaxFiniteValue<object>(input);

        // A result of uint.MaxValue is rejected with -1 before any output is sized.
        if (maxValue == uint.MaxValue)
        {
            return -1;
        }

        // starts gets maxValue + 4 slots. With maxValue 3 that is 7 slots, with the tally for
        // value v at slot v + 2. On any failure both outputs are cleared before -199 is returned.
        if (!order.resize(count) || !starts.resize(maxValue + 4u, zero))
        {
            order.clear();
            starts.clear();
            return -199;
        }

        index = input.begin();

        // offset points at slot 2, where the tallies live.
        offset = starts.begin() + 2u;

        position = 0u;

        object value;

        uint orderBase;

        object last;

        while (position < count)
        {
            // Reset on every pass because marker is a shared object local.
            marker = uint.MaxValue;

            if (TriangularCallSites<V>.IsTruthyElement == null)
            {
                TriangularCallSites<V>.IsTruthyElement = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            if (TriangularCallSites<V>.AddElement == null)
            {
                TriangularCallSites<V>.AddElement = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            // Only values different from uint.MaxValue are tallied.
            if (TriangularCallSites<V>.IsTruthyElement.Target(TriangularCallSites<V>.IsTruthyElement, TriangularCallSites<V>.AddElement.Target(TriangularCallSites<V>.AddElement, input.getAt(index), marker)))
            {
                value = input.getAt(index);

                if (TriangularCallSites<V>.SelectElement == null)
                {
                    TriangularCallSites<V>.SelectElement = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100403870), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                if (TriangularCallSites<V>.AddPrefix == null)
                {
                    TriangularCallSites<V>.AddPrefix = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                // Reads the tally at offset + value. Example: for value 3 with begin() 0 this is
                // slot 5.
                object current = TriangularCallSites<V>.SelectElement.Target(TriangularCallSites<V>.SelectElement, starts, TriangularCallSites<V>.AddPrefix.Target(TriangularCallSites<V>.AddPrefix, offset, value));

                if (TriangularCallSites<V>.IncrementCandidate == null)
                {
                    TriangularCallSites<V>.IncrementCandidate = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Increment, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                current = TriangularCallSites<V>.IncrementCandidate.Target(TriangularCallSites<V>.IncrementCandidate, current);

                if (TriangularCallSites<V>.AssignElement == null)
                {
                    TriangularCallSites<V>.AssignElement = CallSite<Action<CallSite, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403857), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                if (TriangularCallSites<V>.AddSuffix == null)
                {
                    TriangularCallSites<V>.AddSuffix = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                // Stores the incremented tally at the same slot. This call also creates
                // AssignElement, which the placing loop reuses without a null check. That reuse
                // holds because both loops admit exactly the same values.
                TriangularCallSites<V>.AssignElement.Target(TriangularCallSites<V>.AssignElement, starts, TriangularCallSites<V>.AddSuffix.Target(TriangularCallSites<V>.AddSuffix, offset, value), current);
            }

            position++;
            index++;
        }

        // Counts were placed at offset 2, and the prefix sum runs in place over maxValue of them.
        // Reading through the offset-1 view then turns each slot into a write cursor for its value.
        MeshArrayHelpers.PrefixSumInto<V>(offset, offset + maxValue, starts, offset, starts);

        index = input.begin();

        orderBase = order.begin();

        // Cursors are now read one slot lower, so value v uses slot v + 1. That slot holds the
        // sums of the tallies below v, and the largest value's own tally is never needed as a
        // cursor.
        offset = starts.begin() + 1u;

        position = 0u;

        // The placing loop visits positions in input order, which keeps equal values in their
        // original relative order.
        while (position < count)
        {
            marker = uint.MaxValue;

            if (TriangularCallSites<V>.IsTruthyCandidate == null)
            {
                TriangularCallSites<V>.IsTruthyCandidate = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            if (TriangularCallSites<V>.EqualsCandidate == null)
            {
                TriangularCallSites<V>.EqualsCandidate = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
            }

            // Written as the negation of == where the first loop used !=, but it admits the same
            // set of values.
            if (!TriangularCallSites<V>.IsTruthyCandidate.Target(TriangularCallSites<V>.IsTruthyCandidate, TriangularCallSites<V>.EqualsCandidate.Target(TriangularCallSites<V>.EqualsCandidate, input.getAt(index), marker)))
            {
                object candidate = input.getAt(index);

                if (TriangularCallSites<V>.SelectCandidate == null)
                {
                    TriangularCallSites<V>.SelectCandidate = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100403884), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                if (TriangularCallSites<V>.AddCandidate == null)
                {
                    TriangularCallSites<V>.AddCandidate = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                // slot is the current cursor for this value, the next free position in order for
                // its group.
                object slot = TriangularCallSites<V>.SelectCandidate.Target(TriangularCallSites<V>.SelectCandidate, starts, TriangularCallSites<V>.AddCandidate.Target(TriangularCallSites<V>.AddCandidate, offset, candidate));

                if (TriangularCallSites<V>.IncrementCandidate == null)
                {
                    TriangularCallSites<V>.IncrementCandidate = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Increment, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                object next = TriangularCallSites<V>.IncrementCandidate.Target(TriangularCallSites<V>.IncrementCandidate, slot);

                object positionValue = position;

                if (TriangularCallSites<V>.AssignCandidate == null)
                {
                    TriangularCallSites<V>.AssignCandidate = CallSite<Action<CallSite, dense1D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403903), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                if (TriangularCallSites<V>.AddCandidateOffset == null)
                {
                    TriangularCallSites<V>.AddCandidateOffset = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
                }

                // The cursor advances by one, so the next equal value lands in the following
                // position.
                TriangularCallSites<V>.AssignElement.Target(TriangularCallSites<V>.AssignElement, starts, TriangularCallSites<V>.AddCandidate.Target(TriangularCallSites<V>.AddCandidate, offset, candidate), next);
                // order at orderBase + slot receives the input position. Example: for input 1, 0,
                // 1, the positions for value 1 (0 and 2) follow the position for value 0.
                TriangularCallSites<V>.AssignCandidate.Target(TriangularCallSites<V>.AssignCandidate, order, TriangularCallSites<V>.AddCandidateOffset.Target(TriangularCallSites<V>.AddCandidateOffset, orderBase, slot), positionValue);
            }

            position++;
            index++;
        }

        // Removes the two extra slots added by the maxValue + 4 sizing, leaving maxValue + 2
        // entries.
        starts.pop_back(2u);

        // The final remaining entry of starts is passed to a member of order after the placing
        // loop has finished.
        last = starts.back();

        if (TriangularCallSites<V>.AssignTailEntry == null)
        {
            TriangularCallSites<V>.AssignTailEntry = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403890), null, typeof(DenseSolver2), new CSharpArgumentInfo[]{
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
        }

        TriangularCallSites<V>.AssignTailEntry.Target(TriangularCallSites<V>.AssignTailEntry, order, last);

        return 0;
    }
}
