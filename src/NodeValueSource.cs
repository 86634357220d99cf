/// <summary>
/// True when Elements at first exceeds Elements at second, or equals it with first &gt; second;
/// dynamic resolves T0's comparisons at run time.
/// </summary>
internal sealed class NodeValueSource<T0> where T0 : new()
{
	public readonly devDept.Meshing.dense1D<T0> Elements;

	public NodeValueSource(devDept.Meshing.dense1D<T0> elements)
	{
		Elements = elements;
	}

	public bool functorMethod(uint first, uint second)
	{
		dynamic value = Elements.getAt(first);
		return value > Elements.getAt(second) || value == Elements.getAt(second) && first > second;
	}
}
