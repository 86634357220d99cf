using System.Collections.Generic;
using devDept.Meshing;

/// <summary>
/// Journal of the elements around each node of an attached mesh: per node the valence (how many
/// elements hold it), a live flag and the summed quality of those elements. The weight tracker
/// measures a node set before and after a change through it; while no mesh is attached, the
/// tracker scores every change as 1.
/// </summary>
internal sealed class MeshSource<T0, T1> where T0 : new()
	where T1 : new()
{
	private ConstraintRecoveryMesh<T0, T1> mesh;

	private readonly List<double> valence = new List<double>();

	private readonly List<bool> live = new List<bool>();

	private readonly List<double> quality = new List<double>();

	/// <summary>
	/// Attaches the mesh and records every element that is in use.
	/// </summary>
	public void Attach(ConstraintRecoveryMesh<T0, T1> a)
	{
		Detach();
		mesh = a;
		FreeColumnMatrix<T1> connectivity = a.get_connectivity();
		dense1D<uint> columns = connectivity.ListActiveColumns();
		for (uint k = columns.begin(); k < columns.end(); k++)
		{
			RecordElement(connectivity.data_col(columns.getAt(k)), connectivity, 1d);
		}
	}

	/// <summary>
	/// Detaches the mesh and empties the journal.
	/// </summary>
	public void Detach()
	{
		mesh = null;
		valence.Clear();
		live.Clear();
		quality.Clear();
	}

	/// <summary>
	/// True while no mesh is attached.
	/// </summary>
	public bool IsDetached()
	{
		return mesh == null;
	}

	/// <summary>
	/// Sets the record of node: its valence, live flag and summed element quality.
	/// </summary>
	public void SetNodeRecord(uint node, double count, bool isLive, double sum)
	{
		while (valence.Count <= node)
		{
			valence.Add(0d);
			live.Add(false);
			quality.Add(0d);
		}
		valence[(int)node] = count;
		live[(int)node] = isLive;
		quality[(int)node] = sum;
	}

	public void ClearNodeRecord(uint node)
	{
		SetNodeRecord(node, 0d, false, 0d);
	}

	/// <summary>
	/// Over the live nodes of the list: first is the sum of their valences and second the sum of
	/// their mean element qualities. With average set, both are divided by the number of those
	/// nodes. Nodes with no elements add nothing to second.
	/// </summary>
	public void MeasureNodes(dense1D<T1> nodes, ref double first, ref double second, bool average)
	{
		uint counted = 0u;
		first = 0d;
		second = 0d;
		for (uint k = nodes.begin(); k < nodes.end(); k++)
		{
			int node = (int)(dynamic)nodes.getAt(k);
			if (node < live.Count && live[node])
			{
				first += valence[node];
				if (valence[node] > 0d)
				{
					second += quality[node] / valence[node];
				}
				counted++;
			}
		}
		if (average && counted != 0u)
		{
			first /= counted;
			second /= counted;
		}
	}

	/// <summary>
	/// Records that the elements of newElements replace those of oldElements.
	/// </summary>
	public void ReplaceElements(dense2D<T1> oldElements, dense2D<T1> newElements)
	{
		RecordElements(oldElements, -1d);
		RecordElements(newElements, 1d);
	}

	/// <summary>
	/// Measures the nodes as MeasureNodes does, but as if newElements had replaced oldElements; the journal
	/// is left as it was.
	/// </summary>
	public void MeasureReplacement(dense2D<T1> oldElements, dense2D<T1> newElements, dense1D<T1> nodes, ref double first, ref double second, bool average)
	{
		ReplaceElements(oldElements, newElements);
		MeasureNodes(nodes, ref first, ref second, average);
		ReplaceElements(newElements, oldElements);
	}

	private void RecordElements(dense2D<T1> elements, double sign)
	{
		uint offset = elements.data();
		for (uint column = 0u; column < elements.cols(); column++)
		{
			RecordElement(offset, elements, sign);
			offset += elements.ld();
		}
	}

	/// <summary>
	/// Adds (sign 1) or takes away (sign -1) the element stored from offset at each of its nodes.
	/// </summary>
	private void RecordElement(uint offset, dense2D<T1> elements, double sign)
	{
		double value = mesh.EvaluateAt(new TetrahedronElement<T1>(offset, elements));
		uint count = TetrahedronElement<T1>.GetNodeCountFor(offset);
		for (uint k = offset; k < offset + count; k++)
		{
			uint node = (uint)(dynamic)elements[k];
			if (node >= valence.Count)
			{
				SetNodeRecord(node, 0d, true, 0d);
			}
			valence[(int)node] += sign;
			quality[(int)node] += sign * value;
		}
	}
}
