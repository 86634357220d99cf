/*
 * Moves nodes to new positions and walks tetrahedral elements face by face for a mesh refiner,
 * with every test done through the Mesh and Criterion members. SplitNodes tries to move each
 * listed node toward one of two targets and keeps an edge set in step with each move. TracePath
 * and FloodRegion start from the elements around an edge's front node and cross faces that pass
 * the Criterion test, walking toward the back node. Both walks reset and use the shared
 * Mesh.Flags2 tags, so they cannot run nested or interleaved. A face is written as one number,
 * element times face count plus local side. IsEdgeAcceptable applies a length test and then has
 * TryAddTriangles build and score three candidate elements around a shared face.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ann = devDept.Meshing;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new()
{
    public uint SplitNodes( System.Collections.Generic.List<Edge<T1>> edges, ann.dense1D<T1> frontNodes, ann.dense1D<T1> backNodes, ann.dense1D<T1> nodes, ann.vector_fixed<T0> frontTarget, ann.vector_fixed<T0> backTarget, ann.dense1D<T1> shellBuffer, ann.dense1D<T0> coordinateBuffer, ann.dense1D<T1> elementBuffer, System.Collections.Generic.HashSet<Edge<T1>> edgeSet )
    {
        if ( nodes.empty() ) return 0;
        // read advances once per node and write only for nodes that stay, so kept nodes are packed
        // at the front of the list.
        uint node, write, index, total = nodes.GetRowCount(), read = nodes.begin();
        write = read;
        System.Collections.Generic.List<Edge<T1>> frontEdges = new System.Collections.Generic.List<Edge<T1>>(),
            backEdges = new System.Collections.Generic.List<Edge<T1>>();
        edgeSet.Clear();
        // Copying the edges into a hash set drops duplicates, so the list rebuilt at the end holds
        // each edge once.
        Domain.VisitListRange( 0, ( uint ) edges.Count, edges, new Domain.HashSetCollector<T1>( edgeSet ) );
        for ( index = 0; index < total; ++index )
        {
            bool preferFront = false;
            dynamic entry = nodes.getAt( read ), value, front, back;
            node = entry;
            ++read;
            frontEdges.Clear();
            backEdges.Clear();
            // The whole edge set is scanned for every node. An edge whose front entry is the node
            // goes only to frontEdges, even if its back entry matches too.
            foreach ( var edge in edgeSet )
            {
                front = edge.FrontEntry();
                back = edge.BackEntry();
                if ( node == front )
                    frontEdges.Add( edge );
                else if ( node == back )
                    backEdges.Add( edge );
            }
            // A tie counts for the front, so a node with no matching edges tries frontTarget
            // first.
            preferFront = frontEdges.Count >= backEdges.Count;
            value = node;
            // The preferred target is tried first, then the other one. When preferFront is true
            // and the front move fails, the third branch is skipped because the front was already
            // tried.
            if ( preferFront && __move_node( node, frontTarget, shellBuffer, coordinateBuffer, elementBuffer ) )
            {
                // After a move, the edges on the side the node went to are handed to Domain.RemoveListItemsFromSet
                // and the other side's edges go back into the set, keeping the set in step with
                // where the node now lies.
                Domain.RemoveListItemsFromSet( frontEdges, edgeSet );
                Domain.VisitListRange( 0, ( uint ) backEdges.Count, backEdges, new Domain.HashSetCollector<T1>( edgeSet ) );
                value = node;
                frontNodes.push_back( value );
            }
            else if ( __move_node( node, backTarget, shellBuffer, coordinateBuffer, elementBuffer ) )
            {
                Domain.RemoveListItemsFromSet( backEdges, edgeSet );
                Domain.VisitListRange( 0, ( uint ) frontEdges.Count, frontEdges, new Domain.HashSetCollector<T1>( edgeSet ) );
                value = node;
                backNodes.push_back( value );
            }
            else if ( !preferFront && __move_node( node, frontTarget, shellBuffer, coordinateBuffer, elementBuffer ) )
            {
                Domain.RemoveListItemsFromSet( frontEdges, edgeSet );
                Domain.VisitListRange( 0, ( uint ) backEdges.Count, backEdges, new Domain.HashSetCollector<T1>( edgeSet ) );
                value = node;
                frontNodes.push_back( value );
            }
            else
            {
                // No move succeeded, so the node is written at the write position and stays in the
                // list.
                value = node;
                nodes.insert( write, value );
                write++;
            }
        }
        // write equals read only when every node stayed, and then the edges and node list are left
        // untouched.
        if ( write == read ) return 0;
        // Cuts the list to the kept nodes. With five nodes of which two moved, write ends three
        // past begin and the list is resized to three.
        nodes.resize( write - nodes.begin() );
        edges.Clear();
        // The edge list is rebuilt from the set changed by the moves and then sorted, so callers
        // get it in EdgeLessComparer order.
        Domain.CopyHashSetToList( edgeSet, edges, new TetrahedronElement<T1>() );
        edgeSet.Clear();
        edges.Sort( 0, edges.Count, new Edge<T1>.EdgeLessComparer() );
        // Returns the number of moved nodes, which is 2 in the five-node example.
        return total - nodes.GetRowCount();
    }
    public int TracePath( Edge<T1> edge, double tolerance, ann.dense1D<T1> path, ann.dense1D<T1> shell )
    {
        dynamic frontEntry, backEntry;
        frontEntry = edge.FrontEntry();
        backEntry = edge.BackEntry();
        // current holds the encoded face being crossed. uint.MaxValue means no face has been found
        // yet.
        uint startNode = frontEntry, endNode = backEntry, sideCount, current = uint.MaxValue, localNode, elementIndex, neighbor, boundary;
        EpochTagSet tags = Mesh.Flags2;
        ann.dense1D<T1> elements = shell;
        TetrahedronElement<T1> element = new TetrahedronElement<T1>();
        DynamicPredicates<T1> facet = new DynamicPredicates<T1>();
        uint position, side;
        dynamic step, entry;
        bool flag = false;
        sideCount = System.Convert.ToUInt32( TetrahedronElement<T1>.SideCount.Faces );
        path.clear();
        // Only the elements around the start node are candidates for the first face of the walk.
        Mesh.get_node_shell( startNode, elements, ref flag, uint.MaxValue );
        for ( position = elements.begin(); position != elements.end(); position++ )
        {
            entry = elements.getAt( position );
            elementIndex = entry;
            element = Mesh.GetRow( elementIndex );
            localNode = element.local_node_ID( startNode );
            element.CopyPermutedNodesFromAlt( localNode, facet );
            // Returns 2 when the facet for the start node already holds the end node. No path is
            // built in that case.
            if ( facet.FindNodeIndex( endNode ) != uint.MaxValue )
                return 2;
            if ( facet.TryRefine( Criterion, edge, tolerance, false ) )
            {
                // Encodes the face as element times face count plus side. With a count of 4,
                // element 7 side 2 gives 30, and 30 / 4 and 30 % 4 give back 7 and 2.
                current = elementIndex * sideCount + localNode;
                break;
            }
        }
        // -1 means no face around the start node passed TryRefine.
        if ( current == uint.MaxValue )
            return -1;
        tags.reset( 1 );
        // The start element is tagged so the walk cannot come back into it.
        tags.tag( current / sideCount );
        while ( current != uint.MaxValue )
        {
            elementIndex = current / sideCount;
            localNode = current % sideCount;
            neighbor = Mesh.neighbor( elementIndex, localNode );
            // The walk reached the mesh boundary without finding the end node.
            if ( neighbor == uint.MaxValue )
                return -1;
            step = current;
            // The face is recorded before the revisit check, so on a -1 return path can hold a
            // partial walk.
            path.push_back( step );
            // A neighbour that is already tagged means the walk would loop, so it stops with -1.
            if ( tags.is_tagged( neighbor ) )
                return -1;
            tags.tag( neighbor );
            element = Mesh.GetRow( neighbor );
            // The walk ends once it enters an element that holds the end node, and the last
            // crossed face is the last entry in path.
            if ( element.local_node_ID( endNode ) != uint.MaxValue )
                break;
            // The face shared with the element just left is skipped, so the walk never turns
            // straight back.
            boundary = Mesh.find_boundary( neighbor, elementIndex );
            current = uint.MaxValue;
            // Only the first passing face is followed, so TracePath builds one chain of faces and
            // does not branch.
            for ( side = 0; side < sideCount; )
            {
                if ( side != boundary )
                {
                    element.CopyPermutedNodesFromAlt( side, facet );
                    if ( facet.TryRefine( Criterion, edge, tolerance, false ) )
                    {
                        current = neighbor * sideCount + side;
                        break;
                    }
                }
                side += 1;
            }
            if ( current == uint.MaxValue )
                return -1;
        }
        return 1;
    }
    public int FloodRegion( Edge<T1> edge, double tolerance, ann.dense1D<T1> region, bool skipConstrained )
    {
        dynamic frontEntry, backEntry;
        frontEntry = edge.FrontEntry();
        backEntry = edge.BackEntry();
        uint startNode = frontEntry, endNode = backEntry, elementIndex, sideCount;
        EpochTagSet tags = Mesh.Flags2;
        ann.dense1D<T1> shell = new ann.dense1D<T1>();
        TetrahedronElement<T1> element = new TetrahedronElement<T1>();
        ann.dense1D<uint> pending = new ann.dense1D<uint>();
        DynamicPredicates<T1> facet = new DynamicPredicates<T1>();
        uint neighbor;
        uint position, side, localNode, code, boundary;
        dynamic entry, step;
        bool flag = false;
        sideCount = System.Convert.ToUInt32( TetrahedronElement<T1>.SideCount.Faces );
        region.clear();
        // Every face of the start node's shell that passes TryRefine seeds the flood, not only the
        // first one as in TracePath.
        Mesh.get_node_shell( startNode, shell, ref flag, uint.MaxValue );
        for ( position = shell.begin(); position != shell.end(); position++ )
        {
            entry = shell.getAt( position );
            elementIndex = entry;
            element = Mesh.GetRow( elementIndex );
            localNode = element.local_node_ID( startNode );
            element.CopyPermutedNodesFromAlt( localNode, facet );
            if ( facet.FindNodeIndex( endNode ) != uint.MaxValue )
                return 2;
            if ( facet.TryRefine( Criterion, edge, tolerance, false ) )
                pending.push_back( elementIndex * sideCount + localNode );
        }
        if ( pending.empty() )
            return -1;
        tags.reset( 1 );
        // The whole start shell is tagged, so no shell element is ever expanded from a neighbour.
        tags.tag( shell.begin(), shell.end(), shell );
        while ( !pending.empty() )
        {
            // pending is used as a stack, so the region is explored depth first and the order of
            // region follows that.
            code = pending.back();
            pending.pop_back();
            elementIndex = code / sideCount;
            localNode = code % sideCount;
            neighbor = Mesh.neighbor( elementIndex, localNode );
            // Faces with no neighbour are dropped without being added to region.
            if ( neighbor != uint.MaxValue )
            {
                if ( skipConstrained )
                {
                    Mesh.GetRow( elementIndex ).CopyPermutedNodesFromAlt( localNode, facet );
                    // With skipConstrained set, a constrained face is neither recorded nor
                    // crossed, so the flood stops at it.
                    if ( Mesh.is_constrained( facet ) )
                        continue;
                }
                step = code;
                region.push_back( step );
                // A face into an element that is already tagged is still recorded, but that
                // element is expanded only once.
                if ( !tags.is_tagged( neighbor ) )
                {
                    tags.tag( neighbor );
                    element = Mesh.GetRow( neighbor );
                    boundary = Mesh.find_boundary( neighbor, elementIndex );
                    // The base code for the neighbour's faces. Adding a side index gives each
                    // face's code.
                    code = neighbor * sideCount;
                    for ( side = 0; side < sideCount; )
                    {
                        if ( side != boundary )
                        {
                            element.CopyPermutedNodesFromAlt( side, facet );
                            if ( facet.TryRefine( Criterion, edge, tolerance, false ) )
                                pending.push_back( code + side );
                        }
                        side += 1;
                    }
                }
            }
        }
        return 1;
    }
    public bool IsEdgeAcceptable( uint firstElement, uint firstSide, uint secondElement, uint secondSide, Edge<T1> edge, double minLength, ann.dense2D<T1> triangles, ann.dense1D<T0> values )
    {
        bool accepted;
        uint firstNode, secondNode;
        TetrahedronElement<T1> first = Mesh.GetRow( firstElement ), second = Mesh.GetRow( secondElement );
        firstNode = first.GetNodeId( firstSide );
        secondNode = second.GetNodeId( secondSide );
        ann.vector_fixed<T0> parameters = new ann.vector_fixed<T0>( 3 );
        accepted = true;
        // The length test runs only when neither node is an endpoint of the edge.
        if ( edge.local_node_ID( firstNode ) == uint.MaxValue && edge.local_node_ID( secondNode ) == uint.MaxValue )
            accepted = edge.ComputeSegmentParameters( Criterion, new Edge<T1>( firstNode, secondNode ), parameters ) > minLength * minLength;
        if ( accepted )
            accepted = TryAddTriangles( firstElement, firstSide, secondElement, secondSide, triangles, values );
        return accepted;
    }
    /// <summary>
    /// Two-to-three flip: the face shared by firstElement (its side firstSide) and secondElement
    /// is replaced by the edge joining their opposite nodes, with one element per side of the
    /// face. The elements go to triangles and their qualities to values; on a non-positive quality,
    /// or when the two elements share a second face, false is returned and both are left as they
    /// were.
    /// </summary>
    private bool TryAddTriangles( uint firstElement, uint firstSide, uint secondElement, uint secondSide, ann.dense2D<T1> triangles, ann.dense1D<T0> values )
    {
        // The earlier sizes are saved so that a failed attempt can cut values back to its length
        // on entry.
        uint cols = triangles.cols(), count = values.GetRowCount();
        TetrahedronElement<T1> first = Mesh.GetRow( firstElement ), second = Mesh.GetRow( secondElement );
        uint firstNode = first.GetNodeId( firstSide ), secondNode = second.GetNodeId( secondSide );
        TetrahedronElement<T1> candidate = new TetrahedronElement<T1>();
        DynamicPredicates<T1> face = new DynamicPredicates<T1>();
        bool valid = true;
        for ( uint side = 0u; valid && side < 4u; side++ )
        {
            if ( side != firstSide )
            {
                uint neighbor = Mesh.neighbor( firstElement, side );
                // A side of the first element blocks the flip when the element across it is found
                // next to secondElement, meaning find_boundary returns a side below 4.
                valid = neighbor == uint.MaxValue || !( Mesh.find_boundary( secondElement, neighbor ) < 4u );
            }
        }
        first.CopyPermutedNodesFromAlt( firstSide, face );
        // The three candidates pair both opposite nodes with each pair of neighbouring face nodes
        // in turn. At k = 2 the pair is face nodes 2 and 0.
        for ( uint k = 0u; valid && k < 3u; k++ )
        {
            candidate.SetNodeValue( 0u, firstNode );
            candidate.SetNodeValue( 1u, secondNode );
            candidate.SetNodeValue( 2u, face.GetNode( k ) );
            candidate.SetNodeValue( 3u, face.GetNode( ( k + 1u ) % 3u ) );
            double quality = Mesh.EvaluateAt( candidate );
            // The candidate and its quality are pushed before the check, so the failing candidate
            // is in the output until the rollback below.
            triangles.__push_back( candidate.nodes(), 1u );
            values.push_back( ( dynamic )quality );
            // A quality of 1e-12 or less ends the loop and marks the flip invalid.
            valid = quality > 1e-12;
        }
        if ( !valid )
        {
            triangles.resize( triangles.rows(), cols );
            // values goes back to the length it had on entry.
            values.resize( count );
        }
        return valid;
    }
}
