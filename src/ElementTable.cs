/*
 * Holds the storage of a tetrahedral mesh: node coordinates as columns of Grid, with a Values map
 * entry and a weight at the same column index, plus per-element arrays, tag storage and the sets
 * of added and removed elements. Nodes enter through the push_back_nodes overloads, which reuse a
 * released Grid column or append a new one while keeping Values, Weights and Flags2 large enough
 * for that index. init_memory sizes the node and element storage ahead of bulk work. purge empties
 * that storage, and destroy also resets the element sets and scratch buffers to their constructed
 * state.
 */
using System;
using devDept.Meshing;

internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// One column per node; the row count is REFERENCE_DIM, so num_nodes is this matrix's column
    /// count.
    /// </summary>
    public FreeColumnMatrix<T0> Grid;
    public BitColumnCursor<T0, T1> Adjacency;
    public readonly TetrahedronElement<T1> Metric = new TetrahedronElement<T1>();

    public ActiveSet<T0, T1> AddedElements = new ActiveSet<T0, T1>(new TetrahedronElement<T1>(), true);
    public ActiveSet<T0, T1> RemovedElements = new ActiveSet<T0, T1>(new TetrahedronElement<T1>(), false);

    /// <summary>
    /// NUM_SIDES rows per column; init_memory reserves one column per element here and in Buffer.
    /// </summary>
    public FreeColumnMatrix<T1> Connectivity = new FreeColumnMatrix<T1>(Convert.ToUInt32(TetrahedronElement<T1>.SideCount.NUM_SIDES));
    public FreeColumnMatrix<T1> Buffer = new FreeColumnMatrix<T1>(Convert.ToUInt32(TetrahedronElement<T1>.SideCount.NUM_SIDES));

    public dense1D<T1> Values = new dense1D<T1>();
    public dense1D<object> Flags = new dense1D<object>();
    // one weight per node
    public ResizableVector<T0> Weights = new ResizableVector<T0>();
    public dense1D<T0> Values2 = new dense1D<T0>();
    public Evaluator<T1> Evaluator = new Evaluator<T1>();
    public ColumnLinks Links = new ColumnLinks();
    public EpochTagSet Flags2 = new EpochTagSet();

    public dense1D<T1> Scratch = new dense1D<T1>();
    public dense1D<T1> StagingB = new dense1D<T1>();
    public dense1D<T1> StagingC = new dense1D<T1>();

    public MeshCellIndex<T1> SparseMatrix = new MeshCellIndex<T1>(new dense2D<T1>(), new TetrahedronElement<T1>(), new DynamicPredicates<T1>(uint.MaxValue), 16u);

    public dense2D<T1> RowBlock = new dense2D<T1>();
    public dense2D<T1> ColBlock = new dense2D<T1>();
    public dense1D<T0> NodeBuffer = new dense1D<T0>();

    /// <summary>
    /// Of the parameters, only weights and evaluator are kept; they replace the Weights and
    /// Evaluator field defaults.
    /// </summary>
    public ElementTable(SegmentSampler sampler, ElementList<T1> elements, Evaluator<T1> evaluator, ResizableVector<T0> weights, AdvancingFrontMesher<T0, T1> mesher, FaceRegistry<T1> faces, DynamicBindingSites.SiteHolders sites)
    {
        Grid = new FreeColumnMatrix<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
        Adjacency = new BitColumnCursor<T0, T1>(Grid, Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));

        // The three staging vectors start with room for 128 entries, and destroy restores this
        // same reservation.
        Scratch.reserve(128u, 1u);
        StagingB.reserve(128u, 1u);
        StagingC.reserve(128u, 1u);

        Weights = weights;
        Evaluator = evaluator;
    }

    public ElementTable()
    {
        Grid = new FreeColumnMatrix<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
        Adjacency = new BitColumnCursor<T0, T1>(Grid, Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));

        Scratch.reserve(128u, 1u);
        StagingB.reserve(128u, 1u);
        StagingC.reserve(128u, 1u);
    }

    /// <summary>
    /// Boxed as int, so callers comparing against these markers must compare object values, not
    /// references.
    /// </summary>
    public static object removed_marker()
    {
        return -2;
    }

    public static object invalid_marker()
    {
        return -1;
    }

    /// <summary>
    /// Colour of a new element, and the one restored after a colouring pass: no colour, the
    /// invalid marker.
    /// </summary>
    public static object DefaultColor()
    {
        return invalid_marker();
    }

    /// <summary>
    /// Label of the first region grown, the one the outside of the domain belongs to: the
    /// uncoloured label, so it stays apart from the subdomains numbered from 0.
    /// </summary>
    public static object FirstLabel()
    {
        return invalid_marker();
    }

    /// <summary>
    /// Value of a region slot not yet mapped; no region label takes it.
    /// </summary>
    public static object Unset()
    {
        return removed_marker();
    }

    /// <summary>
    /// Sizes of a tetrahedral element table: coordinates per node, nodes and faces per element.
    /// </summary>
    public enum ElementSize
    {
        Dimension = 3,
        Nodes = 4,
        Faces = 4
    }

    public ActiveSet<T0, T1> get_added_elements() => AddedElements;
    public ActiveSet<T0, T1> get_removed_elements() => RemovedElements;
    public FreeColumnMatrix<T0> get_grid() => Grid;
    public FreeColumnMatrix<T1> get_connectivity() => Connectivity;
    public ResizableVector<T0> get_weights() => Weights;
    public dense1D<object> get_flags() => Flags;
    public ColumnLinks get_links() => Links;

    public void destroy()
    {
        // The element sets are reset first, then purge empties the node and element storage that
        // the sets refer to.
        AddedElements.ResetSets();
        RemovedElements.ResetSets();

        purge();

        // Adjacency was built over Grid, so it is rebuilt only after purge has cleared Grid.
        Adjacency.Rebuild();

        Scratch.clear_hard();
        StagingB.clear_hard();
        StagingC.clear_hard();
        RowBlock.clear_hard();
        ColBlock.clear_hard();
        NodeBuffer.clear_hard();

        Scratch.reserve(128u, 1u);
        StagingB.reserve(128u, 1u);
        StagingC.reserve(128u, 1u);
    }

    /// <summary>
    /// Empties node and element storage but leaves AddedElements, RemovedElements, RowBlock,
    /// ColBlock and NodeBuffer untouched; destroy clears those as well.
    /// </summary>
    public void purge()
    {
        Flags2.Clear();
        Links.clear_hard();
        Values2.clear_hard();
        Flags.clear_hard();
        Buffer.ClearFully();
        Connectivity.ClearFully();
        Values.clear_hard();
        Weights.clear_hard();
        Grid.ClearFully();
    }

    // a: node capacity, i: element capacity
    public bool init_memory(uint a, uint i)
    {
        return
            Grid.ReserveColumn(a)
            && Weights.reserve(a, 1u)
            && Values.reserve(a, 1u)
            //
            && Connectivity.ReserveColumn(i)
            && Buffer.ReserveColumn(i)
            && Flags.reserve(i, 1u)
            && Values2.reserve(i, 1u)
            && Links.reserve(i, 1u)
            && Flags2.Reserve(System.Math.Max(a, i))
            ;
    }

    public void push_added_element(Tetramesh.data_type<T0, T1> element, bool flag)
    {
        // The element is first built into AddedElements, and only then are its hard faces written
        // in.
        AddedElements.BuildFromTetramesh(element, flag);
        AddedElements.WriteHardFacesIn(element);
    }

    // 
    public uint num_nodes()
    {
        return Grid.cols();
    }

    // cols alloc
    public uint num_nodes_capacity()
    {
        return Grid.cols_capacity();
    }

    // Push a node, returning its column index
    public uint push_back_nodes(vector_fixed<T0> vec_, MutableScalar weight)
    {
        // n is the size of the Values map before this insertion; a returned column below n is a
        // reused slot, otherwise a new one at the end.
        uint n = Values.GetRowCount();
        uint next = Grid.AcquireColumnIndex(vec_);
        dynamic invalid = uint.MaxValue;
        // uint.MaxValue from AcquireColumnIndex means no column was available and is returned
        // unchanged.
        if (next != uint.MaxValue)
        {
            // E.g. n = 10: a returned column 3 overwrites the entries at 3, while column 10 takes
            // the append path.
            if (next < n)
            {
                // a released column is reused
                Values.insert(next, invalid);
                Weights.set_val(next, (double)weight);
            }
            else
            {
                // Values and Weights must stay the same length as the Grid column range, so a
                // failure in either one undoes both.
                if (!Values.push_back(invalid) || !Weights.push_back((double)weight))
                {
                    // allocation failed, roll back
                    Values.resize(n);
                    Weights.resize(n);
                    Grid.ReleaseColumn(next);
                    next = invalid;
                }
                else
                {
                    // Flags2 is grown to cover the new index, e.g. size 5 and next = 7 adds 3
                    // tags, making the size 8.
                    if (Flags2.size() <= next)
                    {
                        Flags2.AddTags(next + 1u - Flags2.size());
                    }
                }
            }
        }
        return next;
    }

    public bool push_back_nodes(dense2D<T0> vec_input1)
    {
        uint l_size;
        MutableScalar weight;
        uint l_c3;
        ResizableVector<T0> input_weights = new ResizableVector<T0>();
        uint cols = vec_input1.cols();
        l_c3 = cols + Grid.cols();
        // Reserves for the existing nodes plus every input column, so the pushes below do not
        // reallocate midway.
        bool r = Grid.ReserveColumn(l_c3) && Values.reserve(l_c3, 1u) && Weights.reserve(l_c3, 1u);

        weight = new MutableScalar();
        if (r)
        {
            // Columns covered by input_weights take their weight from it; each column is read as 3
            // coordinates.
            for (l_size = 0; l_size < input_weights.GetRowCount(); ++l_size)
            {
                input_weights.get_val(l_size, weight);
                vector_fixed<T0> l_vector = new vector_fixed<T0>(vec_input1.data_col(l_size), vec_input1, 3u);
                push_back_nodes(l_vector, weight);
            }

            // Every remaining column is pushed with weight zero.
            weight = weight.CopyFrom(0.0);
            for (; l_size < cols; ++l_size)
            {
                vector_fixed<T0> l_vector = new vector_fixed<T0>(vec_input1.data_col(l_size), vec_input1, 3u);
                push_back_nodes(l_vector, weight);
            }
        }

        // Reports only whether the reservation succeeded; failures of individual pushes are not
        // reflected here.
        return r;
    }

    // Push Nodes from the columns selected by darr_
    public bool push_back_nodes(dense2D<T0> vec_, ResizableVector<T0> vec_casted, dense1D<T1> darr_)
    {
        uint i;
        dynamic id;
        uint l_c3;
        MutableScalar weight;
        uint col;
        vector_fixed<T0> vfix;
        uint r2 = vec_.cols();
        l_c3 = r2 + Grid.cols();
        bool r = Grid.ReserveColumn(l_c3) && Values.reserve(l_c3, 1u) && Weights.reserve(l_c3, 1u);

        weight = new MutableScalar();
        uint dim = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
        if (r)
        {
            i = darr_.begin();
            col = 0u;
            // Runs once per column of vec_, taking successive entries of darr_ from its start as
            // the source column indices.
            while (col < r2)
            {
                id = darr_.getAt(i);
                // A source index past the end of vec_casted gets weight zero rather than a read
                // out of range.
                if (id < vec_casted.GetRowCount())
                {
                    id = darr_.getAt(i);
                    vec_casted.get_val(id, weight);
                }
                else
                {
                    weight = new MutableScalar(0.0);
                }

                id = darr_.getAt(i);
                vfix = new vector_fixed<T0>(dim);
                // Copies REFERENCE_DIM components of the selected column into a standalone vector
                // before the push.
                VectorMath.CopyDense1DToVector(vec_.data_col(id), vec_, 0, vfix, vfix.size());
                push_back_nodes(vfix, weight);

                col++;
                i++;
            }
        }

        return r;
    }

    // mark the node map entry as unused
    public void purge_node_data(uint nid_)
    {
        // uint.MaxValue in a Values entry marks it as unused, the same value a fresh node
        // receives.
        dynamic invalid = uint.MaxValue;
        Values.insert(nid_, invalid);
    }

    // mark the map entries of the referenced nodes as unused
    public void purge_node_map(uint i_, uint j_, dense2D<T1> vec_)
    {
        dynamic invalid = uint.MaxValue;
        // Walks the half-open range [i_, j_) of vec_, using each non-invalid entry as a node index
        // into Values.
        for (; (i_ != j_); ++i_)
        {
            if (vec_.getAt(i_) != invalid)
            {
                dynamic id = vec_.getAt(i_);
                Values.insert(id, invalid);
            }
        }
    }

    // release a node and reset its weight
    public void destroy_node(uint nid_)
    {
        // The map entry is marked and the column released before the weight is zeroed, so a later
        // push reusing this column overwrites both.
        purge_node_data(nid_);
        Grid.ReleaseColumn(nid_);
        Weights.set_val(nid_, (double)new MutableScalar(0.0));
    }

    // release every node listed in map_ between nid_ and fnid_
    public void destroy_nodes_refs(uint nid_, uint fnid_, dense1D<T1> map_)
    {
        // Releases the node indices stored in map_ over the half-open range [nid_, fnid_).
        for (; nid_ != fnid_; ++nid_)
        {
            dynamic id = map_.getAt(nid_);
            destroy_node(id);
        }
    }

    /// <summary>
    /// Duplicates node id, copying its coordinates and weight into a newly pushed node, and returns
    /// the new column index or uint.MaxValue on failure.
    /// </summary>
    public uint getNodeAtMin(uint id)
    {
        vector_fixed<T0> P = new vector_fixed<T0>(
            Grid.data_col(id), 
            Grid, 
            Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));

        MutableScalar Pd = new MutableScalar();

        Weights.get_val(id, Pd);

        return push_back_nodes(P, Pd);
    }
}
