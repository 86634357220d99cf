/// <summary>
/// Solver state shared by the relaxation steps of the isotropic optimiser.
/// </summary>
internal sealed class RelaxationState
{
    public RelaxationState()
    {
    }
}
