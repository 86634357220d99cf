/*
 * Checks whether a triangle's third node falls inside a four-entry connectivity row reached from
 * the merged node shells of its first two nodes, and reports the result through both the return
 * value and the ref flag. The shells are gathered into the instance buffers Inserted and
 * LabelBuffer, sorted and merged, and each candidate row is then tested through dynamically bound
 * calls. Those calls run through call sites held in AivSiteCache, which are built once per closed
 * generic type and reused on every call. The two search passes each use their own set of sites.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// Returns true when the third node is located. Only the first pass, which hits inside the
    /// merged prefix of Inserted, also sets found to true.
    /// </summary>
    public bool FindOverlap(DynamicPredicates<T1> triangle, ref bool found)
    {
        uint first_node = triangle.GetNode(0u);
        uint second_node = triangle.GetNode(1u);
        uint third_node = triangle.GetNode(2u);
        bool bs = false;
        // Cleared first so that every early return leaves found false.
        found = false;

        // If any corner is outside the mesh, the method returns false before the shared buffers
        // are touched.
        if (!Mesh.is_in_mesh(first_node) || !Mesh.is_in_mesh(second_node) || !Mesh.is_in_mesh(third_node))
            return false;

        Mesh.get_node_shell(first_node, Inserted, ref bs, uint.MaxValue);
        Mesh.get_node_shell(second_node, LabelBuffer, ref bs, uint.MaxValue);

        // Both shell ranges are sorted before they are merged.
        DenseAlgorithms.SortRange<T1>(Inserted.begin(), Inserted.end(), Inserted);
        DenseAlgorithms.SortRange<T1>(LabelBuffer.begin(), LabelBuffer.end(), LabelBuffer);

        // shared_end is a position in Inserted that marks the end of the merged result.
        uint shared_end = DynamicAlgorithms.MergeRanges<T1>(
            Inserted.begin(),
            Inserted.end(),
            Inserted,
            LabelBuffer.begin(),
            LabelBuffer.end(),
            LabelBuffer);

        // An empty merged result means there are no candidates, so the method returns false.
        if (shared_end == Inserted.begin())
            return false;

        // This pass scans the whole of Inserted, not just the merged prefix, so that a hit past
        // shared_end can be told apart from no hit at all.
        uint it = Inserted.begin();
        for (; it < Inserted.end(); ++it)
        {
            object shell_it = Inserted.getAt(it);
            // The shell entry is passed to a member resolved on Mesh at run time, and the result
            // is converted to uint to give the row start.
            uint row = AivSiteCache.ToUintSite1.Target(
                AivSiteCache.ToUintSite1,
                AivSiteCache.ApplyIndexedValueSite1.Target(AivSiteCache.ApplyIndexedValueSite1, Mesh, shell_it));
            object node = third_node;
            // A static DenseAlgorithms member gets the connectivity, the row range and the third
            // node. Convert.ToInt32 throws OverflowException if row or row + 4 exceeds
            // int.MaxValue.
            object position = AivSiteCache.CreateMeshRowSite1.Target(
                AivSiteCache.CreateMeshRowSite1,
                typeof(DenseAlgorithms),
                Mesh.Connectivity,
                Convert.ToInt32(row),
                Convert.ToInt32(row + 4u),
                node);
            // The returned position is compared with row + 4. With row = 8, a result of 8 through
            // 11 stops the loop, and 12 lets it continue.
            if (AivSiteCache.TruthSite1.Target(
                AivSiteCache.TruthSite1,
                AivSiteCache.IndexUintSite1.Target(AivSiteCache.IndexUintSite1, position, row + 4u)))
                break;
        }

        // The hit lies within the merged prefix, so found is set.
        if (it < shared_end)
        {
            found = true;
            return true;
        }

        // No row held the third node, so the method returns false.
        if (it == Inserted.end())
            return false;

        // The hit lies past shared_end, so LabelBuffer is merged with the prefix Inserted[cbegin,
        // shared_end). shared_end now marks a position in LabelBuffer.
        shared_end = DynamicAlgorithms.MergeSortedRanges<T1>(
            LabelBuffer.begin(),
            LabelBuffer.end(),
            LabelBuffer,
            Inserted.cbegin(),
            shared_end,
            Inserted);

        // The second pass repeats the same row test, but only over the new merged range.
        it = LabelBuffer.begin();
        for (; it < shared_end; ++it)
        {
            object shell_it = LabelBuffer.getAt(it);
            uint row = AivSiteCache.ToUintSite2.Target(
                AivSiteCache.ToUintSite2,
                AivSiteCache.ApplyIndexedValueSite2.Target(AivSiteCache.ApplyIndexedValueSite2, Mesh, shell_it));
            object node = third_node;
            // Unlike the first pass, these (int) casts run unchecked and wrap instead of throwing.
            object position = AivSiteCache.CreateMeshRowSite2.Target(
                AivSiteCache.CreateMeshRowSite2,
                typeof(DenseAlgorithms),
                Mesh.Connectivity,
                (int)row,
                (int)row + 4,
                node);
            if (AivSiteCache.TruthSite2.Target(
                AivSiteCache.TruthSite2,
                AivSiteCache.IndexUintSite2.Target(AivSiteCache.IndexUintSite2, position, row + 4u)))
                break;
        }

        // true is returned here while found stays false.
        return it < shared_end;
    }

    /// <summary>
    /// The binding for each dynamic operation is cached in a static readonly field, so it is
    /// resolved on first use and reused.
    /// </summary>
    private static class AivSiteCache
    {
        /// <summary>
        /// The member name comes from BinderNames.itd. The receiver is bound by its compile-time
        /// type, and the argument by its run-time type.
        /// </summary>
        public static readonly CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> ApplyIndexedValueSite1 =
            CreateMeshMemberSite(BinderNames.itd(-100404475));
        public static readonly CallSite<Func<CallSite, object, uint>> ToUintSite1 = CreateToUintSite();
        public static readonly CallSite<Func<CallSite, Type, FreeColumnMatrix<T1>, int, int, object, object>> CreateMeshRowSite1 =
            CreateStaticMemberSite(BinderNames.itd(-100404366));
        /// <summary>
        /// Despite the name, this site performs a less-than comparison, with the left side dynamic
        /// and the right side a uint.
        /// </summary>
        public static readonly CallSite<Func<CallSite, object, uint, object>> IndexUintSite1 = CreateLessThanSite();
        /// <summary>
        /// Evaluates the dynamic comparison result as a condition.
        /// </summary>
        public static readonly CallSite<Func<CallSite, object, bool>> TruthSite1 = CreateTruthSite();

        public static readonly CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> ApplyIndexedValueSite2 =
            CreateMeshMemberSite(BinderNames.itd(-100404353));
        public static readonly CallSite<Func<CallSite, object, uint>> ToUintSite2 = CreateToUintSite();
        public static readonly CallSite<Func<CallSite, Type, FreeColumnMatrix<T1>, int, int, object, object>> CreateMeshRowSite2 =
            CreateStaticMemberSite(BinderNames.itd(-100404380));
        public static readonly CallSite<Func<CallSite, object, uint, object>> IndexUintSite2 = CreateLessThanSite();
        public static readonly CallSite<Func<CallSite, object, bool>> TruthSite2 = CreateTruthSite();

        /// <summary>
        /// Builds an instance-member invocation site whose receiver is typed
        /// ConstraintRecoveryMesh.
        /// </summary>
        private static CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> CreateMeshMemberSite(string name)
        {
            return CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>>.Create(
                Binder.InvokeMember(
                    CSharpBinderFlags.None,
                    name,
                    (IEnumerable<Type>)null,
                    typeof(MeshRefiner4<T0, T1>),
                    new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
        }

        /// <summary>
        /// IsStaticType makes the Type argument the target of a static call. The matrix and the two
        /// ints keep their compile-time types, and only the last argument is bound dynamically.
        /// </summary>
        private static CallSite<Func<CallSite, Type, FreeColumnMatrix<T1>, int, int, object, object>> CreateStaticMemberSite(string name)
        {
            return CallSite<Func<CallSite, Type, FreeColumnMatrix<T1>, int, int, object, object>>.Create(
                Binder.InvokeMember(
                    CSharpBinderFlags.None,
                    name,
                    (IEnumerable<Type>)null,
                    typeof(MeshRefiner4<T0, T1>),
                    new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
        }

        /// <summary>
        /// Builds a dynamic conversion of the result to uint.
        /// </summary>
        private static CallSite<Func<CallSite, object, uint>> CreateToUintSite()
        {
            return CallSite<Func<CallSite, object, uint>>.Create(
                Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(MeshRefiner4<T0, T1>)));
        }

        /// <summary>
        /// Builds a LessThan operation between a dynamic value and a statically typed uint.
        /// </summary>
        private static CallSite<Func<CallSite, object, uint, object>> CreateLessThanSite()
        {
            return CallSite<Func<CallSite, object, uint, object>>.Create(
                Binder.BinaryOperation(
                    CSharpBinderFlags.None,
                    ExpressionType.LessThan,
                    typeof(MeshRefiner4<T0, T1>),
                    new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                    }));
        }

        /// <summary>
        /// Builds an IsTrue unary operation, which lets a dynamic value be used as a condition.
        /// </summary>
        private static CallSite<Func<CallSite, object, bool>> CreateTruthSite()
        {
            return CallSite<Func<CallSite, object, bool>>.Create(
                Binder.UnaryOperation(
                    CSharpBinderFlags.None,
                    ExpressionType.IsTrue,
                    typeof(MeshRefiner4<T0, T1>),
                    new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
        }
    }
}
