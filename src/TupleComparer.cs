using System;
using System.Collections.Generic;

/// <summary>
/// Orders node pairs by their first node, then by their second, so equal pairs sort next to each
/// other.
/// </summary>
internal sealed class TupleComparer : IComparer<Tuple<uint, uint>>
{
    public TupleComparer()
    {
    }

    public int Compare(Tuple<uint, uint> Lhs, Tuple<uint, uint> Rhs)
    {
        int order = Lhs.Item1.CompareTo(Rhs.Item1);
        return order != 0 ? order : Lhs.Item2.CompareTo(Rhs.Item2);
    }
}
