using devDept.Meshing;

/// <summary>
/// Weight of a mesh change as the product of three weightings: the window over element counts,
/// the ratio tracker over the touched nodes and the power weighting over satisfied constraints.
/// Every reference and update goes to all three, in that order.
/// </summary>
internal sealed class ValueWeighting<T0, T1> where T0 : new() where T1 : new()
{
    private readonly WindowedSeries<T0> window;
    private readonly MeshWeightTracker<T0, T1> tracker;
    private readonly PowerWeighting<T0, T1> power;

    public ValueWeighting(WindowedSeries<T0> a, MeshWeightTracker<T0, T1> i, PowerWeighting<T0, T1> j)
    {
        window = a;
        tracker = i;
        power = j;
    }

    /// <summary>
    /// Product of the three weights of mesh against the reference set last; named as in BoundsBox,
    /// so that callers holding either weighting late-bound reach it.
    /// </summary>
    public double NodeWeight(dense2D<T1> a)
    {
        return window.NodeWeight(a) * tracker.ComputeRatioAgainstReference(a) * power.val(a);
    }

    public void set_ref(dense2D<T1> a)
    {
        window.set_ref(a);
        tracker.set_ref(a);
        power.set_ref(a);
    }

    public void replace_mesh(dense2D<T1> a, dense2D<T1> i)
    {
        window.replace_mesh(a, i);
        tracker.replace_mesh(a, i);
        power.replace_mesh(a, i);
    }

    public void remove_node(uint a)
    {
        window.remove_node(a);
        tracker.remove_node(a);
        power.remove_node(a);
    }

    public void add_node(uint a)
    {
        window.add_node(a);
        tracker.add_node(a);
        power.add_node(a);
    }
}
