using System;
using System.Collections;
using System.Collections.Generic;
using devDept.Meshing;

/// <summary>
/// Point location and side topology of simplex meshes (edges, triangles, tetrahedra) stored one
/// element per column. Side i of an element is the side opposite its node i, and a neighbour
/// table holds, at row i of an element's column, the element across side i, or uint.MaxValue
/// when that side is on the boundary.
/// </summary>
internal static class NearestNodeFinder
{
    /// <summary>
    /// Local nodes of each side of a tetrahedron (the face table of TetrahedronElement), of a
    /// triangle and of an edge.
    /// </summary>
    private static readonly uint[][] TetrahedronSides = { new uint[] { 1, 2, 3 }, new uint[] { 2, 0, 3 }, new uint[] { 1, 3, 0 }, new uint[] { 2, 1, 0 } };

    private static readonly uint[][] TriangleSides = { new uint[] { 1, 2 }, new uint[] { 2, 0 }, new uint[] { 0, 1 } };

    private static readonly uint[][] EdgeSides = { new uint[] { 1 }, new uint[] { 0 } };

    /// <summary>
    /// Side table for a kind code: 1 edges, 2 triangles, 5 tetrahedra; null for any other code.
    /// </summary>
    private static uint[][] SidesOfCode(int code)
    {
        switch (code)
        {
            case 1:
                return EdgeSides;
            case 2:
                return TriangleSides;
            case 5:
                return TetrahedronSides;
            default:
                return null;
        }
    }

