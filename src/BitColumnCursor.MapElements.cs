/*
 * Scales each element's offset from its origin by a per-element coefficient and rounds it to an
 * unsigned integer, clamping values outside the range; MapElements wraps TryMapElements.
 */
using System;

internal sealed partial class BitColumnCursor<T0, T1> where T0 : new() where T1 : new()
{
    private bool TryMapElements(uint start, devDept.Meshing.vector_fixed<T0> values, devDept.Meshing.vector_fixed<T1> mapped)
    {
        uint i;
        bool allInRange = true;
        for (i = 0; i < Length; i++)
        {
            // Dynamic arithmetic lets the subtraction and scaling work with whatever numeric types
            // T0 and the fields hold.
            dynamic w = ((dynamic)values[i] - origins[i]) * (dynamic)Coefficients[i];
            if (w < 0d)
            {
                mapped[i] = (T1)(dynamic)0u;
                allInRange = false;
            }
            else
            {
                // Shift binds looser than minus, so the bound is 2^(ExponentWidth-1); with
                // ExponentWidth 8, w of 130 stores 127 and reports false.
                if (w >= 1u << (int)ExponentWidth - 1)
                {
                    mapped[i] = (T1)((dynamic)(1u << (int)ExponentWidth - 1) - 1);
                    allInRange = false;
                }
                else
                {
                    mapped[i] = (T1)Convert.ToUInt32(Math.Round(w));
                }
            }
        }
        return allInRange;
    }

    private bool MapElements(devDept.Meshing.vector_fixed<T0> values, devDept.Meshing.vector_fixed<T1> mapped)
    {
        return TryMapElements(0, values, mapped);
    }
}
