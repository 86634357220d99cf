/*
 * Chooses, for a ring of nodes between two apex nodes, which tabulated configuration of tetrahedra
 * to use. The refine methods loop over every configuration the element tables list for the ring
 * size. For each one, TryBuildConnectivity turns table indices into ring node ids, giving a pair
 * of tetrahedra per face plus a list of inner edges. Each candidate is scored through the cell
 * cache, and the best one is copied into the caller's output matrices. A caller-owned BitArray
 * records configurations that failed the quality threshold, so a later call that reuses it skips
 * them.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using devDept.Meshing;

sealed partial class MeshRefiner<T0>  where T0: new()
{
  public MeshRefiner() {}
  /// <summary>
  /// Converts the table limit on ring nodes to uint; the refine methods return empty results for
  /// rings larger than this.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public uint GetMaxDepth() { return System.Convert.ToUInt32(ElementTables.TableSizes.MAX_RING_NODES); }
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static uint GetRowCount(uint a) { return ElementTables.ConfigurationCount(a); }
  /// <summary>
  /// Each tabulated face becomes two tetrahedra, one per apex, hence the doubling.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static uint GetPairCount(uint a) { return 2u * ElementTables.FaceCount(a); }
  /// <summary>
  /// Doubles the value from hex for the given ring size, in the same way GetPairCount doubles the
  /// face count.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public uint GetNodePairCount(uint a) { return 2u * ElementTables.hex(a); }
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static uint GetEdgeCount(uint a) { return ElementTables.InnerEdgeCount(a); }

  /// <summary>
  /// Runs RefineWithDefaultFilter with a fresh 32-bit rejection set and a filter that marks no edge
  /// as shared, so the choice rests on quality alone.
  /// </summary>
  public void Refine<T>(uint firstApex, uint secondApex, dense1D<T0> ring, CellCache<T, T0> cache, ValueWeighting<T, T0> weighting, ref uint bestIndex, dense2D<T0> elements, dense2D<T0> edges, dense1D<T> qualities, ref double bestQuality) where T: new()
  {
    BitArray rejected = new BitArray(32);
    MeshRefiner<T0>.NoExclusionFilter filter = new MeshRefiner<T0>.NoExclusionFilter();
    this.RefineWithDefaultFilter<T>(firstApex, secondApex, ring, cache, weighting, rejected, filter, ref bestIndex, elements, edges, qualities, ref bestQuality);
  }

  /// <summary>
  /// Scans the configurations for this ring and leaves the best one's tetrahedra, inner edges and
  /// per-element qualities in elements, edges and qualities. Its index goes in bestIndex and its
  /// blended score in bestQuality. If no configuration is accepted, bestIndex stays uint.MaxValue
  /// and the outputs end up empty.
  /// </summary>
  public void RefineWithExclusions<T>(uint firstApex, uint secondApex, dense1D<T0> ring, CellCache<T, T0> cache, BoundsBox bounds, BitArray rejected, ActiveSet<T, T0> activeEdges, ref uint bestIndex, dense2D<T0> elements, dense2D<T0> edges, dense1D<T> qualities, ref double bestQuality) where T: new()
  {
    uint elementCount;
    double value;
    dense2D<T0> candidateElements;
    uint config, edgeCount, sharedCount;
    dense2D<T0> candidateEdges;
    uint nodesPerElement, element;
    double elementQuality;
    bool accepted;
    uint edge, column, bestShared, bestElementCount;
    double edgeQuality;
    dynamic invalid;
    uint configEdgeCount, candidateElementCount, bestEdgeCount, edgeColumn;
    Edge<T0> candidateEdge;
    TetrahedronElement<T0> tetrahedron;
    // The incoming bestQuality is a floor: an element at or below it rejects the whole
    // configuration. The variable is then reused as the output score.
    double threshold = bestQuality;

    uint ringSize = ring.GetRowCount();
    uint configCount = MeshRefiner<T0>.GetRowCount(ringSize);
    elementCount = MeshRefiner<T0>.GetPairCount(ringSize);
    edgeCount = MeshRefiner<T0>.GetEdgeCount(ringSize);
    uint firstCount = 0u;
    uint secondCount = 0u;
    configEdgeCount = 0u;
    bestShared = 0u;
    bestElementCount = 0u;
    bestEdgeCount = 0u;
    candidateElements = new dense2D<T0>();
    candidateEdges = new dense2D<T0>();
    invalid = uint.MaxValue;
    nodesPerElement = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Vertices);
    bestIndex = invalid;
    elements.clear();
    edges.clear();
    qualities.clear();
    bestQuality = 0.0;
    // Outputs were cleared and bestIndex invalidated above, so an oversized ring returns a clear
    // "nothing found" result.
    if(ringSize > System.Convert.ToUInt32(ElementTables.TableSizes.MAX_RING_NODES)) { return; }
    dynamic zero = 0.0;
    // Each output buffer has two halves. The second half, reached through the candidate views, is
    // scratch space for the configuration being tested. The first half holds the best result so
    // far.
    qualities.resize(2u * elementCount, zero);
    elements.resize(nodesPerElement, 2u * elementCount, invalid);
    candidateElements.shallow_copy(elements.sub_matrix(0u, elementCount, nodesPerElement, elementCount));
    edges.resize(2, 2u * edgeCount, invalid);
    candidateEdges.shallow_copy(edges.sub_matrix(0u, edgeCount, 2u, edgeCount));
    for(config = 0u; config < configCount; config++)
    {
      if(!rejected.Get((int)config))
      {
        // A failed table lookup ends the whole scan rather than skipping one index, but keeps any
        // best already found.
        if(!TryBuildConnectivity(firstApex, secondApex, ring, config, ref firstCount, ref secondCount, ref configEdgeCount, candidateElements, candidateEdges)) { break; }
        // firstCount and secondCount count faces, and each face yields two tetrahedra.
        candidateElementCount = 2u * (firstCount + secondCount);
        sharedCount = 0u;
        elementQuality = edgeQuality = 1.0;
        // Edges already in activeEdges only raise sharedCount. Other edges lower edgeQuality, but
        // only when the cache is partially adaptive; otherwise edgeQuality stays 1.0.
        for(edge = 0u; edge < configEdgeCount; edge++)
        {
          edgeColumn = candidateEdges.data_col(edge);
          dynamic first = candidateEdges[edgeColumn];
          dynamic second = candidateEdges[edgeColumn + 1u];
          candidateEdge = new Edge<T0>(first, second);
          if(activeEdges.contains(candidateEdge)) { sharedCount++; }
          else if(cache.IsPartiallyAdaptive()) { value = cache.EvaluateAdaptive(candidateEdge, true); edgeQuality = System.Math.Min(edgeQuality, value); }
        }
        // A configuration that shares fewer existing edges than the current best is not scored at
        // all. It is also not marked rejected, so a later call can still try it.
        if(sharedCount >= bestShared)
        {
          accepted = true;
          // Stops at the first tetrahedron whose running minimum is at or below the threshold, so
          // later scratch qualities may be stale.
          for(element = 0u; element < candidateElementCount & accepted; element++)
          {
            column = candidateElements.data_col(element);
            dynamic corner0 = candidateElements[column];
            dynamic corner1 = candidateElements[column + 1u];
            dynamic corner2 = candidateElements[column + 2u];
            dynamic corner3 = candidateElements[column + 3u];
            tetrahedron = new TetrahedronElement<T0>(corner0, corner1, corner2, corner3);
            dynamic elementValue = cache.EvaluateFixed(tetrahedron);
            qualities[elementCount + element] = elementValue;
            value = cache.EvaluateFixed(tetrahedron);
            elementQuality = System.Math.Min(elementQuality, value);
            accepted = elementQuality > threshold;
          }
          // Writes the outcome back into the caller's set, so this configuration is skipped on
          // later calls that pass the same BitArray.
          rejected.Set((int)config, !accepted);
          if(accepted)
          {
            value = cache.BlendValue(edgeQuality, elementQuality);
            value *= bounds.NodeWeight<T0>(candidateElements);
            // Needs a margin of 1E-12 to beat the best score. Failing that, a positive score still
            // wins when it shares more edges. For example, with best 0.5 sharing 1 edge, a
            // candidate scoring 0.4 and sharing 2 replaces it.
            if(value > bestQuality + 1E-12 || (value > 1E-12 && sharedCount > bestShared))
            {
              bestIndex = config;
              bestQuality = value;
              // Promotes the scratch halves into the first halves of qualities, elements and
              // edges, so they hold the new best.
              VectorMath.CopyDense1DRange<T>(qualities.begin() + elementCount, qualities, qualities.begin(), qualities, System.Convert.ToUInt32(elementCount));
              VectorMath.CopyDense2DRange<T0>(elements.begin() + nodesPerElement * System.Convert.ToUInt32(elementCount), elements, elements.begin(), elements, nodesPerElement * System.Convert.ToUInt32(elementCount));
              VectorMath.CopyDense2DRange<T0>(edges.begin() + 2u * edgeCount, edges, edges.begin(), edges, 2u * edgeCount);
              bestElementCount = candidateElementCount;
              bestEdgeCount = configEdgeCount;
              bestShared = sharedCount;
            }
          }
        }
      }
    }
    // Shrinks the outputs to the winner's real counts, dropping the scratch halves and any unused
    // slots.
    elements.resize(nodesPerElement, bestElementCount);
    edges.resize(2u, bestEdgeCount);
    qualities.resize(System.Convert.ToUInt32(bestElementCount));
  }

  /// <summary>
  /// Same scan as RefineWithExclusions, except that the filter decides which edges count as shared
  /// and weighting scales the score. With NoExclusionFilter, sharedCount stays zero, so every
  /// configuration reaches scoring and only the 1E-12 quality margin decides.
  /// </summary>
  public void RefineWithDefaultFilter<T>(uint firstApex, uint secondApex, dense1D<T0> ring, CellCache<T, T0> cache, ValueWeighting<T, T0> weighting, BitArray rejected, MeshRefiner<T0>.NoExclusionFilter filter, ref uint bestIndex, dense2D<T0> elements, dense2D<T0> edges, dense1D<T> qualities, ref double bestQuality) where T: new()
  {
    uint elementCount;
    double value;
    dense2D<T0> candidateElements;
    uint config, edgeCount, sharedCount;
    dense2D<T0> candidateEdges;
    uint nodesPerElement, element;
    double elementQuality;
    bool accepted;
    uint edge, column, bestShared, bestElementCount;
    double edgeQuality;
    dynamic invalid;
    uint configEdgeCount, candidateElementCount, bestEdgeCount, edgeColumn;
    Edge<T0> candidateEdge;
    TetrahedronElement<T0> tetrahedron;
    double threshold = bestQuality;

    uint ringSize = ring.GetRowCount();
    uint configCount = MeshRefiner<T0>.GetRowCount(ringSize);
    elementCount = MeshRefiner<T0>.GetPairCount(ringSize);
    edgeCount = MeshRefiner<T0>.GetEdgeCount(ringSize);
    uint firstCount = 0u;
    uint secondCount = 0u;
    configEdgeCount = 0u;
    bestShared = 0u;
    bestElementCount = 0u;
    bestEdgeCount = 0u;
    candidateElements = new dense2D<T0>();
    candidateEdges = new dense2D<T0>();
    invalid = uint.MaxValue;
    nodesPerElement = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Vertices);
    bestIndex = invalid;
    elements.clear();
    edges.clear();
    qualities.clear();
    bestQuality = 0.0;
    if(ringSize > System.Convert.ToUInt32(ElementTables.TableSizes.MAX_RING_NODES)) { return; }
    dynamic zero = 0.0;
    qualities.resize(2u * elementCount, zero);
    elements.resize(nodesPerElement, 2u * elementCount, invalid);
    candidateElements.shallow_copy(elements.sub_matrix(0u, elementCount, nodesPerElement, elementCount));
    edges.resize(2, 2u * edgeCount, invalid);
    candidateEdges.shallow_copy(edges.sub_matrix(0u, edgeCount, 2u, edgeCount));
    for(config = 0u; config < configCount; config++)
    {
      if(!rejected.Get((int)config))
      {
        if(!TryBuildConnectivity(firstApex, secondApex, ring, config, ref firstCount, ref secondCount, ref configEdgeCount, candidateElements, candidateEdges)) { break; }
        candidateElementCount = 2u * (firstCount + secondCount);
        sharedCount = 0u;
        elementQuality = edgeQuality = 1.0;
        for(edge = 0u; edge < configEdgeCount; edge++)
        {
          edgeColumn = candidateEdges.data_col(edge);
          dynamic first = candidateEdges[edgeColumn];
          dynamic second = candidateEdges[edgeColumn + 1u];
          candidateEdge = new Edge<T0>(first, second);
          if(filter.IsExcluded(candidateEdge)) { sharedCount++; }
          else if(cache.IsPartiallyAdaptive()) { value = cache.EvaluateAdaptive(candidateEdge, true); edgeQuality = System.Math.Min(edgeQuality, value); }
        }
        if(sharedCount >= bestShared)
        {
          accepted = true;
          for(element = 0u; element < candidateElementCount & accepted; element++)
          {
            column = candidateElements.data_col(element);
            dynamic corner0 = candidateElements[column];
            dynamic corner1 = candidateElements[column + 1u];
            dynamic corner2 = candidateElements[column + 2u];
            dynamic corner3 = candidateElements[column + 3u];
            tetrahedron = new TetrahedronElement<T0>(corner0, corner1, corner2, corner3);
            dynamic elementValue = cache.EvaluateFixed(tetrahedron);
            qualities[elementCount + element] = elementValue;
            value = cache.EvaluateFixed(tetrahedron);
            elementQuality = System.Math.Min(elementQuality, value);
            accepted = elementQuality > threshold;
          }
          rejected.Set((int)config, !accepted);
          if(accepted)
          {
            value = cache.BlendValue(edgeQuality, elementQuality);
            value *= weighting.NodeWeight(candidateElements);
            if(value > bestQuality + 1E-12 || (value > 1E-12 && sharedCount > bestShared))
            {
              bestIndex = config;
              bestQuality = value;
              VectorMath.CopyDense1DRange<T>(qualities.begin() + elementCount, qualities, qualities.begin(), qualities, System.Convert.ToUInt32(elementCount));
              VectorMath.CopyDense2DRange<T0>(elements.begin() + nodesPerElement * System.Convert.ToUInt32(elementCount), elements, elements.begin(), elements, nodesPerElement * System.Convert.ToUInt32(elementCount));
              VectorMath.CopyDense2DRange<T0>(edges.begin() + 2u * edgeCount, edges, edges.begin(), edges, 2u * edgeCount);
              bestElementCount = candidateElementCount;
              bestEdgeCount = configEdgeCount;
              bestShared = sharedCount;
            }
          }
        }
      }
    }
    elements.resize(nodesPerElement, bestElementCount);
    edges.resize(2u, bestEdgeCount);
    qualities.resize(System.Convert.ToUInt32(bestElementCount));
  }

  /// <summary>
  /// Fills elements with node ids for the configuration at configIndex and fills edges with its
  /// inner edges as pairs of ring node ids. It returns false, with both matrices cleared, when the
  /// element tables cannot supply that configuration. The counts come back through the ref
  /// parameters.
  /// </summary>
  public bool TryBuildConnectivity(uint firstApex, uint secondApex, dense1D<T0> ring, uint configIndex, ref uint firstCount, ref uint secondCount, ref uint edgeCount, dense2D<T0> elements, dense2D<T0> edges)
  {
    uint
       ringSize = ring.GetRowCount(),
       position,
       corner,
       element,
       nodeIndex,
       stride;
    uint 
       ringStart = ring.begin();

    int
       nodeCursor,
       edgeCursor;

    uint
       edgePosition, elementCount;

    dynamic
      invalid;

      // Scratch buffers that SelectConfiguration fills with ring-relative node indices; the
      // cursors mark where this configuration's entries begin.
      int[] nodeTable =  new int[256];
      nodeCursor = 0;

    int[] edgeTable =  new int[256];
      edgeCursor = 0;

    nodeIndex = 0u;
    invalid = uint.MaxValue;
    stride = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Vertices);

    elements.clear();
    edges.clear();

    if(!ElementTables.SelectConfiguration(ringSize, configIndex, ref nodeTable, ref nodeCursor, ref edgeTable, ref edgeCursor, ref firstCount, ref secondCount, ref edgeCount)) return false;
    
    elementCount = firstCount + secondCount;
    // Two columns per face, filled with uint.MaxValue so that unwritten corners read as invalid.
    elements.resize(stride, 2u * elementCount, invalid);
    edges.resize(2u, edgeCount);
    position = elements.data();

    for(element = 0u; element < elementCount; element++)
    {
      for(corner = 0u; corner < System.Convert.ToInt32(ElementTables.TableSizes.ELFE_NBR_NODES); corner++)
      { 
        nodeIndex = System.Convert.ToUInt32(nodeTable[nodeCursor + corner]);
        // An index equal to uint.MaxValue ends a face early, so corner then holds the number of
        // nodes read, for example 3 for a triangle.
        if(nodeIndex == invalid) break;
        elements[position + corner] = ring.getAt(ringStart + nodeIndex);
        // Each face node goes into both columns of the pair; they differ only in the apex added
        // below.
        elements[position + corner + stride] = ring.getAt(ringStart + nodeIndex);
      }

      // Treats a face as a triangle when the table width is 3 or when the face ended after three
      // nodes.
      bool isTriangle = System.Convert.ToInt32(ElementTables.TableSizes.ELFE_NBR_NODES) == 3 || corner == 3u;

      dynamic apex = firstApex;
      // The first tetrahedron of the pair takes firstApex in the slot after the face nodes.
      elements[position + corner] = apex;

      // Swapping slots 0 and 2 reverses the vertex order. For a triangle the second tetrahedron is
      // reversed, otherwise the first, so the two apexes give opposite orientations.
      if(!isTriangle)
      {
        dynamic first = elements[position];
        dynamic third = elements[position + 2u];
        elements[position] = third;
        elements[position + 2u] = first;
      }

      position += stride;

      dynamic otherApex = secondApex;
      elements[position + corner] = otherApex;

      if(isTriangle)
      {
        dynamic first = elements[position];
        dynamic third = elements[position + 2u];
        elements[position] = third;
        elements[position + 2u] = first;
      }

      position += stride;

      // Advances by the full table width even when the face ended early, because each face entry
      // has a fixed width.
      nodeCursor += System.Convert.ToInt32(ElementTables.TableSizes.ELFE_NBR_NODES);
    }

    edgePosition = edges.data();
    // Each edge takes two consecutive entries of edgeTable, mapped from ring-relative indices to
    // node ids.
    for(element = 0u; element < edgeCount; element++)
    {
      for(corner = 0u;  corner < 2u; corner++)
      {
        nodeIndex = System.Convert.ToUInt32(edgeTable[edgeCursor]);
        edgeCursor++;
        edges[edgePosition] = ring.getAt(ringStart + nodeIndex);
        edgePosition++;
      }
    }

    return true;
  }
  
  /// <summary>
  /// Filter passed by Refine: it never marks an edge as shared, so sharing never affects the
  /// choice.
  /// </summary>
  internal sealed class NoExclusionFilter
  {
    public NoExclusionFilter() {}
    
    public bool IsExcluded(Edge<T0> a) {return false;}
  }
}
