using System;
using devDept.Meshing;

/// <summary>
/// Shape quality of a tetrahedron: 6 * sqrt(6) * V / (S * Lmax), with V the signed volume, S
/// the sum of the face areas and Lmax the longest edge. The regular tetrahedron gives 1, a flat
/// one 0, and an inverted one a negative value.
/// </summary>
internal sealed class Evaluator<T1> where T1 : new()
{
	public Evaluator()
	{
	}

	/// <summary>
	/// Quality of tetrahedron over the node coordinates coords (one column per node). The size
	/// field is isotropic, so it scales every edge of one element alike and leaves its shape, and
	/// thus its quality, unchanged.
	/// </summary>
	public double val<T0>(dense2D<T0> coords, ResizableVector<T0> sizes, TetrahedronElement<T1> tetrahedron) where T0 : new()
	{
		double[][] p = new double[4][];
		for (uint k = 0u; k < 4u; k++)
		{
			uint node = tetrahedron.GetNodeId(k);
			p[k] = new double[3];
			for (uint d = 0u; d < 3u; d++)
			{
				p[k][d] = Convert.ToDouble(coords.getAt(d, node));
			}
		}
		// The sign follows TetrahedronElement.geometric_quality: det(p0 - p3, p1 - p3, p2 - p3).
		double[] a = Difference(p[0], p[3]);
		double[] b = Difference(p[1], p[3]);
		double[] c = Difference(p[2], p[3]);
		double volume = Dot(a, Cross(b, c)) / 6.0;
		// Faces opposite each node, as in TetrahedronElement.GetFacePermutation.
		double area = Area(p[1], p[3], p[2]) + Area(p[2], p[3], p[0]) + Area(p[3], p[1], p[0]) + Area(p[0], p[1], p[2]);
		double longest = 0.0;
		for (int i = 0; i < 4; i++)
		{
			for (int j = i + 1; j < 4; j++)
			{
				double[] e = Difference(p[j], p[i]);
				longest = Math.Max(longest, Math.Sqrt(Dot(e, e)));
			}
		}
		if (area * longest <= 0.0)
		{
			return 0.0;
		}
		return 6.0 * Math.Sqrt(6.0) * volume / (area * longest);
	}

	private static double[] Difference(double[] u, double[] v)
	{
		return new double[] { u[0] - v[0], u[1] - v[1], u[2] - v[2] };
	}

	private static double[] Cross(double[] u, double[] v)
	{
		return new double[] { u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0] };
	}

	private static double Dot(double[] u, double[] v)
	{
		return u[0] * v[0] + u[1] * v[1] + u[2] * v[2];
	}

	private static double Area(double[] u, double[] v, double[] w)
	{
		double[] n = Cross(Difference(v, u), Difference(w, u));
		return 0.5 * Math.Sqrt(Dot(n, n));
	}
}
