/*
 * Runs rounds of point insertion on a tetrahedral mesh. Each GenerateMesh call uses the mesh link
 * counter to find elements created since the last round, updates NodeFlags, and gathers a frontier
 * of faces between unflagged and flagged elements. The frontier is shuffled with Generator. Each
 * face then gets a sample point from Evaluator.SolveStep, the samples are optionally merged by
 * RefineDomain, thinned by CompactPatches and added to the mesh by SelectRepresentatives under
 * NodesLimit. When no frontier remains, long edges gathered in SortedPriorities are subdivided
 * instead. NodeFlags, IterationCount, LastElementCount, Generator and SortedPriorities persist
 * across calls until ResetState clears them, and many container operations go through dynamic call
 * sites cached by MemberSite.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal sealed partial class AdvancingFrontMesher<T0, T1> where T0 : new() where T1 : new()
{
	/// <summary>
	/// Shorthand argument flags for MemberSite: Typed binds an argument by its compile-time type,
	/// Plain by its runtime type.
	/// </summary>
	private const CSharpArgumentInfoFlags Typed = CSharpArgumentInfoFlags.UseCompileTimeType;
	private const CSharpArgumentInfoFlags Plain = CSharpArgumentInfoFlags.None;

	/// <summary>
	/// EnableCandidates gates RecordCandidateEdges in RefineFrontier; EnableRefinement gates
	/// RefineDomain in BuildNodeSet.
	/// </summary>
	protected bool EnableCandidates;
	protected bool EnableRefinement;
	/// <summary>
	/// While true, CollectBoundaryNodes also accepts constrained faces; after each pass it becomes
	/// whether any such face was found, so once a pass finds none the constraint test stops until
	/// ResetState sets it back to true.
	/// </summary>
	protected bool ConstraintPending;
	/// <summary>
	/// Serves as the convergence threshold in ApplyEdgeMetrics, the length above which
	/// RecordCandidateEdges keeps an edge, and the minimum length for SubdividePriorityEdges.
	/// </summary>
	protected double MaxEdgeLength;
	/// <summary>
	/// Kept at half of MaxEdgeLength and passed as the spacing to BuildNodeSet and
	/// SubdividePriorityEdges.
	/// </summary>
	protected double HalfEdgeLength;
	protected double ShapeQualityWeight;
	/// <summary>
	/// double.MaxValue switches off the SmoothMesh step in RefineFrontier.
	/// </summary>
	protected double MaxGradation;
	/// <summary>
	/// Cap on nodes inserted per GenerateMesh call; 0 makes GenerateMesh return false at once, and
	/// uint.MaxValue means no cap in SelectRepresentatives.
	/// </summary>
	protected uint NodesLimit;
	/// <summary>
	/// Zero means the next RefineFrontier is the first pass and must reserve its buffers.
	/// </summary>
	protected uint IterationCount;
	/// <summary>
	/// Link counter saved at the end of the previous round; elements whose link value exceeds it
	/// count as new.
	/// </summary>
	protected uint LastElementCount;
	protected Evaluator<T1> Lookup;
	protected LinearSolver<T1> Evaluator;
	/// <summary>
	/// Built on Generator and passed to FindElementContainingAt when sample points are located.
	/// </summary>
	protected ConvergenceFlag Tracker;
	protected MutableScalar TargetMetric = new MutableScalar();
	/// <summary>
	/// One flag per element column, resized to the column count every pass, with new entries
	/// starting true. Samples that land in flagged elements are dropped, and boundary faces are
	/// taken from unflagged elements next to flagged ones.
	/// </summary>
	protected List<bool> NodeFlags = new List<bool>();
	/// <summary>
	/// Frontier faces encoded as element * face count + side.
	/// </summary>
	protected devDept.Meshing.dense1D<T1> Frontier = new devDept.Meshing.dense1D<T1>();
	/// <summary>
	/// ParentNodes/ChildNodes and FirstEdges/SecondEdges are offset-plus-entry pairs filled by the
	/// DenseSolver2 calls; the entries for row r lie between offsets r and r + 1.
	/// </summary>
	protected devDept.Meshing.dense1D<T1> ParentNodes = new devDept.Meshing.dense1D<T1>();
	protected devDept.Meshing.dense1D<T1> ChildNodes = new devDept.Meshing.dense1D<T1>();
	protected devDept.Meshing.dense1D<T1> FirstEdges = new devDept.Meshing.dense1D<T1>();
	protected devDept.Meshing.dense1D<T1> SecondEdges = new devDept.Meshing.dense1D<T1>();
	/// <summary>
	/// Elements new in this pass; also reused as the output list of the read-only weights branch of
	/// RefineFrontier.
	/// </summary>
	protected devDept.Meshing.dense1D<T1> NewNodes = new devDept.Meshing.dense1D<T1>();
	/// <summary>
	/// Older unflagged elements that touch a flagged neighbour; they are flagged after
	/// ApplyEdgeMetrics and feed RecordCandidateEdges.
	/// </summary>
	protected devDept.Meshing.dense1D<T1> RejectedNodes = new devDept.Meshing.dense1D<T1>();
	/// <summary>
	/// Weights maps a row to a mesh node for ApplyEdgeMetrics, and Indices maps a node to its slot
	/// for SmoothMesh; both are filled by BuildCumulativeIndex.
	/// </summary>
	protected devDept.Meshing.dense1D<T1> Weights = new devDept.Meshing.dense1D<T1>();
	protected devDept.Meshing.dense1D<T1> Indices = new devDept.Meshing.dense1D<T1>();
	/// <summary>
	/// Per-slot scratch used only inside SmoothMesh and cleared there after FindPaths.
	/// </summary>
	protected devDept.Meshing.dense1D<T1> Penalties = new devDept.Meshing.dense1D<T1>();
	protected devDept.Meshing.dense2D<T1> Matrix = new devDept.Meshing.dense2D<T1>();
	/// <summary>
	/// Long edges mapped to their measured length. Only ResetState clears this map, so entries
	/// accumulate across rounds until SubdividePriorityEdges consumes them.
	/// </summary>
	protected SortedDictionary<Edge<T1>, double> SortedPriorities = new SortedDictionary<Edge<T1>, double>(new Edge<T1>.EdgeOrderComparer());
	/// <summary>
	/// Filled by CollectUniqueObjects; SmoothMesh narrows it to items that also appear in Weights.
	/// </summary>
	protected HashSet<object> ObjectSet = new HashSet<object>();
	/// <summary>
	/// Seeded with 1 and re-seeded to 1 by ResetState; supplies shuffle keys for InitializeFront
	/// and the reordering of owners in RefineDomain.
	/// </summary>
	protected UnsignedCounter Generator = new UnsignedCounter(1u);
	protected List<Tuple<uint, uint>> NodePairs = new List<Tuple<uint, uint>>();

	/// <summary>
	/// Turns both stages on, removes the node cap and then applies ResetState defaults; Lookup and
	/// Evaluator are stored for SolveStep.
	/// </summary>
	public AdvancingFrontMesher(TetrahedronElement<T1> element, LinearSolver<T1> solver, BoundaryTracker<T1> boundary, SegmentSampler sampler, Evaluator<T1> evaluator)
	{
		EnableCandidates = true;
		EnableRefinement = true;
		NodesLimit = uint.MaxValue;
		Generator = new UnsignedCounter(1u);
		// Tracker is built here before ResetState, which re-seeds Generator and rebinds Tracker to
		// it.
		Tracker = new ConvergenceFlag(Generator, Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces));
		Lookup = evaluator;
		Evaluator = solver;
		ResetState();
	}

	public AdvancingFrontMesher(devDept.Meshing.Tetramesh.settings_type settings, TetrahedronElement<T1> element, LinearSolver<T1> solver, BoundaryTracker<T1> boundary, SegmentSampler sampler, Evaluator<T1> evaluator)
	{
		EnableCandidates = true;
		EnableRefinement = true;
		NodesLimit = uint.MaxValue;
		Generator = new UnsignedCounter(1u);
		Tracker = new ConvergenceFlag(Generator, Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces));
		Lookup = evaluator;
		Evaluator = solver;
		ResetState();
		// The settings are applied after ResetState so they replace its defaults; for example,
		// length_upper_bound 2 gives HalfEdgeLength 1.
		MaxEdgeLength = settings.length_upper_bound;
		HalfEdgeLength = 0.5 * MaxEdgeLength;
		ShapeQualityWeight = settings.shape_quality_weight;
		TargetMetric = new MutableScalar(settings.target_metric);
		MaxGradation = settings.max_gradation;
		// A target metric that is not positive and finite turns gradation off by restoring
		// double.MaxValue, whatever max_gradation held.
		if (!TargetMetric.IsPositiveFinite())
		{
			MaxGradation = double.MaxValue;
		}

		NodesLimit = settings.nodes_limit;
	}

	/// <summary>
	/// Clears all per-mesh state and restores the defaults MaxEdgeLength √2 ≈ 1.414 and
	/// HalfEdgeLength ≈ 0.707. It leaves EnableCandidates, EnableRefinement and NodesLimit
	/// untouched.
	/// </summary>
	public void ResetState()
	{
		ConstraintPending = true;
		MaxEdgeLength = Math.Sqrt(2);
		HalfEdgeLength = 0.5 * Math.Sqrt(2);
		ShapeQualityWeight = 0.6;
		// A zero metric is not positive, so the smoothing step stays off until settings supply a
		// metric.
		TargetMetric.SetValue(0d);
		MaxGradation = double.MaxValue;
		IterationCount = 0u;
		LastElementCount = 0u;
		NodeFlags.Clear();
		Frontier.clear();
		ParentNodes.clear();
		ChildNodes.clear();
		FirstEdges.clear();
		SecondEdges.clear();
		NewNodes.clear();
		RejectedNodes.clear();
		Penalties.clear();
		Weights.clear();
		Indices.clear();
		Matrix.clear();
		SortedPriorities.Clear();
		ObjectSet.Clear();
		// Re-seeding to 1 and rebinding Tracker restart the shuffle sequence together.
		Generator.AssignUint(1u);
		Tracker.SetCounter(Generator);
	}

	public void SetStageFlags(bool candidates, bool refinement)
	{
		EnableCandidates = candidates;
		EnableRefinement = refinement;
	}

	/// <summary>
	/// Replaces ObjectSet with the items of nodes through HashSetBuilder, so duplicate items
	/// collapse into one entry.
	/// </summary>
	public void CollectUniqueObjects(devDept.Meshing.dense1D<T1> nodes)
	{
		ObjectSet.Clear();
		Domain.VisitDenseRange<T1>(nodes.begin(), nodes.end(), nodes, DynamicAlgorithms.HashSetBuilder.Wrap(ObjectSet));
	}

	public void SetNodesLimit(uint limit)
	{
		NodesLimit = limit;
	}

	public uint GetNodesLimit()
	{
		return NodesLimit;
	}

	/// <summary>
	/// Performs one insertion round. inserted is read by RefineFrontier as the previous round's new
	/// nodes for smoothing and is then overwritten with this round's new node indices. Returns true
	/// while the frontier is non-empty.
	/// </summary>
	public bool GenerateMesh(DynamicVectorOps<T0, T1> mesh, devDept.Meshing.dense1D<T1> inserted, BatchControl<T0, T1> control)
	{
		// With no node budget, nothing is inserted and the round counters do not advance.
		if (NodesLimit == 0u)
		{
			inserted.clear();
			return false;
		}

		// A negative status, such as -199 when PushBack fails, aborts the round with inserted
		// emptied and IterationCount unchanged.
		if (RefineFrontier(mesh, inserted, Frontier) < 0)
		{
			inserted.clear();
			return false;
		}

		// Cleared only after RefineFrontier has used it, because RefineFrontier reads it.
		inserted.clear();
		if (!Frontier.empty())
		{
			BuildNodeSet(mesh, Frontier, NodesLimit, HalfEdgeLength, inserted);
		}
		else if (SortedPriorities.Count > 0)
		{
			// Splits the budget evenly per edge: a limit of 100 with 30 edges gives 3 samples per
			// edge. With more edges than the limit, the quotient is 0 or 1 and
			// SubdividePriorityEdges returns without points.
			SubdividePriorityEdges(mesh, SortedPriorities, MaxEdgeLength, HalfEdgeLength, NodesLimit / (uint)SortedPriorities.Count, NodesLimit, inserted);
		}

		IterationCount++;
		// Saves the link counter and then advances it, so elements touched from now on exceed
		// LastElementCount in the next pass.
		LastElementCount = mesh.get_links().GetCounter();
		mesh.get_links().NextCounter();
		// Returns false after an edge-subdivision round even if points were inserted, since the
		// frontier was empty.
		return !Frontier.empty();
	}

	/// <summary>
	/// Returns a negative code when the solver pipeline or SmoothMesh fails. Otherwise it returns
	/// the frontier face count, or the SmoothMesh status when smoothing runs.
	/// </summary>
	protected int RefineFrontier(DynamicVectorOps<T0, T1> mesh, devDept.Meshing.dense1D<T1> inserted, devDept.Meshing.dense1D<T1> frontier)
	{
		uint element, side, neighbor;
		ElementTable<T0, T1>.ColumnLinks links = mesh.get_links();
		uint columnCount = mesh.GetColumnCount();
		int status = 0;
		frontier.clear();
		uint sideCount = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
		// The first pass reserves buffers from the mesh sizes and resets the link counter to 1.
		if (IterationCount == 0u)
		{
			Frontier.reserve(mesh.GetColumnCount(), 1u);
			NewNodes.reserve(mesh.GetColumnCount(), 1u);
			NodeFlags.Capacity = Convert.ToInt32(mesh.GetColumnCapacity());
			Indices.reserve(mesh.num_nodes_capacity(), 1u);
			LastElementCount = 0u;
			links.SetCounterAndSync(1u);
		}

		// Only elements that already had a flag before this pass are examined for rejection; for
		// example, 80 old flags and 100 columns give 80.
		uint previousCount = Convert.ToUInt32(Math.Min((long)NodeFlags.Count, (long)columnCount));
		// Trims flags for columns that no longer exist, then appends true for new columns.
		for (int k = NodeFlags.Count - 1; k >= columnCount; k--)
		{
			NodeFlags.RemoveAt(k);
		}

		for (int k = NodeFlags.Count; k < columnCount; k++)
		{
			NodeFlags.Add(true);
		}

		NewNodes.clear();
		for (element = 0u; element < columnCount; element++)
		{
			// An element is new when its link counter exceeds the counter saved at the end of the
			// previous pass; colour -1 and colours at or below removed_marker() are skipped.
			if (links[element] > LastElementCount && mesh.color(element) > ElementTable<T0, T1>.removed_marker() && mesh.color(element) != -1)
			{
				var append = MemberSite(ref GenerationCallSites.AppendSiteA, CSharpBinderFlags.ResultDiscarded, -100410173, Typed, Plain);
				append.Target(append, NewNodes, (object)element);
				NodeFlags[Convert.ToInt32(element)] = true;
			}
		}

		RejectedNodes.clear();
		// Searches an unflagged valid older element's sides for a flagged neighbour; uint.MaxValue
		// marks a side with no neighbour.
		for (element = 0u; element < previousCount; element++)
		{
			if (!NodeFlags[Convert.ToInt32(element)] && mesh.is_valid_elfe(element))
			{
				for (side = 0u; side < sideCount; side++)
				{
					neighbor = mesh.neighbor(element, side);
					if (neighbor != uint.MaxValue && NodeFlags[Convert.ToInt32(neighbor)])
					{
						break;
					}
				}

				// side < sideCount only when the loop broke early, meaning a flagged neighbour was
				// found.
				if (side < sideCount)
				{
					var append = MemberSite(ref GenerationCallSites.AppendSiteB, CSharpBinderFlags.ResultDiscarded, -100410168, Typed, Plain);
					append.Target(append, RejectedNodes, (object)element);
				}
			}
		}

		// The four steps run in order, and each runs only while the status is non-negative; the
		// first negative status is returned unchanged.
		Matrix.clear();
		if (!mesh.PushBack(NewNodes, Matrix))
		{
			status = -199;
		}

		if (status >= 0)
		{
			status = DenseSolver2.BuildCumulativeIndex<T1>(Matrix.as_vector(), Weights, Indices, false);
		}

		if (status >= 0)
		{
			status = DenseSolver2.ComputeSparseStructure<T1>(Matrix, ParentNodes, ChildNodes, true);
		}

		if (status >= 0)
		{
			status = DenseSolver2.ComputeDenseFactorization<T1>(Matrix, ParentNodes, ChildNodes, FirstEdges, SecondEdges);
		}

		if (status < 0)
		{
			return status;
		}

		// ApplyEdgeMetrics may clear flags. The rejected elements are flagged only after it runs,
		// so their flags are set true regardless of its result.
		ApplyEdgeMetrics(mesh, NewNodes, Weights, ParentNodes, ChildNodes, FirstEdges, SecondEdges, MaxEdgeLength, NodeFlags);
		for (uint row = 0u; row < RejectedNodes.GetRowCount(); row++)
		{
			element = ToIndex(RejectedNodes[row]);
			NodeFlags[Convert.ToInt32(element)] = true;
			if (EnableCandidates)
			{
				RecordCandidateEdges(mesh, mesh.GetRow(element), MaxEdgeLength, SortedPriorities);
			}
		}

		// Frontier faces are gathered from the final flags and shuffled; the face count becomes
		// the status.
		CollectBoundaryNodes(mesh, NodeFlags, frontier);
		status = InitializeFront(mesh, frontier);
		if (status < 0)
		{
			return status;
		}

		// Gradation smoothing needs new points from the caller, a finite gradation limit and a
		// positive finite target metric; otherwise status from InitializeFront is returned.
		if (!frontier.empty() && !inserted.empty() && MaxGradation < double.MaxValue && TargetMetric.IsPositiveFinite())
		{
			status = SmoothMesh(mesh, FirstEdges, SecondEdges, Weights, Indices, inserted, TargetMetric, MaxGradation);
			// When the weights are read-only, every ObjectSet item is visited into NewNodes, which
			// is then sorted and deduplicated before FindMinimumOverRange.
			if (mesh.get_weights().IsReadOnly())
			{
				if (ObjectSet.Count != 0)
				{
					bool visited = false;
					foreach (object item in ObjectSet)
					{
						var visit = MemberSite(ref GenerationCallSites.VisitSite, CSharpBinderFlags.ResultDiscarded, -100412619, Typed, Plain, Typed, Typed | CSharpArgumentInfoFlags.IsRef);
						visit.Target(visit, mesh, item, NewNodes, ref visited);
					}

					DenseAlgorithms.SortRange<T1>(NewNodes.begin(), NewNodes.end(), NewNodes);
					// After sorting, duplicates are adjacent, so keeping the unique prefix removes
					// all of them: [3,3,5,7,7] becomes [3,5,7].
					NewNodes.resize(DenseAlgorithms.RemoveConsecutive<T1>(NewNodes.begin(), NewNodes.end(), NewNodes) - NewNodes.begin());
				}

				mesh.FindMinimumOverRange(NewNodes.begin(), NewNodes.end(), NewNodes);
			}
		}

		return status;
	}

	/// <summary>
	/// Walks each unordered node pair (other ≥ row) in the adjacency given by
	/// firstEdges/secondEdges. For each pair that passes the convergence test and is not a
	/// constrained edge, it intersects the two rows' child lists and clears the flag of each shared
	/// entry's position in nodes.
	/// </summary>
	protected void ApplyEdgeMetrics(DynamicVectorOps<T0, T1> mesh, devDept.Meshing.dense1D<T1> nodes, devDept.Meshing.dense1D<T1> weights, devDept.Meshing.dense1D<T1> parents, devDept.Meshing.dense1D<T1> children, devDept.Meshing.dense1D<T1> firstEdges, devDept.Meshing.dense1D<T1> secondEdges, double threshold, List<bool> flags)
	{
		uint row, start, stop, other, node, neighborNode;
		uint firstStart, firstStop, secondStart, secondStop;
		PathPlanner<T0, T1> planner = mesh.GetActiveSolver();
		ConvergenceTester tester = new ConvergenceTester(threshold);
		devDept.Meshing.vector_fixed<T0> first = new devDept.Meshing.vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
		devDept.Meshing.vector_fixed<T0> second = new devDept.Meshing.vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
		MutableScalar firstValue = new MutableScalar();
		MutableScalar secondValue = new MutableScalar();
		for (row = 0u; row < weights.GetRowCount(); row++)
		{
			node = ToIndex(weights.getAt(row));
			mesh.SetCoordinates(node, first);
			mesh.GetValue(node, firstValue);
			// The row's neighbours are the secondEdges entries from firstEdges[row] to
			// firstEdges[row + 1]; with offsets [0,2,5], row 1 covers entries 2, 3 and 4.
			start = secondEdges.begin() + (dynamic)firstEdges.getAt(row);
			stop = secondEdges.begin() + (dynamic)firstEdges.getAt(row + 1u);
			while (start < stop)
			{
				other = ToIndex(secondEdges.getAt(start));
				start++;
				if (other >= row)
				{
					neighborNode = ToIndex(weights.getAt(other));
					mesh.SetCoordinates(neighborNode, second);
					mesh.GetValue(neighborNode, secondValue);
					if (!tester.IsNotConverged<T0, T1>(planner, first, second, firstValue, secondValue) && !mesh.is_constrained(new Edge<T1>(node, neighborNode)))
					{
						firstStart = children.begin() + (dynamic)parents.getAt(row);
						firstStop = children.begin() + (dynamic)parents.getAt(row + 1u);
						secondStart = children.begin() + (dynamic)parents.getAt(other);
						secondStop = children.begin() + (dynamic)parents.getAt(other + 1u);
						// A merge walk over both child lists that advances the smaller side; it
						// finds shared entries only if each list is ascending, for example [2,5,9]
						// and [5,9,11] share 5 and 9.
						while (firstStart < firstStop && secondStart < secondStop)
						{
							dynamic left = children.getAt(firstStart);
							dynamic right = children.getAt(secondStart);
							if (left < children.getAt(secondStart))
							{
								firstStart++;
							}
							else if (right < children.getAt(firstStart))
							{
								secondStart++;
							}
							else
							{
								var lookup = MemberSite(ref SelectionCallSites.InvokeLookupA, CSharpBinderFlags.None, -100412638, Typed, Plain);
								uint index = ToIndex(lookup.Target(lookup, nodes, (object)left));
								flags[(int)index] = false;
								firstStart++;
								secondStart++;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// For each unflagged valid element, emits every face whose valid neighbour is flagged, or
	/// whose face is constrained while ConstraintPending is set. Faces are encoded as element *
	/// sideCount + side: element 10, side 2 with 4 sides gives 42.
	/// </summary>
	protected void CollectBoundaryNodes(ElementTable<T0, T1> table, List<bool> flags, devDept.Meshing.dense1D<T1> boundary)
	{
		uint element, side;
		bool marked;
		uint neighbor;
		uint columnCount = table.GetColumnCount();
		DynamicPredicates<T1> faceNodes = new DynamicPredicates<T1>();
		uint firstNode = 0u;
		uint neighborState = 0u;
		uint offset = 0u;
		bool constrainedFound = false;
		uint sideCount = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
		boundary.clear();
		for (element = 0u; element < columnCount; element++)
		{
			if (!flags[(int)element] && table.is_valid_elfe(element, ref firstNode, ref offset))
			{
				for (side = 0u; side < sideCount; side++, offset++)
				{
					// offset starts where is_valid_elfe places it and moves with side, so it walks
					// this element's neighbour entries in the buffer.
					neighbor = ToIndex(table.Buffer.getAt(offset));
					if (table.is_valid_elfe(neighbor, ref neighborState))
					{
						marked = flags[(int)neighbor];
						if (!marked && ConstraintPending)
						{
							TetrahedronElement<T1>.CopyFaceIndices(side, firstNode, table.Connectivity, 0u, faceNodes.nodes());
							marked = table.is_constrained(faceNodes);
							if (marked)
							{
								constrainedFound = true;
							}
						}

						if (marked)
						{
							var append = MemberSite(ref ConnectivityCallSites.AppendValueSite, CSharpBinderFlags.ResultDiscarded, -100412625, Typed, Plain);
							append.Target(append, boundary, element * (dynamic)sideCount + side);
						}
					}
				}
			}
		}

		ConstraintPending = constrainedFound;
	}

	/// <summary>
	/// Sets the target metric on new and retained nodes, marks their slots with a zero penalty
	/// (others keep uint.MaxValue), then runs gradation-limited path search over the node graph.
	/// </summary>
	/// <summary>
	/// Puts the frontier faces in a random order drawn from Generator, so the points later placed
	/// in front of them do not follow the element numbering. Returns the number of faces.
	/// </summary>
	protected int InitializeFront(DynamicVectorOps<T0, T1> mesh, devDept.Meshing.dense1D<T1> frontier)
	{
		NodePairs.Clear();
		for (uint position = frontier.begin(); position != frontier.end(); position++)
		{
			// Pairs each face with a fresh draw from Generator, which serves as its sort key.
			NodePairs.Add(new Tuple<uint, uint>(Generator.NextUInt(), ToIndex(frontier.getAt(position))));
		}

		NodePairs.Sort(new TupleComparer());
		frontier.clear();
		foreach (Tuple<uint, uint> pair in NodePairs)
		{
			frontier.push_back((dynamic)pair.Item2);
		}

		NodePairs.Clear();
		// The count becomes RefineFrontier's status, so an empty frontier (0) still counts as
		// success.
		return (int)frontier.GetRowCount();
	}

	/// <summary>
	/// Sets the metric on inserted nodes and on retained ObjectSet items, sizes Penalties one per
	/// slot with every slot unset, zeroes the slots of those nodes that are in the mesh, and runs
	/// FindPaths bounded by gradation.
	/// </summary>
	protected int SmoothMesh(DynamicVectorOps<T0, T1> mesh, devDept.Meshing.dense1D<T1> firstEdges, devDept.Meshing.dense1D<T1> secondEdges, devDept.Meshing.dense1D<T1> weights, devDept.Meshing.dense1D<T1> indices, devDept.Meshing.dense1D<T1> inserted, MutableScalar metric, double gradation)
	{
		uint position, node, slot;
		FreeColumnMatrix<T0> coordinates = mesh.get_grid();
		ResizableVector<T0> values = mesh.get_weights();
		PathSearch<T0> search = new PathSearch<T0>(new TreePartitioner(new SegmentSampler(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM))), values);
		devDept.Meshing.dense1D<T1> retained = new devDept.Meshing.dense1D<T1>();
		object unset = uint.MaxValue;
		// Keeps only ObjectSet items that also appear in weights, then rebuilds ObjectSet from
		// them, so the later loop in RefineFrontier sees the narrowed set.
		if (ObjectSet.Count != 0)
		{
			for (position = weights.begin(); position != weights.end(); position++)
			{
				dynamic item = weights.getAt(position);
				var contains = MemberSite(ref RefinementCallSites.ContainsSite, CSharpBinderFlags.None, -100402509, Typed, Plain);
				if ((dynamic)contains.Target(contains, ObjectSet, (object)item))
				{
					var add = MemberSite(ref RefinementCallSites.AddToSetSite, CSharpBinderFlags.ResultDiscarded, -100412652, Typed, Plain);
					add.Target(add, retained, (object)item);
				}
			}

			ObjectSet.Clear();
			Domain.VisitDenseRange<T1>(retained.begin(), retained.end(), retained, DynamicAlgorithms.HashSetBuilder.Wrap(ObjectSet));
		}

		values.Fill<T1>(inserted, (double)metric);
		values.Fill<T1>(retained, (double)metric);
		Penalties.clear();
		var resize = MemberSite(ref RefinementCallSites.ResizeSite, CSharpBinderFlags.ResultDiscarded, -100412671, Typed, Typed, Plain);
		// Offsets have one more entry than rows, so 11 offsets give 10 slots, each set to
		// uint.MaxValue.
		resize.Target(resize, Penalties, firstEdges.GetRowCount() - 1u, unset);
		for (position = inserted.begin(); position != inserted.end(); position++)
		{
			node = ToIndex(inserted.getAt(position));
			// Nodes absent from the mesh are skipped, so their slots keep the unset value.
			if (mesh.is_in_mesh(node))
			{
				slot = ToIndex(indices.getAt(node));
				var setAt = MemberSite(ref RefinementCallSites.SetAtSiteA, CSharpBinderFlags.ResultDiscarded, -100412658, Typed, Typed, Plain);
				setAt.Target(setAt, Penalties, slot, (object)0u);
			}
		}

		for (position = retained.begin(); position != retained.end(); position++)
		{
			node = ToIndex(retained.getAt(position));
			if (mesh.is_in_mesh(node))
			{
				slot = ToIndex(indices.getAt(node));
				var setAt = MemberSite(ref RefinementCallSites.SetAtSiteB, CSharpBinderFlags.ResultDiscarded, -100412549, Typed, Typed, Plain);
				setAt.Target(setAt, Penalties, slot, (object)0u);
			}
		}

		int status = search.FindPaths<T1>(coordinates, firstEdges, secondEdges, weights, Penalties, 0, gradation, values);
		Penalties.clear();
		return status;
	}

	/// <summary>
	/// For each edge of the element that is neither constrained nor already stored, measures its
	/// length from both endpoints' coordinates and values. The edge is recorded only when the
	/// measurement succeeds and the length exceeds threshold; with threshold √2, 1.6 is kept and
	/// 1.2 is not.
	/// </summary>
	protected void RecordCandidateEdges(DynamicVectorOps<T0, T1> mesh, TetrahedronElement<T1> element, double threshold, SortedDictionary<Edge<T1>, double> priorities)
	{
		Edge<T1> edge;
		uint side;
		FreeColumnMatrix<T0> coordinates = mesh.get_grid();
		ResizableVector<T0> values = mesh.get_weights();
		uint first, second;
		MutableScalar firstValue, secondValue;
		double length;
		PathPlanner<T0, T1> planner = mesh.GetActiveSolver();
		uint edgeCount = TetrahedronElement<T1>.GetEdgeCount();
		firstValue = new MutableScalar();
		secondValue = new MutableScalar();
		length = 0d;
		for (side = 0u; side < edgeCount; side++)
		{
			edge = new Edge<T1>();
			element.CopyFaceNodesFrom(side, edge);
			// Because of the ContainsKey test, an edge's first recorded length is never
			// overwritten.
			if (!mesh.is_constrained(edge) && !priorities.ContainsKey(edge))
			{
				first = ToIndex(edge.GetNode(0u));
				second = ToIndex(edge.GetNode(1u));
				values.get_val(first, firstValue);
				values.get_val(second, secondValue);
				dynamic firstColumn = coordinates.data_col(first);
				object secondColumn = coordinates.data_col(second);
				var measure = MemberSite(ref MetricCallSites.EvaluateMetricSite, CSharpBinderFlags.None, -100412576, Typed, Typed, Typed | CSharpArgumentInfoFlags.Constant, Typed, Plain, Typed | CSharpArgumentInfoFlags.Constant, Typed, Typed | CSharpArgumentInfoFlags.IsRef);
				if (ToFlag(measure.Target(measure, planner, new devDept.Meshing.vector_fixed<T0>(firstColumn, coordinates, 3), uint.MaxValue, firstValue, secondColumn, uint.MaxValue, secondValue, ref length)) && length > threshold)
				{
					priorities[edge] = length;
				}
			}
		}
	}

	/// <summary>
	/// Builds candidate points from the frontier faces, optionally merges them, thins them and
	/// inserts at most limit nodes into inserted; it does nothing when limit is 0 or the frontier
	/// is empty.
	/// </summary>
	protected void BuildNodeSet(DynamicVectorOps<T0, T1> mesh, devDept.Meshing.dense1D<T1> frontier, uint limit, double spacing, devDept.Meshing.dense1D<T1> inserted)
	{
		devDept.Meshing.dense2D<T0> points = new devDept.Meshing.dense2D<T0>();
		ResizableVector<T0> sizes = new ResizableVector<T0>();
		inserted.clear();
		if (limit == 0u || frontier.empty())
		{
			return;
		}

		CollectLocalPatches(mesh, frontier, points, sizes);
		if (EnableRefinement)
		{
			RefineDomain(mesh, points, sizes, spacing);
		}

		// 0.7071067811865476 equals 0.5·√2, the default HalfEdgeLength; this spacing is fixed here
		// regardless of settings, while mode 2 checks against both local points and mesh nodes.
		CompactPatches(mesh, points, sizes, 0.7071067811865476, 2);
		// limit is this method's own copy, so the reduction made by SelectRepresentatives does not
		// change NodesLimit.
		SelectRepresentatives(mesh, points, sizes, ref limit, inserted);
	}

	/// <summary>
	/// Decodes each frontier entry, asks SolveStep for one sample on that face and keeps the sample
	/// with its size when it lies in a suitable element.
	/// </summary>
	protected void CollectLocalPatches(DynamicVectorOps<T0, T1> mesh, devDept.Meshing.dense1D<T1> frontier, devDept.Meshing.dense2D<T0> points, ResizableVector<T0> sizes)
	{
		uint position, sample, samplesPerElement, dimension;
		devDept.Meshing.matrix_fixed<T0> samples;
		devDept.Meshing.vector_fixed<T0> point;
		uint located, element, side;
		DynamicPredicates<T1> nodes;
		uint sideCount;
		devDept.Meshing.vector_fixed<MutableScalar> sampleSizes;
		MutableScalar size;
		uint capacity;
		FreeColumnMatrix<T0> coordinates = mesh.get_grid();
		ResizableVector<T0> values = mesh.get_weights();
		PathPlanner<T0, T1> planner = mesh.GetActiveSolver();
		MeshElementIndex<T0, T1> index = mesh.GetConnectivity();
		uint last = frontier.end();
		nodes = new DynamicPredicates<T1>();
		dynamic zero = 0d;
		// SolveStep yields one sample per face, in column 0 of samples.
		samplesPerElement = 1u;
		sideCount = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
		dimension = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
		samples = new devDept.Meshing.matrix_fixed<T0>(zero, dimension, samplesPerElement);
		sampleSizes = new devDept.Meshing.vector_fixed<MutableScalar>(samplesPerElement);
		point = new devDept.Meshing.vector_fixed<T0>(dimension);
		size = new MutableScalar();
		capacity = samplesPerElement * frontier.GetRowCount();
		points.clear();
		sizes.clear();
		points.reserve(dimension, capacity, 1u);
		sizes.reserve(capacity, 1u);
		for (position = frontier.begin(); position < last; position++)
		{
			dynamic entry = frontier.getAt(position);
			// Inverts the encoding used by CollectBoundaryNodes: entry 42 with 4 sides gives
			// element 10, side 2.
			element = entry / sideCount;
			side = entry % sideCount;
			mesh.GetRow(element).CopyPermutedNodesFrom(side, nodes);
			// A result ≤ 0 skips the face; any other result lets the sample through.
			if (!(Evaluator.SolveStep<T0>(nodes, coordinates, values, samples, sampleSizes, planner, Lookup, ShapeQualityWeight) <= 0d))
			{
				for (sample = 0u; sample < samplesPerElement; sample++)
				{
					point = new devDept.Meshing.vector_fixed<T0>(samples.data_col(sample), samples, dimension);
					size = sampleSizes[sample];
					located = element;
					// The search starts at the face's own element with tolerance 1e-12. The sample
					// is kept only if it was found, lies in an unflagged element and has the same
					// colour as the source element.
					index.FindElementContainingAt(point, ref located, 1e-12, false, Tracker);
					if (located != uint.MaxValue && !NodeFlags[Convert.ToInt32(located)] && mesh.color(located) == mesh.color(element))
					{
						points.__push_back(point, 1u);
						sizes.push_back((double)size);
					}
				}
			}
		}
	}

	/// <summary>
	/// Greedily merges nearby points. Each point not yet absorbed tries averaging itself with
	/// growing prefixes of its unabsorbed neighbours, and keeps the best-scoring position; on a
	/// strong score it also marks itself and those neighbours absorbed. Every point that is not
	/// skipped contributes one output point, and the output replaces points and sizes.
	/// </summary>
	protected void RefineDomain(DynamicVectorOps<T0, T1> mesh, devDept.Meshing.dense2D<T0> points, ResizableVector<T0> sizes, double spacing)
	{
		devDept.Meshing.dense1D<T1> owners, neighbors;
		uint count, usable, candidate, cursor;
		dynamic unassigned;
		uint step;
		uint point;
		uint pointCount = points.cols();
		devDept.Meshing.vector_fixed<T0> bestPoint;
		MutableScalar size, bestSize;
		double best;
		GridIndex<T0> grid;
		devDept.Meshing.dense2D<T0> refinedPoints;
		ResizableVector<T0> refinedSizes;
		double score;
		devDept.Meshing.dense1D<T0> distances;
		devDept.Meshing.vector_fixed<T0> center;
		MutableScalar trialSize;
		double spacingSquared = spacing * spacing;
		uint dimension = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
		SegmentSampler sampler = new SegmentSampler(dimension);
		BoundaryTracker<T1> tracker = new BoundaryTracker<T1>(spacing, 1d, sampler);
		grid = new GridIndex<T0>(points, dimension);
		owners = new devDept.Meshing.dense1D<T1>(pointCount);
		neighbors = new devDept.Meshing.dense1D<T1>();
		distances = new devDept.Meshing.dense1D<T0>();
		refinedPoints = new devDept.Meshing.dense2D<T0>();
		refinedSizes = new ResizableVector<T0>();
		center = new devDept.Meshing.vector_fixed<T0>(dimension);
		devDept.Meshing.vector_fixed<T0> trialPoint = new devDept.Meshing.vector_fixed<T0>(dimension);
		bestPoint = new devDept.Meshing.vector_fixed<T0>(dimension);
		size = new MutableScalar();
		trialSize = new MutableScalar();
		bestSize = new MutableScalar();
		score = 0d;
		refinedPoints.reserve(dimension, pointCount, 1u);
		refinedSizes.reserve(pointCount, 1u);
		neighbors.reserve(64u, 1u);
		distances.reserve(64u, 1u);
		// owners starts as 0..n-1, is reordered through Generator and is loaded into grid; a
		// uint.MaxValue entry marks a point already absorbed.
		DenseAlgorithms.FillIndexed<T1>(owners, 0u, owners.GetRowCount());
		MeshArrayHelpers.ReorderByFunctor<T1>(owners, Generator);
		grid.Contains(owners.GetRowCount());
		grid.insert<T1>(owners.begin(), owners.end(), owners);
		unassigned = uint.MaxValue;
		for (point = 0u; point < pointCount; point++)
		{
			if (owners.getAt(point) == unassigned)
			{
				continue;
			}

			VectorMath.CopySegmentToVector<T0, T0>(points.seg(point), center);
			sizes.get_val(point, size);
			tracker.FillNeighborhood<T0>(point, sizes, grid, neighbors, distances);
			count = neighbors.GetRowCount();
			cursor = neighbors.begin();
			// usable counts the leading neighbours that are not yet absorbed; the scan stops at
			// the first absorbed one.
			for (candidate = 0u; candidate < count; candidate++, cursor++)
			{
				dynamic entry = neighbors.getAt(cursor);
				var lookup = MemberSite(ref AssemblyCallSites.LookupElementSite, CSharpBinderFlags.None, -100412563, Typed, Plain);
				if ((dynamic)lookup.Target(lookup, owners, (object)entry) == unassigned)
				{
					break;
				}
			}

			usable = candidate;
			best = 1d;
			bestPoint = new devDept.Meshing.vector_fixed<T0>(0u, ref center);
			bestSize.CopyFrom(size);
			uint target = ToIndex(unassigned);
			count = 0u;
			for (step = 1u; step <= usable; step++)
			{
				EvaluateSplitCandidate(mesh, points, sizes, spacingSquared, center, size, neighbors, step, score, trialPoint, trialSize, target);
				if (!(score > best))
				{
					break;
				}

				count = step;
				best = score;
				bestPoint = new devDept.Meshing.vector_fixed<T0>(0u, ref trialPoint);
				bestSize.CopyFrom(trialSize);
			}

			// The score of a merge of count neighbours sums count + 1 terms, each at most 1, so
			// the thresholds are per-member averages. With count 2, a best score below 1.5 falls
			// back to the centre, and only a score above 2.55 absorbs the neighbours.
			if (best < 0.5 * (count + 1u))
			{
				bestPoint = new devDept.Meshing.vector_fixed<T0>(0u, ref center);
				bestSize.CopyFrom(size);
			}
			else if (count > 0u && best > 0.85 * (count + 1u))
			{
				var storeOwner = MemberSite(ref AssemblyCallSites.StoreAtSiteA, CSharpBinderFlags.ResultDiscarded, -100412582, Typed, Typed, Plain);
				storeOwner.Target(storeOwner, owners, point, (object)unassigned);
				cursor = neighbors.begin();
				for (candidate = 0u; candidate < count; candidate++, cursor++)
				{
					dynamic entry = neighbors.getAt(cursor);
					var storeNeighbor = MemberSite(ref AssemblyCallSites.StoreAtSiteB, CSharpBinderFlags.ResultDiscarded, -100412601, Typed, Plain, Plain);
					storeNeighbor.Target(storeNeighbor, owners, (object)entry, (object)unassigned);
				}
			}

			MatrixAlgorithms.push_back<T0, T0>(bestPoint, refinedPoints);
			refinedSizes.push_back((double)bestSize);
		}

		points.copy(refinedPoints);
		sizes.copy(refinedSizes);
	}

	/// <summary>
	/// The trial point is the mean of center and the first count neighbours. The score sums
	/// spacing² / (spacing² + L²) over its distance to center and to each of those neighbours, and
	/// any term ≤ 0.5 or any failed lookup sets the score to 0.
	/// </summary>
	protected void EvaluateSplitCandidate(DynamicVectorOps<T0, T1> mesh, devDept.Meshing.dense2D<T0> points, ResizableVector<T0> sizes, double spacingSquared, devDept.Meshing.vector_fixed<T0> center, MutableScalar size, devDept.Meshing.dense1D<T1> neighbors, uint count, double score, devDept.Meshing.vector_fixed<T0> trialPoint, MutableScalar trialSize, uint element)
	{
		bool valid;
		uint cursor, k;
		PathPlanner<T0, T1> planner = mesh.GetActiveSolver();
		double length;
		devDept.Meshing.vector_fixed<T0> neighborPoint = new devDept.Meshing.vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
		MutableScalar neighborSize = new MutableScalar();
		object unset = uint.MaxValue;
		length = 0d;
		double quality;
		uint column;
		uint neighborElement = ToIndex(unset);
		trialPoint = center;
		for (k = 0u, cursor = neighbors.begin(); k < count; k++, cursor++)
		{
			dynamic entry = neighbors.getAt(cursor);
			var column_ = MemberSite(ref SplitCallSites.ColumnAccessSite, CSharpBinderFlags.None, -100412487, Typed, Plain);
			var accumulate = MemberSite(ref SplitCallSites.AssignVectorSiteA, CSharpBinderFlags.ResultDiscarded, -100412596, Typed | CSharpArgumentInfoFlags.IsStaticType, Plain, Typed);
			accumulate.Target(accumulate, typeof(VectorMath), column_.Target(column_, points, (object)entry), trialPoint);
		}

		// Scales the accumulated sum by 1/(count + 1); with two neighbours the three positions are
		// each weighted 1/3.
		object weight = 1d / (count + 1u);
		var scale = MemberSite(ref SplitCallSites.AssignVectorSiteB, CSharpBinderFlags.ResultDiscarded, -100412506, Typed | CSharpArgumentInfoFlags.IsStaticType, Plain, Typed);
		scale.Target(scale, typeof(VectorMath2), weight, trialPoint);
		valid = planner.TryFind(trialPoint, ref element, trialSize);
		score = 0d;
		if (valid)
		{
			var evaluate = MemberSite(ref SplitCallSites.EvaluateSplitSite, CSharpBinderFlags.None, -100412525, Typed, Typed, Typed, Typed, Typed, Plain, Typed, Typed | CSharpArgumentInfoFlags.IsRef);
			valid = ToFlag(evaluate.Target(evaluate, planner, trialPoint, element, trialSize, center, unset, size, ref length));
			// The term exceeds 0.5 exactly when length < spacing; for example, spacing² 0.5 and
			// length 0.5 give 0.5 / 0.75 ≈ 0.667.
			score = spacingSquared / (spacingSquared + length * length);
			valid &= score > 0.5;
			k = 0u;
			cursor = neighbors.begin();
			while (k < count && valid)
			{
				column = ToIndex(neighbors.getAt(cursor));
				sizes.get_val(column, neighborSize);
				VectorMath.CopySegmentToVector<T0, T0>(points.seg(column), neighborPoint);
				planner.TryLocate(neighborPoint, ref neighborElement);
				valid = planner.compute_length_2(trialPoint, element, trialSize, neighborPoint, neighborElement, neighborSize, ref length);
				quality = spacingSquared / (spacingSquared + length * length);
				valid &= quality > 0.5;
				k++;
				cursor++;
				score += quality;
			}
		}

		if (!valid)
		{
			score = 0d;
		}
	}

	/// <summary>
	/// Turns stored long edges into sample points. Edges shorter than minimumLength or no longer in
	/// the mesh are dropped. Each remaining edge is split into samplesPerEdge points, all samples
	/// are thinned with CompactPatches, and at most limit nodes are inserted.
	/// </summary>
	protected void SubdividePriorityEdges(DynamicVectorOps<T0, T1> mesh, SortedDictionary<Edge<T1>, double> priorities, double minimumLength, double spacing, uint samplesPerEdge, uint limit, devDept.Meshing.dense1D<T1> inserted)
	{
		List<Candidate> candidates;
		int k;
		double length;
		uint column;
		devDept.Meshing.dense2D<T0> edgePoints, allPoints;
		ResizableVector<T0> allSizes;
		Edge<T1> edge;
		uint first, second;
		ResizableVector<T0> edgeSizes;
		MutableScalar size;
		uint dimension;
		devDept.Meshing.vector_fixed<T0> point;
		FreeColumnMatrix<T0> coordinates = mesh.get_grid();
		ResizableVector<T0> values = mesh.get_weights();
		PathPlanner<T0, T1> planner = mesh.GetActiveSolver();
		edgePoints = new devDept.Meshing.dense2D<T0>();
		allPoints = new devDept.Meshing.dense2D<T0>();
		edgeSizes = new ResizableVector<T0>();
		allSizes = new ResizableVector<T0>();
		size = new MutableScalar();
		candidates = new List<Candidate>();
		length = 0d;
		dimension = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
		inserted.clear();
		// Needs at least two samples per edge, a non-zero budget and a non-empty map.
		if (priorities.Count == 0 || samplesPerEdge <= 1u || limit == 0u)
		{
			return;
		}

		candidates.Capacity = priorities.Count;
		foreach (KeyValuePair<Edge<T1>, double> entry in priorities)
		{
			edge = entry.Key;
			length = entry.Value;
			if (!(length < minimumLength) && mesh.HasNodePair(edge))
			{
				first = ToIndex(edge.GetNode(0u));
				second = ToIndex(edge.GetNode(1u));
				// Orders the endpoints so that (9,4) and (4,9) produce the same candidate.
				if (first > second)
				{
					DenseAlgorithms.Swap<uint>(ref first, ref second);
				}

				// The length is stored negated and is negated back when it is read.
				candidates.Add(new Candidate(-length, first, second));
			}
		}

		DenseAlgorithms.SortList<Candidate>(0u, (uint)candidates.Count, candidates);
		allPoints.reserve(dimension, (uint)candidates.Count, 1u);
		allSizes.reserve((uint)candidates.Count, 1u);
		for (k = 0; k != candidates.Count; k++)
		{
			length = (dynamic)candidates[k].first;
			first = ToIndex(candidates[k].second);
			second = ToIndex(candidates[k].third);
			values.subdivide((devDept.Meshing.dense2D<T0>)coordinates, first, second, -length, false, 2u, samplesPerEdge, edgePoints, edgeSizes);
			// With a non-default solver, each sample's size is replaced by the planner's value
			// whenever TryFindFromStart succeeds; otherwise the subdivision size is kept.
			if (!mesh.IsDefaultSolver())
			{
				for (column = 0u; column < edgePoints.cols(); column++)
				{
					point = new devDept.Meshing.vector_fixed<T0>(dimension);
					object source = edgePoints.data_col(column);
					var assign = MemberSite(ref PriorityCallSites.AppendRowSite, CSharpBinderFlags.ResultDiscarded, -100412520, Typed, Plain);
					assign.Target(assign, point, source);
					if (planner.TryFindFromStart(point, size))
					{
						edgeSizes.set_val(column, (double)size);
					}
				}
			}

			allPoints.push_back(edgePoints);
			allSizes.push_back(edgeSizes);
		}

		CompactPatches(mesh, allPoints, allSizes, spacing, 2);
		SelectRepresentatives(mesh, allPoints, allSizes, ref limit, inserted);
	}

	/// <summary>
	/// Filters the points in place, keeping earlier columns first. Mode &gt; 0 tests each point
	/// against points already kept, and mode ≠ 1 tests it against existing mesh nodes and then
	/// against inserted columns with factor 4. Kept points are shifted forward: columns 0..4 with 1
	/// and 3 rejected become 0, 1, 2.
	/// </summary>
	protected void CompactPatches(DynamicVectorOps<T0, T1> mesh, devDept.Meshing.dense2D<T0> points, ResizableVector<T0> sizes, double spacing, int mode)
	{
		uint kept;
		bool accepted;
		uint column, dimension;
		BoundaryTracker<T1> tracker;
		devDept.Meshing.vector_fixed<T0> point;
		MutableScalar size;
		BitColumnCursor<T0, T1> local;
		ResizableVector<T0> values = mesh.get_weights();
		PathPlanner<T0, T1> planner;
		BitColumnCursor<T0, T1> insertedColumns;
		uint count = points.cols();
		planner = mesh.GetActiveSolver();
		MeshElementIndex<T0, T1> index = mesh.GetConnectivity();
		insertedColumns = mesh.GetInsertedIndices();
		dimension = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
		local = new BitColumnCursor<T0, T1>(points, dimension);
		tracker = new BoundaryTracker<T1>(spacing, 1.5, new SegmentSampler(dimension));
		point = new devDept.Meshing.vector_fixed<T0>(dimension);
		size = new MutableScalar();
		if (mode > 0)
		{
			local.SetBasis(mesh.referenceVectorA, mesh.referenceVectorB);
		}

		for (column = kept = 0u; column < count; column++)
		{
			VectorMath.CopySegmentToVector<T0, T0>(points.seg(column), point);
			sizes.get_val(column, size);
			accepted = true;
			if (mode > 0)
			{
				accepted = tracker.IsPointCovered<T0>(point, size, sizes, local, planner);
			}

			if (accepted && mode != 1)
			{
				accepted = tracker.IsPointCovered<T0>(point, size, values, index, planner);
				if (accepted && !insertedColumns.empty())
				{
					// The factor is widened to 4 only for the inserted-column test and restored to
					// 1.5 afterwards, so later points use 1.5 again.
					tracker.SetParameters(spacing, 4d);
					accepted = tracker.IsCovered<T0>(point, size, values, insertedColumns);
					tracker.SetParameters(spacing, 1.5);
				}
			}

			if (accepted)
			{
				// Copies only when a gap has opened; otherwise the point is already in place.
				if (kept < column)
				{
					VectorMath.CopyVectorToDense1D<T0, T0>(0u, point, points.data_col(kept), points, dimension);
					sizes.set_val(kept, (double)size);
				}

				if (mode > 0)
				{
					// Registering the kept point right away makes later columns test against it,
					// so column order decides which of two close points survives.
					local.insert(kept);
				}

				kept++;
			}
		}

		points.resize(dimension, kept);
		sizes.resize(kept);
	}

	/// <summary>
	/// Inserts the first min(limit, columns) points as mesh nodes and stops at the first
	/// uint.MaxValue result. limit is reduced by the number inserted unless it is uint.MaxValue:
	/// limit 10 with 4 inserted leaves 6.
	/// </summary>
	protected void SelectRepresentatives(ElementTable<T0, T1> table, devDept.Meshing.dense2D<T0> points, ResizableVector<T0> sizes, ref uint limit, devDept.Meshing.dense1D<T1> inserted)
	{
		uint column, dimension;
		devDept.Meshing.vector_fixed<T0> point;
		MutableScalar size;
		uint node;
		uint count = Math.Min(limit, points.cols());
		dimension = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
		point = new devDept.Meshing.vector_fixed<T0>(dimension);
		size = new MutableScalar();
		inserted.clear();
		for (column = 0u; column < count; column++)
		{
			point = new devDept.Meshing.vector_fixed<T0>(points.data_col(column), (devDept.Meshing.dense1D<T0>)points, dimension);
			sizes.get_val(column, size);
			node = table.push_back_nodes(point, size);
			if (node == uint.MaxValue)
			{
				break;
			}

			var store = MemberSite(ref VectorCallSites.StoreSite, CSharpBinderFlags.ResultDiscarded, -100412539, Typed, Plain);
			store.Target(store, inserted, (object)node);
		}

		if (limit < uint.MaxValue)
		{
			limit = limit - inserted.GetRowCount();
		}
	}

	/// <summary>
	/// Converts at run time; a value that cannot convert implicitly raises RuntimeBinderException.
	/// </summary>
	private static uint ToIndex(dynamic value)
	{
		return value;
	}

	private static bool ToFlag(dynamic value)
	{
		return value;
	}

	/// <summary>
	/// Creates the call site on first use and stores it in the given static field, so later calls
	/// reuse it. There is one argument flag per argument, receiver included, and binding uses this
	/// class as the accessibility context.
	/// </summary>
	private static CallSite<TDelegate> MemberSite<TDelegate>(ref CallSite<TDelegate> site, CSharpBinderFlags flags, int nameId, params CSharpArgumentInfoFlags[] argumentFlags) where TDelegate : class
	{
		if (site == null)
		{
			CSharpArgumentInfo[] arguments = new CSharpArgumentInfo[argumentFlags.Length];
			for (int k = 0; k < argumentFlags.Length; k++)
			{
				arguments[k] = CSharpArgumentInfo.Create(argumentFlags[k], null);
			}

			site = CallSite<TDelegate>.Create(Binder.InvokeMember(flags, BinderNames.itd(nameId), null, typeof(AdvancingFrontMesher<T0, T1>), arguments));
		}

		return site;
	}

	/// <summary>
	/// Fields of these nested classes are static inside a generic class, so each T0, T1 combination
	/// holds its own cached sites.
	/// </summary>
	private static class SelectionCallSites
	{
		public static CallSite<Func<CallSite, devDept.Meshing.dense1D<T1>, object, object>> InvokeLookupA;
	}

	private static class ConnectivityCallSites
	{
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, object>> AppendValueSite;
	}

	private static class MetricCallSites
	{
		public static CallSite<MetricFunc<CallSite, PathPlanner<T0, T1>, devDept.Meshing.vector_fixed<T0>, uint, MutableScalar, object, uint, MutableScalar, double, object>> EvaluateMetricSite;
	}

	private static class RefinementCallSites
	{
		public static CallSite<Func<CallSite, HashSet<object>, object, object>> ContainsSite;
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, object>> AddToSetSite;
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, uint, object>> ResizeSite;
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, uint, object>> SetAtSiteA;
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, uint, object>> SetAtSiteB;
	}

	private static class AssemblyCallSites
	{
		public static CallSite<Func<CallSite, devDept.Meshing.dense1D<T1>, object, object>> LookupElementSite;
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, uint, object>> StoreAtSiteA;
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, object, object>> StoreAtSiteB;
	}

	private static class SplitCallSites
	{
		public static CallSite<Func<CallSite, devDept.Meshing.dense2D<T0>, object, object>> ColumnAccessSite;
		public static CallSite<Action<CallSite, Type, object, devDept.Meshing.vector_fixed<T0>>> AssignVectorSiteA;
		public static CallSite<Action<CallSite, Type, object, devDept.Meshing.vector_fixed<T0>>> AssignVectorSiteB;
		public static CallSite<MetricFunc<CallSite, PathPlanner<T0, T1>, devDept.Meshing.vector_fixed<T0>, uint, MutableScalar, devDept.Meshing.vector_fixed<T0>, object, MutableScalar, double, object>> EvaluateSplitSite;
	}

	private static class PriorityCallSites
	{
		public static CallSite<Action<CallSite, devDept.Meshing.vector_fixed<T0>, object>> AppendRowSite;
	}

	private static class VectorCallSites
	{
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, object>> StoreSite;
	}

	private static class GenerationCallSites
	{
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, object>> AppendSiteA;
		public static CallSite<Action<CallSite, devDept.Meshing.dense1D<T1>, object>> AppendSiteB;
		public static CallSite<RefCallDelegate<CallSite, DynamicVectorOps<T0, T1>, object, devDept.Meshing.dense1D<T1>, bool>> VisitSite;
	}
}
