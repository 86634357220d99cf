using System;
using devDept.Meshing;

internal sealed partial class TetrahedronElement<T> : Constants where T : new()
{
    /// <summary>
    /// Every element is created with four node slots, and all index arithmetic below assumes
    /// exactly four.
    /// </summary>
    public vector_fixed<T> Nodes = new vector_fixed<T>(4);
    /// <summary>
    /// Sizes of a tetrahedron, under the names its callers use: every count is 4 (nodes, faces,
    /// the bound of local node ids) except Edges, which is 6.
    /// </summary>
    public enum SideCount
    {
        Vertices = 4,
        Faces = 4,
        Four = 4,
        Value = 4,
        Count = 4,
        NUM_SIDES = 4,
        N_SIDES = 4,
        Sides = 4,
        Tetrahedron = 4,
        maximal_PX = 4,
        ptn_id_sz = 4,
        Edges = 6
    }
    public TetrahedronElement()
    {
        Nodes = new vector_fixed<T>(4);
    }
    /// <summary>
    /// Puts the same node id in all four slots.
    /// </summary>
    public TetrahedronElement(uint ar)
    {
        dynamic d = ar;
        Nodes = new vector_fixed<T>(d, d, d, d);
    }
    public TetrahedronElement(uint n1, uint n2, uint n3, uint n4)
    {
        dynamic d1 = n1;
        dynamic d2 = n2;
        dynamic d3 = n3;
        dynamic d4 = n4;
        Nodes = new vector_fixed<T>(d1, d2, d3, d4);
    }
    /// <summary>
    /// The first edge fills slots 0 and 1 and the second fills slots 2 and 3, so the order of the
    /// two edges sets the orientation.
    /// </summary>
    public TetrahedronElement(Edge<T> s1, Edge<T> s2)
    {
        VectorMath.CopyVectorPair(0, s1.nodes(), 0u, Nodes);
        VectorMath.CopyVectorPair(0, s2.nodes(), 2u, Nodes);
    }
    /// <summary>
    /// The three nodes of p fill slots 0 to 2, and d becomes the fourth corner in slot 3.
    /// </summary>
    public TetrahedronElement(DynamicPredicates<T> p, T d)
    {
        VectorMath.CopyVector3(0u, p.nodes(), 0u, Nodes);
        Nodes[3] = d;
    }
    public TetrahedronElement(uint ar, dense1D<T> ad) { Nodes = new vector_fixed<T>(ar, ad, 4u); }
    public TetrahedronElement(uint ar, dense2D<T> ad) { VectorMath.CopyDense1DToVector(ar, ad, 0, Nodes, Nodes.size()); }
    public TetrahedronElement(uint ar, vector_fixed<T> ad)
    {
        // The node vector always has four slots, whatever the size of ad.
        Nodes = new vector_fixed<T>(4);
        VectorMath.CopyVectorRangeConverted(ar, ad, 0, Nodes, Nodes.size());
    }
    public uint GetNodeCount() { return 4u; }
    public uint getNbrBoundaries() { return 4u; }
    public static uint GetVertexCount() { return 4u; }
    public static uint GetEdgeCount() { return 6u; }
    public static uint GetFaceCount() { return 4u; } // number of boundary triangles of a polytope related to the polytope topology; equal to the number of neighbors of a polytope in a conformal mesh
    public uint GetNodeId(uint ar) { dynamic d = Nodes[ar]; return d; }
    public void SetNodeValue(uint ar, uint ad) { dynamic d = ad; Nodes[ar] = d; }
    public vector_fixed<T> nodes() { return Nodes; }
    public uint local_node_ID(uint id) { return TetrahedronElement<T>.local_node_ID(id, 0, Nodes); }
    public uint CopyFaceNodesTo(uint ar, uint ad, vector_fixed<T> av) { return TetrahedronElement<T>.CopyFaceNodes(ar, 0, Nodes, ad, av); }
    public void CopyFaceNodesFrom(uint ar, Edge<T> ad) { TetrahedronElement<T>.CopyFaceNodes(ar, 0, Nodes, 0, ad.nodes()); }
    public bool IsNodeSubset(Edge<T> ar) { return TetrahedronElement<T>.IsEdgeMatch(ar, 0, Nodes); }
    public uint CopyPermutedNodes(uint ar, uint ad, vector_fixed<T> av) { return TetrahedronElement<T>.CopyFaceNodesPermuted(ar, 0, Nodes, ad, av); }
    public uint CopyPermutedNodesAlt(uint ar, uint ad, vector_fixed<T> av) { return TetrahedronElement<T>.CopyFaceNodesPermuted(ar, 0, Nodes, ad, av); }
    public void CopyPermutedNodesFrom(uint ar, DynamicPredicates<T> ad) { TetrahedronElement<T>.CopyFaceNodesPermuted(ar, 0, Nodes, 0, ad.nodes()); }
    public void CopyPermutedNodesFromAlt(uint ar, DynamicPredicates<T> ad) { TetrahedronElement<T>.CopyFaceNodesPermuted(ar, 0, Nodes, 0, ad.nodes()); }
    public double ComputeMatrixQuality<T1>(matrix_fixed<T1> ar) where T1 : new() { return TetrahedronElement<T>.ComputeMatrixQualityValue(ar, 0, Nodes); }
    public bool IsFaceValid(uint ar) { return TetrahedronElement<T>.CheckFaceOrientation(ar, 0, Nodes); }

