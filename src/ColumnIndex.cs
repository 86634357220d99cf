using System;

/// <summary>
/// Sorts a vector of numbers.
/// </summary>
internal sealed class ColumnIndex
{
    private ConnectivityMap connectivityMap;
    private ErrorReporter errorReporter;

    public ColumnIndex(ConnectivityMap connectivityMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.errorReporter = errorReporter;
    }

    public ColumnIndex()
    {
        connectivityMap = new ConnectivityMap();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Sorts count entries of values from offset on, in decreasing or increasing order as
    /// direction asks. info is 0, -1 for an unknown direction or -2 for a negative count.
    /// </summary>
    public void Sort(string direction, int count, ref double[] values, int offset, ref int info)
    {
        bool decreasing = false;

        // direction is tested against the decreasing code OptimizationRunner passes, then against
        // the increasing code of the norm routines.
        info = 0;
        if (connectivityMap.Matches(direction, BinderNames.itd(-100405629)))
        {
            decreasing = true;
        }
        else if (!connectivityMap.Matches(direction, BinderNames.itd(-100406505)))
        {
            info = -1;
        }
        if (info == 0 && count < 0)
        {
            info = -2;
        }
        if (info != 0)
        {
            errorReporter.LogError("DLASRT", -info);
            return;
        }

        if (count <= 1)
        {
            return;
        }
        Array.Sort(values, offset, count);
        if (decreasing)
        {
            Array.Reverse(values, offset, count);
        }
    }
}
