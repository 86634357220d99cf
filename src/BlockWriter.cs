/// <summary>
/// Applies a block reflector H = I - V * T * V^T built from RZ reflectors, or its transpose, to
/// a general matrix.
/// </summary>
internal sealed class BlockWriter
{
    private ConnectivityMap connectivityMap;
    private AuxiliaryRoutines auxiliaryRoutines;
    private GemmKernel gemmKernel;
    private DiagonalAssembler diagonalAssembler;
    private ErrorReporter errorReporter;

    public BlockWriter(ConnectivityMap connectivityMap, AuxiliaryRoutines auxiliaryRoutines, GemmKernel gemmKernel, DiagonalAssembler diagonalAssembler, ErrorReporter errorReporter)
    {
        this.connectivityMap = connectivityMap;
        this.auxiliaryRoutines = auxiliaryRoutines;
        this.gemmKernel = gemmKernel;
        this.diagonalAssembler = diagonalAssembler;
        this.errorReporter = errorReporter;
    }

    public BlockWriter()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        connectivityMap = map;
        auxiliaryRoutines = new AuxiliaryRoutines();
        gemmKernel = new GemmKernel(map, reporter);
        diagonalAssembler = new DiagonalAssembler(map, reporter);
        errorReporter = reporter;
    }

    /// <summary>
    /// Overwrites the m by n matrix C with H * C or H^T * C (side "L") or C * H or C * H^T,
    /// trans "N" selecting H. Each of the k reflectors acts on one of the first k rows (left) or
    /// columns of C and on the last l; its l trailing entries are the rows of v. Only backward
    /// (direct "B") rowwise (storev "R") storage exists: anything else is reported as argument
    /// 3 or 4. T is the lower triangular k by k factor; work is n (left) or m (right) by k.
    /// </summary>
    public void ApplyBlockReflector(string side, string trans, string direct, string storev, int m, int n, int k, int l, double[] v, int vOffset, int ldv, double[] t, int tOffset, int ldt, ref double[] c, int cOffset, int ldc, ref double[] work, int workOffset, int ldwork)
    {
        int i, j;
        int info;
        string noTranspose = BinderNames.itd(-100406294);
        string transpose = BinderNames.itd(-100406701);
        int cShift = cOffset - 1 - ldc;
        int workShift = workOffset - 1 - ldwork;

        if (m <= 0 || n <= 0)
        {
            return;
        }
        info = 0;
        if (!connectivityMap.Matches(direct, BinderNames.itd(-100407284)))
        {
            info = -3;
        }
        else if (!connectivityMap.Matches(storev, BinderNames.itd(-100406994)))
        {
            info = -4;
        }
        if (info != 0)
        {
            errorReporter.LogError("DLARZB", -info);
            return;
        }

        if (connectivityMap.Matches(side, BinderNames.itd(-100406465)))
        {
            // W = C(1:k, 1:n)^T + C(m-l+1:m, 1:n)^T * V^T, then W = W * T^T (or W * T for trans
            // "T").
            for (j = 1; j <= k; j++)
            {
                auxiliaryRoutines.CopyStrided(n, c, j + ldc + cShift, ldc, ref work, 1 + j * ldwork + workShift, 1);
            }
            if (l > 0)
            {
                gemmKernel.Multiply(transpose, transpose, n, k, l, 1d, c, m - l + 1 + ldc + cShift, ldc, v, vOffset, ldv, 1d, ref work, workOffset, ldwork);
            }
            diagonalAssembler.MultiplyTriangular(BinderNames.itd(-100406620), BinderNames.itd(-100406750), connectivityMap.Matches(trans, BinderNames.itd(-100406489)) ? transpose : noTranspose, BinderNames.itd(-100406686), n, k, 1d, t, tOffset, ldt, ref work, workOffset, ldwork);
            // C(1:k, 1:n) = C(1:k, 1:n) - W^T and C(m-l+1:m, 1:n) = C(m-l+1:m, 1:n) - V^T * W^T.
            for (j = 1; j <= n; j++)
            {
                for (i = 1; i <= k; i++)
                {
                    c[i + j * ldc + cShift] -= work[j + i * ldwork + workShift];
                }
            }
            if (l > 0)
            {
                gemmKernel.Multiply(transpose, transpose, l, n, k, -1d, v, vOffset, ldv, work, workOffset, ldwork, 1d, ref c, m - l + 1 + ldc + cShift, ldc);
            }
            return;
        }

        // W = C(1:m, 1:k) + C(1:m, n-l+1:n) * V^T, then W = W * T (or W * T^T for trans "T").
        for (j = 1; j <= k; j++)
        {
            auxiliaryRoutines.CopyStrided(m, c, 1 + j * ldc + cShift, 1, ref work, 1 + j * ldwork + workShift, 1);
        }
        if (l > 0)
        {
            gemmKernel.Multiply(noTranspose, transpose, m, k, l, 1d, c, 1 + (n - l + 1) * ldc + cShift, ldc, v, vOffset, ldv, 1d, ref work, workOffset, ldwork);
        }
        diagonalAssembler.MultiplyTriangular(BinderNames.itd(-100406620), BinderNames.itd(-100406750), trans, BinderNames.itd(-100406686), m, k, 1d, t, tOffset, ldt, ref work, workOffset, ldwork);
        // C(1:m, 1:k) = C(1:m, 1:k) - W and C(1:m, n-l+1:n) = C(1:m, n-l+1:n) - W * V.
        for (j = 1; j <= k; j++)
        {
            for (i = 1; i <= m; i++)
            {
                c[i + j * ldc + cShift] -= work[i + j * ldwork + workShift];
            }
        }
        if (l > 0)
        {
            gemmKernel.Multiply(noTranspose, noTranspose, m, l, k, -1d, work, workOffset, ldwork, v, vOffset, ldv, 1d, ref c, 1 + (n - l + 1) * ldc + cShift, ldc);
        }
    }
}
