/// <summary>
/// Computes both eigenvalues and a unit eigenvector of the symmetric 2-by-2 matrix [[diagA,
/// offDiag], [offDiag, diagC]], with firstEigenvalue the one of larger magnitude and (cosine, sine)
/// its eigenvector.
/// </summary>
sealed class GivensRotation
{
  public GivensRotation()
  {
  }
  public void ComputeGivensRotation(double diagA,double offDiag,double diagC,ref double firstEigenvalue,ref double secondEigenvalue,ref double cosine,ref double sine)
  {
    double absTwoOffDiag;
    double root;
    double absDiff;
    double tangent;
    double shifted;
    double diff;
    double sum;
    int sumSign = 0;
    double smallerDiag;
    double largerDiag;
    double cotangent;
    double twoOffDiag;
    int diffSign = 0;
    absTwoOffDiag = 0.0;
    smallerDiag = 0.0;
    largerDiag = 0.0;
    absDiff = 0.0;
    shifted = 0.0;
    cotangent = 0.0;
    diff = 0.0;
    root = 0.0;
    sum = 0.0;
    twoOffDiag = 0.0;
    tangent = 0.0;
    sum = diagA + diagC;
    diff = diagA - diagC;
    absDiff = System.Math.Abs(diff);
    twoOffDiag = offDiag + offDiag;
    absTwoOffDiag = System.Math.Abs(twoOffDiag);
    if (System.Math.Abs(diagA) > System.Math.Abs(diagC))
    {
      largerDiag = diagA;
      smallerDiag = diagC;
    }
    else
    {
      largerDiag = diagC;
      smallerDiag = diagA;
    }
    // root is sqrt(diff^2 + (2*offDiag)^2), formed by factoring out the larger of the two terms so
    // neither square overflows.
    if (absDiff > absTwoOffDiag)
    {
      root = absDiff * System.Math.Sqrt(1.0 + System.Math.Pow(absTwoOffDiag / absDiff, 2.0));
    }
    else if (absDiff < absTwoOffDiag)
    {
      root = absTwoOffDiag * System.Math.Sqrt(1.0 + System.Math.Pow(absDiff / absTwoOffDiag, 2.0));
    }
    else
    {
      root = absTwoOffDiag * System.Math.Sqrt(2.0);
    }
    if (sum < 0.0)
    {
      firstEigenvalue = 0.5 * (sum - root);
      sumSign = -1;
      // The second eigenvalue is the determinant divided by the first, avoiding the cancellation
      // in 0.5*(sum - root).
      secondEigenvalue = largerDiag / firstEigenvalue * smallerDiag - offDiag / firstEigenvalue * offDiag;
    }
    else if (sum > 0.0)
    {
      firstEigenvalue = 0.5 * (sum + root);
      sumSign = 1;
      secondEigenvalue = largerDiag / firstEigenvalue * smallerDiag - offDiag / firstEigenvalue * offDiag;
    }
    else
    {
      firstEigenvalue = 0.5 * root;
      secondEigenvalue = -0.5 * root;
      sumSign = 1;
    }
    if (diff >= 0.0)
    {
      shifted = diff + root;
      diffSign = 1;
    }
    else
    {
      shifted = diff - root;
      diffSign = -1;
    }
    if (System.Math.Abs(shifted) > absTwoOffDiag)
    {
      cotangent = -twoOffDiag / shifted;
      sine = 1.0 / System.Math.Sqrt(1.0 + cotangent * cotangent);
      cosine = cotangent * sine;
    }
    else if (absTwoOffDiag == 0.0)
    {
      cosine = 1.0;
      sine = 0.0;
    }
    else
    {
      tangent = -shifted / twoOffDiag;
      cosine = 1.0 / System.Math.Sqrt(1.0 + tangent * tangent);
      sine = tangent * cosine;
    }
    // Example: diagA 2, offDiag 1, diagC 2 give root 2, eigenvalues 3 and 1, tangent -1 and cosine
    // 0.707, sine -0.707; the signs match, so the swap yields cosine = sine = 0.707, the
    // eigenvector for 3.
    if (sumSign == diffSign)
    {
      tangent = cosine;
      cosine = -sine;
      sine = tangent;
    }
  }
}
