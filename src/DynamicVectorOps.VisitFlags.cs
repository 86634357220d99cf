/*
 * Keeps a per-row list of flags, scans a run of stored entries for one whose value is a flagged
 * row, and builds a starting mesh over a box. ComputeMeasure adds four corner nodes, joins them
 * into two three-node elements, links each element to the other and each corner to an element,
 * then returns FindMinimumCost(false).
 */
using System;
using System.Collections.Generic;
using devDept.Meshing;

    internal partial class DynamicVectorOps<T0, T1> : ElementTable<T0, T1>
        where T0 : new()
        where T1 : new()
    {
        public bool IsFlagged(uint rowA)
        {
            // Rows past the end of the list, or a list never set, count as unflagged. Because
            // Count cannot exceed int.MaxValue, the conversion only runs on rows that fit in an
            // int.
            return Flags3 != null && rowA < Flags3.Count && Flags3[Convert.ToInt32(rowA)];
        }
        public bool ScanUntilMatch(uint cell, uint end, dense1D<T1> voxel_size)
        {
            bool flag = false;
            // Stops at the first entry that passes IsFlagged or when num reaches end; if cell equals
            // end, nothing is tested and the result is false.
            for (uint num = cell; !flag && num != end; num++)
            {
                // The stored value at position num is itself used as the row to test.
                dynamic voxel_size2 = voxel_size.getAt(num);
                flag = IsFlagged(voxel_size2);
            }

            return flag;
        }
        public void SetVisitedFlags(List<bool> _frozen)
        {
            // The list is held by reference, so later changes by the caller show up in IsFlagged.
            Flags3 = _frozen;
        }
        protected double ComputeMeasure(vector_fixed<T0> min, vector_fixed<T0> max)
        {
            vector_fixed<T1> vector_fixed;
            vector_fixed<T0> vector_fixed2 = new vector_fixed<T0>(3u);
            vector_fixed = new vector_fixed<T1>(4u);
            dynamic pos0_x, pos1_x;
            uint num, num3;
            dynamic BIG_FLOAT_POS = uint.MaxValue;

            // After clearing, Residuals holds exactly the four new corners, in insertion order.
            Residuals.clear();
            VectorMath.CopyVectorToVector<T0, T0>(min, vector_fixed2);
            MutableScalar scalar = new MutableScalar(0d);
            // Only coordinates 0 and 1 change between corners. For min (0,0) and max (2,3), the
            // corners are (0,0), (2,0), (2,3) and (0,3).
            num = push_back_nodes(vector_fixed2, scalar);
            pos0_x = num;
            Residuals.push_back(pos0_x);
            vector_fixed2[0u] = max[0u];
            dynamic second, first;
            uint num2 = push_back_nodes(vector_fixed2, scalar);
            uint num4, num5, num6;
            dynamic pos0_y = num2;
            Residuals.push_back(pos0_y);
            vector_fixed2[1u] = max[1u];
            num3 = push_back_nodes(vector_fixed2, scalar);
            pos1_x = num3;
            Residuals.push_back(pos1_x);
            vector_fixed2[0u] = min[0u];
            num4 = push_back_nodes(vector_fixed2, scalar);
            dynamic pos1_y = num4;
            Residuals.push_back(pos1_y);

            pos0_x = num;
            pos0_y = num2;
            pos1_x = num3;
            vector_fixed[0u] = pos0_x;
            vector_fixed[1u] = pos0_y;
            vector_fixed[2u] = pos1_x;
            // Both elements share the diagonal from num to num3.
            num5 = create_elfe(0, vector_fixed, invalid_marker());

            pos0_x = num;
            pos1_y = num4;
            pos1_x = num3;
            vector_fixed[0u] = pos0_x;
            vector_fixed[1u] = pos1_x;
            vector_fixed[2u] = pos1_y;
            num6 = create_elfe(0, vector_fixed, invalid_marker());
            second = num6;

            // Each element's record names the other element in one slot and uint.MaxValue in the
            // other two.
            vector_fixed[0u] = BIG_FLOAT_POS;
            vector_fixed[1u] = second;
            vector_fixed[2u] = BIG_FLOAT_POS;
            Buffer.__construct(num5, vector_fixed);
            first = num5;
            vector_fixed[0u] = BIG_FLOAT_POS;
            vector_fixed[1u] = BIG_FLOAT_POS;
            vector_fixed[2u] = first;
            Buffer.__construct(num6, vector_fixed);

            first = num5;
            second = num6;
            // Each corner is mapped to an element that contains it.
            Values.insert(num, first);
            Values.insert(num2, first);
            Values.insert(num3, second);
            Values.insert(num4, second);
            return FindMinimumCost(false);
        }
    }