    /// <summary>
    /// Despite its name, this only tests whether node ar is one of the four nodes starting at ad.
    /// The result does not depend on the order of those nodes.
    /// </summary>
    public static bool CheckFaceOrientation(uint ar, uint ad, object av)
    {
        dynamic d = av;
        dynamic v0 = d[ad];
        dynamic v1 = d[ad + 1];
        dynamic v2 = d[ad + 2];
        dynamic v3 = d[ad + 3];
        bool b = ar == v0 || ar == v1 || ar == v2 || ar == v3;
        return b;
    }
    public double geometric_quality<T1>(dense2D<T1> ar) where T1 : new() { return TetrahedronElement<T>.geometric_quality<T1>(ar, 0, Nodes); }
    public double geometric_quality<T1>(matrix_fixed<T1> ar) where T1 : new() { return TetrahedronElement<T>.geometric_quality<T1>(ar, 0, Nodes); }
    public double GetUnitQuality<T1>(dense2D<T1> ar) where T1 : new()
    {
        double d = 1.0;
        return d;
    }
    public static double GetReferenceRatio() { return (2.0E-1); }

    public static double GetCircumradiusRatio() { return 0.8164965809277261; }
    public static double GetVolumeFromEdge(double ar) { return ar * ar * ar * 7.0710678118654757E-1; }
    public static double GetSolidAngleRef() { return 0.6283185307179586; }
    public static double GetSolidAngleScaled() { return TetrahedronElement<T>.GetSolidAngleRef(); }
    public static double GetSolidAngleFor<NodeIterator>(NodeIterator ar, uint ad) { return TetrahedronElement<T>.GetSolidAngleScaled(); }

    public static uint GetNodeCountFor(uint ar) { return 4u; }

    // number of boundary segments
    public static uint GetEdgeCountFor(uint ar) { return 6u; }
    public uint nbr_boundaries(uint ar) { return 4u; }

    // return the local node ID of a given node id located inside a tetrahedron t
    // return uint.MaxValue if no node ID found
    public static uint local_node_ID(uint id, uint st, object t)
    {
        uint r = uint.MaxValue;
        uint cn = 4u; // the number of vertices in the tetrahedron
        dynamic d = t;
        for (uint i = (uint)0; i < cn && r == uint.MaxValue; i++, st++)
        {
            if (id == d[st])
                r = i;
        }
        return r;
    }

