/// <summary>
/// Applies one elementary reflector H = I - tau * v * v^T to a general matrix.
/// </summary>
internal sealed class BlockFactorizer
{
    private HessenbergKernel hessenbergKernel;
    private PatchIndex patchIndex;
    private ConnectivityMap connectivityMap;

    public BlockFactorizer(HessenbergKernel hessenbergKernel, PatchIndex patchIndex, ConnectivityMap connectivityMap)
    {
        this.hessenbergKernel = hessenbergKernel;
        this.patchIndex = patchIndex;
        this.connectivityMap = connectivityMap;
    }

    public BlockFactorizer()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        hessenbergKernel = new HessenbergKernel(map, reporter);
        patchIndex = new PatchIndex(reporter);
        connectivityMap = map;
    }

    /// <summary>
    /// Overwrites the m by n matrix C with H * C when side matches "L", else with C * H. v has m
    /// entries (left) or n (right) spaced by incV; work needs n (left) or m (right) entries. With
    /// tau = 0, H is the identity and nothing is touched.
    /// </summary>
    public void ApplyReflector(string side, int m, int n, double[] v, int vOffset, int incV, double tau, ref double[] c, int cOffset, int ldc, ref double[] work, int workOffset)
    {
        if (tau == 0d)
        {
            return;
        }
        if (connectivityMap.Matches(side, BinderNames.itd(-100406465)))
        {
            // work = C^T * v, then C = C - tau * v * work^T.
            hessenbergKernel.dms(BinderNames.itd(-100406701), m, n, 1d, c, cOffset, ldc, v, vOffset, incV, 0d, ref work, workOffset, 1);
            patchIndex.MultiplyBanded(m, n, -tau, v, vOffset, incV, work, workOffset, 1, ref c, cOffset, ldc);
        }
        else
        {
            // work = C * v, then C = C - tau * work * v^T.
            hessenbergKernel.dms(BinderNames.itd(-100406294), m, n, 1d, c, cOffset, ldc, v, vOffset, incV, 0d, ref work, workOffset, 1);
            patchIndex.MultiplyBanded(m, n, -tau, work, workOffset, 1, v, vOffset, incV, ref c, cOffset, ldc);
        }
    }
}
