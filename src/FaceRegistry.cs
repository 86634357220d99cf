using System;
using devDept.Meshing;

/// <summary>
/// Cavity criterion of the point insertion: the squared distance from the point to the centre
/// of an element's circumsphere, over the squared radius. Below 1 the point is inside the
/// sphere, so the element must leave the mesh for the point to go in. In constrained mode the
/// cavity also stops at every constrained face.
/// </summary>
internal sealed class FaceRegistry<T1> where T1 : new()
{
	private bool constrained;

	public FaceRegistry()
	{
	}

	/// <summary>
	/// Sets the constrained mode.
	/// </summary>
	public void SetConstrained(bool a)
	{
		constrained = a;
	}

	/// <summary>
	/// Criterion of element a of mesh for node i, reached from element j. An element that cannot
	/// join the cavity (flat, or behind a constrained face) gives double.MaxValue.
	/// </summary>
	public double val<T0>(DynamicVectorOps<T0, T1> mesh, uint a, uint i, uint j) where T0 : new()
	{
		uint nodes = mesh.get_nodes(a);
		double[][] p = new double[4][];
		for (uint k = 0u; k < 4u; k++)
		{
			uint node = Convert.ToUInt32(mesh.Connectivity.getAt(nodes + k));
			p[k] = Point(mesh, node);
		}
		if (constrained && IsBehindConstraint(mesh, a, j, nodes))
		{
			return double.MaxValue;
		}
		// The centre c solves 2 (pk - p0) . c = |pk|^2 - |p0|^2 for k = 1, 2, 3.
		double[,] m = new double[3, 3];
		double[] r = new double[3];
		for (int k = 0; k < 3; k++)
		{
			for (int d = 0; d < 3; d++)
			{
				m[k, d] = 2.0 * (p[k + 1][d] - p[0][d]);
			}
			r[k] = Dot(p[k + 1], p[k + 1]) - Dot(p[0], p[0]);
		}
		double det = Determinant(m);
		if (det == 0.0)
		{
			return double.MaxValue;
		}
		double[] c = new double[3];
		for (int d = 0; d < 3; d++)
		{
			double[,] md = (double[,])m.Clone();
			for (int k = 0; k < 3; k++)
			{
				md[k, d] = r[k];
			}
			c[d] = Determinant(md) / det;
		}
		double radius = SquaredDistance(c, p[0]);
		return SquaredDistance(c, Point(mesh, i)) / radius;
	}

	/// <summary>
	/// True when the face element a shares with element j is constrained.
	/// </summary>
	private static bool IsBehindConstraint<T0>(DynamicVectorOps<T0, T1> mesh, uint a, uint j, uint nodes) where T0 : new()
	{
		uint n0 = 0, n1 = 0, n2 = 0;
		for (uint face = 0u; face < 4u; face++)
		{
			if (Convert.ToUInt32(mesh.Buffer.getAt(face, a)) == j)
			{
				TetrahedronElement<T1>.GetFacePermutation(face, ref n0, ref n1, ref n2);
				return mesh.is_constrained(new DynamicPredicates<T1>(Convert.ToUInt32(mesh.Connectivity.getAt(nodes + n0)),
					Convert.ToUInt32(mesh.Connectivity.getAt(nodes + n1)), Convert.ToUInt32(mesh.Connectivity.getAt(nodes + n2))));
			}
		}
		return false;
	}

	private static double[] Point<T0>(DynamicVectorOps<T0, T1> mesh, uint node) where T0 : new()
	{
		return new double[] { Convert.ToDouble(mesh.Grid.getAt(0u, node)), Convert.ToDouble(mesh.Grid.getAt(1u, node)), Convert.ToDouble(mesh.Grid.getAt(2u, node)) };
	}

	private static double Dot(double[] u, double[] v)
	{
		return u[0] * v[0] + u[1] * v[1] + u[2] * v[2];
	}

	private static double SquaredDistance(double[] u, double[] v)
	{
		double[] e = new double[] { u[0] - v[0], u[1] - v[1], u[2] - v[2] };
		return Dot(e, e);
	}

	private static double Determinant(double[,] m)
	{
		return m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
			- m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
			+ m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
	}
}
