/// <summary>
/// Empty class with only a parameterless constructor.
/// </summary>
internal sealed class ReservedSlot
{
    public ReservedSlot()
    {
    }
}
