/// <summary>
/// Target of a late-bound call that evaluates a pair of items and hands back a label and a weight
/// by reference: (site, target, mesh, values, first, second, threshold, ref label, ref weight).
/// </summary>
internal delegate void InvokeDelegate<T0, T1, T2, T3, T4, T5, T6, T7, T8>(T0 site, T1 target, T2 mesh, T3 values, T4 first, T5 second, T6 threshold, ref T7 label, ref T8 weight);
