using System;
using devDept.Meshing;

    /// <summary>
    /// Classification and weighting helpers evaluated on generic numeric vectors
    /// </summary>
    internal sealed partial class DynamicPredicates<T0> : IMeshContext where T0 : new()
    {
        /// <summary>
        /// Writes the two weights for the given step into output.
        /// </summary>
        static public void WriteVertexCoordinates<T>(UInt32  step, Double dt, vector_fixed<T> output) where T : new()
        {
            dynamic k1 = 0.0;
            dynamic k2 = 1.0 - dt;
            dynamic k3 = dt;

            // Every step other than 0 and 1 writes (1 - dt, dt). At dt = 0.25, step 0 writes (0,
            // 0.75) and step 1 writes (0.25, 0).
            if (step == 0)
            {
                output[0] = k1;
                output[1] = k2;
            }
            else if (step == 1)
            {
                output[0] = k3;
                output[1] = k1;
            }
            else
            {
                output[0] = k2;
                output[1] = k3;
            }
        }

        /// <summary>
        /// Returns the index of the most negative side, or -1 if none lies below -dt.
        /// </summary>
        static public int ClassifyFirstSide<T>(vector_fixed<T> a, Double dt) where T : new()
        {
            var idx = 0;
            dynamic first = a[0];
            var temp = (Double)first;
            dynamic second = a[1];

            if (second < temp)
            {
                idx = 1;
                temp = (Double)(dynamic)a[1];
            }

            // Third side is the distance to the line x + y = 1, scaled by 1/sqrt(2). At (0.6,
            // 0.6), for example, it gives (1 - 1.2) * 0.7071 ≈ -0.141.
            var value = (Double)((1.0 - (first + a[1])) * 0.7071067811865476);

            if (value < temp)
            {
                temp = value;
                idx = 2;
            }

            // Only a value strictly below -dt counts as outside, so points within dt of a side
            // return -1. On ties the lower index wins, because the comparisons are strict.
            if (temp < (0 - dt))
            { return idx; }

            return -1;
        }

        /// <summary>
        /// Returns the index of the most negative scaled side, -1 if none lies below -dt,
        /// or -3 if a scale is not positive.
        /// </summary>
        static public int ClassifyQuadSide<T>(vector_fixed<T> a, Double dt, Double dx, Double dy, Double vx, Double vy) where T : new()
        {
            var idx = 0;

            // All four scales must be positive before any division by dx, dy or vx. A zero or
            // negative scale returns -3 without reading the vector.
            if (dx <= 0 || dy <= 0 || vx <= 0 || vy <= 0)
            { return -3; }

            dynamic first = a[0];
            dynamic second = a[1];

            var temp = (Double)(first * (vy / dx));
            var value = (Double)(second * (vy / dy));

            if (value < temp)
            {
                idx = 1;
                temp = value;
            }

            // The third side is scaled by vy / vx, where the first two use vy / dx and vy / dy.
            value = (Double)((1.0 - (first + a[1])) * (vy / vx));
            if (value < temp)
            {
                idx = 2;
                temp = value;
            }

            if (temp < (0 - dt))
            { return idx; }

            return -1;
        }

        /// <summary>
        /// Local coordinates of point in the triangle whose node ids start at state in mesh,
        /// written into alpha, then the side test of ClassifyFirstSide: -1 when the point is in
        /// the triangle. With inflow_truth_T the tolerance counts against the point, so a point
        /// within dt of a side is outside.
        /// </summary>
        static private int ClassifyCell<T>(dense2D<T> temp, uint state, vector_fixed<T0> mesh, vector_fixed<T> inflow_truth, vector_fixed<T> alpha, Double dt, bool inflow_truth_T) where T : new()
        {
            ComputeSegmentRatio<T>(temp, state, mesh, inflow_truth, ref alpha);
            return ClassifyFirstSide<T>(alpha, inflow_truth_T ? -dt : dt);
        }

        static public bool IsRejected<T>(dense2D<T> temp, uint state, vector_fixed<T0> mesh, vector_fixed<T> inflow_truth, vector_fixed<T> alpha, Double dt, bool inflow_truth_T) where T : new()
            => ClassifyCell<T>(temp, state, mesh, inflow_truth, alpha, dt, inflow_truth_T) == -1;

        /// <summary>
        /// Distance from point to the triangle whose node ids start at state in mesh: zero inside,
        /// else the distance to the nearest side.
        /// </summary>
        static public void ComputeDistanceToAt<T>(dense2D<T> temp, uint state, vector_fixed<T0> mesh, ref Double distance, vector_fixed<T> point) where T : new()
        {
            Double px = (dynamic)point[0], py = (dynamic)point[1];
            Double[] x = new Double[3], y = new Double[3];
            for (uint k = 0; k < 3; k++)
            {
                uint col = temp.data_col((uint)(dynamic)mesh[state + k]);
                x[k] = (dynamic)temp.getAt(col);
                y[k] = (dynamic)temp.getAt(col + 1);
            }

            var inside = true;
            var area = (x[1] - x[0]) * (y[2] - y[0]) - (y[1] - y[0]) * (x[2] - x[0]);
            distance = Double.MaxValue;
            for (var k = 0; k < 3; k++)
            {
                var l = (k + 1) % 3;
                Double ex = x[l] - x[k], ey = y[l] - y[k];
                // The point is inside when it lies on the same side of every edge as the triangle.
                if ((ex * (py - y[k]) - ey * (px - x[k])) * area < 0)
                { inside = false; }
                var length2 = ex * ex + ey * ey;
                var t = length2 > 0 ? Math.Max(0.0, Math.Min(1.0, ((px - x[k]) * ex + (py - y[k]) * ey) / length2)) : 0.0;
                Double dx = x[k] + t * ex - px, dy = y[k] + t * ey - py;
                distance = Math.Min(distance, Math.Sqrt(dx * dx + dy * dy));
            }

            if (inside)
            { distance = 0.0; }
        }

        /// <summary>
        /// Circle through first, second and the node of the triangle (ids from state in mesh) that
        /// lies farthest from the line through them. False when the three points are collinear.
        /// </summary>
        static public bool TryComputeCircumcircleAt<T>(dense2D<T> temp, uint state, vector_fixed<T0> mesh, vector_fixed<T> first, vector_fixed<T> second, ref vector_fixed<T> center, ref Double radius) where T : new()
        {
            Double ax = (dynamic)first[0], ay = (dynamic)first[1];
            Double bx = (dynamic)second[0], by = (dynamic)second[1];
            Double cx = 0.0, cy = 0.0, far = -1.0;
            for (uint k = 0; k < 3; k++)
            {
                uint col = temp.data_col((uint)(dynamic)mesh[state + k]);
                Double x = (dynamic)temp.getAt(col), y = (dynamic)temp.getAt(col + 1);
                var offLine = Math.Abs((bx - ax) * (y - ay) - (by - ay) * (x - ax));
                if (offLine > far)
                { far = offLine; cx = x; cy = y; }
            }

            var d = 2.0 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            if (d == 0.0)
            { return false; }

            Double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            Double ux = (a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d;
            Double uy = (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d;
            center[0] = (dynamic)ux;
            center[1] = (dynamic)uy;
            radius = Math.Sqrt((ax - ux) * (ax - ux) + (ay - uy) * (ay - uy));
            return true;
        }
    }
