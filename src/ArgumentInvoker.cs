/// <summary>
/// Target of a late-bound call that starts a closest-point search: the query point, then the best
/// distance, the best index, the bounds and the reached cell (node, level, child bits), all passed
/// by reference except the key and the predicate.
/// </summary>
internal delegate void ArgumentInvoker<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(T0 site, T1 target, T2 query, ref T3 distance, ref T4 nearest, T5 key, ref T6 lower, ref T7 upper, ref T8 node, ref T9 level, ref T10 childBits, T11 predicate);
