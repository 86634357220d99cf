using devDept.Meshing;

internal sealed partial class DynamicPredicates<T0> : IMeshContext where T0 : new()
{
    #region AnyDifferentAt

    /// <summary>Tests three consecutive entries of a fixed vector pairwise for inequality.</summary>
    /// <param name="pos">Starting location.</param>
    /// <param name="valTest">Container holding the three entries.</param>
    /// <returns>True when the three entries are all different from each other.</returns>
    public static bool AnyDifferentAt(uint pos, vector_fixed<T0> valTest)
    {
        // The entries at pos, pos + 1 and pos + 2 must all exist; pos + 2 wraps around when pos is
        // above uint.MaxValue - 2.
        dynamic pt0 = valTest[pos];
        dynamic pt1 = valTest[pos + 1u];

        // With dynamic operands, != is resolved at run time on the entries' runtime types; the &&
        // chain stops at the first equal pair, so the third entry is only read when the first two
        // differ.
        return pt0 != pt1 && pt0 != valTest[pos + 2u] && pt1 != valTest[pos + 2u];
    }
    #endregion

    #region AnyDifferentAtDense

    /// <summary>Tests three consecutive entries of a dense container pairwise for inequality.</summary>
    /// <param name="pos">Starting location in the first dimension.</param>
    /// <param name="valTest">Container holding the three entries.</param>
    /// <returns>True when the three entries are all different from each other.</returns>
    public static bool AnyDifferentAtDense(uint pos, dense2D<T0> valTest)
    {
        dynamic pt0 = valTest.getAt(pos);
        dynamic pt1 = valTest.getAt(pos + 1u);

        return pt0 != pt1 && pt0 != valTest.getAt(pos + 2u) && pt1 != valTest.getAt(pos + 2u);
    }
    #endregion

    #region FindMatchIndex

    /// <summary>Finds which of three consecutive entries equals the given value.</summary>
    /// <param name="value">Value to look for.</param>
    /// <param name="pos">Starting location.</param>
    /// <param name="valTest">Container holding the three entries.</param>
    /// <returns>0, 1 or 2 for the matching entry; uint.MaxValue when none matches.</returns>
    public static uint FindMatchIndex(uint value, uint pos, vector_fixed<T0> valTest)
    {
        // uint.MaxValue is returned when no entry matches, so callers must test for it before
        // using the result as a position.
        uint ret = uint.MaxValue;

        dynamic valTest0 = valTest[pos];
        dynamic valTest1 = valTest[pos + 1u];
        dynamic valTest2 = valTest[pos + 2u];

        // Checks run in order, so when several entries equal value the lowest position wins, e.g.
        // entries 5, 7, 5 with value 5 give 0.
        if (value == valTest0)
        {
            ret = 0U;
        }
        else if (value == valTest1)
        {
            ret = 1U;
        }
        else if (value == valTest2)
        {
            ret = 2U;
        }
        return ret;
    }
    #endregion
}
