/// <summary>
/// Target of a late-bound call that takes a target, an item and a list and reports a flag by
/// reference: (site, target, item, list, ref flag).
/// </summary>
internal delegate void RefCallDelegate<TSite, TTarget, TItem, TList, TFlag>(TSite site, TTarget target, TItem item, TList list, ref TFlag flag);
