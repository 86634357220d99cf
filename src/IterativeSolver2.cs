/*
 * Solves symmetric 2x2 and 3x3 linear systems stored in packed upper-triangle order, overwriting
 * the right-hand side with the solution. Each solve starts from the adjugate formula times the
 * inverse determinant, then runs up to a given number of refinement passes that compute the
 * residual and add the adjugate-based correction. A pass ends the loop early when every correction
 * is within 1e-12 of its component. The packed entry points return the determinant so callers can
 * detect a singular system.
 */
using System;
using devDept.Meshing;

sealed partial class IterativeSolver2
{
    /// <summary>
    /// Set to 1/3 in the constructor; SolveLinear3 uses it to average three determinant expansions,
    /// which makes that method need an instance.
    /// </summary>
    private double oneThird;
    public IterativeSolver2()
    {
        this.oneThird = 1 / 3.0;
    }
    /// <summary>
    /// Solves [a11 a12; a12 a22] x = b given inverseDeterminant = 1/(a11*a22 - a12*a12); a11 = 2,
    /// a12 = 0, a22 = 4, b = (2, 8) and 0.125 give x = (1, 2), and the zero first correction ends
    /// the loop. Incoming x values are ignored; iterations = 0 skips refinement.
    /// </summary>
    public static void SolveIterative(double a11, double a12, double a22, double inverseDeterminant, double b1, double b2, ref double x1, ref double x2, uint iterations)
    {
        x1 = (a22 * b1 - a12 * b2) * inverseDeterminant;
        x2 = (a11 * b2 - a12 * b1) * inverseDeterminant;
        while (iterations-- != 0)
        {
            double residual1;
            double residual2;
            double delta1;
            double delta2;
            residual1 = (b1 - (a11 * x1 + a12 * x2));
            residual2 = (b2 - (a12 * x1 + a22 * x2));
            delta1 = (a22 * residual1 - a12 * residual2) * inverseDeterminant;
            delta2 = (a11 * residual2 - a12 * residual1) * inverseDeterminant;
            x1 = x1 + delta1;
            x2 = x2 + delta2;
            // The test is relative, so a component that is exactly zero stops the loop only on a
            // zero correction.
            if (Math.Abs(delta1) <= 1e-012 * Math.Abs(x1)
                && Math.Abs(delta2) <= 1e-012 * Math.Abs(x2)) break;
        }
    }
    public void ApplyBlockUpdate<T>(MatrixStorage<T> matrix, double inverseDeterminant, vector_fixed<T> rhs, uint iterations) where T : new()
    {
        // Packed layout matrix[0] = a11, matrix[1] = a12, matrix[2] = a22; rhs supplies b and
        // receives x.
        dynamic start = 0u;
        uint offset = start;
        dynamic first = rhs[0];
        double firstIndex = first;
        dynamic second = rhs[1];
        double secondIndex = second;
        dynamic a11 = matrix[offset];
        dynamic a12 = matrix[offset + 1];
        dynamic a22 = matrix[offset + 2];
        double firstValue = (dynamic)rhs[0];
        double secondValue = (dynamic)rhs[1];
        SolveIterative(a11, a12, a22, inverseDeterminant, firstIndex, secondIndex, ref firstValue, ref secondValue, iterations);
        rhs[0] = (dynamic)firstValue;
        rhs[1] = (dynamic)secondValue;
    }
    public double ComputeInverseScale<T>(MatrixStorage<T> matrix, vector_fixed<T> rhs, uint iterations) where T : new()
    {
        uint offset = 0;
        dynamic start = 0u;
        offset = start;
        dynamic first = matrix[offset];
        double a11 = first;
        dynamic second = matrix[offset + 1];
        double a12 = second;
        dynamic third = matrix[offset + 2];
        double a22 = third;
        double determinant = a11 * a22 - a12 * a12;
        // A singular matrix leaves rhs unchanged and 0 is returned.
        if (determinant != 0d)
        {
            double inverse = 1 / determinant;
            this.ApplyBlockUpdate(matrix, inverse, rhs, iterations);
        }
        return determinant;
    }
    public double SolveLinear3(double a11, double a12, double a22, double a13, double a23, double a33, double b1, double b2, double b3, ref double x1, ref double x2, ref double x3, uint iterations)
    {
        double determinant;
        double inverse;
        double c12;
        double c13;
        double c23;
        // The c values are the symmetric adjugate, so each divided by the determinant gives the
        // matching entry of the inverse.
        double c11 = a22 * a33 - a23 * a23;
        c12 = a23 * a13 - a12 * a33;
        double c22 = a11 * a33 - a13 * a13;
        c13 = a12 * a23 - a22 * a13;
        c23 = a12 * a13 - a11 * a23;
        double c33 = a11 * a22 - a12 * a12;
        inverse = 0d;
        // The determinant is expanded along each of the three rows and the three results averaged.
        determinant = a11 * c11 + a12 * c12 + a13 * c13;
        determinant = determinant + a12 * c12 + a22 * c22 + a23 * c23;
        determinant = determinant + a13 * c13 + a23 * c23 + a33 * c33;
        determinant = determinant * this.oneThird;
        // For a zero determinant inverse stays 0, so the solution and every correction are zero
        // and the first pass ends the loop.
        if (determinant != 0d)
            inverse = 1 / determinant;
        x1 = (c11 * b1 + c12 * b2 + c13 * b3) * inverse;
        x2 = (c12 * b1 + c22 * b2 + c23 * b3) * inverse;
        x3 = (c13 * b1 + c23 * b2 + c33 * b3) * inverse;
        while (iterations-- != 0)
        {
            double residual1;
            double residual2;
            double residual3;
            double delta1;
            double delta2;
            double delta3;
            residual1 = (b1 - (a11 * x1 + a12 * x2 + a13 * x3));
            residual2 = (b2 - (a12 * x1 + a22 * x2 + a23 * x3));
            residual3 = (b3 - (a13 * x1 + a23 * x2 + a33 * x3));
            delta1 = (c11 * residual1 + c12 * residual2 + c13 * residual3) * inverse;
            delta2 = (c12 * residual1 + c22 * residual2 + c23 * residual3) * inverse;
            delta3 = (c13 * residual1 + c23 * residual2 + c33 * residual3) * inverse;
            x1 = x1 + delta1;
            x2 = x2 + delta2;
            x3 = x3 + delta3;
            if (Math.Abs(delta1) <= 1e-012 * Math.Abs(x1)
                && Math.Abs(delta2) <= 1e-012 * Math.Abs(x2)
                && Math.Abs(delta3) <= 1e-012 * Math.Abs(x3)) break;
        }
        return determinant;
    }
    public double ComputeMetricTerm<T>(MatrixStorage<T> matrix, vector_fixed<T> rhs, uint iterations) where T : new()
    {
        uint offset = 0;
        dynamic start = 0u;
        offset = start;
        double rhsX, rhsY, rhsZ;
        rhsX = (dynamic)rhs[0];
        rhsY = (dynamic)rhs[1];
        rhsZ = (dynamic)rhs[2];
        double x, y, z;
        x = rhsX;
        y = rhsY;
        z = rhsZ;
        // Packed order is a11, a12, a22, a13, a23, a33: the upper triangle column by column.
        dynamic a11 = matrix[offset];
        dynamic a12 = matrix[offset + 1];
        dynamic a22 = matrix[offset + 2];
        dynamic a13 = matrix[offset + 3];
        dynamic a23 = matrix[offset + 4];
        dynamic a33 = matrix[offset + 5];
        double result = SolveLinear3(a11
            , a12
            , a22
            , a13
            , a23
            , a33
            , x
            , y
            , z
            , ref rhsX
            , ref rhsY
            , ref rhsZ
            , iterations);
        // rhs is written even for a singular matrix, and for finite input becomes zeros.
        rhs[0] = (dynamic)rhsX;
        rhs[1] = (dynamic)rhsY;
        rhs[2] = (dynamic)rhsZ;
        return result;
    }
}
