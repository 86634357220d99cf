/*
 * Assembles a mesh by checking node, triangle, normal and facet arrays, then adding nodes in up to
 * two traversal passes over the facet nodes. AssembleMatrix validates the inputs and groups
 * duplicate facet nodes, then ApplyAssembly collects candidate nodes, reserves space and runs the
 * passes on a copy of the triangles. On success the copy replaces the triangles and the number of
 * added nodes is returned; on failure the node array is shrunk back.
 */
using System;
using System.Collections.Generic;

#pragma warning disable 1591

namespace devDept.Meshing
{
public static partial class GlobalMembers
{
  /// <summary>
  /// If T has no matching Math.Abs overload, the dynamic call throws at run time.
  /// </summary>
  public static T Tabs<T>(T a)
  {
    // The Math.Abs overload is chosen at run time. For uint, byte and ushort it is a wider
    // signed overload, so the result is converted back to T explicitly.
    return (T)Math.Abs((dynamic)a);
  }

  /// <summary>
  /// Returns 0 when there is nothing to remap, a code from -1 to -5 for the first failed check, and
  /// otherwise ApplyAssembly's result.
  /// </summary>
  internal static int AssembleMatrix<T, V>(dense2D<T> nodes, dense2D<V> triangles, dense2D<V> normals, dense1D<V> nmap, dense2D<V> nfacets, dense1D<V> nfmap, bool nodes_over_facets, bool merge_common_nodes, element_type etype)
    where T : new()
    where V : new()
  {
    uint ncols = triangles.cols();
    // Nodes are stored one per column, so this is the node count, used as the upper bound when
    // validating element indices.
    uint rows = nodes.cols();

    // early out if not remapping
    if (triangles.empty() || nfacets.empty())
    {
      return 0;
    }
    if ((!nodes_over_facets) && (!merge_common_nodes))
    {
      return 0;
    }

    if (nodes.rows() != 3)
    {
      return -1;
    }
    if (!MeshArrayHelpers.ValidateElements(triangles, etype, rows))
    {
      return -2;
    }

    // input checking
    if (triangles.cols() != normals.cols())
    {
      return -3;
    }
    if (!MeshArrayHelpers.CheckColumnsValid(normals, ncols))
    {
      return -3;
    }
    if (!MeshArrayHelpers.CheckColumnsValid(triangles, nmap.GetRowCount()))
    {
      return -4;
    }

    // BuildNodeGroups fills this set, which is passed on as object and resolved dynamically in
    // TraverseNodes.
    HashSet<DynamicPredicates<V>> duplicate_facet_facets = new HashSet<DynamicPredicates<V>>(new DynamicPredicates<V>.HashTableComparer(8));
    if (!MeshArrayHelpers.ValidateElements(nfacets, element_type.CM2_FACET3, rows))
    {
      return -5;
    }
    DynamicMeshOps.BuildNodeGroups(nfacets, 0, duplicate_facet_facets, new DynamicPredicates<V>());

    return ApplyAssembly(nodes, triangles, normals, nmap, nfacets, duplicate_facet_facets, nfmap, nodes_over_facets, merge_common_nodes, new TetrahedronElement<V>());
  }

  //--------------------------------------------------------------------------
  //  Core
  //========================================================================== 

  private static int ApplyAssembly<T, V>(dense2D<T> nodes, dense2D<V> triangles, dense2D<V> normals, dense1D<V> nmap, dense2D<V> nfacets, object duplicate_facets, dense1D<V> nfmap, bool nodes_over_facets, bool merge_common_nodes, object xxv)
    where T : new()
    where V : new()
  {
    uint ncols = triangles.cols();
    uint nfcols = nfacets.cols();
    uint before = nodes.cols();
    // before is kept for rollback; reserve grows by the candidate count once per enabled pass,
    // e.g. 100 nodes, 10 candidates, both flags gives 120.
    uint reserve = before;

    // early out if not remapping
    if (0 == ncols || 0 == nfcols)
    {
      return 0;
    }

    // early out if not remapping
    if ((!nodes_over_facets) && (!merge_common_nodes))
    {
      return 0;
    }

    // gather candidate duplicates
    HashSet<V> unique_nodes = new HashSet<V>();
    TraversalContext context = new TraversalContext();
    dense2D<V> work_triangs = new dense2D<V>();

    DynamicMeshOps.FillHashSet(nfacets, unique_nodes, new DynamicPredicates<V>());
    // Nodes listed in nfmap are dropped from the candidates.
    Domain.RemoveMatchingElements(nfmap, unique_nodes);

    if (nodes_over_facets)
    {
      reserve += Convert.ToUInt32(unique_nodes.Count);
    }
    if (merge_common_nodes)
    {
      reserve += Convert.ToUInt32(unique_nodes.Count);
    }
    if (!nodes.reserve(3, reserve, 1))
    {
      return -199;
    }
    // Passes write to work_triangs, so triangles stays unchanged unless every pass succeeds.
    if (!work_triangs.copy(triangles))
    {
      return -199;
    }

    int ret = 0;

    do
    {
      if (nodes_over_facets)
      {
        // The over-facets pass uses direction 1, the merge pass -1; the merge pass runs only if
        // the first returned 0.
        ret = TraverseNodes(nodes, triangles, normals, nmap, nfacets, (dynamic)duplicate_facets, 1, unique_nodes, work_triangs, context, (dynamic)xxv);
      }

      if ((0 == ret) && (merge_common_nodes))
      {
        ret = TraverseNodes(nodes, triangles, normals, nmap, nfacets, (dynamic)duplicate_facets, -1, unique_nodes, work_triangs, context, (dynamic)xxv);
      }

      // Any negative traversal result is reported as -4.
      if (ret < 0)
      {
        ret = -4;
      }

    } while (false);

    if (ret < 0)
    {
      // Cuts nodes back to the original column count, discarding nodes added by the passes.
      nodes.resize(3, before);
      return ret;
    }
    else
    {
      triangles.CopyFrom(work_triangs);
    }

    // The result is the number of node columns appended.
    return (int)(nodes.cols() - before);
  }


}

}
#pragma warning restore 1591
