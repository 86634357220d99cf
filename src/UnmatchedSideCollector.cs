using devDept.Meshing;

/// <summary>
/// Collects the packed index (element * sides + side) of every side that matches no other side
/// of the indexed cells: the boundary of a cavity.
/// </summary>
internal sealed class UnmatchedSideCollector<T1> where T1 : new()
{
	private readonly dense1D<T1> sides;

	public UnmatchedSideCollector(dense1D<T1> list)
	{
		sides = list;
	}

	public void process(uint a)
	{
		dynamic value = a;
		sides.push_back(value);
	}
}
