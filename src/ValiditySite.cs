/// <summary>
/// Target of a late-bound call site of ElementTable.is_valid_elfe(element, ref first, ref second,
/// ref flag): the site, the table, the element and the three outputs, returning the result.
/// </summary>
internal delegate TResult ValiditySite<TSite, TTable, TElement, TFirst, TSecond, TFlag, TResult>(TSite site, TTable table, TElement element, ref TFirst first, ref TSecond second, ref TFlag flag);
