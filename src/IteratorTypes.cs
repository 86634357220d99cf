/*
 * Declares only a private generic delegate that takes one item and returns nothing.
 */
#pragma warning disable 1591

internal static class IteratorTypes
{
    private delegate void ItemAction<T0>(T0 item);
}
