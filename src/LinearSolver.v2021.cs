using System;
using devDept.Meshing;

internal sealed partial class LinearSolver<T0> where T0 : new()
{
    private readonly DynamicPredicates<T0> predicates;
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
    /// Moves the last corner of the element by retrying TryStep with a halving step size, up to six
    /// attempts. Returns the negated element quality on a real gain, otherwise zero.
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
        uint maxAttempts = 6u;
        attempt = 0u;
        columnCount = Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Vertices);
        coordinates = new devDept.Meshing.matrix_fixed<T>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM), columnCount);
        nodeValues = new devDept.Meshing.vector_fixed<MutableScalar>(columnCount);
        point = new devDept.Meshing.vector_fixed<T>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
        // Every location starts as uint.MaxValue, the marker FindIndex returns for an unknown
        // node.
        dynamic invalid = uint.MaxValue;
        locations = new devDept.Meshing.vector_fixed<T0>(columnCount);
        locations.initialize(invalid);
        lastColumn = 3u;
        location = uint.MaxValue;
        stepSize = 1;
        double improvement = 0;
        quality = 0;
        uint count;
        dynamic lastLocation;
        // Only the first Dimension corners (three) are gathered here; column 3 is the moving
        // corner.
        for (count = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM), index = 0u; index < count; index++)
        {
            node = nodes.GetNode(index);
            VectorMath.CopySegmentToVector<T, T>(points.seg(node), point);
            VectorMath.CopyVector3<T>(0u, point, coordinates.data_col(index), coordinates);
            values.get_val(node, nodeValues[index]);
            location = planner.FindIndex(node);
            dynamic currentLocation;
            // An unknown node starts its search from the location held in column 0.
            if (location == uint.MaxValue)
            {
                dynamic first = locations[0u];
                location = first;
                planner.TryLocate(point, ref location);
            }
            currentLocation = location;
            locations[index] = currentLocation;
        }

        // The moving corner starts from the last corner's location.
        lastLocation = location;
        locations[lastColumn] = lastLocation;
        uint next;
        do
        {
            succeeded = this.TryStep<T>(coordinates, nodeValues, locations, planner, stepSize, evaluator, tolerance, ref improvement);
            // Halved before the success check, so step sizes run 1, 0.5, 0.25, down to 1/32 on the
            // sixth attempt.
            stepSize = stepSize * 0.5;
            if (succeeded)
            {
                break;
            }

            next = attempt + 1u;
            attempt = next;
        } while (next < maxAttempts);

        // A success whose gain is at most 1E-12 leaves result untouched and returns zero.
        if (succeeded && improvement > 1E-12)
        {
            VectorMath.CopyVector3<T>(coordinates.data_col(lastColumn), coordinates, result.data_col(0u), result);
            resultValues[0u] = nodeValues[lastColumn];
            quality = -(this.element.ComputeMatrixQuality<T>(coordinates));
        }

        return quality;
    }
}
