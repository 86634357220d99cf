/*
 * Builds a starting mesh for an axis-aligned box: eight corner nodes and five tetrahedra that fill
 * it, then returns whatever FindMinimumCost(false) yields. InitializeBoundingBox moves one
 * 3-component point from minCorner through every corner, registering each corner with
 * push_back_nodes and recording its index in Residuals. It then creates a central tetrahedron on
 * four alternate corners and four corner tetrahedra around it, and writes each tetrahedron's face
 * neighbours through Buffer.__construct. Finally, Values gets an entry for every corner naming a
 * tetrahedron that contains it. Most element work runs through runtime-bound call sites, created
 * lazily and kept in the static ElementCallSites fields. The steps must run in this order, because
 * each one uses indices returned by the one before.
 */
using System;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

internal partial class DynamicVectorOps<T0, T1> : ElementTable<T0, T1> where T0 : new() where T1 : new()
{
	/// <summary>
	/// Only components 0 to 2 of minCorner and maxCorner are read. No check is made that each
	/// coordinate of minCorner is below maxCorner, so reversed or equal coordinates still produce
	/// the same node and tetrahedron layout, just mirrored or flattened.
	/// </summary>
	protected double InitializeBoundingBox(vector_fixed<T0> minCorner, vector_fixed<T0> maxCorner)
	{
		// tetra holds four T1 values and is reused throughout. It first serves as the vertex list
		// for each new tetrahedron, then as the neighbour list passed to Buffer.__construct. All
		// four slots are rewritten before each use, so nothing carries over from the previous
		// call.
		vector_fixed<T1> tetra;
		// point holds the coordinates of the corner currently being built. Each step changes one
		// or two components in place instead of building a fresh vector.
		vector_fixed<T0> point = new vector_fixed<T0>(3u);
		tetra = new vector_fixed<T1>(4u);
		// Clearing Residuals first means that, after the eight calls below, it holds only this
		// box's corner indices, in the order the corners are built.
		Residuals.clear();
		// point is a separate vector, so the per-coordinate writes below never touch minCorner.
		// The first corner is minCorner itself.
		VectorMath.CopyVectorToVector<T0, T0>(minCorner, point);
		// The same weight object, with value 0.0, is passed to all eight push_back_nodes calls.
		MutableScalar weight = new MutableScalar(0.0);
		// In the corner and boxed names, each digit gives the source of the x, y and z
		// coordinates: 1 means maxCorner and 0 means minCorner. For example, corner110 is (max x,
		// max y, min z). The boxed copies exist because the dynamic call sites take object
		// arguments.
		object boxed100;
		object boxed010;
		object boxed001;
		object boxed111;
		object boxedCentral;
		uint corner100;
		uint corner110;
		uint corner010;
		uint corner001;
		uint corner101;
		uint corner111;
		uint corner011;
		object boxed110;
		object boxed101;
		object boxed011;
		object boxedTet011;
		object boxedTet000;
		// Registers the first node at (min x, min y, min z) and keeps the uint index
		// push_back_nodes returns; all later tetrahedron vertex lists refer to nodes by these
		// indices.
		uint corner000 = push_back_nodes(point, weight);
		uint centralTet;
		uint tet000;
		uint tet101;
		uint tet110;
		uint tet011;
		// Boxed once here and reused later: in Residuals, as a vertex of the tetrahedron at this
		// corner, and as the Values key's partner.
		object boxed000 = corner000;
		// Each call site is created on first use and stored in a static field of the nested class.
		// Static fields are separate for every T0/T1 pair, so each closed generic type binds its
		// own sites once and reuses them on later calls.
		if (ElementCallSites.ElementSet01 == null)
		{
			// Binds an instance call on a dense1D<T1> with one argument, using the member name
			// returned by BinderNames.Resolve. The first argument keeps its compile-time type, the
			// second is bound by its runtime type (a boxed uint), and any result is discarded.
			ElementCallSites.ElementSet01 = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403437), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Passes the new corner index to Residuals. The same pattern repeats for each of the eight
		// corners, each through its own call site.
		ElementCallSites.ElementSet01.Target(ElementCallSites.ElementSet01, Residuals, boxed000);
		// The point walks the corners by changing as few coordinates as possible. With min (0,0,0)
		// and max (2,3,4) the visits are (0,0,0), (2,0,0), (2,3,0), (0,3,0), (0,0,4), (2,0,4),
		// (2,3,4), (0,3,4), which match corner000, 100, 110, 010, 001, 101, 111, 011.
		point[0u] = maxCorner[0u];
		corner100 = push_back_nodes(point, weight);
		boxed100 = corner100;
		if (ElementCallSites.ElementSet02 == null)
		{
			ElementCallSites.ElementSet02 = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403432), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		ElementCallSites.ElementSet02.Target(ElementCallSites.ElementSet02, Residuals, boxed100);
		point[1u] = maxCorner[1u];
		corner110 = push_back_nodes(point, weight);
		boxed110 = corner110;
		if (ElementCallSites.ElementSet03 == null)
		{
			ElementCallSites.ElementSet03 = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403451), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		ElementCallSites.ElementSet03.Target(ElementCallSites.ElementSet03, Residuals, boxed110);
		point[0u] = minCorner[0u];
		corner010 = push_back_nodes(point, weight);
		boxed010 = corner010;
		if (ElementCallSites.ElementSet04 == null)
		{
			ElementCallSites.ElementSet04 = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403342), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		ElementCallSites.ElementSet04.Target(ElementCallSites.ElementSet04, Residuals, boxed010);
		// Going from (min x, max y, min z) to (min x, min y, max z) needs two coordinates changed
		// before the node is pushed. Otherwise corner001 would get y from maxCorner.
		point[1u] = minCorner[1u];
		point[2u] = maxCorner[2u];
		corner001 = push_back_nodes(point, weight);
		boxed001 = corner001;
		if (ElementCallSites.ElementSet05 == null)
		{
			ElementCallSites.ElementSet05 = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403329), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		ElementCallSites.ElementSet05.Target(ElementCallSites.ElementSet05, Residuals, boxed001);
		// Starting from corner001's coordinates, only x changes, giving (max x, min y, max z) for
		// corner101.
		point[0u] = maxCorner[0u];
		corner101 = push_back_nodes(point, weight);
		boxed101 = corner101;
		if (ElementCallSites.ElementSet06 == null)
		{
			ElementCallSites.ElementSet06 = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403356), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		ElementCallSites.ElementSet06.Target(ElementCallSites.ElementSet06, Residuals, boxed101);
		// Only y changes, giving the top corner (max x, max y, max z).
		point[1u] = maxCorner[1u];
		corner111 = push_back_nodes(point, weight);
		boxed111 = corner111;
		if (ElementCallSites.ElementSet07 == null)
		{
			ElementCallSites.ElementSet07 = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403375), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		ElementCallSites.ElementSet07.Target(ElementCallSites.ElementSet07, Residuals, boxed111);
		// Only x returns to minCorner, giving (min x, max y, max z) for corner011, the last of the
		// eight corners.
		point[0u] = minCorner[0u];
		corner011 = push_back_nodes(point, weight);
		boxed011 = corner011;
		if (ElementCallSites.ElementSet08 == null)
		{
			ElementCallSites.ElementSet08 = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403362), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		ElementCallSites.ElementSet08.Target(ElementCallSites.ElementSet08, Residuals, boxed011);
		// Re-boxing stores the same uint values again. Every vertex list below reads from these
		// boxed copies.
		boxed100 = corner100;
		boxed110 = corner110;
		boxed010 = corner010;
		boxed001 = corner001;
		boxed101 = corner101;
		boxed111 = corner111;
		boxed011 = corner011;

		// Binder.Convert with no flags asks for an implicit conversion of the boxed uint to T1. If
		// T1 has none, the call throws a RuntimeBinderException at run time.
		if (ElementCallSites.ToElement01 == null)
		{
			ElementCallSites.ToElement01 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		// The central tetrahedron uses corners 100, 001, 010 and 111. Every pair of these differs
		// in exactly two coordinates, so each of its six edges is a diagonal of a box face.
		tetra[0u] = ElementCallSites.ToElement01.Target(ElementCallSites.ToElement01, boxed100);
		if (ElementCallSites.ToElement02 == null)
		{
			ElementCallSites.ToElement02 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[1u] = ElementCallSites.ToElement02.Target(ElementCallSites.ToElement02, boxed001);
		if (ElementCallSites.ToElement03 == null)
		{
			ElementCallSites.ToElement03 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[2u] = ElementCallSites.ToElement03.Target(ElementCallSites.ToElement03, boxed010);
		if (ElementCallSites.ToElement04 == null)
		{
			ElementCallSites.ToElement04 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[3u] = ElementCallSites.ToElement04.Target(ElementCallSites.ToElement04, boxed111);
		// This converts the object result of the next call to uint, which becomes the index of the
		// central tetrahedron.
		if (ElementCallSites.ToUnsigned01 == null)
		{
			ElementCallSites.ToUnsigned01 = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicVectorOps<T0, T1>)));
		}
		// Binds a call on this instance with three arguments: the constant 0, the tetra vertex
		// list, and DefaultColor(). The name again comes from BinderNames.Resolve. The Constant
		// flag lets the binder treat the 0 as a literal when choosing an overload.
		if (ElementCallSites.VectorIndexOp01 == null)
		{
			ElementCallSites.VectorIndexOp01 = CallSite<Func<CallSite, DynamicVectorOps<T0, T1>, int, vector_fixed<T1>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Resolve(-100403381), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Creates the central tetrahedron from the four vertices just written and keeps its index.
		centralTet = ElementCallSites.ToUnsigned01.Target(ElementCallSites.ToUnsigned01, ElementCallSites.VectorIndexOp01.Target(ElementCallSites.VectorIndexOp01, this, 0, tetra, ElementTable<T0, T1>.DefaultColor()));

		if (ElementCallSites.ToElement05 == null)
		{
			ElementCallSites.ToElement05 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		// The first corner tetrahedron is corner 000 plus its three box neighbours 100, 010 and
		// 001. Those three also form the face of the central tetrahedron opposite 111. Vertex slot
		// 3 holds the corner that is not in the central tetrahedron, and the other three follow
		// the same pattern.
		tetra[0u] = ElementCallSites.ToElement05.Target(ElementCallSites.ToElement05, boxed100);
		if (ElementCallSites.ToElement06 == null)
		{
			ElementCallSites.ToElement06 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[1u] = ElementCallSites.ToElement06.Target(ElementCallSites.ToElement06, boxed010);
		if (ElementCallSites.ToElement07 == null)
		{
			ElementCallSites.ToElement07 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[2u] = ElementCallSites.ToElement07.Target(ElementCallSites.ToElement07, boxed001);
		if (ElementCallSites.ToElement08 == null)
		{
			ElementCallSites.ToElement08 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[3u] = ElementCallSites.ToElement08.Target(ElementCallSites.ToElement08, boxed000);
		if (ElementCallSites.ToUnsigned02 == null)
		{
			ElementCallSites.ToUnsigned02 = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicVectorOps<T0, T1>)));
		}
		if (ElementCallSites.VectorIndexOp02 == null)
		{
			ElementCallSites.VectorIndexOp02 = CallSite<Func<CallSite, DynamicVectorOps<T0, T1>, int, vector_fixed<T1>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Resolve(-100403280), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Gives the tetrahedron at corner 000 its index.
		tet000 = ElementCallSites.ToUnsigned02.Target(ElementCallSites.ToUnsigned02, ElementCallSites.VectorIndexOp02.Target(ElementCallSites.VectorIndexOp02, this, 0, tetra, ElementTable<T0, T1>.DefaultColor()));

		if (ElementCallSites.ToElement09 == null)
		{
			ElementCallSites.ToElement09 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		// The corner tetrahedron at 101 joins central vertices 100, 001 and 111 with corner 101 in
		// slot 3.
		tetra[0u] = ElementCallSites.ToElement09.Target(ElementCallSites.ToElement09, boxed100);
		if (ElementCallSites.ToElement10 == null)
		{
			ElementCallSites.ToElement10 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[1u] = ElementCallSites.ToElement10.Target(ElementCallSites.ToElement10, boxed001);
		if (ElementCallSites.ToElement11 == null)
		{
			ElementCallSites.ToElement11 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[2u] = ElementCallSites.ToElement11.Target(ElementCallSites.ToElement11, boxed111);
		if (ElementCallSites.ToElement12 == null)
		{
			ElementCallSites.ToElement12 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[3u] = ElementCallSites.ToElement12.Target(ElementCallSites.ToElement12, boxed101);
		if (ElementCallSites.ToUnsigned03 == null)
		{
			ElementCallSites.ToUnsigned03 = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicVectorOps<T0, T1>)));
		}
		if (ElementCallSites.VectorIndexOp03 == null)
		{
			ElementCallSites.VectorIndexOp03 = CallSite<Func<CallSite, DynamicVectorOps<T0, T1>, int, vector_fixed<T1>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Resolve(-100403267), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Gives the tetrahedron at corner 101 its index.
		tet101 = ElementCallSites.ToUnsigned03.Target(ElementCallSites.ToUnsigned03, ElementCallSites.VectorIndexOp03.Target(ElementCallSites.VectorIndexOp03, this, 0, tetra, ElementTable<T0, T1>.DefaultColor()));

		if (ElementCallSites.ToElement13 == null)
		{
			ElementCallSites.ToElement13 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		// The corner tetrahedron at 110 joins central vertices 100, 111 and 010 with corner 110 in
		// slot 3.
		tetra[0u] = ElementCallSites.ToElement13.Target(ElementCallSites.ToElement13, boxed100);
		if (ElementCallSites.ToElement14 == null)
		{
			ElementCallSites.ToElement14 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[1u] = ElementCallSites.ToElement14.Target(ElementCallSites.ToElement14, boxed111);
		if (ElementCallSites.ToElement15 == null)
		{
			ElementCallSites.ToElement15 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[2u] = ElementCallSites.ToElement15.Target(ElementCallSites.ToElement15, boxed010);
		if (ElementCallSites.ToElement16 == null)
		{
			ElementCallSites.ToElement16 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[3u] = ElementCallSites.ToElement16.Target(ElementCallSites.ToElement16, boxed110);
		if (ElementCallSites.ToUnsigned04 == null)
		{
			ElementCallSites.ToUnsigned04 = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicVectorOps<T0, T1>)));
		}
		if (ElementCallSites.VectorIndexOp04 == null)
		{
			ElementCallSites.VectorIndexOp04 = CallSite<Func<CallSite, DynamicVectorOps<T0, T1>, int, vector_fixed<T1>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Resolve(-100403286), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Gives the tetrahedron at corner 110 its index.
		tet110 = ElementCallSites.ToUnsigned04.Target(ElementCallSites.ToUnsigned04, ElementCallSites.VectorIndexOp04.Target(ElementCallSites.VectorIndexOp04, this, 0, tetra, ElementTable<T0, T1>.DefaultColor()));

		if (ElementCallSites.ToElement17 == null)
		{
			ElementCallSites.ToElement17 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		// The corner tetrahedron at 011 joins central vertices 001, 010 and 111 with corner 011 in
		// slot 3. Together with the central one, these five tetrahedra cover all eight corners.
		tetra[0u] = ElementCallSites.ToElement17.Target(ElementCallSites.ToElement17, boxed001);
		if (ElementCallSites.ToElement18 == null)
		{
			ElementCallSites.ToElement18 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[1u] = ElementCallSites.ToElement18.Target(ElementCallSites.ToElement18, boxed010);
		if (ElementCallSites.ToElement19 == null)
		{
			ElementCallSites.ToElement19 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[2u] = ElementCallSites.ToElement19.Target(ElementCallSites.ToElement19, boxed111);
		if (ElementCallSites.ToElement20 == null)
		{
			ElementCallSites.ToElement20 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[3u] = ElementCallSites.ToElement20.Target(ElementCallSites.ToElement20, boxed011);
		if (ElementCallSites.ToUnsigned05 == null)
		{
			ElementCallSites.ToUnsigned05 = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicVectorOps<T0, T1>)));
		}
		if (ElementCallSites.VectorIndexOp05 == null)
		{
			ElementCallSites.VectorIndexOp05 = CallSite<Func<CallSite, DynamicVectorOps<T0, T1>, int, vector_fixed<T1>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Resolve(-100403305), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Gives the last tetrahedron, at corner 011, its index.
		tet011 = ElementCallSites.ToUnsigned05.Target(ElementCallSites.ToUnsigned05, ElementCallSites.VectorIndexOp05.Target(ElementCallSites.VectorIndexOp05, this, 0, tetra, ElementTable<T0, T1>.DefaultColor()));

		// The tetrahedron indices are boxed so they can go through the conversion sites into T1
		// slots.
		boxedTet011 = tet011;
		object boxedTet110 = tet110;
		object boxedTet101 = tet101;
		boxedTet000 = tet000;
		boxedCentral = centralTet;

		if (ElementCallSites.ToElement21 == null)
		{
			ElementCallSites.ToElement21 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		// Neighbour slot i holds the tetrahedron across the face opposite vertex i of the central
		// list [100, 001, 010, 111]. Slot 0 is opposite 100, which is face {001, 010, 111}, shared
		// with the 011 tetrahedron. Slot 3 is opposite 111, which is face {100, 001, 010}, shared
		// with the 000 tetrahedron.
		tetra[0u] = ElementCallSites.ToElement21.Target(ElementCallSites.ToElement21, boxedTet011);
		if (ElementCallSites.ToElement22 == null)
		{
			ElementCallSites.ToElement22 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[1u] = ElementCallSites.ToElement22.Target(ElementCallSites.ToElement22, boxedTet110);
		if (ElementCallSites.ToElement23 == null)
		{
			ElementCallSites.ToElement23 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[2u] = ElementCallSites.ToElement23.Target(ElementCallSites.ToElement23, boxedTet101);
		if (ElementCallSites.ToElement24 == null)
		{
			ElementCallSites.ToElement24 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[3u] = ElementCallSites.ToElement24.Target(ElementCallSites.ToElement24, boxedTet000);
		// Writes the central tetrahedron's four neighbours, all of them corner tetrahedra.
		Buffer.__construct(centralTet, tetra);

		// uint.MaxValue marks the neighbour slots whose opposite face lies on the box surface,
		// where there is no other tetrahedron.
		object noNeighbor = uint.MaxValue;
		if (ElementCallSites.ToElement25 == null)
		{
			ElementCallSites.ToElement25 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		// For each corner tetrahedron, slots 0 to 2 are opposite a vertex from the central set, so
		// those faces include the lone corner and lie on the box surface.
		tetra[0u] = ElementCallSites.ToElement25.Target(ElementCallSites.ToElement25, noNeighbor);
		if (ElementCallSites.ToElement26 == null)
		{
			ElementCallSites.ToElement26 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[1u] = ElementCallSites.ToElement26.Target(ElementCallSites.ToElement26, noNeighbor);
		if (ElementCallSites.ToElement27 == null)
		{
			ElementCallSites.ToElement27 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[2u] = ElementCallSites.ToElement27.Target(ElementCallSites.ToElement27, noNeighbor);
		if (ElementCallSites.ToElement28 == null)
		{
			ElementCallSites.ToElement28 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		// Slot 3 is opposite the lone corner, so its face is the three central vertices and its
		// neighbour is the central tetrahedron.
		tetra[3u] = ElementCallSites.ToElement28.Target(ElementCallSites.ToElement28, boxedCentral);
		// Writes the neighbours of the 000 tetrahedron: three surface faces and the central one.
		Buffer.__construct(tet000, tetra);

		if (ElementCallSites.ToElement29 == null)
		{
			ElementCallSites.ToElement29 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[0u] = ElementCallSites.ToElement29.Target(ElementCallSites.ToElement29, noNeighbor);
		if (ElementCallSites.ToElement30 == null)
		{
			ElementCallSites.ToElement30 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[1u] = ElementCallSites.ToElement30.Target(ElementCallSites.ToElement30, noNeighbor);
		if (ElementCallSites.ToElement31 == null)
		{
			ElementCallSites.ToElement31 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[2u] = ElementCallSites.ToElement31.Target(ElementCallSites.ToElement31, noNeighbor);
		if (ElementCallSites.ToElement32 == null)
		{
			ElementCallSites.ToElement32 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[3u] = ElementCallSites.ToElement32.Target(ElementCallSites.ToElement32, boxedCentral);
		// Writes the neighbours of the 101 tetrahedron in the same layout.
		Buffer.__construct(tet101, tetra);

		if (ElementCallSites.ToElement33 == null)
		{
			ElementCallSites.ToElement33 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[0u] = ElementCallSites.ToElement33.Target(ElementCallSites.ToElement33, noNeighbor);
		if (ElementCallSites.ToElement34 == null)
		{
			ElementCallSites.ToElement34 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[1u] = ElementCallSites.ToElement34.Target(ElementCallSites.ToElement34, noNeighbor);
		if (ElementCallSites.ToElement35 == null)
		{
			ElementCallSites.ToElement35 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[2u] = ElementCallSites.ToElement35.Target(ElementCallSites.ToElement35, noNeighbor);
		if (ElementCallSites.ToElement36 == null)
		{
			ElementCallSites.ToElement36 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[3u] = ElementCallSites.ToElement36.Target(ElementCallSites.ToElement36, boxedCentral);
		// Writes the neighbours of the 110 tetrahedron in the same layout.
		Buffer.__construct(tet110, tetra);

		if (ElementCallSites.ToElement37 == null)
		{
			ElementCallSites.ToElement37 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[0u] = ElementCallSites.ToElement37.Target(ElementCallSites.ToElement37, noNeighbor);
		if (ElementCallSites.ToElement38 == null)
		{
			ElementCallSites.ToElement38 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[1u] = ElementCallSites.ToElement38.Target(ElementCallSites.ToElement38, noNeighbor);
		if (ElementCallSites.ToElement39 == null)
		{
			ElementCallSites.ToElement39 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[2u] = ElementCallSites.ToElement39.Target(ElementCallSites.ToElement39, noNeighbor);
		if (ElementCallSites.ToElement40 == null)
		{
			ElementCallSites.ToElement40 = CallSite<Func<CallSite, object, T1>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T1), typeof(DynamicVectorOps<T0, T1>)));
		}
		tetra[3u] = ElementCallSites.ToElement40.Target(ElementCallSites.ToElement40, boxedCentral);
		// Writes the neighbours of the 011 tetrahedron, completing all five neighbour lists.
		Buffer.__construct(tet011, tetra);

		// Binds a two-argument call on a dense1D<T1>: a uint node index bound by its compile-time
		// type, and a boxed tetrahedron index bound at run time.
		if (ElementCallSites.ElementSetAt01 == null)
		{
			ElementCallSites.ElementSetAt01 = CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403300), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// For each corner node, Values gets a tetrahedron that has that node as a vertex. Corner
		// 000 maps to the 000 tetrahedron.
		ElementCallSites.ElementSetAt01.Target(ElementCallSites.ElementSetAt01, Values, corner000, boxedTet000);
		if (ElementCallSites.ElementSetAt02 == null)
		{
			ElementCallSites.ElementSetAt02 = CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403319), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Corner 100 is a vertex of the central tetrahedron, so it maps there.
		ElementCallSites.ElementSetAt02.Target(ElementCallSites.ElementSetAt02, Values, corner100, boxedCentral);
		if (ElementCallSites.ElementSetAt03 == null)
		{
			ElementCallSites.ElementSetAt03 = CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403210), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Corner 110 belongs only to the 110 tetrahedron and the central one does not contain it,
		// so it maps to the 110 tetrahedron.
		ElementCallSites.ElementSetAt03.Target(ElementCallSites.ElementSetAt03, Values, corner110, boxedTet110);
		if (ElementCallSites.ElementSetAt04 == null)
		{
			ElementCallSites.ElementSetAt04 = CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403229), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Corner 010 is a central vertex and maps to the central tetrahedron.
		ElementCallSites.ElementSetAt04.Target(ElementCallSites.ElementSetAt04, Values, corner010, boxedCentral);
		if (ElementCallSites.ElementSetAt05 == null)
		{
			ElementCallSites.ElementSetAt05 = CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403224), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Corner 001 maps to the 000 tetrahedron, which lists 001 among its vertices.
		ElementCallSites.ElementSetAt05.Target(ElementCallSites.ElementSetAt05, Values, corner001, boxedTet000);
		if (ElementCallSites.ElementSetAt06 == null)
		{
			ElementCallSites.ElementSetAt06 = CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403243), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Corner 101 belongs only to the 101 tetrahedron.
		ElementCallSites.ElementSetAt06.Target(ElementCallSites.ElementSetAt06, Values, corner101, boxedTet101);
		if (ElementCallSites.ElementSetAt07 == null)
		{
			ElementCallSites.ElementSetAt07 = CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403262), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Corner 111 maps to the 011 tetrahedron, which contains 111 as one of its vertices.
		ElementCallSites.ElementSetAt07.Target(ElementCallSites.ElementSetAt07, Values, corner111, boxedTet011);
		if (ElementCallSites.ElementSetAt08 == null)
		{
			ElementCallSites.ElementSetAt08 = CallSite<Action<CallSite, dense1D<T1>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Resolve(-100403249), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Corner 011 belongs only to the 011 tetrahedron. This is the last of the eight Values
		// entries.
		ElementCallSites.ElementSetAt08.Target(ElementCallSites.ElementSetAt08, Values, corner011, boxedTet011);
		// Runs only after all nodes, tetrahedra, neighbour lists and Values entries are in place,
		// and returns its result unchanged.
		return FindMinimumCost(false);
	}

	/// <summary>
	/// Holds one lazily created call site per dynamic operation in InitializeBoundingBox. Each site
	/// is used at exactly one place, so its cached binding always sees the same argument layout.
	/// </summary>
	private static class ElementCallSites
	{
		/// <summary>
		/// Single-argument member calls on Residuals, one for each of the eight corner nodes.
		/// </summary>
		public static CallSite<Action<CallSite, dense1D<T1>, object>> ElementSet01;
		public static CallSite<Action<CallSite, dense1D<T1>, object>> ElementSet02;
		public static CallSite<Action<CallSite, dense1D<T1>, object>> ElementSet03;
		public static CallSite<Action<CallSite, dense1D<T1>, object>> ElementSet04;
		public static CallSite<Action<CallSite, dense1D<T1>, object>> ElementSet05;
		public static CallSite<Action<CallSite, dense1D<T1>, object>> ElementSet06;
		public static CallSite<Action<CallSite, dense1D<T1>, object>> ElementSet07;
		public static CallSite<Action<CallSite, dense1D<T1>, object>> ElementSet08;
		/// <summary>
		/// Implicit uint-to-T1 conversions filling the vertex list of the central tetrahedron.
		/// </summary>
		public static CallSite<Func<CallSite, object, T1>> ToElement01;
		public static CallSite<Func<CallSite, object, T1>> ToElement02;
		public static CallSite<Func<CallSite, object, T1>> ToElement03;
		public static CallSite<Func<CallSite, object, T1>> ToElement04;
		/// <summary>
		/// Converts the object returned by the paired tetrahedron-creating call into a uint index.
		/// </summary>
		public static CallSite<Func<CallSite, object, uint>> ToUnsigned01;
		/// <summary>
		/// Member calls on this taking (0, tetra, DefaultColor()), one for each of the five
		/// tetrahedra.
		/// </summary>
		public static CallSite<Func<CallSite, DynamicVectorOps<T0, T1>, int, vector_fixed<T1>, object, object>> VectorIndexOp01;
		public static CallSite<Func<CallSite, object, T1>> ToElement05;
		public static CallSite<Func<CallSite, object, T1>> ToElement06;
		public static CallSite<Func<CallSite, object, T1>> ToElement07;
		public static CallSite<Func<CallSite, object, T1>> ToElement08;
		public static CallSite<Func<CallSite, object, uint>> ToUnsigned02;
		public static CallSite<Func<CallSite, DynamicVectorOps<T0, T1>, int, vector_fixed<T1>, object, object>> VectorIndexOp02;
		public static CallSite<Func<CallSite, object, T1>> ToElement09;
		public static CallSite<Func<CallSite, object, T1>> ToElement10;
		public static CallSite<Func<CallSite, object, T1>> ToElement11;
		public static CallSite<Func<CallSite, object, T1>> ToElement12;
		public static CallSite<Func<CallSite, object, uint>> ToUnsigned03;
		public static CallSite<Func<CallSite, DynamicVectorOps<T0, T1>, int, vector_fixed<T1>, object, object>> VectorIndexOp03;
		public static CallSite<Func<CallSite, object, T1>> ToElement13;
		public static CallSite<Func<CallSite, object, T1>> ToElement14;
		public static CallSite<Func<CallSite, object, T1>> ToElement15;
		public static CallSite<Func<CallSite, object, T1>> ToElement16;
		public static CallSite<Func<CallSite, object, uint>> ToUnsigned04;
		public static CallSite<Func<CallSite, DynamicVectorOps<T0, T1>, int, vector_fixed<T1>, object, object>> VectorIndexOp04;
		public static CallSite<Func<CallSite, object, T1>> ToElement17;
		public static CallSite<Func<CallSite, object, T1>> ToElement18;
		public static CallSite<Func<CallSite, object, T1>> ToElement19;
		public static CallSite<Func<CallSite, object, T1>> ToElement20;
		public static CallSite<Func<CallSite, object, uint>> ToUnsigned05;
		public static CallSite<Func<CallSite, DynamicVectorOps<T0, T1>, int, vector_fixed<T1>, object, object>> VectorIndexOp05;
		/// <summary>
		/// Converts tetrahedron indices into the central tetrahedron's neighbour list.
		/// </summary>
		public static CallSite<Func<CallSite, object, T1>> ToElement21;
		public static CallSite<Func<CallSite, object, T1>> ToElement22;
		public static CallSite<Func<CallSite, object, T1>> ToElement23;
		public static CallSite<Func<CallSite, object, T1>> ToElement24;
		/// <summary>
		/// Conversions 25 to 40 fill the four corner tetrahedra's neighbour lists, four slots each,
		/// from uint.MaxValue or the central index.
		/// </summary>
		public static CallSite<Func<CallSite, object, T1>> ToElement25;
		public static CallSite<Func<CallSite, object, T1>> ToElement26;
		public static CallSite<Func<CallSite, object, T1>> ToElement27;
		public static CallSite<Func<CallSite, object, T1>> ToElement28;
		public static CallSite<Func<CallSite, object, T1>> ToElement29;
		public static CallSite<Func<CallSite, object, T1>> ToElement30;
		public static CallSite<Func<CallSite, object, T1>> ToElement31;
		public static CallSite<Func<CallSite, object, T1>> ToElement32;
		public static CallSite<Func<CallSite, object, T1>> ToElement33;
		public static CallSite<Func<CallSite, object, T1>> ToElement34;
		public static CallSite<Func<CallSite, object, T1>> ToElement35;
		public static CallSite<Func<CallSite, object, T1>> ToElement36;
		public static CallSite<Func<CallSite, object, T1>> ToElement37;
		public static CallSite<Func<CallSite, object, T1>> ToElement38;
		public static CallSite<Func<CallSite, object, T1>> ToElement39;
		public static CallSite<Func<CallSite, object, T1>> ToElement40;
		/// <summary>
		/// Two-argument member calls on Values, one for each corner node, pairing it with a
		/// tetrahedron that contains it.
		/// </summary>
		public static CallSite<Action<CallSite, dense1D<T1>, uint, object>> ElementSetAt01;
		public static CallSite<Action<CallSite, dense1D<T1>, uint, object>> ElementSetAt02;
		public static CallSite<Action<CallSite, dense1D<T1>, uint, object>> ElementSetAt03;
		public static CallSite<Action<CallSite, dense1D<T1>, uint, object>> ElementSetAt04;
		public static CallSite<Action<CallSite, dense1D<T1>, uint, object>> ElementSetAt05;
		public static CallSite<Action<CallSite, dense1D<T1>, uint, object>> ElementSetAt06;
		public static CallSite<Action<CallSite, dense1D<T1>, uint, object>> ElementSetAt07;
		public static CallSite<Action<CallSite, dense1D<T1>, uint, object>> ElementSetAt08;
	}
}