    // i-th triangle is the triangle opposed to the node i of the tetrahedron
    //
    // boundary triangle topology of a volume:
    // t = [1, 2, 3]
    // t = [2, 0, 3]
    // t = [1, 3, 0]
    // t = [2, 1, 0]
    //
    public static uint ComputeFaceConfig<T1>(uint t0, uint t1, uint n2, dense2D<T1> ad, dense1D<T> av) where T1 : new()
    {
        // If either node is absent, one index stays uint.MaxValue. After the swap that value sits
        // in n1, neither branch applies, and uint.MaxValue is returned.
        uint t = uint.MaxValue;
        uint i, n1;
        uint n0;
        n0 = Convert.ToUInt32(t);
        n1 = Convert.ToUInt32(t);

        dynamic d1 = 4;
        for (i = 0; i < d1; ++i)
        {
            dynamic d2 = ad.getAt(n2);
            // The else means a node equal to both t0 and t1 only counts as t0, so a degenerate
            // edge is reported as not found.
            if (t0 == d2)
                n0 = i;
            else
            {
                if (t1 == d2)
                    n1 = i;
            }
            ++n2;
        }
        // Sorting the pair makes the result independent of the edge's direction.
        if (n0 > n1)
            DenseAlgorithms.Swap(ref n0, ref n1);
        if (n1 < 3u)
            t = Convert.ToUInt32((3 - (n0 + n1)));
        else
        {
            if (n1 == 3u)
                t = Convert.ToUInt32((3 + n0));
        }
        return t;
    }
    /// <summary>
    /// Same numbering as ComputeFaceConfig, applied to a vector_fixed.
    /// </summary>
    public static uint ComputeFaceConfigVector(uint t0, uint t1, uint n2, vector_fixed<T> ad)
    {
        uint t = uint.MaxValue;
        uint n1, n0, i;
        n0 = Convert.ToUInt32(t);
        n1 = Convert.ToUInt32(t);
        dynamic d = 4;
        for (i = 0; i < d; ++i)
        {
            dynamic d1 = ad[n2];
            if (t0 == d1)
                n0 = i;
            else
            {
                if (t1 == d1)
                    n1 = i;
            }
            ++n2;
        }
        if (n0 > n1)
            DenseAlgorithms.Swap(ref n0, ref n1);
        if (n1 < 3u)
            t = Convert.ToUInt32((3 - (n0 + n1)));
        else
        {
            if (n1 == 3u)
                t = Convert.ToUInt32((3 + n0));
        }
        return t;
    }
    public static uint FindFaceMatch<T1>(Edge<T> ar, uint ad, dense2D<T1> av, dense1D<T> aw) where T1 : new()
    {
        dynamic n0 = ar.GetNode(0);
        dynamic n1 = ar.GetNode(1);
        return ComputeFaceConfig(n0, n1, ad, av, aw);
    }
    public static uint FindFaceIndex(Edge<T> ar, uint ad, vector_fixed<T> av)
    {
        dynamic n0 = ar.GetNode(0);
        dynamic n1 = ar.GetNode(1);
        return ComputeFaceConfigVector(n0, n1, ad, av);
    }
    /// <summary>
    /// Only edge numbers 0 to 5 exist, so a value of 6 or more (uint.MaxValue) means the edge is
    /// not in the element.
    /// </summary>
    public static bool IsEdgeMatch(Edge<T> ar, uint ad, vector_fixed<T> av) { return TetrahedronElement<T>.FindFaceIndex(ar, ad, av) < 6u; }
    /// <summary>
    /// Face t is the triangle opposite node t, in the table order shown above. Writes three values
    /// at nt and returns the next free position, so calls can be chained to pack faces one after
    /// another.
    /// </summary>
    public static uint CopyFaceIndices(uint t, uint st, object pt, uint nt, object pn)
    {
        ushort[][] pc = new[]{ new[] { (ushort)1, (ushort)2, (ushort)3 }, new[] { (ushort)2, (ushort)0, (ushort)3 }, new[] { (ushort)1, (ushort)3, (ushort)0 }, new[] { (ushort)2, (ushort)1, (ushort)0 } };
        dynamic d = pt;
        dynamic d1 = pn;
        dynamic v0 = d.getAt(st + pc[t][0]);
        dynamic v1 = d.getAt(st + pc[t][1]);
        dynamic v2 = d.getAt(st + pc[t][2]);
        d1[nt] = v0; nt++;
        d1[nt] = v1; nt++;
        d1[nt] = v2; nt++;
        return nt;
    }
    public static uint CopyFaceNodesPermuted(uint t, uint st, vector_fixed<T> pt, uint nt, vector_fixed<T> pn)
    {
        ushort[][] pc = new[]{ new[] { (ushort)1, (ushort)2, (ushort)3 }, new[] { (ushort)2, (ushort)0, (ushort)3 }, new[] { (ushort)1, (ushort)3, (ushort)0 }, new[] { (ushort)2, (ushort)1, (ushort)0 } };
        pn[nt] = pt[st + pc[t][0]];
        nt++;
        pn[nt] = pt[st + pc[t][1]];
        nt++;
        pn[nt] = pt[st + pc[t][2]];
        nt++;
        return nt;
    }
    public static uint CopyFaceNodesPermutedDense(uint t, uint st, dense2D<T> pt, uint nt, dense2D<T> pn)
    {
        ushort[][] pc = new[]{ new[] { (ushort)1, (ushort)2, (ushort)3 }, new[] { (ushort)2, (ushort)0, (ushort)3 }, new[] { (ushort)1, (ushort)3, (ushort)0 }, new[] { (ushort)2, (ushort)1, (ushort)0 } };
        pn.insert(nt, pt.getAt(st + pc[t][0])); nt++;
        pn.insert(nt, pt.getAt(st + pc[t][1])); nt++;
        pn.insert(nt, pt.getAt(st + pc[t][2])); nt++;
        return nt;
    }
    /// <summary>
    /// Stores the local positions (0 to 3) of the nodes that differ from t, not the node values. pn
    /// must hold up to four entries. The return value is how many were written: 3 if t occurs once,
    /// 4 if it does not occur.
    /// </summary>
    public static uint CollectMatchingNodes(uint t, uint st, dense2D<T> pt, ref T[] pn)
    {
        uint n = 0u;
        uint cn = 4u;
        for (uint i = (uint)0; i < cn; ++i, ++st)
        {
            dynamic d = pt.getAt(st);
            if (t != d)
            {
                dynamic d1 = i;
                pn[(int)n] = d1;
                ++n;
            }
        }
        return n;
    }
    // shorter alias
    public static uint CopyFaceIndicesToVector(uint t, uint st, dense2D<T> pt, uint nt, vector_fixed<T> pn) { return TetrahedronElement<T>.CopyFaceIndices(t, st, pt, nt, pn); }
    // shorter alias
    public static uint CopyFaceIndicesToDense(uint t, uint st, dense2D<T> pt, uint nt, dense2D<T> pn) { return TetrahedronElement<T>.CopyFaceNodesPermutedDense(t, st, pt, nt, pn); }
    /// <summary>
    /// Inverse of the edge numbering in ComputeFaceConfig. Example: id 1 gives na 2, nb 0; id 2
    /// gives 0 and 1; id 4 gives 3 and 1. id must be below 6; larger values still produce 3 and id
    /// - 3.
    /// </summary>
    public static void GetOppositeEdgeIndices(uint id, ref uint na, ref uint nb)
    {
        if (id < 3u)
        {
            na = (id + (uint)1) % (uint)3;
            nb = (id + (uint)2) % (uint)3;
        }
        else
        {
            na = (uint)3;
            nb = id - (uint)3;
        }
    }
    public static uint CopyEdgeNodesFromDense<T1>(uint t, uint st, dense2D<T1> pt, uint nt, vector_fixed<T> pn) where T1 : new()
    {
        uint na = (uint)0;
        uint nb = (uint)0;
        TetrahedronElement<T>.GetOppositeEdgeIndices(t, ref na, ref nb);
        dynamic d = pt.getAt(st + na);
        pn[nt] = d;
        nt++;
        dynamic d1 = pt.getAt(st + nb);
        pn[nt] = d1;
        nt++;
        return nt;
    }
    /// <summary>
    /// Despite its name, this copies the two nodes of local edge t, not three face nodes, and
    /// returns nt + 2.
    /// </summary>
    public static uint CopyFaceNodes(uint t, uint st, vector_fixed<T> pt, uint nt, vector_fixed<T> pn)
    {
        uint na = (uint)0;
        uint nb = (uint)0;
        TetrahedronElement<T>.GetOppositeEdgeIndices(t, ref na, ref nb);
        dynamic d = pt[st + na];
        pn[nt] = d;
        nt++;
        dynamic d1 = pt[st + nb];
        pn[nt] = d1;
        nt++;
        return nt;
    }
    /// <summary>
    /// Converts global node ids id and s into local positions a and b, then finds the other two
    /// local positions c and d. Both nodes must lie in the element, or c and d stay uint.MaxValue.
    /// </summary>
    public static void ComputeEdgeIndices(uint id, uint s, uint t, object ptr, ref uint a, ref uint b, ref uint c, ref uint d)
    {
        a = local_node_ID(id, t, ptr);
        b = local_node_ID(s, t, ptr);
        LookupEdgeOpposite(a, b, ref c, ref d);
    }
    /// <summary>
    /// The table gives, for each ordered pair of distinct local nodes, a third node chosen so that
    /// the orientation is consistent. The fourth node follows from 0+1+2+3 = 6. Example: tr 0, ts 1
    /// gives t = 2 and s = 6 - 0 - 1 - 2 = 3. Swapping tr and ts swaps t and s.
    /// </summary>
    public static void LookupEdgeOpposite(uint tr, uint ts, ref uint t, ref uint s)
    {
        int[][] pe = new int[][] { new int[]{ -1, 2, 3, 1 }, new int[]{ 3, -1, 0, 2 }, new int[]{ 1, 3, -1, 0 }, new int[]{ 2, 0, 1, -1 }
        };
        t = s = uint.MaxValue;
        // Out-of-range or equal inputs leave both outputs at uint.MaxValue rather than indexing
        // the table.
        if ((tr < (uint)4) && (ts < (uint)4) && (tr != ts))
        {
            t = (uint)(int)pe[tr][ts];
            s = (uint)6 - tr - ts - t;
        }
    }
    /// <summary>
    /// This face ordering differs from the table in CopyFaceIndices. Face 0 here is 1,3,2, the
    /// reverse winding of 1,2,3. t must be below 4.
    /// </summary>
    public static void GetFacePermutation(uint t, ref uint a, ref uint b, ref uint c)
    {
        uint[][] e = new[] { new[] { 1U, 3U, 2U }, new[] { 2U, 3U, 0U }, new[] { 3U, 1U, 0U }, new[] { 0U, 1U, 2U } };
        a = e[t][0];
        b = e[t][1];
        c = e[t][2];
    }
    /// <summary>
    /// A face number of 4 or more writes nothing. The local n is advanced, but the caller does not
    /// get the new position.
    /// </summary>
    public static void CopyFaceNodesIfValid(uint t, uint s, dense2D<T> tet, uint n, ref vector_fixed<T> pn)
    {
        uint n0 = 0, n1 = 0, n2 = 0;
        if (t < 4u)
        {
            GetFacePermutation(t, ref n0, ref n1, ref n2);
            pn[n] = tet.getAt(s + n0);
            n++;
            pn[n] = tet.getAt(s + n1);
            n++;
            pn[n] = tet.getAt(s + n2);
            n++;
        }
    }
    public static dense2D<T> InsertFaceNodesDense(uint t, uint s, dense1D<T> tet, uint n, dense2D<T> pn)
    {
        uint n0 = 0, n1 = 0, n2 = 0;
        if (t < 4u)
        {
            GetFacePermutation(t, ref n0, ref n1, ref n2);
            pn.insert(n, tet.getAt(s + n0));
            n++;
            pn.insert(n, tet.getAt(s + n1));
            n++;
            pn.insert(n, tet.getAt(s + n2));
            n++;
        }
        return pn;
    }
    public static dense1D<T> AppendFaceNodes(uint t, uint s, dense1D<T> tet, dense1D<T> pn)
    {
        uint n0 = 0, n1 = 0, n2 = 0;
        if (t < 4u)
        {
            GetFacePermutation(t, ref n0, ref n1, ref n2);
            pn.push_back(tet.getAt(s + n0));
            pn.push_back(tet.getAt(s + n1));
            pn.push_back(tet.getAt(s + n2));
        }
        return pn;
    }
    public static void PushFaceValues(uint t, uint s, dense1D<T> tet, DynamicAlgorithms.FilteredCollector<T> pn)
    {
        uint n0 = 0, n1 = 0, n2 = 0;
        if (t < 4u)
        {
            GetFacePermutation(t, ref n0, ref n1, ref n2);
            pn.Collect(tet.getAt(s + n0));
            pn.Collect(tet.getAt(s + n1));
            pn.Collect(tet.getAt(s + n2));
        }
    }
    /// <summary>
    /// Each row of U is a corner minus corner 3, so the determinant is proportional to the signed
    /// volume. Its sign gives the orientation and becomes zero for a flat element.
    /// </summary>
    public static void FillFaceMatrix<T1>(dense2D<T1> tri, uint s, dense2D<T> tet, matrix_fixed<T1> U) where T1 : new()
    {
        dynamic d = tet.getAt(s);
        uint n0 = tri.data_col(d);
        d = tet.getAt(s + 1);
        uint n1 = tri.data_col(d);
        d = tet.getAt(s + 2);
        uint n2 = tri.data_col(d);
        d = tet.getAt(s + 3);
        uint n3 = tri.data_col(d);
        uint st = 0u;
        VectorMath.SubtractGetAtToFixed(n0, tri, n3, tri, st, U);
        VectorMath.SubtractGetAtToFixed(n1, tri, n3, tri, st + 3u, U);
        VectorMath.SubtractGetAtToFixed(n2, tri, n3, tri, st + 6u, U);
    }
    public static void FillVectorMatrix<T1>(object tri, uint s, vector_fixed<T> tet, matrix_fixed<T1> U) where T1 : new()
    {
        dynamic dt = tri;
        dynamic d = tet[s];
        uint n0 = dt.data_col(d);
        d = tet[s + 1];
        uint n1 = dt.data_col(d);
        d = tet[s + 2];
        uint n2 = dt.data_col(d);
        d = tet[s + 3];
        uint n3 = dt.data_col(d);
        uint st = 0u;
        VectorMath.SubtractGetAtToFixed(n0, dt, n3, dt, st, U);
        VectorMath.SubtractGetAtToFixed(n1, dt, n3, dt, st + 3u, U);
        VectorMath.SubtractGetAtToFixed(n2, dt, n3, dt, st + 6u, U);
    }
    public static void FillNodeMatrix<T1>(object tri, uint s, vector_fixed<T> tet, uint subtet, matrix_fixed<T1> U) where T1 : new()
    {
        dynamic dt = tri;
        dynamic d = tet[s + 3];
        uint n3 = dt.data_col(d);
        FillCoefficientMatrix(dt, s, tet, n3, dt, subtet, U);
    }
    /// <summary>
    /// at1 selects one of twelve orderings of the four corners (0 to 11). at1 / 3 rotates all four,
    /// at1 % 3 rotates the first three, and an odd at1 / 3 also swaps the first two. Example: at1 5
    /// gives a 4-rotation of 1, a 3-rotation of 2, and a swap. at1 0 keeps the stored order.
    /// </summary>
    public static void FillCoefficientMatrix<T1>(object tri, uint nt, vector_fixed<T> it, uint at, object tri1, uint at1, matrix_fixed<T1> U) where T1 : new()
    {
        double[] pt1 = new double[4];
        uint st = 0u;
        uint n0 = 0, n1 = 0, n2 = 0, n3 = 0;

        dynamic dt = tri;
        dynamic d = it[nt];
        pt1[0] = dt.data_col(d);
        d = it[nt + 1];
        pt1[1] = dt.data_col(d);
        d = it[nt + 2];
        pt1[2] = dt.data_col(d);
        // The fourth corner is the column passed in as at, not a node read from it.
        pt1[3] = at;

        if (at1 != (uint)0)
        {
            DenseAlgorithms.RotateBuffer(0, at1 / 3, 4, pt1);
            DenseAlgorithms.RotateBuffer(0, at1 % 3, 3, pt1);
            if (((at1 / 3) & 1) == 1)
                DenseAlgorithms.SwapArrayElements(0, 1, pt1);
        }

        n0 = Convert.ToUInt32(pt1[0]);
        n1 = Convert.ToUInt32(pt1[1]);
        n2 = Convert.ToUInt32(pt1[2]);
        n3 = Convert.ToUInt32(pt1[3]);
        dynamic dt1 = tri1;
        VectorMath.SubtractGetAtToFixed(n0, dt, n3, dt1, st, U);
        VectorMath.SubtractGetAtToFixed(n1, dt, n3, dt1, st + 3u, U);
        VectorMath.SubtractGetAtToFixed(n2, dt, n3, dt1, st + 6u, U);
    }
    public static double ComputeFaceQuality<T1>(dense2D<T1> tri, uint s, dense2D<T> tet) where T1 : new()
    {
        matrix_fixed<T1> U = new matrix_fixed<T1>(3, 3);
        FillMatrix(tri, s, tet, U);
        return ComputeDeterminant(U);
    }
    public static double ComputeMatrixQualityValue<T1>(matrix_fixed<T1> tri, uint s, vector_fixed<T> tet) where T1 : new()
    {
        matrix_fixed<T1> U = new matrix_fixed<T1>(3, 3);
        FillMatrix(tri, s, tet, U);
        return ComputeDeterminant(U);
    }
    public static double ComputeNegativeQuality<T1>(dense2D<T1> tri, uint s, vector_fixed<T> tet, vector_fixed<T1> dim) where T1 : new()
    {
        matrix_fixed<T1> U = new matrix_fixed<T1>(3, 3);
        FillCoefficientMatrix(tri, s, tet, 0, dim, 0, U);
        return -(ComputeDeterminant(U));
    }
    public static double ComputeDistanceQuality<T1>(dense2D<T1> tri, uint s, dense2D<T> tet, uint subtet) where T1 : new()
    {
        uint n0 = 0, n1 = 0, n2 = 0;
        dynamic d = tet.getAt(s + subtet);
        uint n3 = d;
        TetrahedronElement<T>.GetFacePermutation(subtet, ref n0, ref n1, ref n2);
        dynamic d1, d2, d3;
        d1 = tet.getAt(s + n0);
        d2 = tet.getAt(s + n1);
        d3 = tet.getAt(s + n2);
        return TetrahedronElement<T>.ComputeDeterminant(tri.data_col(n3), tri.data_col(d1), tri.data_col(d2), tri.data_col(d3), tri);
    }
    public static double ComputeDistanceQualityAlt<T1>(dense2D<T1> tri, uint s, dense2D<T> tet, uint subtet) where T1 : new() { return TetrahedronElement<T>.ComputeDistanceQuality(tri, s, tet, subtet); }
    /// <summary>
    /// When the first determinant is too small or flagged invalid, the other eleven corner
    /// orderings are tried, keeping the smallest nonzero magnitude. If any two signs disagree, the
    /// result becomes 0. That also ends the loop, because a is no longer above 1e-12.
    /// </summary>
    public static double geometric_quality<T1>(object tri, uint s, vector_fixed<T> tet) where T1 : new()
    {
        matrix_fixed<T1> U = new matrix_fixed<T1>(3, 3);
        uint st = 0;
        FillMatrix(tri, s, tet, U);
        bool invalid_det = false;
        // computes the first determinant
        double r = ComputeDeterminantChecked(U, ref invalid_det);
        double a = Math.Abs(r);
        if (invalid_det || a < 1e-10)
        {
            for (st = (uint)1; a > 1e-12 && st < (uint)12; st++)
            {
                FillMatrix(tri, s, tet, st, U);
                double b = ComputeDeterminantChecked(U, ref invalid_det);
                if (r * b <= 0.0)
                    r = a = 0.0;
                else if (Math.Abs(b) < a)
                {
                    a = Math.Abs(b);
                    r = b;
                }
            }
        }
        return r;
    }

