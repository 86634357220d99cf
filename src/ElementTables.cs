using System.Collections.Generic;

/// <summary>
/// Triangulation tables of the ring of nodes around an edge, read by the edge-removal search of
/// MeshRefiner. For a ring of n nodes each configuration is one triangulation of the n-gon: n - 2
/// faces and n - 3 inner edges, written as offsets into the ring. A ring of 5 nodes has 5
/// configurations, a ring of 6 has 14.
/// </summary>
internal static class ElementTables
{
    internal enum TableSizes
    {
        // nodes per table face
        ELFE_NBR_NODES = 3,
        // largest ring covered: its 14 configurations fit the 32-bit rejection mask of the search
        MAX_RING_NODES = 6
    }

    private static readonly List<int[]>[] faceTables = new List<int[]>[(int)TableSizes.MAX_RING_NODES + 1];
    private static readonly List<int[]>[] edgeTables = new List<int[]>[(int)TableSizes.MAX_RING_NODES + 1];

    static ElementTables()
    {
        for (int n = 3; n <= (int)TableSizes.MAX_RING_NODES; n++)
        {
            faceTables[n] = new List<int[]>();
            edgeTables[n] = new List<int[]>();
            foreach (List<int> faces in Triangulate(0, n - 1))
            {
                List<int> edges = new List<int>();
                // Every face side that is not a side of the ring is an inner edge. Each one is
                // shared by two faces: it is kept from the face that has it as (first, k) or
                // (k, last), not from the face it closes as (first, last).
                for (int f = 0; f < faces.Count; f += 3)
                {
                    AddInnerEdge(n, faces[f], faces[f + 1], edges);
                    AddInnerEdge(n, faces[f + 1], faces[f + 2], edges);
                }
                faceTables[n].Add(faces.ToArray());
                edgeTables[n].Add(edges.ToArray());
            }
        }
    }

    /// <summary>
    /// All triangulations of the ring chain first..last closed by the side (first, last): the
    /// face (first, k, last) for each k between them, times the triangulations of both sides.
    /// </summary>
    private static List<List<int>> Triangulate(int first, int last)
    {
        List<List<int>> result = new List<List<int>>();
        if (last - first < 2)
        {
            result.Add(new List<int>());
            return result;
        }
        for (int k = first + 1; k < last; k++)
        {
            foreach (List<int> low in Triangulate(first, k))
            {
                foreach (List<int> high in Triangulate(k, last))
                {
                    List<int> faces = new List<int>(3 * (last - first - 1)) { first, k, last };
                    faces.AddRange(low);
                    faces.AddRange(high);
                    result.Add(faces);
                }
            }
        }
        return result;
    }

    private static void AddInnerEdge(int n, int a, int b, List<int> edges)
    {
        // Ring sides join consecutive offsets or close the ring from 0 to n - 1.
        if (b - a > 1 && !(a == 0 && b == n - 1))
        {
            edges.Add(a);
            edges.Add(b);
        }
    }

    /// <summary>
    /// Number of configurations for a ring of a nodes; 0 outside the tables.
    /// </summary>
    public static uint ConfigurationCount(uint a)
    {
        return a < 3u || a > (uint)TableSizes.MAX_RING_NODES ? 0u : (uint)faceTables[a].Count;
    }

    /// <summary>
    /// Faces of one configuration.
    /// </summary>
    public static uint FaceCount(uint a)
    {
        return a < 3u ? 0u : a - 2u;
    }

    /// <summary>
    /// Faces of one configuration that have ELFE_NBR_NODES nodes; all of them here.
    /// </summary>
    public static uint hex(uint a)
    {
        return FaceCount(a);
    }

    /// <summary>
    /// Inner edges of one configuration.
    /// </summary>
    public static uint InnerEdgeCount(uint a)
    {
        return a < 3u ? 0u : a - 3u;
    }

    /// <summary>
    /// Points nodeTable and edgeTable at configuration config of a ring of ringSize nodes, with
    /// both cursors at its first entry. firstCount gets the faces with ELFE_NBR_NODES nodes and
    /// secondCount the others (none). Returns false when the tables have no such configuration.
    /// </summary>
    public static bool SelectConfiguration(uint ringSize, uint config, ref int[] nodeTable, ref int nodeCursor, ref int[] edgeTable, ref int edgeCursor, ref uint firstCount, ref uint secondCount, ref uint edgeCount)
    {
        if (config >= ConfigurationCount(ringSize))
        {
            return false;
        }
        nodeTable = faceTables[ringSize][(int)config];
        edgeTable = edgeTables[ringSize][(int)config];
        nodeCursor = 0;
        edgeCursor = 0;
        firstCount = hex(ringSize);
        secondCount = FaceCount(ringSize) - hex(ringSize);
        edgeCount = InnerEdgeCount(ringSize);
        return true;
    }
}
