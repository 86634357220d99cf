using System;
using devDept.Meshing;

/// <summary>
/// Locates points in the coloured elements of a mesh and reads the metric there: the containing
/// element is found by the index walk, and the metric is interpolated at the point's position in
/// it.
/// </summary>
internal class PathLocatorBase<T0, T1>
	where T0 : new()
	where T1 : new()
{
	protected readonly ResizableVector<T0> Metric;

	protected readonly MeshElementIndex<T0, T1> Index;

	protected readonly ElementTable<T0, T1>.ColorDataSource Colors;

	private ConvergenceFlag estimate = new ConvergenceFlag(new UnsignedCounter(1u), Convert.ToUInt32(TetrahedronElement<T1>.SideCount.N_SIDES));

	private vector_fixed<T0> address = new vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));

	public PathLocatorBase(ResizableVector<T0> metric, MeshElementIndex<T0, T1> index, ElementTable<T0, T1>.ColorDataSource colors)
	{
		this.Metric = metric;
		this.Index = index;
		this.Colors = colors;
	}

	public MeshElementIndex<T0, T1> GetElementIndex()
	{
		return this.Index;
	}

	/// <summary>
	/// The element recorded for a node, or uint.MaxValue for a node the index does not know.
	/// </summary>
	public uint MapIndex(uint node)
	{
		dense1D<T1> values = this.Index.GetValues();
		if (node >= values.GetRowCount())
		{
			return uint.MaxValue;
		}

		dynamic element = values.getAt(node);
		return element;
	}

	/// <summary>
	/// Finds the coloured element holding point, starting the walk from element unless it is
	/// uint.MaxValue, and interpolates the metric of its four nodes at the point. element keeps
	/// uint.MaxValue when no such element is found.
	/// </summary>
	public bool TryLocatePoint(vector_fixed<T0> point, ref uint element, MutableScalar value)
	{
		if (!this.Index.find_element_containing_if(point, ref element, this.address, 1E-12, true, this.estimate, this.Colors))
		{
			return false;
		}

		dense2D<T1> elements = this.Index.GetElements();
		TetrahedronElement<T1> tetrahedron = new TetrahedronElement<T1>(elements.data_col(element), elements);
		return this.Metric.TestQuad(this.address, tetrahedron.GetNodeId(0u), tetrahedron.GetNodeId(1u), tetrahedron.GetNodeId(2u), tetrahedron.GetNodeId(3u), value);
	}
}
