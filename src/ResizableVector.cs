/*
 * Keeps one scalar per mesh point on top of a dense1D store. It passes those values, along with
 * point coordinates taken as columns of a dense2D, to SegmentSampler and MutableScalar routines
 * that measure, subdivide or test segments and cells. Elements are read and written through
 * dynamic, so each double or index that goes in or out must convert to and from T0 at run time.
 * Kernel must be set through a constructor or the field before the subdivide overloads or
 * SubdivideWith are called, since they call it directly. The length and test methods use only
 * static helpers.
 */
using devDept.Meshing;
internal sealed class ResizableVector<T0> : devDept.Meshing.dense1D<T0> where T0 : new() {

    /// <summary>
    /// Used by both subdivide overloads and SubdivideWith; it stays null unless supplied, and those
    /// calls then throw.
    /// </summary>
    public SegmentSampler Kernel;
    /// <summary>
    /// Third argument given to vector_fixed when compute_length and the projecting subdivide wrap a
    /// point column; the other subdivide passes 3u instead.
    /// </summary>
    public uint DefaultTag = SegmentSampler.DefaultSize;

    public ResizableVector() { }

    /// <summary>
    /// Goes through the resize below, so the new elements are zero.
    /// </summary>
    public ResizableVector(uint count) {
        resize(count);
    }

    public ResizableVector(devDept.Meshing.dense1D<T0> source, SegmentSampler kernel) {
        shallow_copy(source);
        Kernel = kernel;
    }

    public ResizableVector(devDept.Meshing.dense1D<T0> source) {
        shallow_copy(source);
    }

    public ResizableVector(SegmentSampler kernel) {
        Kernel = kernel;
    }

    public bool IsReadOnly() {
        return false;
    }

    /// <summary>
    /// Hides the base resize and pads with zero: 0d is held as dynamic and cast to T0, so T0 must
    /// accept a conversion from double.
    /// </summary>
    public bool resize(uint count) {
        dynamic zero = 0d;
        return base.resize(count, (T0)zero);
    }

    /// <summary>
    /// The slice is wrapped through the one-argument constructor, so Kernel is not carried over and
    /// must be set again before subdividing.
    /// </summary>
    public ResizableVector<T0> Slice(uint from, uint to) {
        return new ResizableVector<T0>(sub_vector(from, to));
    }

    /// <summary>
    /// CopyFrom is resolved at run time on the element's type; the Test methods and the projecting
    /// subdivide read their sizes this way.
    /// </summary>
    public void get_val(uint index, MutableScalar target) {
        dynamic item = this[index];
        target.CopyFrom(item);
    }

    public void set_val(uint index, double value) {
        dynamic boxed = value;
        insert(index, boxed);
    }

    public void set_val(uint index, ResizableVector<T0> source, uint sourceIndex) {
        dynamic item = source[sourceIndex];
        insert(index, item);
    }

    /// <summary>
    /// Each entry of indices is taken as a position in this vector and passed with value to insert;
    /// a repeated index just receives the same value again.
    /// </summary>
    public void Fill<V>(devDept.Meshing.dense1D<V> indices, double value) where V : new() {
        for(uint position = indices.begin();position != indices.end();position++) {
            dynamic index = indices.getAt(position);
            insert(index, (dynamic)value);
        }
    }

    public bool push_back(double value) {
        dynamic boxed = value;
        T0 item = boxed;
        return base.push_back(item);
    }

    public bool push_back(ResizableVector<T0> other) {
        return VectorMath.push_back<T0>(other, this);
    }

    public void SetFront(double value) {
        dynamic first = front();
        value = first;
    }

    public void SetBack(double value) {
        dynamic last = back();
        value = last;
    }

    /// <summary>
    /// The comparison happens after dynamic conversion, so T0 must compare with a double;
    /// IsPositiveAt relies on the same.
    /// </summary>
    public bool IsZeroAt(uint index) {
        dynamic item = this[index];
        return item == 0d;
    }

    public bool IsPositiveAt(uint index) {
        dynamic item = this[index];
        return item > 0d;
    }

    /// <summary>
    /// Walks source and target from their begin positions in step, for as many elements as the
    /// shorter of source and this vector; target's length is not checked. Each positive source
    /// element goes to target.insert at the same offset, and zero or negative ones leave that slot
    /// alone. Example: source 2, -1, 5 writes at offsets 0 and 2.
    /// </summary>
    public void CopyPositiveTo(devDept.Meshing.dense1D<T0> source, ResizableVector<T0> target) {
        uint count = System.Math.Min(source.GetRowCount(), GetRowCount());
        uint targetPosition = target.begin();
        uint sourcePosition = source.begin();
        for(uint step = 0u;step < count;step++) {
            dynamic item = source.getAt(sourcePosition);
            if (item > 0d) {
                target.insert(targetPosition, source.getAt(sourcePosition));
            }
            sourcePosition++;
            targetPosition++;
        }
    }

