using System;

namespace devDept.Meshing
{
    /// <summary>
    /// Segment geometry shared by the element classes. Points are read from their first two
    /// coordinates when the last argument of a 2D table is padded, and from three otherwise; every
    /// distance returned here is squared.
    /// </summary>
    internal abstract class ElementBase
    {
        /// <summary>
        /// Squared distance between the vertex columns first and second, over all rows of vertex.
        /// </summary>
        public static double ComputeLengthSquared<T>(dense2D<T> vertex, uint first, uint second) where T : new()
        {
            double sum = 0.0;
            for (uint row = 0u; row < vertex.rows(); row++)
            {
                double d = Convert.ToDouble(vertex.getAt(row, second)) - Convert.ToDouble(vertex.getAt(row, first));
                sum += d * d;
            }
            return sum;
        }

        /// <summary>
        /// Signed area of the parallelogram spanned by p0->p1 and p0->point in the xy plane:
        /// positive when point is to the left of the edge.
        /// </summary>
        public static double ComputeDeterminant<T>(vector_fixed<T> p0, vector_fixed<T> p1, vector_fixed<T> point) where T : new()
        {
            double ux = Coordinate(p1, 0u) - Coordinate(p0, 0u);
            double uy = Coordinate(p1, 1u) - Coordinate(p0, 1u);
            double vx = Coordinate(point, 0u) - Coordinate(p0, 0u);
            double vy = Coordinate(point, 1u) - Coordinate(p0, 1u);
            return ux * vy - uy * vx;
        }

        /// <summary>
        /// Closest points of the lines p0 + s (p1 - p0) and q0 + t (q1 - q0), and their squared
        /// distance. Parallel lines set parallel, take s = 0 and t from the projection of p0.
        /// </summary>
        public static double ComputeIntersection<T>(vector_fixed<T> p0, vector_fixed<T> p1, vector_fixed<T> q0, vector_fixed<T> q1, ref bool parallel, ref double s, ref double t) where T : new()
        {
            uint dim = Math.Min(Math.Min(p0.size(), p1.size()), Math.Min(q0.size(), q1.size()));
            double a = 0.0, b = 0.0, c = 0.0, d = 0.0, e = 0.0;
            for (uint k = 0u; k < dim; k++)
            {
                double u = Coordinate(p1, k) - Coordinate(p0, k);
                double v = Coordinate(q1, k) - Coordinate(q0, k);
                double w = Coordinate(p0, k) - Coordinate(q0, k);
                a += u * u;
                b += u * v;
                c += v * v;
                d += u * w;
                e += v * w;
            }
            double denominator = a * c - b * b;
            parallel = denominator <= 1e-12 * a * c;
            if (parallel)
            {
                s = 0.0;
                t = c > 0.0 ? e / c : 0.0;
            }
            else
            {
                s = (b * e - c * d) / denominator;
                t = (a * e - b * d) / denominator;
            }
            double sum = 0.0;
            for (uint k = 0u; k < dim; k++)
            {
                double pk = Coordinate(p0, k) + s * (Coordinate(p1, k) - Coordinate(p0, k));
                double qk = Coordinate(q0, k) + t * (Coordinate(q1, k) - Coordinate(q0, k));
                sum += (pk - qk) * (pk - qk);
            }
            return sum;
        }

        /// <summary>
        /// Projects point on the segment p0-p1: t is the parameter of the projection, clamped to
        /// [0,1], and the squared distance from point to that projection is returned.
        /// </summary>
        public static double ComputeBarycentric<T>(vector_fixed<T> p0, vector_fixed<T> p1, vector_fixed<T> point, ref double t) where T : new()
        {
            uint dim = Math.Min(Math.Min(p0.size(), p1.size()), point.size());
            double uu = 0.0, uw = 0.0;
            for (uint k = 0u; k < dim; k++)
            {
                double u = Coordinate(p1, k) - Coordinate(p0, k);
                uu += u * u;
                uw += u * (Coordinate(point, k) - Coordinate(p0, k));
            }
            t = uu > 0.0 ? Math.Max(0.0, Math.Min(1.0, uw / uu)) : 0.0;
            double sum = 0.0;
            for (uint k = 0u; k < dim; k++)
            {
                double d = Coordinate(p0, k) + t * (Coordinate(p1, k) - Coordinate(p0, k)) - Coordinate(point, k);
                sum += d * d;
            }
            return sum;
        }

        /// <summary>
        /// Crossing test of the segments p0-p1 and q0-q1. The lines cross when they are not
        /// parallel and come within tolerance of each other; the crossing is within both segments
        /// when s and t lie in [0,1] (ends included only when inclusive). point receives the point
        /// of the first segment at s, and distance the squared distance of the lines.
        /// </summary>
        public static void ComputeCrossing<T>(vector_fixed<T> p0, vector_fixed<T> p1, vector_fixed<T> q0, vector_fixed<T> q1, ref double s, ref double t, vector_fixed<T> point, double tolerance, bool inclusive, ref double distance, ref bool crosses, ref bool within, ref bool parallel) where T : new()
        {
            distance = ComputeIntersection(p0, p1, q0, q1, ref parallel, ref s, ref t);
            crosses = !parallel && distance <= tolerance * tolerance;
            if (inclusive)
            {
                within = s >= 0.0 && s <= 1.0 && t >= 0.0 && t <= 1.0;
            }
            else
            {
                within = s > 0.0 && s < 1.0 && t > 0.0 && t < 1.0;
            }
            uint dim = Math.Min(point.size(), Math.Min(p0.size(), p1.size()));
            for (uint k = 0u; k < dim; k++)
            {
                dynamic value = Coordinate(p0, k) + s * (Coordinate(p1, k) - Coordinate(p0, k));
                point[k] = (T)value;
            }
        }

        private static double Coordinate<T>(vector_fixed<T> p, uint k) where T : new()
        {
            return Convert.ToDouble(p[k]);
        }
    }
}
