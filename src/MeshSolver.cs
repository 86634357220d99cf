/// <summary>
/// Solves small dense linear systems by the explicit inverse, then repeats residual correction up
/// to a caller-given count. The 3×3 path returns the determinant, and SolveFixedMatrix overwrites
/// the vector with the solution.
/// </summary>
internal sealed class MeshSolver
{
	public static void SolveLinearPair(double a, double i, double j, double m, double n, double p, double s, ref double v, ref double x, uint w)
	{
		// Solves a·v + j·x = p, i·v + m·x = s, with n taken as the reciprocal determinant; e.g.
		// a=2, m=4, i=j=0, p=6, s=8, n=1/8 gives v=3, x=2.
		v = (m * p - j * s) * n;
		x = (a * s - i * p) * n;
		while (w-- != 0)
		{
			// Each pass applies the same inverse to the residual, refining v and x until both
			// corrections fall within 1E-12 of their values.
			double b = p - (a * v + j * x);
			double c = s - (i * v + m * x);
			double d = (m * b - j * c) * n;
			double e = (a * c - i * b) * n;
			v += d;
			x += e;
			if (System.Math.Abs(d) <= 1E-12 * System.Math.Abs(v) && System.Math.Abs(e) <= 1E-12 * System.Math.Abs(x))
			{
				break;
			}
		}
	}

	public static double ComputeSimplexVolume(double a, double i, double j, double m, double n, double p, double s, double v, double x, double w, double y, double z, ref dynamic A, ref dynamic B, ref dynamic C, uint W)
	{
		// These nine cofactors form the adjugate of the row-major matrix [a m s; i n v; j p x].
		double num = n * x - p * v;
		double num2 = j * v - i * x;
		double num3 = i * p - j * n;
		double num4 = p * s - m * x;
		double num5 = a * x - j * s;
		double num6 = j * m - a * p;
		double num7 = m * v - n * s;
		double num8 = i * s - a * v;
		double num9 = a * n - i * m;
		double num11 = 0.0;
		// Each of the three lines is a full cofactor expansion of the determinant, so dividing by
		// three averages them.
		double num10 = a * num + m * num2 + s * num3;
		num10 += i * num4 + n * num5 + v * num6;
		num10 += j * num7 + p * num8 + x * num9;
		num10 *= 1.0 / 3.0;
		// A zero determinant leaves the scale at 0, so A, B and C become 0 and every correction is
		// 0.
		if (num10 != 0.0)
		{
			num11 = 1.0 / num10;
		}
		A = (num * w + num4 * y + num7 * z) * num11;
		B = (num2 * w + num5 * y + num8 * z) * num11;
		C = (num3 * w + num6 * y + num9 * z) * num11;
		while (W-- != 0)
		{
			double r0 = w - (a * A + m * B + s * C);
			double r1 = y - (i * A + n * B + v * C);
			double r2 = z - (j * A + p * B + x * C);
			double d0 = (num * r0 + num4 * r1 + num7 * r2) * num11;
			double d1 = (num2 * r0 + num5 * r1 + num8 * r2) * num11;
			double d2 = (num3 * r0 + num6 * r1 + num9 * r2) * num11;
			A += d0;
			B += d1;
			C += d2;
			if (System.Math.Abs(d0) <= 1E-12 * System.Math.Abs(A) && System.Math.Abs(d1) <= 1E-12 * System.Math.Abs(B) && System.Math.Abs(d2) <= 1E-12 * System.Math.Abs(C))
			{
				break;
			}
		}
		return num10;
	}

	public static double SolveFixedMatrix<T>(devDept.Meshing.matrix_fixed<T> a, devDept.Meshing.vector_fixed<T> i, uint j) where T : new()
	{
		uint num = 0u;
		// The incoming vector is only the right-hand side; the direct solve overwrites these
		// starting values.
		dynamic x = i[0u];
		double px = x;
		dynamic y = i[1u];
		double py = y;
		dynamic z = i[2u];
		double pz = z;
		// Stored entries 0–2 act as the first column of the coefficient matrix.
		dynamic m0 = a[num];
		dynamic m1 = a[num + 1];
		dynamic m2 = a[num + 2];
		dynamic m3 = a[num + 3];
		dynamic m4 = a[num + 4];
		dynamic m5 = a[num + 5];
		dynamic m6 = a[num + 6];
		dynamic m7 = a[num + 7];
		dynamic m8 = a[num + 8];
		double result = dkv(m0, m1, m2, m3, m4, m5, m6, m7, m8, px, py, pz, ref x, ref y, ref z, j);
		// The solution replaces the input vector in place.
		i[0u] = x;
		i[1u] = y;
		i[2u] = z;
		return result;
	}

	private static double dkv(double a, double i, double j, double m, double n, double p, double s, double v, double x, double w, double y, double z, ref object A, ref object B, ref object C, uint W)
	{
		return ComputeSimplexVolume(a, i, j, m, n, p, s, v, x, w, y, z, ref A, ref B, ref C, W);
	}
}
