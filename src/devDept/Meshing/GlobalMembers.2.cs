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

    if (mode == -1) { predicates.write(); }

    for (uint corner = 0; corner < vertexCount && result == 0; corner++) {
        vertex = predicates.get(corner);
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
    // 9999 from local_node_ID means the node is not a corner of that element.
    if (TetrahedronElement<V>.local_node_ID(node, column, elements) == 9999)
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
    }
}
