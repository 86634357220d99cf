/*
 * Edits point matrices in which each column is one point and its rows are coordinates. Index
 * matrices guide the edits: each of their columns lists vertex indices, and UInt32.MaxValue marks
 * an empty slot. Several wrappers first collapse an index matrix into its distinct vertex indices
 * through AppendUniqueSegments, then run a per-index kernel that translates, rotates or scales the
 * chosen points in place. Other kernels give a submesh its own copies of its vertices, merge
 * points within a tolerance and rewrite the mesh to the survivors, pair nearest nodes between two
 * index sets, compact away unreferenced points, and drop mesh columns that repeat a vertex.
 * Results come back as counts or as negative error codes, with -199 for a failed resize, copy or
 * size check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class DenseMatrixKernels
{
    /// <summary>
    /// Collects each vertex index of mesh once, in first-seen order, and hands that list to
    /// CountSelectedRows, so a vertex shared by several mesh columns is offset only once.
    /// </summary>
    public static int SelectFromMatrix<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.vector_fixed<T> offset, devDept.Meshing.dense2D<V> mesh)
        where T : new() where V : new()
    {
        devDept.Meshing.dense1D<V> tris = new devDept.Meshing.dense1D<V>();
        devDept.Meshing.dense1D<V> verts = new devDept.Meshing.dense1D<V>();

        AppendUniqueFromMatrix<V>(tris, mesh, verts);

        return CountSelectedRows<T, V>(points, offset, tris);
    }

    /// <summary>
    /// Applies offset to every point named in indices and returns how many were touched. A zero
    /// offset, no points or no indices return 0 before any point is read. Indices at or beyond the
    /// column count, including the UInt32.MaxValue empty marker, are skipped and not counted.
    /// </summary>
    public static int CountSelectedRows<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.vector_fixed<T> offset, devDept.Meshing.dense1D<V> indices)
        where T : new() where V : new()
    {
        uint itr, s;
        int num;
        dynamic v;

        s = points.cols();
        num = 0;

        if (points.empty())
        {
            return 0;
        }

        dynamic zero = 0d;
        if (VectorMath2.AllEqual(offset, zero))
        {
            return 0;
        }

        if (indices.empty())
        {
            return 0;
        }

        // Points with fewer than three rows are resized to three, filled with zero, before any
        // column is addressed. The resize comes after the early exits, so a call that does no work
        // leaves the matrix as it was.
        if (points.rows() < 3)
        {
            dynamic fill = 0;
            points.resize(3, points.cols(), fill);
        }

        uint ld = points.ld();
        uint begin = points.begin();

        // Point v starts at element begin + v * ld; with begin 0 and ld 3, index 4 starts at
        // element 12.
        for (itr = indices.begin(); itr != indices.end(); itr++)
        {
            v = indices.getAt(itr);

            // Skip invalid indices
            if (v >= s)
            {
                continue;
            }

            // Get start of the point's column
            uint sz = begin + Convert.ToUInt32(v * ld);
            VectorMath.StoreSumsToDense<T>(0, offset, sz, points);

            num++;
        }

        return num;
    }

    /// <summary>
    /// Rotates each indexed point about center and returns the number of points rotated. The
    /// rotation vector is turned into a Rodrigues exponential matrix once, before the loop. A zero
    /// rotation or no points returns 0, and invalid indices are skipped as in CountSelectedRows. An
    /// empty index list has no early exit here; the loop simply runs zero times.
    /// </summary>
    public static int ProcessVectorRows<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.vector_fixed<T> center, devDept.Meshing.vector_fixed<T> rotation, devDept.Meshing.dense1D<V> indices)
        where T : new() where V : new()
    {
        RodriguesRotation<T> lvt = new RodriguesRotation<T>(rotation);

        uint ind, s;
        int num;
        dynamic tv;
        devDept.Meshing.vector_fixed<T> v = new devDept.Meshing.vector_fixed<T>(3);
        devDept.Meshing.vector_fixed<T> tmp = new devDept.Meshing.vector_fixed<T>(3);

        s = points.cols();
        num = 0;

        if (points.empty())
        {
            return 0;
        }

        dynamic zero = 0d;
        if (VectorMath2.AllEqual(rotation, zero))
        {
            return 0;
        }

        if (points.rows() < 3)
        {
            dynamic fill = 0;
            points.resize(3, points.cols(), fill);
        }

        uint ld = points.ld();
        uint tri = points.begin();

        for (ind = indices.begin(); ind != indices.end(); ind++)
        {
            tv = indices.getAt(ind);

            // Skip invalid indices
            if (tv >= s)
            {
                continue;
            }

            // Get start of the point's column
            uint gAtTri = tri + Convert.ToUInt32(tv * ld);

            // Rotate the point about the center
            VectorMath.SubtractVectorFromDense<T>(gAtTri, points, 0, center, 0, v);
            // tmp is zeroed before every point so nothing left from the previous point reaches the
            // solve that writes into it.
            VectorMath2.FillVector<double, T>(0d, tmp);
            MatrixAlgorithms.DispatchFixedSolve<T>(lvt.ExponentialMatrix, v, tmp, 1);
            VectorMath.CopyAllElements<T>(center, tmp);
            VectorMath.CopyVector3ToDense<T>(0, tmp, gAtTri, points);

            num++;
        }

        return num;
    }

    /// <summary>
    /// Same reduction as SelectFromMatrix: each distinct vertex of mesh is rotated once, however
    /// many columns share it.
    /// </summary>
    public static int ProcessVectorRowsUnique<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.vector_fixed<T> center, devDept.Meshing.vector_fixed<T> rotation, devDept.Meshing.dense2D<V> mesh)
        where T : new() where V : new()
    {
        // Reduce the mesh to an index vector
        devDept.Meshing.dense1D<V> tris = new devDept.Meshing.dense1D<V>();
        devDept.Meshing.dense2D<V> verts = new devDept.Meshing.dense2D<V>();

        AppendUniqueFromMatrix<V>(tris, mesh, verts);

        return ProcessVectorRows<T, V>(points, center, rotation, tris);
    }

    /// <summary>
    /// Moves each indexed point away from or toward center by factor, using the same padding and
    /// early exits as the other per-index kernels. It returns 0 whether or not any point moved, so
    /// callers get no count from it.
    /// </summary>
    public static int ScaleRows<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.vector_fixed<T> center, double factor, devDept.Meshing.dense1D<V> indices)
        where T : new() where V : new()
    {
        uint ind, col;
        uint ld = 0;
        col = 0;
        uint begin = 0;

        // Create a temporary vector so it doesn't need to be re-created every iteration
        devDept.Meshing.vector_fixed<T> tPt = new devDept.Meshing.vector_fixed<T>(3);

        if (points.empty())
        {
            return 0;
        }

        // A factor of exactly 1 leaves every point where it is, so the method returns before
        // padding or touching the matrix.
        if (factor == 1)
        {
            return 0;
        }

        if (indices.empty())
        {
            return 0;
        }

        if (points.rows() < 3)
        {
            dynamic fill = 0.0;
            points.resize(3, points.cols(), fill);
        }

        ld = points.ld();
        begin = points.begin();

        for (ind = indices.begin(); ind != indices.end(); ind++)
        {
            dynamic v = indices.getAt(ind);

            // Get start of the point's column
            col = begin + v * ld;
            // With center (1,1,0), a point at (3,5,0) and factor 2: tPt becomes (2,4,0), and
            // adding 1 * tPt gives (5,9,0). That equals center + 2 * (point - center).
            VectorMath.SubtractVectorFromDense<T>(col, points, 0, center, 0, tPt);
            VectorMath.AddScaledVector<T>(factor - 1, 0, tPt, col, points); // New = cur + (factor - 1) * (cur - center)
        }

        return 0;
    }

    /// <summary>
    /// Scales each distinct vertex of mesh once, however many columns reference it.
    /// </summary>
    public static int ScaleRowsUnique<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.vector_fixed<T> center, double factor, devDept.Meshing.dense2D<V> mesh)
        where T : new() where V : new()
    {
        // Reduce the mesh to an index vector
        devDept.Meshing.dense1D<V> tris = new devDept.Meshing.dense1D<V>();
        devDept.Meshing.dense2D<V> verts = new devDept.Meshing.dense2D<V>();

        AppendUniqueFromMatrix<V>(tris, mesh, verts);

        return ScaleRows<T, V>(points, center, factor, tris);
    }

    /// <summary>
    /// Gives the submesh rm its own copies of the vertices it uses. Each distinct vertex of rm is
    /// appended as a new column of points, tris receives a copy of rm, and every index in tris is
    /// redirected to the appended copy. For example, with 10 points and rm using vertices 4 then 7,
    /// columns 10 and 11 are appended and ki maps 4 to 10 and 7 to 11. Returns 0, or -199 when
    /// appending, copying or resizing fails.
    /// </summary>
    public static int BuildIndexedColumns<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.dense2D<V> tris, devDept.Meshing.dense2D<V> rm)
        where T : new() where V : new()
    {
        uint num, tmp, i1, nv;
        devDept.Meshing.dense1D<V> mm, ki;
        nv = points.cols();
        mm = new devDept.Meshing.dense1D<V>();
        ki = new devDept.Meshing.dense1D<V>();
        int retval;
        devDept.Meshing.dense2D<V> tMesh;

        tMesh = new devDept.Meshing.dense2D<V>();
        retval = AppendUniqueFromMatrix<V>(mm, rm, tMesh);
        if (retval < 0)
        {
            return retval;
        }

        // Append the used vertices as new columns
        if (MatrixKernels.push_back<T, V>(points, mm, points) == false)
        {
            return -199;
        }

        // Copy the triangles to return mesh. These will be modified.
        if (tris.copy(rm) == false)
        {
            return -199;
        }

        // nv was read before the append, so ki covers only the original points and the new column
        // numbers start at nv.
        if (ki.resize(Convert.ToUInt32(nv)) == false)
        {
            return -199;
        }

        tmp = mm.GetRowCount();
        i1 = mm.begin();
        uint v = ki.begin();

        // The num-th entry of mm is paired with column nv + num, so the mapping relies on the
        // appended columns following mm's order.
        for (num = 0; num < tmp; num++)
        {
            // Map each used vertex to its appended copy
            dynamic old = mm.getAt(i1);
            dynamic at = v + old;
            dynamic next = nv + num;
            V value = Convert.ToUInt32(next);
            ki.insert(at, value);
            i1++;
        }

        // Point the mesh to the appended vertices
        DynamicAlgorithms.ScatterInto<V, V>(tris, ki);

        return 0;
    }

    /// <summary>
    /// Merges nearby points referenced by tris and rewrites tris itself. rm receives the
    /// merged-away indices, mm is the tolerance and ki the strategy.
    /// </summary>
    public static int ApplyRange<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.dense2D<V> tris, devDept.Meshing.dense1D<V> rm, double mm, uint ki)
        where T : new() where V : new()
    {
        return SelectByDimension<T, V>(points, tris, tris, rm, mm, ki);
    }

    /// <summary>
    /// Merges nearby points of tris in place and discards the list of merged-away indices.
    /// </summary>
    public static int ApplyRangeUnique<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.dense2D<V> tris, double mm, uint ki)
        where T : new() where V : new()
    {
        devDept.Meshing.dense1D<V> lv = new devDept.Meshing.dense1D<V>();
        return ApplyRange<T, V>(points, tris, lv, mm, ki);
    }

    /// <summary>
    /// Checks the arguments before merging. selected is emptied first, so on every exit it holds
    /// nothing but this call's result. No points gives 0, a row count other than 2 or 3 gives -1, a
    /// negative tolerance gives -5 and a strategy above 2 gives -6. Otherwise the merge runs with a
    /// scratch vector sized to the dimension.
    /// </summary>
    public static int SelectByDimension<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.dense2D<V> inputMesh, devDept.Meshing.dense2D<V> outputMesh, devDept.Meshing.dense1D<V> selected, double tolerance, uint strategy)
        where T : new() where V : new()
    {
        uint s = points.cols();          // Number of vertices in the input mesh
        uint v = points.rows();
        selected.clear();

        if (s == 0)
            return 0;

        if (v != 2 && v != 3)
            return -1;      // Points must be 2 or 3 dimensional

        if (tolerance < 0)
            return -5;

        if (strategy > 2)
            return -6;

        if (v == 2)
        {
            devDept.Meshing.vector_fixed<T> tv = new devDept.Meshing.vector_fixed<T>(2);

            return MergePoints<T, V>(points, inputMesh, outputMesh, selected, tolerance, strategy, tv);
        }
        else
        {
            devDept.Meshing.vector_fixed<T> tv = new devDept.Meshing.vector_fixed<T>(3);

            return MergePoints<T, V>(points, inputMesh, outputMesh, selected, tolerance, strategy, tv);
        }
    }

    /// <summary>
    /// Merges the points referenced by inputMesh that lie within tolerance of one another: each
    /// group keeps its lowest index, every entry of outputMesh naming another member of the group
    /// is rewritten to it, and selected receives the merged-away indices. tv only gives the
    /// dimension; strategy is range-checked by the caller and does not change the result. Returns
    /// the number of merged-away points, or -2 / -3 when inputMesh / outputMesh fails the column
    /// check.
    /// </summary>
    private static int MergePoints<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.dense2D<V> inputMesh, devDept.Meshing.dense2D<V> outputMesh, devDept.Meshing.dense1D<V> selected, double tolerance, uint strategy, devDept.Meshing.vector_fixed<T> tv)
        where T : new() where V : new()
    {
        uint s = points.cols();
        uint dim = tv.size();
        // Reads a coordinate as double, whatever T is, so all distance arithmetic is done in
        // double.
        double Coord(uint point, uint row) => (double)(dynamic)points.functorMethod(row, point);

        if (!MeshArrayHelpers.CheckColumnsValid<V>(inputMesh, s))
        {
            return -2;
        }
        if (!MeshArrayHelpers.CheckColumnsValid<V>(outputMesh, s))
        {
            return -3;
        }

        devDept.Meshing.dense1D<V> verts = new devDept.Meshing.dense1D<V>();
        // Only vertices that inputMesh references take part; points no column uses are never
        // merged.
        AppendUniqueFromMatrix<V>(verts, inputMesh, verts);
        List<uint> order = new List<uint>();
        for (uint idx = verts.begin(); idx != verts.end(); idx++)
        {
            dynamic v = verts.getAt(idx);
            order.Add((uint)v);
        }
        // Sorted on the first coordinate, a sweep only compares points whose first coordinates
        // differ by at most tolerance.
        order.Sort((a, b) => Coord(a, 0).CompareTo(Coord(b, 0)) != 0 ? Coord(a, 0).CompareTo(Coord(b, 0)) : a.CompareTo(b));

        Dictionary<uint, uint> target = new Dictionary<uint, uint>();
        List<uint> group = new List<uint>();
        // Groups are formed greedily. The first unassigned point in sort order collects every
        // later unassigned point within tolerance of it, not within tolerance of each other. With
        // tolerance 1 and points on the first axis at 0, 0.8 and 1.6, the first two form a group.
        // The point at 1.6 stays alone, although it is within 1 of 0.8.
        for (int first = 0; first < order.Count; first++)
        {
            uint p = order[first];
            if (target.ContainsKey(p))
            {
                continue;
            }
            group.Clear();
            group.Add(p);
            // The sweep stops at the first point whose first coordinate exceeds p's by more than
            // tolerance; the sort guarantees every later point is farther still.
            for (int next = first + 1; next < order.Count && Coord(order[next], 0) - Coord(p, 0) <= tolerance; next++)
            {
                uint q = order[next];
                double d2 = 0.0;
                for (uint row = 0; row < dim; row++)
                {
                    double e = Coord(q, row) - Coord(p, row);
                    d2 += e * e;
                }
                // Comparing squared distances avoids a square root. A point already assigned to an
                // earlier group is never moved into another.
                if (!target.ContainsKey(q) && d2 <= tolerance * tolerance)
                {
                    group.Add(q);
                }
            }
            if (group.Count > 1)
            {
                // The survivor is the smallest index in the group, not necessarily p, so the mesh
                // collapses onto the lowest-numbered vertex.
                uint keep = group.Min();
                foreach (uint q in group)
                {
                    target[q] = keep;
                }
            }
        }

        int merged = 0;
        // target also maps each survivor to itself; those entries are skipped so selected and the
        // count hold only merged-away points.
        foreach (KeyValuePair<uint, uint> pair in target)
        {
            if (pair.Key != pair.Value)
            {
                dynamic id = pair.Key;
                selected.push_back(id);
                merged++;
            }
        }
        for (uint col = 0; col < outputMesh.cols(); col++)
        {
            for (uint row = 0; row < outputMesh.rows(); row++)
            {
                dynamic entry = outputMesh.functorMethod(row, col);
                uint keep = 0;
                // Empty slots are left as they are, and so are entries naming points outside any
                // group.
                if (entry != UInt32.MaxValue && target.TryGetValue((uint)entry, out keep))
                {
                    dynamic value = keep;
                    outputMesh.insertAt(row, col, value);
                }
            }
        }

        return merged;
    }

    /// <summary>
    /// Deduplicates both index lists and passes them to PairNearestNodes, together with a grid
    /// index built over points in the dimension given by dimension's size. PairNearestNodes writes
    /// result and supplies the return value. If either list is empty, the method returns 0 without
    /// touching result.
    /// </summary>
    public static int ComputeSegments<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.dense1D<V> first, devDept.Meshing.dense1D<V> second, devDept.Meshing.dense1D<V> result, double tolerance, devDept.Meshing.vector_fixed<T> dimension)
        where T : new() where V : new()
    {
        devDept.Meshing.dense1D<V> s, v;
        uint x;
        x = dimension.size();
        GridIndex<T> qa = new GridIndex<T>(points, x);
        UnsignedCounter ec = new UnsignedCounter(1);
        s = new devDept.Meshing.dense1D<V>();
        v = new devDept.Meshing.dense1D<V>();

        if (first.empty() || second.empty())
        {
            return 0;
        }

        AppendUnique<V>(s, first, s);

        // When both arguments are the same object, the already deduplicated list is copied instead
        // of being deduplicated again.
        if ((object)second == (object)first)
        {
            v.CopyFrom(s);
        }
        else
        {
            AppendUnique<V>(v, second, v);
        }

        return NearestNodeFinder.PairNearestNodes<T, V>(points, s, v, result, tolerance, qa, ec, dimension);
    }

    /// <summary>
    /// Appends each distinct value of source to target, keeping first-seen order. Duplicates are
    /// checked only within source: values already in target are not in the set, so they can be
    /// appended again. Always returns 0.
    /// </summary>
    public static int AppendUnique<V>(devDept.Meshing.dense1D<V> target, devDept.Meshing.dense1D<V> source, devDept.Meshing.dense1D<V> scratch)
        where V : new()
    {
        System.Collections.Generic.HashSet<V> hash = new System.Collections.Generic.HashSet<V>();

        if (source.empty())
        {
            return 0;
        }

        // reserve a worst-case number so there isn't a lot of reallocation
        target.reserve(Convert.ToUInt32(target.GetRowCount() + source.GetRowCount()), 1);
        dynamic None = UInt32.MaxValue;

        // Seeding the set with the UInt32.MaxValue empty marker keeps empty slots out of the
        // result.
        hash.Add(None);
        for (uint idx = source.begin(); idx != source.end(); idx++)
        {
            V val = source.getAt(idx);

            if (hash.Add(val))
            {
                target.push_back(val);
            }
        }

        return 0;
    }

    public static int AppendUniqueFromMatrix<V>(devDept.Meshing.dense1D<V> verts, devDept.Meshing.dense2D<V> mesh, devDept.Meshing.dense1D<V> scratch)
        where V : new()
    {
        return AppendUniqueSegments<V>(verts, mesh, mesh, scratch);
    }

    /// <summary>
    /// Appends every distinct index in inputMesh to verts, walking column by column and row by row,
    /// so verts lists vertices in first-appearance order. Values already in verts are not checked,
    /// and the result is always 0.
    /// </summary>
    public static int AppendUniqueSegments<V>(devDept.Meshing.dense1D<V> verts, devDept.Meshing.dense2D<V> inputMesh, devDept.Meshing.dense2D<V> outputMesh, devDept.Meshing.dense1D<V> options)
        where V : new()
    {
        devDept.Meshing.dense2D<V>.segment_type order = new devDept.Meshing.dense2D<V>.segment_type();

        uint nr, d;

        System.Collections.Generic.HashSet<object> hash = new System.Collections.Generic.HashSet<object>();

        // The empty marker is seeded into the set so padding entries never appear in verts.
        object None = UInt32.MaxValue;
        hash.Add(None);

        nr = inputMesh.rows();

        for (order = inputMesh.seg_begin(); order.lessThan(inputMesh.seg_end()); order.plusPlus())
        {
            for (d = 0; d < nr; d++)
            {
                // Add returns false if the value already exists - thus we always get unique vals
                if (hash.Add((object)order[d]))
                {
                    verts.push_back(order[d]);
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Removes points that no column of mesh references, from column start onward, shifting later
    /// used points down to close the gaps and rewriting mesh through map. Returns the number of
    /// points removed, -2 when mesh fails the column check, and -199 when map or the flag list ends
    /// up the wrong size. No points, or start at or beyond the point count, return 0.
    /// </summary>
    public static int FilterColumns<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.dense2D<V> mesh, devDept.Meshing.dense2D<V> outputMesh, devDept.Meshing.dense1D<V> map, uint start)
        where T : new() where V : new()
    {
        uint s = points.cols();                              // Total number of cols == total number of points
        uint add = points.rows(), d = points.ld();           // Size of a single point and ld
        uint ld, v, ibit, tri, x, y;                         // Some temporaries
        List<bool> ivalid = new List<bool>();                // Flags for usage
        devDept.Meshing.dense2D<V> input = new devDept.Meshing.dense2D<V>();
        dynamic None = UInt32.MaxValue;
        int idx;

        map.clear();

        input = mesh;

        // Validity check for input mesh
        if (!MeshArrayHelpers.CheckColumnsValid<V>(input, s))
        {
            return -2;
        }

        // If there are no points
        if (points.empty())
        {
            return 0;
        }

        if (start >= s)
        {
            return 0;
        }

        // map is given exactly one slot per point.
        map.reinit(s, None);

        for (idx = ivalid.Count; idx < s; idx++)
        {
            ivalid.Add(false);
        }

        // Validity check
        if (map.GetRowCount() != s || ivalid.Count != s)
        {
            return -199;
        }

        // Set a flag for usage of a vertex
        input = mesh;
        uint rows = input.cols();
        uint cols = input.rows();
        ld = input.ld();
        uint inp = input.begin();

        // The outer loop walks the columns of mesh (its count is held in the variable named rows)
        // and the inner loop walks the entries of each column, advancing by ld between columns.
        // Every non-empty entry flags that point as used.
        for (ibit = 0; ibit < rows; ibit++)
        {
            for (v = 0; v < cols; v++)
            {
                if (input.getAt(inp + v) != None)
                {
                    dynamic value = input.getAt(inp + v);
                    idx = (int)value;
                    ivalid[idx] = true;                         // This vertex is used in the mesh
                }
            }

            inp = inp + ld;
        }

        // map is refilled over its whole range before compaction; the loop below rewrites only the
        // entries of points that move or are removed.
        DenseAlgorithms.FillIndexed<V>(map, 0, map.end());

        start = Math.Min(start, s);                    // Start removing unused at ...
        y = x = start;
        uint q = tri = points.data_col(start);         // q is the source column, tri the destination
        ld = start;

        // x is the source point and y the next free destination, with q and tri as their column
        // offsets; ld is reused as a counter that stays equal to x. Points below start stay in
        // place. With s = 5, start = 0 and points 0, 2 and 4 used: 0 stays, 1 becomes None, 2
        // moves to 1, 3 becomes None and 4 moves to 2. y ends at 3, and 2 is returned.
        while (x < s)
        {
            if (ivalid[(int)(ld++)])
            {
                // If there is a gap, then fill it in
                if (x > y)
                {
                    // A used point is copied only once a removed point precedes it; until then it
                    // is already in place.
                    VectorMath.CopyDense2DRange<T>(q, points, tri, points, add);

                    dynamic target = y;
                    map.insert(x, target);
                }

                y++;
                tri += d;
            }
            else
            {
                // The vertex at position x is removed, so point it to None
                map.insert(x, None);
            }

            x++;
            q += d;
        }

        // Resize the output
        points.resize(add, y);

        // The mesh is rewritten through map only when a point was actually removed; otherwise
        // every index is already correct.
        if (y < s)
        {
            input = mesh;
            MeshArrayHelpers.CopyMatrixToVector<V>(input, map);
        }

        return (int)(s - y);                            // Returns the no. of unused vertices
    }

    /// <summary>
    /// Compacts points, rewrites mesh and leaves the index remapping in map for the caller.
    /// </summary>
    public static int FilterColumnsUnique<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.dense2D<V> mesh, devDept.Meshing.dense1D<V> map, uint start)
        where T : new() where V : new()
    {
        return FilterColumns<T, V>(points, mesh, mesh, map, start);
    }

    /// <summary>
    /// Compacts points and rewrites mesh, discarding the remapping.
    /// </summary>
    public static int FilterColumnsDefault<T, V>(devDept.Meshing.dense2D<T> points, devDept.Meshing.dense2D<V> mesh, uint start)
        where T : new() where V : new()
    {
        devDept.Meshing.dense1D<V> m = new devDept.Meshing.dense1D<V>();

        return FilterColumns<T, V>(points, mesh, mesh, m, start);
    }

    /// <summary>
    /// Removes columns of mesh that repeat a vertex index and returns how many were removed, or
    /// -199 when map cannot be sized. Surviving columns are shifted down in order and the matrix is
    /// shrunk. For each original column, map holds the empty marker if the column was dropped, or
    /// else the running count of kept columns including it.
    /// </summary>
    public static int FilterRowsByFlag<V>(devDept.Meshing.dense2D<V> mesh, devDept.Meshing.dense1D<V> map, bool keepFlagged) where V : new()
    {
        uint s = mesh.cols();
        devDept.Meshing.dense1D<V> e = new devDept.Meshing.dense1D<V>(mesh.rows());
        uint b, d, dp, dup;
        b = e.begin();
        d = e.end();

        uint tri;

        tri = 0;
        dp = 0;
        dup = 0;

        dynamic None = UInt32.MaxValue;
        bool valid;

        map.clear();

        // Validity check 
        if (!map.resize(s, None))
        {
            return -199;
        }

        devDept.Meshing.dense2D<V>.segment_type seg = mesh.seg_begin();

        while (tri < s)
        {
            VectorMath.CopySegmentToDense1D<V, V>(seg, e);              // Copy the indices
            // Sorting brings equal indices next to each other, so one adjacent scan finds any
            // repeat in the column.
            DenseAlgorithms.SortRange<V>(b, d, e);
            dup = DenseAlgorithms.FindAdjacentEqual<V>(b, d, e);

            valid = true;
            // A column with no repeat is kept. A repeated real vertex always drops it, while a
            // repeated empty marker keeps it only when keepFlagged is false. For example, (3,5,3)
            // sorts to (3,3,5) and is dropped.
            if (dup < d)
            {
                dynamic isNone = e.getAt(dup) == None;
                valid = isNone && !keepFlagged;
            }

            // Add index to output
            if (valid == true)
            {
                // Kept columns are copied down only after an earlier column was dropped, and dp
                // never passes tri, so no column is overwritten before it is read.
                if (dp != tri)
                {
                    VectorMath.CopyDense2DRange<V>(mesh.data_col(tri), mesh, mesh.data_col(dp), mesh, mesh.rows());
                }
                dp++;
                dynamic row = dp;
                map.insert(tri, row);
            }

            tri++;
            seg.plusPlus();
        }

        // Shrinks the matrix to the kept columns; s - dp is then the number removed.
        mesh.resize(mesh.rows(), dp);                        // Shrinks mesh

        return (int)(s - dp);
    }
}
