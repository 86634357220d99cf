/*
 * Decides whether an element's first three nodes share a cell. Each node is mapped through the
 * neighbourhood index to a slice of the flat cell list, and the three slices are intersected with
 * a sorted merge. The first common cell found is passed, with its nodes, to
 * TetrahedronElement<T1>.Locate.
 */
using devDept.Meshing;

    internal sealed partial class ConstraintRecoveryMesh<T0, T1> : DynamicVectorOps<T0, T1> where T0 : new() where T1 : new() {
        /// <summary>
        /// Reports true only when all nodes are in Values and the element lists of nodes 0, 1 and
        /// 2 share an entry; assumes at least three nodes and ascending lists.
        /// </summary>
        public bool TryLocate(DynamicPredicates<T1> type, UniqueVector<T1> neighbourhood, dense1D<T1> cellsStart, dense1D<T1> cells) {
            uint cellId;
            uint first, first_end, second, second_end, third, third_end;
            dynamic offset;
            uint elem;
            bool unique = false;
            uint nbr_nodes = type.nbr_nodes();
            // uint.MaxValue marks a node or neighbourhood entry that has no cell.
            dynamic invalid_cell = uint.MaxValue;
            // Any node outside Values, or marked with the sentinel, rejects the element before any
            // cell list is read.
            for (elem = 0; elem < nbr_nodes; ++elem) {
                var vertex = type.GetNode(elem);
                if (vertex >= Values.GetRowCount() || Values.getAt(vertex) == invalid_cell) {
                    return false;
                }
            }

            dynamic v0 = type.GetNode(0);
            cellId = neighbourhood.index(v0);
            if (cellId == invalid_cell) {
                return false;
            }

            // cellsStart holds prefix offsets: the cells of cellId lie between cellsStart[cellId]
            // and cellsStart[cellId+1], so an equal pair gives an empty slice and a false result.
            offset = cellsStart.getAt(cellId);
            first = cells.begin() + offset;
            offset = cellsStart.getAt(cellId + 1);
            first_end = cells.begin() + offset;
            dynamic v1 = type.GetNode(1);
            cellId = neighbourhood.index(v1);
            if (cellId == invalid_cell) {
                return false;
            }

            offset = cellsStart.getAt(cellId);
            second = cells.begin() + offset;
            offset = cellsStart.getAt(cellId + 1);
            second_end = cells.begin() + offset;
            dynamic v2 = type.GetNode(2);
            cellId = neighbourhood.index(v2);
            if (cellId == uint.MaxValue) {
                return false;
            }

            offset = cellsStart.getAt(cellId);
            third = cells.begin() + offset;
            offset = cellsStart.getAt(cellId + 1);
            third_end = cells.begin() + offset;
            // Each step advances a pointer whose value is below another's. For example, with
            // slices [2,5,7], [5,7] and [1,7], the steps advance first, third, first and second,
            // after which all three read 7.
            while (unique == false && first < first_end && second < second_end && third < third_end) {
                dynamic current = cells.getAt(first);
                dynamic candidate = cells.getAt(second);
                if (current < cells.getAt(second) || current < cells.getAt(third)) {
                    first++;
                    continue;
                }

                if (cells.getAt(second) < current || candidate < cells.getAt(third)) {
                    second++;
                    continue;
                }

                if (cells.getAt(third) < current || cells.getAt(third) < candidate) {
                    third++;
                    continue;
                }

                // Reached only when all three pointers read the same cell.
                TetrahedronElement<T1>.Locate(type, get_nodes(current), cells);
                unique = true;
            }

            return unique;
        }
    }
