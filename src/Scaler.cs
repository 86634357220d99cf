using System;
using devDept.Meshing;

/// <summary>
/// Multiplies a matrix by cto / cfrom without overflow or underflow.
/// </summary>
internal sealed class Scaler
{
    private ConnectivityMap connectivityMap;
    private ParameterProvider parameterProvider;
    private ErrorReporter errorReporter;

    public Scaler(ConnectivityMap connectivityMap, ParameterProvider parameterProvider, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.parameterProvider = parameterProvider;
        this.errorReporter = errorReporter;
    }

    public Scaler()
    {
        connectivityMap = new ConnectivityMap();
        parameterProvider = new ParameterProvider();
        errorReporter = new ErrorReporter();
    }

    /// <summary>
    /// Multiplies the m by n matrix A by cto / cfrom in steps that stay within the machine range.
    /// type names the storage: a full matrix, or a symmetric band matrix with kl = ku
    /// off-diagonals of which only the lower (rows 1..kl + 1) or the upper (rows 1..ku + 1) half
    /// is stored. info is 0, or minus the position of the first bad argument.
    /// </summary>
    public void ScaleMatrix(string type, int kl, int ku, double cfrom, double cto, int m, int n, ref double[] a, int aOffset, int lda, ref int info)
    {
        int i, j, kind;
        bool done;
        double smallNumber, bigNumber, from, to, from1, to1, factor;
        int aShift = aOffset - 1 - lda;

        // type is tested against the codes ComputePipeline and ConstrainedSolver pass: 0 full, 4
        // lower band, 5 upper band.
        if (connectivityMap.Matches(type, BinderNames.itd(-100406430)))
        {
            kind = 0;
        }
        else if (connectivityMap.Matches(type, BinderNames.itd(-100406436)))
        {
            kind = 4;
        }
        else if (connectivityMap.Matches(type, BinderNames.itd(-100406887)))
        {
            kind = 5;
        }
        else
        {
            kind = -1;
        }

        info = 0;
        if (kind == -1)
        {
            info = -1;
        }
        else if (cfrom == 0d || double.IsNaN(cfrom))
        {
            info = -4;
        }
        else if (double.IsNaN(cto))
        {
            info = -5;
        }
        else if (m < 0)
        {
            info = -6;
        }
        else if (n < 0 || (kind != 0 && n != m))
        {
            info = -7;
        }
        else if (kind == 0 && lda < Math.Max(1, m))
        {
            info = -9;
        }
        else if (kind != 0)
        {
            if (kl < 0 || kl > Math.Max(m - 1, 0))
            {
                info = -2;
            }
            else if (ku < 0 || ku > Math.Max(n - 1, 0) || kl != ku)
            {
                info = -3;
            }
            else if (lda < kl + 1)
            {
                info = -9;
            }
        }
        if (info != 0)
        {
            errorReporter.LogError("DLASCL", -info);
            return;
        }

        if (n == 0 || m == 0)
        {
            return;
        }

        // The safe minimum, asked with the same code as IterativeSolver asks it.
        smallNumber = parameterProvider.GetParameter(BinderNames.itd(-100406281));
        bigNumber = 1d / smallNumber;
        from = cfrom;
        to = cto;
        do
        {
            // Each pass multiplies by smallNumber, bigNumber or the remaining ratio, whichever
            // keeps the entries in range. An infinite cfrom or a zero or infinite cto ends at once.
            from1 = from * smallNumber;
            if (from1 == from)
            {
                factor = to / from;
                done = true;
            }
            else
            {
                to1 = to / bigNumber;
                if (to1 == to)
                {
                    factor = to;
                    done = true;
                    from = 1d;
                }
                else if (Math.Abs(from1) > Math.Abs(to) && to != 0d)
                {
                    factor = smallNumber;
                    done = false;
                    from = from1;
                }
                else if (Math.Abs(to1) > Math.Abs(from))
                {
                    factor = bigNumber;
                    done = false;
                    to = to1;
                }
                else
                {
                    factor = to / from;
                    done = true;
                }
            }

            for (j = 1; j <= n; j++)
            {
                if (kind == 0)
                {
                    for (i = 1; i <= m; i++)
                    {
                        a[i + j * lda + aShift] *= factor;
                    }
                }
                else if (kind == 4)
                {
                    // Lower band: row 1 is the diagonal, and the last columns hold fewer rows.
                    for (i = 1; i <= Math.Min(kl + 1, n + 1 - j); i++)
                    {
                        a[i + j * lda + aShift] *= factor;
                    }
                }
                else
                {
                    // Upper band: row ku + 1 is the diagonal, and the first columns hold fewer rows.
                    for (i = Math.Max(ku + 2 - j, 1); i <= ku + 1; i++)
                    {
                        a[i + j * lda + aShift] *= factor;
                    }
                }
            }
        }
        while (!done);
    }
}
