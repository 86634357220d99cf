/*
 * Fills n with j sample nodes derived from the vectors a and i. It takes the dimension from
 * ElementSize, uses the sample count to pick a grid half-width, and takes a step length from the
 * last cross-product component scaled by m. Each sample is a step vector scaled per component by
 * integers from Counter.functorMethod, with one component forced to the grid edge. Each sample is
 * passed through push_back_nodes and the result is appended to n.
 */
using System;
using System.Runtime;
using System.Linq;
using devDept.Meshing;

internal partial class DynamicVectorOps<T0,T1>:ElementTable<T0,T1>
where T0:new()
where T1:new(){
protected void ComputeSamples(vector_fixed<T0> a,vector_fixed<T0> i,uint j,double m,dense1D<T1> n){
uint lbw=Convert.ToUInt32(ElementTable<T0,T1>.ElementSize.Dimension);
dynamic lca;
MutableScalar lcc;
double lcd;
dynamic lcf;
uint lci;
uint lcq;
int lcr;
dynamic lcs;
vector_fixed<T0> lcu=new vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
vector_fixed<T0> lcv=new vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM)),lcw=new vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
n.clear();
// n is cleared before this check, so a zero count leaves it empty.
if(j==0){return;}
n.reserve(j,1);
if(lbw==2)
{
lcd=j/4.0;
}
else
{
lcd=System.Math.Sqrt(j/6.0);
}
// The count is rounded, kept at least 1 and doubled: in 2D j=10 gives 2.5, then 3, then lcd=6; in
// 3D j=24 gives sqrt(4)=2, then 2, then lcd=4.
lcd=System.Math.Floor(lcd+0.5);
lcd=2*System.Math.Max(lcd,1);
uint lcx=Convert.ToUInt32(lcd);
lcf=(0.5);
VectorMath.MultiplyScalarVectors(lcf,i,a,lcv);
//step size
VectorMath.CrossVectors<T0>(i,a,lcw);
// Maps m to (m+1)/2, so -1 becomes 0 and 1 becomes 1.
m=0.5*(m+1);
lcf=((double)(dynamic)VectorMath2.LastElement<T0>(lcw))*(0.5*m)/lcd;
lcw.CopyFrom(lcf);
for(lci=0;(lci<j);++lci){
lcu=new vector_fixed<T0>(0, ref lcw);
for(lcq=0;lcq<lbw;++lcq)
{
// The value from Counter.functorMethod(2*lcx+1) is shifted by -lcx, so it covers -lcx..lcx.
lcr=(int)(Counter.functorMethod(2*lcx+1)-lcx);
lcu[lcq]=(T0)((dynamic) lcu[lcq] * lcr);
}
lcq=Counter.functorMethod(lbw);
lca=lcu[lcq];
// The chosen component keeps its sign but its size is set to lcw*lcd, the outer edge of the grid.
if((bool)(lca >= 0e0))
{
lca=lcw[lcq];
lcu[lcq]=(T0)( lca * lcd );
}
else
{
lca=lcw[lcq];
lcu[lcq]=(T0)( -(dynamic)lca*(dynamic) lcd );
}
VectorMath.CopyAllElements<T0>(lcv,lcu);
lcc=new MutableScalar(0e0);
lcs=push_back_nodes(lcu,lcc);
n.push_back(lcs);
}
}
internal bool IsAccepted(uint a)
{
return IsFlagged(a);
}
}
