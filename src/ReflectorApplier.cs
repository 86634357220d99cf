using System;
using devDept.Meshing;

/// <summary>
/// Generates the elementary reflectors H = I - tau * v * v^T of the QR-type factorizations.
/// </summary>
internal sealed class ReflectorApplier
{
    private ParameterProvider parameterProvider;
    private ConfigReader configReader;
    private Clock clock;
    private ParameterSet parameterSet;

    public ReflectorApplier(ParameterProvider parameterProvider, ConfigReader configReader, Clock clock, ParameterSet parameterSet)
    {
        this.parameterProvider = parameterProvider;
        this.configReader = configReader;
        this.clock = clock;
        this.parameterSet = parameterSet;
    }

    public ReflectorApplier()
    {
        ConnectivityMap map = new ConnectivityMap();
        Context context = new Context();
        RuleBuilder rules = new RuleBuilder(context, new ColumnMapper(context), new DoubleBufferB(context), new IndexMapper(context));
        parameterProvider = new ParameterProvider(map, rules);
        configReader = new ConfigReader();
        clock = new Clock();
        parameterSet = new ParameterSet();
    }

    /// <summary>
    /// Finds H with H * (alpha, x) = (beta, 0) and H^T * H = I, for the n - 1 entries of x spaced
    /// by incX. On return alpha holds beta, x holds v(2..n) (v(1) = 1 is not stored) and tau is
    /// between 1 and 2, or 0 when x is already zero and H is the identity. For alpha 3 and x = (4),
    /// beta is -5, tau 1.6 and v(2) 0.5.
    /// </summary>
    public void GenerateReflector(int n, ref double alpha, ref double[] x, int xOffset, int incX, ref double tau)
    {
        int count;
        int scalings;
        double beta, xNorm, safeMinimum;

        if (n <= 1)
        {
            tau = 0d;
            return;
        }
        xNorm = clock.EuclideanNorm(n - 1, x, xOffset, incX);
        if (xNorm == 0d)
        {
            tau = 0d;
            return;
        }
        // beta takes the sign opposite to alpha, so alpha - beta never cancels.
        beta = -IntegerMath.CopySign(configReader.Hypotenuse(alpha, xNorm), alpha);
        safeMinimum = parameterProvider.GetParameter(BinderNames.itd(-100406281)) / parameterProvider.GetParameter(BinderNames.itd(-100406380));
        scalings = 0;
        if (Math.Abs(beta) < safeMinimum)
        {
            // beta may be inaccurate: x and alpha are scaled up, at most 20 times, and beta is
            // formed again; the scalings are undone on beta at the end.
            do
            {
                scalings++;
                parameterSet.ScaleVector(n - 1, 1d / safeMinimum, ref x, xOffset, incX);
                beta /= safeMinimum;
                alpha /= safeMinimum;
            }
            while (Math.Abs(beta) < safeMinimum && scalings < 20);
            xNorm = clock.EuclideanNorm(n - 1, x, xOffset, incX);
            beta = -IntegerMath.CopySign(configReader.Hypotenuse(alpha, xNorm), alpha);
        }
        tau = (beta - alpha) / beta;
        parameterSet.ScaleVector(n - 1, 1d / (alpha - beta), ref x, xOffset, incX);
        for (count = 1; count <= scalings; count++)
        {
            beta *= safeMinimum;
        }
        alpha = beta;
    }
}
