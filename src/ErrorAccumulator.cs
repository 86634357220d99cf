using System;

/// <summary>
/// Eigenvalues of a symmetric 2 by 2 matrix.
/// </summary>
internal sealed class ErrorAccumulator
{
    public ErrorAccumulator()
    {
    }

    /// <summary>
    /// Eigenvalues of [[a, b], [b, c]]: first is the one of larger magnitude. The smaller one is
    /// formed from the determinant, which keeps it accurate when it is much smaller. For a 2, b 1,
    /// c 2 they are 3 and 1.
    /// </summary>
    public void ComputeEigenvalues(double a, double b, double c, ref double first, ref double second)
    {
        double sum = a + c;
        double difference = a - c;
        double absDifference = Math.Abs(difference);
        double absTwoB = Math.Abs(b + b);
        double larger, smaller, root;

        if (Math.Abs(a) > Math.Abs(c))
        {
            larger = a;
            smaller = c;
        }
        else
        {
            larger = c;
            smaller = a;
        }
        if (absDifference > absTwoB)
        {
            root = absDifference * Math.Sqrt(1d + (absTwoB / absDifference) * (absTwoB / absDifference));
        }
        else if (absDifference < absTwoB)
        {
            root = absTwoB * Math.Sqrt(1d + (absDifference / absTwoB) * (absDifference / absTwoB));
        }
        else
        {
            root = absTwoB * Math.Sqrt(2d);
        }

        if (sum == 0d)
        {
            first = 0.5d * root;
            second = -0.5d * root;
            return;
        }
        first = sum < 0d ? 0.5d * (sum - root) : 0.5d * (sum + root);
        second = (larger / first) * smaller - (b / first) * b;
    }
}
