/// <summary>
/// Checks whether a point, stored as three consecutive coordinates, lies inside an axis-aligned box
/// by comparing each coordinate against the box's inclusive bounds.
/// </summary>
internal sealed class MeshPointLocator {
    public MeshPointLocator() {
    }
    public static bool IsPointInTriangle<T>(uint pointIndex, devDept.Meshing.dense2D<T> points, devDept.Meshing.vector_fixed<T> box) where T : new() {
        // The box holds minimum x, y, z at 0–2 and maximum at 3–5; dynamic allows relational
        // operators on generic T.
        dynamic minX = box[0];
        dynamic minY = box[1];
        dynamic minZ = box[2];
        dynamic maxX = box[3];
        dynamic maxY = box[4];
        dynamic maxZ = box[5];
        // pointIndex is the offset of x, so y and z follow at +1 and +2.
        return points.getAt(pointIndex) >= minX
            && points.getAt(pointIndex + 1) >= minY
            && points.getAt(pointIndex + 2) >= minZ
            && points.getAt(pointIndex) <= maxX
            && points.getAt(pointIndex + 1) <= maxY
            && points.getAt(pointIndex + 2) <= maxZ;
    }
}
