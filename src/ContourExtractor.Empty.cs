internal static partial class ContourExtractor
{
}
