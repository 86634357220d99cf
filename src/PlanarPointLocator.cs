internal sealed class PlanarPointLocator {
    public PlanarPointLocator() {
    }
    /// <summary>
    /// Planar twin of MeshPointLocator.IsPointInTriangle: box layout is min X, Y at 0–1 then max
    /// X, Y at 2–3; bounds are inclusive, so points on an edge count as inside.
    /// </summary>
    public static bool IsPointInside<T>(uint pointIndex, devDept.Meshing.dense2D<T> points, devDept.Meshing.vector_fixed<T> box) where T : new() {
        dynamic minX = box[0];
        dynamic minY = box[1];
        dynamic maxX = box[2];
        dynamic maxY = box[3];
        // Reads two consecutive entries starting at pointIndex, so pointIndex must address the
        // point's X, not the point number.
        return points.getAt(pointIndex) >= minX
            && points.getAt(pointIndex + 1) >= minY
            && points.getAt(pointIndex) <= maxX
            && points.getAt(pointIndex + 1) <= maxY;
    }
}
