/// <summary>
/// Target of a late-bound call with a range, a query point, the best distance and the best index
/// passed by reference, and a predicate: (site, target, first, last, query, ref distance,
/// ref nearest, predicate).
/// </summary>
internal delegate void FindCallback<T0, T1, T2, T3, T4, T5, T6, T7>(T0 site, T1 target, T2 first, T3 last, T4 query, ref T5 distance, ref T6 nearest, T7 predicate);
