/*
 * Checks whether an edge's two endpoints share an entry in their adjacency lists and hands the
 * first shared entry to FindFaceMatch; node i's list runs from offsets[i] to offsets[i+1] in
 * entries. Returns false if an endpoint is out of range of Values, is marked uint.MaxValue there,
 * or is absent from lookup.
 */
using devDept.Meshing;
internal sealed partial class ConstraintRecoveryMesh<T0,T1>:DynamicVectorOps<T0,T1> where T0:new() where T1:new() {
    public bool TryMergeSegments(Edge<T1>edge, UniqueVector<T1>lookup,devDept.Meshing.dense1D<T1>offsets, devDept.Meshing.dense1D<T1>entries){
      uint index, firstBegin,firstEnd,secondBegin,secondEnd;
      dynamic node, value;bool found=false;
      dynamic invalid=uint.MaxValue;
      for(uint t=0;t<2;++t){
        index=System.Convert.ToUInt32(edge.GetNode(t));
        if(index>=Values.GetRowCount()|| Values.getAt(index)==invalid)
          return false;
      }
      node=edge.GetNode(0u);

      index=(uint)lookup.index(node);
      if(index==invalid)
        return false;
      value=offsets.getAt(index);
      // Slice bounds are positions past entries.begin(), with offsets[index+1] as the exclusive
      // end.
      firstBegin=(uint)(entries.begin()+value);
      value=offsets.getAt(index+1);
      firstEnd=(uint)(entries.begin()+value);
      node=edge.GetNode(1u);
      index=(uint)lookup.index(node);
      if(index==invalid)
        return false;
      value=offsets.getAt(index);
      secondBegin=(uint)(entries.begin()+value);
      value=offsets.getAt(index+1);
      secondEnd=(uint)(entries.begin()+value);
      // Advances whichever side holds the smaller value, so each slice must be sorted ascending;
      // slices {2,5,9} and {3,5} meet at 5.
      while(!found&&firstBegin<firstEnd&&secondBegin<secondEnd){
        value=entries.getAt(firstBegin);
        if(value<entries.getAt(secondBegin))
          ++firstBegin;
        else
        if(entries.getAt(secondBegin)<value)
          ++secondBegin;
        else{
          // Only the first common entry is used, because setting found ends the loop.
          TetrahedronElement<T1>.FindFaceMatch(edge,this.get_nodes(value),Connectivity,entries);
          found=true;
        }
      }
    return found;}
  }
