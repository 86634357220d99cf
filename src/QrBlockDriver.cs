using System;
using devDept.Meshing;

/// <summary>
/// Reduces a general matrix to upper Hessenberg form by an orthogonal similarity transformation,
/// one column at a time (the unblocked code of the Hessenberg reduction).
/// </summary>
internal sealed class QrBlockDriver
{
    private BlockFactorizer blockFactorizer;
    private ReflectorApplier reflectorApplier;
    private ErrorReporter errorReporter;

    public QrBlockDriver(BlockFactorizer blockFactorizer, ReflectorApplier reflectorApplier, ErrorReporter errorReporter)
    {
        this.blockFactorizer = blockFactorizer;
        this.reflectorApplier = reflectorApplier;
        this.errorReporter = errorReporter;
    }

    public QrBlockDriver()
    {
        ConnectivityMap map = new ConnectivityMap();
        ErrorReporter reporter = new ErrorReporter();
        blockFactorizer = new BlockFactorizer(new HessenbergKernel(map, reporter), new PatchIndex(reporter), map);
        reflectorApplier = new ReflectorApplier(new ParameterProvider(), new ConfigReader(), new Clock(), new ParameterSet());
        errorReporter = reporter;
    }

    /// <summary>
    /// Reduces rows and columns ilo..ihi of the order n matrix a (upper triangular outside them)
    /// to upper Hessenberg form Q^T * A * Q. Q is the product of the reflectors H(ilo..ihi-1):
    /// their scalars go to tau and their vectors below the subdiagonal of a. work needs n
    /// entries. A bad argument sets info to minus its position and is reported.
    /// </summary>
    public void ReduceUnblocked(int n, int ilo, int ihi, ref double[] a, int aOffset, int lda, ref double[] tau, int tauOffset, ref double[] work, int workOffset, ref int info)
    {
        int i;
        double aii;
        int aShift = aOffset - 1 - lda;
        int tauShift = tauOffset - 1;

        info = 0;
        if (n < 0)
        {
            info = -1;
        }
        else if (ilo < 1 || ilo > Math.Max(1, n))
        {
            info = -2;
        }
        else if (ihi < Math.Min(ilo, n) || ihi > n)
        {
            info = -3;
        }
        else if (lda < Math.Max(1, n))
        {
            info = -5;
        }
        if (info != 0)
        {
            errorReporter.LogError("DGEHD2", -info);
            return;
        }

        for (i = ilo; i <= ihi - 1; i++)
        {
            // The reflector H(i) annihilates a(i+2:ihi, i).
            reflectorApplier.GenerateReflector(ihi - i, ref a[i + 1 + i * lda + aShift], ref a, Math.Min(i + 2, n) + i * lda + aShift, 1, ref tau[i + tauShift]);
            aii = a[i + 1 + i * lda + aShift];
            a[i + 1 + i * lda + aShift] = 1d;

            // Apply H(i) to a(1:ihi, i+1:ihi) from the right and to a(i+1:ihi, i+1:n) from the
            // left.
            blockFactorizer.ApplyReflector(BinderNames.itd(-100406364), ihi, ihi - i, a, i + 1 + i * lda + aShift, 1, tau[i + tauShift], ref a, 1 + (i + 1) * lda + aShift, lda, ref work, workOffset);
            blockFactorizer.ApplyReflector(BinderNames.itd(-100406465), ihi - i, n - i, a, i + 1 + i * lda + aShift, 1, tau[i + tauShift], ref a, i + 1 + (i + 1) * lda + aShift, lda, ref work, workOffset);

            a[i + 1 + i * lda + aShift] = aii;
        }
    }
}
