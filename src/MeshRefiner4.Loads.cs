using System.Reflection;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// Assigns to every node the index of the first triangle, segment or point referencing it.
    /// Triangles are numbered first, then segments, then single points.
    /// </summary>
    /// <param name="triangleList">triangle connectivity matrix sized 3 x ntriangle</param>
    /// <param name="segmentList">segments matrix sized 2 x nsegm</param>
    /// <param name="nodeList">list of single nodes</param>
    /// <param name="nodeOwner">resulting node to element map</param>
    /// <returns>0 on success, -199 if the node map could not be prepared</returns>
    public int AssembleLoads(dense2D<T1> triangleList, dense2D<T1> segmentList, dense1D<T1> nodeList, dense1D<T1> nodeOwner)
    {
        // Triangles take the global indices 0 to triangleCount - 1, so segments and points are
        // offset by this count to keep every element index distinct.
        uint triangleCount = triangleList.cols();
        uint segmentCount = segmentList.cols();
        uint nodeCount = nodeList.GetRowCount();
        // uint.MaxValue marks a node with no owner yet; a real element index must never reach it,
        // or that node would be treated as still free and overwritten.
        object unassigned = uint.MaxValue;

        // The map is cleared first so owners left over from an earlier call cannot block the
        // first-owner rule.
        nodeOwner.clear();
        if (!CallByName(nodeOwner, BinderNames.itd(-100404399), Criterion.cols(), unassigned))
        {
            // The loops are skipped entirely here, so the caller gets no partial map alongside
            // this code.
            return -199;
        }

        /// triangles
        uint offset = triangleList.begin();
        // Columns are ld() entries apart, not 3, so the matrix may be padded; a triangle at column
        // t starts at begin() + t * ld().
        for (uint tri = 0u; tri < triangleCount; tri++, offset += triangleList.ld())
        {
            for (uint corner = 0u; corner < 3u; corner++)
            {
                dynamic node = triangleList.getAt(offset + corner);
                // Only the first writer keeps a node, so a node shared by a triangle and a segment
                // always belongs to the triangle.
                if (nodeOwner[node] == uint.MaxValue)
                {
                    CallByName(nodeOwner, BinderNames.itd(-100404386), (object)node, tri);
                }
            }
        }

        /// segments
        offset = segmentList.begin();
        for (uint seg = 0u; seg < segmentCount; seg++, offset += segmentList.ld())
        {
            for (uint end = 0u; end < 2u; end++)
            {
                dynamic node = segmentList.getAt(offset + end);
                if (nodeOwner[node] == uint.MaxValue)
                {
                    // With 10 triangles, segment 2 gets index 12.
                    CallByName(nodeOwner, BinderNames.itd(-100404405), (object)node, triangleCount + seg);
                }
            }
        }

        /// single points
        uint position = nodeList.begin();
        for (uint pt = 0u; pt < nodeCount; pt++, position++)
        {
            object node = nodeList.getAt(position);
            if (CallByName(nodeOwner, BinderNames.itd(-100404304), node) == uint.MaxValue)
            {
                CallByName(nodeOwner, BinderNames.itd(-100404291), node, triangleCount + segmentCount + pt);
            }
        }
        return 0;
    }

    /// <summary>
    /// Invokes an instance method of the target by its name
    /// </summary>
    /// <param name="target">object holding the method</param>
    /// <param name="name">method name</param>
    /// <param name="args">method arguments</param>
    /// <returns>the method result</returns>
    private static dynamic CallByName(object target, string name, params object[] args)
    {
        return target.GetType().InvokeMember(name, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, target, args);
    }
}
