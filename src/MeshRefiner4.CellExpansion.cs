/*
 * Expands cavities around mesh edges and gathers edges around a face region or a triangle.
 * TryExpandCell and TryExpandCellFrom take one edge and gather its surrounding shell of elements
 * into the instance buffers Inserted and regionBuffer. They then ask pending for a cell, excluding
 * each one already tried, until no edge in NextGrid fails the test and Mesh.ReplaceElements
 * accepts the cavity. ExpandAll and ExpandAllFrom run them over a list and compact it in place to
 * the edges still left. BuildNeighbors and CollectBoundary reuse seenNodes and Inserted, so each
 * call overwrites what earlier calls left in those buffers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// Lazily bound dynamic call sites, filled by ProbeMesh on first use and then reused; being
    /// static, each closed generic type shares one pair across all instances.
    /// </summary>
    private static CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> frontProbeSite;
    private static CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> backProbeSite;

    /// <summary>
    /// Returns 1 when the shell is empty or the cavity was replaced, 0 when pending runs out of
    /// cells, and -1 when the shell is frozen, open or fails MatchesFrom before any attempt.
    /// </summary>
    private int TryExpandCell(Edge<T1> a, DynamicPredicates<T1> i, double j)
    {
        uint first = (dynamic)a.GetNode(0u);
        uint second = (dynamic)a.GetNode(1u);

        uint cell = 0u;
        var edge = new Edge<T1>();
        var inserted = Inserted;
        var labels = LabelBuffer;
        var region = regionBuffer;
        var excluded = new BitArray(32);
        bool done = false;
        bool closed = false;

        Mesh.GetShellPair(a, inserted, region, ref closed, uint.MaxValue);

        if (inserted.empty()) return 1;
        if (ContainsFrozen(inserted) || !closed) return -1;
        if (!Mesh.MatchesFrom(inserted.begin(), inserted.end(), inserted)) return -1;

        do
        {
            // Reset on every pass because it goes by ref and RefineWithExclusions may change it.
            double tolerance = 1e-12;
            pending.RefineWithExclusions<T0>(first, second, region, cache, bounds, excluded, Mesh.AddedElements, ref cell, Bounds, NextGrid, Weights, ref tolerance);
            // uint.MaxValue means no cell is left; leaving here with done still false makes the
            // method return 0.
            if (cell == uint.MaxValue) break;

            // Marks the cell as tried, so the next pass asks for a different one.
            excluded.Set((int)cell, true);
            done = true;

            // When the predicate is not closed, clearing NextGrid skips the edge test entirely,
            // and the cavity only has to pass ReplaceElements.
            if (!i.IsClosed()) NextGrid.clear();

            // Each column holds an edge's two nodes in consecutive entries; the loop stops at the
            // first edge that TryRefine reports, which forces another pass with a new cell.
            for (uint p = 0u; done && p < NextGrid.cols(); p++)
            {
                uint column = NextGrid.data_col(p);
                edge = new Edge<T1>((uint)(dynamic)NextGrid[column], (uint)(dynamic)NextGrid[column + 1u]);
                done = !i.TryRefine<T0>(Criterion, edge, j, false);
            }

            // Even with no crossing edge, the cavity must still pass ReplaceElements before the loop may end.
            if (done) done = Mesh.ReplaceElements(inserted, Bounds, Weights, labels);
        } while (!done);

        return done ? 1 : 0;
    }

    /// <summary>
    /// Same flow as TryExpandCell, but the edge i decides: IsDegenerate gates the NextGrid test and
    /// TestContainment replaces TryRefine.
    /// </summary>
    private int TryExpandCellFrom(Edge<T1> a, Edge<T1> i, double j)
    {
        uint first = (dynamic)a.GetNode(0u);
        uint second = (dynamic)a.GetNode(1u);

        uint cell = 0u;
        var edge = new Edge<T1>();
        var inserted = Inserted;
        var labels = LabelBuffer;
        var region = regionBuffer;
        var excluded = new BitArray(32);
        bool done = false;
        bool closed = false;

        Mesh.GetShellPair(a, inserted, region, ref closed, uint.MaxValue);

        if (inserted.empty()) return 1;
        if (ContainsFrozen(inserted) || !closed) return -1;
        if (!Mesh.MatchesFrom(inserted.begin(), inserted.end(), inserted)) return -1;

        do
        {
            double tolerance = 1e-12;
            pending.RefineWithExclusions<T0>(first, second, region, cache, bounds, excluded, Mesh.AddedElements, ref cell, Bounds, NextGrid, Weights, ref tolerance);
            if (cell == uint.MaxValue) break;

            excluded.Set((int)cell, true);
            done = true;

            if (!i.IsDegenerate()) NextGrid.clear();

            for (uint p = 0u; done && p < NextGrid.cols(); p++)
            {
                uint column = NextGrid.data_col(p);
                edge = new Edge<T1>((uint)(dynamic)NextGrid[column], (uint)(dynamic)NextGrid[column + 1u]);
                done = !i.TestContainment<T0>(Criterion, edge, j, false);
            }

            if (done) done = Mesh.ReplaceElements(inserted, Bounds, Weights, labels);
        } while (!done);

        return done ? 1 : 0;
    }

    /// <summary>
    /// The edges that expand are removed from the list. The result holds how many were removed and
    /// whether no call returned -1.
    /// </summary>
    private Tuple<uint, bool> ExpandAll(List<Edge<T1>> edges, DynamicPredicates<T1> predicates, double tolerance, bool repeat)
    {
        uint initialCount = (uint)edges.Count;
        var result = new Tuple<uint, bool>(0u, true);
        uint read, write;

        do
        {
            read = write = 0u;

            // read and write compact the list in place. An edge is kept at the write slot unless
            // its status is 1. A status of -1 stops further calls, and the rest are copied
            // unchanged. For example, with statuses 1, 0, 1, -1 over five edges, the edges at
            // indexes 1, 3 and 4 remain, and the result is (2, false).
            for (; result.Item2 && read != edges.Count; read++)
            {
                int status = TryExpandCell(edges[(int)read], predicates, tolerance);
                result = new Tuple<uint, bool>(0u, status >= 0);
                if (status != 1) { edges[(int)write] = edges[(int)read]; write++; }
            }
            for (; read != edges.Count; read++) { edges[(int)write] = edges[(int)read]; write++; }

            // Trims the tail left behind by the compaction.
            for (int z = edges.Count - 1; z >= write; z--) { edges.RemoveAt(z); }
        }
        while (repeat && result.Item2 && write < read);

        result = new Tuple<uint, bool>((uint)((long)initialCount - edges.Count), result.Item2);

        return new Tuple<uint, bool>(result.Item1, result.Item2);
    }

    /// <summary>
    /// Same compaction as ExpandAll, driven by TryExpandCellFrom against a single source edge.
    /// </summary>
    public Tuple<uint, bool> ExpandAllFrom(List<Edge<T1>> edges, Edge<T1> source, double tolerance, bool repeat)
    {
        uint initialCount = (uint)edges.Count;
        var result = new Tuple<uint, bool>(0u, true);
        uint read, write;

        do
        {
            read = write = 0u;

            for (; result.Item2 && read != edges.Count; read++)
            {
                int status = TryExpandCellFrom(edges[(int)read], source, tolerance);
                result = new Tuple<uint, bool>(0u, status >= 0);
                if (status != 1) { edges[(int)write] = edges[(int)read]; write++; }
            }
            for (; read != edges.Count; read++) { edges[(int)write] = edges[(int)read]; write++; }

            for (int z = edges.Count - 1; z >= write; z--) { edges.RemoveAt(z); }
        }
        while (repeat && result.Item2 && write < read);

        result = new Tuple<uint, bool>((uint)((long)initialCount - edges.Count), result.Item2);

        return new Tuple<uint, bool>(result.Item1, result.Item2);
    }

    public int BuildNeighbors(Edge<T1> a, double i, List<Edge<T1>> j, dense1D<T1> m)
    {
        var seen = seenNodes;
        var triangle = new DynamicPredicates<T1>();
        // Each packed entry in m encodes element * stride + face; for example, with a stride of 4,
        // packed 11 decodes to element 2, face 3.
        uint stride = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Tetrahedron);

        dynamic front = a.FrontEntry();
        dynamic back = a.BackEntry();
        dynamic frontOpen = ProbeMesh(ref frontProbeSite, -100403033, front);
        // The back probe is evaluated only if the front probe's result is not false; both results
        // are discarded.
        _ = frontOpen && ProbeMesh(ref backProbeSite, -100403028, back);

        j.Clear();
        m.clear();

        // When FloodRegion returns 2, this method returns 2 at once, with j empty.
        if (FloodRegion(a, i, m, false) == 2) return 2;

        seen.Clear();

        for (uint p = 0u; p < m.GetRowCount(); p++)
        {
            uint packed = (dynamic)m.getAt(p);
            uint element = packed / stride;
            uint face = packed % stride;

            Mesh.GetRow(element).CopyPermutedNodesFromAlt(face, triangle);

            for (uint s = 0u; s < 3u; s++)
            {
                var side = new Edge<T1>();
                triangle.FillBoundary(s, side);
                // seen is updated before the containment test, so a side shared by two faces is
                // tested once, and a rejected side is never retried.
                if (seen.Add(side) && a.TestContainment<T0>(Criterion, side, i, false)) j.Add(side);
            }
        }

        return 1;
    }

    /// <summary>
    /// Returns 2, with j and the stack empty, if a shell around any side of the triangle reaches
    /// that side's own numbered node of the triangle; otherwise returns 1 with the accepted edges
    /// in j.
    /// </summary>
    private int CollectBoundary(DynamicPredicates<T1> a, double i, List<Edge<T1>> j)
    {
        var seen = seenNodes;
        var shell = Inserted;
        var scratch = new dense1D<T1>();
        var stack = pendingList;
        var edge = new Edge<T1>();
        bool closed = false;
        uint prev;

        j.Clear(); seen.Clear(); stack.Clear();

        for (uint v = 0u; v < 3u; v++)
        {
            edge = new Edge<T1>();
            a.FillBoundary(v, edge);
            shell.clear();
            Mesh.ApplyShellUpdate(edge, scratch, shell, ref closed, uint.MaxValue);

            // Starting from the last node closes the ring, so the pair (last, first) is pushed
            // too.
            prev = (dynamic)shell.back();

            for (uint x = shell.begin(); x != shell.end(); x++)
            {
                dynamic node = shell.getAt(x);
                stack.Add(new Edge<T1>(prev, node));
                prev = node;
                if (prev == a.GetNode(v)) { stack.Clear(); return 2; }
            }
        }

        // Depth-first walk: seen ensures each edge is tested once, which bounds the loop even
        // though accepted edges push three new edges per shell node.
        while (stack.Count > 0)
        {
            edge = stack[stack.Count - 1]; stack.RemoveAt(stack.Count - 1);

            // Edges that match a triangle node index below 3 are skipped without being marked
            // seen.
            if (a.GetNodeIndexOf(edge) >= 3u && seen.Add(edge) && a.TryRefine<T0>(Criterion, edge, i, false))
            {
                j.Add(edge);
                shell.clear();
                Mesh.ApplyShellUpdate(edge, scratch, shell, ref closed, uint.MaxValue);

                // Only a closed shell is expanded further; an open one keeps the edge in j but
                // pushes nothing.
                if (closed)
                {
                    prev = (dynamic)shell.back();

                    for (uint x = shell.begin(); x != shell.end(); x++)
                    {
                        dynamic front = edge.FrontEntry();
                        dynamic node = shell.getAt(x);
                        dynamic back = edge.BackEntry();

                        stack.Add(new Edge<T1>(front, node));
                        stack.Add(new Edge<T1>(node, back));
                        stack.Add(new Edge<T1>(prev, node));
                        prev = node;
                    }
                }
            }
        }

        return 1;
    }

    /// <summary>
    /// nameKey selects the member name through BinderNames.itd. Mesh is bound with its compile-time
    /// type and entry is bound dynamically. The ref parameter lets the first call store the site in
    /// the caller's static field.
    /// </summary>
    private object ProbeMesh(ref CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> site, int nameKey, object entry)
    {
        if (site == null)
        {
            site = CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(nameKey), null, typeof(MeshRefiner4<T0, T1>), new[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            }));
        }

        return site.Target(site, Mesh, entry);
    }
}
