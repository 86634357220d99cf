/*
 * Walks a chain of tetrahedron faces given for an edge and collects the constrained faces along
 * it, returning a status code. FindCandidates splits each face index into an element and a side.
 * It checks that the chain starts at the edge's front node, that each face belongs to the element
 * reached from the previous face, that every element matches a value read from the first element,
 * and that the chain ends at the back node. Members of the mesh and of this class are reached
 * through dynamic call sites. The private helpers create each site on first use and cache it in
 * the ref field passed in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// Returns 0 with candidates empty when faces is empty or no visited face is constrained, and
    /// -30 when the chain is valid and candidates holds at least one face. Returns -1, -2, -9 or -3
    /// when the start, link, element or end check fails. On a -2 or -9 return, candidates may
    /// already hold faces from earlier passes.
    /// </summary>
    public int FindCandidates(Edge<T1> edge, devDept.Meshing.dense1D<T1> faces, List<DynamicPredicates<T1>> candidates)
    {
        object front = edge.FrontEntry();
        object back = edge.BackEntry();
        uint frontNode = ToUIntDynamic(ref AccessCallSites.UIntGetterSite01, front);
        uint backNode = ToUIntDynamic(ref AccessCallSites.UIntGetterSite02, back);
        uint count = faces.GetRowCount();
        // Divisor used to split every packed face index into element and side.
        uint sides = Convert.ToUInt32((object)TetrahedronElement<T1>.SideCount.Four);
        // Cleared before the empty check, so every return starts from an emptied list.
        candidates.Clear();
        if (faces.empty())
        {
            return 0;
        }

        uint firstFace = ToUIntDynamic(ref AccessCallSites.UIntGetterSite03, faces.getAt(0u));
        object element;
        object neighbor;
        // Face indices pack element * sides + side; with sides of 4, face 13 gives element 3 and
        // side 1. neighbor starts equal to element so the first loop pass passes its link check.
        element = neighbor = (object)(firstFace / sides);
        uint side = firstFace % sides;
        uint offset = ToUIntDynamic(ref AccessCallSites.UIntGetterSite04,
            InvokeMeshMember(ref AccessCallSites.AggregateGetSite01, BinderNames.itd(-100401843), Mesh, element));
        object startNode = Mesh.Connectivity.getAt(offset + side);
        // The dynamic != compares runtime values, so the boxed node entry is matched by value
        // against frontNode.
        if (IsTrueDynamic(ref AccessCallSites.BoolTestSite01, NotEqualDynamic(ref AccessCallSites.UIntObjectSite01, startNode, frontNode)))
        {
            return -1;
        }

        // Read once from the first element; each later element and the final neighbor must compare
        // equal to it.
        object reference = InvokeMeshMember(ref AccessCallSites.AggregateGetSite02, BinderNames.itd(-100401734), Mesh, element);
        object mismatch;
        for (uint index = 0u; index < count; index++)
        {
            uint face = ToUIntDynamic(ref AccessCallSites.UIntGetterSite05, faces.getAt(index));
            element = face / sides;
            side = face % sides;
            // Each face must lie on the element that the lookup at the end of the previous pass
            // returned from that pass's element and side.
            if (IsTrueDynamic(ref AccessCallSites.BoolTestSite02, NotEqualDynamic(ref AccessCallSites.BinaryObjectSite01, element, neighbor)))
            {
                return -2;
            }

            // Advances the chain: the value returned for this element and side becomes the element
            // the next face must belong to.
            neighbor = InvokeMeshMember(ref AccessCallSites.AggregateUIntSite01, BinderNames.itd(-100401753), Mesh, element, side);
            offset = ToUIntDynamic(ref AccessCallSites.UIntGetterSite06,
                InvokeMeshMember(ref AccessCallSites.AggregateGetSite03, BinderNames.itd(-100401748), Mesh, element));
            mismatch = NotEqualDynamic(ref AccessCallSites.BinaryObjectSite02,
                InvokeMeshMember(ref AccessCallSites.AggregateGetSite04, BinderNames.itd(-100401767), Mesh, element), reference);
            // Acts as a dynamic a || b: mismatch is tested alone first, and only when it is false
            // is the own member called and Or-ed with it.
            if (IsTrueDynamic(ref AccessCallSites.BoolTestSite04, mismatch)
                || IsTrueDynamic(ref AccessCallSites.BoolTestSite03, OrDynamic(ref AccessCallSites.BinaryObjectSite03, mismatch,
                    InvokeOwnMember(ref AccessCallSites.TypedObjectSite01, CSharpBinderFlags.InvokeSimpleName, BinderNames.itd(-100401786), this, element))))
            {
                return -9;
            }

            DynamicPredicates<T1> candidate = new DynamicPredicates<T1>();
            // The face's node indices are copied out of Connectivity from this element's offset,
            // and only constrained faces are kept.
            TetrahedronElement<T1>.CopyFaceIndicesToVector(side, offset, Mesh.Connectivity, 0u, candidate.nodes());
            if (Mesh.is_constrained(candidate))
            {
                candidates.Add(candidate);
            }
        }

        // After the loop, neighbor is the element reached across the last face; its local side is
        // looked up from that neighbor and the last element.
        uint lastSide = ToUIntDynamic(ref AccessCallSites.UIntGetterSite07,
            InvokeMeshMember(ref AccessCallSites.AggregateObjectSite01, BinderNames.itd(-100401677), Mesh, neighbor, element));
        mismatch = NotEqualDynamic(ref AccessCallSites.BinaryObjectSite04,
            InvokeMeshMember(ref AccessCallSites.AggregateGetSite05, BinderNames.itd(-100401672), Mesh, neighbor), reference);
        // The same reference and own-member check as in the loop, applied to the final neighbor.
        if (IsTrueDynamic(ref AccessCallSites.BoolTestSite06, mismatch)
            || IsTrueDynamic(ref AccessCallSites.BoolTestSite05, OrDynamic(ref AccessCallSites.BinaryObjectSite05, mismatch,
                InvokeOwnMember(ref AccessCallSites.TypedObjectSite02, CSharpBinderFlags.None, BinderNames.itd(-100401691), this, neighbor))))
        {
            return -9;
        }

        uint lastOffset = ToUIntDynamic(ref AccessCallSites.UIntGetterSite08,
            InvokeMeshMember(ref AccessCallSites.AggregateGetSite06, BinderNames.itd(-100401710), Mesh, neighbor));
        // The node at that side of the final neighbor must be the edge's back node.
        object endNode = Mesh.Connectivity.getAt(lastOffset + lastSide);
        if (IsTrueDynamic(ref AccessCallSites.BoolTestSite07, NotEqualDynamic(ref AccessCallSites.UIntObjectSite02, endNode, backNode)))
        {
            return -3;
        }

        // A non-empty list yields -30 rather than 0, so callers must treat -30 as success with
        // results.
        if (candidates.Count > 0)
        {
            return -30;
        }
        return 0;
    }

    /// <summary>
    /// UseCompileTimeType makes the binder use the argument's static type, such as the mesh type or
    /// uint, instead of its runtime type.
    /// </summary>
    private static CSharpArgumentInfo ArgumentInfo(bool compileTimeType)
    {
        return CSharpArgumentInfo.Create(compileTimeType ? CSharpArgumentInfoFlags.UseCompileTimeType : CSharpArgumentInfoFlags.None, null);
    }

    /// <summary>
    /// Each helper binds its site only when the ref field is still null and reuses that binding
    /// afterwards, so a site field must always be used with the same operation and argument shapes.
    /// </summary>
    private static uint ToUIntDynamic(ref CallSite<Func<CallSite, object, uint>> site, object value)
    {
        if (site == null)
        {
            site = CallSite<Func<CallSite, object, uint>>.Create(
                Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(MeshRefiner4<T0, T1>)));
        }
        return site.Target(site, value);
    }

    /// <summary>
    /// Gives the truth value of a dynamic result, the way an if condition on a dynamic expression
    /// would.
    /// </summary>
    private static bool IsTrueDynamic(ref CallSite<Func<CallSite, object, bool>> site, object value)
    {
        if (site == null)
        {
            site = CallSite<Func<CallSite, object, bool>>.Create(
                Binder.UnaryOperation(CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsTrue, typeof(MeshRefiner4<T0, T1>),
                    new[] { ArgumentInfo(false) }));
        }
        return site.Target(site, value);
    }

    private static object NotEqualDynamic(ref CallSite<Func<CallSite, object, object, object>> site, object left, object right)
    {
        if (site == null)
        {
            site = CallSite<Func<CallSite, object, object, object>>.Create(
                Binder.BinaryOperation(CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.NotEqual, typeof(MeshRefiner4<T0, T1>),
                    new[] { ArgumentInfo(false), ArgumentInfo(false) }));
        }
        return site.Target(site, left, right);
    }

    /// <summary>
    /// The right operand keeps its compile-time uint type, while the left is bound by its runtime
    /// type.
    /// </summary>
    private static object NotEqualDynamic(ref CallSite<Func<CallSite, object, uint, object>> site, object left, uint right)
    {
        if (site == null)
        {
            site = CallSite<Func<CallSite, object, uint, object>>.Create(
                Binder.BinaryOperation(CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.NotEqual, typeof(MeshRefiner4<T0, T1>),
                    new[] { ArgumentInfo(false), ArgumentInfo(true) }));
        }
        return site.Target(site, left, right);
    }

    /// <summary>
    /// The logical flag binds this as the right half of a dynamic ||, so the left operand's own
    /// truth test has already run.
    /// </summary>
    private static object OrDynamic(ref CallSite<Func<CallSite, object, object, object>> site, object left, object right)
    {
        if (site == null)
        {
            site = CallSite<Func<CallSite, object, object, object>>.Create(
                Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical, System.Linq.Expressions.ExpressionType.Or, typeof(MeshRefiner4<T0, T1>),
                    new[] { ArgumentInfo(false), ArgumentInfo(false) }));
        }
        return site.Target(site, left, right);
    }

    /// <summary>
    /// The member name is read only when the site is created. A later call through the same field
    /// with a different name would still invoke the first member.
    /// </summary>
    private static object InvokeMeshMember(ref CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> site, string name,
        ConstraintRecoveryMesh<T0, T1> mesh, object argument)
    {
        if (site == null)
        {
            site = CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, name, null, typeof(MeshRefiner4<T0, T1>),
                    new[] { ArgumentInfo(true), ArgumentInfo(false) }));
        }
        return site.Target(site, mesh, argument);
    }

    /// <summary>
    /// The trailing uint is passed with its static type, so overload selection sees a uint index.
    /// </summary>
    private static object InvokeMeshMember(ref CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, uint, object>> site, string name,
        ConstraintRecoveryMesh<T0, T1> mesh, object argument, uint index)
    {
        if (site == null)
        {
            site = CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, uint, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, name, null, typeof(MeshRefiner4<T0, T1>),
                    new[] { ArgumentInfo(true), ArgumentInfo(false), ArgumentInfo(true) }));
        }
        return site.Target(site, mesh, argument, index);
    }

    private static object InvokeMeshMember(ref CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object, object>> site, string name,
        ConstraintRecoveryMesh<T0, T1> mesh, object first, object second)
    {
        if (site == null)
        {
            site = CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, name, null, typeof(MeshRefiner4<T0, T1>),
                    new[] { ArgumentInfo(true), ArgumentInfo(false), ArgumentInfo(false) }));
        }
        return site.Target(site, mesh, first, second);
    }

    /// <summary>
    /// flags choose how the call is bound: InvokeSimpleName binds it as an unqualified call, and
    /// None binds it through the target.
    /// </summary>
    private static object InvokeOwnMember(ref CallSite<Func<CallSite, MeshRefiner4<T0, T1>, object, object>> site, CSharpBinderFlags flags,
        string name, MeshRefiner4<T0, T1> target, object argument)
    {
        if (site == null)
        {
            site = CallSite<Func<CallSite, MeshRefiner4<T0, T1>, object, object>>.Create(
                Binder.InvokeMember(flags, name, null, typeof(MeshRefiner4<T0, T1>),
                    new[] { ArgumentInfo(true), ArgumentInfo(false) }));
        }
        return site.Target(site, target, argument);
    }
}
