/// <summary>
/// Forms the triangular factor T of a block reflector H = I - V * T * V^T built from k
/// elementary reflectors.
/// </summary>
internal sealed class FaceCollector
{
    private HessenbergKernel hessenbergKernel;
    private BlockPartitioner blockPartitioner;
    private ConnectivityMap connectivityMap;

    public FaceCollector(HessenbergKernel hessenbergKernel, BlockPartitioner blockPartitioner, ConnectivityMap connectivityMap)
    {
        this.hessenbergKernel = hessenbergKernel;
        this.blockPartitioner = blockPartitioner;
        this.connectivityMap = connectivityMap;
    }

    public FaceCollector()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        hessenbergKernel = new HessenbergKernel(map, reporter);
        blockPartitioner = new BlockPartitioner(map, reporter);
        connectivityMap = map;
    }

    /// <summary>
    /// Writes the k by k factor T for reflectors of order n. With direct "F" (forward) H = H(1)
    /// ... H(k) and T is upper triangular; otherwise (backward) H = H(k) ... H(1) and T is lower
    /// triangular. With storev "C" the vectors are the columns of v, otherwise its rows. The unit
    /// entries of the vectors are not stored; v is restored on return.
    /// </summary>
    public void FormTriangularFactor(string direct, string storev, int n, int k, ref double[] v, int vOffset, int ldv, double[] tau, int tauOffset, ref double[] t, int tOffset, int ldt)
    {
        int i, j, unitIndex;
        double saved;
        bool columnwise;
        int vShift = vOffset - 1 - ldv;
        int tauShift = tauOffset - 1;
        int tShift = tOffset - 1 - ldt;

        if (n == 0)
        {
            return;
        }
        columnwise = connectivityMap.Matches(storev, BinderNames.itd(-100406591));
        if (connectivityMap.Matches(direct, BinderNames.itd(-100406569)))
        {
            for (i = 1; i <= k; i++)
            {
                if (tau[i + tauShift] == 0d)
                {
                    // H(i) is the identity: column i of T is zero.
                    for (j = 1; j <= i; j++)
                    {
                        t[j + i * ldt + tShift] = 0d;
                    }
                    continue;
                }
                unitIndex = i + i * ldv + vShift;
                saved = v[unitIndex];
                v[unitIndex] = 1d;
                // T(1:i-1, i) = -tau(i) * V(i:n, 1:i-1)^T * V(i:n, i), or the row-stored analogue.
                if (columnwise)
                {
                    hessenbergKernel.dms(BinderNames.itd(-100406701), n - i + 1, i - 1, -tau[i + tauShift], v, i + ldv + vShift, ldv, v, unitIndex, 1, 0d, ref t, 1 + i * ldt + tShift, 1);
                }
                else
                {
                    hessenbergKernel.dms(BinderNames.itd(-100406294), i - 1, n - i + 1, -tau[i + tauShift], v, 1 + i * ldv + vShift, ldv, v, unitIndex, ldv, 0d, ref t, 1 + i * ldt + tShift, 1);
                }
                v[unitIndex] = saved;
                // T(1:i-1, i) = T(1:i-1, 1:i-1) * T(1:i-1, i).
                blockPartitioner.MultiplyTriangular(BinderNames.itd(-100406666), BinderNames.itd(-100406294), BinderNames.itd(-100406686), i - 1, t, tOffset, ldt, ref t, 1 + i * ldt + tShift, 1);
                t[i + i * ldt + tShift] = tau[i + tauShift];
            }
            return;
        }
        for (i = k; i >= 1; i--)
        {
            if (tau[i + tauShift] == 0d)
            {
                for (j = i; j <= k; j++)
                {
                    t[j + i * ldt + tShift] = 0d;
                }
                continue;
            }
            if (i < k)
            {
                // The unit entry of vector i is at position n - k + i.
                if (columnwise)
                {
                    unitIndex = n - k + i + i * ldv + vShift;
                    saved = v[unitIndex];
                    v[unitIndex] = 1d;
                    // T(i+1:k, i) = -tau(i) * V(1:n-k+i, i+1:k)^T * V(1:n-k+i, i).
                    hessenbergKernel.dms(BinderNames.itd(-100406701), n - k + i, k - i, -tau[i + tauShift], v, 1 + (i + 1) * ldv + vShift, ldv, v, 1 + i * ldv + vShift, 1, 0d, ref t, i + 1 + i * ldt + tShift, 1);
                }
                else
                {
                    unitIndex = i + (n - k + i) * ldv + vShift;
                    saved = v[unitIndex];
                    v[unitIndex] = 1d;
                    // T(i+1:k, i) = -tau(i) * V(i+1:k, 1:n-k+i) * V(i, 1:n-k+i)^T.
                    hessenbergKernel.dms(BinderNames.itd(-100406294), k - i, n - k + i, -tau[i + tauShift], v, i + 1 + ldv + vShift, ldv, v, i + ldv + vShift, ldv, 0d, ref t, i + 1 + i * ldt + tShift, 1);
                }
                v[unitIndex] = saved;
                // T(i+1:k, i) = T(i+1:k, i+1:k) * T(i+1:k, i).
                blockPartitioner.MultiplyTriangular(BinderNames.itd(-100406750), BinderNames.itd(-100406294), BinderNames.itd(-100406686), k - i, t, i + 1 + (i + 1) * ldt + tShift, ldt, ref t, i + 1 + i * ldt + tShift, 1);
            }
            t[i + i * ldt + tShift] = tau[i + tauShift];
        }
    }
}
