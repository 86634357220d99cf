/*
 * Limits how fast the wanted element sizes of a constraint-recovery mesh may change between
 * neighbouring elements, and turns the limited sizes into an element count. Estimate builds one
 * size per connectivity column, passes the list to RefineGradation, and then sums each element's
 * weight over its size. RefineGradation compares the size-to-weight quotients of elements that
 * mesh.Buffer.functorMethod reports as neighbours on each side. It queues every ordered pair whose
 * quotient ratio exceeds the limit, then shrinks the coarser element of each queued pair and
 * queues any further neighbours that the shrink pushes over. Entries of the size list are of type
 * T0 and are read and written through runtime-bound dynamic call sites cached in static fields.
 */
using global::devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal sealed class GradationRefiner<T0, T1> where T0 : new() where T1 : new()
{
	/// <summary>
	/// Supplies the connectivity, grid, weights, colouring and per-side neighbour lookup that both
	/// methods read; it is never replaced after construction.
	/// </summary>
	private readonly ConstraintRecoveryMesh<T0, T1> mesh;

	public GradationRefiner(ConstraintRecoveryMesh<T0, T1> mesh)
	{
		this.mesh = mesh;
	}

	/// <summary>
	/// Estimates how many elements of the wanted size fill the coloured elements of the mesh:
	/// each counts its volume over the volume of the ideal element of its size, the target size
	/// when it is positive and finite and the mean size of its nodes otherwise. Those ideal
	/// volumes are first capped by RefineGradation with ratio max_gradation, so that they do not
	/// grow faster than that between neighbours. The count, rounded up, goes to iterations.
	/// </summary>
	public void Estimate(double max_gradation, MutableScalar target, ref uint iterations)
	{
		ElementList<T1> elements = new ElementList<T1>();
		dense1D<T0> sizes = new dense1D<T0>();
		uint count = mesh.Connectivity.cols();
		double total = 0;
		// When target is positive and finite, every coloured element gets the same size from
		// ComputeScale; otherwise each size comes from the node weights of that element's column.
		bool uniform = target.IsPositiveFinite();
		for (uint row = 0; row < count; row++)
		{
			// Elements outside the domain get size 0, which RefineGradation and the count skip.
			double size = 0;
			if (mesh.is_colored_elfe(row))
			{
				size = uniform ? elements.ComputeScale(target) : elements.ComputeWeight(mesh.Weights, mesh.Connectivity.data_col(row), mesh.Connectivity);
			}
			// Cast through dynamic so the double is converted to T0 at run time.
			sizes.push_back((dynamic)size);
		}
		// The second pass reads sizes after RefineGradation has lowered the ones that broke the
		// ratio limit.
		RefineGradation(max_gradation, sizes);
		for (uint row = 0; row < count; row++)
		{
			double size = (dynamic)sizes.getAt(row);
			if (size > 0)
			{
				total += elements.AccumulateWeighted(mesh.Grid, mesh.Connectivity.data_col(row), mesh.Connectivity) / size;
			}
		}
		// For example, a total of 41.2 gives 42, and a negative total gives 0 through Math.Max.
		iterations = (uint)Math.Ceiling(Math.Max(total, 0));
	}

	/// <summary>
	/// Works on the quotient size/weight of each element, where weight comes from
	/// AccumulateWeighted; a pair is out of gradation when one quotient exceeds ratioLimit times
	/// the other. Elements with size 0 are ignored throughout. The first pass queues offending
	/// pairs, and the second shrinks sizes until the queue is empty.
	/// </summary>
	private void RefineGradation(double ratioLimit, dense1D<T0> sizes)
	{
		double ratio;
		uint row;
		uint neighbor;
		List<Tuple<double, vector_fixed<T1>>> queue;
		double neighborSize;
		double size;
		uint neighborColumn;
		ElementList<T1> elements;
		double neighborWeight;
		uint adjacent;
		double weight;
		uint side;
		uint adjacentSide;
		uint column;
		double limit;
		vector_fixed<T1> pair;
		uint sideCount;
		uint count = mesh.Connectivity.cols();
		elements = new ElementList<T1>();
		queue = new List<Tuple<double, vector_fixed<T1>>>();
		ratio = 0;
		pair = new vector_fixed<T1>(2);
		// Number of sides examined per element, taken from TetrahedronElement<T1>.SideCount.Four.
		sideCount = System.Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Four);
		for (row = 0; row < count; row++)
		{
			object sizeValue = sizes.getAt(row);
			// Each call site is created on first use and then kept in a static field; because
			// ConvertCallSites is nested in a generic class, each T0, T1 combination has its own
			// set.
			if (GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleA == null)
			{
				GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleA = CallSite<Func<CallSite, object, double>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(double), typeof(GradationRefiner<T0, T1>)));
			}
			size = GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleA.Target(GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleA, sizeValue);
			if (size != 0)
			{
				column = mesh.Connectivity.data_col(row);
				weight = elements.AccumulateWeighted(mesh.Grid, column, mesh.Connectivity);
				for (side = 0; side < sideCount; side++)
				{
					object neighborValue = mesh.Buffer.functorMethod(side, row);
					if (GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntA == null)
					{
						GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntA = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(GradationRefiner<T0, T1>)));
					}
					neighbor = GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntA.Target(GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntA, neighborValue);
					// Checking only neighbours whose index is not above row visits each adjacent
					// pair once, from its higher-numbered element; a neighbour of uint.MaxValue is
					// always above row and so is skipped here.
					if (neighbor <= row)
					{
						object neighborSizeValue = sizes.getAt(neighbor);
						if (GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleB == null)
						{
							GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleB = CallSite<Func<CallSite, object, double>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(double), typeof(GradationRefiner<T0, T1>)));
						}
						neighborSize = GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleB.Target(GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleB, neighborSizeValue);
						if (neighborSize != 0)
						{
							neighborColumn = mesh.Connectivity.data_col(neighbor);
							neighborWeight = elements.AccumulateWeighted(mesh.Grid, neighborColumn, mesh.Connectivity);
							// ratio is (size/weight) / (neighborSize/neighborWeight), which says
							// how much coarser row is than neighbor relative to their weights.
							ratio = GradationRefiner<T0, T1>.ComputeRatio(size, weight, neighborSize, neighborWeight);
							// Capping at float.MaxValue keeps an infinite quotient, for example
							// one from a zero weight, finite before it is compared and inverted.
							ratio = System.Math.Min(ratio, float.MaxValue);
							// A pair is stored as (coarser element, finer element) together with
							// its ratio; here row is too coarse, so (row, neighbor) is queued.
							if (ratio > ratioLimit)
							{
								object forwardRow = row;
								object forwardNeighbor = neighbor;
								List<Tuple<double, vector_fixed<T1>>> forwardPending = queue;
								double forwardRatio = ratio;
								if (GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleA == null)
								{
									// Builds a vector_fixed<T1> from the two indices by invoking
									// its constructor through the runtime binder.
									GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleA = CallSite<Func<CallSite, Type, object, object, vector_fixed<T1>>>.Create(Binder.InvokeConstructor(CSharpBinderFlags.None, typeof(GradationRefiner<T0, T1>), new CSharpArgumentInfo[]{CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
								}
								forwardPending.Add(Tuple.Create(forwardRatio, GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleA.Target(GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleA, typeof(vector_fixed<T1>), forwardRow, forwardNeighbor)));
							}
							// The inverse tests the other direction: with ratioLimit 2, a ratio of
							// 0.25 inverts to 4, so neighbor is too coarse and (neighbor, row) is
							// queued.
							ratio = 1 / ratio;
							if (ratio > ratioLimit)
							{
								object reverseRow = row;
								object reverseNeighbor = neighbor;
								List<Tuple<double, vector_fixed<T1>>> reversePending = queue;
								double reverseRatio = ratio;
								if (GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleB == null)
								{
									GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleB = CallSite<Func<CallSite, Type, object, object, vector_fixed<T1>>>.Create(Binder.InvokeConstructor(CSharpBinderFlags.None, typeof(GradationRefiner<T0, T1>), new CSharpArgumentInfo[]{CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
								}
								reversePending.Add(Tuple.Create(reverseRatio, GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleB.Target(GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleB, typeof(vector_fixed<T1>), reverseNeighbor, reverseRow)));
							}
						}
					}
				}
			}
		}
		// Entries are taken first in, first out; the stored ratio is read but does not decide the
		// order. An entry may be stale, so the sizes and weights of both elements are read again.
		while (queue.Count > 0)
		{
			ratio = queue[0].Item1;
			pair = queue[0].Item2;
			queue.RemoveAt(0);
			object firstValue = pair[0];
			if (GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntB == null)
			{
				GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntB = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(GradationRefiner<T0, T1>)));
			}
			row = GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntB.Target(GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntB, firstValue);
			object secondValue = pair[1];
			if (GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntC == null)
			{
				GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntC = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(GradationRefiner<T0, T1>)));
			}
			neighbor = GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntC.Target(GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntC, secondValue);
			column = mesh.Connectivity.data_col(row);
			neighborColumn = mesh.Connectivity.data_col(neighbor);
			weight = elements.AccumulateWeighted(mesh.Grid, column, mesh.Connectivity);
			neighborWeight = elements.AccumulateWeighted(mesh.Grid, neighborColumn, mesh.Connectivity);
			object sizeObject = sizes.getAt(row);
			if (GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleC == null)
			{
				GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleC = CallSite<Func<CallSite, object, double>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(double), typeof(GradationRefiner<T0, T1>)));
			}
			size = GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleC.Target(GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleC, sizeObject);
			object neighborSizeObject = sizes.getAt(neighbor);
			if (GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleD == null)
			{
				GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleD = CallSite<Func<CallSite, object, double>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(double), typeof(GradationRefiner<T0, T1>)));
			}
			neighborSize = GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleD.Target(GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleD, neighborSizeObject);
			// limit is the largest size for row whose quotient stays within ratioLimit times
			// neighbor's quotient. Example: with ratioLimit 2, neighborSize 3, both weights 1 and
			// size 10, limit is 6, so the size of row becomes 6.
			limit = ratioLimit * neighborSize * (weight / neighborWeight);
			// The relative tolerance of 1e-12 leaves a size that already sits at the limit, up to
			// rounding, unchanged, so an entry whose pair was settled earlier does nothing.
			if (!(size < limit * 1.000000000001))
			{
				object limitValue = limit;
				if (GradationRefiner<T0, T1>.ConvertCallSites.SetEntryValue == null)
				{
					// Writes limit into sizes at row by calling its insert member through the
					// runtime binder, since the entries are of type T0.
					GradationRefiner<T0, T1>.ConvertCallSites.SetEntryValue = CallSite<Action<CallSite, dense1D<T0>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, "insert", null, typeof(GradationRefiner<T0, T1>), new CSharpArgumentInfo[]{CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
				}
				GradationRefiner<T0, T1>.ConvertCallSites.SetEntryValue.Target(GradationRefiner<T0, T1>.ConvertCallSites.SetEntryValue, sizes, row, limitValue);
				// The local size follows the stored value so the neighbour checks below use the
				// shrunk size.
				size = limit;
				for (adjacentSide = 0; adjacentSide < sideCount; adjacentSide++)
				{
					object adjacentValue = mesh.Buffer.functorMethod(adjacentSide, row);
					if (GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntD == null)
					{
						GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntD = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(GradationRefiner<T0, T1>)));
					}
					adjacent = GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntD.Target(GradationRefiner<T0, T1>.ConvertCallSites.ConvertToUIntD, adjacentValue);
					// uint.MaxValue is excluded as a neighbour index, and so is neighbor, the
					// element that row was just fitted to.
					if (adjacent != uint.MaxValue && adjacent != neighbor)
					{
						object adjacentSizeValue = sizes.getAt(adjacent);
						if (GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleE == null)
						{
							GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleE = CallSite<Func<CallSite, object, double>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(double), typeof(GradationRefiner<T0, T1>)));
						}
						neighborSize = GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleE.Target(GradationRefiner<T0, T1>.ConvertCallSites.ConvertToDoubleE, adjacentSizeValue);
						if (neighborSize != 0)
						{
							neighborColumn = mesh.Connectivity.data_col(adjacent);
							neighborWeight = elements.AccumulateWeighted(mesh.Grid, neighborColumn, mesh.Connectivity);
							// Shrinking row can make an adjacent element too coarse next to it.
							// Continuing the example, an adjacent size of 20 with weight 1 gives
							// 20/6 ≈ 3.3 > 2, so (adjacent, row) is queued and that size is later
							// capped to 12.
							ratio = GradationRefiner<T0, T1>.ComputeRatio(neighborSize, neighborWeight, size, weight);
							ratio = System.Math.Min(ratio, float.MaxValue);
							if (ratio > ratioLimit)
							{
								object adjacentIndex = adjacent;
								object rowIndex = row;
								List<Tuple<double, vector_fixed<T1>>> adjacentPending = queue;
								double adjacentRatio = ratio;
								if (GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleC == null)
								{
									GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleC = CallSite<Func<CallSite, Type, object, object, vector_fixed<T1>>>.Create(Binder.InvokeConstructor(CSharpBinderFlags.None, typeof(GradationRefiner<T0, T1>), new CSharpArgumentInfo[]{CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)}));
								}
								adjacentPending.Add(Tuple.Create(adjacentRatio, GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleC.Target(GradationRefiner<T0, T1>.ConvertCallSites.CreateTupleC, typeof(vector_fixed<T1>), adjacentIndex, rowIndex)));
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns (sizeA/weightA) / (sizeB/weightB) written as one quotient; for sizes 10 and 3 with
	/// weights 2 and 1 it gives 10·1/(3·2) ≈ 1.67.
	/// </summary>
	private static double ComputeRatio(double sizeA, double weightA, double sizeB, double weightB)
	{
		return sizeA * weightB / (sizeB * weightA);
	}

	private static class IndexCallSites
	{
		public static CallSite<Func<CallSite, dense1D<T0>, uint, object, object>> GetIndexSite;

		public static CallSite<Func<CallSite, object, object>> IdentitySite;

		public static CallSite<Func<CallSite, object, bool>> ToBoolSite;

		public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> SetIndexSite;

		public static CallSite<Func<CallSite, object, double>> ToDoubleSite;
	}

	/// <summary>
	/// Lazily created dynamic call sites used by RefineGradation: conversions of T0 entries and
	/// neighbour values to double and uint, construction of index pairs, and the insert call on
	/// sizes.
	/// </summary>
	private static class ConvertCallSites
	{
		public static CallSite<Func<CallSite, object, double>> ConvertToDoubleA;

		public static CallSite<Func<CallSite, object, uint>> ConvertToUIntA;

		public static CallSite<Func<CallSite, object, double>> ConvertToDoubleB;

		public static CallSite<Func<CallSite, Type, object, object, vector_fixed<T1>>> CreateTupleA;

		public static CallSite<Func<CallSite, Type, object, object, vector_fixed<T1>>> CreateTupleB;

		public static CallSite<Func<CallSite, object, uint>> ConvertToUIntB;

		public static CallSite<Func<CallSite, object, uint>> ConvertToUIntC;

		public static CallSite<Func<CallSite, object, double>> ConvertToDoubleC;

		public static CallSite<Func<CallSite, object, double>> ConvertToDoubleD;

		public static CallSite<Action<CallSite, dense1D<T0>, uint, object>> SetEntryValue;

		public static CallSite<Func<CallSite, object, uint>> ConvertToUIntD;

		public static CallSite<Func<CallSite, object, double>> ConvertToDoubleE;

		public static CallSite<Func<CallSite, Type, object, object, vector_fixed<T1>>> CreateTupleC;
	}
}
