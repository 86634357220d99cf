using System;

/// <summary>
/// Solves a dense system from the LU factors of its matrix.
/// </summary>
internal sealed class Refiner
{
    private ConnectivityMap connectivityMap;
    private LinearStepper linearStepper;
    private BoundaryMap boundaryMap;
    private ErrorReporter errorReporter;

    public Refiner(ConnectivityMap connectivityMap, LinearStepper linearStepper, BoundaryMap boundaryMap, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.linearStepper = linearStepper;
        this.boundaryMap = boundaryMap;
        this.errorReporter = errorReporter;
    }

    public Refiner()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        connectivityMap = map;
        linearStepper = new LinearStepper();
        boundaryMap = new BoundaryMap(map, reporter);
        errorReporter = reporter;
    }

    /// <summary>
    /// Overwrites the n by nrhs matrix B with the solution of A * X = B, or A^T * X = B, where a
    /// and pivots hold the factors P * L * U of A as JacobianUpdater.FactorizeLU leaves them. info is 0 or
    /// minus the position of a bad argument.
    /// </summary>
    public void SolveFactored(string trans, int n, int nrhs, double[] a, int aOffset, int lda, int[] pivots, int pivotsOffset, ref double[] b, int bOffset, int ldb, ref int info)
    {
        bool noTrans;

        // trans is tested against the same three codes as in BandedUpdater.
        info = 0;
        noTrans = connectivityMap.Matches(trans, BinderNames.itd(-100406489));
        if (!noTrans && !connectivityMap.Matches(trans, BinderNames.itd(-100406757)) && !connectivityMap.Matches(trans, BinderNames.itd(-100406781)))
        {
            info = -1;
        }
        else if (n < 0)
        {
            info = -2;
        }
        else if (nrhs < 0)
        {
            info = -3;
        }
        else if (lda < Math.Max(1, n))
        {
            info = -5;
        }
        else if (ldb < Math.Max(1, n))
        {
            info = -8;
        }
        if (info != 0)
        {
            errorReporter.LogError("DGETRS", -info);
            return;
        }

        if (n == 0 || nrhs == 0)
        {
            return;
        }

        if (noTrans)
        {
            // Apply the interchanges, then solve L * Y = B and U * X = Y.
            linearStepper.SwapRows(nrhs, ref b, bOffset, ldb, 1, n, pivots, pivotsOffset, 1);
            boundaryMap.SolveTriangularMatrix(BinderNames.itd(-100406731), BinderNames.itd(-100406750), BinderNames.itd(-100406294), BinderNames.itd(-100406738), n, nrhs, 1d, a, aOffset, lda, ref b, bOffset, ldb);
            boundaryMap.SolveTriangularMatrix(BinderNames.itd(-100406731), BinderNames.itd(-100406666), BinderNames.itd(-100406294), BinderNames.itd(-100406686), n, nrhs, 1d, a, aOffset, lda, ref b, bOffset, ldb);
            return;
        }

        // Solve U^T * Y = B and L^T * Z = Y, then undo the interchanges.
        boundaryMap.SolveTriangularMatrix(BinderNames.itd(-100406731), BinderNames.itd(-100406666), BinderNames.itd(-100406701), BinderNames.itd(-100406686), n, nrhs, 1d, a, aOffset, lda, ref b, bOffset, ldb);
        boundaryMap.SolveTriangularMatrix(BinderNames.itd(-100406731), BinderNames.itd(-100406750), BinderNames.itd(-100406701), BinderNames.itd(-100406738), n, nrhs, 1d, a, aOffset, lda, ref b, bOffset, ldb);
        linearStepper.SwapRows(nrhs, ref b, bOffset, ldb, 1, n, pivots, pivotsOffset, -1);
    }
}
