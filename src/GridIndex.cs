/*
 * Keeps a binary tree of point indices over a shared grid of coordinates, where each tree column
 * holds a point index plus left and right child column indices, and uint.MaxValue marks a missing
 * child. insert walks from the root at column 0, compares one coordinate per level with the axis
 * cycling through dimension, and links the new column under the last node it visits. A point index
 * that is already in the tree is not added again. CollectCells walks the same tree with a min/max
 * box and skips subtrees whose split value lies outside the box on the current axis. The grid must
 * be set before inserting, since insert rejects a null grid.
 */
using System;
using devDept.Meshing;

/** 
 * data structure based on bsp (binary space partition) tree, it builds a tree with the nearest vertices to each other
 **/
internal sealed class GridIndex<T> where T : new()
{
    /*shared*/ private dense2D<T> points;
    /*shared*/ private uint dimension;

    /*own*/    private FreeColumnMatrix<uint> tree = new FreeColumnMatrix<uint>((uint)3);
    /*own*/    private UnsignedCounter counter = new UnsignedCounter((uint)1);

    public GridIndex()
    {
        points = null;
    }
    public GridIndex(dense2D<T> points, uint dimension)
    {
       this.points = points;
       this.dimension = dimension;
    }
    public dense2D<T> GetGrid()
    {
       return points;
    }

    public bool Contains(uint index)
    {
       return tree.ReserveCell((uint)3, index);
    }

    // number of elements in structure
    public uint size()
    {
       return tree.cols();
    }
    public uint Capacity()
    {
       return tree.cols_capacity();
    }
    public bool IsEmpty()
    {
       return tree.cols() == 0;
    }
    // clears all structures and sets size to 0
    public void Compact()
    {
       tree.ClearPreserving();
    }
    // cut capacity to needs
    public void Shrink()
    {
       tree.ClearFully();
    }
    /// <summary>
    /// The grid reference and dimension are shared with other, while the tree goes through
    /// DeepCopyFrom.
    /// </summary>
    public void CopyFrom(GridIndex<T> other)
    {
       this.points = other.points;
       this.dimension = other.dimension;
       this.tree.DeepCopyFrom(other.tree);
    }

    public bool insert(uint index)
    {
        // Rejects indices past the grid's column count; index names a column of points, not a tree
        // node.
        if(this.points == null || index >= this.points.cols())
           return false;
        bool isNew;
        uint axis, node, parent, side, newNode;
        uint stride = this.points.ld();
        uint baseOffset = this.points.data();

        uint nodeOffset, nodePoint;
        // The coordinates of point index start at data() plus index times the leading dimension
        // ld(), so the coordinate on axis sits at pointOffset + axis.
        uint pointOffset = baseOffset + index * stride;

        // The column is reserved before the walk and starts as a leaf, with both children set to
        // uint.MaxValue.
        newNode = tree.AcquireColumnIndex(new vector_fixed<uint>(index, uint.MaxValue, uint.MaxValue));


        uint treeBase = tree.data();

        axis = 0;
        node = 0;
        parent = uint.MaxValue;
        side = uint.MaxValue;
        isNew = true;
        
        // A missing child reads uint.MaxValue, which is never below newNode, so the walk stops at
        // a leaf; for the first element parent stays uint.MaxValue and nothing is linked.
        while(isNew && node < newNode)
        {
            parent = node;
            nodeOffset = treeBase + 3 * node;
            nodePoint = tree.getAt(nodeOffset);
            isNew = (nodePoint != index);
            uint otherOffset = baseOffset + nodePoint * stride;
            // A smaller coordinate goes to row 1 (left) and an equal or larger one to row 2
            // (right); e.g. with dimension 2 and root (3,4), inserting (1,9) compares 1<3 on axis
            // 0 and goes left, and the next level compares on axis 1.
            if((dynamic)this.points.getAt(pointOffset + axis) < this.points.getAt(otherOffset + axis))
            {
                side = 1;
            }
            else
            {
                side = 2;
            }
            node = tree.getAt(nodeOffset + side);
            axis = (axis + 1) % dimension;
        }
        if(isNew && parent != uint.MaxValue) // not inside but parent found -> insert new element into vecMultiArray
        {
            // Stores newNode in row side of the parent column, so it hangs there as that child.
            tree.insertAt(side, parent, newNode);
        }
        if(!isNew) // element already inside vecMultiArray
        {
            // The index was already in the tree, so the reserved column is given back and false is
            // returned.
            tree.ReleaseColumn(newNode);
        }


        return isNew;
    }
    /// <summary>
    /// Inserts indices[first] up to but not including indices[last], and counts only the new ones.
    /// </summary>
    public uint insert<V>(uint first, uint last, dense1D<V> indices) where V : new()
    {
        uint inserted = 0;
        while(first != last)
        {
            if(insert((dynamic)indices.getAt(first)))
                inserted++;
            first++;
        }
        return inserted;
    }
    public uint SearchWith<Predicate>(uint index, double maxDistance, Predicate predicate)
    {
        vector_fixed<T> point = new vector_fixed<T>(dimension);
        int result = -1;
        if(this.points != null && index < this.points.cols())
        {
            // Copies the queried point's coordinates into a local vector of length dimension.
            VectorMath.CopySegmentToVector<T, T>(this.points.seg(index), point);
        }
        return (uint)result;
    }
    public uint Search(uint index)
    {
       return SearchWith(index, double.MaxValue, new DefaultContext<uint>());
    }

