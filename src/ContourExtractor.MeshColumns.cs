/*
 * Fills a lookup from mesh elements, read out of the columns of a dense matrix, to index values,
 * and writes interpolated points into matrix columns along the edges of such a lookup.
 * FillMeshColumns asks the object m at run time for a type. Whether that type equals Edge<V> or
 * DynamicPredicates<V> decides how many elements each column yields and where their index values
 * sit, and each element and its index are stored into j through a dynamic indexer.
 * InterpolateMeshValues walks an edge-to-column dictionary and, for each edge whose column is at
 * or above j, writes i samples between its two node columns. The samples are spaced evenly, or
 * adjusted by node sizes taken from n. Every late-bound operation goes through call sites that are
 * created lazily and cached in the nested static classes, one set per generic instantiation.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

internal static partial class ContourExtractor
{
	/// <summary>
	/// For every column of a, builds Edge&lt;V&gt; keys from the column's data and maps each key to
	/// a uint read from a fixed offset in the same column. The element kind, and so the per-column
	/// layout, is decided at run time from the type that m reports.
	/// </summary>
	public static void FillMeshColumns<V>(dense2D<V> a, uint i, object j, object m) where V : new()
	{
		uint columnCount = a.cols();
		uint columnStart = 0u;
		Edge<V> element = new Edge<V>();
		uint nodesPerElement = 0u;
		uint indexOffset = 0u;
		object value = 0;

		// These three sites are built once per V and then reused. Together they call a
		// parameterless member on m and test with == whether its result is typeof(Edge<V>).
		if (SiteCache<V>.kod == null)
		{
			SiteCache<V>.kod = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
		}
		if (SiteCache<V>.koc == null)
		{
			SiteCache<V>.koc = CallSite<Func<CallSite, object, Type, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
		}
		if (SiteCache<V>.kob == null)
		{
			SiteCache<V>.kob = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100425673), null, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
		}
		bool isEdge = SiteCache<V>.kod.Target(SiteCache<V>.kod, SiteCache<V>.koc.Target(SiteCache<V>.koc, SiteCache<V>.kob.Target(SiteCache<V>.kob, m), typeof(Edge<V>)));

		// The edge layout gives one element per column with its index at offset 2, taken from the
		// SideCount enum values 1 and 2.
		if (isEdge)
		{
			nodesPerElement = Convert.ToUInt32((Edge<V>.SideCount)1);
			indexOffset = Convert.ToUInt32((Edge<V>.SideCount)2);
		}
		else
		{
			// When the type matches neither kind, both counts stay 0, the inner loop never runs
			// and j is left unchanged.
			if (SiteCache<V>.kog == null)
			{
				SiteCache<V>.kog = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
			}
			if (SiteCache<V>.kof == null)
			{
				SiteCache<V>.kof = CallSite<Func<CallSite, object, Type, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
			}
			if (SiteCache<V>.koe == null)
			{
				SiteCache<V>.koe = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100425668), null, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
			}
			bool isVertex = SiteCache<V>.kog.Target(SiteCache<V>.kog, SiteCache<V>.kof.Target(SiteCache<V>.kof, SiteCache<V>.koe.Target(SiteCache<V>.koe, m), typeof(DynamicPredicates<V>)));
			if (isVertex)
			{
				// The vertex layout gives three elements per column, with their indices starting
				// at offset 3.
				nodesPerElement = Convert.ToUInt32((DynamicPredicates<V>.VertexCount2)3);
				indexOffset = Convert.ToUInt32((DynamicPredicates<V>.VertexCount2)3);
			}
		}

		for (uint column = 0u; column < columnCount; column++)
		{
			// columnStart is the position in a's storage where this column's data begins; every
			// read below is relative to it.
			columnStart = a.data_col(column);
			for (uint node = 0u; node < nodesPerElement; node++)
			{
				// The type check is repeated for each node through separate sites that call a
				// different member on m. Its result chooses how the element's nodes are read from
				// the column.
				if (SiteCache<V>.koj == null)
				{
					SiteCache<V>.koj = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
				}
				if (SiteCache<V>.koi == null)
				{
					SiteCache<V>.koi = CallSite<Func<CallSite, object, Type, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
				}
				if (SiteCache<V>.koh == null)
				{
					SiteCache<V>.koh = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100425687), null, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
				}
				bool elementIsEdge = SiteCache<V>.koj.Target(SiteCache<V>.koj, SiteCache<V>.koi.Target(SiteCache<V>.koi, SiteCache<V>.koh.Target(SiteCache<V>.koh, m), typeof(Edge<V>)));

				if (elementIsEdge)
				{
					// A new Edge is created each time, so each key stored in j is a separate
					// object.
					element = new Edge<V>();
					Edge<V>.CopyNodePair(node, columnStart, a, 0u, element.nodes());
				}
				else
				{
					if (SiteCache<V>.kom == null)
					{
						SiteCache<V>.kom = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (SiteCache<V>.kol == null)
					{
						SiteCache<V>.kol = CallSite<Func<CallSite, object, Type, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
					}
					if (SiteCache<V>.kok == null)
					{
						SiteCache<V>.kok = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100425706), null, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					bool elementIsVertex = SiteCache<V>.kom.Target(SiteCache<V>.kom, SiteCache<V>.kol.Target(SiteCache<V>.kol, SiteCache<V>.kok.Target(SiteCache<V>.kok, m), typeof(DynamicPredicates<V>)));
					// If neither type matches here, element keeps the object from the previous
					// node or the one created at the start, and that object is used as the key
					// below.
					if (elementIsVertex)
					{
						element = new Edge<V>();
						DynamicPredicates<V>.ReadVertexIndex(node, columnStart, a, 0u, element.nodes());
					}
				}

				// The index for node k is read at columnStart + indexOffset + k*i. For example, in
				// the vertex layout with i = 1, the three indices come from offsets 3, 4 and 5 of
				// the column.
				value = a.getAt(columnStart + indexOffset + node * i);
				if (SiteCache<V>.kon == null)
				{
					SiteCache<V>.kon = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(ContourExtractor)));
				}
				// The read value is converted to uint through a run-time implicit conversion; a
				// value that has no such conversion throws at this point.
				uint index = SiteCache<V>.kon.Target(SiteCache<V>.kon, value);
				if (SiteCache<V>.koo == null)
				{
					SiteCache<V>.koo = CallSite<Func<CallSite, object, Edge<V>, uint, object>>.Create(Binder.SetIndex(CSharpBinderFlags.None, typeof(ContourExtractor), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
				}
				// Performs j[element] = index through a dynamic indexer, so j may be any object
				// whose indexer accepts an Edge<V> key and a uint value.
				SiteCache<V>.koo.Target(SiteCache<V>.koo, j, element, index);
			}
		}
	}

	/// <summary>
	/// For each edge in m that maps to a column at or above j, writes i points between the edge's
	/// two node columns of a. The points go into successive strides starting at the mapped column.
	/// </summary>
	public static void InterpolateMeshValues<T, V>(dense2D<T> a, uint i, uint j, Dictionary<Edge<V>, uint> m, ResizableVector<T> n) where T : new() where V : new()
	{
		uint dimension = n.DefaultTag;
		uint sizeCount = n.GetRowCount();
		uint leadingDimension = a.ld();
		Edge<V> edge = new Edge<V>();
		uint firstNode = 0u;
		uint secondNode = 0u;
		uint targetColumn = 0u;
		uint firstStart = 0u;
		uint targetStart = 0u;
		vector_fixed<T> direction = new vector_fixed<T>(dimension);
		MutableScalar firstSize = new MutableScalar();
		MutableScalar secondSize = new MutableScalar();
		double ratio;
		object firstValue, secondValue, boxedRatio;

		foreach (KeyValuePair<Edge<V>, uint> entry in m)
		{
			edge = entry.Key;
			targetColumn = entry.Value;
			// Entries whose target column is below j are left untouched.
			if (targetColumn < j)
			{
				continue;
			}

			firstValue = edge.GetNode(0u);
			secondValue = edge.GetNode(1u);
			if (SiteCacheT<T, V>.kpk == null)
			{
				SiteCacheT<T, V>.kpk = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(ContourExtractor)));
			}
			// Node values are stored as V and converted to uint column numbers at run time.
			firstNode = SiteCacheT<T, V>.kpk.Target(SiteCacheT<T, V>.kpk, firstValue);
			if (SiteCacheT<T, V>.kpl == null)
			{
				SiteCacheT<T, V>.kpl = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(ContourExtractor)));
			}
			secondNode = SiteCacheT<T, V>.kpl.Target(SiteCacheT<T, V>.kpl, secondValue);

			firstStart = a.data_col(firstNode);
			uint secondStart = a.data_col(secondNode);
			targetStart = a.data_col(targetColumn);
			// direction is filled from the second and first node columns and is shared by every
			// sample of this edge.
			VectorMath.SubtractDenseRows<T>(secondStart, a, firstStart, a, 0u, direction, dimension);

			for (uint step = 0u; step < i; step++)
			{
				// The even-spacing default excludes both endpoints. For example, with i = 3 the
				// ratios are 0.25, 0.5 and 0.75.
				ratio = (step + 1d) / (i + 1d);
				// Sizes are used only when both nodes have rows in n and both sizes are positive
				// and finite; otherwise the even ratio stands.
				if (sizeCount > firstNode && sizeCount > secondNode)
				{
					n.get_val(firstNode, firstSize);
					n.get_val(secondNode, secondSize);
					if (firstSize.IsPositiveFinite() && secondSize.IsPositiveFinite())
					{
						ratio = SegmentSampler.InterpolateBounds<T>(direction, ratio, firstSize, secondSize);
					}
				}
				boxedRatio = ratio;
				// The first node's column is copied into the target before the ratio-scaled step
				// along direction is applied there.
				VectorMath.CopyDense2DRange<T>(firstStart, a, targetStart, a, dimension);
				if (SiteCacheT<T, V>.kpm == null)
				{
					SiteCacheT<T, V>.kpm = CallSite<Action<CallSite, Type, object, int, vector_fixed<T>, uint, dense2D<T>, uint>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100425725), null, typeof(ContourExtractor), new[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
					}));
				}
				// The ratio is passed boxed, so the VectorMath member and its overload are chosen
				// at run time. The member receives the ratio, the constant 0, direction, the
				// target position, a and the dimension.
				SiteCacheT<T, V>.kpm.Target(SiteCacheT<T, V>.kpm, typeof(VectorMath), boxedRatio, 0, direction, targetStart, a, dimension);
				// Advancing by the leading dimension moves each next sample to the next stride of
				// a.
				targetStart += leadingDimension;
			}
		}
	}

	/// <summary>
	/// Lazily created call sites for InterpolateMeshValues, with one set per T and V pair.
	/// </summary>
	private static class SiteCacheT<T, V> where T : new() where V : new()
	{
		public static CallSite<Func<CallSite, object, uint>> kpk;
		public static CallSite<Func<CallSite, object, uint>> kpl;
		public static CallSite<Action<CallSite, Type, object, int, vector_fixed<T>, uint, dense2D<T>, uint>> kpm;
	}

	/// <summary>
	/// Lazily created call sites for FillMeshColumns, with one set per V. Each type check uses a
	/// triple of sites: a member call on m, an == test against a Type, and a truth test.
	/// </summary>
	private static class SiteCache<V> where V : new()
	{
		public static CallSite<Func<CallSite, object, bool>> kod;
		public static CallSite<Func<CallSite, object, Type, object>> koc;
		public static CallSite<Func<CallSite, object, object>> kob;
		public static CallSite<Func<CallSite, object, bool>> kog;
		public static CallSite<Func<CallSite, object, Type, object>> kof;
		public static CallSite<Func<CallSite, object, object>> koe;
		public static CallSite<Func<CallSite, object, bool>> koj;
		public static CallSite<Func<CallSite, object, Type, object>> koi;
		public static CallSite<Func<CallSite, object, object>> koh;
		public static CallSite<Func<CallSite, object, bool>> kom;
		public static CallSite<Func<CallSite, object, Type, object>> kol;
		public static CallSite<Func<CallSite, object, object>> kok;
		public static CallSite<Func<CallSite, object, uint>> kon;
		public static CallSite<Func<CallSite, object, Edge<V>, uint, object>> koo;
	}
}
