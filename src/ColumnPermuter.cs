using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Meshing;

using dependency_count_t = System.UInt32; ///A type providing the number of dependencies for a give variable.


/// <summary>
/// Re-arrange variables according to dependencies. Note: Small numbers are considered less or equal than large numbers (e.g., 0 <= 1 and 2 <= 1 for unsigned integers).
/// It also produces a permutation matrix.<para />
///   1. first independent variables are placed in a decreasing dependency-order,<para />
///   2. next dependent variables are placed in an increasing dependend-order<para />
/// </summary>
/// <typeparam name="T">Data-type </typeparam>
internal sealed class ColumnPermuter<T> where T : new()
{

    #region "Public"
    /**
    * @brief constructor with data_t type and additional information_t type
    * @param main data dense matrix
    * @param aux additional information data dense matrix
    */
    public ColumnPermuter(dense2D<T> main, dense2D<T> aux)
    {
        MainMatrix = main; AuxMatrix = aux;
    }

    public void PermuteColumns(dense1D<T> levels, dense1D<T> levelStarts, dense1D<T> positions)
    {
        uint col;
        uint index;
        uint row;
        uint target;

        uint INDEPENDENT = UInt32.MaxValue; // define cindependent index
        uint colCount;
        uint rowCount;

        dense1D<T> columns = new dense1D<T>();


        // Grouping must run first, because it fills positions with each old column's new index.
        GroupColumns(positions, columns, levels, levelStarts);
        colCount = AuxMatrix.cols();
        rowCount = AuxMatrix.rows();
        for (col = 0; (col < colCount); col++)
        {
            index = AuxMatrix.data_col(col);
            for (row = 0; (row < rowCount); ++row)
            {
                target = (uint)(dynamic)AuxMatrix.getAt(index);
                // Aux entries holding MaxValue are left unchanged. All other entries are
                // renumbered to the new column order.
                if (target != INDEPENDENT)
                    AuxMatrix.insert(index, (dynamic)positions[target]);
                ++index;
            }
        }
    }
    #endregion

    #region "Private"

    /**
    * @brief calculates the number of non zero elements in column
    * @param column index
    * @return number of non zero elements in column
    */
    private dependency_count_t CountNonZeros(uint column)
    {
        return CountDefined(MainMatrix.data_col(column), 0);
    }

    private dependency_count_t CountDefined(uint index, uint offset)
    {
        dependency_count_t count; // = 0 (see uint)

        dependency_count_t rows = MainMatrix.rows();
        count = 0;
        dynamic entry = MainMatrix.getAt(index);
        uint undefined = UInt32.MaxValue;
        // Each column's dependencies form a run that ends at the first UInt32.MaxValue or after
        // rows() entries. For example, with 4 rows, a column holding 3, 7, MaxValue, 0 counts 2.
        while (count < rows && entry != undefined)
        {
            ++count;
            ++index;
            // This guard stops reading past the column's last row once count reaches rows.
            if (count < rows)
                entry = MainMatrix.getAt(index);
        }
        return count;
    }

    /// <summary>
    /// swaps single columns of first and second and a given buffer
    /// </summary>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <param name="buffer"></param>
    /// <param name="count"></param>
    /// <param name="matrix"></param>
    private void __swap_cols(uint first, uint second, dense1D<T> buffer, uint count, dense2D<T> matrix)
    {
        buffer.resize(count);
        // The first column is saved to the buffer before it is overwritten, so these three copies
        // must stay in this order.
        VectorMath.CopyDense1DRange<T>(first, matrix, buffer.data(), buffer, count);
        VectorMath.CopyDense2DRange<T>(second, matrix, first, matrix, count);
        VectorMath.CopyDense1DRange<T>(buffer.data(), buffer, second, matrix, count);
    }

