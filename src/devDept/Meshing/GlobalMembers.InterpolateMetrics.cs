using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace devDept.Meshing
{
	public static partial class GlobalMembers
	{
		/// <summary>
		/// Returns 0 on success or when there is nothing to do, and a negative code on bad input.
		/// </summary>
		public static int extrude_spiral<T, V>(dense2D<T> pos, dense2D<V> connect2D, vector_fixed<T> C, vector_fixed<T> R, vector_fixed<T> TT, uint N1, dense2D<V> connect3D)
			where T : new()
			where V : new()
		{
			if (N1 == 0)
			{
				return 0;
			}

			var step = VectorMath2.Length(TT) / N1;

			return extrude_spiral(pos, connect2D, C, R, TT, step, step, false, connect3D);
		}
		public static int extrude_spiral<T, V>(dense2D<T> pos, dense2D<V> connect2D, vector_fixed<T> C, vector_fixed<T> R, vector_fixed<T> TT, double h0, double h1, bool force_even, dense2D<V> connect3D)
			where T : new()
			where V : new()
		{
			uint start_col = connect3D.cols(), pos_start_col = pos.cols();

			// number of repetition along arc-length if force_even = false, otherwise
			// along half arc-length starting with two layers

			uint step = force_even ? ((uint)(2)) : ((uint)(1));

			var connect_map = new Dictionary<uint, uint>();

			if (connect2D.empty())
			{
				return 0;
			}

			if (!MeshArrayHelpers.ValidateElements(connect2D, element_type.CM2_FACE_MIX, pos_start_col))
			{
				return -2;
			}

			if (h0 <= 0)
			{
				return -5;
			}

			if (h1 <= 0)
			{
				return -6;
			}

			if (!connect3D.empty())
			{
				// When connect3D is not empty, its rows must match wedge (6) or hexahedron (8)
				// output.
				if (connect3D.rows() != 6 && connect3D.rows() != 8)
				{
					return -8;
				}
			}

			// node re-numbering for the 2D elements
			RenumberNodes(connect2D, pos_start_col, connect_map);

			uint ms = System.Convert.ToUInt32(SamplerBase.RoundToMultiple(SamplerBase.val(VectorMath2.Length(TT), h0, h1, false), step));

			int retval = EliminateRows(connect2D, connect_map, ms, connect3D);

			// New nodes: each layer's copy is rotated about C by R scaled with the layer's
			// fraction, then moved along TT by the same fraction.
			if (retval == 0)
			{
				retval = EdgeMeshBuilder.AssembleSourceTerms<T>(connect_map, C, R, ms, h0, h1, pos);
			}

			if (retval == 0)
			{
				uint num_nodes = (uint)connect_map.Count;
				for (uint layer = 0; layer < ms; layer++)
				{
					double fraction = SamplerBase.ParameterAtFraction((layer + 1.0) / ms, h0, h1);
					foreach (KeyValuePair<uint, uint> item in connect_map)
					{
						VectorMath.AddScaledVector<T>(fraction, 0u, TT, pos.data_col(item.Value + layer * num_nodes), pos);
					}
				}
			}

			if (retval != 0)
			{
				// in case of error case
				connect3D.resize(connect3D.rows(), start_col);
				pos.resize(pos.rows(), pos_start_col);
			}

			return retval;
		}
		/// <summary>
		/// Builds the identity list 0..P.cols()-1, so that metrics are computed at every node.
		/// </summary>
		public static int interpolate_metrics<T, V>(dense2D<T> P, dense2D<V> C, dense2D<V> VV, dense1D<V> A, dense1D<T> M, bool invalid_metrics_only)
			where T : new()
			where V : new()
		{
			dense1D<V> nodes = new dense1D<V>(P.cols());
			DenseAlgorithms.FillIndexed(nodes, 0, nodes.end());

			// assign identity numbering to nodes
			return interpolate_metrics(P, C, VV, A, M, nodes, invalid_metrics_only);
		}
		/// <summary>
		/// Scalar metric form: M holds one value per node. Error codes follow the order of the
		/// checks, so the first failed check decides the result.
		/// </summary>
		public static int interpolate_metrics<T, V>(dense2D<T> P, dense2D<V> C, dense2D<V> VV, dense1D<V> A, dense1D<T> M, dense1D<V> nodes, bool invalid_metrics_only)
			where T : new()
			where V : new()
		{
			uint ncols_P = P.cols();
			if (nodes.empty())
			{	// no nodes for which metrics are to be computed
				return 0;
			}

			if (P.rows() != 3)
			{
				return -1;
			}

			if (C.rows() != 4)
			{
				return -2;
			}

			if (VV.rows() != 4)
			{
				return -3;
			}

			if (C.cols() != VV.cols())
			{
				return -3;
			}

			if (A.GetRowCount() != ncols_P)
			{
				return -4;
			}

			if (M.GetRowCount() != ncols_P)
			{
				return -5;
			}


			if (!MeshArrayHelpers.AllTruthyWithOffset(nodes, ncols_P))
			{
				return -6;
			}

			SegmentSampler cache = new SegmentSampler(3);

			ResizableVector<T> hm = new ResizableVector<T>(M, cache);

			DenseSolver3.InterpolateMissingValues(P, C, VV, A, hm, nodes, invalid_metrics_only);

			return 0;
		}

		private static void InterpolateMetricField<T, V>(dense2D<T> P, dense2D<V> C, dense2D<V> VV, dense1D<V> A, ResizableVector<T> hm, dense1D<V> nodes, bool invalid_metrics_only)
			where T : new()
			where V : new()
		{
			uint num_to_interpolate = P.cols();
		}

		public static int interpolate_metrics<T, V>(dense2D<T> P, dense2D<V> C, dense2D<V> VV, dense1D<V> A, dense2D<T> M, bool invalid_metrics_only)
			where T : new()
			where V : new()
		{
			dense1D<V> nodes = new dense1D<V>(P.cols());
			DenseAlgorithms.FillIndexed(nodes, 0, nodes.end());

			// assign identity numbering to nodes
			return interpolate_metrics(P, C, VV, A, M, nodes, invalid_metrics_only);
		}

		/// <summary>
		/// Tensor metric form: each column of M holds the 6 components of a symmetric 3×3 metric,
		/// one column per node.
		/// </summary>
		public static int interpolate_metrics<T, V>(dense2D<T> P, dense2D<V> C, dense2D<V> VV, dense1D<V> A, dense2D<T> M, dense1D<V> nodes, bool invalid_metrics_only)
			where T : new()
			where V : new()
		{
			uint ncols_P = P.cols();
			if (nodes.empty())
			{	// no nodes for which metrics are to be computed
				return 0;
			}

			if (P.rows() != 3)
			{
				return -1;
			}

			if (C.rows() != 4)
			{
				return -2;
			}

			if (VV.rows() != 4)
			{
				return -3;
			}

			if (C.cols() != VV.cols())
			{
				return -3;
			}

			if (A.GetRowCount() != ncols_P)
			{
				return -4;
			}

			if (M.cols() != ncols_P)
			{
				return -5;
			}

			if (M.rows() != 6)
			{
				return -5;
			}


			if (!MeshArrayHelpers.AllTruthyWithOffset(nodes, ncols_P))
			{
				return -6;
			}

			InterpolateMetricTensors(P, C, VV, A, M, nodes, invalid_metrics_only);

			return 0;
		}

		/// <summary>
		/// Tensor counterpart of DenseSolver3.InterpolateMissingValues: the 6 components of a
		/// node's column are interpolated linearly in the containing background tetrahedron, or
		/// copied from the nearest node. With invalid_metrics_only, a column whose components are
		/// all finite and not all zero is kept.
		/// </summary>
		private static void InterpolateMetricTensors<T, V>(dense2D<T> P, dense2D<V> C, dense2D<V> VV, dense1D<V> A, dense2D<T> M, dense1D<V> nodes, bool invalid_metrics_only)
			where T : new()
			where V : new()
		{
			MeshElementIndex<T, V> index = new MeshElementIndex<T, V>(P, C, VV, A);
			vector_fixed<T> point = new vector_fixed<T>(3);
			vector_fixed<T> weights = new vector_fixed<T>(3);
			ConvergenceFlag flag = new ConvergenceFlag(new UnsignedCounter(1), 4);
			dynamic invalid = uint.MaxValue;
			double[] tensor = new double[6];

			index.ComputeSeedRange();
			for (uint k = 0; k < nodes.GetRowCount(); k++)
			{
				dynamic entry = nodes.getAt(k);
				uint node = entry;
				if (A[node] != invalid)
				{
					continue;
				}
				if (invalid_metrics_only)
				{
					bool valid = false;
					for (uint r = 0; r < 6; r++)
					{
						double component = System.Convert.ToDouble(M.getAt(r, node));
						if (double.IsNaN(component) || double.IsInfinity(component))
						{
							valid = false;
							break;
						}
						valid |= component != 0.0;
					}
					if (valid)
					{
						continue;
					}
				}
				uint element = invalid;
				VectorMath.CopyDenseToVector3<T>(P.data_col(node), P, 0, point);
				if (index.FindElementContaining(point, ref element, weights, 0.000001, true, flag))
				{
					// weights are those of the first three corners; the fourth takes the rest.
					double w0 = System.Convert.ToDouble(weights[0]), w1 = System.Convert.ToDouble(weights[1]), w2 = System.Convert.ToDouble(weights[2]);
					double[] w = { w0, w1, w2, 1.0 - w0 - w1 - w2 };
					for (uint r = 0; r < 6; r++)
					{
						tensor[r] = 0.0;
						for (uint corner = 0; corner < 4; corner++)
						{
							uint source = System.Convert.ToUInt32(C.getAt(corner, element));
							tensor[r] += w[corner] * System.Convert.ToDouble(M.getAt(r, source));
						}
					}
				}
				else
				{
					uint nearest = index.FindClosestNode(point);
					if (nearest == invalid)
					{
						continue;
					}
					for (uint r = 0; r < 6; r++)
					{
						tensor[r] = System.Convert.ToDouble(M.getAt(r, nearest));
					}
				}
				for (uint r = 0; r < 6; r++)
				{
					dynamic component = tensor[r];
					M.insertAt(r, node, (T)component);
				}
			}
		}

		/// <summary>
		/// Reverses the orientation of 4-node tetrahedra in place. Accepts only 4-row arrays; an
		/// empty array returns 0 before the row count is checked.
		/// </summary>
		public static int flip_TH4<V>(dense2D<V> connect)
			where V : new()
		{
			uint num_elem = connect.cols();
			uint rows = connect.rows(), ld = connect.ld();

			if (num_elem == 0)
			{
				return 0;
			}

			if (rows != 4)
			{
				return -1;
			}

			// Swapping nodes 1 and 2 of each column reverses the orientation; columns are ld
			// apart in storage.
			uint j = connect.begin();
			while (j < connect.end())
			{
				DenseAlgorithms.SwapElements<V>(j + 1, j + 2, connect);
				j += ld;
			}

			return 0;
		}

		/// <summary>
		/// Returns 0 when there are no elements or no subdivision is requested. Error codes -1 to
		/// -12 point to the first invalid argument.
		/// </summary>
		public static int convert_mixed<T, V>(dense2D<T> pos, dense2D<V> connectH8, dense2D<V> connectW6, dense2D<V> connectP5, dense2D<V> connectT4, uint Ne, uint Nfq, uint Nft, uint Nhi, uint Nwi, uint Npi, uint Nti, 
			dense2D<V> connectBQ, dense2D<V> connectBT, dense2D<V> connectE)
			where T : new()
			where V : new()
		{
			uint num_hexa = connectH8.cols();
			uint num_wedge = connectW6.cols();
			uint num_pyramid = connectP5.cols();
			uint num_tetra = connectT4.cols();

			uint num_rows = pos.rows();
			uint num_nodes_init = pos.cols();
			uint new_node = num_nodes_init;

			var num_quad_per_side = System.Convert.ToUInt32(System.Math.Sqrt(Nfq));
			var num_hexa_per_side = System.Convert.ToUInt32(System.Math.Pow(Nhi, 1.0 / 3));

			var edges = new Edge<V>();
			var faces = new DynamicPredicates<V>();
			var tetra = new TetrahedronElement<V>();
			var edge_map = new Dictionary<Edge<V>, uint>(new Edge<V>.EdgeHashTable(8));
			var face_map = new Dictionary<DynamicPredicates<V>, uint>(new DynamicPredicates<V>.HashTableComparer(8));
			var quad_map = new Dictionary<DynamicPredicates<V>, uint>(new DynamicPredicates<V>.HashTableComparer(8));

			if (num_hexa + num_wedge + num_pyramid + num_tetra == 0)
			{
				return 0;
			}

			if (Ne + Nfq + Nft + Nhi + Nwi + Npi + Nti == 0)
			{
				return 0;
			}

			if (pos.rows() != 3)
			{
				return -1;
			}

			if (!MeshArrayHelpers.ValidateElements(connectH8, element_type.CM2_HEXA8, num_nodes_init))
			{
				return -2;
			}

			if (!MeshArrayHelpers.ValidateElements(connectW6, element_type.CM2_WEDGE6, num_nodes_init))
			{
				return -3;
			}

			if (!MeshArrayHelpers.ValidateElements(connectP5, element_type.CM2_PYRAMID5, num_nodes_init))
			{
				return -4;
			}

			if (!MeshArrayHelpers.ValidateElements(connectT4, element_type.CM2_TETRA4, num_nodes_init))
			{
				return -5;
			}

			if (Nft != 0 && Nft != 1 && Nft != 3)
			{
				return -7;
			}

			if (num_quad_per_side * num_quad_per_side != Nfq)
			{
				return -8;
			}

			if (num_hexa_per_side * num_hexa_per_side * num_hexa_per_side != Nhi)
			{
				return -9;
			}

			if (Nwi != 0 && Nwi != 1)
			{
				return -10;
			}

			if (Nti != 0 && Nti != 1 && Nti != 4)
			{
				return -12;
			}

			if (!connectBQ.empty())
			{
				// A boundary quad column holds its 4 corners, 4·Ne edge nodes and Nfq interior
				// nodes. For example, Ne = 2 and Nfq = 4 give 16 rows.
				if (connectBQ.rows() != 4 + 4 * Ne + Nfq)
				{
					return -7;
				}

				if (!MeshArrayHelpers.CheckColumnsValid(connectBQ, num_nodes_init))
				{
					return -7;
				}
			}

			if (!connectBT.empty())
			{
				// A boundary triangle column holds 3 corners, 3·Ne edge nodes and Nft interior
				// nodes.
				if (connectBT.rows() != 3 + 3 * Ne + Nft)
				{
					return -8;
				}

				if (!MeshArrayHelpers.CheckColumnsValid(connectBT, num_nodes_init))
				{
					return -8;
				}
			}

			if (!connectE.empty())
			{
				// An edge column holds 2 end nodes followed by Ne interior nodes.
				if (connectE.rows() != 2 + Ne)
				{
					return -9;
				}

				if (!MeshArrayHelpers.CheckColumnsValid(connectE, num_nodes_init))
				{
					return -9;
				}
			}

			ContourExtractor.FillMeshColumns(connectE, Ne, edge_map, edges);
			ContourExtractor.FillMeshColumns(connectBT, Ne, edge_map, faces);
			BuildNodeIndex(connectBT, Ne, face_map, faces);

			if (Ne > 0)
			{
				// This can advance new_node: each edge that receives Ne nodes gets its node
				// indices here, before any array is resized.
				ContourExtractor.AssignNodeIndices(connectT4, Ne, ref new_node, edge_map, tetra);
				NumberSides(connectH8, HexaEdges, Ne, ref new_node, edge_map);
				NumberSides(connectW6, WedgeEdges, Ne, ref new_node, edge_map);
				NumberSides(connectP5, PyramidEdges, Ne, ref new_node, edge_map);
			}

			// Face nodes are numbered next, so that pos below grows by them too.
			NumberSides(connectT4, TetraTriangles, Nft, ref new_node, face_map);
			NumberSides(connectW6, WedgeTriangles, Nft, ref new_node, face_map);
			NumberSides(connectP5, PyramidTriangles, Nft, ref new_node, face_map);
			NumberSides(connectH8, HexaQuads, Nfq, ref new_node, quad_map);
			NumberSides(connectW6, WedgeQuads, Nfq, ref new_node, quad_map);
			NumberSides(connectP5, PyramidQuads, Nfq, ref new_node, quad_map);

			dynamic double0 = 0.0;

			bool success =
					connectH8.resize(8 + 12 * Ne + 6 * Nfq + Nhi, num_hexa) &&
					connectW6.resize(6 + 9 * Ne + 2 * Nft + 3 * Nfq + Nwi, num_wedge) &&
					connectP5.resize(5 + 8 * Ne + 4 * Nft + Nfq + Npi, num_pyramid) &&
					connectT4.resize(4 + 6 * Ne + 4 * Nft + Nti, num_tetra) &&
					pos.resize(num_rows, new_node + Nhi * num_hexa + Nwi * num_wedge + Npi * num_pyramid + Nti * num_tetra, double0)
					;

			if (!success)
			{
				// On any resize failure, the row counts and node count are put back to the values
				// seen on entry and -199 is returned, so callers do not get partly grown arrays.
				connectH8.resize(8, num_hexa);
				connectW6.resize(6, num_wedge);
				connectP5.resize(5, num_pyramid);
				connectT4.resize(4, num_tetra);
				pos.resize(num_rows, num_nodes_init);
				return -199;
			}

			ApplyWeightedSegments<T, V>(pos, Ne, num_nodes_init, edge_map);
			ProcessColumns<V>(edge_map, Ne, connectT4, tetra);
			RegisterFaceKeys<V>(connectT4, Ne, Nft, face_map, tetra);

			// Each column holds its vertices, Ne nodes per edge, Nft per triangle, Nfq per
			// quadrangle, then its interior nodes; interior ids follow the face nodes, hexahedra
			// first, in the order of the pos resize above.
			FillSides<T, V>(pos, connectH8, HexaEdges, Ne, 8, edge_map, num_nodes_init);
			FillSides<T, V>(pos, connectW6, WedgeEdges, Ne, 6, edge_map, num_nodes_init);
			FillSides<T, V>(pos, connectP5, PyramidEdges, Ne, 5, edge_map, num_nodes_init);
			FillSides<T, V>(pos, connectT4, TetraTriangles, Nft, 4 + 6 * Ne, face_map, num_nodes_init);
			FillSides<T, V>(pos, connectW6, WedgeTriangles, Nft, 6 + 9 * Ne, face_map, num_nodes_init);
			FillSides<T, V>(pos, connectP5, PyramidTriangles, Nft, 5 + 8 * Ne, face_map, num_nodes_init);
			FillSides<T, V>(pos, connectH8, HexaQuads, Nfq, 8 + 12 * Ne, quad_map, num_nodes_init);
			FillSides<T, V>(pos, connectW6, WedgeQuads, Nfq, 6 + 9 * Ne + 2 * Nft, quad_map, num_nodes_init);
			FillSides<T, V>(pos, connectP5, PyramidQuads, Nfq, 5 + 8 * Ne + 4 * Nft, quad_map, num_nodes_init);
			PlaceInteriorNodes<T, V>(pos, connectH8, 8, Nhi, new_node);
			PlaceInteriorNodes<T, V>(pos, connectW6, 6, Nwi, new_node + Nhi * num_hexa);
			PlaceInteriorNodes<T, V>(pos, connectP5, 5, Npi, new_node + Nhi * num_hexa + Nwi * num_wedge);
			EmitInteriorNodes<T, V>(pos, connectT4, Ne, Nfq, Nft, Nti, new_node + Nhi * num_hexa + Nwi * num_wedge + Npi * num_pyramid, tetra);

			return 0;
		}

		/// <summary>
		/// This writes interior node data into each tetrahedron column. It does nothing when Nti is
		/// 0.
		/// </summary>
		private static void EmitInteriorNodes<T, V>(dense2D<T> pos, dense2D<V> connect, uint Ne, uint Nfq, uint Nft, uint Nti, uint new_node, object tetra)
			where T : new()
			where V : new()
		{
			var num_cells = connect.cols();

			uint num_vertices_per_tet = 4;

			if (Nti == 0)
			{	// no interior nodes
				return;
			}

			PlaceInteriorNodes<T, V>(pos, connect, num_vertices_per_tet, Nti, new_node);

			for (uint t = 0; t < num_cells; ++t)
			{
				uint cell_col = connect.data_col(t);

				object first = MemberAccessSites.ReadFirstMemberSite.Target(MemberAccessSites.ReadFirstMemberSite, tetra);
				object second = MemberAccessSites.ReadSecondMemberSite.Target(MemberAccessSites.ReadSecondMemberSite, first);

				MemberAccessSites.WriteMemberSite.Target(MemberAccessSites.WriteMemberSite, typeof(VectorMath), cell_col, second, num_vertices_per_tet);
			}
		}

		/// <summary>
		/// This registers the face keys of every tetrahedron in face_map, so that face nodes can be
		/// shared between neighbours. It does nothing when Nft is 0.
		/// </summary>
		private static void RegisterFaceKeys<V>(dense2D<V> connect, uint Ne, uint Nft, object face_map, object tetra)
			where V : new()
		{
			var num_cells = connect.cols();

			uint num_edges_per_tet = 6, num_vertices_per_tet = 4, num_faces_per_tet = 4;

			if (Nft == 0)
			{	// no face nodes
				return;
			}

			for (uint t = 0; t < num_cells; ++t)
			{
				uint cell_col = connect.data_col(t);

				// for each of the 4 faces
				for (uint face = 0; face < num_faces_per_tet; ++face)
				{
					// A fresh key is built for every face, so the keys of different faces never
					// share state.
					object key = new DynamicPredicates<V>();

					object first = SegmentSites<V>.ReadFirstSegmentSite.Target(SegmentSites<V>.ReadFirstSegmentSite, key);
					object second = SegmentSites<V>.ReadSecondSegmentSite.Target(SegmentSites<V>.ReadSecondSegmentSite, first);
					object third = SegmentSites<V>.ReadThirdSegmentSite.Target(SegmentSites<V>.ReadThirdSegmentSite, key);

					SegmentSites<V>.WriteSegmentSite.Target(SegmentSites<V>.WriteSegmentSite, typeof(TetrahedronElement<V>), face, cell_col, connect, second, third);

					// Face nodes start after the 4 vertices and the 6·Ne edge-node rows, with Nft
					// rows per face. For example, Ne = 1, Nft = 3 and face 2 give offset 4 + 6 + 6
					// = 16 within the column.
					SegmentSites<V>.WriteRangeSite.Target(SegmentSites<V>.WriteRangeSite, typeof(GlobalMembers), key, face_map, Nft, cell_col + num_vertices_per_tet + num_edges_per_tet * Ne + face * Nft);
				}
			}
		}

		/// <summary>
		/// Records a side the first time it is met: map[key] becomes offset, the first of the count
		/// slots it reserves. A side shared by two elements keeps the slots of the first one.
		/// </summary>
		private static void ReserveSlots(object key, object map, uint count, uint offset)
		{
			dynamic faces = map;
			dynamic face = key;
			if (!faces.ContainsKey(face))
			{
				faces[face] = offset;
			}
		}

		// Local sides by local vertex. The code fixes the vertex order only (bottom face, then the
		// top face or the apex); the rest follows the ordinary convention of HEXA20/27,
		// WEDGE15/18 and PYRAMID13/14: the edges of the bottom, of the top, then the rising ones;
		// the faces with outward normals, bottom, top, then the sides in the order of the bottom
		// edges. The tetrahedron's faces are those of TetrahedronElement.CopyFaceIndices (face t
		// opposite node t); its edges are TetrahedronElement's own.
		private static readonly uint[][] TetraTriangles = { new uint[] { 1, 2, 3 }, new uint[] { 2, 0, 3 }, new uint[] { 1, 3, 0 }, new uint[] { 2, 1, 0 } };

		private static readonly uint[][] HexaEdges = { new uint[] { 0, 1 }, new uint[] { 1, 2 }, new uint[] { 2, 3 }, new uint[] { 3, 0 }, new uint[] { 4, 5 }, new uint[] { 5, 6 },
			new uint[] { 6, 7 }, new uint[] { 7, 4 }, new uint[] { 0, 4 }, new uint[] { 1, 5 }, new uint[] { 2, 6 }, new uint[] { 3, 7 } };

		private static readonly uint[][] HexaQuads = { new uint[] { 0, 3, 2, 1 }, new uint[] { 4, 5, 6, 7 }, new uint[] { 0, 1, 5, 4 }, new uint[] { 1, 2, 6, 5 },
			new uint[] { 2, 3, 7, 6 }, new uint[] { 3, 0, 4, 7 } };

		private static readonly uint[][] WedgeEdges = { new uint[] { 0, 1 }, new uint[] { 1, 2 }, new uint[] { 2, 0 }, new uint[] { 3, 4 }, new uint[] { 4, 5 }, new uint[] { 5, 3 },
			new uint[] { 0, 3 }, new uint[] { 1, 4 }, new uint[] { 2, 5 } };

		private static readonly uint[][] WedgeTriangles = { new uint[] { 0, 2, 1 }, new uint[] { 3, 4, 5 } };

		private static readonly uint[][] WedgeQuads = { new uint[] { 0, 1, 4, 3 }, new uint[] { 1, 2, 5, 4 }, new uint[] { 2, 0, 3, 5 } };

		private static readonly uint[][] PyramidEdges = { new uint[] { 0, 1 }, new uint[] { 1, 2 }, new uint[] { 2, 3 }, new uint[] { 3, 0 }, new uint[] { 0, 4 }, new uint[] { 1, 4 },
			new uint[] { 2, 4 }, new uint[] { 3, 4 } };

		private static readonly uint[][] PyramidTriangles = { new uint[] { 0, 1, 4 }, new uint[] { 1, 2, 4 }, new uint[] { 2, 3, 4 }, new uint[] { 3, 0, 4 } };

		private static readonly uint[][] PyramidQuads = { new uint[] { 0, 3, 2, 1 } };

		/// <summary>
		/// The map key of a local side of the element whose column starts at cell_col: an edge for
		/// two nodes, a triangle for three. A quadrangle is keyed by the triangle of its smallest
		/// node and that node's two neighbours, which no other side of a conforming mesh has.
		/// </summary>
		private static object SideKey<V>(dense2D<V> connect, uint cell_col, uint[] side)
			where V : new()
		{
			uint first = 0;

			if (side.Length == 2)
			{
				var edge = new Edge<V>();
				edge.SetNode(0, connect.getAt(cell_col + side[0]));
				edge.SetNode(1, connect.getAt(cell_col + side[1]));
				return edge;
			}

			if (side.Length == 4)
			{
				for (uint k = 1; k < 4; ++k)
				{
					if (System.Convert.ToUInt32(connect.getAt(cell_col + side[k])) < System.Convert.ToUInt32(connect.getAt(cell_col + side[first])))
					{
						first = k;
					}
				}
				// start at the neighbour before the smallest node
				first += 3;
			}

			var triangle = new DynamicPredicates<V>();
			for (uint k = 0; k < 3; ++k)
			{
				triangle.nodes()[k] = connect.getAt(cell_col + side[(first + k) % side.Length]);
			}
			return triangle;
		}

		/// <summary>
		/// Numbers the nodes of the given sides of every element before any array grows, as
		/// ContourExtractor.AssignNodeIndices does for the edges of tetrahedra: a side met for the
		/// first time reserves count ids from new_node on; a side already in map, from an earlier
		/// element or a boundary table, keeps its own.
		/// </summary>
		private static void NumberSides<V>(dense2D<V> connect, uint[][] sides, uint count, ref uint new_node, object map)
			where V : new()
		{
			var num_cells = connect.cols();
			dynamic nodes = map;

			if (count == 0)
			{
				return;
			}

			for (uint t = 0; t < num_cells; ++t)
			{
				uint cell_col = connect.data_col(t);

				foreach (uint[] side in sides)
				{
					int known = nodes.Count;
					ReserveSlots(SideKey<V>(connect, cell_col, side), map, count, new_node);
					if (nodes.Count != known)
					{
						new_node += count;
					}
				}
			}
		}

		/// <summary>
		/// Writes the nodes numbered by NumberSides into the element columns, side s in the count
		/// rows from first_row + s * count. Edge nodes go through MergeSortedRange, as in
		/// ProcessColumns; their points come from ApplyWeightedSegments. Face nodes take the ids
		/// from map[key] on and, when they are new (num_nodes_init or above), their points are
		/// placed as on a boundary face: ContourExtractor.FillWeights on a triangle,
		/// InterpolateQuad (an n by n grid) on a quadrangle. A shared face is placed again by each
		/// of its elements; its ids keep the order of the first one.
		/// </summary>
		private static void FillSides<T, V>(dense2D<T> pos, dense2D<V> connect, uint[][] sides, uint count, uint first_row, object map, uint num_nodes_init)
			where T : new()
			where V : new()
		{
			var num_cells = connect.cols();
			dynamic nodes = map;
			var face = new dense2D<V>(4 + count, 1);
			var sizes = new ResizableVector<T>(new SegmentSampler(pos.rows()));

			if (count == 0)
			{
				return;
			}

			for (uint t = 0; t < num_cells; ++t)
			{
				uint cell_col = connect.data_col(t);

				for (uint s = 0; s < sides.Length; ++s)
				{
					object key = SideKey<V>(connect, cell_col, sides[s]);
					uint start = cell_col + first_row + s * count;

					if (sides[s].Length == 2)
					{
						MergeSortedRange<V>((Edge<V>)key, map, count, start, connect);
						continue;
					}

					dynamic side_key = key;
					uint node = nodes[side_key];
					for (uint k = 0; k < count; ++k)
					{
						dynamic id = node + k;
						connect.insert(start + k, (V)id);
					}

					if (node < num_nodes_init)
					{	// nodes of a boundary face, already in pos
						continue;
					}

					// The corners go into a one-column face table, where the placement also
					// writes the ids after them.
					for (uint k = 0; k < sides[s].Length; ++k)
					{
						face.insert(k, connect.getAt(cell_col + sides[s][k]));
					}
					if (sides[s].Length == 3)
					{
						ContourExtractor.FillWeights<T, V>(pos, 0u, face, 0u, count, node, sizes);
					}
					else
					{
						ContourExtractor.InterpolateQuad<T, V>(pos, 0u, face, 0u, (uint)Math.Sqrt(count), node, sizes);
					}
				}
			}
		}

		/// <summary>
		/// Interior nodes take the ids from first_node on, count per element, in the last count
		/// rows of its column. One node sits at the centroid. In a hexahedron the count is n^3 and
		/// the nodes form the n by n by n grid of its trilinear map (the ordinary convention, as
		/// InterpolateQuad on a quadrangle); elsewhere node k is drawn to vertex k, with weight
		/// 2 / (nv + 1) there and 1 / (nv + 1) on the other vertices (2/5 and 1/5 in a
		/// tetrahedron).
		/// </summary>
		private static void PlaceInteriorNodes<T, V>(dense2D<T> pos, dense2D<V> connect, uint nv, uint count, uint first_node)
			where T : new()
			where V : new()
		{
			var num_cells = connect.cols();
			uint num_rows = pos.rows();
			uint first_row = connect.rows() - count;
			uint n = (uint)Math.Round(Math.Pow(count, 1.0 / 3));
			var weights = new double[nv];

			for (uint t = 0; t < num_cells; ++t)
			{
				for (uint k = 0; k < count; ++k)
				{
					uint node = first_node + t * count + k;
					dynamic id = node;
					connect.insertAt(first_row + k, t, (V)id);
					for (uint v = 0; v < nv; ++v)
					{
						if (nv == 8)
						{	// grid point (x, y, z); vertices 0 to 3 at z = 0 and 4 to 7 above them
							double x = (k % n + 1.0) / (n + 1), y = (k / n % n + 1.0) / (n + 1), z = (k / (n * n) + 1.0) / (n + 1);
							weights[v] = (v % 4 == 1 || v % 4 == 2 ? x : 1 - x) * (v % 4 >= 2 ? y : 1 - y) * (v >= 4 ? z : 1 - z);
						}
						else
						{
							weights[v] = count == 1 ? 1.0 / nv : (v == k ? 2.0 : 1.0) / (nv + 1);
						}
					}
					for (uint r = 0; r < num_rows; ++r)
					{
						double sum = 0.0;
						for (uint v = 0; v < nv; ++v)
						{
							sum += weights[v] * System.Convert.ToDouble(pos.getAt(r, System.Convert.ToUInt32(connect.getAt(v, t))));
						}
						dynamic coordinate = sum;
						pos.insertAt(r, node, (T)coordinate);
					}
				}
			}
		}

		#region Nested type: MemberAccessSites

		/// <summary>
		/// Late-bound call sites, created once and reused by the dynamic member reads and writes
		/// above.
		/// </summary>
		private static class MemberAccessSites
		{
			public static readonly CallSite<Action<CallSite, Type, uint, object, uint>> WriteMemberSite =
				CallSite<Action<CallSite, Type, uint, object, uint>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414529), null, typeof(GlobalMembers), new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
				}));

			public static readonly CallSite<Func<CallSite, object, object>> ReadSecondMemberSite =
				CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404111), null, typeof(GlobalMembers), new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));

			public static readonly CallSite<Func<CallSite, object, object>> ReadFirstMemberSite =
				CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414556), null, typeof(GlobalMembers), new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
		}
		#endregion
		#region Nested type: SegmentSites

		/// <summary>
		/// Per-V late-bound call sites used by RegisterFaceKeys.
		/// </summary>
		private static class SegmentSites<V>
			where V : new()
		{
			public static readonly CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, object, object>> WriteSegmentSite =
				CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414575), null, typeof(GlobalMembers), new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));

			public static readonly CallSite<Func<CallSite, object, object>> ReadSecondSegmentSite =
				CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414562), null, typeof(GlobalMembers), new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));

			public static readonly CallSite<Func<CallSite, object, object>> ReadFirstSegmentSite =
				CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414582), null, typeof(GlobalMembers), new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));

			public static readonly CallSite<Func<CallSite, object, object>> ReadThirdSegmentSite =
				CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100414473), null, typeof(GlobalMembers), new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));

			public static readonly CallSite<Action<CallSite, Type, object, object, uint, uint>> WriteRangeSite =
				CallSite<Action<CallSite, Type, object, object, uint, uint>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100414468), null, typeof(GlobalMembers), new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
				}));
		}
		#endregion
	}
}
