/*
 * Places a new corner over a face of given points and returns the quality of the tetrahedron it
 * forms. SolveStep copies the face corners, their values and their search locations from the
 * nodes, points, values and planner into fixed columns. It then calls TryStep with a step that
 * halves after each failure. TryStep builds a candidate point along the face normal, locates it
 * through the planner to read its value, and scores the four columns with the evaluator. On
 * success the new point and its value go to column 0 of result and resultValues.
 */
using System;
using devDept.Meshing;

internal sealed partial class LinearSolver<T0> where T0 : new()
{
    private readonly DynamicPredicates<T0> predicates;
    /// <summary>
    /// Corner order 0,1,2,3 that SolveStep uses to score the final coordinates.
    /// </summary>
    private readonly TetrahedronElement<T0> element;

    public LinearSolver()
    {
        this.predicates = new DynamicPredicates<T0>(0u, 1u, 2u);
        this.element = new TetrahedronElement<T0>(0u, 1u, 2u, 3u);
    }

    public static uint InitialIndex()
    {
        return 1u;
    }

    /// <summary>
    /// Returns 0 when no step succeeds or the improvement is at most 1E-12; otherwise the negated
    /// quality of the coordinates read in the order of element.
    /// </summary>
    public double SolveStep<T>(DynamicPredicates<T0> nodes, FreeColumnMatrix<T> points, ResizableVector<T> values, devDept.Meshing.matrix_fixed<T> result, devDept.Meshing.vector_fixed<MutableScalar> resultValues, PathPlanner<T, T0> planner, Evaluator<T0> evaluator, double tolerance) where T : new()
    {
        uint index;
        devDept.Meshing.matrix_fixed<T> coordinates;
        devDept.Meshing.vector_fixed<T0> locations;
        uint location;
        uint columnCount;
        devDept.Meshing.vector_fixed<MutableScalar> nodeValues;
        devDept.Meshing.vector_fixed<T> point;
        uint lastColumn;
        uint node;
        double stepSize;
        uint attempt;
        double quality;
        bool succeeded;
        // Six tries, with step sizes 1, 0.5, 0.25, 0.125, 0.0625 and 0.03125 of the ideal height.
        uint maxAttempts = 6u;
        attempt = 0u;
        columnCount = Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Vertices);
        coordinates = new devDept.Meshing.matrix_fixed<T>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM), columnCount);
        nodeValues = new devDept.Meshing.vector_fixed<MutableScalar>(columnCount);
        point = new devDept.Meshing.vector_fixed<T>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
        dynamic invalid = uint.MaxValue;
        locations = new devDept.Meshing.vector_fixed<T0>(columnCount);
        // Every search location starts as uint.MaxValue, the same value that marks a node
        // FindIndex does not know.
        locations.initialize(invalid);
        lastColumn = 3u;
        location = uint.MaxValue;
        stepSize = 1;
        double improvement = 0;
        quality = 0;
        uint count;
        dynamic lastLocation;
        // Fills one column of coordinates, nodeValues and locations per reference dimension.
        for (count = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM), index = 0u; index < count; index++)
        {
            node = nodes.GetNode(index);
            VectorMath.CopySegmentToVector<T, T>(points.seg(node), point);
            VectorMath.CopyVector3<T>(0u, point, coordinates.data_col(index), coordinates);
            values.get_val(node, nodeValues[index]);
            location = planner.FindIndex(node);
            dynamic currentLocation;
            // An unknown node is searched for from the first corner's location; for the first
            // corner that is still the uint.MaxValue marker.
            if (location == uint.MaxValue)
            {
                dynamic first = locations[0u];
                location = first;
                planner.TryLocate(point, ref location);
            }
            currentLocation = location;
            locations[index] = currentLocation;
        }

        // The last corner's location seeds the search for the moving corner, since TryStep starts
        // TryFind from locations[3].
        lastLocation = location;
        locations[lastColumn] = lastLocation;
        uint next;
        do
        {
            // TryStep writes column 3 only on success, so a failed try leaves the face columns
            // intact for the next, smaller step.
            succeeded = this.TryStep<T>(coordinates, nodeValues, locations, planner, stepSize, evaluator, tolerance, ref improvement);
            stepSize = stepSize * 0.5;
            if (succeeded)
            {
                break;
            }

            next = attempt + 1u;
            attempt = next;
        } while (next < maxAttempts);

        // A success whose improvement is at or below 1E-12 is handled like a failure and returns
        // 0.
        if (succeeded && improvement > 1E-12)
        {
            VectorMath.CopyVector3<T>(coordinates.data_col(lastColumn), coordinates, result.data_col(0u), result);
            resultValues[0u] = nodeValues[lastColumn];
            // TryStep scored the element with its first two corners swapped; this reads it in
            // element's 0,1,2,3 order and negates the result.
            quality = -(this.element.ComputeMatrixQuality<T>(coordinates));
        }

        return quality;
    }

    /// <summary>
    /// Puts the moving corner (column 3) at stepSize times the ideal height from the centre of the
    /// face in columns 0 to 2, on the side its normal points to. The ideal height is that of the
    /// regular tetrahedron whose edge is the mean size of the three corners, or their mean edge
    /// length when they carry no size. The corner is located from locations[3] to read its size.
    /// Succeeds when it is located and the new element, read with that side as its inside, has a
    /// quality above tolerance; improvement gets that quality.
    /// </summary>
    private bool TryStep<T>(devDept.Meshing.matrix_fixed<T> coordinates, devDept.Meshing.vector_fixed<MutableScalar> nodeValues, devDept.Meshing.vector_fixed<T0> locations, PathPlanner<T, T0> planner, double stepSize, Evaluator<T0> evaluator, double tolerance, ref double improvement) where T : new()
    {
        double[][] corner = new double[3][];
        double size = 0.0;
        for (uint index = 0u; index < 3u; index++)
        {
            corner[index] = new double[3];
            for (uint axis = 0u; axis < 3u; axis++)
            {
                corner[index][axis] = Convert.ToDouble((object)coordinates[coordinates.data_col(index) + axis]);
            }

            // Mean of the three corner values; if it is not positive, the mean edge length below
            // is used instead.
            size += (double)nodeValues[index] / 3.0;
        }

        double[] u = new double[3], v = new double[3], normal = new double[3];
        for (uint axis = 0u; axis < 3u; axis++)
        {
            u[axis] = corner[1][axis] - corner[0][axis];
            v[axis] = corner[2][axis] - corner[0][axis];
        }

        // Cross product of u and v, left unnormalised, which is why the height is divided by norm.
        normal[0] = u[1] * v[2] - u[2] * v[1];
        normal[1] = u[2] * v[0] - u[0] * v[2];
        normal[2] = u[0] * v[1] - u[1] * v[0];
        double norm = Math.Sqrt(normal[0] * normal[0] + normal[1] * normal[1] + normal[2] * normal[2]);
        // Collinear or coincident corners give no normal, so the step fails without touching
        // coordinates.
        if (norm <= 0.0)
        {
            return false;
        }

        // The negated test also sends a NaN size to the edge-length fallback.
        if (!(size > 0.0))
        {
            size = 0.0;
            for (uint index = 0u; index < 3u; index++)
            {
                double dx = 0.0;
                for (uint axis = 0u; axis < 3u; axis++)
                {
                    // Edges 0-1, 1-2 and 2-0; corners (0,0,0), (1,0,0), (0,1,0) give 1, 1.414 and
                    // 1, so size is about 1.138.
                    double d = corner[(index + 1u) % 3u][axis] - corner[index][axis];
                    dx += d * d;
                }

                size += Math.Sqrt(dx) / 3.0;
            }
        }

        // Height of the regular tetrahedron of edge size: size * sqrt(2/3).
        double height = stepSize * size * 0.816496580927726 / norm;
        devDept.Meshing.vector_fixed<T> point = new devDept.Meshing.vector_fixed<T>(3u);
        for (uint axis = 0u; axis < 3u; axis++)
        {
            // Face centroid plus height along normal; in the example, with normal (0,0,1), norm 1
            // and stepSize 1, the point is (0.333, 0.333, 0.929).
            point[axis] = (dynamic)((corner[0][axis] + corner[1][axis] + corner[2][axis]) / 3.0 + height * normal[axis]);
        }

        dynamic start = locations[3u];
        uint location = start;
        MutableScalar value = new MutableScalar();
        // On success TryFind updates location and fills value, which becomes the moving corner's
        // size.
        if (!planner.TryFind(point, ref location, value))
        {
            return false;
        }

        // Coordinates, location and value are stored only after the point is located.
        VectorMath.CopyVector3<T>(0u, point, coordinates.data_col(3u), coordinates);
        dynamic found = location;
        locations[3u] = found;
        nodeValues[3u] = value;
        devDept.Meshing.dense2D<T> corners = new devDept.Meshing.dense2D<T>();
        ResizableVector<T> sizes = new ResizableVector<T>();
        for (uint index = 0u; index < 4u; index++)
        {
            // Packs all four columns and their values, in column order, for the evaluator.
            MatrixAlgorithms.push_back(new devDept.Meshing.vector_fixed<T>(coordinates.data_col(index), coordinates, 3u), corners);
            sizes.push_back((double)nodeValues[index]);
        }

        // The normal side is the inside of the element with the first two corners swapped.
        improvement = evaluator.val<T>(corners, sizes, new TetrahedronElement<T0>(1u, 0u, 2u, 3u));
        // improvement keeps the quality even when it does not pass tolerance.
        return improvement > tolerance;
    }
}
