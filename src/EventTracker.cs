using devDept.Meshing;

/// <summary>
/// Cavity of one point insertion: the elements to be replaced, the faces of its front (each
/// coded as element * 4 + local face), the quality of the element each front face would form
/// with the point, and the faces set aside while the front is reworked.
/// </summary>
internal sealed class EventTracker<T0, T1> where T0 : new() where T1 : new()
{
	/// <summary>
	/// The node being inserted.
	/// </summary>
	public uint PointIndex;
	public dense1D<T1> Pending = new dense1D<T1>();
	private dense1D<T1> elements = new dense1D<T1>();
	private dense1D<T1> frontFaces = new dense1D<T1>();
	private dense1D<T0> frontValues = new dense1D<T0>();

	public EventTracker()
	{
		PointIndex = uint.MaxValue;
	}

	/// <summary>
	/// Empties the cavity for a new point; the storage is kept.
	/// </summary>
	public void Reset()
	{
		PointIndex = uint.MaxValue;
		elements.clear();
		frontFaces.clear();
		frontValues.clear();
		Pending.clear();
	}

	/// <summary>
	/// Empties the cavity and releases its storage.
	/// </summary>
	public void ReleaseCavity()
	{
		Reset();
		elements.clear_hard();
		frontFaces.clear_hard();
		frontValues.clear_hard();
		Pending.clear_hard();
	}

	public void insert(uint element)
	{
		dynamic value = element;
		elements.push_back(value);
	}

	/// <summary>
	/// Adds the elements at positions first to last of list.
	/// </summary>
	public void insert(uint first, uint last, dense1D<T1> list)
	{
		for (; first != last; first++)
		{
			elements.push_back(list.getAt(first));
		}
	}

	/// <summary>
	/// Drops the cavity, so the point is not inserted.
	/// </summary>
	public void SetFailed()
	{
		elements.clear();
		frontFaces.clear();
		frontValues.clear();
	}

	public dense1D<T1> GetElements()
	{
		return elements;
	}

	public dense1D<T1> GetFrontFaces()
	{
		return frontFaces;
	}

	public dense1D<T0> GetFrontValues()
	{
		return frontValues;
	}
}
