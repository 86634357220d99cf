using System;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

/// <summary>
/// Element data of a mesh: positions, connectivity, neighbors, ancestors, colors and qualities
/// </summary>
/// <typeparam name="T0">The POS data type, typically a 3D tuple</typeparam>
/// <typeparam name="T1">The integral type used to specify indices, typically ushort or uint</typeparam>
internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new()
{
    private static CallSite<Func<CallSite, object, uint, object>> filterSite;

    /// <summary>
    /// Evaluates the filter for the cell at the given index
    /// </summary>
    private static dynamic EvaluateAt(object filter, uint index)
    {
        if (filterSite == null)
        {
            // The call site is built once on first use and cached in a static field shared by all
            // calls with these type arguments.
            filterSite = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100421867), null, typeof(ElementTable<T0, T1>), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
        }
        return filterSite.Target(filterSite, filter, index);
    }

    /// <summary>
    /// Returns the min and max quality of the cells accepted by the filter
    /// </summary>
    /// <param name="filter">The cell filter</param>
    public Tuple<double, double> quality_stats(object filter)
    {
        uint count = Connectivity.cols();
        uint k = Values2.begin();
        // Starts with min at MaxValue and max at MinValue so the first accepted value replaces
        // both.
        Tuple<double, double> range = new Tuple<double, double>(double.MaxValue, double.MinValue);
        bool found = false;
        // m indexes cells for the filter while k walks the quality values in step from
        // Values2.begin().
        for (uint m = 0; m < count; m++, k++)
        {
            dynamic value = Values2.getAt(k);
            dynamic excluded = !EvaluateAt(filter, m);
            // Cells whose quality equals double.MinValue are skipped as well as those the filter
            // rejects, so they never count toward the range.
            if (excluded || value == double.MinValue)
                continue;
            if (value < range.Item1)
                range = new Tuple<double, double>(value, range.Item2);
            if (value > range.Item2)
                range = new Tuple<double, double>(range.Item1, value);
            found = true;
        }
        // When no cell qualifies, the range would still be (MaxValue, MinValue); returning (0, 0)
        // gives callers a finite pair instead.
        if (!found)
            range = new Tuple<double, double>(0d, 0d);
        return new Tuple<double, double>(range.Item1, range.Item2);
    }

    /// <summary>
    /// Return a tuple containing the min and max quality of the cells
    /// </summary>
    public Tuple<double, double> get_min_max_quality()
    {
        // Runs the full scan twice, once per item, each with its own filter over Flags.
        return new Tuple<double, double>(quality_stats(new ColorDataSource(Flags)).Item1, quality_stats(new ColorDataSource(Flags)).Item2);
    }

    /// <summary>
    /// Returns the minimum quality in the mesh
    /// </summary>
    public double min_quality()
    {
        return get_min_max_quality().Item1;
    }

    /// <summary>
    /// Returns an enumerator over the connectivity and neighbors of the cells
    /// </summary>
    /// <param name="need_faces">Passed on to the enumerator</param>
    public PairEnumerator<T0, T1> mesh(bool need_faces)
    {
        return new PairEnumerator<T0, T1>(Connectivity, Buffer, need_faces, new ColorDataSource(Flags));
    }

    /// <summary>
    /// Appends the positions from column i on to a tetra mesh and hands it this mesh's data
    /// </summary>
    public bool appendTetraMeshTo(devDept.Meshing.Tetramesh.data_type<T0, T1> m, uint i)
    {
        uint ncols = Grid.cols();
        m.pos.resize(3u, i);
        // Copies rows 0..2 of the grid from column i to the last one, ncols - i columns in all, so
        // i must not exceed Grid.cols().
        bool ret = m.pos.push_back(Grid.sub_matrix(0, i, 3u, ncols - i));
        m.metrics = Weights;
        m.connectM = Connectivity;
        m.neighbors = Buffer;
        m.shape_qualities = Values2;
        m.ancestors = Values;
        m.colors = Flags;
        return ret;
    }

    /// <summary>
    /// Removes extra connectivity columns and moves the ancestors of the kept
    /// cells to their new indices
    /// </summary>
    /// <param name="label">The label</param>
    public void remove_extra_connectivities(dense1D<T1> label)
    {
        uint i = Grid.cols();
        if (Grid.CompactColumns(label) < i)
        {
            DynamicAlgorithms.ScatterInto<T1, T1>(Connectivity, label);
            dynamic oldanc;
            uint newIndexOldI;
            uint lim = uint.MaxValue;
            for (uint j = 0; j < label.GetRowCount(); ++j)
            {
                oldanc = label.getAt(j);
                newIndexOldI = oldanc;
                // Entries of label equal to uint.MaxValue carry no new index, so their ancestors
                // are not moved.
                if (newIndexOldI != lim)
                {
                    Values.insert(newIndexOldI, Values.getAt(j)); //put old ancestors instead of new ones
                }
            }
            // Trims the ancestors to the compacted column count after they have been moved.
            Values.resize(Grid.cols());
            // Weights are only rebuilt when they already hold data.
            if (!Weights.empty())
            {
                Weights.AppendFrom<T1>(label, Grid.cols());
            }
        }
        // else nothing to be done if size doesn't change
    }
}
