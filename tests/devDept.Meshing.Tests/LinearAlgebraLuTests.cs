/*
 * Checks the banded, dense and tridiagonal LU solvers, and a few small numeric helpers, against
 * systems whose answers are worked out by hand. Matrices are passed as column-major arrays with an
 * offset and a leading dimension. The banded tests first repack a dense matrix into band storage
 * through ToBand. Every solver reports through info: 0 on success, a positive 1-based pivot index
 * when a factor is singular, or minus the position of a bad argument. The tridiagonal tests share
 * one right-hand side and its solution (1, 2, 3, 4).
 */
using Xunit;

namespace devDept.Meshing.Tests
{
    public class LinearAlgebraLuTests
    {
        // A 4 by 4 matrix with one sub- and one superdiagonal whose first column needs a row
        // interchange, with solution 1, 2, 3, 4.
        private static readonly double[,] Tridiagonal =
        {
            { 1, 2, 0, 0 },
            { 3, 1, 1, 0 },
            { 0, 4, 1, 2 },
            { 0, 0, 5, 1 },
        };

        /// <summary>
        /// Tridiagonal times (1, 2, 3, 4): 1 + 4 = 5, 3 + 2 + 3 = 8, 8 + 3 + 8 = 19, 15 + 4 = 19.
        /// </summary>
        private static readonly double[] TridiagonalRhs = { 5, 8, 19, 19 };

        private static readonly double[] Solution = { 1, 2, 3, 4 };

        // Band layout of the banded LU: A(i, j) in row kl + ku + 1 + i - j of column j, with kl
        // rows of workspace on top.
        private static double[] ToBand(double[,] a, int kl, int ku)
        {
            int n = a.GetLength(0);
            // The kl extra rows per column leave room for fill-in that row interchanges push above
            // the ku superdiagonals, so with kl = ku = 1 each column takes 4 slots.
            int ldab = 2 * kl + ku + 1;
            double[] band = new double[ldab * n];
            for (int j = 0; j < n; j++)
            {
                for (int i = System.Math.Max(0, j - ku); i <= System.Math.Min(n - 1, j + kl); i++)
                {
                    // 0-based row kl + ku + i - j of column j. For kl = ku = 1, column 1 puts
                    // A(0,1) at band[5], A(1,1) at band[6] and A(2,1) at band[7].
                    band[kl + ku + i - j + j * ldab] = a[i, j];
                }
            }
            return band;
        }

        [Fact]
        public void BandedSolveReturnsTheKnownSolution()
        {
            double[] band = ToBand(Tridiagonal, 1, 1);
            int[] pivots = new int[4];
            double[] rhs = (double[])TridiagonalRhs.Clone();
            int info = -99;

            // The arguments are n = 4, kl = 1, ku = 1, one right-hand side, ldab = 4 and ldb = 4,
            // and the solution overwrites rhs.
            new SolverEntryPoint().Solve(4, 1, 1, 1, ref band, 0, 4, ref pivots, 0, ref rhs, 0, 4, ref info);

            Assert.Equal(0, info);
            // Pivots are 1-based: |3| > |1| in the first column, so rows 1 and 2 are swapped.
            Assert.Equal(2, pivots[0]);
            for (int i = 0; i < 4; i++)
            {
                // The third argument compares to 12 decimal places.
                Assert.Equal(Solution[i], rhs[i], 12);
            }
        }

        [Fact]
        public void BandedSolveOfASingularMatrixNamesTheZeroPivotAndLeavesTheRhs()
        {
            // Clearing A(0,1), A(1,1) and A(2,1) empties column 2 inside the band, so U(2,2) comes
            // out exactly zero and info reports 2.
            double[,] singular = (double[,])Tridiagonal.Clone();
            singular[1, 1] = 0;
            singular[2, 1] = 0;
            singular[0, 1] = 0;
            double[] band = ToBand(singular, 1, 1);
            int[] pivots = new int[4];
            double[] rhs = (double[])TridiagonalRhs.Clone();
            int info = 0;

            new SolverEntryPoint().Solve(4, 1, 1, 1, ref band, 0, 4, ref pivots, 0, ref rhs, 0, 4, ref info);

            Assert.Equal(2, info);
            // A singular factor stops the call before the solve, so rhs must come back as given.
            Assert.Equal(TridiagonalRhs, rhs);
        }

