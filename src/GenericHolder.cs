/// <summary>
/// Generic class over T0 with no members, fields or behaviour of its own.
/// </summary>
internal sealed class GenericHolder<T0>
{
}
