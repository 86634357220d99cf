using System;
using System.Collections.Generic;

/// <summary>
/// Orders (score, id) pairs by score, then by id, so a sort puts the smallest score first and
/// equal scores keep a fixed order.
/// </summary>
internal sealed class CandidateComparer : IComparer<Tuple<double, uint>>, IComparer<Tuple<float, uint>>
{
    public CandidateComparer()
    {
    }

    public int Compare(Tuple<double, uint> Lhs, Tuple<double, uint> Rhs)
    {
        int order = Lhs.Item1.CompareTo(Rhs.Item1);
        return order != 0 ? order : Lhs.Item2.CompareTo(Rhs.Item2);
    }

    public int Compare(Tuple<float, uint> Lhs, Tuple<float, uint> Rhs)
    {
        int order = Lhs.Item1.CompareTo(Rhs.Item1);
        return order != 0 ? order : Lhs.Item2.CompareTo(Rhs.Item2);
    }
}
