/*
 * Shrinks a set of tetrahedra, held as element ids tagged in an EpochTagSet, until the faces
 * bounding it all meet a quality limit or no element can be removed. The bounding faces form a
 * front. The front keeps each face as the code elem * sideCount + side in the tracker's face
 * vector, with a parallel vector of qualities. Each quality is computed for the tetrahedron made
 * of that face and the tracker's PointIndex. functorMethod sets up the tags, front and qualities
 * in a fixed order, then loops. Each pass drops low-quality front elements and untags one element
 * chosen through a boundary edge or a free node, and update_front repairs the front after every
 * change. The tag set is shared: find_free_node briefly reuses it for node ids and re-tags the
 * elements before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Meshing;

internal sealed partial class MeshRefiner3<T0> where T0 : new()
{
	/// <summary>
	/// Scratch set of candidate edges shared by select_edge and count_face_edges; both leave it
	/// empty whenever they return, so its contents never outlive a call.
	/// </summary>
	private HashSet<Edge<T0>> m_edges = new HashSet<Edge<T0>>(new Edge<T0>.EdgeHashTable(8));

	/// <summary>
	/// Drives the whole shrink; when it returns, the tracker's element, face and quality vectors
	/// describe the final tagged set, or the tracker was marked failed.
	/// </summary>
	public void functorMethod<T>(EventTracker<T, T0> tracker, FreeColumnMatrix<T> coords, FreeColumnMatrix<T0> nodes, FreeColumnMatrix<T0> neighbors, ResizableVector<T> sizes, Evaluator<T0> evaluator, ActiveSet<T, T0> boundary, uint mode, EpochTagSet tags, UnsignedCounter counter, double limit) where T : new()
	{
		uint result;
		bool can_swap, can_split;
		dense1D<T0> elems;
		TetrahedronElement<T0> tet = new TetrahedronElement<T0>();
		elems = tracker.GetElements();
		can_split = true;
		// Swapping is tried only in mode 2 when that triangle vertex count converts to 3; once
		// select_edge finds no edge, can_swap stays false for the rest of the call, and can_split
		// likewise once no node is found.
		can_swap = mode == 2u && System.Convert.ToInt32(DynamicPredicates<T0>.VertexCount2.Triangle) == 3;
		if (elems.empty())
		{
			return;
		}
		// The setup order matters: elements must be tagged before reset_fron_cog can tell inner
		// faces from front faces, and the front must exist before reset_fron_curv can score it.
		tags.reset(1u);
		reset_fron_feat(elems, tags);
		reset_fron_cog<T>(tracker, neighbors, tags);
		reset_fron_curv<T>(tracker, coords, nodes, sizes, evaluator);
		if (mode > 0u && boundary.GetFaces().Count != 0)
		{
			reset_fron_mtrc<T>(tracker, coords, nodes, neighbors, sizes, evaluator, boundary, tags);
		}
		do
		{
			process_fron_accp<T>(tracker, coords, nodes, neighbors, sizes, evaluator, tags, limit);
			// MaxValue means nothing was picked this pass; if both strategies are exhausted it
			// stays so and ends the loop.
			result = uint.MaxValue;
			uint elem;
			if (can_swap)
			{
				Edge<T0> edge = new Edge<T0>();
				can_swap = this.select_edge<T>(tracker, nodes, neighbors, boundary, tags, ref edge, tet);
				if (can_swap)
				{
					result = pick_elem<T>(tracker, edge, coords, nodes, sizes, evaluator, counter);
				}
			}
			// Splitting is only tried when no swap edge was found this pass, so edges take
			// priority over free nodes.
			if (can_split && !can_swap)
			{
				elem = this.find_split_elem<T>(tracker, nodes, tags, tet);
				can_split = elem != uint.MaxValue;
				if (can_split)
				{
					result = pick_elem<T>(tracker, elem, coords, nodes, sizes, evaluator, counter);
				}
			}
			if (can_swap | can_split)
			{
				// A strategy found a target but pick_elem found no element holding it, so the run
				// is flagged as failed and the loop exits because result is still MaxValue.
				if (result != uint.MaxValue)
				{
					tags.Untag(result);
					update_front<T>(tracker, coords, nodes, neighbors, sizes, evaluator, tags);
				}
				else
				{
					tracker.SetFailed();
				}
			}
		} while (result != uint.MaxValue && !elems.empty());
	}

	/// <summary>
	/// Repeats until stable because update_front adds newly exposed faces with fresh qualities,
	/// which may themselves fall at or below the limit.
	/// </summary>
	private static void process_fron_accp<T>(EventTracker<T, T0> tracker, FreeColumnMatrix<T> coords, FreeColumnMatrix<T0> nodes, FreeColumnMatrix<T0> neighbors, ResizableVector<T> sizes, Evaluator<T0> evaluator, EpochTagSet tags, double limit) where T : new()
	{
		dense1D<T0> faces = tracker.GetFrontFaces();
		uint k, q;
		bool changed;
		dense1D<T> quality = tracker.GetFrontValues();
		uint end;
		int node_count = System.Convert.ToInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		do
		{
			changed = false;
			end = faces.end();
			k = faces.begin();
			q = quality.begin();
			while (k < end)
			{
				dynamic value = quality.getAt(q);
				// Written as !(value > limit), so a value equal to the limit also removes its
				// element.
				if (!(value > limit))
				{
					dynamic face = faces.getAt(k);
					// The face code divided by the side count gives the owning element; if that
					// count is 4, face 13 belongs to element 3.
					uint elem = System.Convert.ToUInt32(face / node_count);
					tags.Untag(elem);
					changed = true;
				}
				k++;
				q++;
			}
			if (changed)
			{
				update_front<T>(tracker, coords, nodes, neighbors, sizes, evaluator, tags);
			}
		} while (changed && !faces.empty());
	}

	/// <summary>
	/// Drops duplicate ids while tagging each element once; for input [7, 3, 7] the result is [7,
	/// 3] with 7 and 3 tagged.
	/// </summary>
	private static void reset_fron_feat(dense1D<T0> elems, EpochTagSet tags)
	{
		uint k, pos;
		dynamic elem;
		uint first = elems.begin();
		uint end = elems.end();
		k = first;
		pos = k;
		for (; k < end; k++)
		{
			elem = elems.getAt(k);
			if (!tags.is_tagged(elem))
			{
				tags.tag(elem);
				elems.insert(pos, elem);
				pos++;
			}
		}
		// Each kept entry was placed at pos, so cutting the vector to pos - first leaves only
		// first occurrences.
		elems.resize(pos - first);
	}

	/// <summary>
	/// Keeps faces, qualities and pending faces whose owner is still tagged, drops untagged
	/// elements, and exposes the faces that tagged neighbours shared with each dropped element.
	/// </summary>
	private static void update_front<T>(EventTracker<T, T0> tracker, FreeColumnMatrix<T> coords, FreeColumnMatrix<T0> nodes, FreeColumnMatrix<T0> neighbors, ResizableVector<T> sizes, Evaluator<T0> evaluator, EpochTagSet tags) where T : new()
	{
		uint k;
		dense1D<T0> pending;
		uint put;
		dense1D<T0> faces;
		uint q;
		dense1D<T0> elems = tracker.GetElements();
		faces = tracker.GetFrontFaces();
		dense1D<T> quality = tracker.GetFrontValues();
		pending = tracker.Pending;
		uint elem, e, put_value, put_elem, neighbor, end_faces, node_count, col, neighbor_col, face;
		dynamic item;
		uint l;
		dynamic value;
		uint end_elems = elems.end();
		end_faces = faces.end();
		e = elems.begin();
		k = faces.begin();
		q = quality.begin();
		node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		put = k;
		put_value = q;
		uint local;
		while (k < end_faces)
		{
			dynamic entry = faces.getAt(k);
			elem = entry / node_count;
			// Faces and qualities are compacted with the same test and step, which keeps the two
			// vectors index-aligned.
			if (tags.is_tagged(elem))
			{
				faces.insert(put, faces.getAt(k));
				put++;
				quality.insert(put_value, quality.getAt(q));
				put_value++;
			}
			k++;
			q++;
		}
		faces.resize(put - faces.begin());
		quality.resize(put_value - quality.begin());
		k = put = pending.begin();
		end_faces = pending.end();
		while (k < end_faces)
		{
			dynamic entry = pending.getAt(k);
			elem = entry / node_count;
			if (tags.is_tagged(elem))
			{
				pending.insert(put, pending.getAt(k));
				put++;
			}
			k++;
		}
		pending.resize(put - pending.begin());
		put_elem = e;
		// New faces are appended after the compaction above, so they are not filtered out again in
		// this call.
		for (; e < end_elems; e++)
		{
			item = elems.getAt(e);
			elem = item;
			if (tags.is_tagged(elem))
			{
				elems.insert(put_elem, item);
				put_elem++;
			}
			else
			{
				col = neighbors.data_col(elem);
				for (l = 0u; l < node_count; l++, col++)
				{
					dynamic next = neighbors.getAt(col);
					neighbor = next;
					if (neighbor != uint.MaxValue && tags.is_tagged(neighbor))
					{
						neighbor_col = neighbors.data_col(neighbor);
						// The neighbour's side facing the dropped element is the position of the
						// dropped element's id within the neighbour's neighbour column, counted
						// from the column start.
						local = (uint)DenseAlgorithms.FindFirstEqual(neighbors, System.Convert.ToInt32(neighbor_col), System.Convert.ToInt32(neighbor_col) + System.Convert.ToInt32(TetrahedronElement<T0>.SideCount.Tetrahedron), item) - neighbor_col;
						face = neighbor * node_count + local;
						value = face;
						// Faces already listed as pending are not put back on the front.
						if (!(DenseAlgorithms.FindFirstEqual(pending, System.Convert.ToInt32(pending.begin()), System.Convert.ToInt32(pending.end()), value) != pending.end()))
						{
							double face_quality = get_face_qual<T>(coords, nodes, sizes, evaluator, face, tracker.PointIndex);
							value = face;
							dynamic quality_value = face_quality;
							faces.push_back(value);
							quality.push_back(quality_value);
						}
					}
				}
			}
		}
		elems.resize(put_elem - elems.begin());
	}

	/// <summary>
	/// A side joins the front when its neighbour is absent (uint.MaxValue) or not tagged; quality
	/// values are left for reset_fron_curv to fill.
	/// </summary>
	private static void reset_fron_cog<T>(EventTracker<T, T0> tracker, FreeColumnMatrix<T0> neighbors, EpochTagSet tags) where T : new()
	{
		uint k, l;
		dense1D<T0> elems = tracker.GetElements();
		uint col;
		dense1D<T0> faces = tracker.GetFrontFaces();
		dense1D<T0> pending = tracker.Pending;
		uint elem, neighbor, node_count;
		uint end = elems.end();
		node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		// Pending faces are cleared here as well, so a fresh setup starts with none.
		faces.clear();
		pending.clear();
		for (k = elems.begin(); k < end; k++)
		{
			uint first;
			dynamic item = elems.getAt(k);
			elem = item;
			col = neighbors.data_col(elem);
			first = elem * node_count;
			for (l = 0u; l < node_count; l++, col++)
			{
				dynamic next = neighbors.getAt(col);
				neighbor = next;
				if (neighbor == uint.MaxValue || !tags.is_tagged(neighbor))
				{
					dynamic face = first + l;
					faces.push_back(face);
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the quality vector to the same length as the face vector, one score per face, in
	/// face order.
	/// </summary>
	private static void reset_fron_curv<T>(EventTracker<T, T0> tracker, FreeColumnMatrix<T> coords, FreeColumnMatrix<T0> nodes, ResizableVector<T> sizes, Evaluator<T0> evaluator) where T : new()
	{
		dense1D<T0> faces = tracker.GetFrontFaces();
		dense1D<T> quality = tracker.GetFrontValues();
		uint k, q;
		uint end = faces.end();
		quality.clear();
		quality.resize(faces.GetRowCount());
		k = faces.begin();
		q = quality.begin();
		while (k < end)
		{
			dynamic face = faces.getAt(k);
			double face_quality = get_face_qual<T>(coords, nodes, sizes, evaluator, face, tracker.PointIndex);
			dynamic value = face_quality;
			quality.insert(q, value);
			k++;
			q++;
		}
	}

	/// <summary>
	/// Scores a front face by the element formed from the tracker's point and that face's nodes.
	/// </summary>
	private static double get_face_qual<T>(FreeColumnMatrix<T> coords, FreeColumnMatrix<T0> nodes, ResizableVector<T> sizes, Evaluator<T0> evaluator, uint face, uint point) where T : new()
	{
		uint node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		vector_fixed<T0> corners = new vector_fixed<T0>(4u);
		uint elem = face / node_count;
		uint local = face % node_count;
		uint col = nodes.data_col(elem);
		dynamic apex = point;
		// Slot 0 holds the point; CopyFaceIndices writes the face's nodes from slot 1 onward.
		corners[0u] = apex;
		TetrahedronElement<T0>.CopyFaceIndices(local, col, nodes, 1u, corners);
		return val_elem_qual<T>(coords, sizes, evaluator, corners);
	}

	private static double val_elem_qual<T>(FreeColumnMatrix<T> coords, ResizableVector<T> sizes, Evaluator<T0> evaluator, vector_fixed<T0> corners) where T : new()
	{
		TetrahedronElement<T0> tet = new TetrahedronElement<T0>(0u, corners);
		return evaluator.val<T>((dense2D<T>)coords, sizes, tet);
	}

	/// <summary>
	/// Collects boundary edges shared by two marked sides of an element with at least two boundary
	/// nodes. Edges lying on any front face are then discarded, and one survivor is chosen through
	/// Domain.FindBestIndex.
	/// </summary>
	private bool select_edge<T>(EventTracker<T, T0> tracker, FreeColumnMatrix<T0> nodes, FreeColumnMatrix<T0> neighbors, ActiveSet<T, T0> boundary, EpochTagSet tags, ref Edge<T0> edge, TetrahedronElement<T0> tet) where T : new()
	{
		uint l, k, col, r;
		vector_fixed<T0> on_boundary;
		dense1D<T0> elems = tracker.GetElements();
		dense1D<T0> faces = tracker.GetFrontFaces();
		uint elem, count, e;
		dynamic zero;
		uint f, b, neighbor_col;
		vector_fixed<T0> marked;
		DynamicPredicates<T0> face;
		uint node_count, opposite;
		dynamic item;
		uint elem_count = elems.GetRowCount();
		uint face_count = faces.GetRowCount();
		uint end_elems = elems.end();
		uint end_faces = faces.end();
		opposite = 0u;
		on_boundary = new vector_fixed<T0>(4u);
		marked = new vector_fixed<T0>(4u);
		face = new DynamicPredicates<T0>();
		uint neighbor;
		uint elem_nodes = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		// The counts can rule out a search: with 3 elements and 9 front faces, 12 < 13 gives false
		// at once.
		if (4u * elem_count < face_count + 4u)
		{
			return false;
		}
		for (e = elems.begin(); e < end_elems; e++)
		{
			dynamic entry = elems.getAt(e);
			elem = entry;
			col = nodes.data_col(elem);
			zero = 0u;
			count = 0u;
			on_boundary.initialize(zero);
			for (k = 0u; k < elem_nodes; k++)
			{
				dynamic node = nodes.getAt(col + k);
				if (boundary.contains(node))
				{
					dynamic one = 1u;
					on_boundary[k] = one;
					count++;
				}
			}
			if (count >= 2u)
			{
				zero = 0u;
				marked.initialize(zero);
				neighbor_col = neighbors.data_col(elem);
				for (l = 0u; l < node_count; l++)
				{
					dynamic next = neighbors.getAt(neighbor_col);
					neighbor = next;
					neighbor_col++;
					dynamic flag = on_boundary[l];
					// A side qualifies when its neighbour is tagged and at least two boundary
					// nodes remain after discounting local node l.
					if (!(count - flag < 2) && tags.is_tagged(neighbor))
					{
						dynamic one = 1u;
						marked[l] = one;
						for (r = 0u; r < l; r++)
						{
							if (!(marked[r] == zero))
							{
								dynamic two = 2;
								// LookupEdgeOpposite fills k and opposite with the local nodes of
								// the edge for the side pair (l, r); the edge is kept only if both
								// of its nodes are on the boundary.
								TetrahedronElement<T0>.LookupEdgeOpposite(l, r, ref k, ref opposite);
								dynamic flag_opposite = on_boundary[opposite];
								if (!(on_boundary[k] + flag_opposite < two))
								{
									dynamic first = nodes.getAt(col + k);
									dynamic second = nodes.getAt(col + opposite);
									edge = new Edge<T0>(first, second);
									if (boundary.contains(edge))
									{
										m_edges.Add(edge);
									}
								}
							}
						}
					}
				}
			}
		}
		// Every edge of a front face is removed, since the chosen edge must not lie on the front;
		// the set is checked before each face so the loop stops as soon as it empties.
		for (f = faces.begin(); f < end_faces; f++)
		{
			if (m_edges.Count == 0)
			{
				return false;
			}
			item = faces.getAt(f);
			elem = item / node_count;
			l = item % node_count;
			col = nodes.data_col(elem);
			face = new DynamicPredicates<T0>();
			TetrahedronElement<T0>.CopyFaceIndices(l, col, nodes, 0u, face.nodes());
			for (b = 0u; b < 3u; b++)
			{
				m_edges.Remove(face.ExtractBoundary(b));
			}
		}
		if (m_edges.Count == 0)
		{
			return false;
		}
		// The choice among the candidates is left to Domain.FindBestIndex; the member set is cleared
		// afterwards so the next call starts empty.
		edge = Enumerable.ElementAt<Edge<T0>>(m_edges, Domain.FindBestIndex<T0>(m_edges));
		m_edges.Clear();
		return true;
	}

	/// <summary>
	/// A hard face must stay in the mesh, so it may not lie inside the front. Of two tagged
	/// elements sharing a face of boundary, the one listed later is untagged, and the front is
	/// rebuilt when any was.
	/// </summary>
	private static void reset_fron_mtrc<T>(EventTracker<T, T0> tracker, FreeColumnMatrix<T> coords, FreeColumnMatrix<T0> nodes, FreeColumnMatrix<T0> neighbors, ResizableVector<T> sizes, Evaluator<T0> evaluator, ActiveSet<T, T0> boundary, EpochTagSet tags) where T : new()
	{
		dense1D<T0> elems = tracker.GetElements();
		DynamicPredicates<T0> face = new DynamicPredicates<T0>();
		HashSet<uint> seen = new HashSet<uint>();
		uint node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		bool changed = false;
		uint end = elems.end();
		for (uint k = elems.begin(); k < end; k++)
		{
			dynamic item = elems.getAt(k);
			uint elem = item;
			uint col = neighbors.data_col(elem);
			// The loop condition stops once elem has been untagged, so an element is untagged at
			// most once.
			for (uint l = 0u; l < node_count && tags.is_tagged(elem); l++, col++)
			{
				dynamic next = neighbors.getAt(col);
				uint neighbor = next;
				if (neighbor != uint.MaxValue && seen.Contains(neighbor) && tags.is_tagged(neighbor))
				{
					face = new DynamicPredicates<T0>();
					TetrahedronElement<T0>.CopyFaceIndices(l, nodes.data_col(elem), nodes, 0u, face.nodes());
					if (boundary.contains(face))
					{
						tags.Untag(elem);
						changed = true;
					}
				}
			}
			// An element is added to seen only after its own sides are checked, so it is tested
			// against earlier elements and never against itself.
			seen.Add(elem);
		}
		if (changed)
		{
			update_front<T>(tracker, coords, nodes, neighbors, sizes, evaluator, tags);
		}
	}

	/// <summary>
	/// The node to give up next: a node of the front's elements that lies on no front face and so
	/// would be lost inside the cavity, as found by find_free_node. uint.MaxValue when there is
	/// none, including when the face counts rule it out.
	/// </summary>
	private uint find_split_elem<T>(EventTracker<T, T0> tracker, FreeColumnMatrix<T0> nodes, EpochTagSet tags, TetrahedronElement<T0> tet) where T : new()
	{
		// 4294967294 is one less than uint.MaxValue and is find_free_node's second "none" result;
		// both are reported here as uint.MaxValue.
		uint node = find_free_node<T>(tracker, nodes, tags, new DynamicPredicates<T0>());
		return node == 4294967294u ? uint.MaxValue : node;
	}

	/// <summary>
	/// Returns a node of the tagged elements that lies on no front face, uint.MaxValue when the
	/// first count test fails, or 4294967294 when the other tests fail.
	/// </summary>
	private static uint find_free_node<T>(EventTracker<T, T0> tracker, FreeColumnMatrix<T0> nodes, EpochTagSet tags, DynamicPredicates<T0> face) where T : new()
	{
		dense1D<T0> elems = new dense1D<T0>(tracker.GetElements());
		uint face_count, result, k, elem_count, col, l;
		dense1D<T0> faces = new dense1D<T0>(tracker.GetFrontFaces());
		uint node;
		uint end = elems.end();
		elem_count = elems.GetRowCount();
		face_count = faces.GetRowCount();
		result = uint.MaxValue;
		uint node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		// Example: with 5 elements and 8 faces the first two tests pass (15 ≥ 12, 11 ≥ 8), but 7 <
		// 8 returns 4294967294.
		if (3u * elem_count < face_count + 4u)
		{
			return uint.MaxValue;
		}
		if (2u * elem_count + 1u < face_count)
		{
			return 4294967294u;
		}
		if (elem_count + 2u < face_count)
		{
			return 4294967294u;
		}
		// Element tags are wiped so the same tag set can mark nodes; the elements are re-tagged at
		// the end before returning.
		tags.reset(1u);
		// The search runs only when the front faces have exactly as many distinct nodes as there
		// are faces; otherwise the result is 4294967294.
		if (tag_face_nodes<T0>(faces, nodes, tags) == face_count)
		{
			for (k = elems.begin(); k < end; k++)
			{
				dynamic item = elems.getAt(k);
				col = nodes.data_col(item);
				for (l = 0u; l < node_count; l++, col++)
				{
					dynamic entry = nodes.getAt(col);
					node = entry;
					if (!tags.is_tagged(node))
					{
						// Within the first element that has an untagged node, the last such node
						// found is kept.
						result = node;
					}
				}
				if (result != uint.MaxValue)
				{
					break;
				}
			}
		}
		else
		{
			result = 4294967294u;
		}
		// Restoring the element tags is required because the caller and update_front read them as
		// membership.
		tags.reset(1u);
		tags.tag<T0>(elems.begin(), elems.end(), 0u, elems);
		return result;
	}

	/// <summary>
	/// target is dynamic, so the Holds overload, node or edge, is chosen from its runtime type.
	/// </summary>
	private static uint pick_elem<T>(EventTracker<T, T0> tracker, dynamic target, FreeColumnMatrix<T> coords, FreeColumnMatrix<T0> nodes, ResizableVector<T> sizes, Evaluator<T0> evaluator, UnsignedCounter counter) where T : new()
	{
		double value;
		uint count, start, best_count, face_count;
		TetrahedronElement<T0> tet;
		uint elem, k;
		dense1D<T0> elems = tracker.GetElements();
		count = elems.GetRowCount();
		tet = new TetrahedronElement<T0>();
		start = 0u;
		uint best = uint.MaxValue;
		best_count = 0u;
		value = 1d;
		double best_value = 1d;
		if (count >= 2u)
		{
			// With two or more elements, the scan starts at a rotating offset from counter, which
			// changes the order in which candidates are compared.
			start = counter.NextModuloValue(count);
		}
		for (k = 0u; k < count; k++, start++)
		{
			dynamic index = start % count;
			elem = elems[index];
			tet = new TetrahedronElement<T0>(nodes.data_col(elem), (dense2D<T0>)nodes);
			if (!Holds(tet, target))
			{
				continue;
			}
			face_count = count_elem_faces(elem, tracker.GetFrontFaces());
			// Quality is computed only for elements with at least the best front-face count found
			// so far.
			if (face_count >= best_count)
			{
				value = evaluator.val<T>((dense2D<T>)coords, sizes, tet);
				// Values within 1e-12 of zero are treated as exactly zero, so near-degenerate
				// elements compare as equal.
				if (Math.Abs(value) < 1e-12)
				{
					value = 0d;
				}
				// More front faces wins, and ties go to the lower quality. Because best_value
				// starts at 1, an element with no front faces and quality at or above 1 is never
				// chosen. For example, two elements with 2 faces each and values 0.5 and 0.3 give
				// the 0.3 one.
				if (face_count > best_count || face_count == best_count && value < best_value)
				{
					best_count = face_count;
					best_value = value;
					best = elem;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// True when the element holds the node, or both nodes of the edge.
	/// </summary>
	private static bool Holds(TetrahedronElement<T0> tet, uint node)
	{
		return tet.local_node_ID(node) != uint.MaxValue;
	}

	private static bool Holds(TetrahedronElement<T0> tet, Edge<T0> edge)
	{
		return tet.IsNodeSubset(edge);
	}

	/// <summary>
	/// Tags each node of the given elements once and returns how many were newly tagged.
	/// </summary>
	private static uint tag_elem_nodes<T>(dense1D<T0> elems, FreeColumnMatrix<T> nodes, EpochTagSet tags) where T : new()
	{
		uint k, col, count, l, node;
		uint end = elems.end();
		count = 0u;
		uint node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		for (k = elems.begin(); k < end; k++)
		{
			dynamic item = elems.getAt(k);
			col = nodes.data_col(item);
			for (l = 0u; l < node_count; l++, col++)
			{
				dynamic entry = nodes.getAt(col);
				node = entry;
				if (!tags.is_tagged(node))
				{
					tags.tag(node);
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Tags the nodes of each face, meaning every node of the owner except local side index
	/// `local`, and returns the number of distinct nodes newly tagged.
	/// </summary>
	private static uint tag_face_nodes<T>(dense1D<T0> faces, FreeColumnMatrix<T> nodes, EpochTagSet tags) where T : new()
	{
		uint k, l, col, count;
		uint node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		dynamic item;
		uint node;
		uint row_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		uint end = faces.end();
		count = 0u;
		for (k = faces.begin(); k < end; k++)
		{
			item = faces.getAt(k);
			uint elem = item / node_count;
			uint local = item % node_count;
			col = nodes.data_col(elem);
			for (l = 0u; l < row_count; l++, col++)
			{
				dynamic entry = nodes.getAt(col);
				node = entry;
				if (l != local && !tags.is_tagged(node))
				{
					tags.tag(node);
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Mirror of tag_face_nodes: untags the face nodes and returns how many were tagged before.
	/// </summary>
	private static uint untag_face_nodes<T>(dense1D<T0> faces, FreeColumnMatrix<T> nodes, EpochTagSet tags) where T : new()
	{
		uint k, l, col, count;
		uint node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		dynamic item;
		uint node;
		uint row_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		uint end = faces.end();
		count = 0u;
		for (k = faces.begin(); k < end; k++)
		{
			item = faces.getAt(k);
			uint elem = item / node_count;
			uint local = item % node_count;
			col = nodes.data_col(elem);
			for (l = 0u; l < row_count; l++, col++)
			{
				dynamic entry = nodes.getAt(col);
				node = entry;
				if (l != local && tags.is_tagged(node))
				{
					tags.Untag(node);
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Counts the front faces whose code divides to elem.
	/// </summary>
	private static uint count_elem_faces(uint elem, dense1D<T0> faces)
	{
		uint end = faces.end();
		uint count = 0u;
		uint node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		for (uint k = faces.begin(); k < end; k++)
		{
			dynamic face = faces.getAt(k);
			uint owner = face / node_count;
			if (owner == elem)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Returns how many distinct edges the faces have, as judged by m_edges' comparer, then clears
	/// the set.
	/// </summary>
	private uint count_face_edges<T>(dense1D<T0> faces, FreeColumnMatrix<T> nodes, TetrahedronElement<T0> tet) where T : new()
	{
		uint k, b;
		DynamicPredicates<T0> face;
		uint node_count;
		dynamic item;
		uint end = faces.end();
		face = new DynamicPredicates<T0>();
		node_count = System.Convert.ToUInt32(TetrahedronElement<T0>.SideCount.Tetrahedron);
		for (k = faces.begin(); k < end; k++)
		{
			item = faces.getAt(k);
			uint col;
			uint elem = item / node_count;
			uint local = item % node_count;
			col = nodes.data_col(elem);
			face = new DynamicPredicates<T0>();
			TetrahedronElement<T0>.CopyFaceIndices(local, col, nodes, 0u, face.nodes());
			for (b = 0u; b < 3u; b++)
			{
				m_edges.Add(face.ExtractBoundary(b));
			}
		}
		uint result = System.Convert.ToUInt32(m_edges.Count);
		m_edges.Clear();
		return result;
	}
}
