/// <summary>
/// Target of a late-bound call that searches one cell of a tree: the query point, the best
/// distance and the best index passed by reference, then the key, the bounds, the cell (node,
/// level, child bits, corner), the cell to skip, the child to visit first, and a predicate.
/// </summary>
internal delegate void CloseCallback<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>(T0 site, T1 target, T2 query, ref T3 distance, ref T4 nearest, T5 key, T6 lower, T7 upper, T8 node, T9 level, T10 childBits, T11 corner, T12 skip, T13 sibling, T14 predicate);
