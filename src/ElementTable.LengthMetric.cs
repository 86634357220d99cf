/*
 * Builds a compressed node-to-element index from Connectivity, and measures edge lengths over Grid
 * through Weights, binning them into a histogram or gathering length statistics.
 */
using System;
using devDept.Meshing;
internal partial class ElementTable<T0,T1> where T0 : new() where T1 : new(){
public void BuildPathSums(UniqueVector<T1>a,uint i,dense1D<T1>j,dense1D<T1>m){
dense1D<T1> n;uint p,s,v;dynamic x;uint @as;dynamic by;uint @if;uint @in = Connectivity.cols();
v = 0u;dynamic @is = uint.MaxValue;n = new dense1D<T1>();uint ld = Convert.ToUInt32(((object)(ElementSize.Nodes)));
// j gets three extra zeros so counts can sit two slots ahead of each node; the final pop_back(2)
// leaves count+1 row starts.
j.clear();m.clear();dynamic on = 0u;j.resize(a.GetRowCount() + 3u,on);
n = j.sub_vector(2u,j.GetRowCount() - 2u);p = i;dynamic @or;for(;p < @in;p++){if(is_valid_elfe(p,ref v)){for(@as = 0u;@as < ld;@as++){dynamic @add = Connectivity.getAt(v);
// A lookup result of uint.MaxValue means the node is not in a, so it is skipped.
s = a.index(@add);if(s != @is){by = n.getAt(s);by++;n.insert(s,by);}v++;
}}}MeshArrayHelpers.PrefixSumInto<T1>(n.begin(),n.end(),n,n.begin(),n);@or = n.back();m.resize(@or);
// The second pass reads offsets one slot ahead, writes element p into m, then advances that
// offset, filling each node's range in order.
n = j.sub_vector(1u,j.GetRowCount() - 1u);p = i;for(;p < @in;p++){if(is_valid_elfe(p,ref v)){for(@if = 0u;@if < ld;@if++){dynamic @and = Connectivity.getAt(v);s = a.index(@and);if(s != @is){x = n.getAt(s);dynamic col = p;m.insert(x,col);x++;n.insert(s,x);}v++;
}}}j.pop_back(2u);return;}
public double EvaluateLowerBound(Edge<T1>a){return a.ComputeNorm<T0>(Grid);}
public double EvaluateUpperBound(Edge<T1>a){return a.ComputeNormSquared<T0>(Grid);}
public double length_metric(Edge<T1> a,bool i){dynamic j = a.GetNode(0u);dynamic m = a.GetNode(1u);return Weights.compute_length(Grid,j,m,i);}
public double length_metric(uint a,uint i,bool j){return Weights.compute_length((dense2D<T0>)(Grid),a,i,j);}
/// <summary>
/// Each enumerated pair is measured with flag false and added to the cleared histogram.
/// </summary>
public void FillHistogram(histogram<T0,T1>a){PairEnumerator<T0,T1>i = new PairEnumerator<T0,T1>(Connectivity,Buffer,true,new ElementTable<T0,T1>.ColorDataSource(Flags));Edge<T1> j = new Edge<T1>(uint.MaxValue,uint.MaxValue);int m = 0;a.clear_hits();while(i.TryGetNext(ref j,ref m)){double n = length_metric(j,false);a.process(n);}return;}
public void ComputeExtents(dense2D<T1> a,bool i,ref double j,ref double m,ref double n){Weights.ComputeLengthStatsWith<T1>(Grid,a,ref j,ref m,ref n,i);}
}
