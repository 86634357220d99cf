/// <summary>
/// Holds no fields and only an empty constructor, so an instance carries no behaviour.
/// </summary>
internal sealed class ReservedOne
{
	public ReservedOne()
	{
	}
}
