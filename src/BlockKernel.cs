/// <summary>
/// Applies one RZ reflector H = I - tau * v * v^T, whose vector is 1 in one position and v(1:l)
/// in the last l, to a general matrix.
/// </summary>
internal sealed class BlockKernel
{
    private ColumnUpdater columnUpdater;
    private AuxiliaryRoutines auxiliaryRoutines;
    private HessenbergKernel hessenbergKernel;
    private PatchIndex patchIndex;
    private ConnectivityMap connectivityMap;

    public BlockKernel(ColumnUpdater columnUpdater, AuxiliaryRoutines auxiliaryRoutines, HessenbergKernel hessenbergKernel, PatchIndex patchIndex, ConnectivityMap connectivityMap)
    {
        this.columnUpdater = columnUpdater;
        this.auxiliaryRoutines = auxiliaryRoutines;
        this.hessenbergKernel = hessenbergKernel;
        this.patchIndex = patchIndex;
        this.connectivityMap = connectivityMap;
    }

    public BlockKernel()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        columnUpdater = new ColumnUpdater();
        auxiliaryRoutines = new AuxiliaryRoutines();
        hessenbergKernel = new HessenbergKernel(map, reporter);
        patchIndex = new PatchIndex(reporter);
        connectivityMap = map;
    }

    /// <summary>
    /// Overwrites the m by n matrix C with H * C when side matches "L", else with C * H. The unit
    /// entry of the vector meets row (left) or column 1 of C and v, spaced by incV, meets the last
    /// l; work needs n (left) or m (right) entries. With tau = 0 nothing is touched.
    /// </summary>
    public void ApplyReflector(string side, int m, int n, int l, double[] v, int vOffset, int incV, double tau, ref double[] c, int cOffset, int ldc, ref double[] work, int workOffset)
    {
        int cShift = cOffset - 1 - ldc;

        if (tau == 0d)
        {
            return;
        }
        if (connectivityMap.Matches(side, BinderNames.itd(-100406465)))
        {
            // work = C(1, 1:n)^T + C(m-l+1:m, 1:n)^T * v, then row 1 and the last l rows take
            // -tau * work.
            auxiliaryRoutines.CopyStrided(n, c, cOffset, ldc, ref work, workOffset, 1);
            hessenbergKernel.dms(BinderNames.itd(-100406701), l, n, 1d, c, m - l + 1 + ldc + cShift, ldc, v, vOffset, incV, 1d, ref work, workOffset, 1);
            columnUpdater.AddScaledVector(n, -tau, work, workOffset, 1, ref c, cOffset, ldc);
            patchIndex.MultiplyBanded(l, n, -tau, v, vOffset, incV, work, workOffset, 1, ref c, m - l + 1 + ldc + cShift, ldc);
        }
        else
        {
            // work = C(1:m, 1) + C(1:m, n-l+1:n) * v, then column 1 and the last l columns take
            // -tau * work.
            auxiliaryRoutines.CopyStrided(m, c, cOffset, 1, ref work, workOffset, 1);
            hessenbergKernel.dms(BinderNames.itd(-100406294), m, l, 1d, c, 1 + (n - l + 1) * ldc + cShift, ldc, v, vOffset, incV, 1d, ref work, workOffset, 1);
            columnUpdater.AddScaledVector(m, -tau, work, workOffset, 1, ref c, cOffset, 1);
            patchIndex.MultiplyBanded(m, l, -tau, work, workOffset, 1, v, vOffset, incV, ref c, 1 + (n - l + 1) * ldc + cShift, ldc);
        }
    }
}
