/// <summary>
/// Collaborators for applying an elementary reflector of small order. Only constructed, as a
/// collaborator of BlockSwapper; nothing applies it yet.
/// </summary>
internal sealed class SmallReflectorApplier
{
    private ConnectivityMap connectivityMap;
    private HessenbergKernel hessenbergKernel;
    private PatchIndex patchIndex;

    public SmallReflectorApplier(ConnectivityMap connectivityMap, HessenbergKernel hessenbergKernel, PatchIndex patchIndex)
    {
        this.connectivityMap = connectivityMap;
        this.hessenbergKernel = hessenbergKernel;
        this.patchIndex = patchIndex;
    }

    /// <summary>
    /// Overwrites the m by n matrix C with H * C when side matches "L", else with C * H, for
    /// H = I - tau * v * v^T with v of m (left) or n (right) contiguous entries, v(1) included;
    /// work needs n (left) or m (right) entries. With tau = 0 nothing is touched. BlockSwapper
    /// applies its reflectors of order 3 with it.
    /// </summary>
    public void ApplyReflector(string side, int m, int n, double[] v, int vOffset, double tau, ref double[] c, int cOffset, int ldc, ref double[] work, int workOffset)
    {
        if (tau == 0d)
        {
            return;
        }
        if (connectivityMap.Matches(side, BinderNames.itd(-100406465)))
        {
            // work = C^T * v, then C = C - tau * v * work^T.
            hessenbergKernel.dms(BinderNames.itd(-100406701), m, n, 1d, c, cOffset, ldc, v, vOffset, 1, 0d, ref work, workOffset, 1);
            patchIndex.MultiplyBanded(m, n, -tau, v, vOffset, 1, work, workOffset, 1, ref c, cOffset, ldc);
        }
        else
        {
            // work = C * v, then C = C - tau * work * v^T.
            hessenbergKernel.dms(BinderNames.itd(-100406294), m, n, 1d, c, cOffset, ldc, v, vOffset, 1, 0d, ref work, workOffset, 1);
            patchIndex.MultiplyBanded(m, n, -tau, work, workOffset, 1, v, vOffset, 1, ref c, cOffset, ldc);
        }
    }
}
