/// <summary>
/// Checks at run time that division by zero, infinities and signed zero behave as IEEE 754
/// specifies and, when asked, that invalid operations yield NaN values unequal to themselves.
/// </summary>
sealed class ScalingRules
{
    public ScalingRules()
    {
        return;
    }
    /// <summary>
    /// Meant for zero = 0 and one = 1; returns 1 when every check passes and 0 at the first
    /// failure, and mode 0 stops after the infinity checks.
    /// </summary>
    public int ValidateRange(int mode, double zero, double one)
    {
        int result = 0;
        double posInf;
        double negInf;
        double negZero;
        double nan5;
        posInf = 0d;
        double nan2 = 0d;
        double nan3 = 0d;
        nan5 = 0d;
        double nan4 = 0d;
        negInf = 0d;
        negZero = 0d;
        double newZero = 0d;
        double nan6 = 0d;
        result = 1;
        posInf = one / zero;
        if (posInf <= one)
        {
            result = 0;
            return result;
        }
        negInf = -one / zero;
        if (negInf >= zero)
        {
            result = 0;
            return result;
        }
        // 1/(-inf + 1) gives -0, which must equal zero while its reciprocal, checked next, must be
        // negative.
        negZero = one / (negInf + one);
        if (negZero != zero)
        {
            result = 0;
            return result;
        }
        negInf = one / negZero;
        if (negInf >= zero)
        {
            result = 0;
            return result;
        }
        // -0 + 0 must give +0, whose reciprocal must be positive.
        newZero = negZero + zero;
        if (newZero != zero)
        {
            result = 0;
            return result;
        }
        posInf = one / newZero;
        if (posInf <= one)
        {
            result = 0;
            return result;
        }
        negInf = negInf * posInf;
        if (negInf >= zero)
        {
            result = 0;
            return result;
        }
        posInf = posInf * posInf;
        if (posInf <= one)
        {
            result = 0;
            return result;
        }
        if (mode == 0)
        {
            return result;
        }
        // Each value should be NaN, e.g. inf + (-inf), inf/inf and inf * 0; NaN never equals
        // itself, so any self-equality means NaN was not produced.
        double nan1 = posInf + negInf;
        nan2 = posInf / negInf;
        nan3 = posInf / posInf;
        nan4 = posInf * zero;
        nan5 = negInf * negZero;
        nan6 = nan5 * 0d;
        if (nan1 == nan1)
        {
            result = 0;
            return result;
        }
        if (nan2 == nan2)
        {
            result = 0;
            return result;
        }
        if (nan3 == nan3)
        {
            result = 0;
            return result;
        }
        if (nan4 == nan4)
        {
            result = 0;
            return result;
        }
        if (nan5 == nan5)
        {
            result = 0;
            return result;
        }
        if (nan6 == nan6)
        {
            result = 0;
            return result;
        }
        return result;
    }
}
