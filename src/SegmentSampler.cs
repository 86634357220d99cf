/*
 * Spaces sample nodes along a segment or a chain of points so that their spacing follows sizes
 * given at the points. Each method first turns point gaps into weighted lengths through
 * EvaluateScalar or EvaluatePair and sums them. It then takes a node count from RoundToMultiple of
 * the total, clamps it between minCount and maxCount, and can make it even. Interior nodes go at
 * equal steps of cumulative weight. Each step is mapped through ParameterAtFraction and
 * SizeAtParameter to a position and a size. Arithmetic and member calls on the generic element
 * types run through runtime-bound call sites, cached per type argument in the nested static
 * classes at the end.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using devDept.Meshing;

/// <summary>
/// Instance methods take their vector dimension from Size. The static Evaluate methods need no
/// instance, and the Forward methods pass their arguments through unchanged.
/// </summary>
internal sealed class SegmentSampler : SamplerBase
{
    /// <summary>
    /// Dimension of every point buffer this instance allocates and of every column copied out of a
    /// dense2D. Point dimensions passed in should match it.
    /// </summary>
    public uint Size;
    public static uint DefaultSize;

    /// <summary>
    /// The constructor also overwrites the static DefaultSize, so it holds the dimension of the
    /// most recently built sampler; the instance methods use their own Size.
    /// </summary>
    public SegmentSampler(uint dim_)
    {
        this.Size = dim_;
        DefaultSize = this.Size;
    }

    /// <summary>
    /// Reduces the vector to its length with VectorMath2.Length and forwards that to
    /// EvaluateScalar. The result depends only on the vector's length, the two sizes and flag, not
    /// on its direction.
    /// </summary>
    public static double EvaluateMesh<T>(vector_fixed<T> vector, double startSize, double endSize, bool flag) where T: new()
    {
        return EvaluateScalar(VectorMath2.Length<T>(vector), startSize, endSize, flag);
    }

    /// <summary>
    /// Forwards to SamplerBase.val unchanged. PartitionByWeight calls this once per gap with flag
    /// false and sums the results into its running total.
    /// </summary>
    public static double EvaluateScalar(double length, double startSize, double endSize, bool flag)
    {
        return SamplerBase.val(length, startSize, endSize, flag);
    }

    /// <summary>
    /// Passes both points to the generic val overload. BuildWeightedSegments and SolveAndFill call
    /// this with flag false to get each segment's weighted length.
    /// </summary>
    public static double EvaluatePair<T>(vector_fixed<T> first, vector_fixed<T> second, double startSize, double endSize, bool flag) where T: new()
    {
        return val<T>(first, second, startSize, endSize, flag);
    }

    /// <summary>
    /// Same result as EvaluateMesh with the same arguments, because it only delegates there.
    /// </summary>
    public static double EvaluateSingle<T>(vector_fixed<T> vector, double startSize, double endSize, bool flag) where T: new()
    {
        return EvaluateMesh<T>(vector, startSize, endSize, flag);
    }

    /// <summary>
    /// Besides the weighted value, writes the raw length divided by each end size into the ref
    /// arguments. For example, length 6 with sizes 2 and 3 gives startRatio 3 and endRatio 2. A
    /// zero size follows double division and gives infinity or NaN rather than throwing.
    /// </summary>
    public static double EvaluateWithRatios<T>(vector_fixed<T> vector, double startSize, double endSize, bool flag, ref double startRatio, ref double endRatio) where T: new()
    {
        // The length is computed once and reused for both ratios and the weighted value, so all
        // three describe the same vector.
        double length = VectorMath2.Length<T>(vector);
        startRatio = length / startSize;
        endRatio = length / endSize;
        return EvaluateScalar(length, startSize, endSize, flag);
    }

    public static double ComputeNorm<T>(vector_fixed<T> vector, MutableScalar value) where T: new()
    {
        // The value goes through a new MutableScalar for each argument of RoundToMultiple, so the
        // same number appears in both positions.
        return SamplerBase.RoundToMultiple((double)new MutableScalar((double)value), (double)new MutableScalar((double)value));
    }

    public double ComputeNormPair<T>(MutableScalar first, MutableScalar second) where T: new()
    {
        // Each operand is converted to double through its own MutableScalar before
        // RoundToMultiple. No instance state is read.
        return SamplerBase.RoundToMultiple((double)new MutableScalar((double)first), (double)new MutableScalar((double)second));
    }

    public static double InterpolateBounds<T>(vector_fixed<T> vector, double parameter, MutableScalar start, MutableScalar end) where T: new()
    {
        // Maps parameter through ParameterAtFraction with the two bound sizes as doubles.
        // TryProjectPoint uses this to place its point.
        return SamplerBase.ParameterAtFraction(parameter, (double)start, (double)end);
    }

    /// <summary>
    /// Splits a one-dimensional sequence of coordinates, with a size at each coordinate, into nodes
    /// of equal weighted spacing. The first pass stores the running weighted total per gap. The
    /// second pass places count - 1 interior nodes at equal fractions of that total and appends
    /// their coordinates and sizes to outCoords and outSizes. Existing output rows are kept.
    /// Returns the total weight, or 0.0 if reserving output space fails. The code reads the first
    /// coordinate and size unconditionally, and sizes is read in step with coords, so it must have
    /// at least as many rows.
    /// </summary>
    public double PartitionByWeight<T>(dense1D<T> coords, dense1D<T> sizes, bool evenCount, bool roundUp, uint minCount, uint maxCount, dense1D<T> outCoords, dense1D<T> outSizes) where T: new()
    {
        uint count;
        uint coordIndex;
        uint sizeIndex;
        uint index;
        double total;
        dense1D<T> cumulative;
        uint position;
        double size, value, prevSize, coord, step;
        uint offset;
        object sizeValue;
        double prevCoord;
        double weight;
        object coordValue;
        object lower;
        // The point count comes from coords alone. The gap loop runs pointCount - 1 times.
        uint pointCount = coords.GetRowCount();
        double parameter;
        // A divisor of 2 when an even count is requested is handed to RoundToMultiple, before the
        // separate odd-to-even bump further down.
        uint divisor = Convert.ToUInt32(evenCount ? 2 : 1);
        total = 0.0;
        cumulative = new dense1D<T>();
        index = 0;
        offset = 0;
        count = 0;
        // One slot per point covers the leading entry plus one running total for each of the
        // pointCount - 1 gaps.
        cumulative.reserve(Convert.ToUInt32(pointCount), 1);
        object initial = 0.0;
        // Each call site is built the first time it is reached and kept in PartitionCallSites<T>,
        // so later calls for the same T reuse the bound operation instead of binding again.
        if (PartitionCallSites<T>.ResetSite == null)
        {
            PartitionCallSites<T>.ResetSite = CallSite<Action<CallSite, dense1D<T>, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100412349), null, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
        }
        // Passes 0.0 to a runtime-bound member of cumulative. The placement pass starts its search
        // at begin() + 1 and reads position - 1, so it relies on one leading entry before the
        // first running total.
        PartitionCallSites<T>.ResetSite.Target(PartitionCallSites<T>.ResetSite, cumulative, initial);
        coordIndex = coords.begin();
        sizeIndex = sizes.begin();
        // The first size and coordinate are read before the loop and both indexes are advanced.
        // Each loop pass then only needs to read the next pair.
        sizeValue = sizes.getAt(sizeIndex);
        if (PartitionCallSites<T>.FirstValueSite == null)
        {
            PartitionCallSites<T>.FirstValueSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
        }
        size = PartitionCallSites<T>.FirstValueSite.Target(PartitionCallSites<T>.FirstValueSite, sizeValue);
        ++sizeIndex;
        coordValue = coords.getAt(coordIndex);
        if (PartitionCallSites<T>.FirstCoordSite == null)
        {
            PartitionCallSites<T>.FirstCoordSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
        }
        coord = PartitionCallSites<T>.FirstCoordSite.Target(PartitionCallSites<T>.FirstCoordSite, coordValue);
        ++coordIndex;
        // Index 0 is already consumed, so each pass handles the gap between point index - 1 and
        // point index.
        index = 1;
        while (index < pointCount)
        {
            // The previous size and coordinate are saved before the reads overwrite them, so each
            // gap sees both of its ends.
            prevSize = size;
            sizeValue = sizes.getAt(sizeIndex);
            if (PartitionCallSites<T>.NextValueSite == null)
            {
                PartitionCallSites<T>.NextValueSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            size = PartitionCallSites<T>.NextValueSite.Target(PartitionCallSites<T>.NextValueSite, sizeValue);
            ++sizeIndex;
            prevCoord = coord;
            coordValue = coords.getAt(coordIndex);
            if (PartitionCallSites<T>.NextCoordSite == null)
            {
                PartitionCallSites<T>.NextCoordSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            coord = PartitionCallSites<T>.NextCoordSite.Target(PartitionCallSites<T>.NextCoordSite, coordValue);
            ++coordIndex;
            // The gap is the absolute difference, so coordinates may run downward. For example, 5
            // followed by 2 gives a gap of 3.
            value = Math.Abs(coord - prevCoord);
            // The gap is weighted with the sizes at both of its ends, with flag false.
            weight = EvaluateScalar(value, prevSize, size, false);
            total = total + weight;
            object accumulated = total;
            if (PartitionCallSites<T>.AppendSite == null)
            {
                PartitionCallSites<T>.AppendSite = CallSite<Action<CallSite, dense1D<T>, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100412344), null, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
            }
            // Appends the running total after each gap. With gap weights 2 and 3, cumulative holds
            // the leading entry, then 2, then 5.
            PartitionCallSites<T>.AppendSite.Target(PartitionCallSites<T>.AppendSite, cumulative, accumulated);
            ++index;
        }
        // The count comes from RoundToMultiple of the total and is then clamped. maxCount is
        // applied after minCount, so it wins when they conflict: minCount 5 with maxCount 3 gives
        // 3.
        count = SamplerBase.RoundToMultiple(total, divisor);
        count = Math.Max(count, 1);
        count = Math.Max(count, minCount);
        count = Math.Min(count, maxCount);
        // The count is compared with the unrounded total. For example, total 4.3 with count 4
        // becomes 5. This step and the even step below run after the maxCount clamp, so the final
        // count can exceed maxCount.
        if (roundUp && (count < total))
        {
            count++;
        }
        // An odd count is raised by one, for example 5 becomes 6, so the number of segments is
        // even.
        if (evenCount && ((count & 1) != 0))
        {
            count++;
        }
        // With one segment or fewer there is no interior node. The total is returned and the
        // output arrays are left untouched.
        if (count <= 1)
        {
            return total;
        }
        // step is the weight covered by each output segment. After the decrement, count is the
        // number of interior nodes. For example, total 6 with count 3 gives step 2 and nodes at
        // weights 2 and 4.
        step = total / count;
        count--;
        // Capacity is grown by count on top of the current rows, because nodes are appended after
        // existing data. If either reserve fails, 0.0 is returned before any node is written.
        if (!outCoords.reserve(outCoords.GetRowCount() + count, 1) || !outSizes.reserve(outSizes.GetRowCount() + count, 1))
        {
            return 0.0;
        }
        // The search starts just past the leading entry. Targets rise with index, so position only
        // moves forward across all nodes.
        position = cumulative.begin() + 1;
        coordIndex = coords.begin();
        sizeIndex = sizes.begin();
        index = 0;
        while (index < count)
        {
            weight = (index + 1) * step;
            // Linear scan to the first running total that reaches the target. The largest target
            // is (count - 1) / count of the total, which is the last entry.
            while (Convert.ToDouble(cumulative.getAt(position)) < weight)
            {
                position++;
            }
            // offset is the number of the gap that holds the target. With totals 2 and 5 and
            // target 4, the scan stops at 5 and offset is 1, the gap between points 1 and 2.
            offset = position - cumulative.begin() - 1;
            // Both end sizes and both end coordinates of that gap are read fresh from the start
            // indexes plus offset. The values left from the first pass are not used here.
            object lowerSize = sizes.getAt(sizeIndex + offset);
            if (PartitionCallSites<T>.LeftValueSite == null)
            {
                PartitionCallSites<T>.LeftValueSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            prevSize = PartitionCallSites<T>.LeftValueSite.Target(PartitionCallSites<T>.LeftValueSite, lowerSize);
            sizeValue = sizes.getAt((sizeIndex + offset) + 1);
            if (PartitionCallSites<T>.RightValueSite == null)
            {
                PartitionCallSites<T>.RightValueSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            size = PartitionCallSites<T>.RightValueSite.Target(PartitionCallSites<T>.RightValueSite, sizeValue);
            coordValue = coords.getAt(coordIndex + offset);
            if (PartitionCallSites<T>.LeftCoordSite == null)
            {
                PartitionCallSites<T>.LeftCoordSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            prevCoord = PartitionCallSites<T>.LeftCoordSite.Target(PartitionCallSites<T>.LeftCoordSite, coordValue);
            object upperCoord = coords.getAt((coordIndex + offset) + 1);
            if (PartitionCallSites<T>.RightCoordSite == null)
            {
                PartitionCallSites<T>.RightCoordSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            coord = PartitionCallSites<T>.RightCoordSite.Target(PartitionCallSites<T>.RightCoordSite, upperCoord);
            // The fraction defaults to 0 and the division is skipped when the gap's two cumulative
            // entries are equal, so a zero-weight gap never divides by zero.
            value = 0.0;
            lower = cumulative.getAt(position - 1);
            if (PartitionCallSites<T>.IsTrueSite == null)
            {
                PartitionCallSites<T>.IsTrueSite = CallSite<Func<CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
            }
            if (PartitionCallSites<T>.GreaterThanSite == null)
            {
                PartitionCallSites<T>.GreaterThanSite = CallSite<Func<CallSite, T, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, ExpressionType.GreaterThan, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
            }
            // The greater-than test runs on the raw cumulative entries through runtime binding,
            // with IsTrue turning the dynamic result into a bool.
            if (PartitionCallSites<T>.IsTrueSite.Target(PartitionCallSites<T>.IsTrueSite, PartitionCallSites<T>.GreaterThanSite.Target(PartitionCallSites<T>.GreaterThanSite, cumulative.getAt(position), lower)))
            {
                if (PartitionCallSites<T>.ResultSite == null)
                {
                    PartitionCallSites<T>.ResultSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
                }
                if (PartitionCallSites<T>.DivideSite == null)
                {
                    PartitionCallSites<T>.DivideSite = CallSite<Func<CallSite, object, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, ExpressionType.Divide, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
                }
                if (PartitionCallSites<T>.SubtractSite == null)
                {
                    PartitionCallSites<T>.SubtractSite = CallSite<Func<CallSite, double, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, ExpressionType.Subtract, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
                }
                object difference = PartitionCallSites<T>.SubtractSite.Target(PartitionCallSites<T>.SubtractSite, weight, lower);
                if (PartitionCallSites<T>.SubtractValueSite == null)
                {
                    PartitionCallSites<T>.SubtractValueSite = CallSite<Func<CallSite, T, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, ExpressionType.Subtract, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
                }
                // The fraction is (target - lower) / (upper - lower). With target 4, lower 2 and
                // upper 5 it is 2/3, converted back to double.
                value = PartitionCallSites<T>.ResultSite.Target(PartitionCallSites<T>.ResultSite, PartitionCallSites<T>.DivideSite.Target(PartitionCallSites<T>.DivideSite, difference, PartitionCallSites<T>.SubtractValueSite.Target(PartitionCallSites<T>.SubtractValueSite, cumulative.getAt(position), lower)));
            }
            // The weight fraction is mapped through ParameterAtFraction to a position parameter using the end
            // sizes. Coordinate and size are then both interpolated linearly with that parameter.
            parameter = SamplerBase.ParameterAtFraction(value, prevSize, size);
            // For example, parameter 0.5 between coordinates 4 and 10 gives 7. The size uses the
            // same parameter between the two end sizes.
            value = prevCoord + (parameter * (coord - prevCoord));
            double interpolatedSize = prevSize + (parameter * (size - prevSize));
            object coordResult = value;
            object sizeResult = interpolatedSize;
            if (PartitionCallSites<T>.AssignSite == null)
            {
                PartitionCallSites<T>.AssignSite = CallSite<Action<CallSite, dense1D<T>, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100412235), null, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
            }
            // The coordinate and the size are appended through runtime-bound member calls. Each
            // node adds one entry to each array, so outCoords and outSizes stay parallel.
            PartitionCallSites<T>.AssignSite.Target(PartitionCallSites<T>.AssignSite, outCoords, coordResult);
            if (PartitionCallSites<T>.StoreSite == null)
            {
                PartitionCallSites<T>.StoreSite = CallSite<Action<CallSite, dense1D<T>, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100412254), null, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
            }
            PartitionCallSites<T>.StoreSite.Target(PartitionCallSites<T>.StoreSite, outSizes, sizeResult);
            ++index;
        }
        // Returns the summed weight, not the node count, also when nodes were produced.
        return total;
    }

    /// <summary>
    /// Runs the same equal-weight placement over a chain of points. indices picks columns of points
    /// in order, sizes gives one size per index entry, and parameters, if not empty, gives one
    /// parameter per index entry. Outputs are cleared first, so they hold only this call's nodes.
    /// Returns the total weighted length. Outputs stay empty when the total is below minLength or
    /// the count is 1. Returns 0.0 if a reserve fails.
    /// </summary>
    public double BuildWeightedSegments<T, V>(dense2D<T> points, dense1D<V> indices, dense1D<T> parameters, ResizableVector<T> sizes, double minLength, bool evenCount, uint minCount, uint maxCount, dense2D<T> outPoints, ResizableVector<T> outSizes, dense1D<T> outParameters) where T: new() where V: new()
    {
        uint count;
        uint position;
        uint second;
        dense1D<double> cumulative;
        uint index;
        double  total;
        uint first;
        double  length;
        double  startSize;
        double  endSize;
        double  ratio;
        double  parameter;
        uint segment;
        vector_fixed<double> point;
        vector_fixed<T> firstPoint;
        vector_fixed<T> secondPoint;
        // The chain has pointCount entries and pointCount - 1 segments between consecutive
        // entries.
        uint pointCount = indices.GetRowCount();
        uint divisor = Convert.ToUInt32(evenCount ? 2 : 1);
        total = 0.0;
        // A single point buffer is allocated once and reused for every output node. Each node is
        // pushed into outPoints right after it is filled.
        point = new vector_fixed<double>(this.Size);
        cumulative = new dense1D<double>();
        first = 0xffffffff;
        second = 0xffffffff;
        outPoints.clear();
        outSizes.clear();
        outParameters.clear();
        cumulative.reserve(pointCount, 1);
        // The leading 0.0 makes cumulative[k] the weighted length up to index entry k. This is
        // what the later search and its position - 1 reads rely on.
        cumulative.push_back(0.0);
        index = 0;
        while (index < (pointCount - 1))
        {
            // Index entries are converted to uint and used as column numbers into points.
            // Consecutive entries form one segment.
            first = Convert.ToUInt32(indices[index]);
            second = Convert.ToUInt32(indices[index + 1]);
            // Sizes are looked up by position in the chain, not by column number.
            object startValue = sizes[index];
            if (WeightedCallSites<T, V>.LeftWeightSite == null)
            {
                WeightedCallSites<T, V>.LeftWeightSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            startSize = WeightedCallSites<T, V>.LeftWeightSite.Target(WeightedCallSites<T, V>.LeftWeightSite, startValue);
            object endValue = sizes[index + 1];
            if (WeightedCallSites<T, V>.RightWeightSite == null)
            {
                WeightedCallSites<T, V>.RightWeightSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            endSize = WeightedCallSites<T, V>.RightWeightSite.Target(WeightedCallSites<T, V>.RightWeightSite, endValue);
            // Points are copied with the instance Size, the same dimension the reused point buffer
            // uses.
            uint firstColumn = points.data_col(first);
            firstPoint = new vector_fixed<T>(this.Size);
            VectorMath.CopyDense1DToVector<T, T>(firstColumn, points, 0, firstPoint, this.Size);
            uint secondColumn = points.data_col(Convert.ToUInt32(second));
            secondPoint = new vector_fixed<T>(Convert.ToUInt32(this.Size));
            VectorMath.CopyDense1DToVector<T, T>(secondColumn, points, 0, secondPoint, this.Size);
            // Weighted length between the two copied endpoints, using that segment's two sizes
            // with flag false.
            length = EvaluatePair<T>(firstPoint, secondPoint, startSize, endSize, false);
            total = total + length;
            cumulative.push_back(total);
            index++;
        }
        // Same count rules as PartitionByWeight, except that there is no roundUp step.
        count = SamplerBase.RoundToMultiple(total, divisor);
        count = Math.Max(count, 1);
        count = Math.Max(count, minCount);
        count = Math.Min(count, maxCount);
        if (evenCount && ((count & 1) != 0))
        {
            count++;
        }
        // Returns before any node is produced, with all three outputs already cleared.
        if ((total < minLength) || (count == 1))
        {
            return total;
        }
        // step is the weighted length per output segment. After the decrement, count is the number
        // of interior nodes.
        double step = total / count;
        count--;
        // outPoints is reserved with Size rows. On failure the cleared outputs stay empty and 0.0
        // is returned.
        if ((!outPoints.reserve(Size, count, 1) || !outSizes.reserve(count, 1)) || !outParameters.reserve(count, 1))
        {
            return 0.0;
        }
        position = cumulative.begin() + 1;
        index = 0;
        while (index < count)
        {
            length = (index + 1) * step;
            // Same forward-only scan as in PartitionByWeight. position never moves back between
            // nodes because targets increase.
            while (cumulative.getAt(position) < length)
            {
                position++;
            }
            // segment indexes the chain entry at the start of the segment that holds the target.
            segment = position - cumulative.begin() - 1;
            first = Convert.ToUInt32(indices[segment]);
            second = Convert.ToUInt32(indices[segment + 1]);
            object lowerValue = sizes[segment];
            if (WeightedCallSites<T, V>.LeftLevelSite == null)
            {
                WeightedCallSites<T, V>.LeftLevelSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            startSize = WeightedCallSites<T, V>.LeftLevelSite.Target(WeightedCallSites<T, V>.LeftLevelSite, lowerValue);
            object upperValue = sizes[segment + 1];
            if (WeightedCallSites<T, V>.RightLevelSite == null)
            {
                WeightedCallSites<T, V>.RightLevelSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            endSize = WeightedCallSites<T, V>.RightLevelSite.Target(WeightedCallSites<T, V>.RightLevelSite, upperValue);
            ratio = 0.0;
            // Fraction of the target inside its segment's weight, for example (4 - 2) / (5 - 2).
            // It stays 0 when the segment has zero weight.
            if (cumulative.getAt(position) > cumulative.getAt(position - 1))
            {
                ratio = (length - cumulative.getAt(position - 1)) / (cumulative.getAt(position) - cumulative.getAt(position - 1));
            }
            // The fraction is reshaped by the segment's two end sizes, and the node's size is
            // taken at that same parameter.
            parameter = SamplerBase.ParameterAtFraction(ratio, startSize, endSize);
            double size = SamplerBase.SizeAtParameter(parameter, startSize, endSize);
            outSizes.push_back(size);
            object parameterValue = parameter;
            if (WeightedCallSites<T, V>.AddSegmentSite == null)
            {
                WeightedCallSites<T, V>.AddSegmentSite = CallSite<Action<CallSite, Type, object, uint, dense2D<T>, uint, dense2D<T>, int, vector_fixed<double>, uint>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100412241), null, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.Constant, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
            }
            // The runtime-bound static call on VectorMath receives the parameter, the column
            // numbers of both endpoints, points, 0, the reused buffer point and Size. point is
            // then pushed onto outPoints.
            WeightedCallSites<T, V>.AddSegmentSite.Target(WeightedCallSites<T, V>.AddSegmentSite, typeof(VectorMath), parameterValue, points.data_col(first), points, points.data_col(second), points, 0, point, this.Size);
            MatrixAlgorithms.push_back<double, T>(point, outPoints);
            // Without input parameters, nodes get only points and sizes, and outParameters stays
            // empty.
            if (parameters.empty())
            {
                index++;
                continue;
            }
            object lowerParameter = parameters[segment];
            if (WeightedCallSites<T, V>.PointWeightSite == null)
            {
                WeightedCallSites<T, V>.PointWeightSite = CallSite<Func<CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(SegmentSampler)));
            }
            if (WeightedCallSites<T, V>.AddPointSite == null)
            {
                WeightedCallSites<T, V>.AddPointSite = CallSite<Func<CallSite, T, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, ExpressionType.Add, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
            }
            if (WeightedCallSites<T, V>.ScaleSite == null)
            {
                WeightedCallSites<T, V>.ScaleSite = CallSite<Func<CallSite, double, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, ExpressionType.Multiply, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
            }
            if (WeightedCallSites<T, V>.SubtractPointSite == null)
            {
                WeightedCallSites<T, V>.SubtractPointSite = CallSite<Func<CallSite, T, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, ExpressionType.Subtract, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
            }
            // The output parameter is parameters[segment] + parameter * (parameters[segment + 1] -
            // parameters[segment]). For example, 0.2 and 0.6 with parameter 0.5 give 0.4. It uses
            // the reshaped parameter, not the raw weight fraction.
            ratio = WeightedCallSites<T, V>.PointWeightSite.Target(WeightedCallSites<T, V>.PointWeightSite, WeightedCallSites<T, V>.AddPointSite.Target(WeightedCallSites<T, V>.AddPointSite, parameters[segment], WeightedCallSites<T, V>.ScaleSite.Target(WeightedCallSites<T, V>.ScaleSite, parameter, WeightedCallSites<T, V>.SubtractPointSite.Target(WeightedCallSites<T, V>.SubtractPointSite, parameters[segment + 1], lowerParameter))));
            object parameterResult = ratio;
            if (WeightedCallSites<T, V>.AppendPointSite == null)
            {
                WeightedCallSites<T, V>.AppendPointSite = CallSite<Action<CallSite, dense1D<T>, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100412268), null, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
            }
            // Appended through a runtime-bound member, so outParameters grows in step with
            // outPoints and outSizes.
            WeightedCallSites<T, V>.AppendPointSite.Target(WeightedCallSites<T, V>.AppendPointSite, outParameters, parameterResult);
            index++;
        }
        // The total weighted length of the whole chain is returned whether or not nodes were
        // produced.
        return total;
    }

    /// <summary>
    /// Takes the weighted length of the single segment with flag false, then fills the nodes from
    /// it. Returns that length.
    /// </summary>
    public double SolveAndFill<T>(vector_fixed<T> start, vector_fixed<T> end, double startSize, double endSize, bool evenCount, uint minCount, uint maxCount, dense2D<T> outPoints, ResizableVector<T> outSizes) where T: new()
    {
        // The length is computed here so that FillSamplePoints can also be called directly with a
        // length taken from elsewhere.
        double length = EvaluatePair<T>(start, end, startSize, endSize, false);
        this.FillSamplePoints<T>(start, end, startSize, endSize, length, evenCount, minCount, maxCount, outPoints, outSizes);
        return length;
    }

    /// <summary>
    /// Places interior nodes between start and end using a length already computed. Outputs are
    /// cleared first. Unlike the chain methods there is no minLength check: the only early exit is
    /// a failed reserve.
    /// </summary>
    public void FillSamplePoints<T>(vector_fixed<T> start, vector_fixed<T> end, double startSize, double endSize, double length, bool evenCount, uint minCount, uint maxCount, dense2D<T> outPoints, ResizableVector<T> outSizes) where T: new()
    {
        uint count;
        uint index;
        vector_fixed<double> point;
        uint divisor = Convert.ToUInt32(evenCount ? 2 : 1);
        // The point buffer is sized by this instance's Size.
        point = new vector_fixed<double>(this.Size);
        outPoints.clear();
        outSizes.clear();
        // Same rounding and clamping of the count as the other methods.
        count = SamplerBase.RoundToMultiple(length, divisor);
        count = Math.Max(count, 1);
        count = Math.Max(count, minCount);
        count = Math.Min(count, maxCount);
        if (evenCount && ((count & 1) != 0))
        {
            count++;
        }
        // count now means interior nodes. A count of 1 becomes 0, so the loop does not run and
        // both outputs stay empty.
        count--;
        // On reserve failure the method returns with the outputs already cleared.
        if (!outPoints.reserve(this.Size, count, 1) || !outSizes.reserve(count, 1))
        {
            return;
        }
        // step uses the segment count, so the nodes sit at equal fractions before ParameterAtFraction reshapes
        // them. With 4 segments, 3 nodes are placed at 0.25, 0.5 and 0.75.
        double step = 1.0 / (count + 1);
        index = 0;
        while (index < count)
        {
            // Each equal fraction is reshaped by the two end sizes, and the size at each node
            // comes from that same parameter.
            double parameter = SamplerBase.ParameterAtFraction((index + 1) * step, startSize, endSize);
            double size = SamplerBase.SizeAtParameter(parameter, startSize, endSize);
            outSizes.push_back(size);
            object parameterValue = parameter;
            if (FillCallSites<T>.ProjectSite == null)
            {
                FillCallSites<T>.ProjectSite = CallSite<Action<CallSite, Type, object, vector_fixed<T>, vector_fixed<T>, vector_fixed<double>>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100412287), null, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
            }
            // A runtime-bound static VectorMath call receives the parameter, both endpoints and
            // the reused buffer. The buffer is then pushed as one column of outPoints.
            FillCallSites<T>.ProjectSite.Target(FillCallSites<T>.ProjectSite, typeof(VectorMath), parameterValue, start, end, point);
            MatrixAlgorithms.push_back<double, T>(point, outPoints);
            index++;
        }
    }

    /// <summary>
    /// Computes one point at a parameter between start and end, writing it into result and its size
    /// into size. The only return statement yields true.
    /// </summary>
    public bool TryProjectPoint<T>(vector_fixed<T> start, vector_fixed<T> end, double startSize, double endSize, double parameter, vector_fixed<T> result, ref double size) where T: new()
    {
        vector_fixed<T> direction = new vector_fixed<T>(this.Size);
        // The cross product of end and start is written into direction, which is then passed to
        // InterpolateBounds.
        VectorMath.CrossVectors<T>(end, start, direction);
        // The position comes from ParameterAtFraction on parameter and the two end sizes. size is derived from
        // that same position, so the point and its size stay consistent.
        double position = InterpolateBounds<T>(direction, parameter, new MutableScalar(startSize), new MutableScalar(endSize));
        size = SamplerBase.SizeAtParameter(position, startSize, endSize);
        object positionValue = position;
        if (ProjectCallSites<T>.AssignProjectionSite == null)
        {
            ProjectCallSites<T>.AssignProjectionSite = CallSite<Action<CallSite, Type, object, vector_fixed<T>, vector_fixed<T>, vector_fixed<T>>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100412274), null, typeof(SegmentSampler), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
        }
        // result is written through a runtime-bound static VectorMath call that takes the
        // position, start and end.
        ProjectCallSites<T>.AssignProjectionSite.Target(ProjectCallSites<T>.AssignProjectionSite, typeof(VectorMath), positionValue, start, end, result);
        return true;
    }

    /// <summary>
    /// Internal entry points from here on pass their arguments to the public or static methods
    /// unchanged and return what they return.
    /// </summary>
    internal double ForwardWeightedSegments<T, V>(dense2D<T> points, dense1D<V> indices, dense1D<T> parameters, ResizableVector<T> sizes, double minLength, bool evenCount, uint minCount, uint maxCount, dense2D<T> outPoints, ResizableVector<T> outSizes, dense1D<T> outParameters) where T: new() where V: new()
    {
        return this.BuildWeightedSegments<T, V>(points, indices, parameters, sizes, minLength, evenCount, minCount, maxCount, outPoints, outSizes, outParameters);
    }

    internal double ForwardSolve<T>(vector_fixed<T> start, vector_fixed<T> end, double startSize, double endSize, bool evenCount, uint minCount, uint maxCount, dense2D<T> outPoints, ResizableVector<T> outSizes) where T: new()
    {
        return this.SolveAndFill<T>(start, end, startSize, endSize, evenCount, minCount, maxCount, outPoints, outSizes);
    }

    internal void ForwardFill<T>(vector_fixed<T> start, vector_fixed<T> end, double startSize, double endSize, double length, bool evenCount, uint minCount, uint maxCount, dense2D<T> outPoints, ResizableVector<T> outSizes) where T: new()
    {
        this.FillSamplePoints<T>(start, end, startSize, endSize, length, evenCount, minCount, maxCount, outPoints, outSizes);
    }

    internal bool ForwardProject<T>(vector_fixed<T> start, vector_fixed<T> end, double startSize, double endSize, double parameter, vector_fixed<T> result, ref double size) where T: new()
    {
        return this.TryProjectPoint<T>(start, end, startSize, endSize, parameter, result, ref size);
    }

    internal static double EvaluateMeshDistance<T>(vector_fixed<T> first, vector_fixed<T> second, double startSize, double endSize, bool flag) where T: new()
    {
        return EvaluatePair<T>(first, second, startSize, endSize, flag);
    }

    internal static double EvaluateMeshRange<T>(vector_fixed<T> vector, double startSize, double endSize, bool flag) where T: new()
    {
        return EvaluateSingle<T>(vector, startSize, endSize, flag);
    }

    internal static double EvaluateMeshRatios<T>(vector_fixed<T> vector, double startSize, double endSize, bool flag, ref double startRatio, ref double endRatio) where T: new()
    {
        return EvaluateWithRatios<T>(vector, startSize, endSize, flag, ref startRatio, ref endRatio);
    }

    /// <summary>
    /// Holds the call sites used by PartitionByWeight. Every field starts null and is set on first
    /// use. Each closed generic type has its own set, so each element type binds separately.
    /// </summary>
    private static class PartitionCallSites<TValue> where TValue : new()
    {
        public static CallSite<Action<CallSite, dense1D<TValue>, object>> ResetSite;
        public static CallSite<Func<CallSite, object, double>> FirstValueSite;
        public static CallSite<Func<CallSite, object, double>> FirstCoordSite;
        public static CallSite<Func<CallSite, object, double>> NextValueSite;
        public static CallSite<Func<CallSite, object, double>> NextCoordSite;
        public static CallSite<Action<CallSite, dense1D<TValue>, object>> AppendSite;
        public static CallSite<Func<CallSite, object, double>> LeftValueSite;
        public static CallSite<Func<CallSite, object, double>> RightValueSite;
        public static CallSite<Func<CallSite, object, double>> LeftCoordSite;
        public static CallSite<Func<CallSite, object, double>> RightCoordSite;
        public static CallSite<Func<CallSite, TValue, object, object>> GreaterThanSite;
        public static CallSite<Func<CallSite, object, bool>> IsTrueSite;
        public static CallSite<Func<CallSite, double, object, object>> SubtractSite;
        public static CallSite<Func<CallSite, TValue, object, object>> SubtractValueSite;
        public static CallSite<Func<CallSite, object, object, object>> DivideSite;
        public static CallSite<Func<CallSite, object, double>> ResultSite;
        public static CallSite<Action<CallSite, dense1D<TValue>, object>> AssignSite;
        public static CallSite<Action<CallSite, dense1D<TValue>, object>> StoreSite;
    }

    /// <summary>
    /// Call sites for BuildWeightedSegments, kept separately for each pair of element type and
    /// index type.
    /// </summary>
    private static class WeightedCallSites<TValue, TIndex> where TValue : new() where TIndex : new()
    {
        public static CallSite<Func<CallSite, object, double>> LeftWeightSite;
        public static CallSite<Func<CallSite, object, double>> RightWeightSite;
        public static CallSite<Func<CallSite, object, double>> LeftLevelSite;
        public static CallSite<Func<CallSite, object, double>> RightLevelSite;
        public static CallSite<Action<CallSite, Type, object, uint, dense2D<TValue>, uint, dense2D<TValue>, int, vector_fixed<double>, uint>> AddSegmentSite;
        public static CallSite<Func<CallSite, TValue, object, object>> SubtractPointSite;
        public static CallSite<Func<CallSite, double, object, object>> ScaleSite;
        public static CallSite<Func<CallSite, TValue, object, object>> AddPointSite;
        public static CallSite<Func<CallSite, object, double>> PointWeightSite;
        public static CallSite<Action<CallSite, dense1D<TValue>, object>> AppendPointSite;
    }

    /// <summary>
    /// Single call site for FillSamplePoints' per-node VectorMath call, one per element type.
    /// </summary>
    private static class FillCallSites<TValue> where TValue : new()
    {
        public static CallSite<Action<CallSite, Type, object, vector_fixed<TValue>, vector_fixed<TValue>, vector_fixed<double>>> ProjectSite;
    }

    /// <summary>
    /// Single call site for TryProjectPoint's VectorMath call that writes result.
    /// </summary>
    private static class ProjectCallSites<TValue> where TValue : new()
    {
        public static CallSite<Action<CallSite, Type, object, vector_fixed<TValue>, vector_fixed<TValue>, vector_fixed<TValue>>> AssignProjectionSite;
    }
}
