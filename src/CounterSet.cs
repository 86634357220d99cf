/// <summary>
/// Tuning values for the multishift QR routines, kept by BlockSizer for the queries above 11.
/// No routine of this family asks those, so the class holds nothing yet.
/// </summary>
internal sealed class CounterSet
{
    public CounterSet()
    {
    }
}
