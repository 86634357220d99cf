/*
 * Computes a node renumbering for mesh m1 over ns nodes: ind lists old node indices in new order,
 * and cof maps each old index to its new position. The initial order comes from factorizing
 * m1.connectB, building adjacency from the result and sorting it. Nodes still unnumbered are then
 * appended from the edge endpoints in connectE, then from isolated_nodes, and any that remain take
 * the lowest numbers. A reservation or factorization failure reports a memory error and returns
 * early.
 */
using devDept.Meshing;

internal sealed partial class ConstraintRecoveryMesh<T0, T1> : DynamicVectorOps<T0, T1> where T0 : new() where T1 : new()
{
    public void RebuildNodeArrays(Tetramesh.data_type<T0, T1> m1, uint ns, dense1D<T1> ind, dense1D<T1> cof)
    {
        int err_code;
        uint nn;
        dense1D<T1> connect = new dense1D<T1>();
        dense1D<T1> ind0 = new dense1D<T1>();
        Grid<T1> m2_connect = new Grid<T1>();
        ColumnSorter sorter = new ColumnSorter();
        uint ind0_sz;
        uint in_pos, cof_pos, iso_pos;
        uint i;

        err_code = 0;
        ind.clear();
        cof.clear();

        // Reserve memory (upper bounds)
        if (!ind.reserve(ns, 1) || !cof.reserve(ns, 1))
        {
            // Reserving ns entries is enough because each of the ns nodes ends up numbered once.
            err_code = -199;
        }

        if (err_code < 0)
        {
            string file = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName();
            int line = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber() + 2;
            string msg = "FILE: " + file + "\nLINE: " + line + "\n";
            Context.ReportError(Tetramesh.data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, "SOLVERS", msg);
            return;
        }

        // A negative result from the factorization is reported as the same memory error.
        err_code = DenseSolver2.FactorizeDense<T1>(m1.connectB, ind0, connect);
        if (err_code < 0)
        {
            string file = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName();
            int line = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber() + 2;
            string msg = "FILE: " + file + "\nLINE: " + line + "\n";
            Context.ReportError(Tetramesh.data_type<T0, T1>.error_type.CM2_SYSTEM_MEMORY_ERROR, "SOLVERS", msg);
            return;
        }

        m2_connect.adjacent_segments(ind0, connect);

        // ind now holds the nodes reached through connectB in sorted order, and nn counts them.
        sorter.BuildStructure<T1>(m2_connect, ind, false);

        nn = ind.GetRowCount();
        ind0_sz = uint.MaxValue;

        // uint.MaxValue marks a node with no new number yet. Every later check for an unnumbered
        // node compares against it.
        ind.resize(ns, (dynamic)ind0_sz);
        cof.resize(ns, (dynamic)ind0_sz);

        in_pos = ind.begin();
        cof_pos = cof.begin();
        // Inverts ind into cof: for ind = [4, 0, 2] this sets cof[4]=0, cof[0]=1 and cof[2]=2.
        for (uint e = 0; e < nn; e++)
        {
            dynamic interNodes = ind.getAt(in_pos);
            cof.insert(cof_pos + interNodes, (dynamic)e);
            in_pos++;
        }

        in_pos = ind.begin();
        // Each column of connectE holds two node indices, in rows 0 and 1. An endpoint that is not
        // yet numbered gets the next number nn and is appended to ind. Every index must be below
        // ns for the cof lookup.
        if (nn < ns && !m1.connectE.empty())
        {
            for (i = 0; i < (uint)m1.connectE.cols(); i++)
            {
                dynamic index_1 = m1.connectE.functorMethod(0u, (uint)i);
                uint inter0 = (uint)index_1;
                dynamic f0 = cof.getAt(cof_pos + inter0);
                if (f0 == uint.MaxValue)
                {
                    cof.insert(cof_pos + inter0, (dynamic)nn);
                    ind.insert(in_pos + nn, (dynamic)inter0);
                    nn++;
                }
                dynamic index_2 = m1.connectE.functorMethod(1u, (uint)i);
                uint inter1 = (uint)index_2;
                dynamic f1 = cof.getAt(cof_pos + inter1);
                if (f1 == uint.MaxValue)
                {
                    cof.insert(cof_pos + inter1, (dynamic)nn);
                    ind.insert(in_pos + nn, (dynamic)inter1);
                    nn++;
                }
            }
        }

        // Isolated nodes
        if (nn < ns && !m1.isolated_nodes.empty())
        {
            iso_pos = m1.isolated_nodes.begin();
            for (i = 0; i < m1.isolated_nodes.GetRowCount(); i++)
            {
                dynamic index_1 = m1.isolated_nodes.getAt(iso_pos);
                uint inter0 = (uint)index_1;
                dynamic f0 = cof.getAt(cof_pos + inter0);
                if (f0 == uint.MaxValue)
                {
                    cof.insert(cof_pos + inter0, (dynamic)nn);
                    ind.insert(in_pos + nn, (dynamic)inter0);
                    nn++;
                }
                iso_pos++;
            }
        }

        // Append the remaining nodes and shift the already numbered ones
        if (nn < ns)
        {
            // Nodes still unnumbered take numbers 0 to num_missing-1, and every node that already
            // has a number is shifted up by num_missing.
            uint num_missing = ns - nn;
            DenseAlgorithms.ReverseThreeRanges(ind.begin(), ind.begin() + nn, ind.end(), ind);
            // nn is reused here to count the newly numbered nodes, starting from 0.
            i = nn = 0;
            // With ns = 5, nn = 3 and cof[4]=0, cof[0]=1, cof[2]=2, this loop gives node 1 number
            // 0 and node 3 number 1, while nodes 0, 2 and 4 become 3, 4 and 2.
            while (i < ns)
            {
                dynamic f = cof.getAt(cof_pos + i);
                if (f == uint.MaxValue)
                {
                    cof.insert(cof_pos + i, (dynamic)nn);
                    ind.insert(in_pos + nn, (dynamic)i);
                    nn++;
                }
                else
                {
                    dynamic tmp = cof.getAt(cof_pos + i);
                    cof.insert(cof_pos + i, tmp + num_missing);
                }
                i++;
            }
        }
    }
}
