/*
 * Walks a front of encoded element-side entries and tries to replace each adjacent element pair
 * across the coded side with new elements. Each accepted replacement changes the front and moves
 * the position back one. The walk returns 1 once the front is empty and the result matches the
 * edge's back entry, and 0 when the position runs past the end.
 */
using System;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new()
{
    public int WalkFront(Edge<T1> edge, double tolerance, dense1D<T1> front)
    {
        uint pos = front.begin();
        uint sides = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Four);
        while (pos < front.end())
        {
            // Each entry is element * sides + side; for example, code 13 with 4 sides gives
            // element 3 and side 1.
            uint code = (dynamic)front.getAt(pos);
            uint element = code / sides;
            uint side = code % sides;
            uint neighbor = Mesh.neighbor(element, side);
            uint backSide = Mesh.find_boundary(neighbor, element);
            uint elementNodes = Mesh.get_nodes(element);
            uint neighborNodes = Mesh.get_nodes(neighbor);
            // Only interior entries are checked: the neighbor's node at the next entry's side must
            // equal the element's node on the side facing the previous element, or the entry is
            // skipped.
            if (pos != front.begin() && pos + 1u != front.end())
            {
                uint nextCode = (dynamic)front.getAt(pos + 1u);
                uint nextSide = nextCode % sides;
                uint nextNode = (dynamic)Mesh.Connectivity.getAt(neighborNodes + nextSide);
                uint previousCode = (dynamic)front.getAt(pos - 1u);
                uint previousElement = previousCode / sides;
                uint previousSide = Mesh.find_boundary(element, previousElement);
                if (nextNode != (dynamic)Mesh.Connectivity.getAt(elementNodes + previousSide))
                {
                    pos++;
                    continue;
                }
            }
            // Inserted, Bounds and Weights are shared buffers, reset on every attempt and then
            // filled by IsEdgeAcceptable.
            Inserted.clear();
            Inserted.push_back((dynamic)element, (dynamic)neighbor);
            Bounds.clear();
            Weights.clear();
            if (!IsEdgeAcceptable(element, side, neighbor, backSide, edge, tolerance, Bounds, Weights))
            {
                pos++;
            }
            else
            {
                // When an entry follows, the element, side, neighbor and backSide values shift to
                // the next pair so the new entry can be built after replacement.
                if (pos + 1u < front.end())
                {
                    uint nextCode = (dynamic)front.getAt(pos + 1u);
                    element = neighbor;
                    side = nextCode % sides;
                    neighbor = Mesh.neighbor(element, side);
                    backSide = Mesh.find_boundary(neighbor, element);
                }
                if (Mesh.ReplaceElements(Inserted, Bounds, Weights, LabelBuffer))
                {
                    if (pos + 1u < front.end())
                    {
                        element = Mesh.neighbor(neighbor, backSide);
                        side = Mesh.find_boundary(element, neighbor);
                        front.insert(pos + 1u, (dynamic)(element * sides + side));
                    }
                    // The current entry is reordered within the front before pop_back shrinks the
                    // front by one.
                    DenseAlgorithms.ReverseThreeRanges<T1>(pos, pos + 1u, front.end(), front);
                    front.pop_back();
                    // Stepping back lets the previous entry be checked again against the changed
                    // mesh.
                    if (pos != front.begin())
                    {
                        pos--;
                    }
                    dynamic backEntry = edge.BackEntry();
                    if (front.empty() && Bounds.functorMethod(1u, 0u) == backEntry)
                    {
                        return 1;
                    }
                }
                else
                {
                    pos++;
                }
            }
        }
        // Reached when every remaining entry was skipped or rejected.
        return 0;
    }
}
