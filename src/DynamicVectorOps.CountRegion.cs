/*
 * Counts face-connected regions of valid elements by depth-first flood fill over the Scratch
 * stack. Each popped element gets the current marker m in Flags and a tag in Flags2, and
 * neighbours are pushed only across faces that is_constrained rejects. When the stack drains, a
 * forward scan finds the next untagged element, increments m and seeds a new region, and m + 1 is
 * returned.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;
internal partial class DynamicVectorOps<T0, T1>: ElementTable<T0, T1> where T0: new() where T1: new()
{
    public int CountRegion()
    {
        uint ul = Connectivity.cols();
        dynamic m = invalid_marker();
        DynamicPredicates<T1> face = new DynamicPredicates<T1>();
        uint mark = Flags.begin();
        uint sy = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
        // With no elements nothing is labelled, so zero is returned before Residuals is read.
        if (ul == 0)
            return 0;
        Scratch.clear();
        Flags2.reset(1u);
        for (uint x = 0; x < ul; x++)
            if (!is_valid_elfe(x))
                Flags2.tag(x);
        dynamic seed = Residuals.getAt(0u);
        uint uk = Values.getAt(seed);
        dynamic start = uk;
        Scratch.push_back(start);
        uint r;
        do
        {
            while (!Scratch.empty())
            {
                dynamic top = Scratch.back();
                uint t = top;
                Scratch.pop_back();
                uint o = get_nodes(t);
                dynamic label = m;
                Flags.insert(t, label);
                Flags2.tag(t);
                for (uint x = 0; x < sy; x++)
                {
                    uint n = neighbor(t, x);
                    if (n != uint.MaxValue && !Flags2.is_tagged(n))
                    {
                        TetrahedronElement<T1>.CopyFaceIndices(x, o, Connectivity, 0U, face.nodes());
                        if (!is_constrained(face))
                        {
                            dynamic next = n;
                            Scratch.push_back(next);
                        }
                    }
                }
            }
            // The first pass gives r = 0, and later passes resume at the last restart index, which
            // mark holds as an offset from Flags.begin().
            r = mark - Flags.begin();
            for (; r < ul && Flags2.is_tagged(r); r++)
            {
            }
            if (r < ul)
            {
                m++;
                mark = Flags.begin() + r;
                dynamic restart = r;
                Scratch.push_back(restart);
            }
        } while (r < ul);
        return m + 1;
    }
}
