using System;
using System.Linq;
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal sealed partial class PathPlanner<T0, T1> : PathLocatorBase<T0, T1>
	where T0 : new()
	where T1 : new()
{
	private readonly ResizableVector<T0> metric;

	private readonly dense2D<T0> points;

	private readonly dense2D<T1> elements;

	private bool useDirectLength;

	private PathPlanner<T0, T1> fallback;

	private SegmentSampler sampler;

	private ConvergenceFlag convergence = new ConvergenceFlag(new UnsignedCounter(1u), Convert.ToUInt32(TetrahedronElement<T1>.SideCount.N_SIDES));

	private dense2D<T0> pathPoints = new dense2D<T0>();

	private ResizableVector<T0> pathValues = new ResizableVector<T0>();

	private dense1D<T1> pathIndices = new dense1D<T1>();

	private dense1D<T0> pathLengths = new dense1D<T0>();

	public PathPlanner(ResizableVector<T0> vector, MeshElementIndex<T0, T1> index, bool useDirectLength, ElementTable<T0, T1>.ColorDataSource colors, PathPlanner<T0, T1> fallback = null)
		: base(vector, index, colors)
	{
		this.metric = vector;
		this.points = index.get_P();
		this.elements = index.GetElements();
		this.useDirectLength = useDirectLength;
		this.fallback = fallback;
		this.sampler = new SegmentSampler(vector.DefaultTag);
	}

	public void ClearAll()
	{
		this.pathPoints.clear();
		this.pathValues.clear();
		this.pathIndices.clear();
		this.pathLengths.clear();
	}

	public bool TryFind(vector_fixed<T0> point, ref uint element, MutableScalar value)
	{
		bool found = this.TryLocatePoint(point, ref element, value);
		if (!found && this.fallback != null)
		{
			// uint.MaxValue means "no known element" to the locators, so the fallback starts a
			// fresh search. It is reset again afterwards because an element index from the
			// fallback's mesh does not apply to this one.
			element = uint.MaxValue;
			found = this.fallback.TryFind(point, ref element, value);
			element = uint.MaxValue;
		}

		if (!found)
		{
			// This assigns only the local parameter; the caller's object keeps its previous value.
			value = new MutableScalar(0.0);
		}

		return found;
	}

	public bool TryFindFromStart(vector_fixed<T0> point, MutableScalar value)
	{
		uint element = uint.MaxValue;
		return this.TryFind(point, ref element, value);
	}

	public uint FindIndex(uint index)
	{
		return this.MapIndex(index);
	}

	/// <summary>
	/// Moves the listed nodes of this planner's mesh to where positions holds them, so its metric
	/// follows a boundary that has moved; nodes beyond its point table are left out. The point
	/// index is rebuilt around the change.
	/// </summary>
	public void set_boundary_velocity(dense2D<T0> positions, dense1D<T1> nodes)
	{
		uint rows = Math.Min(this.points.rows(), positions.rows());
		this.GetElementIndex().BeginEdit();
		for (uint k = nodes.begin(); k != nodes.end(); k++)
		{
			uint node = (dynamic)nodes.getAt(k);
			if (node < this.points.cols() && node < positions.cols())
			{
				for (uint row = 0u; row < rows; row++)
				{
					this.points.insertAt(row, node, positions.getAt(row, node));
				}
			}
		}

		this.GetElementIndex().EndEdit();
	}

	public bool TryLocate(vector_fixed<T0> point, ref uint element)
	{
		this.GetElementIndex().FindElementContainingAt(point, ref element, 1E-12, false, this.convergence);
		// The locator leaves element at uint.MaxValue when no containing element is found.
		return element != uint.MaxValue;
	}

	public double ComputeDistance(vector_fixed<T0> start, vector_fixed<T0> end)
	{
		bool found = this.TryComputePath(start, end, double.MaxValue);
		if (!found)
		{
			return (double)0;
		}

		dynamic last = this.pathLengths.back();
		// back() is read only after found is checked, when the path holds entries.
		return last;
	}

	public bool compute_length_2(vector_fixed<T0> start, uint startElement, MutableScalar startValue, vector_fixed<T0> end, uint endElement, MutableScalar endValue, ref double length)
	{
		bool found = true;
		length = 0.0;
		if (this.useDirectLength)
		{
			length = this.metric.compute_length(start, end, (double)startValue, (double)endValue, false);
		}
		else
		{
			// A start element of uint.MaxValue means it is unknown; locating it lets the path be
			// built from a known element instead of sampled.
			if (startElement == uint.MaxValue)
			{
				found = this.TryLocate(start, ref startElement);
			}

			if (found)
			{
				found = this.TryBuildPath(start, startElement, startValue, end, endElement, endValue, double.MaxValue);
			}
			else
			{
				found = this.SamplePath(start, end, startElement, startValue, endValue, double.MaxValue);
			}

			if (found)
			{
				dynamic last = this.pathLengths.back();
				length = last;
			}
		}

		return found;
	}

	public bool IsShorterThan(vector_fixed<T0> start, uint startElement, MutableScalar startValue, vector_fixed<T0> end, uint endElement, MutableScalar endValue, double limit)
	{
		double length = double.MaxValue;
		bool found = true;
		dynamic invalid = uint.MaxValue;
		if (this.useDirectLength)
		{
			length = SegmentSampler.EvaluatePair(start, end, (double)startValue, (double)endValue, false);
		}
		else
		{
			if (startElement == invalid)
			{
				found = this.TryLocate(start, ref startElement);
			}

			if (found)
			{
				found = this.TryBuildPath(start, startElement, startValue, end, endElement, endValue, limit);
			}
			else
			{
				found = this.SamplePath(start, end, startElement, startValue, endValue, limit);
			}

			if (found)
			{
				dynamic last = this.pathLengths.back();
				length = last;
			}
		}

		// The result is true when the length exceeds the limit, including when it stays at
		// double.MaxValue because no path was found.
		return length > limit;
	}

	private bool ContainsAt(vector_fixed<T0> point, uint element)
	{
		return this.GetElementIndex().ContainsPoint(point, element, 1E-12);
	}

	private bool TryComputePath(vector_fixed<T0> start, vector_fixed<T0> end, double limit)
	{
		uint startElement = uint.MaxValue;
		uint endElement = uint.MaxValue;
		MutableScalar startValue = new MutableScalar();
		MutableScalar endValue = new MutableScalar();
		return this.TryComputePathCore(start, ref startElement, startValue, end, ref endElement, endValue, limit);
	}

	private bool TryComputePathCore(vector_fixed<T0> start, ref uint startElement, MutableScalar startValue, vector_fixed<T0> end, ref uint endElement, MutableScalar endValue, double limit)
	{
		return false;
	}

	private bool TryBuildPath(vector_fixed<T0> start, uint startElement, MutableScalar startValue, vector_fixed<T0> end, uint endElement, MutableScalar endValue, double limit)
	{
		this.ClearPath();
		// Both points in the same element are joined by one straight segment.
		if (startElement == endElement)
		{
			this.AppendPoint(start, startValue);
			this.AppendPoint(end, endValue);
			return true;
		}

		this.AppendPoint(start, startValue);
		bool found = this.TryTraverse(start, end, startElement, limit);
		dynamic last = this.pathLengths.back();
		// The end point is appended only when the traversal succeeded and stayed within the limit.
		if (found && last <= limit)
		{
			this.AppendPoint(end, endValue);
		}

		if (!found)
		{
			found = this.SamplePath(start, end, startElement, startValue, endValue, limit);
			// These assignments change only the local copies; the caller's element indices are
			// unaffected.
			startElement = endElement = uint.MaxValue;
		}

		return found;
	}

	/// <summary>
	/// Walks the elements that the segment from start to end crosses, from element, and appends
	/// the point where it leaves each one. True once the element holding end is reached, or once
	/// the length passes limit; false when the walk leaves the mesh or the coloured elements, or
	/// meets an element twice.
	/// </summary>
	private bool TryTraverse(vector_fixed<T0> start, vector_fixed<T0> end, uint element, double limit)
	{
		dense2D<T1> neighbors = this.GetElementIndex().GetNeighbors();
		DynamicPredicates<T1> face = new DynamicPredicates<T1>();
		vector_fixed<T0> point = new vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
		MutableScalar value = new MutableScalar();
		uint sides = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Faces);
		uint current = element;
		double entered = 0.0;
		// Each step enters a new element further along the segment, so more steps than elements
		// mean the walk goes round.
		for (uint step = 0u; step <= this.elements.cols(); step++)
		{
			if (this.ContainsAt(end, current))
			{
				return true;
			}

			// The segment leaves through the face whose plane it meets first after entering: the
			// volume over a face falls linearly along it, from atStart to atEnd.
			TetrahedronElement<T1> tetrahedron = new TetrahedronElement<T1>(this.elements.data_col(current), this.elements);
			uint exit = uint.MaxValue;
			double leave = double.MaxValue;
			for (uint side = 0u; side < sides; side++)
			{
				tetrahedron.CopyPermutedNodesFromAlt(side, face);
				double atStart = this.FaceVolume(face, start);
				double atEnd = this.FaceVolume(face, end);
				if (atEnd < atStart)
				{
					double t = atStart / (atStart - atEnd);
					if (t >= entered && t < leave)
					{
						leave = t;
						exit = side;
					}
				}
			}

			if (exit == uint.MaxValue || leave > 1.0)
			{
				return false;
			}

			dynamic next = neighbors.getAt(neighbors.data_col(current) + exit);
			current = next;
			if (current == uint.MaxValue || !this.Colors.functorMethod(current))
			{
				return false;
			}

			dynamic t1 = leave;
			VectorMath.ButterflyStages(t1, 0, start, 0, end, 0, point, Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
			uint located = current;
			if (!this.TryLocatePoint(point, ref located, value))
			{
				return false;
			}

			this.AppendPoint(point, value);
			dynamic total = this.pathLengths.back();
			if (total > limit)
			{
				return true;
			}

			entered = leave;
		}

		return false;
	}

	/// <summary>
	/// det(f1 - f0, f2 - f0, point - f0) over the nodes of face: six times the signed volume of the
	/// face with point, positive on the side of the element's own node.
	/// </summary>
	private double FaceVolume(DynamicPredicates<T1> face, vector_fixed<T0> point)
	{
		double[] u = new double[3], v = new double[3], w = new double[3];
		uint f0 = this.points.data_col(face.GetNode(0u));
		uint f1 = this.points.data_col(face.GetNode(1u));
		uint f2 = this.points.data_col(face.GetNode(2u));
		for (uint k = 0u; k < 3u; k++)
		{
			double o = Convert.ToDouble((object)this.points.getAt(f0 + k));
			u[k] = Convert.ToDouble((object)this.points.getAt(f1 + k)) - o;
			v[k] = Convert.ToDouble((object)this.points.getAt(f2 + k)) - o;
			w[k] = Convert.ToDouble((object)point[k]) - o;
		}

		return u[0] * (v[1] * w[2] - v[2] * w[1]) - u[1] * (v[0] * w[2] - v[2] * w[0]) + u[2] * (v[0] * w[1] - v[1] * w[0]);
	}

	private bool TrySamplePath(vector_fixed<T0> start, vector_fixed<T0> end, uint element, double limit)
	{
		MutableScalar startValue = new MutableScalar();
		MutableScalar endValue = new MutableScalar();
		this.ClearPath();
		bool found = this.TryFind(start, ref element, startValue);
		// The end search starts from the element found for the start point.
		uint endElement = (uint)element;
		if (found)
		{
			found = this.TryFind(end, ref endElement, endValue);
		}

		if (found)
		{
			this.SamplePath(start, end, element, startValue, endValue, limit);
		}

		return found;
	}

	private bool SamplePath(vector_fixed<T0> start, vector_fixed<T0> end, uint element, MutableScalar startValue, MutableScalar endValue, double limit)
	{
		vector_fixed<T0> point = new vector_fixed<T0>(Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM));
		MutableScalar value = new MutableScalar();
		uint current = element;
		bool found = true;
		uint dimension = Convert.ToUInt32(Constants.Dimensions.REFERENCE_DIM);
		this.ClearPath();
		this.AppendPoint(start, startValue);
		this.AppendPoint(end, endValue);
		// Appending start then end makes the last cumulative length the straight start-to-end
		// length, which is used only to choose the sample count.
		dynamic last = this.pathLengths.back();
		double length = last;
		// The sample count is twice the straight start-to-end length, truncated, with at least 2:
		// a length of 3.7 gives 6 steps at t = 1/6 … 5/6, and a length under 1 gives 2 steps.
		uint steps = 2u * Math.Max(1u, (uint)length);
		this.pathPoints.resize(dimension, 1u);
		this.pathIndices.resize(1u);
		this.pathLengths.resize(1u);
		this.pathValues.resize(1u);
		// Sampling restarts from a single start entry, so cumulative lengths are rebuilt from
		// zero.
		length = 0.0;
		double increment = 1.0 / (double)steps;
		// Sampling stops at the first point that cannot be located or once the running length
		// passes the limit.
		for (uint step = 1u; found && step < steps && length <= limit; step++)
		{
			dynamic t = (double)step * increment;
			VectorMath.ButterflyStages(t, 0, start, 0, end, 0, point, dimension);
			// Passing current by reference lets each sample reuse the element found for the
			// previous one as its starting guess.
			found = this.TryFind(point, ref current, value);
			if (found)
			{
				this.AppendPoint(point, value);
				dynamic total = this.pathLengths.back();
				length = total;
			}
		}

		if (found && length <= limit)
		{
			found = this.TryFind(end, ref current, value);
			if (found)
			{
				this.AppendPoint(end, value);
			}
		}

		// On failure the path is reset to just start and end, so the last cumulative length is
		// still the direct distance.
		if (!found)
		{
			this.ClearPath();
			this.AppendPoint(start, startValue);
			this.AppendPoint(end, endValue);
		}

		return found;
	}

	private void ClearPath()
	{
		this.pathPoints.clear();
		this.pathIndices.clear();
		this.pathLengths.clear();
		this.pathValues.clear();
	}

	private void AppendPoint(vector_fixed<T0> point, MutableScalar value)
	{
		uint count = this.pathIndices.GetRowCount();
		double length = 0.0;
		MatrixAlgorithms.push_back(point, this.pathPoints);
		this.pathValues.push_back((double)value);
		dynamic index = count;
		this.pathIndices.push_back(index);
		// The first point adds no segment; its cumulative length is zero.
		if (count > 0u)
		{
			// Each entry stores the cumulative length up to this point, so the last entry always
			// holds the total path length.
			length = this.pathValues.compute_length(this.pathPoints, count - 1u, count, false);
			dynamic previous = this.pathLengths.back();
			length += previous;
		}

		dynamic total = length;
		this.pathLengths.push_back(total);
	}
}
