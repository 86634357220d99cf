/// <summary>
/// Predicate whose functorMethod accepts every T0 item by always returning true.
/// </summary>
internal sealed class DefaultContext<T0>
{
	public bool functorMethod(T0 item)
	{
		return true;
	}
}
