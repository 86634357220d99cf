internal static partial class ContourExtractor
{
  public static readonly string StringKey = BinderNames.itd(-100413661);
  /// <summary>
  /// Checks the inputs, pads coords to three rows, then maps edge nodes, builds element
  /// connectivity and assembles coordinates, in that order. It returns 0 on success or when there
  /// is nothing to do, and a negative code for bad input.
  /// </summary>
  public static int ProjectEdgeMesh(
    devDept.Meshing.dense2D<double> coords,
    devDept.Meshing.dense2D<uint> edges,
    devDept.Meshing.vector_fixed<double> axis,
    uint layerCount,
    int mode,
    devDept.Meshing.dense2D<uint> elements)
  {
    int result;
    uint nodeCount;
    System.Collections.Generic.Dictionary<uint, uint> nodeMap;
    // The original element column count and coordinate shape are saved so that a failed build can
    // roll both arrays back.
    uint elementCols = elements.cols();
    uint coordRows = coords.rows();
    nodeCount = coords.cols();
    nodeMap = new System.Collections.Generic.Dictionary<uint, uint>();
    result = 0;
    // Empty edges or zero layers return 0 before any validation, so malformed coords are not
    // reported in that case.
    if (edges.empty())
      return 0;
    if (layerCount == 0U)
      return 0;
    if (coords.rows() != 2U && coords.rows() != 3U)
      return -1;
    if (!MeshArrayHelpers.ValidateElements<uint>(edges, devDept.Meshing.element_type.CM2_EDGE2, nodeCount))
      return -2;
    // Only modes 0, 1 and 2 are accepted here.
    if (mode < 0 || mode > 2)
      return -5;
    if (!elements.empty() && elements.rows() != 3U)
      return -6;
    // 2D coordinates gain a third row filled with 0.0, so later steps always work in 3D.
    if (!coords.resize(3U, nodeCount, 0.0))
      return -199;
    // nodeMap must be filled before BuildConnectivity and the assembly step, which both read it.
    EdgeMeshBuilder.AssignIndices(edges, nodeCount, nodeMap);
    result = EdgeMeshBuilder.BuildConnectivity(edges, nodeMap, layerCount, mode, elements);
    if (result == 0)
      result = EdgeMeshBuilder.AssembleContributions<double>(nodeMap, axis, layerCount, 0.0, 0.0, coords);
    // On failure the saved shapes are restored; for example, a 2×10 coords array padded to 3×N
    // goes back to 2×10.
    if (result != 0)
    {
      elements.resize(elements.rows(), elementCols);
      coords.resize(coordRows, nodeCount);
    }
    return result;
  }

  /// <summary>
  /// Same pipeline as ProjectEdgeMesh, with an extra vector passed to AssembleSourceTerms. This
  /// version does not check mode and reports bad element rows as -7.
  /// </summary>
  public static int ProjectEdgeMeshWithVector(
    devDept.Meshing.dense2D<double> coords,
    devDept.Meshing.dense2D<uint> edges,
    devDept.Meshing.vector_fixed<double> axis,
    devDept.Meshing.vector_fixed<double> vector,
    uint layerCount,
    int mode,
    devDept.Meshing.dense2D<uint> elements)
  {
    int result;
    uint nodeCount;
    System.Collections.Generic.Dictionary<uint, uint> nodeMap;
    uint elementCols = elements.cols();
    nodeCount = coords.cols();
    uint coordRows = coords.rows();
    nodeMap = new System.Collections.Generic.Dictionary<uint, uint>();
    result = 0;
    if (layerCount == 0U)
      return 0;
    if (edges.empty())
      return 0;
    if (coords.rows() != 2U && coords.rows() != 3U)
      return -1;
    if (!MeshArrayHelpers.ValidateElements<uint>(edges, devDept.Meshing.element_type.CM2_EDGE2, nodeCount))
      return -2;
    if (!elements.empty() && elements.rows() != 3U)
      return -7;
    if (!coords.resize(3U, nodeCount, 0.0))
      return -199;
    EdgeMeshBuilder.AssignIndices(edges, nodeCount, nodeMap);
    result = EdgeMeshBuilder.BuildConnectivity(edges, nodeMap, layerCount, mode, elements);
    if (result == 0)
      result = EdgeMeshBuilder.AssembleSourceTerms<double>(nodeMap, axis, vector, layerCount, 0.0, 0.0, coords);
    if (result != 0)
    {
      elements.resize(elements.rows(), elementCols);
      coords.resize(coordRows, nodeCount);
    }
    return result;
  }
}
