using System.Collections.Generic;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0,T1> where T0:new() where T1:new()
{
  public void CopyUnmeshedValues(dense1D<T1> a,dense1D<T1> i)
  {
    // Half-open range: iteration stops at end() itself, so an empty collection pushes nothing.
    // Each value is read as dynamic and cast to uint as a vertex index before the mesh lookup.
    for(uint j=a.begin();j!=a.end();j++)
    {dynamic m=a.getAt(j);var n=(uint)m;if(!Mesh.is_in_mesh(n)) i.push_back(m);}
  }
  /// <summary>
  /// Collects what the mesh does not hold yet: the input triangles of a into m, the input edges of
  /// i into n and the single nodes of j into p. Entities marked removed are left out. With k set,
  /// the missing sides of a missing triangle are collected with the edges too, so that they are
  /// recovered before the triangle.
  /// </summary>
  public void CollectMeshElements(dense2D<T1> a,dense2D<T1> i,dense1D<T1> j,bool k,List<DynamicPredicates<T1>> m,List<Edge<T1>> n,dense1D<T1> p)
  {
    HashSet<Edge<T1>> edges=new HashSet<Edge<T1>>(new Edge<T1>.EdgeHashTable(8));
    dense1D<T1> shell=new dense1D<T1>();
    uint element=uint.MaxValue;
    m.Clear();n.Clear();p.clear();
    for(uint b=0;b<a.cols();b++)
    {
      DynamicPredicates<T1> face=new DynamicPredicates<T1>(a.data_col(b),a);
      if(!face.IsClosed()||Mesh.RemovedElements.contains(face)||Mesh.is_in_mesh(face,ref element,shell)) continue;
      m.Add(face);
      if(!k) continue;
      for(uint s=0;s<3;s++)
      {
        Edge<T1> side=new Edge<T1>();
        face.FillBoundary(s,side);
        if(!Mesh.RemovedElements.contains(side)&&!Mesh.HasNodePair(side)&&edges.Add(side)) n.Add(side);
      }
    }
    for(uint e=0;e<i.cols();e++)
    {
      Edge<T1> edge=new Edge<T1>(i.data_col(e),(dense1D<T1>)i);
      if(edge.IsDegenerate()&&!Mesh.RemovedElements.contains(edge)&&!Mesh.HasNodePair(edge)&&edges.Add(edge)) n.Add(edge);
    }
    for(uint q=j.begin();q!=j.end();q++)
    {
      dynamic node=j.getAt(q);
      if(!Mesh.RemovedElements.contains((uint)node)&&!Mesh.is_in_mesh((uint)node)) p.push_back(node);
    }
    LogMeshDimensions(a,i,j,m,n,p);
  }
  /// <summary>
  /// Keeps, in order, the nodes of a that are in the mesh and that the refinement may move or
  /// remove.
  /// </summary>
  public void KeepValidNodes(dense1D<T1> a)
  {
    uint i=a.begin();
    for(uint j=a.begin();j!=a.end();j++)
    {dynamic m=a.getAt(j);var n=(uint)m;if(Mesh.is_in_mesh(n)&&IsSplittable(n)){a.insert(i,m);i++;}}
    a.resize(i-a.begin());
  }
  /// <summary>
  /// Only nodes created since the refinement started, and not hard, may be moved or removed; the
  /// input nodes and the box corners stay.
  /// </summary>
  private bool IsSplittable(uint a)
  {
    return a>=firstNewNode&&!Mesh.is_constrained(a);
  }
  private bool ContainsFrozen(dense1D<T1> a)
  {
    return Mesh.ScanUntilMatch(a.begin(),a.end(),a);
  }
  private bool ShouldYield()
  {
    return Progress.IsInterrupted();
  }
  private bool IsFinished()
  {
    return Progress.HasError();
  }
  private void LogEvent(uint a,string i)
  {
    Progress.WriteLog(a,i);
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
