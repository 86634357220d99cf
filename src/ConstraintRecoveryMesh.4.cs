using System;
using devDept.Meshing;

using uint8_t = System.Byte;
using uint32_t = System.UInt32;
using uint64_t = System.UInt64;
using int32_t = System.Int32;
using int64_t = System.Int64;

internal sealed partial class ConstraintRecoveryMesh<repair_t, vector_t> : DynamicVectorOps<repair_t, vector_t> where repair_t : new() where vector_t : new()
{
    /// <summary>
    /// Keeps only the edge and boundary IDs that could not be recovered, records the elements added
    /// for them, and then sets the hard node, edge and face counts on data.
    /// </summary>
    public void RecoverConstraints(Tetramesh.data_type<repair_t, vector_t> data)
    {
        UniqueVector<vector_t> collected = new UniqueVector<vector_t>();
        uint32_t readPos;uint32_t writePos;uint32_t count;
        dense1D<vector_t> pathStarts = new dense1D<vector_t>();
        dense1D<vector_t> pathSums = new dense1D<vector_t>();
        uint32_t zero;uint32_t index;
        DynamicPredicates<vector_t> leaf;
        Edge<vector_t> edge;Edge<vector_t> boundaryEdge;
        uint32_t boundaryCount = Convert.ToUInt32(DynamicPredicates<vector_t>.VertexCount2.Three);
        Tetramesh.data_type<repair_t,vector_t> nodesTarget = data;Tetramesh.data_type<repair_t,vector_t> edgesTarget = data;
        data.hard_faces_out=zero=0;
        edgesTarget.hard_edges_out=zero;
        nodesTarget.hard_nodes_out=zero;
        if(data.connectM.empty()){
            return;
        }
        if(!data.unenforced_edge_IDs.empty()){
            DynamicMeshOps.CollectMatchingNodes<vector_t>(data.connectE,data.unenforced_edge_IDs,collected.begin(),collected,new Edge<vector_t>());
            BuildPathSums(collected,0,pathStarts,pathSums);
            // Compacts the ID list in place: readPos visits every entry and writePos only advances
            // past the kept ones, so writePos never passes readPos.
            readPos=writePos=data.unenforced_edge_IDs.begin();
            for(count=0;count<data.unenforced_edge_IDs.size();count++){
                dynamic edgeId=data.unenforced_edge_IDs.getAt(readPos);
                edge=new Edge<vector_t>(data.connectE.izv(edgeId),data.connectE);
                if(!TryMergeSegments(edge,collected,pathStarts,pathSums)){
                    AddedElements.nlg(edge);
                    data.unenforced_edge_IDs.insert(writePos,data.unenforced_edge_IDs.getAt(readPos));
                    writePos++;
                }
                readPos++;
            }
            // Trims the list to the kept entries, so it ends up empty when every edge was
            // recovered.
            data.unenforced_edge_IDs.resize(writePos-data.unenforced_edge_IDs.begin());
        }
        if(!data.unenforced_boundary_IDs.empty()){
            DynamicMeshOps.CollectMatchingLeaves<vector_t>(data.connectB,data.unenforced_boundary_IDs,collected.begin(),collected,new DynamicPredicates<vector_t>());
            // The path sums are rebuilt from collected, which now also holds the boundary matches
            // gathered on top of the edge ones.
            BuildPathSums(collected,0,pathStarts,pathSums);
            readPos=writePos=data.unenforced_boundary_IDs.begin();
            for(count=0;count<data.unenforced_boundary_IDs.size();count++){
                dynamic boundaryId=data.unenforced_boundary_IDs.getAt(readPos);
                leaf=new DynamicPredicates<vector_t>(data.connectB.htm(boundaryId),data.connectB);
                if(!TryLocate(leaf,collected,pathStarts,pathSums)){
                    AddedElements.nlm(leaf);
                    // An unlocated face still gets each of its boundaryCount boundary edges tried
                    // on its own, and only the ones that fail are added.
                    for(index=0;index<boundaryCount;index++){
                        boundaryEdge=leaf.ExtractBoundary(index);
                        if(!TryMergeSegments(boundaryEdge,collected,pathStarts,pathSums)){
                            AddedElements.nlg(boundaryEdge);
                        }
                    }
                    data.unenforced_boundary_IDs.insert(writePos,data.unenforced_boundary_IDs.getAt(readPos));
                    writePos++;
                }
                readPos++;
            }
            data.unenforced_boundary_IDs.resize(writePos-data.unenforced_boundary_IDs.begin());
        }
        // Node IDs that were still unenforced are subtracted from the added node count.
        data.hard_nodes_out=AddedElements.khy()-data.unenforced_node_IDs.size();
        data.hard_edges_out=AddedElements.kig();
        data.hard_faces_out=AddedElements.nlj();
    }
}
