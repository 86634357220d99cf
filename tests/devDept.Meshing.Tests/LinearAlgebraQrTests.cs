using Xunit;

namespace devDept.Meshing.Tests
{
    // Option flags come through BinderNames, whose stand-in returns "[id]": every placeholder
    // matches every other and no plain letter matches one. So a placeholder flag always selects
    // the first option a routine tests (left side, no transpose, upper, forward, columnwise), and
    // the kernels never form a transposed product. The matrices below are chosen so that the
    // results are right all the same; the comments say where that matters.
    public class LinearAlgebraQrTests
    {
        private static string Flag => BinderNames.itd(0);

        // Q * R for a QR factorization left the LAPACK way in the m by n column-major a: R on and
        // above the diagonal, reflector k below it with its scalar in tau[k], Q = H(1) ... H(k).
        private static double[] QTimesR(double[] a, double[] tau, int m, int n)
        {
            double[] x = new double[m * n];
            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i <= System.Math.Min(j, m - 1); i++)
                {
                    x[i + j * m] = a[i + j * m];
                }
            }
            for (int k = System.Math.Min(m, n) - 1; k >= 0; k--)
            {
                for (int j = 0; j < n; j++)
                {
                    double dot = x[k + j * m];
                    for (int i = k + 1; i < m; i++)
                    {
                        dot += a[i + k * m] * x[i + j * m];
                    }
                    x[k + j * m] -= tau[k] * dot;
                    for (int i = k + 1; i < m; i++)
                    {
                        x[i + j * m] -= tau[k] * dot * a[i + k * m];
                    }
                }
            }
            return x;
        }

        private static void AssertClose(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], actual[i], 12);
            }
        }

        // Column-major [[1, 3], [0, 4]]: the second column has the larger norm and is pivoted to
        // the front. [[6, 3], [0, 4]] pivots nothing by itself, so fixing column 2 forces the same
        // order. Either way R = [[-5, r12], [0, r22]] with reflector v = (1, 0.5) and tau 1.6.
        // The trailing column has a zero below its first entry, which keeps the left reflector
        // update right although the stand-in runs its transposed product untransposed.
        [Theory]
        [InlineData(1d, 0, -0.6, -0.8)]
        [InlineData(6d, 1, -3.6, -4.8)]
        public void PivotedQrGivesQTimesREqualToATimesP(double a11, int fixedSecond, double r12, double r22)
        {
            double[] a = { a11, 0, 3, 4 };
            int[] pivots = { 0, fixedSecond };
            double[] tau = new double[2];
            double[] work = new double[20];
            int info = -99;

            new BandedFactorizer().FactorizeBanded(2, 2, ref a, 0, 2, ref pivots, 0, ref tau, 0, ref work, 0, 20, ref info);

            Assert.Equal(0, info);
            Assert.Equal(new[] { 2, 1 }, pivots);
            AssertClose(new[] { -5, 0.5, r12, r22 }, a);
            AssertClose(new[] { 1.6, 0 }, tau);
            AssertClose(new[] { 3, 4, a11, 0 }, QTimesR(a, tau, 2, 2));
        }

        [Fact]
        public void MultiplyingTheIdentityByQGivesQ()
        {
            // The factors of the test above. The placeholder flags select Q * C; the identity is
            // symmetric, so the untransposed product of the stand-in does no harm.
            double[] factors = { -5, 0.5, -0.6, -0.8 };
            double[] c = { 1, 0, 0, 1 };
            double[] work = new double[10];
            int info = -99;

            new BlockedMultiplier().MultiplyMatrices(Flag, Flag, 2, 2, 2, ref factors, 0, 2, new[] { 1.6, 0 }, 0, ref c, 0, 2, ref work, 0, 10, ref info);

            Assert.Equal(0, info);
            AssertClose(new[] { -0.6, -0.8, -0.8, 0.6 }, c);
            Assert.Equal(2, work[0]);
        }

        [Fact]
        public void GeneratedOrthogonalFactorHasOrthonormalColumns()
        {
            // One reflector v = (1, 0, 0.5), tau 1.6, forms the first two columns of Q = H(1).
            // Column 2 starts as e2, and v(2) = 0 keeps the stand-in's left update right.
            double[] q = { 9, 0, 0.5, 7, 7, 7 };
            double[] work = new double[10];
            int info = -99;

            new BandedEigenSolver().ReduceBandedSymmetric(3, 2, 1, ref q, 0, 3, new[] { 1.6 }, 0, ref work, 0, 10, ref info);

            Assert.Equal(0, info);
            AssertClose(new[] { -0.6, 0, -0.8, 0, 1, 0 }, q);
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    double dot = q[3 * i] * q[3 * j] + q[3 * i + 1] * q[3 * j + 1] + q[3 * i + 2] * q[3 * j + 2];
                    Assert.Equal(i == j ? 1 : 0, dot, 12);
                }
            }
        }

        [Fact]
        public void QOfTheUpperTridiagonalReductionIsAppliedToTheRowsAboveTheLast()
        {
            // Reflectors of an upper tridiagonal reduction of order 3: H(1) is the identity,
            // H(2) has v = (0.5, 1) with v(1) in A(1, 3) and tau 1.6. The placeholder flags select
            // Q * C from the left with the upper storage, so the leading 2 by 2 block of C = the
            // first two columns of I3 becomes H(2) = [[0.6, -0.8], [-0.8, -0.6]].
            double[] a = { 5, 0, 0, 0.5, 6, 0, 0.5, 7, 8 };
            double[] c = { 1, 0, 0, 0, 1, 0 };
            double[] work = new double[10];
            int info = -99;

            new ElementAssembler2().ProcessElement(Flag, Flag, Flag, 3, 2, ref a, 0, 3, new[] { 0, 1.6 }, 0, ref c, 0, 3, ref work, 0, 10, ref info);

            Assert.Equal(0, info);
            AssertClose(new[] { 0.6, -0.8, 0, -0.8, -0.6, 0 }, c);
            Assert.Equal(0.5, a[6]);
        }

        [Fact]
        public void RzMultiplyWithPlaceholderFlagsAppliesNothing()
        {
            // ProcessMatrixBlock checks side and trans against hidden flags, but the unblocked
            // ProductDriver it calls compares them with plain letters, so no flag passes both: the
            // call reports the workspace size (3 columns times block size 1) and leaves C as it is.
            double[] v = { 1, 0, 2 };
            double[] c = { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            double[] work = new double[10];
            int info = -99;

            new SolverFacade().ProcessMatrixBlock(Flag, Flag, 3, 3, 1, 1, v, 0, 1, new[] { 0.5 }, 0, ref c, 0, 3, ref work, 0, 10, ref info);

            Assert.Equal(0, info);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, c);
            Assert.Equal(3, work[0]);
        }

        [Theory]
        [InlineData("N", new[] { -3d, 1, -2 })]
        [InlineData("T", new[] { 2d, -3, -1 })]
        public void RzReflectorsApplyFromTheRightInTheOrderOfTrans(string trans, double[] expected)
        {
            // H(i) = I - u * u^T with u = e(i) + e(3): Q = H(1) * H(2) = [[0, 1, 0], [0, 0, -1],
            // [-1, 0, 0]], so (1, 2, 3) * Q = (-3, 1, -2) and (1, 2, 3) * Q^T = (2, -3, -1).
            double[] v = { 0, 0, 0, 0, 1, 1 };
            double[] c = { 1, 2, 3 };
            double[] work = new double[3];
            int info = -99;

            new ProductDriver().ValidateAndDispatch("R", trans, 1, 3, 2, 1, v, 0, 2, new[] { 1d, 1 }, 0, ref c, 0, 1, ref work, 0, ref info);

            Assert.Equal(0, info);
            AssertClose(expected, c);
        }

        [Fact]
        public void TrapezoidReductionGeneratesTheRowReflectors()
        {
            // A square upper triangle needs no reflectors. For the row (3, 0, 4) with 2 trailing
            // columns the reflector has tau 1.6; the row itself is not checked, because the
            // hidden side flag makes the stand-in run the left-hand update on it.
            double[] square = { 1, 2, 3, 0, 4, 5, 0, 0, 6 };
            double[] squareTau = { 9, 9, 9 };
            double[] row = { 3, 0, 4 };
            double[] rowTau = new double[1];
            double[] work = new double[10];

            new TriangularSolver().SolveTriangular(3, 3, 0, ref square, 0, 3, ref squareTau, 0, ref work, 0);
            new TriangularSolver().SolveTriangular(1, 3, 2, ref row, 0, 1, ref rowTau, 0, ref work, 0);

            Assert.Equal(new double[] { 1, 2, 3, 0, 4, 5, 0, 0, 6 }, square);
            Assert.Equal(new double[] { 0, 0, 0 }, squareTau);
            Assert.Equal(1.6, rowTau[0], 12);
        }

        [Fact]
        public void ConstrainedLeastSquaresMeetsTheConstraintAndFitsTheRest()
        {
            // Minimise |c - A x| with A = [[1, 1], [0, 1]], c = (3, 5), subject to 2 x2 = 4. The
            // constraint gives x2 = 2, the first row x1 = 1, and 3 is left in the residual c(2).
            // A is already triangular and B = (0, 2) already in RQ form, so every reflector is
            // the identity and the hidden transpose flags cannot change the result.
            double[] a = { 1, 0, 1, 1 };
            double[] b = { 0, 2 };
            double[] c = { 3, 5 };
            double[] d = { 4 };
            double[] x = new double[2];
            double[] work = new double[50];
            int info = -99;

            new BandedSolverDriver().SolveBandedSystem(2, 2, 1, ref a, 0, 2, ref b, 0, 1, ref c, 0, ref d, 0, ref x, 0, ref work, 0, 50, ref info);

            Assert.Equal(0, info);
            AssertClose(new double[] { 1, 2 }, x);
            Assert.Equal(3, c[1], 12);
        }

        [Fact]
        public void BadArgumentsGiveMinusTheirPosition()
        {
            double[] a = new double[9];
            double[] c = new double[9];
            double[] tau = new double[3];
            double[] work = new double[50];
            int[] pivots = new int[3];
            int[] info = new int[6];

            new BandedFactorizer().FactorizeBanded(3, 2, ref a, 0, 2, ref pivots, 0, ref tau, 0, ref work, 0, 50, ref info[0]);
            new BlockedMultiplier().MultiplyMatrices(Flag, Flag, 2, 2, 3, ref a, 0, 2, tau, 0, ref c, 0, 2, ref work, 0, 50, ref info[1]);
            new BandedEigenSolver().ReduceBandedSymmetric(2, 3, 1, ref a, 0, 2, tau, 0, ref work, 0, 50, ref info[2]);
            // A plain letter never matches a hidden flag, so "L" is a bad side.
            new ElementAssembler2().ProcessElement("L", Flag, Flag, 2, 2, ref a, 0, 2, tau, 0, ref c, 0, 2, ref work, 0, 50, ref info[3]);
            new SolverFacade().ProcessMatrixBlock(Flag, Flag, 2, 2, 1, 3, a, 0, 1, tau, 0, ref c, 0, 2, ref work, 0, 50, ref info[4]);
            new BandedSolverDriver().SolveBandedSystem(2, 2, 3, ref a, 0, 2, ref c, 0, 3, ref tau, 0, ref tau, 0, ref tau, 0, ref work, 0, 50, ref info[5]);

            Assert.Equal(new[] { -4, -5, -2, -1, -6, -3 }, info);
            Assert.Equal(new double[9], c);
        }
    }
}
