using devDept.Meshing;

/// <summary>
/// Table sizes per element kind, indexed by the numeric value of element_type. A value outside
/// the table (CM2_NONE included) gives 0.
/// </summary>
internal static class MatrixDimensions
{
	// Order of element_type: EDGE2, EDGE3, FACET3, FACET6, FACEQ4, FACE_MIX, TETRA4, TETRA10,
	// PYRAMID5, WEDGE6, HEXA8, SOLID_MIX, FACEQ8, FACEQ9, PYRAMID13, PYRAMID14, WEDGE15, WEDGE18,
	// HEXA20, HEXA27. The mixed kinds take the largest of their members.
	private static readonly uint[] NodesPerElement = { 2, 3, 3, 6, 4, 4, 4, 10, 5, 6, 8, 8, 8, 9, 13, 14, 15, 18, 20, 27 };

	private static readonly uint[] SidesPerElement = { 2, 2, 3, 3, 4, 4, 4, 4, 5, 5, 6, 6, 4, 4, 5, 5, 5, 5, 6, 6 };

	private static readonly uint[] NodesPerSide = { 1, 1, 2, 3, 2, 2, 3, 6, 4, 4, 4, 4, 3, 3, 8, 9, 8, 9, 8, 9 };

	/// <summary>
	/// Nodes per element: the row count of a connectivity table of this kind.
	/// </summary>
	public static uint GetNodeCount(uint type)
	{
		return type < NodesPerElement.Length ? NodesPerElement[type] : 0u;
	}

	/// <summary>
	/// Sides per element: the row count of a neighbour table of this kind.
	/// </summary>
	public static uint GetSideCount(uint type)
	{
		return type < SidesPerElement.Length ? SidesPerElement[type] : 0u;
	}

	/// <summary>
	/// Nodes per side: the row count of a boundary table of this kind.
	/// </summary>
	public static uint mix(uint type)
	{
		return type < NodesPerSide.Length ? NodesPerSide[type] : 0u;
	}
}
