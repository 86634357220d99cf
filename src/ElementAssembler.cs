using System;
using devDept.Meshing;

/// <summary>
/// Gradation control of a size field over a mesh: along every edge (i, j) of the elements,
/// h(j) is lowered to h(i) + gradation * |pi - pj| when it is above it, so sizes grow at most
/// by gradation per unit of length.
/// </summary>
internal static class ElementAssembler
{
	/// <summary>
	/// Applies the gradation to sizes over the elements of connect (of kind type, node
	/// coordinates in pos). Only positive sizes take part. The listed nodes are the sources: a
	/// change spreads from them (from every node when the list is empty), and they keep their own
	/// size unless lowerSources is true. passes bounds the number of sweeps over the edges; 0
	/// repeats them until no size changes. Returns 0, or -1 when connect does not hold elements of
	/// type over the nodes of pos.
	/// </summary>
	public static int Assemble<T, V>(dense2D<T> pos, dense2D<V> connect, element_type type, dense1D<V> nodes, bool lowerSources, int passes, double gradation, dense1D<T> sizes) where T : new() where V : new()
	{
		uint count = sizes.GetRowCount();
		uint rows = connect.rows();
		bool[] active = new bool[count];
		bool[] source = new bool[count];
		if (!MeshArrayHelpers.ValidateElements(connect, type, pos.cols()))
		{
			return -1;
		}
		for (uint k = 0u; k < nodes.GetRowCount(); k++)
		{
			uint node = Convert.ToUInt32(nodes.getAt(k));
			if (node < count)
			{
				active[node] = source[node] = true;
			}
		}
		if (nodes.empty())
		{
			for (uint k = 0u; k < count; k++)
			{
				active[k] = true;
			}
		}
		bool changed = true;
		for (int pass = 0; changed && (passes == 0 || pass < passes); pass++)
		{
			changed = false;
			for (uint e = 0u; e < connect.cols(); e++)
			{
				for (uint a = 0u; a < rows; a++)
				{
					for (uint b = 0u; b < rows; b++)
					{
						uint i = Convert.ToUInt32(connect.getAt(a, e));
						uint j = Convert.ToUInt32(connect.getAt(b, e));
						if (i == j || i >= count || j >= count || !active[i] || (source[j] && !lowerSources))
						{
							continue;
						}
						double hi = Convert.ToDouble(sizes.getAt(i));
						double hj = Convert.ToDouble(sizes.getAt(j));
						double length = 0.0;
						for (uint d = 0u; d < 3u; d++)
						{
							double delta = Convert.ToDouble(pos.getAt(d, i)) - Convert.ToDouble(pos.getAt(d, j));
							length += delta * delta;
						}
						double limit = hi + gradation * Math.Sqrt(length);
						if (hi > 0.0 && hj > limit)
						{
							dynamic value = limit;
							sizes.insert(j, value);
							active[j] = true;
							changed = true;
						}
					}
				}
			}
		}
		return 0;
	}
}
