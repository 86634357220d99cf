/*
 * Recovers a list of tetrahedron faces, each stored as element times the per-element face count
 * plus the local face, by collapsing node shells through TryCollectShell. RecoverFaces first
 * expands each code into a column of three node indices. It then repeatedly looks for a corner of
 * the leading face whose shell holds one run of the listed faces, and drops the faces before that
 * run. A second pass pairs neighbouring faces, collapses the node on their shared boundary and
 * re-derives the affected codes, removing repeats. Both methods share the mesh's scratch buffers
 * and its tag set.
 */
using System;
using System.Linq;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1> where T0 : new() where T1 : new() {

	/// <summary>
	/// Returns 1 when the face list ends empty or a run reaches the list's end, otherwise 0; faces
	/// is edited in place.
	/// </summary>
	public int RecoverFaces(Edge<T1> edge, dense1D<T1> faces) {
		uint faceIndex;
		dense2D<T1> faceNodes;
		uint slot, faceCount, element;
		DynamicPredicates<T1> triangle;
		uint localFace, stride, nodeBase, rangeEnd, node;
		bool found;
		dense1D<T1> labels;
		uint rangeBegin, corner;
		bool notFirst;
		uint frontNode;
		dense1D<T1> inserted;
		dense2D<T1> candidates, bounds;
		dense1D<T0> weights;
		uint adjacentElement, faceNode;
		object invalid;
		uint cursor;
		dynamic front;

		front = edge.FrontEntry();

		frontNode = front;

		inserted = Inserted;
		labels = LabelBuffer;
		candidates = Candidates;
		bounds = Bounds;
		faceNodes = NextGrid;
		weights = Weights;

		triangle = new DynamicPredicates<T1>();
		faceCount = faces.GetRowCount();
		invalid = uint.MaxValue;
		node = (uint)(invalid);
		found = false;
		stride = System.Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
		faceNodes.clear();

		// One column of three node indices per face, kept in the same order as faces so index i
		// addresses both.
		faceNodes.resize(3u, faceCount);
		cursor = faceNodes.begin();


		for (faceIndex = 0; faceIndex < faceCount; faceIndex++) {
			dynamic entry;
			uint code;

			entry = faces.getAt(faceIndex);
			code = entry;
			// With a stride of 4, code 13 decodes to element 3, local face 1.
			element = code / stride;
			localFace = code % stride;

			nodeBase = Mesh.get_nodes(element);
			cursor = TetrahedronElement<T1>.CopyFaceIndicesToDense(localFace, nodeBase, Mesh.Connectivity, cursor, faceNodes);
		}

		dynamic newCode;

		do {
			VectorMath.CopySegmentToVector<T1, T1>(faceNodes.seg(0u), triangle.nodes());

			found = false;
			rangeBegin = rangeEnd = (uint)invalid;

			// Tries each corner of the leading face and stops at the first whose shell was
			// collected and replaced, leaving node set to that corner.
			for (corner = 0; corner < 3u && !found; corner++) {
				node = triangle.GetNode(corner);
				found = TryCollectShell(node, frontNode, faces, ref rangeBegin, ref rangeEnd, false, inserted, candidates, bounds, weights, labels);
			}

			if (!found) break;

			// Walks the run from its start while faces still contain node; faceIndex stops at the
			// first face that doesn't.
			for (faceIndex = rangeBegin; faceIndex < rangeEnd; faceIndex++) {
				VectorMath.CopySegmentToVector<T1, T1>(faceNodes.seg(faceIndex), triangle.nodes());

				if (!triangle.ContainsNode(node)) break;
			}

			// Every remaining face touched node, so nothing is left to recover.
			if (faceIndex == faceCount) {
				faces.clear();
				return 1;
			}

			element = Mesh.FindFirstShell(triangle, labels);

			nodeBase = Mesh.get_nodes(element);
			localFace = TetrahedronElement<T1>.local_node_ID(frontNode, nodeBase, Mesh.Connectivity);
			// Re-encodes the shell face found around frontNode in the same element-times-stride
			// form.
			newCode = (element * stride + localFace);

			faces.insert(faceIndex, newCode);
			// Rotating the leading faceIndex entries to the end and popping them drops the
			// resolved faces from both lists together.
			DenseAlgorithms.ReverseThreeRanges<T1>(faceNodes.begin(), faceNodes.begin() + 3u * faceIndex, faceNodes.end(), faceNodes);
			faceNodes.pop_back(faceIndex);

			DenseAlgorithms.ReverseThreeRanges<T1>(faces.begin(), faces.begin() + faceIndex, faces.end(), faces);
			faces.pop_back(faceIndex);
			faceCount -= faceIndex;
		} while (true);

		// Each face is paired with its predecessor, whose element gives the shared boundary face.
		for (faceIndex = 1; faceIndex < faceCount; faceIndex++) {
			dynamic entry;
			uint code;

			entry = faces.getAt(faceIndex);
			code = entry;

			element = code / stride;
			localFace = code % stride;

			nodeBase = Mesh.get_nodes(element);

			dynamic vertex, previous;
			uint previousCode, boundaryFace;

			vertex = Mesh.Connectivity.getAt(nodeBase + localFace);
			faceNode = vertex;
			previous = faces.getAt(faceIndex - 1);
			previousCode = previous;
			adjacentElement = previousCode / stride;

			boundaryFace = Mesh.find_boundary(element, adjacentElement);

			vertex = Mesh.Connectivity.getAt(nodeBase + boundaryFace);
			node = vertex;

			// Edge checking is on here, so the run must also share one boundary edge at node.
			found = TryCollectShell(node, faceNode, faces, ref rangeBegin, ref rangeEnd, true, inserted, candidates, bounds, weights, labels);

			if (found) {
				DenseAlgorithms.CopyMatchingValues<T1>(faceNodes.begin() + 3u * rangeBegin, faceNodes.begin() + 3u * rangeEnd, faceNodes, node, faceNode);

				// Each rewritten triangle is searched again in the updated mesh, and its new code
				// is written into the slot.
				for (slot = rangeBegin; slot < rangeEnd; slot++) {
					triangle = new DynamicPredicates<T1>(faceNodes.begin() + 3u * slot, faceNodes);
					Mesh.SearchShell(triangle, ref element, ref adjacentElement, labels);
					localFace = Mesh.find_boundary(element, adjacentElement);
					newCode = (stride * element + localFace);
					faces.insert(slot, newCode);
				}

				for (slot = rangeBegin; slot < rangeEnd; slot++) {
					dynamic current = faces.getAt(slot);
					notFirst = slot != 0;

					// Removes the entry when it is at slot 0 or repeats the previous code.
					if (!(notFirst && current != faces.getAt(slot - 1))) {
						DenseAlgorithms.ReverseThreeRanges<T1>(faceNodes.begin() + 3u * slot, faceNodes.begin() + 3u * slot + 3u, faceNodes.end(), faceNodes);
						faceNodes.pop_back();
						DenseAlgorithms.ReverseThreeRanges<T1>(faces.begin() + slot, faces.begin() + slot + 1u, faces.end(), faces);
						faces.pop_back();
						faceCount--;
						// At slot 0 this wraps to uint.MaxValue, and the loop increment brings it
						// back to 0.
						slot--;
						// The range shrinks with the list, so the face shifted into slot is checked
						// next and the loop stays inside the collected range.
						rangeEnd--;
					}
				}
				// Steps back so the face now at faceIndex is paired with its new predecessor.
				faceIndex--;
			}
		}

		if (faceCount == 0) return 1;
		return 0;
	}
	
	/// <summary>
	/// Succeeds only if node is splittable, its shell is closed, the listed faces in that shell are
	/// consecutive, and the solver both evaluates and replaces the shell; on success rangeBegin and
	/// rangeEnd bound that run.
	/// </summary>
	public bool TryCollectShell(uint node, uint frontNode, dense1D<T1> faces, ref uint rangeBegin, ref uint rangeEnd, bool checkEdges, dense1D<T1> shell, dense2D<T1> candidates, dense2D<T1> bounds, dense1D<T0> weights, dense1D<T1> labels) {
		dense1D<T1> scratch = new dense1D<T1>();
		uint faceIndex, faceCount = faces.GetRowCount();
		EpochTagSet tags = Mesh.Flags2;
		DynamicPredicates<T1> triangle;
		uint corner;
		dynamic invalid;
		Edge<T1> edge;
		uint localFace;
		bool closed;
		uint element, stride;
		double measure = 0;
		dynamic code;

		new TetrahedronElement<T1>();
		triangle = new DynamicPredicates<T1>();
		invalid = uint.MaxValue;
		edge = new Edge<T1>(invalid);
		closed = false;
		stride = System.Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
		
		if (!IsSplittable(node)) {
			return false;
		}

		Mesh.get_node_shell(node, shell, ref closed, uint.MaxValue);

		// An open shell is rejected before the tags or the range are touched.
		if (!closed) return false;

		// Resetting the epoch clears earlier tags, so only this shell's elements count as tagged.
		tags.reset(1);
		tags.tag<T1>(shell.begin(), shell.end(), shell);

		rangeBegin = rangeEnd = 0;

		for (faceIndex = 0; faceIndex < faceCount; faceIndex++) {
			code = faces.getAt(faceIndex);

			element = code / stride;
			localFace = code % stride;
			
			if (tags.is_tagged(element)) {
				//face is tagged
				if (rangeEnd == rangeBegin)
				{
					rangeBegin = faceIndex;
					rangeEnd = faceIndex + 1;
				} else if (faceIndex != rangeEnd++)
				{
					// The post-increment compares against the old end: tagged faces at 2, 3 and 4
					// give the run [2, 5), while tagged faces at 2 and 4 fail here.
					return false;
				}

				if (checkEdges) {
					Mesh.GetRow(element).CopyPermutedNodesFromAlt(localFace, triangle);
					corner = triangle.FindNodeIndex(node);

					// A corner index above 2 skips the check; otherwise the first edge seen
					// becomes the one every later face must match.
					if (corner <= 2) {
						if (edge.FrontEntry() == invalid) {
							edge = triangle.ExtractBoundary(corner);
						} else if (edge != triangle.ExtractBoundary(corner)) {
							return false;
						}
					}
				}
			}
		}

		candidates.clear();
		Mesh.PushBack(shell, candidates);

		bool res;

		res = ElementSolver.TryEvaluate(node, frontNode, frontNode, scratch, 1e-12, candidates, bounds, weights, ref measure);

		// The && skips ReplaceElements when evaluation fails, so the mesh changes only after a
		// successful evaluation.
		return  res && Mesh.ReplaceElements(shell, bounds, weights, labels);
	}
}
