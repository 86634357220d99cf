/*
 * Runs consistency checks over a tetrahedral element table: array sizes, neighbour links between
 * faces, element quality, stored reference values, constraints on open faces, and node-to-element
 * ownership. Each public check returns false at the first violation it finds and true otherwise.
 * Every per-element loop calls is_valid_elfe, which both filters elements and writes the offsets
 * used to read that element's entries. The open-face check also calls a lazily built dynamic call
 * site, kept in a static field.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// Cached call site for the dynamic member call on a node vector, created on first use and then
    /// reused.
    /// </summary>
    private static CallSite<Action<CallSite, vector_fixed<T1>, object>> nodesMemberSite;

    private static void InvokeNodesMember(vector_fixed<T1> nodes, object value)
    {
        if (nodesMemberSite == null)
        {
            // The first argument is bound with its compile-time type and the second is bound by
            // its runtime type; the call's result is discarded.
            nodesMemberSite = CallSite<Action<CallSite, vector_fixed<T1>, object>>.Create(
                Binder.InvokeMember(
                    CSharpBinderFlags.ResultDiscarded,
                    BinderNames.Get(-100422381),
                    null,
                    typeof(ElementTable<T0, T1>),
                    new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
        }
        nodesMemberSite.Target(nodesMemberSite, nodes, value);
    }

    /// <summary>
    /// Passes only if every neighbour link is reciprocal and the two shared faces compare as -1
    /// under TriangleOrder.
    /// </summary>
    public bool HasValidColoring()
    {
        uint firstStart = 0u;
        uint secondStart = 0u;
        uint slot = 0u;
        uint elementCount = Connectivity.cols();
        // uint.MaxValue marks an empty slot, meaning a face with no neighbour.
        dynamic invalid = uint.MaxValue;
        DynamicPredicates<T1> first = new DynamicPredicates<T1>(invalid);
        DynamicPredicates<T1> second = new DynamicPredicates<T1>(invalid);
        // ElementSize.Nodes is used here as the number of face slots per element.
        uint faceCount = Convert.ToUInt32(ElementSize.Nodes);

        if (Connectivity.cols() != Buffer.cols())
        {
            return false;
        }

        for (uint element = 0u; element < elementCount; element++)
        {
            // For valid elements, is_valid_elfe sets slot to the element's first Buffer entry; the
            // face loop then steps it once per face.
            if (!is_valid_elfe(element, ref firstStart, ref slot))
            {
                continue;
            }

            for (uint face = 0u; face < faceCount; face++, slot++)
            {
                uint neighbor = (dynamic)Buffer.getAt(slot);
                if (neighbor == invalid)
                {
                    continue;
                }

                if (!is_valid_elfe(neighbor, ref secondStart))
                {
                    return false;
                }

                // The neighbour must list this element on one of its own faces; a result of
                // faceCount or more means no such face.
                uint neighborFace = find_boundary(neighbor, element);
                if (neighborFace >= faceCount)
                {
                    return false;
                }

                TetrahedronElement<T1>.CopyFaceIndices(face, firstStart, Connectivity, 0u, first.nodes());
                TetrahedronElement<T1>.CopyFaceIndices(neighborFace, secondStart, Connectivity, 0u, second.nodes());
                // Both faces are copied into node triples and must compare as -1; any other result
                // fails the check.
                if (DynamicPredicates<T1>.TriangleOrder.functorMethod(first, second) != -1)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Node arrays are measured by Grid columns and element arrays by Connectivity columns.
    /// </summary>
    public bool HasConsistentSizes()
    {
        return Grid.cols() == Values.GetRowCount()
            && Grid.cols() == Weights.GetRowCount()
            && Connectivity.cols() == Buffer.cols()
            && Connectivity.cols() == Values2.GetRowCount()
            && Connectivity.cols() == Flags.GetRowCount();
    }

    public bool AllPositive()
    {
        uint start = 0u;
        uint elementCount = Connectivity.cols();
        // Elements that fail is_valid_elfe keep the last computed quality, starting at 1. That
        // value must be positive, or the loop would already have ended, so those elements never
        // cause a false result.
        double quality = 1d;
        bool positive = true;

        for (uint element = 0u; element < elementCount; element++)
        {
            if (is_valid_elfe(element, ref start))
            {
                quality = TetrahedronElement<T1>.ComputeFaceQuality<T0>(Grid, start, Connectivity);
            }
            positive = quality > 0d;
            if (!positive)
            {
                break;
            }
        }
        return positive;
    }

    public bool MatchesReference()
    {
        ColorDataSource colored = new ColorDataSource(Flags);
        uint start = 0u;
        uint elementCount = Connectivity.cols();
        bool matches = true;

        for (uint element = 0u; element < elementCount; element++)
        {
            if (is_valid_elfe(element, ref start) && colored.functorMethod(element))
            {
                double reference = (dynamic)Values2.getAt(element);
                double computed = Evaluator.val<T0>(Grid, Weights, new TetrahedronElement<T1>(start, Connectivity));
                // This is a relative tolerance. For a reference of 2.0, the computed value must
                // lie within 2e-12 of it. A reference of 1e-12 or less always fails.
                matches = reference > 1e-12 && Math.Abs(computed - reference) < 1e-12 * reference;
                if (!matches)
                {
                    break;
                }
            }
        }
        return matches;
    }

    public bool CheckConstraints()
    {
        uint index = 0u;
        uint start = 0u;
        uint elementCount = Connectivity.cols();
        DynamicPredicates<T1> triangle = new DynamicPredicates<T1>();
        bool valid = true;
        dynamic invalid = uint.MaxValue;

        // The outer condition stops the loop once an inner face has failed.
        for (uint element = 0u; valid && element < elementCount; element++)
        {
            if (!is_valid_elfe(element, ref index, ref start) || !is_colored_elfe(element))
            {
                continue;
            }

            uint faceCount = new TetrahedronElement<T1>().nbr_boundaries(index);
            for (uint face = 0u; face < faceCount; face++)
            {
                // Only open faces, whose Buffer entry is uint.MaxValue, are checked.
                if (Buffer.getAt(start + face) != invalid)
                {
                    continue;
                }

                // The triangle's node vector is first set from the invalid marker, then filled
                // with this face's node indices.
                InvokeNodesMember(triangle.nodes(), invalid);
                TetrahedronElement<T1>.CopyFaceIndices(face, index, Connectivity, 0u, triangle.nodes());
                valid = is_constrained(triangle);
                if (!valid)
                {
                    break;
                }
            }
        }
        return valid;
    }

    public bool ValidateBoundaries()
    {
        uint start = 0u;
        uint nodeCount = Grid.cols();
        uint elementCount = Connectivity.cols();
        bool valid = Grid.cols() == Values.GetRowCount();
        dynamic invalid = uint.MaxValue;
        uint nodesPerElement = Convert.ToUInt32(ElementSize.Nodes);

        if (!valid)
        {
            return false;
        }

        // First pass: a node with an owner must name a valid element that actually contains it.
        for (uint node = 0u; node < nodeCount; node++)
        {
            uint owner = (dynamic)Values.getAt(node);
            if (owner != invalid)
            {
                valid = is_valid_elfe(owner, ref start)
                    && TetrahedronElement<T1>.local_node_ID(node, start, Connectivity) < nodesPerElement;
            }
            if (!valid)
            {
                break;
            }
        }

        // Second pass: a real node referenced by a valid element must have an owner. An element
        // slot holding uint.MaxValue is accepted.
        for (uint element = 0u; valid && element < elementCount; element++)
        {
            if (!is_valid_elfe(element, ref start))
            {
                continue;
            }

            for (uint local = 0u; valid && local < nodesPerElement; local++, start++)
            {
                uint node = (dynamic)Connectivity.getAt(start);
                valid = node == invalid || Values.getAt(node) != invalid;
            }
            if (!valid)
            {
                break;
            }
        }
        return valid;
    }
}
