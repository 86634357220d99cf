/*
 * Solves a tridiagonal linear system A·X = B in place by Gaussian elimination, swapping adjacent
 * rows when needed, for nb right-hand sides stored column by column in X. Array b holds the
 * diagonal, a the subdiagonal and s the superdiagonal, each read from a base index (ia, ib, iss)
 * using 1-based row numbers. Elimination overwrites b with the triangular pivots, s with the first
 * superdiagonal and a with a second superdiagonal created by row swaps. Back substitution then
 * replaces X with the solution. ax returns 0 on success, a negative argument code on bad sizes, or
 * the 1-based row of a zero pivot.
 */
using System;

internal sealed class BandedSolver
{
    /// <summary>
    /// Receives only argument-size errors; zero pivots are reported through ax alone and are never
    /// logged.
    /// </summary>
    private ErrorReporter errorReporter;

    /// <summary>
    /// Stores the reporter given by the caller; it is called only when an argument check fails.
    /// </summary>
    public BandedSolver(ErrorReporter reporter)
    {
        errorReporter = reporter;
    }

    /// <summary>
    /// Creates a separate ErrorReporter for this solver instead of taking a shared one.
    /// </summary>
    public BandedSolver()
    {
        ErrorReporter reporter = new ErrorReporter();
        errorReporter = reporter;
    }

