/*
 * Locates a point against the triangular faces that surround one mesh node and interpolates a
 * field value between that node and the located face. Initialize loads the node's value and
 * rebuilds the face list from the elements around it. TryLocate then finds a face, interpolates
 * the face's corner values and loads a range running from the node value to that result. TryStep
 * reads points inside that range, so calls must go Initialize, TryLocate, then TryStep. The face
 * list, scale and located flag are shared state and are replaced on each call.
 */
using devDept.Meshing;

internal sealed class CachedLocator<T0, T1> where T0 : new() where T1 : new()
{
    private readonly FreeColumnMatrix<T0> nodes;

    private readonly ResizableVector<T0> values;

    private uint currentNode;

    private double scale;

    /// <summary>
    /// Gates TryStep, so it returns false until a TryLocate succeeds.
    /// </summary>
    private bool located;

    private readonly TetrahedronElement<T1> element;

    /// <summary>
    /// Each face takes four entries: the centre node, then three corner nodes, which TryLocate
    /// reads at offsets 1 to 3.
    /// </summary>
    private dense2D<T1> faces;

    private MutableScalar nodeValue;

    private MutableScalar.RangeInterpolator interpolator;

    public CachedLocator(FreeColumnMatrix<T0> nodes, ResizableVector<T0> values)
    {
        this.nodes = nodes;
        this.values = values;
        currentNode = uint.MaxValue;
        scale = 0.0;
        located = false;
        element = new TetrahedronElement<T1>();
        faces = new dense2D<T1>();
        nodeValue = new MutableScalar();
        interpolator = new MutableScalar.RangeInterpolator();
    }

    /// <summary>
    /// Resets scale and located, so results from the previous node can't be stepped through.
    /// </summary>
    public void Initialize(uint node, dense2D<T1> elements)
    {
        currentNode = node;
        values.get_val(node, nodeValue);
        scale = 0.0;
        located = false;
        BuildFaces(node, elements, faces);
    }

    public bool TryLocate(vector_fixed<T0> point)
    {
        uint face = FindNearestFace(point);
        MutableScalar first = new MutableScalar();
        MutableScalar second = new MutableScalar();
        MutableScalar third = new MutableScalar();
        MutableScalar interpolated = new MutableScalar();
        double u = 0.0;
        double v = 0.0;
        vector_fixed<T0> coordinates = new vector_fixed<T0>(3u);
        scale = 0.0;
        located = false;
        // No face was found, so scale stays 0 and located stays false.
        if (face == uint.MaxValue)
        {
            return false;
        }

        uint column = faces.data_col(face);
        TetrahedronElement<T1>.ComputeFaceGradient<T0>(nodes, column, faces, point, coordinates);
        // The scale is the weight left after the first coordinate. For example, coordinates (0.5,
        // 0.2, 0.1) give a scale of 0.5, u = 0.4 and v = 0.2. If the scale is 0 or less, u and v
        // stay 0.
        scale = 1.0 - (dynamic)coordinates[0u];
        if (scale > 0.0)
        {
            double inverse = 1.0 / scale;
            u = (dynamic)coordinates[1u] * inverse;
            v = (dynamic)coordinates[2u] * inverse;
        }

        // Clamps u and v into [0,1] so the face lookup stays on the face.
        if (u < 0.0)
        {
            u = 0.0;
        }
        else if (u > 1.0)
        {
            u = 1.0;
        }

        if (v < 0.0)
        {
            v = 0.0;
        }
        else if (v > 1.0)
        {
            v = 1.0;
        }

        values.get_val((dynamic)faces.getAt(column + 1u), first);
        values.get_val((dynamic)faces.getAt(column + 2u), second);
        values.get_val((dynamic)faces.getAt(column + 3u), third);
        located = MutableScalar.nrb(u, v, first, second, third, interpolated);
        if (located)
        {
            // The range runs from the centre node's value to the interpolated face value.
            located = interpolator.LoadBounds(nodeValue, interpolated);
        }

        return located;
    }

    public bool TryStep(double fraction, MutableScalar result)
    {
        // For example, with a scale of 0.5, a fraction of 2 gives 1.0 and is allowed, but a
        // fraction of 3 gives 1.5 and is rejected.
        bool success = located && fraction * scale <= 1.0;
        if (success)
        {
            success = interpolator.Interpolate(fraction * scale, result);
        }

        return success;
    }

    private void BuildFaces(uint node, dense2D<T1> elements, dense2D<T1> result)
    {
        vector_fixed<T1> corners = new vector_fixed<T1>(4u);
        dynamic unset = uint.MaxValue;
        corners[3u] = unset;
        result.clear();
        uint count = elements.cols();
        uint stride = elements.ld();
        uint offset = elements.begin();
        for (uint index = 0u; index < count; index++)
        {
            uint localNode = TetrahedronElement<T1>.local_node_ID(node, offset, elements);
            corners[3u] = unset;
            TetrahedronElement<T1>.CopyFaceNodesIfValid(localNode, offset, elements, 0u, ref corners);
            // Corner 3 is still unset, so one triangle is added, with corners 1 and 2 swapped.
            // Otherwise two triangles split the quadrilateral along corners 0 and 2.
            if (corners[3u] == unset)
            {
                result.__push_back(new vector_fixed<T1>((dynamic)node, corners[0u], corners[2u],
                    corners[1u]), 1u);
            }
            else
            {
                result.__push_back(new vector_fixed<T1>((dynamic)node, corners[0u], corners[1u],
                    corners[2u]), 1u);
                result.__push_back(new vector_fixed<T1>((dynamic)node, corners[0u], corners[2u],
                    corners[3u]), 1u);
            }

            offset += stride;
        }
    }

    private uint FindNearestFace(vector_fixed<T0> point)
    {
        // The tolerance is 1E-10. A uint.MaxValue result means no face was found.
        return NearestNodeFinder.FindContainingElement<T0, T1>(nodes, faces, point, 1E-10, element, new DefaultContext<uint>());
    }
}
