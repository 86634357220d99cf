using devDept.Meshing;

/// <summary>
/// Relaxation context of the isotropic optimiser: the mesh, the solver state and the cell cache
/// that its relaxation steps share.
/// </summary>
internal sealed class RelaxationContext<T0, T1> where T0 : new() where T1 : new()
{
    private readonly ConstraintRecoveryMesh<T0, T1> mesh;
    private readonly RelaxationState state;
    private readonly CellCache<T0, T1> cache;

    public RelaxationContext(ConstraintRecoveryMesh<T0, T1> a, RelaxationState i, CellCache<T0, T1> j)
    {
        mesh = a;
        state = i;
        cache = j;
    }
}
