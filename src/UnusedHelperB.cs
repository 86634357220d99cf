/// <summary>
/// Empty internal class with only a parameterless constructor, no state.
/// </summary>
internal sealed class UnusedHelperB
{
	public UnusedHelperB()
	{
	}
}
