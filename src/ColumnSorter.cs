/*
 * Produces a node ordering for a grid together with its inverse permutation. BuildStructure fills
 * the order by walking the grid, and AccumulateIntoDense inverts that order and appends any nodes
 * the walk left out.
 */
#pragma warning disable 429

using System;

using devDept.Meshing;

internal sealed class ColumnSorter
{

public ColumnSorter()
{
}

public void
AccumulateIntoDense<V>( Grid<V> grid, dense1D<V> order, dense1D<V> inverse, bool reverse )
where V : new()
{
    uint k, pos;
    uint nodeCount = grid.NodeCount();
    uint ordered;
    uint it;
    dynamic next;
    dynamic unset = uint.MaxValue;

    // Every slot starts at uint.MaxValue, so nodes absent from the order can be found afterwards.
    inverse.clear();
    inverse.resize( nodeCount, unset );
    BuildStructure( grid, order, reverse );

    ordered = order.GetRowCount();

    it = order.begin();
    pos = inverse.begin();

    for ( k = 0U; k < ordered; k++ )
    {
        dynamic entry = order.getAt( it );
        dynamic index = k;

        inverse.insert( pos + entry, index );
        it++;
    }

    // Nodes missing from the order are appended in index order and numbered after it. Example: 5
    // nodes with order [3,1,4] give inverse [unset,1,unset,0,2], then nodes 0 and 2 are appended
    // and receive 3 and 4.
    if ( ordered < nodeCount )
    {
        pos = inverse.begin();
        next = ordered;

        for ( k = 0U; k < nodeCount; k++ )
        {
            if ( inverse.getAt( pos ) == unset )
            {
                dynamic index = k;

                order.push_back( index );
                inverse.insert( pos, next++ );
            }
            pos++;
        }
    }
}

public void
BuildStructure<V>( Grid<V> grid, dense1D<V> order, bool reverse )
where V : new()
{
    dense1D<V> marks;
    uint remaining, pos;
    uint nodeCount = grid.NodeCount();
    Tuple<uint, uint> range = new Tuple<uint, uint>( 0U, 0U );
    uint cursor = 0U;
    NodeWalker<V> walker;

    marks = new dense1D<V>();
    order.clear();
    order.reserve( nodeCount, 1U );

    remaining = nodeCount;

    // With no nodes the order stays empty. Otherwise degree-0 nodes are marked uint.MaxValue and
    // dropped from the count the traversal must reach.
    if ( remaining == 0U )
    {
        return;

    }
    else
    {
        grid.GetDegrees( marks );
        pos = marks.begin();

        for ( uint k = 0U; k < nodeCount; k++ )
        {
            dynamic mark = marks.getAt( pos );

            if ( mark == 0 )
            {
                dynamic unset = uint.MaxValue;

                marks.insert( pos, unset );
                remaining--;
            }
            pos++;
        }
    }

    walker = new NodeWalker<V>( grid, marks, order );

    // Each pass takes a new start range from the marks and subtracts the nodes the walker reaches,
    // until every counted node is covered.
    while ( remaining > 0U )
    {
        range = new Tuple<uint, uint>( VectorMath2.DenseLength( marks ), range.Item2 );
        RegionCounter.ExpandRange( grid, marks, ref range, ref cursor );
        remaining -= RegionCounter.CountReachableNodes( grid, range.Item1, walker );
    }

    // Reversal runs over the whole order in place, after traversal ends.
    if ( reverse )
    {
        DenseAlgorithms.ReverseRangeChecked( order.begin(), order.end(), order );
    }
}

}
