/// <summary>
/// A split candidate: its sort key and the two nodes of its edge, smaller node first.
/// </summary>
internal sealed class Candidate
{
    public double first;
    public uint second;
    public uint third;

    public Candidate()
    {
    }

    public Candidate(double key, uint firstNode, uint secondNode)
    {
        first = key;
        second = firstNode;
        third = secondNode;
    }
}
