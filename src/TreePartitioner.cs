/// <summary>
/// Edge-cost source of the node path search: the search reads the cost of each edge from it
/// through late-bound calls, measured with its sampler.
/// </summary>
internal sealed class TreePartitioner
{
    private readonly SegmentSampler sampler;

    public TreePartitioner(SegmentSampler sampler)
    {
        this.sampler = sampler;
    }
}
