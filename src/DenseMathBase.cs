/// <summary>
/// Base of the constants holder. It has no members of its own.
/// </summary>
internal class DenseMathBase
{
}
