/*
 * Holds the state of a tetrahedral insertion mesher on top of the element table: a point-location
 * index over the live mesh (Connectivity2), an element-set tracker, and a second index over copied
 * background-mesh arrays that the active planner can search. Nodes go in through ProcessBatch and
 * the insert overloads, which list failures and add each inserted node to Connectivity2.
 * store_surface_mesh swaps in a planner over the background copy that falls back to the default
 * planner. Refine and RunRefinementLoop drive insertion in stages reported through BatchControl,
 * while ClearState and ResetRegion undo work and compact the tables.
 */
using System;
using System.Collections.Generic;
using devDept.Meshing;

	internal partial class DynamicVectorOps<T0, T1> : ElementTable<T0, T1> where T0 : new() where T1 : new()
	{
		/// <summary>
		/// Connectivity2 is built over Grid, Connectivity, Buffer and Values, and
		/// SecondaryConnectivity over WorkDim, WorkValuesA, WorkValuesB and Buffer2, so the
		/// background copy store_surface_mesh writes into those four objects is what the secondary
		/// index works on. Here Controller shares Counter and Flags3 ends up null.
		/// </summary>
		public DynamicVectorOps(SegmentSampler sampler, ElementList<T1> elements, Evaluator<T1> elementEvaluator, ResizableVector<T0> points, AdvancingFrontMesher<T0, T1> mesher, FaceRegistry<T1> faces, DynamicBindingSites.SiteHolders sites) : base(sampler, elements, elementEvaluator, points, mesher, faces, sites)
		{
			this.evaluator = faces;
			this.level = Convert.ToUInt32(0U);
			uint dimension = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
			uint sides = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Value);
			this.referenceVectorA = new vector_fixed<T0>(dimension);
			dynamic zero = 0.0;
			this.referenceVectorA.CopyFrom(zero);
			this.referenceVectorB = new vector_fixed<T0>(dimension);
			this.referenceVectorB.CopyFrom(zero);
			this.Connectivity2 = new MeshElementIndex<T0, T1>(this.Grid, this.Connectivity, this.Buffer, this.Values);
			this.Tracker = new EventTracker<T0, T1>();
			this.Accumulator = new MeshRefiner3<T1>();
			this.Flags3 = null;
			this.Counter = new UnsignedCounter(1U);
			this.Controller = new ConvergenceFlag(this.Counter, sides);
			this.WorkDim = new FreeColumnMatrix<T0>(dimension);
			this.WorkValuesA = new FreeColumnMatrix<T1>(Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Value));
			this.WorkValuesB = new FreeColumnMatrix<T1>(sides);
			this.Buffer2 = new dense1D<T1>();
			this.ObjectBuffer = new dense1D<object>();
			this.Pool = new ResizableVector<T0>(sampler);
			this.SecondaryConnectivity = new MeshElementIndex<T0, T1>(this.WorkDim, this.WorkValuesA, this.WorkValuesB, this.Buffer2);
			this.DefaultSolver = null;
			this.ActiveSolver = null;
			this.DefaultSolver = new PathPlanner<T0, T1>(this.Weights, this.Connectivity2, true, new ElementTable<T0, T1>.ColorDataSource(this.Flags), null);
			this.ActiveSolver = this.DefaultSolver;
		}

		/// <summary>
		/// Unlike the other constructor, Controller gets its own new counter instead of Counter
		/// until ClearState hands it Counter, and Flags3 keeps its initial empty list.
		/// </summary>
		public DynamicVectorOps()
		{
			this.evaluator = new FaceRegistry<T1>();
			this.level = Convert.ToUInt32(0U);
			uint dimension = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
			uint sides = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Value);
			this.referenceVectorA = new vector_fixed<T0>(dimension);
			dynamic zero = 0.0;
			this.referenceVectorA.CopyFrom(zero);
			this.referenceVectorB = new vector_fixed<T0>(dimension);
			this.referenceVectorB.CopyFrom(zero);
			this.Connectivity2 = new MeshElementIndex<T0, T1>(this.Grid, this.Connectivity, this.Buffer, this.Values);
			this.Tracker = new EventTracker<T0, T1>();
			this.Accumulator = new MeshRefiner3<T1>();
			this.Counter = new UnsignedCounter(1U);
			this.Controller = new ConvergenceFlag(new UnsignedCounter(1U), sides);
			this.WorkDim = new FreeColumnMatrix<T0>(dimension);
			this.WorkValuesA = new FreeColumnMatrix<T1>(Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Value));
			this.WorkValuesB = new FreeColumnMatrix<T1>(sides);
			this.Buffer2 = new dense1D<T1>();
			this.ObjectBuffer = new dense1D<object>();
			this.Pool = new ResizableVector<T0>();
			this.SecondaryConnectivity = new MeshElementIndex<T0, T1>(this.WorkDim, this.WorkValuesA, this.WorkValuesB, this.Buffer2);
			this.DefaultSolver = null;
			this.ActiveSolver = null;
			this.DefaultSolver = new PathPlanner<T0, T1>(this.Weights, this.Connectivity2, true, new ElementTable<T0, T1>.ColorDataSource(this.Flags), null);
			this.ActiveSolver = this.DefaultSolver;
		}

		public dense1D<T1> GetResults()
		{
			// Returns the Residuals list itself, so later changes to it show through.
			return this.Residuals;
		}

		public void Reset()
		{
			// State is cleared before destroy runs.
			this.ClearState();
			this.destroy();
		}

		public void ClearState()
		{
			this.level = 0U;
			this.Residuals.clear_hard();
			this.Connectivity2.EndEdit();
			this.Tracker.ReleaseCavity();
			this.Counter.AssignUint(1U);
			// Counter is reset to 1 and then given to Controller, which links the two whichever
			// constructor was used.
			this.Controller.SetCounter(this.Counter);
			this.WorkDim.ClearFully();
			this.WorkValuesA.ClearFully();
			this.WorkValuesB.ClearFully();
			this.Buffer2.clear_hard();
			this.ObjectBuffer.clear_hard();
			this.Pool.clear_hard();
			this.SecondaryConnectivity.EndEdit();
		}

		public bool IsInsertable(uint node, uint element)
		{
			// Connectivity2 is asked only when init_memory succeeds.
			bool insertable = this.init_memory(node, element);
			if (insertable)
			{
				insertable = this.Connectivity2.HasNode(node);
			}
			return insertable;
		}

		public void RemoveNodeAndNotify(uint node)
		{
			this.Connectivity2.remove_node(node);
			this.purge_node_data(node);
		}

		/// <summary>
		/// Because this hides rather than overrides the base method, a call through an ElementTable
		/// reference skips the Connectivity2 removal.
		/// </summary>
		public new void destroy_node(uint node)
		{
			this.Connectivity2.remove_node(node);
			base.destroy_node(node);
		}

		public void SetNodeData(uint node, uint element, dense1D<T1> data)
		{
			this.Connectivity2.ApplyEach(node, element, data);
			this.destroy_nodes_refs(node, element, data);
		}

		public uint DestroyMarkedNodes(uint start)
		{
			uint cols = this.Grid.cols();
			uint destroyed = 0U;
			dynamic invalidIndex = uint.MaxValue;
			// Scans columns from start up to Grid.cols(), so a start at or past that count
			// destroys nothing and returns 0. A column goes when its Values entry is uint.MaxValue
			// and it is still valid, through this class's destroy_node so Connectivity2 drops it
			// too.
			for (uint i = start; i < cols; i += 1U)
			{
				if (this.Values[i] == invalidIndex && this.Grid.IsValidColumnDynamic(i))
				{
					this.destroy_node(i);
					destroyed += 1U;
				}
			}
			return destroyed;
		}

		public void Rebuild()
		{
			dense1D<T1> elements = new dense1D<T1>();
			// Room is reserved for the column count times the reference ratio.
			elements.reserve(this.Connectivity.cols() * (uint)TetrahedronElement<T1>.GetReferenceRatio(), 1U);
			this.Flags2.reset(1U);
			// Flags2 is reset so the collector, which receives it, starts with no tags.
			this.ForEachRow(DynamicAlgorithms.FilteredCollector<T1>.Create(elements, this.Flags2));
			// referenceVectorA and referenceVectorB are filled from the grid points of the
			// collected elements, then Connectivity2 is refilled over that range.
			DynamicMeshOps.ComputeMinimum<T0, T1>(this.Grid, elements.begin(), elements.end(), elements, this.referenceVectorA, this.referenceVectorB);
			this.Connectivity2.FillRange(this.referenceVectorA, this.referenceVectorB, elements);
		}

		public MeshElementIndex<T0, T1> GetConnectivity()
		{
			return this.Connectivity2;
		}

		public PathPlanner<T0, T1> GetActiveSolver()
		{
			return this.ActiveSolver;
		}

		public bool IsDefaultSolver()
		{
			// Reference comparison: true only while no background planner has replaced the
			// default.
			return (object)this.ActiveSolver == (object)this.DefaultSolver;
		}

		public void Initialize()
		{
			// Compact runs before the current connectivity and Flags are stored as the background
			// mesh.
			this.Compact();
			dense2D<T1> connectivity = this.Connectivity;
			this.store_surface_mesh(connectivity, this.Flags);
		}

		/// <summary>
		/// Makes the tetrahedra of connect, over the current nodes, the background mesh: their
		/// copy, neighbours and node-to-element map go into the secondary index, and the active
		/// solver becomes a planner over that index that falls back on the default solver.
		/// colors gives the colour of each background element. Returns false, with the solver
		/// left as it was, when the copies or the neighbours cannot be built.
		/// </summary>
		public bool store_surface_mesh(dense2D<T1> connect, dense1D<object> colors)
		{
			uint nodes = this.Grid.cols();
			dynamic none = uint.MaxValue;
			// A failed copy or a negative BuildNeighbors result returns before ActiveSolver is
			// touched.
			if (!this.WorkDim.copy(this.Grid) || !this.WorkValuesA.copy(connect))
			{
				return false;
			}
			if (NearestNodeFinder.BuildNeighbors<T1>(this.WorkValuesA, this.WorkValuesB, 0, 5) < 0)
			{
				return false;
			}
			this.Buffer2.clear();
			// Buffer2 starts with one uint.MaxValue entry per node, which stays for nodes in no
			// element.
			this.Buffer2.resize(nodes, none);
			for (uint element = 0U; element < connect.cols(); element++)
			{
				for (uint corner = 0U; corner < connect.rows(); corner++)
				{
					uint node = Convert.ToUInt32(connect.getAt(corner, element));
					// Corner values at or past the node count are skipped.
					if (node < nodes)
					{
						dynamic value = element;
						this.Buffer2.insert(node, value);
					}
				}
			}
			// The seed range is computed only after Buffer2 is filled.
			this.SecondaryConnectivity.ComputeSeedRange();
			this.ActiveSolver = new PathPlanner<T0, T1>(this.Weights, this.SecondaryConnectivity, true, new ElementTable<T0, T1>.ColorDataSource(colors), this.DefaultSolver);
			return true;
		}

		public bool TryLocateWithIndex(vector_fixed<T0> point, ref uint index, MutableScalar scalar)
		{
			// False when there is no active planner.
			return this.ActiveSolver != null && this.ActiveSolver.TryFind(point, ref index, scalar);
		}

		public bool TryLocate(vector_fixed<T0> point, MutableScalar scalar)
		{
			// The index starts as uint.MaxValue and the found index is not passed back.
			uint index = uint.MaxValue;
			return this.TryLocateWithIndex(point, ref index, scalar);
		}

		public void Refine(vector_fixed<T0> lower, vector_fixed<T0> upper, double minSize, double maxSize, BatchControl<T0, T1> control)
		{
			dense1D<T1> added = new dense1D<T1>();
			added.reserve(this.AddedElements.GetSetCount(), 1U);
			this.AddedElements.WriteSetIndices(added);
			// lower and upper are overwritten with values computed from the added elements'
			// points; minSize then serves as the box scale and maxSize as the sample fraction.
			DynamicMeshOps.ComputeMinimum<T0, T1>(this.Grid, added.begin(), added.end(), added, lower, upper);
			this.MeshBoxAndInsert(added, lower, upper, minSize, maxSize, control);
		}

		/// <summary>
		/// Meshes the box lower to upper grown about its centre by scale, then inserts into it a
		/// share fraction of the added node count of sample nodes on the faces of the box grown by
		/// (scale + 1) / 2, and last the added nodes. Nodes that fail to go in are left out of the
		/// mesh.
		/// </summary>
		public void MeshBoxAndInsert(dense1D<T1> added, vector_fixed<T0> lower, vector_fixed<T0> upper, double scale, double fraction, BatchControl<T0, T1> control)
		{
			uint dimension = Convert.ToUInt32(ElementTable<T0, T1>.ElementSize.Dimension);
			vector_fixed<T0> boxLower = new vector_fixed<T0>(dimension);
			vector_fixed<T0> boxUpper = new vector_fixed<T0>(dimension);
			dense1D<T1> samples = new dense1D<T1>();
			dense1D<T1> failed = new dense1D<T1>();
			for (uint k = 0U; k < dimension; k++)
			{
				// Example: lower 0, upper 2 and scale 3 give centre 1 and half-width 3, so the box
				// spans -2 to 4 on that axis.
				double centre = 0.5 * (Convert.ToDouble(lower[k]) + Convert.ToDouble(upper[k]));
				double half = 0.5 * scale * (Convert.ToDouble(upper[k]) - Convert.ToDouble(lower[k]));
				dynamic low = centre - half;
				dynamic high = centre + half;
				boxLower[k] = low;
				boxUpper[k] = high;
			}
			this.InitializeBoundingBox(boxLower, boxUpper);
			// The sample count is the fraction of the added count rounded down, e.g. 0.5 of 7
			// nodes gives 3.
			this.ComputeSamples(lower, upper, Convert.ToUInt32(Math.Floor(fraction * added.GetRowCount())), scale, samples);
			// One batch of weight 1.0 covers samples and added nodes; samples are inserted first.
			BatchControl<T0, T1> batch = control.StartBatch(1.0, samples.GetRowCount() + added.GetRowCount());
			this.ProcessBatch(samples, failed, batch);
			this.ProcessBatch(added, failed, batch);
			control.EndStage(1U);
		}

		public void RunRefinementLoop(AdvancingFrontMesher<T0, T1> mesher, BatchControl<T0, T1> control)
		{
			// Progress is sized by the free column capacity and split 0.33 to generation and 0.67
			// to insertion.
			uint capacity = this.get_grid().cols_capacity() - this.num_nodes();
			BatchControl<T0, T1> generateControl = control.StartBatch(0.33, capacity);
			dense1D<T1> batch = new dense1D<T1>();
			dense1D<T1> failed = new dense1D<T1>();
			BatchControl<T0, T1> insertControl = control.StartBatch(0.67, capacity);
			bool more;
			do
			{
				// The loop stops once GenerateMesh returns false or the control is interrupted;
				// failed is cleared each round, so it holds only the current batch's failures.
				more = mesher.GenerateMesh(this, batch, generateControl);
				generateControl.Advance(batch.GetRowCount());
				failed.clear();
				this.ProcessBatch(batch, failed, insertControl);
			}
			while (more && !control.IsInterrupted());
			// The tracker is released after the loop, before stage 2 ends.
			this.Tracker.ReleaseCavity();
			control.EndStage(2U);
		}

		public void ResetRegion(uint start, bool compactRows, bool compactColumns)
		{
			dense1D<T1> mapping = new dense1D<T1>();
			// Regions are collapsed before marked nodes from start are destroyed and Residuals is
			// cleared.
			this.CollapseRegions();
			this.DestroyMarkedNodes(start);
			this.Residuals.clear();
			if (compactRows)
			{
				this.CompactRows(mapping);
			}
			if (compactColumns)
			{
				// mapping is filled only by CompactRows, so it is still empty here when
				// compactRows is false.
				this.remove_extra_connectivities(mapping);
			}
		}

		public void ProcessBatch(dense1D<T1> batch, dense1D<T1> failed, BatchControl<T0, T1> control)
		{
			// Batches of 8 nodes or fewer keep their order; larger ones are reordered using
			// Counter.
			if (batch.GetRowCount() > 8U)
			{
				MeshArrayHelpers.ReorderByFunctor<T1>(batch, this.Counter);
			}
			// Indexing is on, so each inserted node is added to Connectivity2.
			this.insert(batch.begin(), batch.end(), batch, true, failed, control);
		}

		public void insert(uint first, uint last, dense1D<T1> nodes, bool index, dense1D<T1> failed, BatchControl<T0, T1> control)
		{
			uint checkInterval = 10000U;
			uint count = 0U;
			while (first != last)
			{
				// The interrupt is checked once every 10000 nodes, when count before the increment
				// is 9999, 19999 and so on; on break the remaining nodes are neither inserted nor
				// added to failed.
				if (count++ % checkInterval == checkInterval - 1U && control.IsInterrupted())
				{
					break;
				}
				dynamic node = nodes.getAt(first);
				uint nodeIndex = node;
				first += 1U;
				if (!this.insert(nodeIndex, index))
				{
					failed.push_back(node);
				}
				// Progress advances for failed nodes too.
				control.Advance(1U);
			}
		}

		public bool insert(uint node, bool index)
		{
			// Scratch is the seed list and 1e-12 the acceptance tolerance.
			bool inserted = this.insert(node, this.Scratch, 1E-12);
			if (inserted & index)
			{
				this.Connectivity2.insert_node(node);
			}
			return inserted;
		}

		/// <summary>
		/// Supplies the measure ExpandFrontier compares with 1 + tolerance; the first constructor
		/// sets it to the faces argument.
		/// </summary>
		public FaceRegistry<T1> evaluator;

		/// <summary>
		/// Passed to Accumulator on every search; ClearState resets it to 0.
		/// </summary>
		public uint level;

		/// <summary>
		/// Written by Rebuild and then handed with referenceVectorB to Connectivity2.FillRange.
		/// </summary>
		public vector_fixed<T0> referenceVectorA;

		public vector_fixed<T0> referenceVectorB;

		/// <summary>
		/// Point-location index over the live mesh: searched when a node is inserted and kept in
		/// step as nodes are added or removed.
		/// </summary>
		public MeshElementIndex<T0, T1> Connectivity2;

		/// <summary>
		/// Holds the element set built by the last ExpandFrontier; its elements decide whether a
		/// search found anything.
		/// </summary>
		public EventTracker<T0, T1> Tracker;

		/// <summary>
		/// Nodes whose shells ResetNodeShells recolours; GetResults returns it.
		/// </summary>
		public dense1D<T1> Residuals = new dense1D<T1>();

		public MeshRefiner3<T1> Accumulator = new MeshRefiner3<T1>();

		public List<bool> Flags3 = new List<bool>();

		/// <summary>
		/// Starts at 1, orders large batches and is shared with Controller.
		/// </summary>
		public UnsignedCounter Counter;

		/// <summary>
		/// Passed to every element search in insert.
		/// </summary>
		public ConvergenceFlag Controller;

		/// <summary>
		/// WorkDim, WorkValuesA and WorkValuesB hold the grid, connectivity and neighbour copies
		/// that store_surface_mesh makes.
		/// </summary>
		public FreeColumnMatrix<T0> WorkDim;

		public FreeColumnMatrix<T1> WorkValuesA;

		public FreeColumnMatrix<T1> WorkValuesB;

		/// <summary>
		/// Background node-to-element entries, sized to the node count by store_surface_mesh.
		/// </summary>
		public dense1D<T1> Buffer2 = new dense1D<T1>();

		public dense1D<object> ObjectBuffer = new dense1D<object>();

		public ResizableVector<T0> Pool;

		public MeshElementIndex<T0, T1> SecondaryConnectivity;

		public PathPlanner<T0, T1> DefaultSolver;

		/// <summary>
		/// The planner TryLocate searches; it is DefaultSolver until store_surface_mesh succeeds.
		/// </summary>
		public PathPlanner<T0, T1> ActiveSolver;
	}
