using System;

/// <summary>
/// Applies a sequence of plane rotations to a column-major matrix.
/// </summary>
internal sealed class BoundsChecker
{
    private ConnectivityMap connectivityMap;
    private ErrorReporter errorReporter;

    public BoundsChecker(ConnectivityMap connectivityMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.errorReporter = errorReporter;
    }

    public BoundsChecker()
    {
        connectivityMap = new ConnectivityMap();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Applies the z - 1 rotations (cosines(k), sines(k)) to the rows (side left, z = m) or the
    /// columns (side right, z = n) of the m by n matrix A, first to last or last to first as
    /// direct asks. Rotation k acts on the planes k and k + 1 (variable pivot), 1 and k + 1 (top
    /// pivot) or k and z (bottom pivot): with x and y the two lines, x becomes c * x + s * y and
    /// y becomes c * y - s * x. Bad arguments are reported with their position.
    /// </summary>
    public void ApplyRotations(string side, string pivot, string direct, int m, int n, double[] cosines, int cosinesOffset, double[] sines, int sinesOffset, ref double[] a, int aOffset, int lda)
    {
        int step, k, line, count, lines, first, second;
        bool left, variable, top, forward;
        double cosine, sine, x, y;
        int info;
        int aShift = aOffset - 1 - lda;

        // side, pivot and direct are tested against the codes of the norm and band routines.
        left = connectivityMap.Matches(side, BinderNames.itd(-100406465));
        variable = connectivityMap.Matches(pivot, BinderNames.itd(-100406444));
        top = connectivityMap.Matches(pivot, BinderNames.itd(-100406757));
        forward = connectivityMap.Matches(direct, BinderNames.itd(-100406356));
        info = 0;
        if (!left && !connectivityMap.Matches(side, BinderNames.itd(-100406364)))
        {
            info = 1;
        }
        else if (!variable && !top && !connectivityMap.Matches(pivot, BinderNames.itd(-100406436)))
        {
            info = 2;
        }
        else if (!forward && !connectivityMap.Matches(direct, BinderNames.itd(-100406436)))
        {
            info = 3;
        }
        else if (m < 0)
        {
            info = 4;
        }
        else if (n < 0)
        {
            info = 5;
        }
        else if (lda < Math.Max(1, m))
        {
            info = 9;
        }
        if (info != 0)
        {
            errorReporter.LogError("DLASR ", info);
            return;
        }

        if (m == 0 || n == 0)
        {
            return;
        }
        count = left ? m : n;
        lines = left ? n : m;
        for (step = 1; step <= count - 1; step++)
        {
            k = forward ? step : count - step;
            cosine = cosines[k + cosinesOffset - 1];
            sine = sines[k + sinesOffset - 1];
            if (cosine == 1d && sine == 0d)
            {
                continue;
            }
            first = variable || !top ? k : 1;
            second = variable || top ? k + 1 : count;
            for (line = 1; line <= lines; line++)
            {
                // Rows first and second of column line, or columns first and second of row line.
                int firstIndex = left ? first + line * lda + aShift : line + first * lda + aShift;
                int secondIndex = left ? second + line * lda + aShift : line + second * lda + aShift;
                x = a[firstIndex];
                y = a[secondIndex];
                a[firstIndex] = cosine * x + sine * y;
                a[secondIndex] = cosine * y - sine * x;
            }
        }
    }
}
