/// <summary>
/// Declares an empty sealed class with no fields, methods or behaviour.
/// </summary>
internal sealed class Placeholder
{
}
