namespace devDept.Meshing
{
    using System.Collections.Generic;

    public static partial class GlobalMembers
    {
        #region For internal use only!

        private static void AssignNodeIds<T, V>(dense2D<T> positions, dense2D<V> connect, dense1D<V> nodes, uint elementIndex, object context) where T : new() where V : new()
        {
            vector_fixed<T> vn = new vector_fixed<T>(positions.data_col(elementIndex), (dense1D<T>)positions, 3u);
            dynamic columns = positions.cols();
            uint node = 0;
            uint localId = 0;

            MatrixAlgorithms.push_back(vn, positions);
            for (uint index = nodes.begin(); index != nodes.end(); index++)
            {
                dynamic element = nodes.getAt(index);
                node = connect.getAt(element);
                localId = TetrahedronElement<V>.local_node_ID(elementIndex, node, connect);
                TetrahedronElement<V>.GetNodeCountFor(node);
                connect.push_back((dynamic)(node + localId), columns);
            }
        }

        private static void RenumberNodes<V>(dense2D<V> connect, uint firstId, Dictionary<uint, uint> map) where V : new()
        {
            uint row, node;
            uint cols = connect.cols();
            uint rows = connect.rows();
            uint ld = connect.ld();
            uint offset = connect.begin();
            uint nextId = firstId;
            // The map is cleared first, so ids never carry over from an earlier call.
            map.Clear();
            // Each column is one element, and the walk is column by column. Numbering therefore
            // follows the order in which elements first use each node.
            for (uint col = 0; col < cols; col++)
            {
                for (row = 0; row < rows; row++)
                {
                    node = System.Convert.ToUInt32(connect.getAt(offset + row));
                    // Unset entries (CM2_NONE, the fourth node of a triangle in a four-row table)
                    // are skipped and get no id. Repeated nodes keep the id from their first
                    // appearance.
                    if (node != unchecked((uint)element_type.CM2_NONE) && !map.ContainsKey(node))
                    {
                        map[node] = nextId++;
                    }
                }
                // Columns are ld entries apart in storage, which may be more than rows, so the
                // offset steps by ld and not by rows.
                offset += ld;
            }
        }

        /// <summary>
        /// Sweeps each 2-D element of connect2D through N layers and appends one solid per element
        /// and layer to connect3D: a wedge for a triangle, a hexahedron for a quadrangle, bottom
        /// face first, then the top face in the same order. Layer k of a node is map[node] +
        /// (k - 1) * map.Count, and layer 0 is the node itself, the layout that
        /// EdgeMeshBuilder.AssembleContributions and AssembleSourceTerms fill with coordinates.
        /// An empty connect3D gets 6 rows for a 3-row connect2D and 8 rows otherwise; in 8 rows a
        /// wedge leaves its last two rows unset (CM2_NONE). Returns 0, -7 when a quadrangle must go
        /// into a 6-row connect3D, or -199 when connect3D cannot grow.
        /// </summary>
        private static int EliminateRows<V>(dense2D<V> connect2D, Dictionary<uint, uint> map, uint N, dense2D<V> connect3D) where V : new()
        {
            uint none = unchecked((uint)element_type.CM2_NONE);
            uint num_cells = connect2D.cols();
            uint rows2D = connect2D.rows();
            uint span = (uint)map.Count;
            uint col = connect3D.cols();
            uint rows3D = connect3D.empty() ? 2u * rows2D : connect3D.rows();
            dynamic unset = none;
            var lower = new uint[4];
            var upper = new uint[4];

            if (!connect3D.resize(rows3D, col + num_cells * N))
            {
                return -199;
            }
            for (uint cell = 0; cell < num_cells; cell++)
            {
                uint corners = 0;
                while (corners < rows2D && System.Convert.ToUInt32(connect2D.getAt(corners, cell)) != none)
                {
                    lower[corners] = System.Convert.ToUInt32(connect2D.getAt(corners, cell));
                    upper[corners] = map[lower[corners]];
                    corners++;
                }
                if (2u * corners > rows3D)
                {
                    return -7;
                }
                for (uint layer = 0; layer < N; layer++)
                {
                    for (uint k = 0; k < corners; k++)
                    {
                        dynamic bottom = lower[k];
                        dynamic top = upper[k];
                        connect3D.insertAt(k, col, (V)bottom);
                        connect3D.insertAt(corners + k, col, (V)top);
                        // The top of this layer is the bottom of the next.
                        lower[k] = upper[k];
                        upper[k] += span;
                    }
                    for (uint row = 2u * corners; row < rows3D; row++)
                    {
                        connect3D.insertAt(row, col, (V)unset);
                    }
                    col++;
                }
            }
            return 0;
        }

