/// <summary>
/// Target of a late-bound metric call between two points: (site, planner, first point, first
/// element, first value, second point, second element, second value, ref length), returning the
/// call's result.
/// </summary>
internal delegate TResult MetricFunc<TSite, TPlanner, TFirst, TFirstElement, TFirstValue, TSecond, TSecondElement, TSecondValue, TLength, TResult>(TSite site, TPlanner planner, TFirst first, TFirstElement firstElement, TFirstValue firstValue, TSecond second, TSecondElement secondElement, TSecondValue secondValue, ref TLength length);
