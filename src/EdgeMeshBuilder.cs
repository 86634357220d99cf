/*
 * Extrudes a mesh of two-node edges into layers of triangles, and fills structured-grid interiors
 * from their boundaries. AssignIndices gives each distinct edge node a new index.
 * BuildConnectivity then emits two triangles per edge per layer, placing layer L's copy of a node
 * at its mapped index plus L times the map size. AssembleContributions and AssembleSourceTerms
 * write the coordinates of those same copies. GetNodeIndex numbers grid points from a boundary
 * loop, and the AssembleWeights methods blend boundary points into an interior point.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal static class EdgeMeshBuilder
{
	/// <summary>
	/// Clears map, then walks the edges (columns of cells, rows 0 and 1 holding the two nodes) and
	/// gives each node the next free index on first sight. For edges (5,7) and (7,9) with
	/// first_index_available 10, map becomes 5 to 10, 7 to 11 and 9 to 12; a repeated node keeps
	/// its first index.
	/// </summary>
	public static void AssignIndices(dense2D<uint> cells, uint first_index_available, Dictionary<uint, uint> map)
	{
		uint n_cells = cells.cols();
		uint index = first_index_available;
		map.Clear();
		uint row;
		for (row = 0u; row < n_cells; row++)
		{
			uint first = cells.functorMethod(0u, row);
			uint second = cells.functorMethod(1u, row);
			if (!map.ContainsKey(first))
			{
				map[first] = index++;
			}
			if (!map.ContainsKey(second))
			{
				map[second] = index++;
			}
		}
	}

	/// <summary>
	/// Appends two triangles per edge per layer after the nnn existing cells, so edge r at layer l
	/// fills columns nnn + 2(r*n_layers + l) and the one after it. map must hold both nodes of
	/// every edge, as AssignIndices on the same cells gives, or the Dictionary indexer throws.
	/// Returns -199 when resize fails, else 0.
	/// </summary>
	public static int BuildConnectivity(dense2D<uint> cells, Dictionary<uint, uint> map, uint n_layers, int twist_direction, dense2D<uint> new_cells)
	{
		uint nnn = new_cells.cols();
		uint upperRight;
		uint n_cells = cells.cols();
		// The index step between layers; both coordinate builders step by node_map.Count too, so
		// their columns match these triangle indices.
		uint map_span = (uint)map.Count;
		uint cellIndex = nnn;
		uint layer = 0u;
		if (!new_cells.resize(3u, Convert.ToUInt32(nnn + 2u * n_cells * n_layers), 0u))
		{
			return -199;
		}
		for (uint row = 0u; row < n_cells; row++)
		{
			uint lowerLeft = cells.functorMethod(0u, row);
			uint lowerRight = cells.functorMethod(1u, row);
			upperRight = map[lowerRight];
			uint upperLeft = map[lowerLeft];
			for (layer = 0u; layer < n_layers; layer++)
			{
				// twist_direction 0 always splits the quad along lowerRight-upperLeft. A value of
				// 2 alternates by the parity of row+layer: row 0 at layer 1 is odd and takes this
				// branch. Any other value always splits along lowerLeft-upperRight.
				bool odd = Convert.ToBoolean((row + layer) & 1u);
				if (twist_direction == 0 || (twist_direction == 2 && odd))
				{
					new_cells.insertAt(0u, Convert.ToUInt32(cellIndex), lowerLeft);
					new_cells.insertAt(1u, Convert.ToUInt32(cellIndex), lowerRight);
					new_cells.insertAt(2u, Convert.ToUInt32(cellIndex), upperLeft);
					new_cells.insertAt(0u, Convert.ToUInt32(cellIndex + 1u), lowerRight);
					new_cells.insertAt(1u, Convert.ToUInt32(cellIndex + 1u), upperRight);
					new_cells.insertAt(2u, Convert.ToUInt32(cellIndex + 1u), upperLeft);
				}
				else
				{
					new_cells.insertAt(0u, cellIndex, lowerLeft);
					new_cells.insertAt(1u, cellIndex, lowerRight);
					new_cells.insertAt(2u, cellIndex, upperRight);
					new_cells.insertAt(0u, cellIndex + 1u, lowerLeft);
					new_cells.insertAt(1u, cellIndex + 1u, upperRight);
					new_cells.insertAt(2u, cellIndex + 1u, upperLeft);
				}
				// Moves up a layer, so this top edge becomes the next bottom. With map 5 to 10 and
				// 7 to 11 (span 2), layer 0 joins 5,7 to 10,11 and layer 1 joins 10,11 to 12,13.
				lowerLeft = upperLeft;
				lowerRight = upperRight;
				upperRight += map_span;
				upperLeft += map_span;
				cellIndex += 2u;
			}
		}
		return 0;
	}

	/// <summary>
	/// Copies each mapped node's column to column value + layer*nodeCount, then offsets it through
	/// VectorMath using the layer fraction and translation. Returns 0 without touching new_nodes
	/// when the map is empty or n_layers is 0. The new columns cover every target only if the map
	/// values start at nnn, which AssignIndices gives when first_index_available is the current
	/// column count.
	/// </summary>
	public static int AssembleContributions<T>(Dictionary<uint, uint> node_map, vector_fixed<T> translation, uint n_layers, double rate, double limit, dense2D<T> new_nodes) where T : new()
	{
		uint nnn = new_nodes.cols();
		uint layer;
		uint targetCol;
		uint nodeCount = Convert.ToUInt32(node_map.Count);
		double fraction;
		uint targetIndex;
		uint newCount = nnn + n_layers * nodeCount;
		if (node_map.Count == 0 || n_layers == 0)
		{
			return 0;
		}
		double position;
		double step;
		uint key;
		object zero = 0.0;
		if (SweepCallSites<T>.TruthSite == null)
		{
			SweepCallSites<T>.TruthSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(EdgeMeshBuilder), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		if (SweepCallSites<T>.NegateSite == null)
		{
			SweepCallSites<T>.NegateSite = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Not, typeof(EdgeMeshBuilder), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		if (SweepCallSites<T>.FillSite == null)
		{
			SweepCallSites<T>.FillSite = CallSite<Func<CallSite, dense2D<T>, uint, uint, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100423824), null, typeof(EdgeMeshBuilder), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Resizes new_nodes through a member bound at run time to translation.size() rows and
		// newCount columns, with 0.0 as last argument; the boxed result is negated and tested, so
		// a false result returns -199.
		object resized = SweepCallSites<T>.FillSite.Target(SweepCallSites<T>.FillSite, new_nodes, translation.size(), newCount, zero);
		if (SweepCallSites<T>.TruthSite.Target(SweepCallSites<T>.TruthSite, SweepCallSites<T>.NegateSite.Target(SweepCallSites<T>.NegateSite, resized)))
		{
			return -199;
		}
		// Layer positions are (layer + 1) / n_layers, so the first copy is already offset and the
		// last reaches 1.0. With 4 layers: 0.25, 0.5, 0.75, 1.0. The position is remapped by
		// SamplerBase.ParameterAtFraction only when rate and limit are both positive.
		step = 1.0 / n_layers;
		for (layer = 0u; layer < n_layers; layer++)
		{
			fraction = position = (layer + 1u) * step;
			if (rate > 0.0 && limit > 0.0)
			{
				fraction = SamplerBase.ParameterAtFraction(position, rate, limit);
			}
			foreach (KeyValuePair<uint, uint> item in node_map)
			{
				key = item.Key;
				targetIndex = item.Value + layer * nodeCount;
				// Every layer copies from the node's original column (the map key), not the
				// previous layer, so offsets do not add up across layers.
				uint sourceCol = new_nodes.data_col(key);
				targetCol = new_nodes.data_col(targetIndex);
				VectorMath.CopyDense2DRange<T>(sourceCol, new_nodes, targetCol, new_nodes, translation.size());
				object offset = fraction;
				targetCol = new_nodes.data_col(targetIndex);
				uint startRow = 0u;
				if (SweepCallSites<T>.ScatterSite == null)
				{
					SweepCallSites<T>.ScatterSite = CallSite<Action<CallSite, Type, object, uint, vector_fixed<T>, uint, dense2D<T>, uint>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423811), null, typeof(EdgeMeshBuilder), new CSharpArgumentInfo[]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
					}));
				}
				// The first argument is typeof(VectorMath) because the site is bound as a static
				// call on that type; the boxed fraction, start row 0, translation and target
				// column follow.
				SweepCallSites<T>.ScatterSite.Target(SweepCallSites<T>.ScatterSite, typeof(VectorMath), offset, startRow, translation, targetCol, new_nodes, translation.size());
			}
		}
		return 0;
	}

	/// <summary>
	/// Same layering as AssembleContributions, fixed to three rows. For each layer, axis scaled by
	/// the fraction feeds rotation.ComputeFromVector. Each node's offset from origin is then
	/// combined with rotation.ExponentialMatrix into rotated, which starts as a copy of origin, and
	/// stored at column value + layer*nodeCount.
	/// </summary>
	public static int AssembleSourceTerms<T>(Dictionary<uint, uint> node_map, vector_fixed<T> origin, vector_fixed<T> axis, uint n_layers, double rate, double limit, dense2D<T> new_nodes) where T : new()
	{
		uint nnn = new_nodes.cols();
		uint layer;
		vector_fixed<T> rotated;
		uint nodeCount = Convert.ToUInt32(node_map.Count);
		double fraction;
		uint key;
		uint targetIndex;
		vector_fixed<T> relative;
		vector_fixed<T> scaledAxis;
		RodriguesRotation<T> rotation;
		uint newCount = nnn + n_layers * nodeCount;
		key = 0u;
		targetIndex = 0u;
		relative = new vector_fixed<T>(3u);
		scaledAxis = new vector_fixed<T>(3u);
		rotated = new vector_fixed<T>(3u);
		rotation = new RodriguesRotation<T>();
		if (node_map.Count == 0 || n_layers == 0)
		{
			return 0;
		}
		double position;
		double step;
		object zero = 0.0;
		if (FillCallSites<T>.ZeroTestSite == null)
		{
			FillCallSites<T>.ZeroTestSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(EdgeMeshBuilder), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		if (FillCallSites<T>.NotSite == null)
		{
			FillCallSites<T>.NotSite = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Not, typeof(EdgeMeshBuilder), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		if (FillCallSites<T>.ResizeSite == null)
		{
			FillCallSites<T>.ResizeSite = CallSite<Func<CallSite, dense2D<T>, int, uint, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100423830), null, typeof(EdgeMeshBuilder), new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		object resized = FillCallSites<T>.ResizeSite.Target(FillCallSites<T>.ResizeSite, new_nodes, 3, newCount, zero);
		if (FillCallSites<T>.ZeroTestSite.Target(FillCallSites<T>.ZeroTestSite, FillCallSites<T>.NotSite.Target(FillCallSites<T>.NotSite, resized)))
		{
			return -199;
		}
		step = 1.0 / n_layers;
		for (layer = 0u; layer < n_layers; layer++)
		{
			fraction = position = (layer + 1u) * step;
			if (rate > 0.0 && limit > 0.0)
			{
				fraction = SamplerBase.ParameterAtFraction(position, rate, limit);
			}
			object angle = fraction;
			if (FillCallSites<T>.ConvertSite == null)
			{
				// Converts the boxed double fraction to T at run time, so T must accept a
				// conversion from double.
				FillCallSites<T>.ConvertSite = CallSite<Func<CallSite, object, T>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(EdgeMeshBuilder)));
			}
			VectorMath.ApplyScalarToVector<T>(FillCallSites<T>.ConvertSite.Target(FillCallSites<T>.ConvertSite, angle), axis, scaledAxis);
			rotation.ComputeFromVector(scaledAxis);
			uint targetCol;
			foreach (KeyValuePair<uint, uint> item in node_map)
			{
				key = item.Key;
				targetIndex = item.Value + layer * nodeCount;
				VectorMath.SubtractVectorFromDense<T>(new_nodes.data_col(Convert.ToUInt32(key)), new_nodes, 0u, origin, 0u, relative);
				// rotated is reset to origin for each node, so no result carries over between
				// nodes.
				VectorMath.CopyVectorToVector<T, T>(origin, rotated);
				MatrixAlgorithms.DispatchFixedSolve<T>(rotation.ExponentialMatrix, relative, rotated, 1);
				targetCol = new_nodes.data_col(Convert.ToUInt32(targetIndex));
				VectorMath.CopyVector3ToDense<T>(0u, rotated, targetCol, new_nodes);
			}
		}
		return 0;
	}

	/// <summary>
	/// Maps grid position (node in 0..n_rows, this_row in 0..n_cols) to a point index. Boundary
	/// points are read from parent, which runs along this_row 0, then node n_rows, then this_row
	/// n_cols backwards, then node 0 backwards. Interior points count from n_cols_1 with this_row
	/// varying fastest. With n_rows 3 and n_cols 2, (2,2) reads parent[6], (0,1) reads parent[9]
	/// and (2,1) gives n_cols_1 + 1.
	/// </summary>
	public static uint GetNodeIndex<V>(uint node, uint this_row, uint n_rows, uint n_cols, uint n_cols_1, dense1D<V> parent) where V : new()
	{
		uint result;
		object d;
		// This test must come first, since corner (0,0) in the node 0 branch would read
		// parent[2(n_rows + n_cols)], past the loop; the other corners get the same entry from
		// either matching branch.
		if (this_row == 0)
		{
			d = parent[Convert.ToUInt32(node)];
			if (NodeIndexCallSites<V>.FirstIndexSite == null)
			{
				NodeIndexCallSites<V>.FirstIndexSite = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(EdgeMeshBuilder)));
			}
			// Each boundary entry is converted to uint at run time, so V needs a conversion to
			// uint.
			result = NodeIndexCallSites<V>.FirstIndexSite.Target(NodeIndexCallSites<V>.FirstIndexSite, d);
		}
		else if (node == n_rows)
		{
			d = parent[Convert.ToUInt32(n_rows + this_row)];
			if (NodeIndexCallSites<V>.SecondIndexSite == null)
			{
				NodeIndexCallSites<V>.SecondIndexSite = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(EdgeMeshBuilder)));
			}
			result = NodeIndexCallSites<V>.SecondIndexSite.Target(NodeIndexCallSites<V>.SecondIndexSite, d);
		}
		else if (this_row == n_cols)
		{
			d = parent[Convert.ToUInt32(2u * n_rows + n_cols - node)];
			if (NodeIndexCallSites<V>.ThirdIndexSite == null)
			{
				NodeIndexCallSites<V>.ThirdIndexSite = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(EdgeMeshBuilder)));
			}
			result = NodeIndexCallSites<V>.ThirdIndexSite.Target(NodeIndexCallSites<V>.ThirdIndexSite, d);
		}
		else if (node == 0)
		{
			d = parent[Convert.ToUInt32(2u * (n_rows + n_cols) - this_row)];
			if (NodeIndexCallSites<V>.FourthIndexSite == null)
			{
				NodeIndexCallSites<V>.FourthIndexSite = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(EdgeMeshBuilder)));
			}
			result = NodeIndexCallSites<V>.FourthIndexSite.Target(NodeIndexCallSites<V>.FourthIndexSite, d);
		}
		else
		{
			// node - 1 and this_row - 1 cannot wrap here, as the earlier branches removed node 0
			// and this_row 0.
			result = n_cols_1 + (node - 1) * (n_cols - 1) + this_row - 1;
		}
		return result;
	}

	/// <summary>
	/// Sets the point at (node, this_row) by the bilinearly blended (Coons) formula with u =
	/// node/n_rows and v = this_row/n_cols. The four edge points at the same u or v are added with
	/// linear weights and the four corners subtracted bilinearly. Boundary and corner columns must
	/// already hold coordinates. At u = v = 0.5 each edge weighs 0.5 and each corner -0.25,
	/// totalling 1.
	/// </summary>
	public static void AssembleWeights3<T, V>(uint node, uint this_row, uint n_rows, uint n_cols, uint n_cols_1, dense1D<V> parent, dense2D<T> output) where T : new() where V : new()
	{
		vector_fixed<T> weighted = new vector_fixed<T>(3u);
		double nodeRatio = (double)node / (double)n_rows;
		double rowRatio = (double)this_row / (double)n_cols;
		uint corner00 = GetNodeIndex(0u, 0u, n_rows, n_cols, n_cols_1, parent);
		uint corner10 = GetNodeIndex(n_rows, 0u, n_rows, n_cols, n_cols_1, parent);
		uint corner11 = GetNodeIndex(n_rows, n_cols, n_rows, n_cols, n_cols_1, parent);
		uint corner01 = GetNodeIndex(0u, n_cols, n_rows, n_cols, n_cols_1, parent);
		uint bottom = GetNodeIndex(node, 0u, n_rows, n_cols, n_cols_1, parent);
		uint right = GetNodeIndex(n_rows, this_row, n_rows, n_cols, n_cols_1, parent);
		uint top = GetNodeIndex(node, n_cols, n_rows, n_cols, n_cols_1, parent);
		uint left = GetNodeIndex(0u, this_row, n_rows, n_cols, n_cols_1, parent);
		uint center = GetNodeIndex(node, this_row, n_rows, n_cols, n_cols_1, parent);
		// Terms gather in weighted and reach output only in the final copy, so a center that is
		// itself a boundary column is read before it is written.
		VectorMath.AddScaledTriple(1.0 - rowRatio, output.data_col(Convert.ToUInt32(bottom)), output, 0u, weighted);
		VectorMath.AddScaledTriple(nodeRatio, output.data_col(Convert.ToUInt32(right)), output, 0u, weighted);
		VectorMath.AddScaledTriple(rowRatio, output.data_col(Convert.ToUInt32(top)), output, 0u, weighted);
		VectorMath.AddScaledTriple(1.0 - nodeRatio, output.data_col(Convert.ToUInt32(left)), output, 0u, weighted);
		VectorMath.AddScaledTriple(-(1.0 - nodeRatio) * (1.0 - rowRatio), output.data_col(Convert.ToUInt32(corner00)), output, 0u, weighted);
		VectorMath.AddScaledTriple(-nodeRatio * (1.0 - rowRatio), output.data_col(Convert.ToUInt32(corner10)), output, 0u, weighted);
		VectorMath.AddScaledTriple(-nodeRatio * rowRatio, output.data_col(Convert.ToUInt32(corner11)), output, 0u, weighted);
		VectorMath.AddScaledTriple(-(1.0 - nodeRatio) * rowRatio, output.data_col(Convert.ToUInt32(corner01)), output, 0u, weighted);
		VectorMath.CopyVector3ToDense(0u, weighted, output.data_col(Convert.ToUInt32(center)), output);
	}

	/// <summary>
	/// Same blend as AssembleWeights3 for two-component points.
	/// </summary>
	public static void AssembleWeights2<T, V>(uint node, uint this_row, uint n_rows, uint n_cols, uint n_cols_1, dense1D<V> parent, dense2D<T> output) where T : new() where V : new()
	{
		vector_fixed<T> weighted = new vector_fixed<T>(2u);
		double nodeRatio = (double)node / (double)n_rows;
		double rowRatio = (double)this_row / (double)n_cols;
		uint corner00 = GetNodeIndex(0u, 0u, n_rows, n_cols, n_cols_1, parent);
		uint corner10 = GetNodeIndex(n_rows, 0u, n_rows, n_cols, n_cols_1, parent);
		uint corner11 = GetNodeIndex(n_rows, n_cols, n_rows, n_cols, n_cols_1, parent);
		uint corner01 = GetNodeIndex(0u, n_cols, n_rows, n_cols, n_cols_1, parent);
		uint bottom = GetNodeIndex(node, 0u, n_rows, n_cols, n_cols_1, parent);
		uint right = GetNodeIndex(n_rows, this_row, n_rows, n_cols, n_cols_1, parent);
		uint top = GetNodeIndex(node, n_cols, n_rows, n_cols, n_cols_1, parent);
		uint left = GetNodeIndex(0u, this_row, n_rows, n_cols, n_cols_1, parent);
		uint center = GetNodeIndex(node, this_row, n_rows, n_cols, n_cols_1, parent);
		VectorMath.AccumulateScaledFromDense2D(1.0 - rowRatio, output.data_col(Convert.ToUInt32(bottom)), output, 0u, weighted);
		VectorMath.AccumulateScaledFromDense2D(nodeRatio, output.data_col(Convert.ToUInt32(right)), output, 0u, weighted);
		VectorMath.AccumulateScaledFromDense2D(rowRatio, output.data_col(Convert.ToUInt32(top)), output, 0u, weighted);
		VectorMath.AccumulateScaledFromDense2D(1.0 - nodeRatio, output.data_col(Convert.ToUInt32(left)), output, 0u, weighted);
		VectorMath.AccumulateScaledFromDense2D(-(1.0 - nodeRatio) * (1.0 - rowRatio), output.data_col(Convert.ToUInt32(corner00)), output, 0u, weighted);
		VectorMath.AccumulateScaledFromDense2D(-nodeRatio * (1.0 - rowRatio), output.data_col(Convert.ToUInt32(corner10)), output, 0u, weighted);
		VectorMath.AccumulateScaledFromDense2D(-nodeRatio * rowRatio, output.data_col(Convert.ToUInt32(corner11)), output, 0u, weighted);
		VectorMath.AccumulateScaledFromDense2D(-(1.0 - nodeRatio) * rowRatio, output.data_col(Convert.ToUInt32(corner01)), output, 0u, weighted);
		VectorMath.CopyVectorToDense2D(0u, weighted, output.data_col(Convert.ToUInt32(center)), output);
	}

	/// <summary>
	/// Any dims other than 2 or 3 writes nothing.
	/// </summary>
	public static void AssembleByDimension<T, V>(uint node, uint this_row, uint n_rows, uint n_cols, uint n_cols_1, dense1D<V> parent, dense2D<T> output, uint dims) where T : new() where V : new()
	{
		if (dims == 2)
		{
			AssembleWeights2(node, this_row, n_rows, n_cols, n_cols_1, parent, output);
		}
		if (dims == 3)
		{
			AssembleWeights3(node, this_row, n_rows, n_cols, n_cols_1, parent, output);
		}
	}

	/// <summary>
	/// Call sites for AssembleContributions, built on first use and kept per element type, since
	/// each closed generic type has its own static fields.
	/// </summary>
	private static class SweepCallSites<T0> where T0 : new()
	{
		public static CallSite<Func<CallSite, dense2D<T0>, uint, uint, object, object>> FillSite;

		public static CallSite<Func<CallSite, object, object>> NegateSite;

		public static CallSite<Func<CallSite, object, bool>> TruthSite;

		public static CallSite<Action<CallSite, Type, object, uint, vector_fixed<T0>, uint, dense2D<T0>, uint>> ScatterSite;
	}

	/// <summary>
	/// Call sites for AssembleSourceTerms, cached per T the same way.
	/// </summary>
	private static class FillCallSites<T0> where T0 : new()
	{
		public static CallSite<Func<CallSite, dense2D<T0>, int, uint, object, object>> ResizeSite;

		public static CallSite<Func<CallSite, object, object>> NotSite;

		public static CallSite<Func<CallSite, object, bool>> ZeroTestSite;

		public static CallSite<Func<CallSite, object, T0>> ConvertSite;
	}

	/// <summary>
	/// Call sites for GetNodeIndex's four boundary branches, cached per V.
	/// </summary>
	private static class NodeIndexCallSites<T0> where T0 : new()
	{
		public static CallSite<Func<CallSite, object, uint>> FirstIndexSite;

		public static CallSite<Func<CallSite, object, uint>> SecondIndexSite;

		public static CallSite<Func<CallSite, object, uint>> ThirdIndexSite;

		public static CallSite<Func<CallSite, object, uint>> FourthIndexSite;
	}
}