        #endregion For internal use only!

        /// <summary>
        /// Convert a 4-order mesh (tetrahedron) with only 4-node tetrahedrons into a hybrid mesh with heaxahedrons, prisms, pyramids and tetrahedrons.
        /// This method only works for FEKO mesh as the input.
        /// </summary>
        /// <typeparam name="T">Vertex type</typeparam>
        /// <typeparam name="V">Connectivity type</typeparam>
        /// <param name="Ne">The number of tetrahedrons</param>
        /// <param name="Nft">The number of triangles</param>
        /// <param name="Nti">The number of lines</param>
        public static int convert_TH4<T, V>(dense2D<T> pos, dense2D<V> connectT4, uint Ne, uint Nft, uint Nti,
            dense2D<V> connectBT, dense2D<V> connectE) where T : new() where V : new()
        {
            var connectH8 = new dense2D<V>();
            var connectW6 = new dense2D<V>();
            var connectP5 = new dense2D<V>();
            var connectB = new dense2D<V>();

            // Only tetrahedra are supplied, so the quad-face, hexahedron, wedge and pyramid counts
            // are passed as zero, along with empty containers.
            return convert_mixed<T, V>(pos, connectH8, connectW6, connectP5, connectT4,
                    Ne, 0, Nft, 0, 0, 0, Nti, connectB, connectBT, connectE);
        }

        /// <summary>
        /// Convert a 4-order mesh (tetrahedron) with only 4-node tetrahedrons into a hybrid mesh with heaxahedrons, prisms, pyramids and tetrahedrons.
        /// This method only works for FEKO mesh as the input.
        /// </summary>
        /// <typeparam name="T">Vertex type</typeparam>
        /// <typeparam name="V">Connectivity type</typeparam>
        /// <param name="Ne">The number of tetrahedrons</param>
        /// <param name="Nf">The number of triangles</param>
        /// <param name="Ni">The number of lines</param>
        public static int convert_TH4<T, V>(dense2D<T> pos, dense2D<V> connectM, uint Ne, uint Nf, uint Ni) where T : new() where V : new()
        {
            // The same empty container receives both boundary outputs.
            var CB = new dense2D<V>();
            return convert_TH4<T, V>(pos, connectM, Ne, Nf, Ni, CB, CB);
        }

        /// <summary>
        /// Convert a general mesh (order > 4) with hexahedrons, wedges, pyramids or tetrahedrons, into a hybrid mesh.
        /// This method only works for FEKO mesh as the input.
        /// </summary>
        /// <typeparam name="T">Vertex type</typeparam>
        /// <typeparam name="V">Connectivity type</typeparam>
        /// <param name="Ne">The number of solid elements</param>
        /// <param name="Nfq">The number of quad faces</param>
        /// <param name="Nft">The number of triangles</param>
        /// <param name="Nhi">The number of hexahedrons</param>
        /// <param name="Nwi">The number of wedges</param>
        /// <param name="Npi">The number of pyramids</param>
        /// <param name="Nti">The number of tetrahedrons</param>
        public static int convert_mixed<T, V>(dense2D<T> pos, dense2D<V> connectH8, dense2D<V> connectW6, dense2D<V> connectP5, dense2D<V> connectT4,
                                uint Ne, uint Nfq, uint Nft, uint Nhi, uint Nwi, uint Npi, uint Nti) where T : new() where V : new()
        {
            // One empty container is passed for all three trailing outputs.
            var connectBT = new dense2D<V>();
            return convert_mixed<T, V>(pos, connectH8, connectW6, connectP5, connectT4, Ne, Nfq, Nft, Nhi, Nwi, Npi, Nti, connectBT, connectBT, connectBT);
        }

