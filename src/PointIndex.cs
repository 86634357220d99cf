using devDept.Meshing;

/// <summary>
/// Node filter over a node-to-element table: a node passes when its entry is assigned, that is,
/// not UInt32.MaxValue.
/// </summary>
internal sealed class PointIndex<T0> where T0 : new()
{
    private readonly dense1D<T0> _values;

    public PointIndex(dense1D<T0> values)
    {
        _values = values;
    }

    public bool functorMethod(uint node)
    {
        dynamic value = _values.getAt(node);
        return value != uint.MaxValue;
    }
}