    /// <summary>
    /// Same retry scheme as the other geometric_quality, but the orderings come from
    /// FillNodeMatrix.
    /// </summary>
    public static double geometric_quality<T1>(matrix_fixed<T1> tri, uint s, vector_fixed<T> tet, uint subtet, vector_fixed<T1> dim) where T1 : new()
    {
        matrix_fixed<T1> U = new matrix_fixed<T1>(3, 3);
        FillCoefficientMatrix(tri, s, tet, 0, dim, 0, U);
        uint st;
        bool invalid_det = false;
        double r = ComputeDeterminantChecked(U, ref invalid_det); // the first determinant is computed
        double a = Math.Abs(r);
        if (invalid_det || a < 1e-10)
        {
            for (st = 1; a > 1e-12 && st < 12; st++)
            {
                FillNodeMatrix(tri, s, tet, st, U);
                double b = ComputeDeterminantChecked(U, ref invalid_det);
                if (r * b <= 0.0)
                    r = a = 0.0;
                else if (Math.Abs(b) < a)
                {
                    a = Math.Abs(b);
                    r = b;
                }
            }
        }
        return r;
    }
    public static double ComputeFaceGradient<T1>(dense2D<T1> tri, uint s, dense2D<T> tet, vector_fixed<T1> dim, vector_fixed<T1> pt1) where T1 : new()
    {
        dynamic d = tet.getAt(s + 3);
        uint n3 = d;
        matrix_fixed<T1> U = new matrix_fixed<T1>(3, 3);
        FillMatrix(tri, s, tet, U);
        VectorMath.CrossVectorSegment(dim, tri.seg(n3), pt1);
        return MeshSolver.SolveFixedMatrix(U, pt1, 2u);
    }
    /// <summary>
    /// The first three values are compared directly. The fourth candidate is (1 - sum of the three)
    /// * 0.5773502691896257. Example: values 0.2, 0.3, 0.6 sum to 1.1, giving -0.0577, which is the
    /// minimum, so 3 is chosen. Returns -1 unless the minimum is below -t2.
    /// </summary>
    public static int FindMinimumFace<T1>(vector_fixed<T1> det, double t2) where T1 : new()
    {
        dynamic d0 = det[0];
        double min = d0;
        int pt1 = 0;
        if ((dynamic)det[1] < min)
        {
            pt1 = 1;
            min = (dynamic)det[1];
        }
        if ((dynamic)det[2] < min)
        {
            pt1 = 2;
            min = (dynamic)det[2];
        }
        double sum = (dynamic)det[0] + det[1] + det[2];
        sum = (1.0 - sum) * 0.5773502691896257;
        if (sum < min)
        {
            min = sum;
            pt1 = 3;
        }
        return min < -t2 ? pt1 : (-1);
    }
    /// <summary>
    /// The gradient is written into pt1, and a degenerate result means no candidate falls below
    /// -tol. cm has no effect here.
    /// </summary>
    public static bool IsDegenerateFace<T1>(dense2D<T1> tri, uint s, dense2D<T> tet, vector_fixed<T1> dim, vector_fixed<T1> pt1, double tol, bool cm) where T1 : new()
    {
        TetrahedronElement<T>.ComputeFaceGradient(tri, s, tet, dim, pt1);
        return TetrahedronElement<T>.FindMinimumFace(pt1, tol) == (-1);
    }
    /// <summary>
    /// Walks around the edge (tr, tk) through neighbouring elements, first in one direction from pi
    /// and then, if the walk hits a boundary (uint.MaxValue), in the other direction. test becomes
    /// true only when the walk returns to pi, meaning the ring is closed.
    /// </summary>
    public static void ComputeFaceTraversal(uint tr, uint tk, uint pi, FreeColumnMatrix<T> pt, FreeColumnMatrix<T> pn, dense1D<T> pe, dense1D<T> n_pt, ref bool test)
    {
        uint s = pi;
        uint st1 = 0;
        uint st, ns, r, nr;
        st = ns = r = nr = 0;
        test = false;
        for (uint i = (uint)0; i < (uint)2 && s != uint.MaxValue; ++i)
        {
            do
            {
                st1 = pt.data_col(s);
                TetrahedronElement<T>.ComputeEdgeIndices(tr, tk, st1, pt, ref st, ref ns, ref r, ref nr);
                dynamic dl = s;
                pe.push_back(dl);
                n_pt.push_back(pt.getAt(st1 + nr));
                // On the second pass the walk runs the opposite way, so the roles of the two
                // opposite nodes are exchanged before choosing the neighbour.
                if (i == (uint)1)
                    DenseAlgorithms.Swap(ref r, ref nr);
                dynamic d = pn.functorMethod(nr, s);
                s = d;
            } while (s != uint.MaxValue && s != pi);
            if (s == pi)
            {
                test = true;
                return;
            }
            // At an open end, the last element's other opposite node is appended so the collected
            // ring includes both boundary nodes.
            n_pt.push_back(pt.getAt(st1 + r));
            if (i == (uint)0)
            {
                st1 = pt.data_col(pi);
                TetrahedronElement<T>.ComputeEdgeIndices(tr, tk, st1, pt, ref st, ref ns, ref r, ref nr);
                dynamic d = pn.functorMethod(r, pi);
                s = d;
            }
        }
    }
    /// <summary>
    /// How many of the three nodes of face are among the four nodes that start at s in tet.
    /// </summary>
    public static uint FaceMatchCount(DynamicPredicates<T> face, uint s, dense1D<T> tet)
    {
        uint count = 0;
        for (uint k = 0; k < 3; k++)
        {
            if (local_node_ID(Convert.ToUInt32(face.GetNode(k)), s, tet) != uint.MaxValue)
            {
                count++;
            }
        }
        return count;
    }
    /// <summary>
    /// Local index of face among the faces of the element whose four nodes start at s in tet:
    /// face t is the one opposite node t. uint.MaxValue when face is not a face of the element.
    /// </summary>
    public static uint Locate(DynamicPredicates<T> face, uint s, dense1D<T> tet)
    {
        if (FaceMatchCount(face, s, tet) != 3)
        {
            return uint.MaxValue;
        }
        dynamic d = tet;
        for (uint t = 0; t < 4; t++)
        {
            uint node = Convert.ToUInt32(d[s + t]);
            if (node != Convert.ToUInt32(face.GetNode(0)) && node != Convert.ToUInt32(face.GetNode(1)) && node != Convert.ToUInt32(face.GetNode(2)))
            {
                return t;
            }
        }
        return uint.MaxValue;
    }
    /// <summary>
    /// Determinant of the 3x3 matrix U filled by FillMatrix: proportional to the signed volume.
    /// </summary>
    private static double ComputeDeterminant<T1>(matrix_fixed<T1> U) where T1 : new()
    {
        return Convert.ToDouble(DynamicMatrixMath.Determinant3x3(U));
    }
    /// <summary>
    /// Same determinant; invalid_det is set when it is not a finite number.
    /// </summary>
    private static double ComputeDeterminantChecked<T1>(matrix_fixed<T1> U, ref bool invalid_det) where T1 : new()
    {
        double det = ComputeDeterminant(U);
        invalid_det = double.IsNaN(det) || double.IsInfinity(det);
        return det;
    }
    /// <summary>
    /// Determinant of the three edges from the point at storage position p0 to the points at
    /// p1, p2 and p3 of tri (three coordinates each): six times the signed volume of that
    /// tetrahedron.
    /// </summary>
    public static double ComputeDeterminant<T1>(uint p0, uint p1, uint p2, uint p3, dense2D<T1> tri) where T1 : new()
    {
        double[] u = new double[3], v = new double[3], w = new double[3];
        for (uint k = 0; k < 3; k++)
        {
            double o = Convert.ToDouble(tri.getAt(p0 + k));
            u[k] = Convert.ToDouble(tri.getAt(p1 + k)) - o;
            v[k] = Convert.ToDouble(tri.getAt(p2 + k)) - o;
            w[k] = Convert.ToDouble(tri.getAt(p3 + k)) - o;
        }
        return u[0] * (v[1] * w[2] - v[2] * w[1]) - u[1] * (v[0] * w[2] - v[2] * w[0]) + u[2] * (v[0] * w[1] - v[1] * w[0]);
    }
    private static void FillMatrix<T1>(dense2D<T1> tri, uint s, dense2D<T> tet, matrix_fixed<T1> U) where T1 : new()
    {
        FillFaceMatrix(tri, s, tet, U);
    }
    private static void FillMatrix<T1>(object tri, uint s, vector_fixed<T> tet, matrix_fixed<T1> U) where T1 : new()
    {
        FillVectorMatrix(tri, s, tet, U);
    }
    private static void FillMatrix<T1>(object tri, uint s, vector_fixed<T> tet, uint subtet, matrix_fixed<T1> U) where T1 : new()
    {
        FillNodeMatrix(tri, s, tet, subtet, U);
    }
    private static void FillMatrix<T1>(object tri, uint s, vector_fixed<T> tet, uint subtet, object tri1, uint s1, matrix_fixed<T1> U) where T1 : new()
    {
        FillCoefficientMatrix(tri, s, tet, subtet, tri1, s1, U);
    }
    /// <summary>
    /// Matches is overloaded: an edge tests edge membership, a uint tests node membership.
    /// </summary>
    internal bool Matches(Edge<T> ar) { TetrahedronElement<T> ad = this; return ad.IsNodeSubset(ar); }
    internal bool Matches(uint ar) { TetrahedronElement<T> ad = this; return ad.IsFaceValid(ar); }
    internal static bool Matches(uint ar, uint ad, object av) { return TetrahedronElement<T>.CheckFaceOrientation(ar, ad, av); }
    internal static bool Matches(Edge<T> ar, uint ad, vector_fixed<T> av) { return TetrahedronElement<T>.IsEdgeMatch(ar, ad, av); }
    internal uint CopyPermutedIndices(uint ar, uint ad, vector_fixed<T> av) { TetrahedronElement<T> at = this; return at.CopyPermutedNodesAlt(ar, ad, av); }
    internal static uint CopyPermutedIndices(uint ar, uint ad, dense2D<T> av, uint aw, dense2D<T> ax) { return TetrahedronElement<T>.CopyFaceIndicesToDense(ar, ad, av, aw, ax); }
    internal static uint CopyPermutedIndices(uint ar, uint ad, dense2D<T> av, uint aw, vector_fixed<T> ax) { return TetrahedronElement<T>.CopyFaceIndicesToVector(ar, ad, av, aw, ax); }
    internal uint CopyFaceNodesTo2(uint ar, uint ad, vector_fixed<T> av) { TetrahedronElement<T> at = this; return at.CopyFaceNodesTo(ar, ad, av); }
    internal static uint CopyFaceNodesTo(uint ar, uint ad, vector_fixed<T> av, uint aw, vector_fixed<T> ax) { return TetrahedronElement<T>.CopyFaceNodes(ar, ad, av, aw, ax); }
    internal static uint CopyFaceNodesTo<T1>(uint ar, uint ad, dense2D<T1> av, uint aw, vector_fixed<T> ax) where T1 : new() { return TetrahedronElement<T>.CopyEdgeNodesFromDense(ar, ad, av, aw, ax); }
    private static uint ResolveFace<T1>(uint t0, uint t1, uint n2, dense2D<T1> ad, dense1D<T> av) where T1 : new() { return TetrahedronElement<T>.ComputeFaceConfig(t0, t1, n2, ad, av); }
    private static uint ResolveFace(uint t0, uint t1, uint n2, vector_fixed<T> ad) { return TetrahedronElement<T>.ComputeFaceConfigVector(t0, t1, n2, ad); }
    private static uint ResolveFace<T1>(Edge<T> ar, uint ad, dense2D<T1> av, dense1D<T> aw) where T1 : new() { return TetrahedronElement<T>.FindFaceMatch(ar, ad, av, aw); }
    private static uint ResolveFace(Edge<T> ar, uint ad, vector_fixed<T> av) { return TetrahedronElement<T>.FindFaceIndex(ar, ad, av); }
    internal static double ComputeFaceDistance<T1>(dense2D<T1> ar, uint ad, dense2D<T> av, uint aw) where T1 : new() { return TetrahedronElement<T>.ComputeDistanceQualityAlt(ar, ad, av, aw); }
    internal uint CopyFacePermutedIndices(uint ar, uint ad, vector_fixed<T> av) { TetrahedronElement<T> at = this; return at.CopyPermutedNodes(ar, ad, av); }
    internal static uint CopyFacePermutedIndices(uint ar, uint ad, object av, uint aw, object ax) { return TetrahedronElement<T>.CopyFaceIndices(ar, ad, av, aw, ax); }
    internal static uint CopyFacePermutedIndices(uint ar, uint ad, vector_fixed<T> av, uint aw, vector_fixed<T> ax) { return TetrahedronElement<T>.CopyFaceNodesPermuted(ar, ad, av, aw, ax); }
    internal static uint CopyFacePermutedIndices(uint ar, uint ad, dense2D<T> av, uint aw, dense2D<T> ax) { return TetrahedronElement<T>.CopyFaceNodesPermutedDense(ar, ad, av, aw, ax); }
}
