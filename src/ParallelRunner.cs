/*
 * Filters a node list against a mesh and sets a target value for each node that stays. Surviving
 * nodes' shells are gathered into a sorted, deduplicated set. When that set has more than
 * REFERENCE_DIM nodes, a convex hull built over it feeds InterpolateSizes. Each remaining node
 * then gets its target through MeshBuilder's index of the set, and nodes is empty on every return.
 */
using System;
using devDept.Meshing;

sealed class ParallelRunner
{
	public static void SimplifyMesh<T, V>(devDept.Meshing.dense1D<V> nodes, ConstraintRecoveryMesh<T, V> mesh, devDept.Meshing.Tetramesh.UpdateProgressDelegate progress) where T : new() where V : new()
	{
		if (nodes.empty())
		{
			return;
		}
		FreeColumnMatrix<T> positions = mesh.get_grid();
		ResizableVector<T> targets = mesh.get_weights();
		dense1D<V> shellNodes = new dense1D<V>();
		dense1D<V> shell = new dense1D<V>();
		bool shellFlag = false;
		// CompactMatching returns the end of the kept range, and the list is resized to it.
		uint last = mesh.CompactMatching(nodes.begin(), nodes.end(), nodes, false);
		nodes.resize(last - nodes.begin());
		if (nodes.empty())
		{
			return;
		}
		uint count = nodes.GetRowCount();
		for (uint index = 0; index < count; index++)
		{
			uint node = Convert.ToUInt32(nodes.getAt(index));
			mesh.get_node_shell(node, shell, ref shellFlag, uint.MaxValue);
			// Each shell is appended after start, and only that tail is sorted, deduplicated and
			// compacted, so duplicates between different nodes remain until the full sort below.
			uint start = shellNodes.GetRowCount();
			mesh.ScatterDense(shell, shellNodes.begin(), shellNodes);
			last = shellNodes.begin() + start;
			DenseAlgorithms.SortRange(last, shellNodes.end() - last, shellNodes);
			shellNodes.resize(DenseAlgorithms.RemoveConsecutive(last, shellNodes.end(), shellNodes) - shellNodes.begin());
			last = mesh.CompactMatching(last, shellNodes.end(), shellNodes, true);
			shellNodes.resize(last - shellNodes.begin());
		}
		if (shellNodes.GetRowCount() > Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM))
		{
			ConstraintRecoveryMesh<T, V> hull = new ConstraintRecoveryMesh<T, V>();
			Tetramesh.data_type<T, V> data = new Tetramesh.data_type<T, V>();
			data.pos = positions;
			data.isolated_nodes = shellNodes;
			hull.Settings.basic_mode = Tetramesh.settings_type.basic_mode_type.CONVEX_HULL_MODE;
			hull.Settings.optim_level = 6;
			hull.RunSimpleMode(data, progress);
			if (!data.error_raised())
			{
				DynamicBindingSites.SiteHolders.InterpolateSizes(data.pos, data.connectM, data.neighbors, data.ancestors, targets, nodes);
			}
			// Compacts again after interpolation; an empty list ends the call.
			last = mesh.CompactMatching(nodes.begin(), nodes.end(), nodes, false);
			nodes.resize(last - nodes.begin());
			count = nodes.GetRowCount();
			if (count == 0)
			{
				return;
			}
		}
		MeshBuilder<T> builder = new MeshBuilder<T>();
		UnsignedCounter counter = new UnsignedCounter(1);
		// The whole set is sorted and deduplicated before being reordered with a counter starting
		// at 1 and handed to builder.
		DenseAlgorithms.SortRange(shellNodes.begin(), shellNodes.end(), shellNodes);
		shellNodes.resize(DenseAlgorithms.RemoveConsecutive(shellNodes.begin(), shellNodes.end(), shellNodes) - shellNodes.begin());
		MeshArrayHelpers.ReorderByFunctor(shellNodes, counter);
		builder.AssignVector(positions, shellNodes);
		// When the hull step was skipped, count still matches nodes, because nodes is unchanged in
		// that case.
		for (uint index = 0; index < count; index++)
		{
			uint node = Convert.ToUInt32(nodes.getAt(index));
			uint mapped = builder.FindIndex(node);
			targets.set_val(node, targets, mapped);
		}
		nodes.clear();
	}
}
