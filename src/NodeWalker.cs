/*
 * Tracks, over a grid of nodes, which node to pick next by keeping a per-node count in candidates,
 * sized from primary's row count with zeros. Assign resets the best-so-far and adds one to the
 * count of each grid neighbor of the given node. evaluate_and_continue then scores nodes one by
 * one, and GetBestIndex returns the lowest-scoring node seen.
 */
using devDept.Meshing;

internal sealed class NodeWalker<T0> where T0 : new() {
    public uint bestScore;
    public uint bestValue;
    public uint bestIndex;
    public dense1D<T0> primaryValues;
    public dense1D<T0> secondaryValues;
    public readonly Grid<T0> source;
    public dense1D<T0> candidates = new dense1D<T0>();
    public dense1D<T0> frontier = new dense1D<T0>();

    public NodeWalker(Grid<T0> grid, dense1D<T0> primary, dense1D<T0> secondary) {
        dynamic initial = 0u;
        // uint.MaxValue lets the first evaluated node always become best; Assign resets it for
        // each new round.
        bestScore = uint.MaxValue;
        bestValue = 0u;
        bestIndex = 0u;
        primaryValues = primary;
        secondaryValues = secondary;
        source = grid;
        candidates.resize(primary.GetRowCount(), initial);
    }

    public void Assign(uint node) {
        bestScore = uint.MaxValue;
        bestValue = 0u;
        dynamic value = node;
        secondaryValues.resize(value);
        dynamic fill = uint.MaxValue;
        primaryValues.resize(node, fill);
        ExpandFrontier(node);
    }

    public bool evaluate_and_continue(uint node, uint previous) {
        uint value = System.Convert.ToUInt32(candidates.getAt(node));
        // Score is the primary value minus the count: primary 5 and count 3 give 2.
        uint score = System.Convert.ToUInt32(primaryValues.getAt(node)) - value;
        if (score < bestScore) {
            bestScore = score;
            bestValue = value;
            bestIndex = node;
        } else if (score == bestScore && value > bestValue) {
            bestValue = value;
            bestIndex = node;
        }
        return true;
    }

    public uint GetBestIndex() { return bestIndex; }

    private void ExpandFrontier(uint node) {
        frontier.clear();
        source.AppendNeighbors(node, frontier);
        // A neighbor listed twice by AppendNeighbors gets incremented twice.
        for (uint index = frontier.begin(); index != frontier.end(); index++) {
            dynamic neighbor = frontier.getAt(index);
            dynamic count = candidates.getAt(neighbor);
            count++;
            candidates.insert(neighbor, count);
        }
    }
}
