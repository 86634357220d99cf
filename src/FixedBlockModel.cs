using devDept.Meshing;

/// <summary>
/// Fixed element weight: the mesh's own quality of an element, from its evaluator, coordinates and
/// node sizes.
/// </summary>
internal sealed class FixedBlockModel<T0, T1> where T0 : new() where T1 : new()
{
    private readonly ConstraintRecoveryMesh<T0, T1> mesh;

    public FixedBlockModel(ConstraintRecoveryMesh<T0, T1> a)
    {
        mesh = a;
    }

    public double val(TetrahedronElement<T1> element)
    {
        return mesh.EvaluateAt(element);
    }
}
