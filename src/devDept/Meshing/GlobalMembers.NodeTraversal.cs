namespace devDept.Meshing
{
    using System;
    using System.Collections.Generic;

    public static partial class GlobalMembers
    {
        /// <summary>
        /// Visits each distinct corner node of every face column once and returns 0, or -1 when a
        /// node's element index is out of range or the element does not contain the node.
        /// </summary>
        private static int TraverseNodes<T,V>(dense2D<T> coordinates, dense2D<V> elements, dense2D<V> neighbors, dense1D<V> nodeElements, dense2D<V> faces, dynamic options, int mode, HashSet<V> visited, dense2D<V> output, TraversalContext context, dynamic state) where T : new() where V : new()
        {
int result = 0;
dense1D<V> ball = new dense1D<V>();
dense1D<V> scratch = new dense1D<V>();

uint elementCount = elements.cols();
uint faceCount = faces.cols();

// The caller's set is filled in place, so nodes already in it on entry are skipped.
HashSet<V> visitedNodes = visited;
HashSet<V> processed = new HashSet<V>();

dynamic predicates = null;

uint vertexCount = 0;

predicates = new DynamicPredicates<V>();
vertexCount = Convert.ToUInt32(DynamicPredicates<V>.VertexCount2.MayBeBoundary);

dynamic vertex; dynamic owner;
bool found = false;

// The result test stops the outer loop once an inner break sets -1.
for (uint faceIndex = 0; faceIndex < faceCount && result == 0; faceIndex++)
{
    predicates = new DynamicPredicates<V>(faces.data_col(faceIndex), faces);

    if (mode == -1) { predicates.FlipEdge(); }

    for (uint corner = 0; corner < vertexCount && result == 0; corner++) {
        vertex = predicates.GetNode(corner);
        uint node = vertex;
        dynamic key = node;
    if (!(visitedNodes.Contains(key)))
    {
    visitedNodes.Add(key);
        owner = nodeElements[node];
           uint elementIndex = owner;
          if ((elementIndex >= elementCount ))
          {
              result = -1; break;
          }
          
          uint column = elements.data_col(elementIndex);
    // uint.MaxValue from local_node_ID means the node is not a corner of that element.
    if (TetrahedronElement<V>.local_node_ID(node, column, elements) == uint.MaxValue)
        { result = -1; break; }

        // Cleared per node so the ball holds only elements gathered for this node.
        ball.clear();
    NearestNodeFinder.tetrahedrons_around_vertex(node, elementIndex, elements, neighbors, ball, ref found, scratch, context, state);
        
        cmd_while(elements, neighbors, options, predicates, node, ball, scratch, processed, state);


 
        cmp_while(coordinates, output, ball, node, state);
   }
}
}

return result;
}

        /// <summary>
        /// Keeps in ball only the elements around node that lie behind facet: the walk starts at
        /// the element of ball that has facet as a side with the same winding, and goes on across
        /// the sides that hold node, but never across a side that is in facets. ball is left empty
        /// when no element of ball has facet that way. stack and kept are scratch.
        /// </summary>
        private static void cmd_while<V>(dense2D<V> elements, dense2D<V> neighbors, HashSet<DynamicPredicates<V>> facets, DynamicPredicates<V> facet, uint node, dense1D<V> ball, dense1D<V> stack, HashSet<V> kept, TetrahedronElement<V> prototype) where V : new()
        {
            uint count = elements.cols();
            uint start = uint.MaxValue;
            DynamicPredicates<V> side = new DynamicPredicates<V>();

            // Side s of an element is the one opposite its node s, wound outwards.
            for (uint k = 0u; k < ball.GetRowCount() && start == uint.MaxValue; k++)
            {
                uint element = Convert.ToUInt32(ball.getAt(k));
                for (uint s = 0u; s < 4u; s++)
                {
                    TetrahedronElement<V>.CopyFaceIndicesToVector(s, elements.data_col(element), elements, 0u, side.nodes());
                    if (DynamicPredicates<V>.TriangleOrder.functorMethod(side, facet) == 1)
                    {
                        start = element;
                        break;
                    }
                }
            }

            ball.clear();
            stack.clear();
            kept.Clear();
            if (start == uint.MaxValue)
            {
                return;
            }

            dynamic first = start;
            stack.push_back(first);
            kept.Add(first);
            while (!stack.empty())
            {
                uint element = Convert.ToUInt32(stack.back());
                stack.pop_back();
                dynamic entry = element;
                ball.push_back(entry);

                uint column = elements.data_col(element);
                uint local = TetrahedronElement<V>.local_node_ID(node, column, elements);
                for (uint s = 0u; s < 4u; s++)
                {
                    // The side opposite node does not hold it.
                    if (s == local)
                    {
                        continue;
                    }
                    // The set's comparer matches a side in either winding.
                    TetrahedronElement<V>.CopyFaceIndicesToVector(s, column, elements, 0u, side.nodes());
                    if (facets.Contains(side))
                    {
                        continue;
                    }
                    uint next = Convert.ToUInt32(neighbors.getAt(s, element));
                    dynamic key = next;
                    if (next < count && !kept.Contains(key))
                    {
                        kept.Add(key);
                        stack.push_back(key);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the elements of ball a copy of node of their own: a column with the coordinates of
        /// node is appended to coordinates, and node is replaced by that column's index in those
        /// elements' columns of output. Nothing is added when ball is empty.
        /// </summary>
        private static void cmp_while<T, V>(dense2D<T> coordinates, dense2D<V> output, dense1D<V> ball, uint node, TetrahedronElement<V> prototype) where T : new() where V : new()
        {
            if (ball.empty())
            {
                return;
            }

            uint added = coordinates.cols();
            uint rows = coordinates.rows();
            coordinates.resize(rows, added + 1u);
            VectorMath.CopyDense2DRange<T>(coordinates.data_col(node), coordinates, coordinates.data_col(added), coordinates, rows);

            dynamic value = added;
            for (uint k = 0u; k < ball.GetRowCount(); k++)
            {
                uint column = output.data_col(Convert.ToUInt32(ball.getAt(k)));
                uint local = TetrahedronElement<V>.local_node_ID(node, column, output);
                if (local != uint.MaxValue)
                {
                    output[column + local] = value;
                }
            }
        }
    }
}
