/*
 * Tests that vector_num zero-fills skipped slots when inserting past the end, and sorts ascending.
 */
using devDept.Meshing;
using Xunit;

public class VectorNumTests
{
    [Fact]
    public void InsertPastTheEndGrowsAndSortOrdersValues()
    {
        vector_num<int> v = new vector_num<int>();
        v.insert(2u, 5);
        // The expected size stays three, so inserting within range overwrites instead of shifting.
        v.insert(0u, 9);
        Assert.Equal(3u, v.size());
        v.sort(0u, 3u);
        Assert.Equal(new[] { 0, 5, 9 }, new[] { v[0u], v[1u], v[2u] });
    }
}
