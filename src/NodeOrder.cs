using devDept.Meshing;

/// <summary>
/// Ascending order of items by the value each one has in a key vector: item i sorts by keys[i].
/// </summary>
internal sealed class NodeOrder<T0> where T0 : new()
{
    private readonly dense1D<T0> keys;

    public NodeOrder(dense1D<T0> keys)
    {
        this.keys = keys;
    }

    /// <summary>
    /// The key source handed to the sort, which reads the key of each item by its index.
    /// </summary>
    public dense1D<T0> Less
    {
        get { return keys; }
    }
}
