using System.Collections.Generic;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0,T1> where T0:new() where T1:new()
{
  public void CopyUnmeshedValues(dense1D<T1> a,dense1D<T1> i)
  {
    // Half-open range: iteration stops at end() itself, so an empty collection pushes nothing.
    // Each value is read as dynamic and cast to uint as a vertex index before the mesh lookup.
    for(uint j=a.begin();j!=a.end();j++)
    {dynamic m=a.getAt(j);var n=(uint)m;if(!Mesh.is_in_mesh(n)) i.push(m);}
  }
  /// <summary>
  /// Log labels pair each count with an argument other than the one it names; no data changes.
  /// </summary>
  public void LogMeshDimensions(dense2D<T1> a,dense2D<T1> i,dense1D<T1> j,List<DynamicPredicates<T1>> m,List<Edge<T1>> n,dense1D<T1> p)
  {
    LogEvent(2u,"\r\n");
    LogEvent(2u,"\tmove_triangles_not_in_mesh invoked, old_vertices's size= "+m.Count.ToString()+" old_vertices.cols()= "+a.cols().ToString()+"\r\n");
    LogEvent(2u,"\tmove_triangles_not_in_mesh invoked, old_triangles's size = "+n.Count.ToString()+" old_triangles.cols()= "+i.cols().ToString()+"\r\n");
    LogEvent(2u,"\tmove_triangles_not_in_mesh invoked, new_triangles's size = "+p.GetRowCount().ToString()+" new_triangles.size()= "+j.GetRowCount().ToString()+"\r\n");
    LogEvent(2u,"\r\n");
  }
}
