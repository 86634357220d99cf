using System;
using devDept.Meshing;

internal static class DynamicBindingSites
{
	/// <summary>
	/// Options of a meshing run that the settings do not carry, and the size transfer that goes
	/// with the convex hull of a node shell.
	/// </summary>
	internal sealed class SiteHolders
	{
		/// <summary>
		/// Extra passes after the front (smoothing with the cavity kept inside the constraints, and
		/// the final cost search); off unless set.
		/// </summary>
		private bool topologyPasses = false;

		public SiteHolders()
		{
		}

		public bool HasTopologyPasses()
		{
			return topologyPasses;
		}

		/// <summary>
		/// Gives every node of nodes that lies inside the tetrahedral mesh (pos, connectM,
		/// neighbors) the size interpolated linearly from the sizes of the corners of its
		/// element. Nodes outside the mesh keep their size. Each search walks from the element
		/// the previous node was found in, or from the node's ancestor element for the first.
		/// </summary>
		public static void InterpolateSizes<T, V>(dense2D<T> pos, dense2D<V> connectM, dense2D<V> neighbors, dense1D<V> ancestors, ResizableVector<T> targets, dense1D<V> nodes) where T : new() where V : new()
		{
			uint elements = connectM.cols();
			uint element = uint.MaxValue;
			double[] lambda = new double[4];
			if (elements == 0u)
			{
				return;
			}
			for (uint k = 0u; k < nodes.GetRowCount(); k++)
			{
				uint node = Convert.ToUInt32(nodes.getAt(k));
				if (element >= elements)
				{
					element = node < ancestors.GetRowCount() ? Convert.ToUInt32(ancestors.getAt(node)) : 0u;
					if (element >= elements)
					{
						element = 0u;
					}
				}
				uint found = Locate(pos, connectM, neighbors, Column(pos, node), element, lambda);
				if (found == uint.MaxValue)
				{
					continue;
				}
				element = found;
				double size = 0.0;
				for (uint c = 0u; c < 4u; c++)
				{
					size += lambda[c] * Convert.ToDouble(targets.getAt(Convert.ToUInt32(connectM.getAt(c, element))));
				}
				targets.set_val(node, size);
			}
		}

		/// <summary>
		/// Walks from element start to the element holding x, crossing at each step the face
		/// opposite the corner of least barycentric coordinate. Returns the element, with lambda
		/// its barycentric coordinates of x clamped to [0, 1], or uint.MaxValue when the walk
		/// leaves the mesh or does not end.
		/// </summary>
		private static uint Locate<T, V>(dense2D<T> pos, dense2D<V> connectM, dense2D<V> neighbors, double[] x, uint start, double[] lambda) where T : new() where V : new()
		{
			uint elements = connectM.cols();
			uint element = start;
			for (uint step = 0u; step <= elements && element < elements; step++)
			{
				double[][] p = new double[4][];
				for (uint c = 0u; c < 4u; c++)
				{
					p[c] = Column(pos, Convert.ToUInt32(connectM.getAt(c, element)));
				}
				double volume = Volume(p[0], p[1], p[2], p[3]);
				if (volume == 0.0)
				{
					return uint.MaxValue;
				}
				uint least = 0u;
				for (uint c = 0u; c < 4u; c++)
				{
					double[] keep = p[c];
					p[c] = x;
					lambda[c] = Volume(p[0], p[1], p[2], p[3]) / volume;
					p[c] = keep;
					if (lambda[c] < lambda[least])
					{
						least = c;
					}
				}
				if (lambda[least] >= -1e-12)
				{
					for (uint c = 0u; c < 4u; c++)
					{
						lambda[c] = Math.Min(1.0, Math.Max(0.0, lambda[c]));
					}
					return element;
				}
				element = Convert.ToUInt32(neighbors.getAt(least, element));
			}
			return uint.MaxValue;
		}

		private static double[] Column<T>(dense2D<T> pos, uint node) where T : new()
		{
			return new double[] { Convert.ToDouble(pos.getAt(0u, node)), Convert.ToDouble(pos.getAt(1u, node)), Convert.ToDouble(pos.getAt(2u, node)) };
		}

		/// <summary>
		/// Six times the signed volume, det(p0 - p3, p1 - p3, p2 - p3).
		/// </summary>
		private static double Volume(double[] p0, double[] p1, double[] p2, double[] p3)
		{
			double[] a = { p0[0] - p3[0], p0[1] - p3[1], p0[2] - p3[2] };
			double[] b = { p1[0] - p3[0], p1[1] - p3[1], p1[2] - p3[2] };
			double[] c = { p2[0] - p3[0], p2[1] - p3[1], p2[2] - p3[2] };
			return a[0] * (b[1] * c[2] - b[2] * c[1]) - a[1] * (b[0] * c[2] - b[2] * c[0]) + a[2] * (b[0] * c[1] - b[1] * c[0]);
		}
	}
}