    /// <summary>
    /// Row k of column i of X sits at X[nx + (k-1) + (i-1)*lr]; with nx = 0 and lr = 4, row 1 of
    /// column 2 is X[4]. From their base indices, a and s need n-1 entries, b needs n, and X needs
    /// lr*(nb-1)+n.
    /// </summary>
    public void SolveBandedSystem(int n, int nb, ref double[] a, int ia, ref double[] b, int ib, ref double[] s, int iss, ref double[] X, int nx, int lr, ref int ax)
    {
        int k = 0;
        int i = 0;
        double t = 0.0;
        double temp = 0.0;
        int kk = 0;
        // calculate the offsets of the input arrays
        int na = -1 + ia;
        // Each offset is base minus one, so row k reads index base + k - 1; with ib = 0, row 1
        // reads b[0].
        int nb2 = -1 + ib;
        int ns = -1 + iss;
        // calculate the offset of the solution array
        int xdim = -1 - lr + nx;
        // Stays 0 unless an argument check or a zero pivot sets it.
        ax = 0;
        // testing errors for wrong inputs or wrong dimension
        if (n < 0)
        {
            // The checks run in order, so only the first failing argument is reported: -1 for n,
            // -2 for nb, -7 for lr.
            ax = -1;
        }
        else if (nb < 0)
        {
            ax = -2;
        }
        else if (lr < Math.Max(1, n))
        {
            // check if the leading dimension is at least the number of equations of the system
            ax = -7;
        }
        if (ax != 0)
        {
            // Logs the argument position as a positive number (1, 2 or 7) and leaves ax negative;
            // the method then ends without touching any array.
            errorReporter.LogError(BinderNames.itd(-100405428), -ax);
        }
        else
        {
            // ax is still 0 here, so an empty system counts as solved.
            if (n == 0)
            {
                // end calculation if the array size is 0
                return;
            }
            // With nb == 1, only column 1 of X is updated; any other nb takes the branch that
            // loops over the columns.
            if (nb == 1)
            {
                // elimination with row pivoting, single right-hand side
                for (k = 1; k <= n - 2; k++)
                {
                    // No swap is made when the diagonal entry is at least as large in magnitude as
                    // the subdiagonal entry below it. If both are zero, this branch is still taken
                    // and the zero pivot is caught just below.
                    if (Math.Abs(b[k + nb2]) >= Math.Abs(a[k + na]))
                    {
                        if (b[k + nb2] != 0.0)
                        {
                            // t is the multiplier that removes the subdiagonal entry of row k+1
                            // using row k; the diagonal and right-hand side of row k+1 are updated
                            // to match.
                            t = a[k + na] / b[k + nb2];
                            b[k + 1 + nb2] += -t * s[k + ns];
                            X[k + 1 + lr + xdim] += -t * X[k + lr + xdim];
                        }
                        else
                        {
                            // zero pivot, the matrix is singular
                            ax = k;
                            // ax now holds the 1-based failing row, and a, b, s and X are left
                            // partly eliminated.
                            return;
                        }
                        // No fill-in appeared, so the second-superdiagonal slot for row k is
                        // cleared; back substitution multiplies a[k] by X[k+2] and needs zero
                        // here.
                        a[k + na] = 0.0;
                    }
                    else
                    {
                        // interchange the two rows
                        t = b[k + nb2] / a[k + na];
                        // Row k+1 becomes the pivot row and its subdiagonal entry becomes the new
                        // diagonal; t is the old diagonal divided by it, so |t| < 1.
                        b[k + nb2] = a[k + na];
                        temp = b[k + 1 + nb2];
                        b[k + 1 + nb2] = s[k + ns] - t * temp;
                        // Fill-in: after the swap, row k has a nonzero entry two columns right of
                        // the diagonal. It is stored in a[k], and its effect on row k+1 goes into
                        // s[k+1] on the next line.
                        a[k + na] = s[k + 1 + ns];
                        s[k + 1 + ns] = -t * a[k + na];
                        // Row k's superdiagonal takes the old diagonal of row k+1, saved earlier
                        // in temp.
                        s[k + ns] = temp;
                        // Swaps rows k and k+1 of X, then subtracts t times the new row k from the
                        // new row k+1.
                        temp = X[k + lr + xdim];
                        X[k + lr + xdim] = X[k + 1 + lr + xdim];
                        X[k + 1 + lr + xdim] = temp - t * X[k + 1 + lr + xdim];
                    }
                }
                // Row n-1 is handled on its own because s[n] does not exist. The swap skips the
                // fill-in into a[k] and s[k+1], and a[n-1] is not cleared because back
                // substitution never reads it.
                if (n > 1)
                {
                    k = n - 1;
                    if (Math.Abs(b[k + nb2]) >= Math.Abs(a[k + na]))
                    {
                        if (b[k + nb2] != 0.0)
                        {
                            t = a[k + na] / b[k + nb2];
                            b[k + 1 + nb2] += -t * s[k + ns];
                            X[k + 1 + lr + xdim] += -t * X[k + lr + xdim];
                        }
                        else
                        {
                            // zero pivot, the matrix is singular
                            ax = k;
                            return;
                        }
                    }
                    else
                    {
                        // Example with n = 2, b = [1, 3], a = [4], s = [2], X = [5, 10]: since |1|
                        // < |4|, t = 0.25. Then b becomes [4, 1.25], s becomes [3] and X becomes
                        // [10, 2.5]. Back substitution gives X = [1, 2].
                        t = b[k + nb2] / a[k + na];
                        b[k + nb2] = a[k + na];
                        temp = b[k + 1 + nb2];
                        b[k + 1 + nb2] = s[k + ns] - t * temp;
                        s[k + ns] = temp;
                        temp = X[k + lr + xdim];
                        X[k + lr + xdim] = X[k + 1 + lr + xdim];
                        X[k + 1 + lr + xdim] = temp - t * X[k + 1 + lr + xdim];
                    }
                }
                // last equation check
                if (b[n + nb2] == 0.0)
                {
                    // Row n has no later elimination step to catch a zero diagonal, so it is
                    // tested here and reported as ax = n.
                    ax = n;
                    return;
                }
            }
            else
            {
                // elimination with row pivoting, several right-hand sides
                for (k = 1; k <= n - 2; k++)
                {
                    if (Math.Abs(b[k + nb2]) >= Math.Abs(a[k + na]))
                    {
                        if (b[k + nb2] != 0.0)
                        {
                            t = a[k + na] / b[k + nb2];
                            b[k + 1 + nb2] += -t * s[k + ns];
                            // Applies the same row operation to each right-hand-side column;
                            // column i starts at offset i*lr + xdim.
                            for (i = 1; i <= nb; i++)
                            {
                                X[k + 1 + i * lr + xdim] += -t * X[k + i * lr + xdim];
                            }
                        }
                        else
                        {
                            // zero pivot, the matrix is singular
                            ax = k;
                            return;
                        }
                        // Cleared for the same reason as in the single-column branch: back
                        // substitution reads a[k] as the coefficient of X[k+2].
                        a[k + na] = 0.0;
                    }
                    else
                    {
                        // interchange the two rows
                        t = b[k + nb2] / a[k + na];
                        b[k + nb2] = a[k + na];
                        temp = b[k + 1 + nb2];
                        b[k + 1 + nb2] = s[k + ns] - t * temp;
                        a[k + na] = s[k + 1 + ns];
                        s[k + 1 + ns] = -t * a[k + na];
                        s[k + ns] = temp;
                        for (i = 1; i <= nb; i++)
                        {
                            temp = X[k + i * lr + xdim];
                            X[k + i * lr + xdim] = X[k + 1 + i * lr + xdim];
                            X[k + 1 + i * lr + xdim] = temp - t * X[k + 1 + i * lr + xdim];
                        }
                    }
                }
                // last two equations
                if (n > 1)
                {
                    k = n - 1;
                    if (Math.Abs(b[k + nb2]) >= Math.Abs(a[k + na]))
                    {
                        if (b[k + nb2] != 0.0)
                        {
                            t = a[k + na] / b[k + nb2];
                            b[k + 1 + nb2] += -t * s[k + ns];
                            for (i = 1; i <= nb; i++)
                            {
                                X[k + 1 + i * lr + xdim] += -t * X[k + i * lr + xdim];
                            }
                        }
                        else
                        {
                            // zero pivot, the matrix is singular
                            ax = k;
                            return;
                        }
                    }
                    else
                    {
                        t = b[k + nb2] / a[k + na];
                        b[k + nb2] = a[k + na];
                        temp = b[k + 1 + nb2];
                        b[k + 1 + nb2] = s[k + ns] - t * temp;
                        s[k + ns] = temp;
                        for (i = 1; i <= nb; i++)
                        {
                            temp = X[k + i * lr + xdim];
                            X[k + i * lr + xdim] = X[k + 1 + i * lr + xdim];
                            X[k + 1 + i * lr + xdim] = temp - t * X[k + 1 + i * lr + xdim];
                        }
                    }
                }
                // last equation
                if (b[n + nb2] == 0.0)
                {
                    ax = n;
                    return;
                }
            }
            // Both branches run the same back substitution, one column at a time. This one always
            // runs column 1, then column 2 when nb is 2.
            if (nb <= 2)
            {
                i = 1;
                // back substitution, one right-hand side at a time
                while (true)
                {
                    // After elimination, row n has only its diagonal left.
                    X[n + i * lr + xdim] /= b[n + nb2];
                    if (n > 1)
                    {
                        // Row n-1 has its diagonal and one superdiagonal term; a[n-1] plays no
                        // part.
                        X[n - 1 + i * lr + xdim] = (X[n - 1 + i * lr + xdim] - s[n - 1 + ns] * X[n + i * lr + xdim]) / b[n - 1 + nb2];
                    }
                    // kk is the offset of column i, so X[k + kk] is row k of that column.
                    kk = i * lr + xdim;
                    for (k = n - 2; k >= 1; k--)
                    {
                        // Row k of the triangular factor has up to two entries right of the
                        // diagonal: s[k] on X[k+1] and a[k] on X[k+2]; a[k] is zero when step k
                        // made no swap.
                        X[k + kk] = (X[k + kk] - s[k + ns] * X[k + 1 + kk] - a[k + na] * X[k + 2 + kk]) / b[k + nb2];
                    }
                    if (i >= nb)
                    {
                        break;
                    }
                    i++;
                }
            }
            else
            {
                // Same per-column substitution as the loop above, used when nb is greater than 2.
                for (i = 1; i <= nb; i++)
                {
                    X[n + i * lr + xdim] /= b[n + nb2];
                    if (n > 1)
                    {
                        X[n - 1 + i * lr + xdim] = (X[n - 1 + i * lr + xdim] - s[n - 1 + ns] * X[n + i * lr + xdim]) / b[n - 1 + nb2];
                    }
                    kk = i * lr + xdim;
                    // back substitution with all the values calculated
                    for (k = n - 2; k >= 1; k--)
                    {
                        X[k + kk] = (X[k + kk] - s[k + ns] * X[k + 1 + kk] - a[k + na] * X[k + 2 + kk]) / b[k + nb2];
                    }
                }
            }
        }
    }
}
