/*
 * Reworks a mesh around the candidate nodes in phi, using the per-node values in speed, and
 * returns how many nodes it removed or inserted. It first drops candidates that are already in the
 * mesh or whose value is not below uint.MaxValue. Nearby nodes found through the connectivity
 * index are then tested and removed, pass after pass, until a pass removes nothing. The remaining
 * candidates are inserted in the order set by CandidateComparer while Mesh.level is held at zero,
 * and the level is restored at the end. The ref parameter inside ends as the sum of inserted
 * nodes' values minus removed nodes' values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

internal sealed partial class MeshRefiner4<T0, T1>
    where T0 : new()
    where T1 : new()
{
    /// <summary>
    /// Cache of call sites for member calls that take one argument, keyed by nameKey; it is shared
    /// across all calls and guarded by locking the dictionary itself.
    /// </summary>
    private static readonly Dictionary<int, CallSite<Action<CallSite, dense1D<T1>, object>>> namedMemberSites =
        new Dictionary<int, CallSite<Action<CallSite, dense1D<T1>, object>>>();

    private static readonly Dictionary<int, CallSite<Action<CallSite, dense1D<T1>, uint, object>>> namedIndexedMemberSites =
        new Dictionary<int, CallSite<Action<CallSite, dense1D<T1>, uint, object>>>();

    /// <summary>
    /// Looks up or creates the site under the lock and invokes it outside the lock. The target is
    /// bound by its compile-time type and the value by its runtime type, and any result is
    /// discarded.
    /// </summary>
    private static void InvokeNamedMember(dense1D<T1> target, int nameKey, object value)
    {
        CallSite<Action<CallSite, dense1D<T1>, object>> site;
        lock (namedMemberSites)
        {
            if (!namedMemberSites.TryGetValue(nameKey, out site))
            {
                site = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(
                    CSharpBinderFlags.ResultDiscarded, BinderNames.itd(nameKey), null, typeof(MeshRefiner4<T0, T1>),
                    new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
                namedMemberSites.Add(nameKey, site);
            }
        }
        site.Target(site, target, value);
    }

    /// <summary>
    /// Works like the other overload but also passes a uint position at its compile-time type; the
    /// compaction loops use it to write an entry at a given slot.
    /// </summary>
    private static void InvokeNamedMember(dense1D<T1> target, int nameKey, uint index, object value)
    {
        CallSite<Action<CallSite, dense1D<T1>, uint, object>> site;
        lock (namedIndexedMemberSites)
        {
            if (!namedIndexedMemberSites.TryGetValue(nameKey, out site))
            {
                site = CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(Binder.InvokeMember(
                    CSharpBinderFlags.ResultDiscarded, BinderNames.itd(nameKey), null, typeof(MeshRefiner4<T0, T1>),
                    new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
                namedIndexedMemberSites.Add(nameKey, site);
            }
        }
        site.Target(site, target, index, value);
    }

    public uint FillRegion(dense1D<T1> phi, dense1D<T1> speed, ref int inside)
    {
        // Saved so the level can be restored after insertion forces it to zero; the empty-list
        // return happens before any change, so nothing needs restoring there.
        uint saved = Mesh.level;
        MeshElementIndex<T0, T1> patch = Mesh.GetConnectivity();
        NodeValueSource<T1> values = new NodeValueSource<T1>(speed);
        dense1D<T1> heap = new dense1D<T1>();
        dense1D<T1> neigh = new dense1D<T1>();
        dense1D<T1> desired_neigh = new dense1D<T1>();
        List<Tuple<double, uint>> distancesCenterShellNode = new List<Tuple<double, uint>>();
        uint patched = 0;
        bool col = false;
        // Dynamic, so comparisons against T1 values from speed and against uint node indices bind
        // at runtime; uint.MaxValue stands for no node or no value.
        dynamic invalid = uint.MaxValue;
        inside = 0;
        uint trialindex, listindex, listindex2;
        // In-place compaction: trialindex reads, listindex2 writes, and resize cuts the tail.
        // Example: with phi [4,7,9] and 7 already in the mesh, the result is [4,9] and listindex2
        // ends at begin+2.
        trialindex = listindex2 = phi.begin();
        for (listindex = 0; listindex < phi.GetRowCount(); ++listindex)
        {
            uint par = (dynamic)phi.getAt(trialindex);
            trialindex++;
            if (speed.getAt(par) < invalid && !Mesh.is_in_mesh(par))
            {
                InvokeNamedMember(phi, -100401182, listindex2, par);
                listindex2++;
            }
        }
        phi.resize(listindex2 - phi.begin());
        if (phi.empty())
            return 0u;
        for (listindex = 0; listindex < phi.GetRowCount(); ++listindex)
        {
            uint par = (dynamic)phi.getAt(listindex);
            // Each candidate adds up to two nodes to heap: the closest node accepted by the
            // selector, and the plain closest node unless it equals that node or the candidate
            // itself.
            uint center = patch.FindClosestNodeWith(Mesh.coordinates(par), new Domain.NodeValueSelector(values, (object)par));
            if (center != invalid)
            {
                InvokeNamedMember(heap, -100401169, center);
            }
            uint shell_index = patch.FindClosestNode(Mesh.coordinates(par));
            if (shell_index != invalid && shell_index != center && shell_index != par)
            {
                InvokeNamedMember(heap, -100401196, shell_index);
            }
        }
        // Each pass moves a mesh node whose shell is collected and solved into phi, removes it
        // from patch and subtracts its value from inside. Other mesh nodes are compacted back, and
        // nodes not in the mesh are dropped.
        while (!heap.empty())
        {
            trialindex = listindex2 = heap.begin();
            while (trialindex < heap.end())
            {
                uint trial = (dynamic)heap.getAt(trialindex);
                trialindex++;
                if (Mesh.is_in_mesh(trial))
                {
                    Mesh.get_node_shell(trial, neigh, ref col, uint.MaxValue);
                    if (col && ElementSolver.TrySolve(trial, neigh, uint.MaxValue, 1e-12, desired_neigh))
                    {
                        InvokeNamedMember(phi, -100401215, trial);
                        patched++;
                        patch.remove_node(trial);
                        if (speed[trial] < invalid)
                        {
                            inside -= (dynamic)speed.getAt(trial);
                        }
                    }
                    else
                    {
                        InvokeNamedMember(heap, -100401202, listindex2, trial);
                        listindex2++;
                    }
                }
            }
            // An unmoved write position means every entry was kept, so another pass could change
            // nothing; breaking here ends the loop.
            if (listindex2 == trialindex)
            {
                break;
            }
            heap.resize(listindex2 - heap.begin());
        }
        Mesh.level = 0u;
        distancesCenterShellNode.Capacity = (int)phi.GetRowCount();
        trialindex = phi.begin();
        for (listindex = 0; listindex < phi.GetRowCount(); ++listindex)
        {
            uint par = (dynamic)phi.getAt(trialindex);
            trialindex++;
            // Applies the first filter again to phi, which now also holds the removed nodes; the
            // value becomes the sort key.
            if (speed[par] < invalid && !Mesh.is_in_mesh(par))
                distancesCenterShellNode.Add(new Tuple<double, uint>((dynamic)speed.getAt(par), par));
        }
        distancesCenterShellNode.Sort(new CandidateComparer());
        // Refilled only with nodes whose insertion fails, so on return phi lists the failures.
        phi.clear();
        for (listindex = 0; listindex < distancesCenterShellNode.Count; listindex++)
        {
            uint par = distancesCenterShellNode[(int)listindex].Item2;
            // Each success counts toward patched and adds its value back to inside.
            if (Mesh.insert(par, true))
            {
                patched++;
                inside += (dynamic)speed.getAt(par);
            }
            else
            {
                InvokeNamedMember(phi, -100401605, par);
            }
        }
        // Flags are reset, then set for each failed node and, when its closest node is
        // constrained, for that node too.
        Mesh.RemovedElements.ClearFlags();
        trialindex = phi.begin();
        for (listindex = 0; listindex < phi.GetRowCount(); ++listindex)
        {
            uint par = (dynamic)phi.getAt(trialindex);
            trialindex++;
            Mesh.RemovedElements.SetFlag(par);
            uint center = patch.FindClosestNode(Mesh.coordinates(par));
            if (center != invalid && Mesh.is_constrained(center))
                Mesh.RemovedElements.SetFlag(center);
        }
        // The return value is removals plus successful insertions.
        Mesh.level = saved;
        return patched;
    }
}
