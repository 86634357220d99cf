/// <summary>
/// Applies a block reflector H = I - V * T * V^T, or its transpose, to a general matrix.
/// </summary>
internal sealed class BoundaryEnforcer
{
    private ConnectivityMap connectivityMap;
    private AuxiliaryRoutines auxiliaryRoutines;
    private GemmKernel gemmKernel;
    private DiagonalAssembler diagonalAssembler;

    public BoundaryEnforcer(ConnectivityMap connectivityMap, AuxiliaryRoutines auxiliaryRoutines, GemmKernel gemmKernel, DiagonalAssembler diagonalAssembler)
    {
        this.connectivityMap = connectivityMap;
        this.auxiliaryRoutines = auxiliaryRoutines;
        this.gemmKernel = gemmKernel;
        this.diagonalAssembler = diagonalAssembler;
    }

    public BoundaryEnforcer()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        connectivityMap = map;
        auxiliaryRoutines = new AuxiliaryRoutines();
        gemmKernel = new GemmKernel(map, reporter);
        diagonalAssembler = new DiagonalAssembler(map, reporter);
    }

    /// <summary>
    /// Overwrites the m by n matrix C with H * C or H^T * C (side "L") or C * H or C * H^T,
    /// trans "N" selecting H. The k reflectors of order m (left) or n (right) are stored as
    /// columns (storev "C") or rows of v, with T from FaceCollector.FormTriangularFactor for the same direct and
    /// storev. Forward ("F") vectors have their unit entries in the first k positions, backward
    /// ones in the last k. work is n (left) or m (right) by k.
    /// </summary>
    public void ApplyBlockReflector(string side, string trans, string direct, string storev, int m, int n, int k, double[] v, int vOffset, int ldv, double[] t, int tOffset, int ldt, ref double[] c, int cOffset, int ldc, ref double[] work, int workOffset, int ldwork)
    {
        int i, j, order, other, rest, first, second;
        int triangleStart, restStart, c1Start, c2Start;
        bool left, forward, columnwise;
        string triangle, vPlain, vTransposed, tTrans;
        string rightSide = BinderNames.itd(-100406620);
        string noTranspose = BinderNames.itd(-100406294);
        string transpose = BinderNames.itd(-100406701);
        string unit = BinderNames.itd(-100406738);
        int vShift = vOffset - 1 - ldv;
        int cShift = cOffset - 1 - ldc;
        int workShift = workOffset - 1 - ldwork;

        if (m <= 0 || n <= 0)
        {
            return;
        }
        left = connectivityMap.Matches(side, BinderNames.itd(-100406465));
        forward = connectivityMap.Matches(direct, BinderNames.itd(-100406569));
        columnwise = connectivityMap.Matches(storev, BinderNames.itd(-100406591));
        // order is the dimension the reflectors act on; C splits along it into C1, the k rows
        // (left) or columns facing the unit triangle of V, and C2, the rest facing V2.
        order = left ? m : n;
        other = left ? n : m;
        rest = order - k;
        first = forward ? 1 : order - k + 1;
        second = forward ? k + 1 : 1;
        triangleStart = columnwise ? first + ldv + vShift : 1 + first * ldv + vShift;
        restStart = columnwise ? second + ldv + vShift : 1 + second * ldv + vShift;
        c1Start = left ? first + ldc + cShift : 1 + first * ldc + cShift;
        c2Start = left ? second + ldc + cShift : 1 + second * ldc + cShift;
        // The unit triangle is lower for forward columns and backward rows, upper otherwise;
        // vPlain is the operation that reads V as columns.
        triangle = columnwise == forward ? BinderNames.itd(-100406750) : BinderNames.itd(-100406666);
        vPlain = columnwise ? noTranspose : transpose;
        vTransposed = columnwise ? transpose : noTranspose;
        if (left)
        {
            // C^T * V replaces V * T * V^T * C, so T enters with the opposite transpose.
            tTrans = connectivityMap.Matches(trans, BinderNames.itd(-100406489)) ? transpose : noTranspose;
        }
        else
        {
            tTrans = trans;
        }

        // W = C1^T (left) or C1, then W = W * V1.
        for (j = 1; j <= k; j++)
        {
            if (left)
            {
                auxiliaryRoutines.CopyStrided(n, c, c1Start + j - 1, ldc, ref work, 1 + j * ldwork + workShift, 1);
            }
            else
            {
                auxiliaryRoutines.CopyStrided(m, c, c1Start + (j - 1) * ldc, 1, ref work, 1 + j * ldwork + workShift, 1);
            }
        }
        diagonalAssembler.MultiplyTriangular(rightSide, triangle, vPlain, unit, other, k, 1d, v, triangleStart, ldv, ref work, workOffset, ldwork);
        // W = W + C2^T * V2 (left) or C2 * V2.
        if (rest > 0)
        {
            gemmKernel.Multiply(left ? transpose : noTranspose, vPlain, other, k, rest, 1d, c, c2Start, ldc, v, restStart, ldv, 1d, ref work, workOffset, ldwork);
        }
        diagonalAssembler.MultiplyTriangular(rightSide, forward ? BinderNames.itd(-100406666) : BinderNames.itd(-100406750), tTrans, BinderNames.itd(-100406686), other, k, 1d, t, tOffset, ldt, ref work, workOffset, ldwork);
        // C2 = C2 - V2 * W^T (left) or C2 - W * V2^T.
        if (rest > 0)
        {
            if (left)
            {
                gemmKernel.Multiply(vPlain, transpose, rest, n, k, -1d, v, restStart, ldv, work, workOffset, ldwork, 1d, ref c, c2Start, ldc);
            }
            else
            {
                gemmKernel.Multiply(noTranspose, vTransposed, m, rest, k, -1d, work, workOffset, ldwork, v, restStart, ldv, 1d, ref c, c2Start, ldc);
            }
        }
        // W = W * V1^T, then C1 = C1 - W^T (left) or C1 - W.
        diagonalAssembler.MultiplyTriangular(rightSide, triangle, vTransposed, unit, other, k, 1d, v, triangleStart, ldv, ref work, workOffset, ldwork);
        for (j = 1; j <= k; j++)
        {
            for (i = 1; i <= other; i++)
            {
                if (left)
                {
                    c[first + j - 1 + i * ldc + cShift] -= work[i + j * ldwork + workShift];
                }
                else
                {
                    c[i + (first + j - 1) * ldc + cShift] -= work[i + j * ldwork + workShift];
                }
            }
        }
    }
}
