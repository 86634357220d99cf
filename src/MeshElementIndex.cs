using System.Collections.Generic;
using devDept.Meshing;

/// <summary>
/// Indexes a tetrahedral mesh for point location: _P holds point coordinates, _T holds one element
/// per column (read with data_col), _TT holds element neighbours for walking, and _TE maps a node
/// id to an element id that serves as a walk start. A BitColumnCursor over _P finds nodes near a
/// query point, and a neighbour walk then searches for the containing element.
/// </summary>
internal sealed class MeshElementIndex<T0, T1> where T0 : new() where T1 : new()
{
    private readonly dense2D<T0> _P;

    private readonly dense2D<T1> _T;

    private readonly dense2D<T1> _TT;

    private readonly dense1D<T1> _TE;

    private BitColumnCursor<T0, T1> _tree;

    /// <summary>
    /// One shared instance is passed to every mesh traversal and walk in this class.
    /// </summary>
    private readonly TetrahedronElement<T1> edges_comp = new TetrahedronElement<T1>();

    public MeshElementIndex(dense2D<T0> p, dense2D<T1> t, dense2D<T1> tt, dense1D<T1> te)
    {
        _P = p;
        _T = t;
        _TT = tt;
        _TE = te;
        // The cursor is built over every point in p, but it only answers queries for ids later
        // inserted through FillRange or insert_node.
        _tree = new BitColumnCursor<T0, T1>(p, System.Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
        // Every cursor query receives this wrapper around _TE.
        _TE_Index = new PointIndex<T1>(te);
    }

    public dense2D<T0> get_P() { return _P; }

    public dense2D<T1> GetElements() { return _T; }

    public dense2D<T1> GetNeighbors() { return _TT; }

    public dense1D<T1> GetValues() { return _TE; }

    private readonly PointIndex<T1> _TE_Index;

    public bool empty() { return _T.empty(); }

    public uint NodeCount() { return _tree.Size(); }

    public bool HasNode(uint id) { return _tree.IsMember(id); }

    public void BeginEdit() { _tree.Reset(); }

    public void EndEdit() { _tree.Rebuild(); }

    /// <summary>
    /// Resets the cursor, sets its bounds, and then inserts every id in to_orig. Reset must come
    /// before SetBasis, or ids from an earlier fill would remain.
    /// </summary>
    public uint FillRange(vector_fixed<T0> p_min, vector_fixed<T0> p_max, dense1D<T1> to_orig)
    {
        BeginEdit();

        _tree.SetBasis(p_min, p_max);

        return CountTrue(to_orig.begin(), to_orig.end(), to_orig);
    }

    /// <summary>
    /// Collects the node ids that the elements reference, then fills the cursor with them inside
    /// the given box. If there are no elements, to_orig stays empty and the result is 0. A failed
    /// reserve returns 0 before the cursor is touched.
    /// </summary>
    public uint FillRangeChecked(vector_fixed<T0> p_min, vector_fixed<T0> p_max)
    {
        dense1D<T1> to_orig = new dense1D<T1>();

        if (!_T.empty())
        {
            // The reserve size is the reference ratio times the element count, and the result is
            // truncated by the cast. For example, a ratio of 0.25 with 10 columns reserves 2.
            uint reserve_size = (uint)(TetrahedronElement<T1>.GetReferenceRatio() * _T.cols());
            // This is one more than the largest finite node id, so a flag exists for every id from
            // 0 to the maximum. VisitTracker uses these flags so that each node is recorded once.
            uint max_node = DynamicAlgorithms.MaxFiniteValueOfGrid<T1>(_T) + 1;
            List<bool> x = new List<bool>();

            for (uint i = 0; i < max_node; ++i) { x.Add(false); }

            // Reserve space
            if (!to_orig.reserve(reserve_size, 1))
                return 0;

            VisitTracker<T1> compress = new VisitTracker<T1>(to_orig, x);

            DynamicMeshOps.ForEachElement<T1>(_T, compress, edges_comp);
        }

        return FillRange(p_min, p_max, to_orig);
    }

    /// <summary>
    /// Like FillRangeChecked, but the box is not supplied. The box starts as 0 to 1 in every
    /// dimension. When elements exist, both corners are passed to ComputeMinimum together with the
    /// collected node ids.
    /// </summary>
    public uint ComputeSeedRange()
    {
        dense1D<T1> t2o = new dense1D<T1>();
        vector_fixed<T0> p_min = new vector_fixed<T0>(System.Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
        dynamic lower = 0.0;
        p_min.CopyFrom(lower);
        vector_fixed<T0> p_max = new vector_fixed<T0>(System.Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
        dynamic upper = 1.0;
        p_max.CopyFrom(upper);

        if (!_T.empty())
        {
            // Here the ratio is rounded to a whole number before it is multiplied, unlike the cast
            // after multiplying in FillRangeChecked.
            uint reserve_size = System.Convert.ToUInt32(TetrahedronElement<T1>.GetReferenceRatio()) * _T.cols();
            List<bool> x = new List<bool>(System.Convert.ToInt32(DynamicAlgorithms.MaxFiniteValueOfGrid<T1>(_T) + 1));

            // Capacity equals the value given to the constructor, so this adds one false flag per
            // possible node id.
            for (int i = 0; i < x.Capacity; ++i) { x.Add(false); }

            // Reserve space
            if (!t2o.reserve(reserve_size, 1))
                return 0;

            VisitTracker<T1> compress = new VisitTracker<T1>(t2o, x);

            DynamicMeshOps.ForEachElement<T1>(_T, compress, edges_comp);

            DynamicMeshOps.ComputeMinimum<T0, T1>(_P, t2o.begin(), t2o.end(), t2o, p_min, p_max);
        }

        return FillRange(p_min, p_max, t2o);
    }

    public bool insert_node(uint id) { return _tree.insert(id); }

    /// <summary>
    /// Inserts the ids at positions from up to to (to excluded). Only insertions that the cursor
    /// reports as new are counted, so a duplicate id adds nothing.
    /// </summary>
    public uint CountTrue(uint from, uint to, dense1D<T1> t2o)
    {
        uint inserted_n = 0;

        for (; from != to; ++from)
        {
            dynamic element_id = t2o.getAt(from);
            if (insert_node(element_id)) { ++inserted_n; }
        }

        return inserted_n;
    }

    public void remove_node(uint id) { _tree.RemoveValue(id); }

    /// <summary>
    /// Removes each listed id from the cursor and counts nothing.
    /// </summary>
    public void ApplyEach(uint from, uint to, dense1D<T1> t2o)
    {
        for (; from != to; ++from)
        {
            dynamic element_id = t2o.getAt(from);
            remove_node(element_id);
        }
    }

    public bool IsFlagged(uint id) { return _tree.RemoveKey(id); }

    public uint FindNearestNode(vector_fixed<T0> p) { return _tree.FindClosest(p, _TE_Index); }

    public uint FindClosestNode(vector_fixed<T0> p)
    {
        // The search starts at double.MaxValue so that any node is closer; Propagate updates dist
        // by reference.
        double dist = double.MaxValue;

        return _tree.Propagate(p, ref dist, _TE_Index);
    }

    public uint FindClosestNodeWith(vector_fixed<T0> p, dynamic check)
    {
        double dist = double.MaxValue;
        // The check is wrapped together with _TE_Index so that the search can filter candidates
        // through it.
        return _tree.Propagate(p, ref dist, new Domain.TripleSelector("check", _TE_Index, check));
    }

    public uint copy_in_box(vector_fixed<T0> p_min, vector_fixed<T0> p_max, uint element_max, dense1D<T1> to) { return _tree.Evaluate(p_min, p_max, element_max, to, _TE_Index); }

    /// <summary>
    /// id is both input and output; uint.MaxValue means there is no start element. The method
    /// returns true only when a walk returns 1 and check accepts the element. Otherwise id ends as
    /// uint.MaxValue.
    /// </summary>
    public bool find_element_containing_if(vector_fixed<T0> p, ref uint id, double eps, bool parametric, ConvergenceFlag t_pt_cell_estimate, dynamic check)
    {
        int result;
        dynamic not_found = uint.MaxValue;
        uint estimated_place = not_found;
        result = -1;

        // With no start element given, the element that _TE stores for the nearest indexed node
        // becomes the start of the walk.
        if (id == not_found)
        {
            estimated_place = FindNearestNode(p);

            if (estimated_place == not_found)
                return false; // no tetra

            dynamic eid = _TE.getAt(estimated_place);

            id = eid;
        }

        // This also covers a _TE entry that holds the sentinel value.
        if (id == not_found)
            return false;

        result = NearestNodeFinder.WalkToElement<T0, T1>(_P, _T, _TT, p, ref id, eps, edges_comp, t_pt_cell_estimate);

        // A rejected element is discarded, which can trigger the parametric fallback below.
        if (result == 1 && !check.functorMethod(id))
        {
            result = 0;
            id = not_found;
        }

        // The fallback gathers the tetrahedra around the closest vertex and walks from each of
        // them in turn.
        if (parametric && result == 0)
        {
            dense1D<T1> p_id = new dense1D<T1>();
            dense1D<T1> buffer = new dense1D<T1>();
            TraversalContext Q = new TraversalContext();
            bool on_boundary = false;

            estimated_place = FindClosestNode(p);

            if (estimated_place == not_found)
                return false;

            dynamic vertex = _TE.getAt(estimated_place);

            NearestNodeFinder.tetrahedrons_around_vertex(estimated_place, vertex, _T, _TT, p_id, ref on_boundary, buffer, Q, edges_comp);

            // The loop stops at the first element that a walk finds and check accepts.
            for (uint j = p_id.begin(); j != p_id.end() && (result == 0); ++j)
            {
                dynamic element_id = p_id.getAt(j);
                id = element_id;
                result = NearestNodeFinder.WalkToElement<T0, T1>(_P, _T, _TT, p, ref id, eps, edges_comp, t_pt_cell_estimate);

                if (result == 1 && !check.functorMethod(id))
                    result = 0;
            }
        }

        if (result != 1) { id = not_found; }

        return (result == 1);
    }

    public bool find_element_containing_if(vector_fixed<T0> p, ref uint id, vector_fixed<T0> address, double eps, bool parametric, ConvergenceFlag t_pt_cell_estimate, dynamic check)
    {
        bool found = find_element_containing_if(p, ref id, eps, parametric, t_pt_cell_estimate, check);

        // address is written only on success, from the found element's column and the point p.
        if (found)
            TetrahedronElement<T1>.ComputeFaceGradient<T0>(_P, _T.data_col(id), _T, p, address);

        return found;
    }

    public bool FindElementContaining(vector_fixed<T0> p, ref uint id, vector_fixed<T0> address, double eps, bool parametric, ConvergenceFlag t_pt_cell_estimate)
    {
        return find_element_containing_if(p, ref id, address, eps, parametric, t_pt_cell_estimate, new DefaultContext<uint>());
    }

    public bool FindElementContainingAt(vector_fixed<T0> p, ref uint id, double eps, bool parametric, ConvergenceFlag t_pt_cell_estimate)
    {
        return find_element_containing_if(p, ref id, eps, parametric, t_pt_cell_estimate, new DefaultContext<uint>());
    }

    /// <summary>
    /// Starting from the sentinel makes the search seed from the nearest node; the method returns
    /// uint.MaxValue when nothing is found.
    /// </summary>
    public uint FindElementIndex(vector_fixed<T0> p, double eps, bool parametric, ConvergenceFlag t_pt_cell_estimate)
    {
        uint found = uint.MaxValue;

        if (!find_element_containing_if(p, ref found, eps, parametric, t_pt_cell_estimate, new DefaultContext<uint>()))
            found = uint.MaxValue;

        return found;
    }

    public bool ContainsPoint(vector_fixed<T0> p, uint id, double eps)
    {
        // True only when ExitSide returns -1 for element id with tolerance eps.
        return -1 == NearestNodeFinder.ExitSide<T0, T1>(_P, p, _T.data_col(id), _T, eps, edges_comp, 0);
    }
}