    public void CollectCells<V>(vector_fixed<T> min, vector_fixed<T> max, uint excluded, dense1D<V> cells) where V : new()
    {
        // The recursion reads column 0 without checking, so an empty tree must not enter it.
        if(!IsEmpty())
        {
            // box holds min in entries 0 to dimension-1 and max in entries dimension to
            // 2*dimension-1.
            vector_fixed<T> box = new vector_fixed<T>(2 * dimension);

            VectorMath.CopyVectorRangeConverted<T, T>(0, min, 0, box, dimension);
            VectorMath.CopyVectorRangeConverted<T, T>(0, max, dimension, box, dimension);
            CollectCellsRecursive(box, 0, 0, 0, excluded, cells);
        }
    }
    private void CollectCellsRecursive<V>(vector_fixed<T> box, uint start, uint node, uint axis, uint excluded, dense1D<V> cells) where V : new()
    {
       uint nodeOffset = tree.data_col(node);
       uint pointOffset;
       uint nodePoint = tree.getAt(nodeOffset);
       pointOffset = this.points.data_col(nodePoint);
        bool goLeft, goRight, inside;
        // The left subtree holds smaller values on this axis, so it can only hold in-range points
        // if this node is not below the box minimum; the right subtree needs the node not above
        // the maximum. E.g. with a box of x in [0,5] and a node at x=7, only the left side is
        // visited.
        if(this.points.getAt(pointOffset + axis) >= (dynamic)box[start + axis])
        {
           goLeft = true;
        }
        else
        {
           goLeft = false;
        }
        if(this.points.getAt(pointOffset + axis) <= (dynamic)box[start + axis + dimension])
           goRight = true;
        else
           goRight = false;
        // The final membership test depends on dimension: the planar locator for 2, the triangle
        // locator otherwise.
        if(dimension == 2)
        {
           inside = PlanarPointLocator.IsPointInside<T>(pointOffset, this.points, box);
        }
        else
        {
           inside = MeshPointLocator.IsPointInTriangle<T>(pointOffset, this.points, box);
        }
        // A node is reported only when it lies within both bounds on this axis, is accepted by the
        // locator, and is not the excluded index.
        if(goRight && goLeft && inside && excluded != nodePoint)
        {
           cells.push_back((dynamic)nodePoint);
        }
        if(goLeft && tree.getAt(nodeOffset + 1) != uint.MaxValue)
        {
           CollectCellsRecursive(box, start, tree.getAt(nodeOffset + 1), (axis + 1) % dimension, excluded, cells);
        }
        if(goRight && tree.getAt(nodeOffset + 2) != uint.MaxValue)
        {
           CollectCellsRecursive(box, start, tree.getAt(nodeOffset + 2), (axis + 1) % dimension, excluded, cells);
        }
    }
}
