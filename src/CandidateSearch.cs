/*
 * Finds a neighbour onto which a mesh node can be collapsed. TrySolve takes the node's elements
 * and builds a sorted, duplicate-free index list from them. SelectBest ranks those neighbours by
 * adaptive edge measure or plain edge length and tries at most limit of them. TryEvaluateCandidate
 * copies the elements, rewrites the copy with ApplyTransform and scores it in kfo: the smallest
 * fixed element quality, optionally blended with the shortest adaptive edge from UpdateBound,
 * times a node weight from Context. The first neighbour whose score beats the incoming quality
 * goes to Problem.ReplaceElements, and the member buffers are scratch space shared by these
 * methods.
 */
using System;
using System.Collections.Generic;
using devDept.Meshing;

internal sealed partial class CandidateSearch<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// Mesh owner: supplies element connectivity, the grid for plain edge lengths, node removal and
    /// the final element replacement.
    /// </summary>
    protected ConstraintRecoveryMesh<T0, T1> Problem;
    /// <summary>
    /// Quality source for fixed element quality, the adaptive edge measure and the blend of both.
    /// </summary>
    protected CellCache<T0, T1> Evaluator;
    /// <summary>
    /// Held as dynamic, so set_ref and NodeWeight are bound at run time; TryEvaluate and SelectBest
    /// point it at the element set before scoring.
    /// </summary>
    protected dynamic Context;
    /// <summary>
    /// Pairs of distance score and neighbour, filled and sorted by SelectBest and cleared again
    /// before it returns.
    /// </summary>
    public List<Tuple<double, uint>> Candidates = new List<Tuple<double, uint>>();

    // temporary variables
    protected dense1D<T1> Indices = new dense1D<T1>(), Work = new dense1D<T1>();
    /// <summary>
    /// Basis holds the node's original elements, Scratch the accepted rewrite and Candidate the
    /// rewrite under test, one column per element with SideCount rows.
    /// </summary>
    protected dense2D<T1> Basis = new dense2D<T1>(), Scratch = new dense2D<T1>(), Candidate = new dense2D<T1>();
    /// <summary>
    /// SelectionBuffer receives the per-element qualities of the candidate under test, Selection
    /// those of the accepted one.
    /// </summary>
    protected dense1D<T0> Selection = new dense1D<T0>(), SelectionBuffer = new dense1D<T0>();

    public CandidateSearch(ConstraintRecoveryMesh<T0, T1> problem, CellCache<T0, T1> evaluator, object context)
    {
        Problem = problem;
        Evaluator = evaluator;
        Context = context;

        // Only a preallocation; the list grows past 32 neighbours if needed.
        Candidates.Capacity = 32;

        Indices.reserve(32, 1);
        Work.reserve(32, 1);

        // Room for 32 elements of SideCount node slots each, the column layout that ApplyTransform
        // and kfo walk.
        Basis.reserve(Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Value), 32, 1);
        Scratch.reserve(Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Value), 32, 1);
        Candidate.reserve(Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Value), 32, 1);

        Selection.reserve(32, 1);
        SelectionBuffer.reserve(32, 1);
    }

    // evaluate elements after correcting them in place
    public bool TryEvaluate(uint node, uint first, uint second, dense1D<T1> neighbors, double threshold, dense2D<T1> elements, dense2D<T1> result, dense1D<T0> selection, ref double quality)
    {
        // defaults
        result.clear(); selection.clear(); quality = 0;

        // correct parameters in place
        Context.set_ref(elements);

        // perform correction
        if (TryEvaluateCandidate(node, first, second, neighbors, threshold, elements, result, selection, ref quality)) return true;

        // defaults
        result.clear(); selection.clear(); quality = 0; return false;
    }

    // return adjusted elements in given variable
    public bool TryEvaluateCandidate(uint node, uint first, uint second, dense1D<T1> neighbors, double threshold, dense2D<T1> elements, dense2D<T1> result, dense1D<T0> selection, ref double quality)
    {
        // defaults
        result.clear(); selection.clear(); quality = 0;

        // copy
        if (!result.copy(elements)) return false;

        // preconditioning
        ApplyTransform(node, first, second, result);

        // perform correction
        kfo(node, first, second, neighbors, elements, result, threshold, selection, ref quality);

        // return
        return quality > 1e-12;
    }

    // score rewritten elements: qualities into selection, the blended and weighted value into quality
    private void kfo(uint node, uint first, uint second, dense1D<T1> neighbors, dense2D<T1> elements, dense2D<T1> result, double threshold, dense1D<T0> selection, ref double quality)
    {
        // defaults
        double edgeQuality = 1, elementQuality = 1;

        // edges only count with an adaptive part, as in the ring search
        if (Evaluator.IsPartiallyAdaptive()) UpdateBound(node, first, second, neighbors, elements, ref edgeQuality);

        // Columns are the elements that survived ApplyTransform; with none left the loop is
        // skipped and quality becomes the blend with elementQuality still at 1.
        for (uint column = 0; column < result.cols(); column++)
        {
            // auxiliar
            var tetrahedron = new TetrahedronElement<T1>(result.data_col(column), result);
            double value = Evaluator.EvaluateFixed(tetrahedron);
            // The value is recorded before the threshold test, so after an early return selection
            // ends with the failing element and holds fewer entries than result has columns
            // whenever later columns went unscored.
            selection.push_back((dynamic)value);

            // The first element not above threshold ends the scoring, and quality stays 0.
            elementQuality = Math.Min(elementQuality, value);
            // With threshold 0.2 and values 0.5, 0.3, 0.1 the running minimum becomes 0.5, 0.3,
            // 0.1 and the third element stops the loop; the negated comparison also stops it for a
            // NaN value.
            if (!(elementQuality > threshold)) return;
        }

        // weighted against the reference set by the caller
        quality = Evaluator.BlendValue(edgeQuality, elementQuality) * (double)Context.NodeWeight(result);
    }

    // shrink bound to the closest foreign node
    public void UpdateBound(uint node, uint first, uint second, dense1D<T1> nodes, dense2D<T1> elements, ref double bound)
    {
        // defaults
        Work.clear(); Work.push_back(nodes, true);

        // for symmetric
        if (first == second)
        {
            // auxiliar
            var count = nodes.GetRowCount();

            // gather local nodes
            DynamicMeshOps.ScatterLocalNodes(elements, Work, first, new TetrahedronElement<T1>());

            // sort new entries
            DenseAlgorithms.SortRange(Work.begin() + count, Work.end(), Work);

            // merge both sorted ranges
            Work.resize(DynamicAlgorithms.MergeSortedRanges(Work.begin(), Work.begin() + count, Work, Work.begin() + count, Work.end(), Work) - Work.begin());
        }

        // Work holds the neighbour list, plus, when first equals second, the entries
        // ScatterLocalNodes adds; that merge needs the copied prefix already sorted, as TrySolve
        // makes it.
        for (var index = Work.begin(); index != Work.end(); index++)
        {
            // get locations
            dynamic current = Work.getAt(index);

            // The three collapse nodes are skipped; every other entry measures an adaptive edge
            // from second, so bound ends at the smallest measure or keeps its incoming value when
            // none remain.
            if (!(current == node || current == first || current == second))
            {
                // defaults
                double distance = Evaluator.EvaluateAdaptive(new Edge<T1>(second, current), true);

                // shortest distance
                bound = Math.Min(bound, distance);
            }
        }

        // defaults
        Work.clear();
    }

    // rewrite elements and drop degenerate ones
    public void ApplyTransform(uint node, uint first, uint second, dense2D<T1> elements)
    {
        // cache
        var columns = elements.cols();
        // Columns sit stride apart while kept elements are packed size apart, so compaction can
        // also remove spacing between columns.
        var stride = elements.ld();
        // start and stop bound the current column, target is where the next kept column goes, and
        // kept counts them.
        uint start, stop = elements.begin(), target = stop, kept = 0;
        var size = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Value);

        // for symmetric
        if (first == second)
        {
            // With first equal to second, rewriting node to second would leave second twice in an
            // element that also held first, so such elements are dropped; for columns A, B, C
            // where only B holds both, C is copied into B's slot and the matrix is resized to two
            // columns.
            for (uint column = 0; column < columns; column++)
            {
                // auxiliar
                start = stop; stop += stride;
                // FindFirstEqual yields stop when the value is absent, which the tests below rely
                // on.
                uint nodeAt = (uint)DenseAlgorithms.FindFirstEqual(elements, (int)start, (int)stop, (dynamic)node);
                uint firstAt = (uint)DenseAlgorithms.FindFirstEqual(elements, (int)start, (int)stop, (dynamic)first);

                // keep elements that do not hold both nodes
                if (nodeAt == stop || firstAt == stop)
                {
                    // alter
                    if (nodeAt != stop) elements.insert(nodeAt, (dynamic)second);

                    // compact
                    if (kept < column) VectorMath.CopyDense2DRange(start, elements, target, elements, size);
                    // The slot rewrite precedes the copy, so a moved column already carries
                    // second; target advances even when the column was already in place.
                    target += size; kept++;
                }
            }
        }

        // for asymmetric
        else
        {
            // Here both node and first are collapsed onto second: an element holding two of the
            // three would repeat second, so only those holding at most one are kept, and node
            // takes precedence when rewriting.
            for (uint column = 0; column < columns; column++)
            {
                // auxiliar
                start = stop; stop += stride;
                uint nodeAt = (uint)DenseAlgorithms.FindFirstEqual(elements, (int)start, (int)stop, (dynamic)node);
                uint firstAt = (uint)DenseAlgorithms.FindFirstEqual(elements, (int)start, (int)stop, (dynamic)first);
                // Each search scans only the current column, from start up to stop.
                uint secondAt = (uint)DenseAlgorithms.FindFirstEqual(elements, (int)start, (int)stop, (dynamic)second);

                // keep elements that hold at most one of the nodes
                if ((nodeAt == stop || firstAt == stop) && (nodeAt == stop || secondAt == stop) && (firstAt == stop || secondAt == stop))
                {
                    // alter
                    if (nodeAt != stop) elements.insert(nodeAt, (dynamic)second);

                    // alter
                    else if (firstAt != stop) elements.insert(firstAt, (dynamic)second);

                    // compact
                    if (kept < column) VectorMath.CopyDense2DRange(start, elements, target, elements, size);
                    target += size; kept++;
                }
            }
        }

        // shrink
        elements.resize(size, kept);
    }

    // remove node by choosing the best neighbour
    public bool TrySolve(uint node, dense1D<T1> elements, uint limit, double threshold, dense1D<T1> result)
    {
        // defaults
        double quality = 1E-12; uint target = 0; result.clear();

        // statement
        if (elements.empty()) { Problem.RemoveNodeAndNotify(node); return true; }

        // statement
        if (limit == 0) return false;

        // defaults
        Basis.clear(); Problem.PushBack(elements, Basis);
        // Basis takes the connectivity of the given elements from Problem; Indices is filled from
        // all its entries with node passed to FillRange.
        Indices.clear(); DenseAlgorithms.FillRange(Basis.begin(), Basis.end(), Basis, Indices, node);
        // Sorting and removing repeats makes each neighbour tried once and gives UpdateBound the
        // sorted list its merge needs, since SelectBest passes Indices on.
        DenseAlgorithms.SortRange(Indices.begin(), Indices.end(), Indices); Indices.resize(DenseAlgorithms.RemoveConsecutive(Indices.begin(), Indices.end(), Indices) - Indices.begin());

        // Short-circuit: ReplaceElements runs only when SelectBest found an improving rewrite, and Scratch and
        // Selection hold it.
        return SelectBest(node, Indices, limit, threshold, Basis, Scratch, Selection, ref quality, ref target) && Problem.ReplaceElements(elements, Scratch, Selection, result);
    }

    // try the closest neighbours and keep the first improvement
    public bool SelectBest(uint node, dense1D<T1> neighbors, uint limit, double threshold, dense2D<T1> elements, dense2D<T1> result, dense1D<T0> selection, ref double quality, ref uint target)
    {
        // defaults
        var matrix = Problem.get_grid(); bool cached = Evaluator.IsPartiallyAdaptive(); double score = 0, candidateQuality = 0;
        // uint.MaxValue marks no target; afterwards target holds the accepted neighbour after a
        // break, otherwise the last one tried.
        result.clear(); selection.clear(); target = uint.MaxValue;

        // boundary-condition
        if (elements.empty()) return true;

        // boundary-condition
        if (limit == 0) return false;

        // defaults
        Context.set_ref(elements); Candidates.Clear();

        for (uint index = neighbors.begin(); index != neighbors.end(); index++)
        {
            // auxiliar
            dynamic neighbor = neighbors.getAt(index);

            // methodology
            if (cached) score = Evaluator.EvaluateAdaptive(new Edge<T1>(node, neighbor), false);
            else score = Edge<T1>.ComputeLength(matrix, node, neighbor);

            neighbor = neighbors.getAt(index);
            Candidates.Add(new Tuple<double, uint>(score, neighbor));
        }

        // closest first
        Candidates.Sort(new CandidateComparer());

        { uint count = Math.Min((uint)Candidates.Count, limit); for (uint k = 0; k < count; k++)
        {
            // auxiliar
            target = Candidates[(int)k].Item2;
            // Passing target as both first and second selects the symmetric branch, collapsing
            // node onto that neighbour; each try copies elements afresh, so failed attempts leave
            // Basis untouched. With limit 2 and sorted scores 0.3, 0.5, 0.7, only the first two
            // are tried.
            if (TryEvaluateCandidate(node, target, target, neighbors, threshold, elements, Candidate, SelectionBuffer, ref candidateQuality) && candidateQuality > quality)
            {
                // TrySolve starts quality at 1e-12, the same floor TryEvaluateCandidate uses, so
                // within TrySolve the first valid rewrite is taken.
                quality = candidateQuality;
                result.push_back(Candidate);
                selection.push_back(SelectionBuffer, true);
                break;
            }
        }}

        // Temporaries are emptied so the next call starts with no leftover candidate.
        Candidates.Clear(); Candidate.clear(); SelectionBuffer.clear();

        // Success means a rewrite was accepted into result; an empty element set returned success
        // earlier with nothing to replace.
        return !result.empty();
    }
}
