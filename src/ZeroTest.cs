/// <summary>
/// Whether an element holding both end nodes of an edge holds the edge itself. Every element
/// here is a simplex, whose nodes are all joined by edges, so it always does.
/// </summary>
internal static class ZeroTest<T1>
{
	public static bool IsSet()
	{
		return true;
	}
}