    /// <summary>
    /// Side table for a prototype element: Edge, DynamicPredicates (triangle) or
    /// TetrahedronElement.
    /// </summary>
    private static uint[][] SidesOf(object prototype)
    {
        Type type = prototype.GetType();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Edge<>))
        {
            return EdgeSides;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(DynamicPredicates<>))
        {
            return TriangleSides;
        }
        return TetrahedronSides;
    }

    private static uint Node<V>(dense2D<V> table, uint row, uint column) where V : new()
    {
        return Convert.ToUInt32(table.getAt(row, column));
    }

    /// <summary>
    /// Builds the neighbour table of elements into neighbors (one row per side). mode 1 writes
    /// element numbers from 1 with 0 for a boundary side; any other mode writes them from 0 with
    /// uint.MaxValue for a boundary side. code picks the element kind (1 edges, 2 triangles, 5
    /// tetrahedra). Returns 0, -1 for an unknown code or a row count that does not fit it, and
    /// -199 when the table cannot be sized.
    /// </summary>
    public static int BuildNeighbors<V>(dense2D<V> elements, dense2D<V> neighbors, int mode, int code) where V : new()
    {
        uint[][] sides = SidesOfCode(code);
        if (sides == null || elements.rows() < sides[0].Length + 1)
        {
            return -1;
        }
        uint count = elements.cols();
        uint sideCount = (uint)sides.Length;
        uint[] found = new uint[sideCount * count];
        Dictionary<Tuple<uint, uint, uint>, uint> open = new Dictionary<Tuple<uint, uint, uint>, uint>();
        for (uint k = 0u; k < found.Length; k++)
        {
            found[k] = uint.MaxValue;
        }
        for (uint element = 0u; element < count; element++)
        {
            for (uint side = 0u; side < sideCount; side++)
            {
                Tuple<uint, uint, uint> key = SideKey(elements, element, sides[side]);
                uint other;
                if (open.TryGetValue(key, out other))
                {
                    // other packs element * sideCount + side of the first element met with this
                    // side.
                    found[element * sideCount + side] = other / sideCount;
                    found[other] = element;
                    open.Remove(key);
                }
                else
                {
                    open[key] = element * sideCount + side;
                }
            }
        }
        if (!neighbors.resize(sideCount, count))
        {
            return -199;
        }
        for (uint element = 0u; element < count; element++)
        {
            for (uint side = 0u; side < sideCount; side++)
            {
                uint value = found[element * sideCount + side];
                if (mode == 1)
                {
                    value = value == uint.MaxValue ? 0u : value + 1u;
                }
                dynamic entry = value;
                neighbors.insertAt(side, element, entry);
            }
        }
        return 0;
    }

    /// <summary>
    /// Sorted nodes of one side, padded with uint.MaxValue, as a dictionary key.
    /// </summary>
    private static Tuple<uint, uint, uint> SideKey<V>(dense2D<V> elements, uint element, uint[] side) where V : new()
    {
        uint[] key = { uint.MaxValue, uint.MaxValue, uint.MaxValue };
        for (int k = 0; k < side.Length; k++)
        {
            key[k] = Node(elements, side[k], element);
        }
        Array.Sort(key);
        return Tuple.Create(key[0], key[1], key[2]);
    }

    /// <summary>
    /// Appends to boundary, one column per side, the nodes of every side whose neighbour entry is
    /// uint.MaxValue. prototype gives the element kind (Edge, DynamicPredicates or
    /// TetrahedronElement). Returns 0, or -199 when boundary cannot grow.
    /// </summary>
    public static int AppendBoundary<V>(dense2D<V> elements, dense2D<V> neighbors, dense2D<V> boundary, object prototype) where V : new()
    {
        return CollectSides(elements, neighbors, null, false, boundary, SidesOf(prototype));
    }

    /// <summary>
    /// Like AppendBoundary, and also appends the sides between two elements of different colors. Such a
    /// side is written once, from the element of lower index, unless bothSides is set; then it is
    /// written from each side.
    /// </summary>
    public static int AppendBoundaryAndInterfaces<V>(dense2D<V> elements, dense2D<V> neighbors, dense1D<object> colors, bool bothSides, dense2D<V> boundary, object prototype) where V : new()
    {
        return CollectSides(elements, neighbors, colors, bothSides, boundary, SidesOf(prototype));
    }

    private static int CollectSides<V>(dense2D<V> elements, dense2D<V> neighbors, dense1D<object> colors, bool bothSides, dense2D<V> boundary, uint[][] sides) where V : new()
    {
        uint count = elements.cols();
        uint rows = (uint)sides[0].Length;
        if (boundary.empty())
        {
            boundary.resize(rows, 0u);
        }
        for (uint element = 0u; element < count; element++)
        {
            for (uint side = 0u; side < sides.Length; side++)
            {
                uint other = Node(neighbors, side, element);
                bool emit = other == uint.MaxValue;
                if (!emit && colors != null && other < count && !Convert.ToUInt32(colors.getAt(element)).Equals(Convert.ToUInt32(colors.getAt(other))))
                {
                    emit = bothSides || element < other;
                }
                if (!emit)
                {
                    continue;
                }
                uint column = boundary.cols();
                if (!boundary.resize(rows, column + 1u))
                {
                    return -199;
                }
                for (uint k = 0u; k < rows; k++)
                {
                    boundary.insertAt(k, column, elements.getAt(sides[side][k], element));
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Position of point p against the tetrahedron whose nodes start at col in elements. Returns
    /// -1 when p is inside or within eps (relative to the element's volume) of it; otherwise the
    /// first side, counted from firstSide, whose barycentric coordinate is below -eps: the side
    /// through which a walk toward p leaves the element.
    /// </summary>
    public static int ExitSide<T0, T1>(dense2D<T0> points, vector_fixed<T0> p, uint col, dense2D<T1> elements, double eps, TetrahedronElement<T1> prototype, uint firstSide) where T0 : new() where T1 : new()
    {
        double[][] corner = new double[4][];
        for (uint k = 0u; k < 4u; k++)
        {
            uint node = Convert.ToUInt32(elements.getAt(col + k));
            corner[k] = new double[3];
            for (uint r = 0u; r < 3u; r++)
            {
                corner[k][r] = Convert.ToDouble(points.getAt(r, node));
            }
        }
        double[] q = { Convert.ToDouble(p[0]), Convert.ToDouble(p[1]), Convert.ToDouble(p[2]) };
        double volume = Volume(corner[0], corner[1], corner[2], corner[3]);
        for (uint step = 0u; step < 4u; step++)
        {
            uint side = (firstSide + step) % 4u;
            double[][] moved = (double[][])corner.Clone();
            moved[side] = q;
            double lambda = Volume(moved[0], moved[1], moved[2], moved[3]) / volume;
            if (lambda < -eps)
            {
                return (int)side;
            }
        }
        return -1;
    }

    /// <summary>
    /// Six times the signed volume of the tetrahedron a, b, c, d.
    /// </summary>
    private static double Volume(double[] a, double[] b, double[] c, double[] d)
    {
        double ux = b[0] - a[0], uy = b[1] - a[1], uz = b[2] - a[2];
        double vx = c[0] - a[0], vy = c[1] - a[1], vz = c[2] - a[2];
        double wx = d[0] - a[0], wy = d[1] - a[1], wz = d[2] - a[2];
        return ux * (vy * wz - vz * wy) - uy * (vx * wz - vz * wx) + uz * (vx * wy - vy * wx);
    }

    /// <summary>
    /// Walks from element id toward point p, crossing at each step the side that ExitSide reports,
    /// until an element contains p. The side tested first in each element is drawn from
    /// estimate, so the walk does not cycle. Returns 1 with id the containing element, or 0 when
    /// the walk leaves the mesh through a boundary side or runs more steps than there are
    /// elements (id is then the last element visited).
    /// </summary>
    public static int WalkToElement<T0, T1>(dense2D<T0> points, dense2D<T1> elements, dense2D<T1> neighbors, vector_fixed<T0> p, ref uint id, double eps, TetrahedronElement<T1> prototype, ConvergenceFlag estimate) where T0 : new() where T1 : new()
    {
        uint count = elements.cols();
        for (uint step = 0u; step <= count && id < count; step++)
        {
            int side = ExitSide(points, p, elements.data_col(id), elements, eps, prototype, estimate.NextSide());
            if (side < 0)
            {
                return 1;
            }
            uint next = Convert.ToUInt32(neighbors.getAt((uint)side, id));
            if (next >= count)
            {
                return 0;
            }
            id = next;
        }
        return 0;
    }

    /// <summary>
    /// Collects in elementsAround the tetrahedra that share node, starting from element start,
    /// by crossing the sides that hold node. onBoundary is set when one of those sides has no
    /// neighbour. stack is scratch space and visited records the elements met.
    /// </summary>
    public static void tetrahedrons_around_vertex<T1>(uint node, uint start, dense2D<T1> elements, dense2D<T1> neighbors, dense1D<T1> elementsAround, ref bool onBoundary, dense1D<T1> stack, TraversalContext visited, TetrahedronElement<T1> prototype) where T1 : new()
    {
        uint count = elements.cols();
        elementsAround.clear();
        stack.clear();
        visited.ClearIndices();
        onBoundary = false;
        if (start >= count)
        {
            return;
        }
        dynamic first = start;
        stack.push_back(first);
        visited.AddIndex(start);
        while (!stack.empty())
        {
            uint element = Convert.ToUInt32(stack.back());
            stack.pop_back();
            uint local = TetrahedronElement<T1>.local_node_ID(node, elements.data_col(element), elements);
            if (local == uint.MaxValue)
            {
                continue;
            }
            dynamic entry = element;
            elementsAround.push_back(entry);
            for (uint side = 0u; side < 4u; side++)
            {
                // The side opposite node does not hold it.
                if (side == local)
                {
                    continue;
                }
                uint next = Convert.ToUInt32(neighbors.getAt(side, element));
                if (next >= count)
                {
                    onBoundary = true;
                }
                else if (!visited.ContainsIndex(next))
                {
                    visited.AddIndex(next);
                    dynamic pushed = next;
                    stack.push_back(pushed);
                }
            }
        }
    }
    /// <summary>
    /// First element of elements (columns of four nodes) that contains point p within eps and that
    /// accept takes (its functorMethod is given the element index), by a scan in column order.
    /// uint.MaxValue when there is none.
    /// </summary>
    public static uint FindContainingElement<T0, T1>(dense2D<T0> points, dense2D<T1> elements, vector_fixed<T0> p, double eps, TetrahedronElement<T1> prototype, object accept) where T0 : new() where T1 : new()
    {
        dynamic filter = accept;
        for (uint element = 0u; element < elements.cols(); element++)
        {
            if (ExitSide(points, p, elements.data_col(element), elements, eps, prototype, 0u) == -1 && filter.functorMethod(element))
            {
                return element;
            }
        }
        return uint.MaxValue;
    }

    /// <summary>
    /// Elements that hold every node of nodes, reached from element start by crossing only sides
    /// that hold all of them (a node's ball, or an edge's shell). They are appended to around in
    /// the order met; onBoundary is set when one of the crossed sides has no neighbour. stack is
    /// scratch space and marks records the elements met.
    /// </summary>
    private static void CollectAround<T1>(uint[] nodes, uint start, dense2D<T1> elements, dense2D<T1> neighbors, dense1D<T1> around, ref bool onBoundary, dense1D<T1> stack, EpochTagSet marks) where T1 : new()
    {
        uint count = elements.cols();
        onBoundary = false;
        if (start >= count)
        {
            return;
        }
        if (marks.size() < count)
        {
            marks.Resize(count);
        }
        marks.reset();
        stack.clear();
        dynamic first = start;
        stack.push_back(first);
        marks.tag(start);
        while (!stack.empty())
        {
            uint element = Convert.ToUInt32(stack.back());
            stack.pop_back();
            uint column = elements.data_col(element);
            bool holds = true;
            foreach (uint node in nodes)
            {
                holds &= TetrahedronElement<T1>.local_node_ID(node, column, elements) != uint.MaxValue;
            }
            if (!holds)
            {
                continue;
            }
            dynamic entry = element;
            around.push_back(entry);
            for (uint side = 0u; side < 4u; side++)
            {
                // A side holds the nodes when the node opposite it is none of them.
                bool crosses = true;
                foreach (uint node in nodes)
                {
                    crosses &= TetrahedronElement<T1>.local_node_ID(node, column, elements) != side;
                }
                if (!crosses)
                {
                    continue;
                }
                uint next = Convert.ToUInt32(neighbors.getAt(side, element));
                if (next >= count)
                {
                    onBoundary = true;
                }
                else if (!marks.is_tagged(next))
                {
                    marks.tag(next);
                    dynamic pushed = next;
                    stack.push_back(pushed);
                }
            }
        }
    }

    /// <summary>
    /// Appends to ball the elements around node, starting from element start; onBoundary tells
    /// whether the node lies on the boundary.
    /// </summary>
    public static void CopyShell<T1>(uint node, uint start, dense2D<T1> elements, dense2D<T1> neighbors, dense1D<T1> ball, ref bool onBoundary, dense1D<T1> stack, EpochTagSet marks, TetrahedronElement<T1> prototype) where T1 : new()
    {
        CollectAround(new[] { node }, start, elements, neighbors, ball, ref onBoundary, stack, marks);
    }

    /// <summary>
    /// Sets element to an element that holds both first and second, searched in the ball of first
    /// from the element given in element; uint.MaxValue when the edge is in none.
    /// </summary>
    public static void ResolveTarget<T1>(uint first, uint second, ref uint element, dense2D<T1> elements, dense2D<T1> neighbors, dense1D<T1> stack, EpochTagSet marks, TetrahedronElement<T1> prototype) where T1 : new()
    {
        dense1D<T1> ball = new dense1D<T1>();
        bool onBoundary = false;
        CollectAround(new[] { first }, element, elements, neighbors, ball, ref onBoundary, stack, marks);
        element = uint.MaxValue;
        for (uint k = 0u; k < ball.GetRowCount(); k++)
        {
            uint candidate = Convert.ToUInt32(ball.getAt(k));
            if (TetrahedronElement<T1>.local_node_ID(second, elements.data_col(candidate), elements) != uint.MaxValue)
            {
                element = candidate;
                return;
            }
        }
    }

    /// <summary>
    /// Appends to shell the elements around the edge first-second, starting from element start
    /// (which must hold the edge), and to ring, two per element, the other two nodes of each in
    /// the order that keeps the orientation (TetrahedronElement.LookupEdgeOpposite).
    /// onBoundary tells whether the edge lies on the boundary.
    /// </summary>
    public static void CollectShell<T1>(uint first, uint second, uint start, dense2D<T1> elements, dense2D<T1> neighbors, dense1D<T1> shell, dense1D<T1> ring, ref bool onBoundary, dense1D<T1> stack, EpochTagSet marks, TetrahedronElement<T1> prototype) where T1 : new()
    {
        uint begin = shell.GetRowCount();
        CollectAround(new[] { first, second }, start, elements, neighbors, shell, ref onBoundary, stack, marks);
        for (uint k = begin; k < shell.GetRowCount(); k++)
        {
            uint element = Convert.ToUInt32(shell.getAt(k));
            uint column = elements.data_col(element);
            uint c = 0u, d = 0u;
            TetrahedronElement<T1>.LookupEdgeOpposite(TetrahedronElement<T1>.local_node_ID(first, column, elements), TetrahedronElement<T1>.local_node_ID(second, column, elements), ref c, ref d);
            ring.push_back(elements.getAt(c, element));
            ring.push_back(elements.getAt(d, element));
        }
    }
    /// <summary>
    /// Pairs each node of first with the nearest other node of second that lies within
    /// tolerance, over the dimension.size() leading coordinates of points: both ids are appended
    /// to result, the node of first then its match. Returns the number of pairs. The scan is
    /// direct; grid and counter are not needed for it.
    /// </summary>
    public static int PairNearestNodes<T, V>(dense2D<T> points, dense1D<V> first, dense1D<V> second, dense1D<V> result, double tolerance, GridIndex<T> grid, UnsignedCounter counter, vector_fixed<T> dimension) where T : new() where V : new()
    {
        int pairs = 0;
        uint dim = dimension.size();
        for (uint i = 0u; i < first.GetRowCount(); i++)
        {
            uint node = Convert.ToUInt32(first.getAt(i));
            uint best = uint.MaxValue;
            double bestDistance = tolerance * tolerance;
            for (uint j = 0u; j < second.GetRowCount(); j++)
            {
                uint other = Convert.ToUInt32(second.getAt(j));
                if (other == node)
                {
                    continue;
                }
                double sum = 0.0;
                for (uint r = 0u; r < dim; r++)
                {
                    double d = Convert.ToDouble(points.getAt(r, other)) - Convert.ToDouble(points.getAt(r, node));
                    sum += d * d;
                }
                if (sum <= bestDistance)
                {
                    bestDistance = sum;
                    best = other;
                }
            }
            if (best != uint.MaxValue)
            {
                result.push_back(first.getAt(i));
                dynamic match = best;
                result.push_back(match);
                pairs++;
            }
        }
        return pairs;
    }
    /// <summary>
    /// Matches the sides stored in the side index: entries of one hash bucket whose side nodes
    /// are the same set are one side met from several elements. A side met twice is handed to
    /// matched.process(first, second), a side met once to unmatched.process(entry), both with the
    /// packed indices of the index. Returns false when a side is met more than maxShare times.
    /// </summary>
    public static bool MatchSides<T1>(MeshCellIndex<T1> index, object matched, object unmatched, uint maxShare) where T1 : new()
    {
        dynamic pairs = matched;
        dynamic singles = unmatched;
        dense1D<T1> slots = index.buckets.Slots;
        List<uint> entries = new List<uint>();
        List<uint[]> keys = new List<uint[]>();
        for (uint bucket = 0u; bucket < index.CountCells(); bucket++)
        {
            Tuple<CuckooTable<T1>.Cursor, CuckooTable<T1>.Cursor> range = index.GetBucketPair(bucket);
            entries.Clear();
            keys.Clear();
            for (CuckooTable<T1>.Cursor cursor = range.Item1; cursor.IsBefore(range.Item2); cursor.Advance())
            {
                uint entry = Convert.ToUInt32(slots.getAt(cursor.GetOffset()));
                vector_fixed<T1> key = new vector_fixed<T1>(3u);
                index.MatchesAt(entry, key);
                uint[] sorted = new uint[key.size()];
                for (uint k = 0u; k < sorted.Length; k++)
                {
                    sorted[k] = Convert.ToUInt32(key[k]);
                }
                Array.Sort(sorted);
                entries.Add(entry);
                keys.Add(sorted);
            }
            bool[] done = new bool[entries.Count];
            for (int a = 0; a < entries.Count; a++)
            {
                if (done[a])
                {
                    continue;
                }
                List<uint> group = new List<uint> { entries[a] };
                for (int b = a + 1; b < entries.Count; b++)
                {
                    if (!done[b] && ((IStructuralEquatable)keys[a]).Equals(keys[b], StructuralComparisons.StructuralEqualityComparer))
                    {
                        done[b] = true;
                        group.Add(entries[b]);
                    }
                }
                if (group.Count > maxShare)
                {
                    return false;
                }
                if (group.Count == 1)
                {
                    singles.process(group[0]);
                }
                else
                {
                    pairs.process(group[0], group[1]);
                }
            }
        }
        return true;
    }
}