    /// <summary>
    /// For each step, indices[step] selects an entry of weights. If it lies inside weights and is
    /// positive, it is stored at the same step here. With four weights and indices 3, 9, only step
    /// 0 can be written, and only when weights[3] &gt; 0.
    /// </summary>
    public void GatherWeighted<V>(devDept.Meshing.dense1D<T0> weights, devDept.Meshing.dense1D<V> indices) where V : new() {
        uint step;
        uint count = System.Math.Min(indices.GetRowCount(), GetRowCount());
        uint position = begin();
        double weight = 0;
        for(step = 0u;step < count;step++) {
            dynamic rawIndex = indices.getAt(step);
            uint index = rawIndex;
            if (index < weights.GetRowCount()) {
                dynamic rawWeight = weights.getAt(index);
                if ((weight = rawWeight) > 0) {
                    dynamic boxed = weight;
                    insert(position, boxed);
                }
            }
            position++;
        }
    }

    public double Evaluate(devDept.Meshing.vector_fixed<T0> point, MutableScalar result) {
        return SegmentSampler.ComputeNorm<T0>(point, result);
    }

    /// <summary>
    /// Column i of points and element i here are paired, so both must describe the same point.
    /// </summary>
    public double compute_length(devDept.Meshing.dense2D<T0> points, uint first, uint second, bool flag) {
        devDept.Meshing.vector_fixed<T0> start = new devDept.Meshing.vector_fixed<T0>(points.data_col(first), points, DefaultTag);
        devDept.Meshing.vector_fixed<T0> end = new devDept.Meshing.vector_fixed<T0>(points.data_col(second), points, DefaultTag);
        dynamic startSize = this[first];
        dynamic endSize = this[second];
        return SegmentSampler.EvaluatePair<T0>(start, end, startSize, endSize, flag);
    }

    public double compute_length(devDept.Meshing.vector_fixed<T0> start, devDept.Meshing.vector_fixed<T0> end, double startSize, double endSize, bool flag) {
        return SegmentSampler.EvaluatePair<T0>(start, end, startSize, endSize, flag);
    }

    /// <summary>
    /// Reads both end sizes here and hands the two point columns to Kernel.FillSamplePoints, which
    /// fills outPoints and outSizes; start and end pass through unchanged.
    /// </summary>
    public void subdivide(devDept.Meshing.dense2D<T0> points, uint first, uint second, double ratio, bool flag, uint start, uint end, devDept.Meshing.dense2D<T0> outPoints, ResizableVector<T0> outSizes) {
        dynamic firstSize = this[first];
        dynamic secondSize = this[second];
        Kernel.FillSamplePoints(new devDept.Meshing.vector_fixed<T0>(points.data_col(first), points, 3u), new devDept.Meshing.vector_fixed<T0>(points.data_col(second), points, 3u), firstSize, secondSize, ratio, flag, start, end, outPoints, outSizes);
    }

    public double SubdivideWith<V>(devDept.Meshing.dense2D<T0> points, devDept.Meshing.dense1D<V> indices, devDept.Meshing.dense1D<T0> weights, ResizableVector<T0> sizes, double ratio, bool flag, uint start, uint end, devDept.Meshing.dense2D<T0> outPoints, ResizableVector<T0> outSizes, devDept.Meshing.dense1D<T0> outWeights) where V : new() {
        return Kernel.BuildWeightedSegments<T0, V>(points, indices, weights, sizes, ratio, flag, start, end, outPoints, outSizes, outWeights);
    }

    /// <summary>
    /// result always receives projected, which stays 0 unless TryProjectPoint writes it, even when
    /// the call returns false.
    /// </summary>
    public bool subdivide(devDept.Meshing.dense2D<T0> points, uint first, uint second, double ratio, devDept.Meshing.vector_fixed<T0> point, MutableScalar result) {
        MutableScalar firstSize = new MutableScalar();
        MutableScalar secondSize = new MutableScalar();
        double projected = 0;
        get_val(first, firstSize);
        get_val(second, secondSize);
        bool found = Kernel.TryProjectPoint<T0>(new devDept.Meshing.vector_fixed<T0>(points.data_col(first), points, DefaultTag), new devDept.Meshing.vector_fixed<T0>(points.data_col(second), points, DefaultTag), (double)firstSize, (double)secondSize, ratio, point, ref projected);
        result.CopyFrom(projected);
        return found;
    }

