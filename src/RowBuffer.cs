using devDept.Meshing;

/// <summary>
/// Records two matching sides of the indexed cells as neighbours: each cell gets the other in
/// the neighbour table, in the row of its own side.
/// </summary>
internal sealed class RowBuffer<T1> where T1 : new()
{
	private readonly dense2D<T1> neighbors;
	private readonly MeshCellIndex<T1> index;

	public RowBuffer(dense2D<T1> table, MeshCellIndex<T1> cells)
	{
		neighbors = table;
		index = cells;
	}

	public void process(uint a, uint i)
	{
		uint cellA = 0u, sideA = 0u, cellB = 0u, sideB = 0u;
		index.SplitIndex(a, ref cellA, ref sideA);
		index.SplitIndex(i, ref cellB, ref sideB);
		dynamic first = cellA;
		dynamic second = cellB;
		neighbors.insertAt(sideA, cellA, second);
		neighbors.insertAt(sideB, cellB, first);
	}
}
