/*
 * Builds enlarged mesh connectivity from a node coordinate array (mesh2, with 2 or 3 rows), a
 * four-row quad connectivity array (coo3) and a three-row triangle connectivity array (coo). The
 * BuildMeshWith* wrappers only supply empty arrays or a zero count before BuildMeshByDimension
 * picks a sampler and calls BuildMeshElements. That method validates every argument, then numbers
 * new nodes along each distinct edge in a shared edge-to-index dictionary. It then grows all three
 * arrays in one step and hands the work to the fill helpers. Dynamic member calls are bound lazily
 * and cached per type argument in MemberSites.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal static partial class ContourExtractor
{
    /// <summary>
    /// Returns 0 when there are no columns and -1 when a column has fewer than 3 entries.
    /// Otherwise, for each column, it swaps the first entry with the one two positions further on.
    /// For example, with begin 0 and ld 3 it swaps offsets (0,2), (3,5) and (6,8).
    /// </summary>
    public static int
    ProcessBoundaryNodes<V>( devDept.Meshing.dense2D<V> a )
        where V : new()
    {
        uint rrr_p, rrr_q;

        uint required_cols = a.cols();
        uint required_rows = a.rows();
        uint ld = a.ld();
        rrr_q = a.begin();

        // An empty array counts as success before the row check, so even a zero-row, zero-column
        // array returns 0.
        if ( required_cols == 0 ) {
            return 0;
        }

        if ( required_rows < 3 ) {
            return -1;
        }

        rrr_p = 0u;
        while ( rrr_p < required_cols )
        {
            DenseAlgorithms.SwapElements<V>
            ( rrr_q, rrr_q + 2,
                a );
            rrr_p = rrr_p + 1;
            // ld is the storage stride between columns, which can be larger than the row count.
            rrr_q = rrr_q + ld;
        }

        return 0;
    }

    /// <summary>
    /// Passes an empty ccc_y, so no preset edge indices are registered.
    /// </summary>
    public static int
    BuildMeshWithTemp<T, V>( devDept.Meshing.dense2D<T> mesh2, devDept.Meshing.dense2D<V> coo,
        uint res, uint refine )
    where T : new()
    where V : new()
    {
        devDept.Meshing.dense2D<V> ccc_l = new devDept.Meshing.dense2D<V>();
        return BuildMeshWithBuffer<T, V>( mesh2, coo, res, refine, ccc_l );
    }

    /// <summary>
    /// Passes an empty quad array and ref_map 0, so only triangles and their edges are refined.
    /// </summary>
    public static int
    BuildMeshWithBuffer<T, V>( devDept.Meshing.dense2D<T> mesh2, devDept.Meshing.dense2D<V> coo,
        uint res, uint refine, devDept.Meshing.dense2D<V> ccc_m )
    where T : new()
    where V : new()
    {
        devDept.Meshing.dense2D<V> meshingEdgeT = new devDept.Meshing.dense2D<V>();
        return BuildMeshWithWorkVector<T, V>( mesh2, meshingEdgeT, coo,
            res, 0, refine, ccc_m );
    }

    public static int
    BuildMeshWithWorkVector<T, V>( devDept.Meshing.dense2D<T> mesh2, devDept.Meshing.dense2D<V> coo3,
        devDept.Meshing.dense2D<V> coo, uint res, uint ref_map, uint refine,
        devDept.Meshing.dense2D<V> ccc_y )
    where T : new()
    where V : new()
    {
        devDept.Meshing.dense1D<T> mesh = new devDept.Meshing.dense1D<T>();
        return BuildMeshByDimension<T, V>( mesh2, coo3, coo, res, ref_map, refine, ccc_y, mesh );
    }

    /// <summary>
    /// The row count of mesh2 selects the sampler. Any count other than 2 or 3 returns -1 without
    /// building anything.
    /// </summary>
    public static int
    BuildMeshByDimension<T, V>( devDept.Meshing.dense2D<T> mesh2, devDept.Meshing.dense2D<V> coo3,
            devDept.Meshing.dense2D<V> coo, uint res, uint ref_map, uint refine,
            devDept.Meshing.dense2D<V> ccc_y, devDept.Meshing.dense1D<T> mesh )
    where T : new()
    where V : new()
    {
        uint elType = mesh2.rows();
        int retVal = -1;

        ResizableVector<T> ccc_m;

        switch ( elType )
        {
            case 2:
            {
                ccc_m = new ResizableVector<T>( new SegmentSampler( 2u ) );
                retVal = BuildMeshElements<T, V>( mesh2, coo3, coo, res, ref_map, refine, ccc_y,
                    ccc_m );
                break;
            }
            case 3:
            {
                ccc_m = new ResizableVector<T>( new SegmentSampler( 3u ) );
                retVal = BuildMeshElements<T, V>( mesh2, coo3, coo, res, ref_map, refine, ccc_y,
                    ccc_m );
                break;
            }
        }

        return ( retVal );
    }

    /// <summary>
    /// Return codes are 0 for success or nothing to do, -1 for a bad coordinate row count, -2 or -3
    /// for invalid quad or triangle connectivity, -5 for a non-square ref_map, -6 for a bad refine,
    /// -7 for a malformed ccc_y, and -199 when resizing fails.
    /// </summary>
    public static int 
    BuildMeshElements<T, V>( devDept.Meshing.dense2D<T> mesh2, devDept.Meshing.dense2D<V> coo3,
            devDept.Meshing.dense2D<V> coo, uint res, uint ref_map, uint refine,
            devDept.Meshing.dense2D<V> ccc_y, ResizableVector<T> ccc_m )
        where T : new()
        where V : new()
    {
        uint eqn_space2, num_nodes;
        uint elSize, tmp;
        uint nels;
        bool resized;

        DynamicPredicates<V> predicates = new DynamicPredicates<V>();

        nels = coo3.cols();

        eqn_space2 = coo.cols();

        elSize = mesh2.rows();

        num_nodes = mesh2.cols();

        // tmp is the next free node index. Edge numbering advances it, and it later sets where the
        // interior nodes begin.
        tmp = num_nodes;

        System.Collections.Generic.
        Dictionary<Edge<V>,uint> ref1_re_map = new System.Collections.
        Generic.Dictionary<Edge<V>,uint>
            ( new Edge<V>.EdgeHashTable( 8 ) );

        if ( (nels + eqn_space2) == 0 ) {
            return 0;
        }

        // With no edge, quad or triangle refinement requested, the arrays are left untouched.
        if ( (res == 0) && (ref_map == 0) && (refine == 0) ) {
            return 0;
        }

        if ( (mesh2.rows() != 2) && (mesh2.rows() != 3) ) {
            return ( -1 );
        }

        if ( !MeshArrayHelpers.ValidateElements<V>( coo3, devDept.Meshing.element_type.CM2_FACEQ4, num_nodes )
             ) {
            return ( -2 );
        }
        
        if ( !MeshArrayHelpers.ValidateElements<V>( coo, devDept.Meshing.element_type.CM2_FACET3, num_nodes )
             ) {
            return ( -3 );
        }

        // ref_map must be a perfect square. 4 gives 2*2 == 4 and passes, while 2 gives
        // 2.0000000000000004 and returns -5.
        if ( (Math.Sqrt( (double)ref_map ) * Math.Sqrt( (double)ref_map )) != ref_map ) {
            return ( -5 );
        }

        if ( (refine != 0) && (refine != 1) && (refine != 3) ) {
            return ( -6 );
        }

        if ( !ccc_y.empty() )
        {
            // Each preset column holds two edge end nodes, an index in row 2, and res further
            // rows.
            if ( ccc_y.rows() != (2 + res) ) {
                return ( -7 );
            }
            if ( !MeshArrayHelpers.CheckColumnsValid<V>( ccc_y, num_nodes ) ) {
                return ( -7 );
            }
        }

        if ( res > 0u )
        {
            // Preset edges go into the map first, so NumberEdgeNodes skips them and they keep
            // their given index.
            RegisterFaceIndices<V>( ccc_y, ref1_re_map );
            NumberEdgeNodes<V>( coo3, res, ref tmp, ref1_re_map );
            // Quads and triangles share one map, so an edge used by both gets a single block of
            // res nodes.
            NumberEdgeNodes<V>( coo, res, ref tmp, ref1_re_map );
        }

        object fill = 0d;

        // Row counts grow by res nodes per edge plus interior nodes. For example, res=1,
        // ref_map=1, refine=0 gives 9 quad rows and 6 triangle rows. The && stops at the first
        // failed resize.
        resized = coo3.resize( 4u + (4u * res) + ref_map, nels ) &&
                  coo.resize( 3u + (3u * res) + refine, eqn_space2 ) &&
                  InvokeMeshMember<T>( mesh2, elSize,
                      tmp + (ref_map * nels) + (refine * eqn_space2), fill );

        // On failure all three arrays go back to their base row counts and the original node
        // count.
        if ( !resized )
        {
            coo3.resize( 4u, nels );
            coo.resize( 3u, eqn_space2 );
            mesh2.resize( elSize, num_nodes );
            return ( -199 );
        }

        if ( res > 0 )
        {
            InterpolateMeshValues<T, V>( mesh2, res, num_nodes, ref1_re_map, ccc_m );
            SweepGrid<V>( ref1_re_map, res, coo, predicates );
        }

        if ( ref_map > 0 ) {
            // Quad interior nodes start at tmp, right after all edge nodes.
            ProcessColumns<T, V>( mesh2, coo3, res, ref_map, tmp, ccc_m );
        }

        if ( refine > 0 ) {
            // Triangle interior nodes start after the ref_map nodes of every quad.
            InterpolateColumns<T, V>( mesh2, coo, res, refine, tmp + (ref_map * nels), ccc_m );
        }

        return ( 0 );
    }

    /// <summary>
    /// Walks each column's entries as a closed loop, taking edges (k, k+1 mod rows). Each unseen
    /// edge receives the current nels, and nels then advances by dest_ld. For example, with nels=4
    /// and dest_ld=2, a triangle a,b,c gives (a,b)=4, (b,c)=6 and (c,a)=8, leaving nels at 10.
    /// </summary>
    public static void
    NumberEdgeNodes<V>( devDept.Meshing.dense2D<V> coo, uint dest_ld, ref uint nels,
        System.Collections.Generic.
        Dictionary<Edge<V>,uint> ref1_re_map )
    where V : new()
    {
        Edge<V> Q;
        uint idx;
        uint num_els, els_num;

        els_num = coo.cols();
        num_els = coo.rows();

        Q = new Edge<V>();

        for ( idx = 0; idx < els_num; idx++ )
        {
            for ( uint k = 0; k < num_els; k++ )
            {
                Q = new Edge<V>();
                Q.SetNode( 0, coo.functorMethod( k, idx ) );
                Q.SetNode( 1, coo.functorMethod( (k + 1) % num_els, idx ) );

                // Whether a reversed edge matches depends on the comparer given to the dictionary.
                if ( !ref1_re_map.ContainsKey( Q ) )
                {
                    ref1_re_map[Q] = nels;
                    nels = nels + dest_ld;
                }
            }
        }
    }

    /// <summary>
    /// Works like NumberEdgeNodes, but the six side edges of each column come from the
    /// TetrahedronElement helper. It also queries the maps through dynamic member calls, so any map
    /// type providing those members is accepted.
    /// </summary>
    public static void
    AssignNodeIndices<V>( devDept.Meshing.dense2D<V> coo, uint dest_ld, ref uint nels,
        object ref1_re_map, object ref2_re_map )
    where V : new()
    {
        Edge<V> Q;
        uint idx, side;
        uint col_start, num_sides;
        uint els_num = coo.cols();

        num_sides = Convert.ToUInt32( (TetrahedronElement<V>.SideCount)6 );

        for ( idx = 0; idx < els_num; idx++ )
        {
            col_start = coo.data_col( idx );

            for ( side = 0; side < num_sides; side++ )
            {
                Q = new Edge<V>();
                TetrahedronElement<V>.CopyEdgeNodesFromDense<V>( side, col_start, coo, 0, Q.nodes() );

                // The dynamic result is converted to bool at runtime by the negation.
                if ( !InvokeEdgeMapMember<V>( ref1_re_map, Q ) )
                {
                    if ( !InvokeIndexMapMember<V>( ref1_re_map, nels ) )
                    {
                        ((dynamic)ref1_re_map)[Q] = nels;
                        nels = nels + dest_ld;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads rows 0 and 1 as edge end nodes and row 2 as that edge's index. A later column with the
    /// same edge overwrites the earlier one.
    /// </summary>
    public static void
    RegisterFaceIndices<V>( devDept.Meshing.dense2D<V> ccc_y,
        System.Collections.Generic.
        Dictionary<Edge<V>,uint> ref1_re_map )
    where V : new()
    {
        uint num_els;
        Edge<V> Q;

        num_els = ccc_y.cols();

        for ( uint idx = 0; idx < num_els; idx++ )
        {
            Q = new Edge<V>();
            Q.SetNode( 0, ccc_y.functorMethod( 0, idx ) );
            Q.SetNode( 1, ccc_y.functorMethod( 1, idx ) );

            dynamic raw_index = ccc_y.functorMethod( 2, idx );
            // The dynamic value is converted to uint at runtime, so an entry that cannot convert
            // throws at this point.
            uint index_t = raw_index;
            ref1_re_map[Q] = index_t;
        }
    }

    /// <summary>
    /// Calls a runtime-bound member on mesh2 with the row count, column count and fill value. Fill
    /// is bound by its runtime type, while the other arguments use their compile-time types.
    /// </summary>
    private static dynamic
    InvokeMeshMember<T>( devDept.Meshing.dense2D<T> mesh2, uint rows, uint cols, object fill )
    where T : new()
    {
        // The call site is created on first use and reused afterwards.
        if ( MemberSites<T>.MeshMember == null )
        {
            MemberSites<T>.MeshMember =
                CallSite<Func<CallSite, devDept.Meshing.dense2D<T>, uint, uint, object, object>>.Create(
                    Binder.InvokeMember( CSharpBinderFlags.None, BinderNames.itd( -100425248 ), null,
                        typeof( ContourExtractor ),
                        new CSharpArgumentInfo[] {
                            CSharpArgumentInfo.Create( CSharpArgumentInfoFlags.UseCompileTimeType, null ),
                            CSharpArgumentInfo.Create( CSharpArgumentInfoFlags.UseCompileTimeType, null ),
                            CSharpArgumentInfo.Create( CSharpArgumentInfoFlags.UseCompileTimeType, null ),
                            CSharpArgumentInfo.Create( CSharpArgumentInfoFlags.None, null ) } ) );
        }

        return MemberSites<T>.MeshMember.Target( MemberSites<T>.MeshMember, mesh2, rows, cols, fill );
    }

    private static dynamic
    InvokeEdgeMapMember<V>( object edge_map, Edge<V> edge )
    where V : new()
    {
        if ( MemberSites<V>.EdgeMember == null )
        {
            MemberSites<V>.EdgeMember =
                CallSite<Func<CallSite, object, Edge<V>, object>>.Create(
                    Binder.InvokeMember( CSharpBinderFlags.None, BinderNames.itd( -100425235 ), null,
                        typeof( ContourExtractor ),
                        new CSharpArgumentInfo[] {
                            CSharpArgumentInfo.Create( CSharpArgumentInfoFlags.None, null ),
                            CSharpArgumentInfo.Create( CSharpArgumentInfoFlags.UseCompileTimeType, null ) } ) );
        }

        return MemberSites<V>.EdgeMember.Target( MemberSites<V>.EdgeMember, edge_map, edge );
    }

    private static dynamic
    InvokeIndexMapMember<V>( object edge_map, uint index )
    where V : new()
    {
        if ( MemberSites<V>.IndexMember == null )
        {
            MemberSites<V>.IndexMember =
                CallSite<Func<CallSite, object, uint, object>>.Create(
                    Binder.InvokeMember( CSharpBinderFlags.None, BinderNames.itd( -100425277 ), null,
                        typeof( ContourExtractor ),
                        new CSharpArgumentInfo[] {
                            CSharpArgumentInfo.Create( CSharpArgumentInfoFlags.None, null ),
                            CSharpArgumentInfo.Create( CSharpArgumentInfoFlags.UseCompileTimeType, null ) } ) );
        }

        return MemberSites<V>.IndexMember.Target( MemberSites<V>.IndexMember, edge_map, index );
    }

    /// <summary>
    /// Being generic, this class holds a separate set of cached call sites for each type argument.
    /// </summary>
    private static class MemberSites<T>
    where T : new()
    {
        public static CallSite<Func<CallSite, devDept.Meshing.dense2D<T>, uint, uint, object, object>> MeshMember;
        public static CallSite<Func<CallSite, object, Edge<T>, object>> EdgeMember;
        public static CallSite<Func<CallSite, object, uint, object>> IndexMember;
    }
}
