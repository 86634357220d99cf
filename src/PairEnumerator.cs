/*
 * Steps through the rows of a column-counted connectivity table and yields candidate vertex pairs
 * (edges) one at a time. Reset sizes two flag lists to one entry per row. It marks the rows the
 * patch functor rejects and clears every processed flag. TryGetNext moves a row cursor forward and
 * calls collectPairs on each row that is not excluded. It then pops one edge per call from a
 * shared stack. collectPairs finds the blocked local sides, BuildPairsCore turns their count into
 * vertex pairs, and IsOpenPair and left keep a pair only when a neighbour walk around it meets no
 * processed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CSharp;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal sealed class PairEnumerator<TGeometry, TVertex>
    where TGeometry : new()
    where TVertex : new()
{
    readonly dense2D<TVertex> _geometry;
    readonly dense2D<TVertex> _valence;
    bool _cameraDirection;

    ElementTable<TGeometry, TVertex>.ColorDataSource _patchSurface;
    int _row = 0;

    TetrahedronElement<TVertex> _element = new TetrahedronElement<TVertex>();
    /// <summary>
    /// One flag per row, set by TryGetNext once the row has been processed. left stops its walk on
    /// these rows.
    /// </summary>
    readonly List<bool> _elementList = new List<bool>();
    /// <summary>
    /// One flag per row, true where the patch functor returns false. TryGetNext skips these rows,
    /// so they are never processed.
    /// </summary>
    readonly List<bool> _elementList2 = new List<bool>();
    /// <summary>
    /// Local side indices of the current row that collectPairs judged blocked.
    /// </summary>
    readonly dense1D<TVertex> _countIdx = new dense1D<TVertex>();
    /// <summary>
    /// Stack of candidate edges for the current row. TryGetNext pops from the back, so edges come
    /// out in reverse order of insertion.
    /// </summary>
    readonly dense1D<Edge<TVertex>> _dependentPairs = new dense1D<Edge<TVertex>>();

    public PairEnumerator(dense2D<TVertex> geometry, dense2D<TVertex> valence, bool cameraDirection, ElementTable<TGeometry, TVertex>.ColorDataSource patchSurface)
    {
        _geometry = geometry;
        _valence = valence;
        _cameraDirection = cameraDirection;
        _patchSurface = patchSurface;
        Reset();
    }

    public void Reset()
    {
        uint ua = _geometry.cols();

        _elementList.Clear();
        for (int rem = _elementList.Count - 1; rem >= ua; rem--) _elementList.RemoveAt(rem);
        for (int i = 0; i < ua; i++) _elementList.Add(false);

        _elementList2.Clear();
        for (int rem = _elementList2.Count - 1; rem >= _geometry.cols(); rem--) _elementList2.RemoveAt(rem);
        for (int i = 0; i < _geometry.cols(); i++) _elementList2.Add(false);

        for (uint j = 0; j < ua; j++)
        {
            _elementList2[(int)j] = !_patchSurface.functorMethod(j);
        }

        // Starting at -1 means the first TryGetNext advances to row 0.
        _row = -1;
        _dependentPairs.clear();
    }

    public bool TryGetNext(ref Edge<TVertex> tuple, ref int action)
    {
        uint cols = _geometry.cols();
        // action reports the row whose edges are being returned, including when edges are still
        // pending from an earlier call.
        action = _row;
        // Keeps advancing until some row yields at least one edge. The flag is set after
        // collectPairs, so a walk that comes back to the current row reads it as its start, not as
        // a processed row.
        while (_dependentPairs.empty() && (_row + 1) < cols)
        {
            _row++;
            action = _row;
            if (!_elementList2[action])
            {
                collectPairs((uint)action);
                _elementList[action] = true;
            }
        }

        var ok = !_dependentPairs.empty();
        if (ok)
        {
            tuple = _dependentPairs.back();
            _dependentPairs.pop_back();
        }
        return ok;
    }

    public bool TryGetNextPair(ref Edge<TVertex> tuple)
    {
        int action = 0;
        return TryGetNext(ref tuple, ref action);
    }

    void collectPairs(uint row)
    {
        uint rowCols = _geometry.data_col(row);
        uint numBoundaries = _valence.data_col(row);
        uint nbr_boundaries = new TetrahedronElement<TVertex>().nbr_boundaries(rowCols);

        _dependentPairs.clear();
        _countIdx.clear();

        // With camera direction on, a side counts as blocked only when its neighbour is already
        // processed. Otherwise a missing neighbour (uint.MaxValue), a processed neighbour or an
        // excluded neighbour also blocks it.
        if (_cameraDirection)
        {
            for (uint i = 0; i < nbr_boundaries; i++)
            {
                dynamic rb = _valence.getAt(numBoundaries);
                if (rb != uint.MaxValue && _elementList[(int)rb])
                    _countIdx.push_back((dynamic)i);
                numBoundaries++;
            }
        }
        else
        {
            for (uint i = 0; i < nbr_boundaries; i++, numBoundaries++)
            {
                dynamic vv = _valence.getAt(numBoundaries);
                if (vv == uint.MaxValue || (_elementList[(int)vv] || _elementList2[(int)vv]))
                    _countIdx.push_back((dynamic)i);
            }
        }

        BuildPairs(row, _element);
    }

    void BuildPairs(uint row, TetrahedronElement<TVertex> element)
    {
        BuildPairsCore(row, element);
    }

    void BuildPairsCore(uint row, TetrahedronElement<TVertex> element)
    {
        // Build candidate edges and append them to _dependentPairs
        uint rowCols = _geometry.data_col(row);
        var p = Convert.ToUInt32(TetrahedronElement<TVertex>.SideCount.Count);

        // Three or more blocked sides give no edges, and two give the single pair of their
        // indices.
        if (_countIdx.GetRowCount() >= 3u) return;
        if (_countIdx.GetRowCount() == 2u)
        {
            var tmp = new Edge<TVertex>();
            uint i0 = (dynamic)_countIdx.getAt(0u);
            uint i1 = (dynamic)_countIdx.getAt(1u);
            tmp.SetNode(0u, _geometry.getAt(rowCols + i0));
            tmp.SetNode(1u, _geometry.getAt(rowCols + i1));
            if (IsOpenPair(row, i0, i1, element)) _dependentPairs.push_back(tmp);
        }
        else if (_countIdx.GetRowCount() == 1u)
        {
            uint i0 = (dynamic)_countIdx.getAt(0u);
            // Pairs i0 with every other position in cyclic order. For example, p=4 and i0=2 tries
            // j=3, then 0, then 1.
            for (uint k = 1u; k < p; k++)
            {
                var j = (i0 + k) % p;
                var tmp = new Edge<TVertex>();
                tmp.SetNode(0u, _geometry.getAt(rowCols + i0));
                tmp.SetNode(1u, _geometry.getAt(rowCols + j));
                if (IsOpenPair(row, i0, j, element)) _dependentPairs.push_back(tmp);
            }
        }
        else
        {
            // With no blocked side, all p(p-1)/2 pairs are tried, which is 6 when p=4.
            for (uint idx0 = 0u; idx0 < p; idx0++)
            {
                for (uint idx1 = idx0 + 1u; idx1 < p; idx1++)
                {
                    var tmp = new Edge<TVertex>();
                    tmp.SetNode(0u, _geometry.getAt(rowCols + idx0));
                    tmp.SetNode(1u, _geometry.getAt(rowCols + idx1));
                    if (IsOpenPair(row, idx0, idx1, element)) _dependentPairs.push_back(tmp);
                }
            }
        }
    }

    bool IsOpenPair(uint row, uint a, uint b, TetrahedronElement<TVertex> element)
    {
        uint target = row;
        uint outer = 0u;
        uint inner = 0u;
        bool shouldAdd = false;

        TetrahedronElement<TVertex>.LookupEdgeOpposite(a, b, ref outer, ref inner);

        shouldAdd = left(ref target, a, b, outer, inner, cross: true);
        // A first walk that stopped at a boundary covered only one side of the edge. In
        // camera-direction mode the walk is repeated the other way from the original row, and that
        // result decides.
        if (shouldAdd && target == uint.MaxValue && _cameraDirection == true)
        {
            shouldAdd = left(ref row, a, b, outer, inner, cross: false);
        }

        return shouldAdd;
    }

    /// <summary>
    /// Walks from target through neighbouring rows around edge a-b. It stops on returning to the
    /// start, reaching uint.MaxValue or meeting a processed row, and returns true only in the first
    /// two cases. target is left at the row where the walk stopped.
    /// </summary>
    bool left(ref uint target, uint a, uint b, uint outer, uint inner, bool cross)
    {
        uint rowCols = _geometry.data_col(target);
        uint xx = target;

        // Global vertex ids let the edge be found again in each neighbour, whose local numbering
        // differs.
        uint ga = (dynamic)_geometry.getAt(rowCols + a);
        uint gb = (dynamic)_geometry.getAt(rowCols + b);
        dynamic geo1 = cross ? _valence.functorMethod(outer, target) : _valence.functorMethod(inner, target);
        target = geo1;

        while (target != xx && (target != uint.MaxValue && !_elementList[(int)target]))
        {
            rowCols = _geometry.data_col(target);
            // Maps a, b, outer and inner into the next row's local numbering before the next step.
            TetrahedronElement<TVertex>.ComputeEdgeIndices(ga, gb, rowCols, _geometry, ref a, ref b, ref outer, ref inner);
            if (cross) target = (dynamic)_valence.functorMethod(outer, target);
            else target = (dynamic)_valence.functorMethod(inner, target);
        }

        return target == xx || target == uint.MaxValue;
    }
}
