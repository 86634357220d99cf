/*
 * Inserts a node by finding the element that holds its point, collecting that element and some
 * face neighbours as seeds, and growing the seeds into an element set held in Tracker.
 * ExpandFrontier spreads across faces while the evaluator measure stays under 1 + tolerance, and
 * uses Flags2 tags so each element is tested once in a pass. Accumulator then works over Tracker
 * and the shared fields, and CheckCandidate hands the outcome to htu. The seed list is consumed by
 * the expansion, so it is empty by the time it reaches htu.
 */
using System;
using devDept.Meshing;
internal partial class DynamicVectorOps<T0, T1> : ElementTable<T0, T1> where T0 : new() where T1 : new() {
    public bool insert(uint node, dense1D<T1> elements, double tolerance) {
        uint element;
        dynamic none;
        uint face;
        vector_fixed<T0> point = coordinates(node);
        none = uint.MaxValue;
        uint neighbor;
        dynamic adjacent, missing;
        uint faceCount = Convert.ToUInt32(ElementTable<T0, T1>.ElementSize.Faces);
        elements.clear();
        // The search is tried first with tolerance 1e-12 and, if that finds nothing, again with
        // its square root, 1e-6; insertion fails only when both return uint.MaxValue.
        element = Connectivity2.FindElementIndex(point, 1e-12, false, Controller);
        if (element == none) {
            element = Connectivity2.FindElementIndex(point, Math.Sqrt(1e-12), false, Controller);
        }

        if (element == none) {
            return false;
        }

        for (face = 0U; face < faceCount; face++) {
            adjacent = Buffer.functorMethod(face, element);
            neighbor = adjacent;
            missing = neighbor == none;
            // A neighbour joins the seeds only if it exists, is not flagged, and ExitSide reports
            // -1 for the point against its nodes.
            if (!(missing || IsFlagged(neighbor)) && NearestNodeFinder.ExitSide<T0, T1>(Grid, point, get_nodes(neighbor), Connectivity, 1e-12, Metric, 0U) == -1)
                elements.push_back(adjacent);
        }

        // The located element is pushed last, so it sits at the back and is the first one
        // ExpandFrontier pops.
        if (!IsFlagged(element)) {
            elements.push_back((dynamic)element);
        }

        return FindAndValidate(node, elements, tolerance);
    }

    public bool FindAndValidate(uint node, dense1D<T1> elements, double tolerance) {
        if (elements.empty())
            return false;

        ExpandFrontier(node, elements, Tracker, tolerance);
        Accumulator.functorMethod<T0>(Tracker, Grid, Connectivity, Buffer, Weights, Evaluator, AddedElements, level, Flags2, Counter, 1E-12);
        bool found = !Tracker.GetElements().empty();
        if (found) {
            found = CheckCandidate(Tracker, elements);
        }

        return found;
    }

    /// <summary>
    /// Unlike FindAndValidate, an empty seed list is not checked here; results is cleared first, so
    /// it stays empty when nothing is found, and it receives the tracker's elements before the
    /// check.
    /// </summary>
    public bool FindAndCopyResults(uint node, dense1D<T1> elements, dense2D<T1> results, double tolerance) {
        results.clear();
        ExpandFrontier(node, elements, Tracker, tolerance);
        Accumulator.functorMethod<T0>(Tracker, Grid, Connectivity, Buffer, Weights, Evaluator, AddedElements, level, Flags2, Counter, 1E-12);
        bool found = !Tracker.GetElements().empty();
        if (found) {
            PushBack(Tracker.GetElements(), results);
            found = CheckCandidate(Tracker, elements);
        }

        return found;
    }

    public void ExpandFrontier(uint node, dense1D<T1> front, EventTracker<T0, T1> tracker, double tolerance) {
        uint neighbor, face, current;
        uint faceCount = Convert.ToUInt32(ElementTable<T0, T1>.ElementSize.Faces);
        tracker.Reset();
        tracker.PointIndex = node;
        tracker.insert(front.begin(), front.end(), front);
        // Seeds are tagged up front so no face walk re-enters them.
        Flags2.reset(1U);
        Flags2.tag<T1>(front.begin(), front.end(), front);
        // Depth-first walk that uses front as a stack and runs until it is empty, so the caller's
        // seed list is consumed.
        do {
            dynamic last = front.back();
            current = last;
            front.pop_back();
            for (face = 0U; face < faceCount; face++) {
                dynamic adjacent = Buffer.functorMethod(face, current);
                neighbor = adjacent;
                if (neighbor != uint.MaxValue && !IsFlagged(neighbor) && !Flags2.is_tagged(neighbor)) {
                    // The neighbour is tagged before it is measured, so a rejected element is not
                    // tested again from another face in this pass.
                    Flags2.tag(neighbor);
                    // With tolerance 1e-12 a neighbour is accepted when the measure is below
                    // 1.000000000001.
                    if (evaluator.val<T0>(this, neighbor, node, current) < 1.0 + tolerance) {
                        tracker.insert(neighbor);
                        front.push_back((dynamic)neighbor);
                    }
                }
            }
        } while (!front.empty());
    }

    public bool CheckCandidate(EventTracker<T0, T1> tracker, dense1D<T1> elements) {
        return htu(tracker.GetElements(), tracker.GetFrontFaces(), tracker.PointIndex, tracker.GetFrontValues(), elements);
    }

    public int SplitRange(int limit, ref int count) {
        int total = CountRegion();
        count = 0;
        // count stays 0 and ExpandRegion is skipped when CountRegion finds nothing.
        if (total > 0) {
            ExpandRegion(total, limit, ref count);
        }

        return total;
    }

    public void ResetNodeShells() {
        uint index;
        dense1D<T1> shell = new dense1D<T1>();
        dynamic entry;
        uint node;
        bool found = false;
        if (Count() == 0U) {
            return;
        }

        // Colour 0 is cleared first; then, for each node in Residuals, every element of its shell
        // is set back to the default colour.
        ClearColor(0U);
        for (index = 0U; index < Residuals.GetRowCount(); index++) {
            entry = Residuals.getAt(index);
            node = entry;
            get_node_shell(node, shell, ref found, uint.MaxValue);
            set_colors(shell, (int)ElementTable<T0, T1>.DefaultColor());
        }
    }
}
