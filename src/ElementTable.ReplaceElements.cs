/*
 * Replaces a cavity of elements with new elements whose node lists are the columns of B, reusing
 * cavity slots where possible, and links the new elements to the elements surrounding the cavity.
 * Side matching runs twice: first over the cavity's own node lists to find its open sides, then
 * over B's columns plus the outer neighbors' node lists to build the new adjacency. Every step
 * before the second match's check works only in scratch buffers, so a failure up to that point
 * returns false before any element is created, reused or destroyed. On success, order holds the
 * ids of the new elements.
 */
using System;

internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new() {
      public bool ReplaceElements(devDept.Meshing.dense1D<T1> cavity, devDept.Meshing.dense2D<T1> B, devDept.Meshing.dense1D<T0> merge_data, devDept.Meshing.dense1D<T1> order)
         {
            // StagingB, RowBlock and ColBlock are shared member buffers used here as scratch; the
            // later exits clear them.
            devDept.Meshing.dense1D<T1> cnodes = StagingB;
            devDept.Meshing.dense2D<T1> clists = RowBlock, nnel = ColBlock;
            uint from, pos, dst, cpt, ld, nn_row, face, m, fpt, last, addr, lr, col, total;
            bool ret;
            uint rows = cavity.GetRowCount();
            uint cols = B.cols();
            uint n_min = Math.Min(rows, cols);
            UnmatchedSideCollector<T1> rcm = new UnmatchedSideCollector<T1>(cnodes);
            RowBuffer<T1> ns = new RowBuffer<T1>(nnel, SparseMatrix);
            Tally tally = new Tally();
            // uint.MaxValue marks a missing neighbor or an unmatched side slot.
            dynamic fail = uint.MaxValue;
            uint mxcn = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Sides);
            uint nsn = Convert.ToUInt32(ElementSize.Nodes);
            uint nnpe = Convert.ToUInt32(ElementSize.Nodes);
            order.clear();
            if ((rows + cols == 0))
            {
               return true;
            }
            dynamic pdf = cavity.front();
            dynamic num = this.color(pdf);
            clists.clear();
            nnel.clear();
            if ((!clists.reserve(Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Sides), rows + cols, 1) || !nnel.reserve(mxcn, rows + cols, 1)))
            {
               return false;
            }
            if (!order.reserve(cols + rows, 1))
            {
               return false;
            }
            // Each cavity element's node list becomes one column of clists, so a side code
            // row*mxcn+face refers to cavity position row.
            MatrixKernels.push_back<T1, T1>(Connectivity, cavity, clists);
            cnodes.clear();
            SparseMatrix.ContainsCell(clists, Math.Max(rows, cols) * mxcn);
            SparseMatrix.FillCells(rows, 0);
            // Through rcm, the match writes into cnodes the side codes left without a partner
            // inside the cavity; with mxcn 4, code 9 means cavity position 2, face 1.
            ret = NearestNodeFinder.MatchSides<T1>(SparseMatrix, tally, rcm, 2);
            col = cnodes.GetRowCount();
            clists.clear();
            if (!ret)
            {
               cnodes.clear();
               return false;
            }
            clists.push_back(B);
            from = 0;
            pos = dst = cnodes.begin();
            // Compacts cnodes in place (dst never passes pos), turning each open side into the
            // code of the outer element's facing side and dropping sides with no outer neighbor.
            while ((from < col))
            {
               dynamic i = cnodes.getAt(pos);
               nn_row = i / mxcn;
               face = i % mxcn;
               dynamic px8 = cavity.getAt(nn_row);
               nn_row = px8;
               m = neighbor(nn_row, face);
               if ((m != fail))
               {
                  fpt = find_boundary(m, nn_row);
                  dynamic px9 = ((m * mxcn) + fpt);
                  cnodes.insert(dst, px9);
                  dst++;
               }

               from++;
               pos++;
            }

            cnodes.resize(dst - cnodes.begin());
            col = cnodes.GetRowCount();
            // Sorting groups all codes of one outer element together, which the distinct-element
            // test below relies on.
            DenseAlgorithms.SortRange<T1>(cnodes.begin(), cnodes.end(), cnodes);
            from = 0;
            pos = cnodes.begin();
            last = fail;
            while ((from < col))
            {
               dynamic i = cnodes.getAt(pos);
               m = i / mxcn;
               if ((m != last))
               {
                  last = m;
                  dynamic px10 = m;
                  order.push_back(px10);
                  clists.__push_back(GetRow(m).nodes(), 1u);
               }

               // Recodes from element id to clists column; with mxcn 4, m 10, face 2 (code 42) and
               // the fourth column just added (index 3), 42 + (3 - 10) * 4 = 14 = 3 * 4 + 2.
               dynamic px11 = (clists.cols() - 1 - m) * mxcn;
               cnodes.insert(pos, cnodes.getAt(pos) + px11);
               from++;
               pos++;
            }

            // total is B's columns plus one column per distinct outer neighbor.
            total = clists.cols();
            nnel.resize(mxcn, total, fail);
            SparseMatrix.ClearCells();
            SparseMatrix.FillCells(cols, 0);
            from = 0;
            pos = cnodes.begin();
            while ((from < col))
            {
               dynamic i = cnodes.getAt(pos);
               SparseMatrix.InsertVector(i);
               from++;
               pos++;
            }

            // Matching the new elements and outer sides fills nnel with the column index of each
            // side's partner, leaving fail where none is found.
            ret = NearestNodeFinder.MatchSides<T1>(SparseMatrix, ns, tally, 2);
            if (ret)
            {
               ret = IsUniformGrid(nnel);
            }

            // Up to here the element table's elements are unchanged, so returning false leaves the
            // mesh as it was.
            if (!ret)
            {
               cnodes.clear();
               clists.clear();
               nnel.clear();
               return false;
            }

            from = 0;
            ld = clists.begin();
            // The first n_min cavity slots are rebuilt in place from B's columns, after their old
            // node map entries are purged.
            while ((from < n_min))
            {
               dynamic px13 = cavity.getAt(from);
               nn_row = px13;
               dynamic px14 = nn_row;
               order.push_back(px14);
               addr = Connectivity.data_col(nn_row);
               purge_node_map(addr, addr + nsn, Connectivity);
               dynamic px15 = merge_data.getAt(from);
               create_elfe_inplace(ld, clists, nn_row, px15);
               from++;
               ld += nsn;
            }

            // Runs only when B has more columns than the cavity has elements; the extra elements
            // take the first cavity element's color.
            from = n_min;
            while ((from < cols))
            {
               dynamic px16 = merge_data.getAt(from);
               nn_row = this.create_elfe(0u, new devDept.Meshing.vector_fixed<T1>(ld, clists, nsn), num, px16);
               dynamic px17 = nn_row;
               order.push_back(px17);
               from++;
               ld += nsn;
            }

            // Runs only when the cavity is larger than B; the leftover elements are destroyed.
            for (; (from < rows); from++)
            {
               dynamic px18 = cavity.getAt(from);
               nn_row = px18;
               addr = Connectivity.data_col(nn_row);
               purge_node_map(addr, addr + nsn, Connectivity);
               destroy_elfe(nn_row);
            }

            // order then holds the neighbor ids followed by the new ids; the loops below index it
            // as new ids first, then neighbors, matching clists column order.
            DenseAlgorithms.ReverseThreeRanges<T1>(order.begin(), order.begin() + total - cols, order.end(), order);
            from = 0;
            cpt = nnel.begin();
            // Translates each partner column index in nnel into an element id through order.
            while ((from < (total * nnpe)))
            {
               if ((nnel.getAt(cpt) != fail))
               {
                  dynamic pez = nnel.getAt(cpt);
                  nnel.insert(cpt, order.getAt(pez));
               }

               from++;
               cpt++;
            }

            from = 0;
            cpt = nnel.begin();
            // The new elements' neighbor lists are copied whole from their nnel columns.
            while ((from < cols))
            {
               dynamic px20 = order.getAt(from);
               m = px20;
               VectorMath.CopyDense2DRange<T1>(cpt, nnel, Buffer.data_col(m), Buffer, mxcn);
               from++;
               cpt += mxcn;
            }

            // Outer neighbors get only the faces that found a partner, so their other links stay
            // as they were.
            while ((from < total))
            {
               dynamic px21 = order.getAt(from);
               m = px21;
               for (lr = 0; (lr < mxcn); lr++)
               {
                  if ((nnel.getAt(cpt + lr) != fail))
                  {
                     dynamic pfa = nnel.getAt(cpt + lr);
                     this.set_neighbor(m, lr, pfa);
                  }
               }

               from++;
               cpt += mxcn;
            }

            // Trimming to cols leaves only the new element ids as the result.
            order.resize(cols);
            ColorNodeRange(order.begin(), order.end(), order);
            cnodes.clear();
            clists.clear();
            nnel.clear();
            return true;
         }
}
