using System;
using devDept.Meshing;

/// <summary>
/// Node-to-node adjacency in compressed form: the neighbours of node k are the entries of
/// Neighbors from position Starts[k] up to Starts[k + 1].
/// </summary>
internal sealed class Grid<T1> where T1 : new()
{
	private dense1D<T1> Starts = new dense1D<T1>();
	private dense1D<T1> Neighbors = new dense1D<T1>();

	public Grid()
	{
	}

	/// <summary>
	/// Takes the start positions (one per node plus the end) and the neighbour lists, as built by
	/// DenseSolver2.FactorizeDense. The storage is shared, not copied.
	/// </summary>
	public void adjacent_segments(dense1D<T1> starts, dense1D<T1> neighbors)
	{
		Starts = starts;
		Neighbors = neighbors;
	}

	/// <summary>
	/// Number of nodes.
	/// </summary>
	public uint NodeCount()
	{
		return Starts.empty() ? 0u : Starts.GetRowCount() - 1u;
	}

	/// <summary>
	/// The neighbour lists; range is set to the positions of node's list in them.
	/// </summary>
	public dense1D<T1> GetNeighbors(uint node, ref Tuple<uint, uint> range)
	{
		range = new Tuple<uint, uint>(Convert.ToUInt32(Starts.getAt(node)), Convert.ToUInt32(Starts.getAt(node + 1u)));
		return Neighbors;
	}

	/// <summary>
	/// Sets degrees to the number of neighbours of each node.
	/// </summary>
	public void GetDegrees(dense1D<T1> degrees)
	{
		uint count = NodeCount();
		degrees.clear();
		degrees.resize(count);
		for (uint k = 0u; k < count; k++)
		{
			dynamic degree = Convert.ToUInt32(Starts.getAt(k + 1u)) - Convert.ToUInt32(Starts.getAt(k));
			degrees.insert(k, degree);
		}
	}

	/// <summary>
	/// Appends the neighbours of node to list.
	/// </summary>
	public void AppendNeighbors(uint node, dense1D<T1> list)
	{
		uint last = Convert.ToUInt32(Starts.getAt(node + 1u));
		for (uint k = Convert.ToUInt32(Starts.getAt(node)); k < last; k++)
		{
			list.push_back(Neighbors.getAt(k));
		}
	}
}
