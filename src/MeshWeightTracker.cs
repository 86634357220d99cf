/*
 * Weighs a mesh change by how it alters two quantities measured by a MeshSource, returning
 * (first/baseFirst)^firstExponent times (second/baseSecond)^secondExponent. A reference mesh can
 * be stored with set_ref and compared against later. Every ratio query returns 1 when the source
 * is detached or both exponents are zero, so SetExponents must come before set_ref for a reference
 * to be recorded. The nodes buffer is shared scratch that each collection overwrites.
 */
using System;

internal sealed class MeshWeightTracker<T0, T1> where T0 : new()
	where T1 : new()
{
	private MeshSource<T0, T1> source;

	private double firstExponent;

	private double secondExponent;

	private double referenceFirst;

	private double referenceSecond;

	/// <summary>
	/// Copy of the mesh last accepted by set_ref; referenceFirst and referenceSecond stay 1 until
	/// then.
	/// </summary>
	private devDept.Meshing.dense2D<T1> referenceMesh = new devDept.Meshing.dense2D<T1>();

	private devDept.Meshing.dense1D<T1> nodes = new devDept.Meshing.dense1D<T1>();

	public MeshWeightTracker(MeshSource<T0, T1> meshSource)
	{
		source = meshSource;
		firstExponent = 0d;
		secondExponent = 0d;
		referenceFirst = 1d;
		referenceSecond = 1d;
	}

	public void SetExponents(double first, double second)
	{
		firstExponent = first;
		secondExponent = second;
	}

	public double Ratio(double baseFirst, double baseSecond, double first, double second)
	{
		// Example: exponents 1 and 0, baseFirst 2 and first 3 give 1.5 times 1, so 1.5.
		return System.Math.Pow(first / baseFirst, firstExponent) * System.Math.Pow(second / baseSecond, secondExponent);
	}

	public double ComputeRatio(devDept.Meshing.dense2D<T1> mesh, devDept.Meshing.dense2D<T1> other)
	{
		if (source.IsDetached())
		{
			return 1d;
		}
		if (firstExponent == 0d && secondExponent == 0d)
		{
			return 1d;
		}
		double baseFirst = 0d;
		double baseSecond = 0d;
		double first = 0d;
		double second = 0d;
		MeshWeightTracker<T0, T1>.CollectNodes(mesh, nodes);
		source.MeasureNodes(nodes, ref baseFirst, ref baseSecond, true);
		// When other is empty the buffer keeps mesh's nodes, so the replacement is measured over
		// those.
		if (!other.empty())
		{
			MeshWeightTracker<T0, T1>.CollectNodes(other, nodes);
		}
		source.MeasureReplacement(mesh, other, nodes, ref first, ref second, true);
		return Ratio(baseFirst, baseSecond, first, second);
	}

	public void set_ref(devDept.Meshing.dense2D<T1> mesh)
	{
		if (source.IsDetached())
		{
			return;
		}
		if (firstExponent == 0d && secondExponent == 0d)
		{
			return;
		}
		referenceMesh.copy(mesh);
		MeshWeightTracker<T0, T1>.CollectNodes(mesh, nodes);
		source.MeasureNodes(nodes, ref referenceFirst, ref referenceSecond, true);
	}

	public double CurrentRatio()
	{
		return Ratio(referenceFirst, referenceSecond, 1d, 1d);
	}

	public double ComputeRatioAgainstReference(devDept.Meshing.dense2D<T1> mesh)
	{
		if (source.IsDetached())
		{
			return 1d;
		}
		if (firstExponent == 0d && secondExponent == 0d)
		{
			return 1d;
		}
		double first = 0d;
		double second = 0d;
		// An empty mesh skips collection, leaving the buffer as the previous collection filled it.
		if (!mesh.empty())
		{
			MeshWeightTracker<T0, T1>.CollectNodes(mesh, nodes);
		}
		source.MeasureReplacement(referenceMesh, mesh, nodes, ref first, ref second, true);
		return Ratio(referenceFirst, referenceSecond, first, second);
	}

	public void replace_mesh(devDept.Meshing.dense2D<T1> oldMesh, devDept.Meshing.dense2D<T1> newMesh)
	{
		if (!source.IsDetached())
		{
			source.ReplaceElements(oldMesh, newMesh);
		}
	}

	public void remove_node(uint node)
	{
		if (!source.IsDetached())
		{
			source.ClearNodeRecord(node);
		}
	}

	public void add_node(uint node)
	{
		if (!source.IsDetached())
		{
			source.SetNodeRecord(node, 0d, true, 0d);
		}
	}

	/// <summary>
	/// Leaves result holding each node of mesh once, in sorted order. Elements are flattened,
	/// sorted, consecutive repeats dropped and the tail cut off, so 3,1,3,2 becomes 1,2,3.
	/// </summary>
	private static void CollectNodes(devDept.Meshing.dense2D<T1> mesh, devDept.Meshing.dense1D<T1> result)
	{
		result.clear();
		if (mesh.empty())
		{
			return;
		}
		DynamicMeshOps.ForEachElementTo1D<T1>(mesh, result, new TetrahedronElement<T1>());
		DenseAlgorithms.SortRange<T1>(result.begin(), result.end(), result);
		result.resize(DenseAlgorithms.RemoveConsecutive<T1>(result.begin(), result.end(), result) - result.begin());
	}
}
