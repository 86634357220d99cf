/*
 * Checks each listed unenforced edge and boundary constraint against the mesh and keeps only the
 * ones that still cannot be matched. For each kind, it gathers the relevant mesh entities into one
 * shared collection, indexes them with BuildPathSums, and then tests every ID with
 * TryMergeSegments or TryLocate. IDs that fail stay in their list and their entities go into
 * AddedElements, whose counts become the three hard_*_out results.
 */
using System;
using devDept.Meshing;

using uint8_t = System.Byte;
using uint32_t = System.UInt32;
using uint64_t = System.UInt64;
using int32_t = System.Int32;
using int64_t = System.Int64;

internal sealed partial class ConstraintRecoveryMesh<T0, T1> : DynamicVectorOps<T0, T1> where T0 : new() where T1 : new()
{
    /// <summary>
    /// If connectM is empty, the outputs stay zero and both ID lists are left as they are.
    /// </summary>
    public void RecoverConstraints(Tetramesh.data_type<T0, T1> data)
    {
        UniqueVector<T1> collected = new UniqueVector<T1>();
        uint32_t readPos;uint32_t writePos;uint32_t count;
        dense1D<T1> pathStarts = new dense1D<T1>();
        dense1D<T1> pathSums = new dense1D<T1>();
        uint32_t zero;uint32_t index;
        DynamicPredicates<T1> leaf;
        Edge<T1> edge;Edge<T1> boundaryEdge;
        // Each boundary is split into this many edges, and each one is checked on its own.
        uint32_t boundaryCount = Convert.ToUInt32(DynamicPredicates<T1>.VertexCount2.Three);
        Tetramesh.data_type<T0,T1> nodesTarget = data;Tetramesh.data_type<T0,T1> edgesTarget = data;
        data.hard_faces_out=zero=0;
        edgesTarget.hard_edges_out=zero;
        nodesTarget.hard_nodes_out=zero;
        if(data.connectM.empty()){
            return;
        }
        if(!data.unenforced_edge_IDs.empty()){
            DynamicMeshOps.CollectMatchingNodes<T1>(data.connectE,data.unenforced_edge_IDs,collected.begin(),collected,new Edge<T1>());
            // pathStarts and pathSums are rebuilt from collected before any lookup, because the
            // boundary phase fills collected again and then repeats this step.
            BuildPathSums(collected,0,pathStarts,pathSums);
            readPos=writePos=data.unenforced_edge_IDs.begin();
            for(count=0;count<data.unenforced_edge_IDs.GetRowCount();count++){
                dynamic edgeId=data.unenforced_edge_IDs.getAt(readPos);
                edge=new Edge<T1>(data.connectE.data_col(Convert.ToUInt32(edgeId)),data.connectE);
                // A matched edge is skipped, so its ID is not written back and it drops out of the
                // list.
                if(!TryMergeSegments(edge,collected,pathStarts,pathSums)){
                    AddedElements.AddCell(edge);
                    data.unenforced_edge_IDs.insert(writePos,data.unenforced_edge_IDs.getAt(readPos));
                    writePos++;
                }
                readPos++;
            }
            // Truncating to writePos keeps only the IDs that were written back.
            data.unenforced_edge_IDs.resize(writePos-data.unenforced_edge_IDs.begin());
        }
        if(!data.unenforced_boundary_IDs.empty()){
            DynamicMeshOps.CollectMatchingLeaves<T1>(data.connectB,data.unenforced_boundary_IDs,collected.begin(),collected,new DynamicPredicates<T1>());
            BuildPathSums(collected,0,pathStarts,pathSums);
            readPos=writePos=data.unenforced_boundary_IDs.begin();
            for(count=0;count<data.unenforced_boundary_IDs.GetRowCount();count++){
                dynamic boundaryId=data.unenforced_boundary_IDs.getAt(readPos);
                leaf=new DynamicPredicates<T1>(data.connectB.data_col(Convert.ToUInt32(boundaryId)),data.connectB);
                // For a boundary that cannot be located, the boundary is added, along with those
                // of its edges that also fail to merge.
                if(!TryLocate(leaf,collected,pathStarts,pathSums)){
                    AddedElements.add(leaf);
                    for(index=0;index<boundaryCount;index++){
                        boundaryEdge=leaf.ExtractBoundary(index);
                        if(!TryMergeSegments(boundaryEdge,collected,pathStarts,pathSums)){
                            AddedElements.AddCell(boundaryEdge);
                        }
                    }
                    data.unenforced_boundary_IDs.insert(writePos,data.unenforced_boundary_IDs.getAt(readPos));
                    writePos++;
                }
                readPos++;
            }
            data.unenforced_boundary_IDs.resize(writePos-data.unenforced_boundary_IDs.begin());
        }
        // The node count leaves out as many entries as unenforced_node_IDs has rows.
        data.hard_nodes_out=AddedElements.GetSetCount()-data.unenforced_node_IDs.GetRowCount();
        data.hard_edges_out=AddedElements.GetTotalCount();
        data.hard_faces_out=AddedElements.Count();
    }
}
