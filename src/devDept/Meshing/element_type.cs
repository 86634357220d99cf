namespace devDept.Meshing
{
	/// <summary>
	/// Element kinds of a connectivity table. The numeric values are used: MatrixDimensions is
	/// indexed by them, RefineMesh splits a face mix on 5 and a solid mix on 11, and WriteMeshFile
	/// writes every kind from 0 up to CM2_HEXA27. CM2_NONE also marks an unused node slot, which is
	/// uint.MaxValue once converted.
	/// </summary>
	public enum element_type
	{
		CM2_NONE = -1,
		CM2_EDGE2,
		CM2_EDGE3,
		CM2_FACET3,
		CM2_FACET6,
		CM2_FACEQ4,
		CM2_FACE_MIX,
		CM2_TETRA4,
		CM2_TETRA10,
		CM2_PYRAMID5,
		CM2_WEDGE6,
		CM2_HEXA8,
		CM2_SOLID_MIX,
		CM2_FACEQ8,
		CM2_FACEQ9,
		CM2_PYRAMID13,
		CM2_PYRAMID14,
		CM2_WEDGE15,
		CM2_WEDGE18,
		CM2_HEXA20,
		CM2_HEXA27
	}
}