    /// <summary>
    /// swaps single columns of first and second and a given buffer inclusive swaping of information matrix
    /// </summary>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <param name="buffer"></param>
    private void __swap_cols(uint first, uint second, dense1D<T> buffer)
    {
        __swap_cols(MainMatrix.data_col(first), MainMatrix.data_col(second), buffer, MainMatrix.rows(), MainMatrix);
        // The aux matrix is swapped only when it is non-empty, so its columns follow the main
        // matrix's columns.
        if (!AuxMatrix.empty())
        {
            __swap_cols(AuxMatrix.data_col(first), AuxMatrix.data_col(second), buffer, AuxMatrix.rows(), AuxMatrix);
        }
    }

    /// <summary>
    /// the method resizes the matrix by removing independent variables located on the right and returns the range of these columns
    /// </summary>
    /// <param name="positions">array with the position of each column</param>
    /// <param name="columns">array with the column at each position</param>
    /// <param name="levels">array with the dependency levels</param>
    /// <param name="levelStarts">array with the start of each level</param>
    private void GroupColumns(dense1D<T> positions, dense1D<T> columns, dense1D<T> levels, dense1D<T> levelStarts)
    {
        uint index;
        uint count;
        uint column;
        List<System.Tuple<uint, uint>> entries;
        uint entryCount;
        uint cursor;
        uint level;
        uint colCount = MainMatrix.cols();
        uint rowCount = MainMatrix.rows();
        entries = new List<System.Tuple<uint, uint>>();

        uint position, current;
        dynamic from, to;
        dense1D<T> buffer = new dense1D<T>(rowCount);

        positions.clear();
        columns.clear();
        levels.clear();
        levelStarts.clear();

        // count nonzeros
        positions.resize(colCount);
        for (column = 0; column < colCount; ++column)
            positions.insert(column, (dynamic)column);
        columns.copy(positions);
        entries.Capacity = Convert.ToInt32(colCount); // reserve

        for (column = 0; column < colCount; ++column)
        {
            count = CountNonZeros(column);
            if (count > 0)
                entries.Add(new Tuple<uint, uint>(rowCount - count, column));  // invert keys
        }

        entries.Sort();
        entryCount = Convert.ToUInt32(entries.Count);
        cursor = 0;
        level = 0;
        if (entryCount > 0)
            level = rowCount - entries[(int)cursor].Item1;

        for (index = 0; index < entryCount; ++index, ++cursor)
        {
            count = entries[(int)cursor].Item1;
            column = entries[(int)cursor].Item2;
            count = rowCount - count;


            current = (uint)(dynamic)positions.getAt(column);

            // When the count changes, the finished level is recorded together with the index where
            // the next group begins.
            if (count != level)
            {
                levels.push_back((dynamic)level);
                levelStarts.push_back((dynamic)index);
                level = count;
            }
            if (current != index)
            {
                from = index;
                to = current;
                __swap_cols(from, to, buffer);
                // positions and columns must stay inverse maps, so both are updated alongside the
                // swap of the matrix data.
                positions[columns[from]] = current;
                positions[columns[to]] = index;
                DenseAlgorithms.SwapElements(from, to, columns);
            }
        }
        // This closes the last group; its boundary is entryCount, the number of kept columns.
        levels.push_back((dynamic)level);
        levelStarts.push_back((dynamic)entryCount);
        // Truncating to entryCount cuts off the columns at and beyond entryCount. The aux matrix
        // is cut the same way so the two stay column-aligned.
        MainMatrix.resize(MainMatrix.rows(), entryCount);
        if (!AuxMatrix.empty())
            AuxMatrix.resize(AuxMatrix.rows(), entryCount);

        for (index = 0, position = positions.begin(); index < colCount; ++index, ++position)
        {
            if ((uint)(dynamic)positions.getAt(position) >= entryCount)
                positions.insert(position, (dynamic)UInt32.MaxValue); // independent index
        }
    }
    #endregion

    #region "Members"
    public dense2D<T> MainMatrix = new dense2D<T>();///!< dependencies
    public dense2D<T> AuxMatrix = new dense2D<T>(); ///!< additional information e.g. to other data
    #endregion
};
