/*
 * Computes the determinant of three 3-element vectors, each read as three consecutive elements
 * from its offset, which equals the scalar triple product first · (second × third).
 */
using System.Runtime.CompilerServices;

internal static partial class VectorMath
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static dynamic MixWords(uint firstOffset, dynamic first, uint secondOffset, dynamic second, uint thirdOffset, dynamic third)
    {
        // Expands along the first vector's elements with alternating signs; dynamic binding
        // resolves the indexing and arithmetic at runtime.
        return first[firstOffset] * (second[secondOffset + 1U] * third[thirdOffset + 2U] - second[secondOffset + 2U] * third[thirdOffset + 1U])
            - first[firstOffset + 1U] * (second[secondOffset] * third[thirdOffset + 2U] - second[secondOffset + 2U] * third[thirdOffset])
            + first[firstOffset + 2U] * (second[secondOffset] * third[thirdOffset + 1U] - second[secondOffset + 1U] * third[thirdOffset]);
    }
}
