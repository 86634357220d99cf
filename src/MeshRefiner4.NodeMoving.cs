/*
 * Moves single nodes of a tetrahedral mesh along a target direction without crossing any face of
 * the node's elements. It also provides helpers that map node coordinates, gather edge endpoint
 * entries and split node arrays by a threshold. A node move gathers the node's element shell and
 * packs each element with the node's local index. It then asks LargestMoveFactor how far the node
 * may go and applies half of that, keeping the move only if the mesh accepts the shell's element
 * values; otherwise the old coordinates are passed back. Several steps call members resolved at
 * runtime through dynamic call sites, created on first use and cached in the nested static
 * classes. Mesh is shared state: node coordinates are handed back to it during a move, and its
 * Flags2 tag set is reset and reused when collecting entries.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new() {
    
    /// <summary>
    /// Fills result with one mapped vector per node, in node order. Each node is turned into
    /// coordinates by a runtime-bound member of Mesh, then combined with first and second by a
    /// runtime-bound static member of VectorMath, and the outcome is stored at the matching slot of
    /// result. An empty nodes array leaves result resized to zero.
    /// </summary>
    public void MapVertices(devDept.Meshing.vector_fixed<T0> first, devDept.Meshing.vector_fixed<T0> second, devDept.Meshing.dense1D<T1> nodes, devDept.Meshing.dense1D<T0> result) {
        uint count = nodes.GetRowCount();
        uint source = nodes.begin();
        uint target = 0u;
        
        // result is sized to the node count before the loop, so the store call writes into
        // existing slots; source and target advance in step with index.
        result.resize(count);
        target = result.begin();
        
        uint index = 0u;
        while (index < count) {
            object node = nodes.getAt(source);
            // Each call site is built only while its cached field is null, so later nodes and
            // later calls reuse the binding; member names come from BinderNames.itd and are
            // resolved at runtime.
            if (VectorSites.VectorStoreSite == null) {
                VectorSites.VectorStoreSite = CallSite<Action<CallSite, devDept.Meshing.dense1D<T0>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100402109), null, typeof(MeshRefiner4<T0, T1>), new CSharpArgumentInfo[] {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
            }
            if (VectorSites.CreateVectorSite == null) {
                VectorSites.CreateVectorSite = CallSite<Func<CallSite, Type, object, devDept.Meshing.vector_fixed<T0>, devDept.Meshing.vector_fixed<T0>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100402104), null, typeof(MeshRefiner4<T0, T1>), new CSharpArgumentInfo[] {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                }));
            }
            if (VectorSites.VectorCopySite == null) {
                VectorSites.VectorCopySite = CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100401995), null, typeof(MeshRefiner4<T0, T1>), new CSharpArgumentInfo[] {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
            }
            // Order matters: the coordinates feed the VectorMath call, whose result is what gets
            // stored.
            object coordinates = VectorSites.VectorCopySite.Target(VectorSites.VectorCopySite, Mesh, node);
            object mapped = VectorSites.CreateVectorSite.Target(VectorSites.CreateVectorSite, typeof(VectorMath), coordinates, first, second);
            VectorSites.VectorStoreSite.Target(VectorSites.VectorStoreSite, result, target, mapped);
            target++;
            index++;
            source++;
        }
    }
    
    /// <summary>
    /// Replaces fronts and backs with the front and back entries of every edge, in edge order, then
    /// compacts each list with CollectMatching against tags marked from the nodes of predicates.
    /// Both lists are cleared first, so an empty edge list returns them empty and leaves
    /// Mesh.Flags2 untouched.
    /// </summary>
    public void CollectUniqueEntries(DynamicPredicates<T1> predicates, System.Collections.Generic.List<Edge<T1>> edges, devDept.Meshing.dense1D<T1> fronts, devDept.Meshing.dense1D<T1> backs) {
        uint count = (uint)edges.Count;
        uint position = 0u;
        EpochTagSet tags = Mesh.Flags2;
        
        fronts.clear();
        backs.clear();
        
        if (edges.Count == 0) {
            return;
        }
        
        uint index = 0u;
        while (index < count) {
            fronts.push_back(edges[(int)position].FrontEntry());
            backs.push_back(edges[(int)position].BackEntry());
            index++;
            position++;
        }
        
        // Flags2 is reset with 1 and re-tagged on each call, so tags left from an earlier use of
        // the shared set do not leak into the match.
        tags.reset(1u);
        tags.tag<T1>(0u, predicates.nodes().end(), predicates.nodes());
        // CollectMatching returns the new end position; subtracting begin gives the kept length,
        // e.g. an end 3 past begin keeps 3 entries and drops the tail.
        fronts.resize(DynamicAlgorithms.CollectMatching<T1>(fronts.begin(), fronts.end(), fronts, tags) - fronts.begin());
        backs.resize(DynamicAlgorithms.CollectMatching<T1>(backs.begin(), backs.end(), backs, tags) - backs.begin());
    }
    
    /// <summary>
    /// Partitions nodes and the parallel values in place, keeping pairs in their original order and
    /// appending the node of each dropped pair to rejected, which is never cleared here. A positive
    /// threshold keeps values strictly above it; zero or a negative threshold keeps values strictly
    /// below it, so a value equal to the threshold is always rejected. Example: threshold 0.5 and
    /// values 0.7, 0.2, 0.9 keep the first and third pairs, reject the second node, and leave both
    /// arrays with length 2.
    /// </summary>
    public void FilterByThreshold(devDept.Meshing.dense1D<T1> nodes, devDept.Meshing.dense1D<T0> values, double threshold, devDept.Meshing.dense1D<T1> rejected) {
        uint readNode, readValue, writeNode, writeValue, index, index2;
        uint count = nodes.GetRowCount();
        
        readNode = nodes.begin();
        // Write cursors start at the read cursors and advance only on a kept pair, so they never
        // pass the read position and only slots already read are written.
        writeNode = readNode;
        
        readValue = values.begin();
        writeValue = readValue;
        
        if (threshold > 0d) {
            index = 0u;
            while (index < count) {
                dynamic value = values.getAt(readValue);
                if (value > threshold) {
                    nodes.insert(writeNode, nodes.getAt(readNode));
                    writeNode++;
                    values.insert(writeValue, values.getAt(readValue));
                    writeValue++;
                } else {
                    rejected.push_back(nodes.getAt(readNode));
                }
                index++;
                readNode++;
                readValue++;
            }
        } else {
            index2 = 0u;
            while (index2 < count) {
                dynamic value = values.getAt(readValue);
                if (value < threshold) {
                    nodes.insert(writeNode, nodes.getAt(readNode));
                    writeNode++;
                    values.insert(writeValue, values.getAt(readValue));
                    writeValue++;
                } else {
                    rejected.push_back(nodes.getAt(readNode));
                }
                index2++;
                readNode++;
                readValue++;
            }
        }
        
        // Both arrays are cut to the kept count, write cursor minus begin; values must hold at
        // least as many entries as nodes, since it is read once per node.
        nodes.resize(writeNode - nodes.begin());
        values.resize(writeValue - values.begin());
    }
    
    /// <summary>
    /// Runs a runtime-bound member of this once per node with the same target, shell, values and
    /// entries, and counts the calls whose result is true. The three arrays are shared scratch, so
    /// each call sees what the previous one left in them.
    /// </summary>
    public uint CountMatchingNodes(devDept.Meshing.dense1D<T1> nodes, devDept.Meshing.vector_fixed<T0> target, devDept.Meshing.dense1D<T1> shell, devDept.Meshing.dense1D<T0> values, devDept.Meshing.dense1D<T1> entries) {
        uint count = 0u;
        for (uint position = nodes.begin(); position != nodes.end(); position++) {
            object node = nodes.getAt(position);
            if (BlockSites.AssembleBlockSite == null) {
                BlockSites.AssembleBlockSite = CallSite<Func<CallSite, MeshRefiner4<T0, T1>, object, devDept.Meshing.vector_fixed<T0>, devDept.Meshing.dense1D<T1>, devDept.Meshing.dense1D<T0>, devDept.Meshing.dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100402014), null, typeof(MeshRefiner4<T0, T1>), new CSharpArgumentInfo[] {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                }));
            }
            dynamic moved = BlockSites.AssembleBlockSite.Target(BlockSites.AssembleBlockSite, this, node, target, shell, values, entries);
            if (moved) {
                count++;
            }
        }
        return count;
    }
    
    /// <summary>
    /// Tries to move node along target and reports whether the move was kept. shell, values and
    /// entries are scratch and receive the element shell, the element values and the packed
    /// element-and-local-node codes. A zero factor returns false before any change; a rejected move
    /// returns false after the original coordinates are passed back.
    /// </summary>
    public bool __move_node(uint node, devDept.Meshing.vector_fixed<T0> target, devDept.Meshing.dense1D<T1> shell, devDept.Meshing.dense1D<T0> values, devDept.Meshing.dense1D<T1> entries) {
        devDept.Meshing.dense1D<T1> elements = shell;
        uint index;
        devDept.Meshing.dense1D<T1> packedEntries;
        devDept.Meshing.vector_fixed<T0> position;
        devDept.Meshing.dense1D<T0> qualities = values;
        packedEntries = entries;
        double step;
        uint element;
        // original keeps the starting coordinates so a rejected move can be undone.
        devDept.Meshing.vector_fixed<T0> original = Mesh.coordinates(node);
        position = new devDept.Meshing.vector_fixed<T0>(0u, ref original);
        uint localIndex, nodesPerElement;
        object scale, packed;
        dynamic entry;
        bool found = false;
        nodesPerElement = Convert.ToUInt32((object)TetrahedronElement<T1>.SideCount.Vertices);
        // found is filled by get_node_shell; its value is not consulted afterwards.
        Mesh.get_node_shell(node, elements, ref found, uint.MaxValue);
        packedEntries.clear();
        for (index = 0u; index < Convert.ToUInt32(elements.GetRowCount()); index++) {
            entry = elements.getAt(index);
            element = entry;
            localIndex = Mesh.GetRow(element).local_node_ID(node);
            // Packs element and local node into one code, element * nodesPerElement + localIndex;
            // e.g. element 7, local node 2 with 4 vertices gives 30. LargestMoveFactor decodes it
            // by the face count, so the two counts must agree.
            packed = element * nodesPerElement + localIndex;
            if (ResizeSites.FillSite == null) {
                ResizeSites.FillSite = CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100402001), null, typeof(MeshRefiner4<T0, T1>), new CSharpArgumentInfo[] {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
            }
            ResizeSites.FillSite.Target(ResizeSites.FillSite, packedEntries, packed);
        }
        // A zero factor means a face is already crossed or no face bounds the move, and the node
        // is left where it is.
        step = LargestMoveFactor(position, packedEntries, target);
        if (step == 0d) {
            return false;
        }
        // Only half the largest safe factor is used, so the node stops short of the nearest
        // limiting face instead of landing on it; e.g. a factor of 0.8 gives a scale of 0.4.
        scale = 0.5 * step;
        if (ResizeSites.ResizeVectorSite == null) {
            ResizeSites.ResizeVectorSite = CallSite<Action<CallSite, Type, object, int, devDept.Meshing.vector_fixed<T0>, int, devDept.Meshing.vector_fixed<T0>>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100402028), null, typeof(MeshRefiner4<T0, T1>), new CSharpArgumentInfo[] {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
            }));
        }
        // scale, target and position go to a runtime-bound static member of VectorMath; position
        // is then passed to Mesh for the node.
        ResizeSites.ResizeVectorSite.Target(ResizeSites.ResizeVectorSite, typeof(VectorMath), scale, 0, target, 0, position);
        Mesh.GetCoordinates(node, position);
        // FillVectorValues works on the whole shell with tolerance 1e-12; only when it succeeds
        // are the values copied back into the mesh and the move kept.
        if (Mesh.FillVectorValues(elements, qualities, 1e-12)) {
            Mesh.CopyNonZeroValues(elements, qualities);
            return true;
        }
        // On failure the saved coordinates are passed back for the node, undoing the move.
        Mesh.GetCoordinates(node, original);
        return false;
    }

    /// <summary>
    /// Largest factor t for which the node at position, moved by t times target, stays on the
    /// inner side of every face opposite it in the elements of entries (element * 4 + local
    /// node). 0 when a face is already crossed or no face limits the move.
    /// </summary>
    private double LargestMoveFactor(devDept.Meshing.vector_fixed<T0> position, devDept.Meshing.dense1D<T1> entries, devDept.Meshing.vector_fixed<T0> target) {
        // This count is the divisor that splits each packed code into element and local node.
        uint sides = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
        DynamicPredicates<T1> face = new DynamicPredicates<T1>();
        // double.MaxValue marks that no face has limited the move yet.
        double step = double.MaxValue;
        for (uint index = entries.begin(); index != entries.end(); index++) {
            // code / sides is the element row and code % sides the local node whose opposite face
            // is copied into face; e.g. 30 with 4 faces gives element 7, node 2.
            uint code = (dynamic)entries.getAt(index);
            Mesh.GetRow(code / sides).CopyPermutedNodesFromAlt(code % sides, face);
            // The volume over the face is linear in t: start + t * slope.
            double start = FaceVolume(face, position, false);
            // The slope is the volume change per unit t, so target is taken as a direction, not a
            // point.
            double slope = FaceVolume(face, target, true);
            // A start of zero or less means the node is on or past this face, so no positive move
            // is safe.
            if (start <= 0d) {
                return 0d;
            }
            // Only faces the node moves toward limit t, at the point where start + t * slope
            // reaches zero; e.g. start 2 and slope -4 give 0.5, and the smallest such limit is
            // kept.
            if (slope < 0d) {
                step = Math.Min(step, -start / slope);
            }
        }
        return step == double.MaxValue ? 0d : step;
    }

    /// <summary>
    /// det(f1 - f0, f2 - f0, w) over the nodes f0, f1, f2 of face, with w = point - f0, or w =
    /// point when point is a direction: six times the signed volume of the face with point, which
    /// is positive on the side of the element's own node.
    /// </summary>
    private double FaceVolume(DynamicPredicates<T1> face, devDept.Meshing.vector_fixed<T0> point, bool direction) {
        double[] u = new double[3], v = new double[3], w = new double[3];
        devDept.Meshing.vector_fixed<T0> f0 = Mesh.coordinates(face.GetNode(0u));
        devDept.Meshing.vector_fixed<T0> f1 = Mesh.coordinates(face.GetNode(1u));
        devDept.Meshing.vector_fixed<T0> f2 = Mesh.coordinates(face.GetNode(2u));
        // Each coordinate is converted through object to double, so the arithmetic runs in double
        // whatever T0 is.
        for (uint k = 0u; k < 3u; k++) {
            double o = Convert.ToDouble((object)f0[k]);
            u[k] = Convert.ToDouble((object)f1[k]) - o;
            v[k] = Convert.ToDouble((object)f2[k]) - o;
            w[k] = Convert.ToDouble((object)point[k]) - (direction ? 0d : o);
        }
        // Cofactor expansion along u of the determinant with rows u, v, w, i.e. u · (v × w); e.g.
        // f0 at the origin, f1 = (1,0,0), f2 = (0,1,0) and point (0,0,1) give 1.
        return u[0] * (v[1] * w[2] - v[2] * w[1]) - u[1] * (v[0] * w[2] - v[2] * w[0]) + u[2] * (v[0] * w[1] - v[1] * w[0]);
    }

    /// <summary>
    /// Call-site caches for MapVertices; being nested in the generic class, each T0, T1
    /// instantiation has its own fields, filled on first use.
    /// </summary>
    private static class VectorSites
    {
        public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> VectorStoreSite;
        public static CallSite<Func<CallSite, Type, object, vector_fixed<T0>, vector_fixed<T0>, object>> CreateVectorSite;
        public static CallSite<Func<CallSite, ConstraintRecoveryMesh<T0, T1>, object, object>> VectorCopySite;
    }

    /// <summary>
    /// Call-site caches for __move_node: one appends a packed code to entries, the other makes the
    /// VectorMath call on position.
    /// </summary>
    private static class ResizeSites
    {
        public static CallSite<Action<CallSite, dense1D<T1>, object>> FillSite;
        public static CallSite<Action<CallSite, Type, object, int, vector_fixed<T0>, int, vector_fixed<T0>>> ResizeVectorSite;
    }

    /// <summary>
    /// Call-site cache for the per-node call in CountMatchingNodes.
    /// </summary>
    private static class BlockSites
    {
        public static CallSite<Func<CallSite, MeshRefiner4<T0, T1>, object, vector_fixed<T0>, dense1D<T1>, dense1D<T0>, dense1D<T1>, object>> AssembleBlockSite;
    }
}