        [Fact]
        public void DenseSolveLeavesTheLuFactorsAndPivots()
        {
            // Column-major [[1, 2, 0], [2, 1, 1], [0, 1, 3]]: rows 1 and 2 are swapped, then
            // L = [[1], [0.5, 1], [0, 2/3, 1]] and U = [[2, 1, 1], [1.5, -0.5], [10/3]].
            double[] matrix = { 1, 2, 0, 2, 1, 1, 0, 1, 3 };
            int[] pivots = new int[3];
            double[] rhs = { 5, 7, 11 };
            int info = -99;

            // The arguments are n = 3, one right-hand side, lda = 3 and ldb = 3.
            new MeshGenerator().RunMeshing(3, 1, ref matrix, 0, 3, ref pivots, 0, ref rhs, 0, 3, ref info);

            // The triangular solves that follow get their side, triangle and diagonal flags
            // through BinderNames, so with the stand-in they do not run as written; rhs is not
            // checked.
            Assert.Equal(0, info);
            // After the first swap, column 2 holds 1.5 and 1 below the diagonal, so 1.5 stays in
            // place (pivot 2). The third step has no choice (pivot 3).
            Assert.Equal(new[] { 2, 2, 3 }, pivots);
            // The unit diagonal of L is not stored: L sits below the diagonal and U on and above
            // it.
            double[] factors = { 2, 0.5, 0, 1, 1.5, 2d / 3, 1, -0.5, 10d / 3 };
            for (int i = 0; i < 9; i++)
            {
                Assert.Equal(factors[i], matrix[i], 12);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void TridiagonalSolveReturnsTheKnownSolution(int rhsCount)
        {
            // These are the sub-, main and superdiagonals of Tridiagonal.
            double[] sub = { 3, 4, 5 };
            double[] diagonal = { 1, 1, 1, 1 };
            double[] super = { 2, 1, 2 };
            double[] rhs = new double[4 * rhsCount];
            for (int k = 0; k < rhsCount; k++)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Column k is scaled by k + 1, so its solution is (k + 1) times Solution. This
                    // checks that columns are read at stride ldb = 4.
                    rhs[i + 4 * k] = (k + 1) * TridiagonalRhs[i];
                }
            }
            int info = -99;

            new BandedSolver().SolveBandedSystem(4, rhsCount, ref sub, 0, ref diagonal, 0, ref super, 0, ref rhs, 0, 4, ref info);

            Assert.Equal(0, info);
            for (int k = 0; k < rhsCount; k++)
            {
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal((k + 1) * Solution[i], rhs[i + 4 * k], 12);
                }
            }
        }

        [Fact]
        public void SmallSymmetricSolvesWriteTheirSolutionIntoTheRhs()
        {
            IterativeSolver2 solver = new IterativeSolver2();
            MatrixStorage<double> two = new MatrixStorage<double>(2);
            // Both calls write the solution into the right-hand side: (3, 3) becomes (1, 1) here,
            // and (2, 4, 6) becomes (1, 2, 3) below.
            two[0] = 2; two[1] = 1; two[2] = 2;
            vector_fixed<double> rhs2 = new vector_fixed<double>(3.0, 3.0);
            Assert.Equal(3.0, solver.ComputeInverseScale(two, rhs2, 2));
            Assert.Equal(new[] { 1.0, 1.0 }, new[] { rhs2[0], rhs2[1] });

            MatrixStorage<double> three = new MatrixStorage<double>(3);
            three[0] = 2; three[2] = 2; three[5] = 2;
            vector_fixed<double> rhs3 = new vector_fixed<double>(2.0, 4.0, 6.0);
            Assert.Equal(8.0, solver.ComputeMetricTerm(three, rhs3, 2));
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, new[] { rhs3[0], rhs3[1], rhs3[2] });
        }

        [Fact]
        public void TrapezoidOneNormIsAlsoAskedForByTheDigitOne()
        {
            // Upper triangle of [[1, -2], [., 3]]: column sums 1 and 5.
            double[] matrix = { 1, 9, -2, 3 };
            double[] work = new double[2];
            // "1" picks the one-norm of the upper triangle with a non-unit diagonal, so the 9
            // below the diagonal is ignored: max(|1|, |-2| + |3|) = 5.
            Assert.Equal(5.0, new NormCalculator2().ComputeMatrixNorm("1", "U", "N", 2, 2, matrix, 0, 2, ref work, 0));
        }

        [Fact]
        public void MachineRuleGivesTheSameRoundingOnACachedCall()
        {
            RuleBuilder rule = new RuleBuilder();
            int radix = 0, digits = 0, minExp = 0, maxExp = 0;
            bool rounds = false;
            double eps = 0, small = 0, large = 0;
            // A second call must report the same rounding flag as the first, and IEEE double
            // arithmetic rounds.
            rule.ComputeRule(ref radix, ref digits, ref rounds, ref eps, ref minExp, ref small, ref maxExp, ref large);
            bool first = rounds;
            rule.ComputeRule(ref radix, ref digits, ref rounds, ref eps, ref minExp, ref small, ref maxExp, ref large);
            Assert.True(first);
            Assert.Equal(first, rounds);
        }

        [Fact]
        public void BadLeadingDimensionsGiveMinusTheirPosition()
        {
            double[] band = ToBand(Tridiagonal, 1, 1);
            double[] matrix = new double[9];
            double[] sub = new double[3];
            double[] diagonal = new double[4];
            double[] super = new double[3];
            int[] pivots = new int[4];
            double[] rhs = (double[])TridiagonalRhs.Clone();
            int bandInfo = 0;
            int denseInfo = 0;
            int tridiagonalInfo = 0;

            // The positions follow the LAPACK argument order, which has no offsets: ldab = 3 < 2 *
            // 1 + 1 + 1 is argument 6.
            new SolverEntryPoint().Solve(4, 1, 1, 1, ref band, 0, 3, ref pivots, 0, ref rhs, 0, 4, ref bandInfo);
            // lda = 2 < n = 3 is argument 4.
            new MeshGenerator().RunMeshing(3, 1, ref matrix, 0, 2, ref pivots, 0, ref rhs, 0, 3, ref denseInfo);
            // ldb = 3 < n = 4 is argument 7.
            new BandedSolver().SolveBandedSystem(4, 1, ref sub, 0, ref diagonal, 0, ref super, 0, ref rhs, 0, 3, ref tridiagonalInfo);

            Assert.Equal(-6, bandInfo);
            Assert.Equal(-4, denseInfo);
            Assert.Equal(-7, tridiagonalInfo);
            // Each call rejects its arguments before touching rhs.
            Assert.Equal(TridiagonalRhs, rhs);
        }
    }
}
