/// <summary>
/// Marks the element kinds that a mesh pass can be given as its element context.
/// </summary>
internal interface IMeshContext
{
}