    /// <summary>
    /// The answer is whatever TryBoundedRange returns for value and the sizes at first and second.
    /// </summary>
    public bool TestSegment(double value, uint first, uint second, MutableScalar result) {
        MutableScalar firstSize = new MutableScalar();
        MutableScalar secondSize = new MutableScalar();
        get_val(first, firstSize);
        get_val(second, secondSize);
        return MutableScalar.TryBoundedRange(value, firstSize, secondSize, result);
    }

    /// <summary>
    /// TestQuad gathers the same four values and differs only in calling TryOperate5Vector3.
    /// </summary>
    public bool TestTriangle(devDept.Meshing.vector_fixed<T0> point, uint first, uint second, uint third, uint fourth, MutableScalar result) {
        MutableScalar firstSize = new MutableScalar();
        MutableScalar secondSize = new MutableScalar();
        MutableScalar thirdSize = new MutableScalar();
        MutableScalar fourthSize = new MutableScalar();
        get_val(first, firstSize);
        get_val(second, secondSize);
        get_val(third, thirdSize);
        get_val(fourth, fourthSize);
        return MutableScalar.TryOperate5<T0>(point, firstSize, secondSize, thirdSize, fourthSize, result);
    }

    public bool TestQuad(devDept.Meshing.vector_fixed<T0> point, uint first, uint second, uint third, uint fourth, MutableScalar result) {
        MutableScalar firstSize = new MutableScalar();
        MutableScalar secondSize = new MutableScalar();
        MutableScalar thirdSize = new MutableScalar();
        MutableScalar fourthSize = new MutableScalar();
        get_val(first, firstSize);
        get_val(second, secondSize);
        get_val(third, thirdSize);
        get_val(fourth, fourthSize);
        return MutableScalar.TryOperate5Vector3<T0>(point, firstSize, secondSize, thirdSize, fourthSize, result);
    }

    /// <summary>
    /// Moves elements by map: position p goes to map[p] unless map[p] is uint.MaxValue or equals p,
    /// then the vector is resized to newSize. Example: map 0, MaxValue, 1 with newSize 2 copies
    /// element 2 into slot 1 and drops element 1. Moves are in place and in ascending order, so a
    /// slot written earlier is read back with its new value. An empty vector returns without
    /// resizing.
    /// </summary>
    public void AppendFrom<V>(devDept.Meshing.dense1D<V> map, uint newSize) where V : new() {
        uint mapPosition = map.begin();
        uint position = begin();
        uint index = 0u;
        if (empty()) {
            return;
        }
        for(;mapPosition < map.end();mapPosition++) {
            dynamic mapped = map.getAt(mapPosition);
            if (mapped != uint.MaxValue && mapped != index) {
                dynamic target = map.getAt(mapPosition);
                insert(target, getAt(position));
            }
            position++;
            index++;
        }
        // Any slots added here are zero-filled by the resize above.
        resize(newSize);
    }

    /// <summary>
    /// Measures from column 0 to every other column, not between all pairs. min starts at
    /// double.MaxValue and max at double.MinValue so the first length replaces both. With a single
    /// column nothing is summed and the mean becomes 0 / 0, which is NaN.
    /// </summary>
    public void ComputeLengthStats(devDept.Meshing.dense2D<T0> points, ref double minLength, ref double meanLength, ref double maxLength, bool flag) {
        uint count = points.cols();
        minLength = double.MaxValue;
        maxLength = double.MinValue;
        meanLength = 0;
        for(uint column = 1u;column < count;column++) {
            double length = compute_length(points, 0u, column, flag);
            minLength = System.Math.Min(minLength, length);
            maxLength = System.Math.Max(maxLength, length);
            meanLength = meanLength + length;
        }
        // The sum holds count - 1 lengths; for 4 columns with lengths 1, 2, 3 the mean is 6 / 3
        // = 2.
        meanLength = meanLength / (count - 1);
    }

    /// <summary>
    /// Each column of edges holds two point indices in rows 0 and 1, which are converted at run
    /// time for compute_length. The mean divides by the edge count, so zero edges gives NaN and
    /// leaves min and max at their starting extremes.
    /// </summary>
    public void ComputeLengthStatsWith<V>(devDept.Meshing.dense2D<T0> points, devDept.Meshing.dense2D<V> edges, ref double minLength, ref double meanLength, ref double maxLength, bool flag) where V : new() {
        uint edge;
        double length;
        uint count = edges.cols();
        minLength = double.MaxValue;
        maxLength = double.MinValue;
        meanLength = 0;
        for(edge = 0u;edge < count;edge++) {
            dynamic first = edges.functorMethod(0u, edge);
            dynamic second = edges.functorMethod(1u, edge);
            length = compute_length(points, first, second, flag);
            minLength = System.Math.Min(minLength, length);
            maxLength = System.Math.Max(maxLength, length);
            meanLength = meanLength + length;
        }
        meanLength = meanLength / count;
    }
}