        /// <summary>
        /// Extrude a 2-element mesh along the translation vector into a 3-element mesh. The 2-element mesh should be self-contained as a surface, which can be a polygon or a curve.
        /// </summary>
        /// <param name="pos">Node coordinates.</param>
        /// <param name="connect2D">2-element mesh from which to create the solid mesh.</param>
        /// <param name="TT">Translation vector.</param>
        /// <param name="N1">Number of divisions (height) for the solid mesh.</param>
        /// <param name="connect3D">Optionally the extruded 3D mesh can be appended to an existing dense2d container.</param>
        public static int extrude_translate<T, V>(dense2D<T> pos, dense2D<V> connect2D, vector_fixed<T> TT, uint N1, dense2D<V> connect3D)
            where T : new() where V : new()
        {
            // Zero divisions return 0 at once, which also prevents dividing by zero below.
            if (N1 == 0)
            {
                return 0;
            }
            // Both heights are the same even spacing, for example a length of 10 with N1 = 4 gives
            // 2.5 each.
            double len = VectorMath2.Length(TT);
            double h0 = len / N1;
            double h1 = len / N1;
            return extrude_translate<T, V>(pos, connect2D, TT, h0, h1, false, connect3D);
        }

        /// <summary>
        /// Extrude a 2-element mesh along the translation vector into a 3-element mesh. The 2-element mesh should be self-contained as a surface, which can be a polygon or a curve.
        /// </summary>
        /// <param name="pos">Node coordinates.</param>
        /// <param name="connect2D">2-element mesh from which to create the solid mesh.</param>
        /// <param name="TT">Translation vector.</param>
        /// <param name="h0">Height of the 3-element mesh at its starting (in-place) position.</param>
        /// <param name="h1">Height of the 3-element mesh at its final position.</param>
        /// <param name="force_even">Enforces an even discretization along the transversal direction. The resulting 3-element mesh cannot contain pyramids.</param>
        /// <param name="connect3D">Optionally the extruded 3D mesh can be appended to an existing dense2d container.</param>
        public static int extrude_translate<T, V>(dense2D<T> pos, dense2D<V> connect2D, vector_fixed<T> TT, double h0, double h1, bool force_even, dense2D<V> connect3D)
                where T : new() where V : new()
        {
            // These counts are taken before any work so a failed extrusion can be rolled back to
            // them; pos.cols() is the node count, and new node ids start there.
            uint col0 = connect3D.cols();
            uint row0 = pos.cols();
            // Forcing an even layer count passes 2 as the divisor to RoundToMultiple, and 1 otherwise.
            uint div = (force_even ? 2u : 1u);
            var map = new Dictionary<uint, uint>();
            // An empty input mesh is not an error and returns 0 with nothing changed.
            if (connect2D.empty())
            {
                return 0;
            }
            // Node ids in connect2D are checked against the current node count before any
            // renumbering.
            if (!MeshArrayHelpers.ValidateElements<V>(connect2D, element_type.CM2_FACE_MIX, row0))
            {
                return -2;
            }
            // Both heights must be positive, giving -4 for h0 and -5 for h1.
            if (h0 <= 0)
            {
                return -4;
            }

            if (h1 <= 0)
            {
                return -5;
            }
            // An existing target container must hold 6- or 8-row elements to take the appended
            // solids; otherwise the call returns -7.
            if (!connect3D.empty() && (connect3D.rows() != 6u && connect3D.rows() != 8u))
            {
                return -7;
            }

            // New ids start at the current node count, so extruded nodes are numbered after every
            // existing node. Example: with 10 nodes, the first node met in connect2D maps to 10,
            // the next distinct one to 11.
            RenumberNodes<V>(connect2D, row0, map);
            // The layer count comes from the vector length and the two end heights, then passes
            // through RoundToMultiple with the divisor.
            var Ndiv = System.Convert.ToUInt32(SamplerBase.RoundToMultiple(SamplerBase.val(VectorMath2.Length(TT), h0, h1, false), div));
            var code = EliminateRows<V>(connect2D, map, Ndiv, connect3D);
            // The new nodes follow the layout of EliminateRows: the copy of node n on top of layer
            // k (from 0) sits at column map[n] + k * map.Count, moved along TT by the layer's
            // fraction, graded by h0 and h1.
            if (code == 0)
            {
                code = EdgeMeshBuilder.AssembleContributions<T>(map, TT, Ndiv, h0, h1, pos);
            }
            if (code != 0)
            {
                // On failure, shrink connect3D and pos back to the column counts captured on
                // entry, so anything appended before the error is dropped and the caller keeps its
                // original mesh.
                connect3D.resize(connect3D.rows(), col0);
                pos.resize(pos.rows(), row0);
            }
            return code;
        }
    }
}
