using devDept.Meshing;

/// <summary>
/// The plane-rotation generator under the name the tridiagonal routines use for it.
/// </summary>
internal sealed class BranchIndexer : RotationGenerator
{
    public BranchIndexer(ParameterProvider parameterProvider)
        : base(parameterProvider)
    {
    }

    public BranchIndexer()
    {
    }
}
