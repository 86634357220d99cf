using System;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1>
    where T0 : new()
    where T1 : new()
{
    /// <summary>
    /// Each entry encodes cell*FacesPerCell+face; it is rewritten as the same face keyed from the
    /// neighbouring cell, then the whole array is reversed.
    /// </summary>
    /// <summary>
    /// Turns each face code of a (element * faces + face) into its element, in place.
    /// </summary>
    private static void ToElements(uint faces, dense1D<T1> a)
    {
        for (uint i = a.begin(); i != a.end(); i++)
        {
            dynamic s = a.getAt(i);
            a.insert(i, (dynamic)(uint)(s / faces));
        }
    }

    public void SweepCells(dense1D<T1> a)
    {
        uint i, j, m, n, p;
        dynamic s;
        uint v = a.GetRowCount();
        i = a.begin();
        j = Convert.ToUInt32((object)TetrahedronElement<T1>.SideCount.Faces);
        for (m = 0; m < v; m++)
        {
            s = a.getAt(i);
            // Example with four faces per cell: code 13 gives cell 3, face 1.
            n = (uint)(s / j);
            uint x = (uint)(s % j);
            p = Mesh.neighbor(n, x);
            uint boundary = Mesh.find_boundary(p, n);
            s = p * j + boundary;
            a.insert(i, s);
            i++;
        }

        // Reversal runs after all codes are swapped.
        DenseAlgorithms.ReverseRangeChecked<T1>(a.begin(), a.end(), a);
    }
}
