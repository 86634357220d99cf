using System;
using System.Runtime.CompilerServices;
using devDept.Meshing;
using Microsoft.CSharp.RuntimeBinder;

/// Helper routines that build and refine one-dimensional meshes.
internal static class EventLocator
{
    /// <summary>
    /// Argument flags shared by the call sites. Runtime binds on the value's runtime type, Typed on
    /// its static type, TypedConstant adds a literal marker, and StaticType marks a type used as
    /// the receiver of a static call.
    /// </summary>
    private const CSharpArgumentInfoFlags Runtime = CSharpArgumentInfoFlags.None;
    private const CSharpArgumentInfoFlags Typed = CSharpArgumentInfoFlags.UseCompileTimeType;
    private const CSharpArgumentInfoFlags TypedConstant = CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant;
    private const CSharpArgumentInfoFlags StaticType = CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType;

    /// <summary>
    /// Creates a mesh of a segment connector based on an array of nodal indices.
    /// </summary>
    /// <param name="nodes">Input array of nodal indices.</param>
    /// <param name="segments">Output mesh of a segment connector.</param>
    /// <returns>Status code
    /// <para> 0 : Success</para>
    /// <para> -1 : Function was called with less than two nodes.</para>
    /// <para> -2 : The rows of the segment connector mesh are not equal to two.</para>
    /// <para> -199 : Segment connector mesh could not be reserved during the operation.</para>
    /// </returns>
    public static int BuildPairs(dense1D<uint> nodes, dense2D<uint> segments)
    {
        uint nodeIt, position;

        uint nodeCount = nodes.GetRowCount();
        // The value is only used after the empty and single-node checks below. For example, 4
        // nodes give 3 segments.
        uint segmentCount = nodeCount - 1u;
        // New segment columns are appended after any existing ones, starting here.
        uint startCol = segments.cols();

        nodeIt = nodes.begin();

        if (nodeCount == 0u)
            return 0;
        if (nodeCount < 2u)
            return -1;
        // An empty connector is accepted whatever its shape, because the resize below gives it two
        // rows.
        if (!segments.empty() && segments.rows() != 2u)
            return -2;

        // Space is reserved before resizing, so a failed reservation returns -199 with the
        // connector unchanged.
        if (!segments.reserve(2u, startCol + segmentCount, 2u))
            return -199;

        segments.resize(2u, startCol + segmentCount);
        position = segments.data_col(startCol);

        uint stride = segments.ld();

        // Column k holds nodes k and k + 1, so neighbouring segments share a node. For example,
        // nodes 5, 7, 9 give the columns (5, 7) and (7, 9).
        for (uint k = 0u; k < segmentCount; k++)
        {
            segments.insert(position, nodes.getAt(nodeIt));
            nodeIt++;
            segments.insert(position + 1u, nodes.getAt(nodeIt));

            // The stride is the leading dimension, so this step moves to the next column.
            position += stride;
        }

        return 0;
    }

    /// <summary>
    /// Expands the nodes around an existing center node of the mesh.
    /// </summary>
    /// <param name="mesh">Mesh that receives the new nodes.</param>
    /// <param name="centerIndex">Column of the center node in the mesh.</param>
    /// <param name="axis">Vector used to generate the new nodes.</param>
    /// <param name="divisions">Number of divisions.</param>
    /// <param name="nodes">Output array of nodal indices.</param>
    /// <returns>0 when no divisions are requested; otherwise the status code of the expansion.</returns>
    public static int Integrate<T, V>(dense2D<T> mesh, uint centerIndex, vector_fixed<T> axis, uint divisions, dense1D<V> nodes)
            where T : new()
            where V : new()
    {
        if (divisions == 0u)
            return 0;

        return MeshExpansion.ExpandSegment<T, V>(mesh, centerIndex, axis, 0.0, 0.0, divisions, false, nodes);
    }

    /// <summary>
    /// Appends a center node to a three-dimensional mesh and expands the nodes around it.
    /// </summary>
    /// <param name="mesh">Mesh that receives the new nodes.</param>
    /// <param name="center">Coordinates of the center node.</param>
    /// <param name="axis">Vector used to generate the new nodes.</param>
    /// <param name="divisions">Number of divisions.</param>
    /// <param name="nodes">Output array of nodal indices.</param>
    /// <returns>Status code
    /// <para> 0 : Success, or no divisions requested.</para>
    /// <para> -1 : The mesh is not three-dimensional.</para>
    /// <para> -199 : Memory could not be reserved during the operation.</para>
    /// <para> Other values : Status code of the expansion; on a negative code the mesh is restored.</para>
    /// </returns>
    public static int Integrate(dense2D<double> mesh, vector_fixed<double> center, vector_fixed<double> axis, uint divisions, dense1D<uint> nodes)
    {
        uint startCol = mesh.cols();

        if (divisions == 0u)
            return 0;
        if (!mesh.empty() && mesh.rows() != 3u)
            return -1;
        // The reservation covers the centre node plus one column per division. For example, 4
        // divisions reserve 5 new columns.
        if (!mesh.reserve(3u, startCol + divisions + 1u, 1u))
            return -199;

        // The centre lands at column startCol, which is why startCol is passed as the centre index
        // below.
        MatrixAlgorithms.push_back<double, double>(center, mesh);

        int status = MeshExpansion.ExpandSegment<double, uint>(mesh, startCol, axis, 0.0, 0.0, divisions, false, nodes);

        // On failure the mesh is cut back to its width at entry. This removes the centre and any
        // nodes that the expansion added.
        if (status < 0)
            mesh.resize(mesh.rows(), startCol);

        return status;
    }

    /// <summary>
    /// Expands the nodes around an existing center node of the mesh using two vectors.
    /// </summary>
    /// <param name="mesh">Mesh that receives the new nodes.</param>
    /// <param name="centerIndex">Column of the center node in the mesh.</param>
    /// <param name="normal">First vector used to generate the new nodes.</param>
    /// <param name="direction">Second vector used to generate the new nodes.</param>
    /// <param name="divisions">Number of divisions.</param>
    /// <param name="nodes">Output array of nodal indices.</param>
    /// <returns>-5 when no divisions are requested; otherwise the status code of the expansion.</returns>
    public static int Integrate(dense2D<double> mesh, uint centerIndex, vector_fixed<double> normal, vector_fixed<double> direction, uint divisions, dense1D<uint> nodes)
    {
        // Unlike the other overloads, zero divisions here return -5 rather than 0.
        if (divisions == 0u)
            return -5;

        return MeshExpansion.ExpandRotation<double, uint>(mesh, centerIndex, normal, direction, 0.0, 0.0, divisions, false, nodes);
    }

    /// <summary>
    /// Appends a center node to a three-dimensional mesh and expands the nodes around it using two vectors.
    /// </summary>
    /// <param name="mesh">Mesh that receives the new nodes.</param>
    /// <param name="center">Coordinates of the center node.</param>
    /// <param name="normal">First vector used to generate the new nodes.</param>
    /// <param name="direction">Second vector used to generate the new nodes.</param>
    /// <param name="divisions">Number of divisions.</param>
    /// <param name="nodes">Output array of nodal indices.</param>
    /// <returns>Status code
    /// <para> 0 : Success, or no divisions requested.</para>
    /// <para> -1 : The mesh is not three-dimensional.</para>
    /// <para> -199 : Memory could not be reserved during the operation.</para>
    /// <para> Other values : Status code of the expansion; on a negative code the mesh is restored.</para>
    /// </returns>
    public static int IntegrateVectors<T, V>(dense2D<T> mesh, vector_fixed<T> center, vector_fixed<T> normal, vector_fixed<T> direction, uint divisions, dense1D<V> nodes)
            where T : new()
            where V : new()
    {
        uint startCol = mesh.cols();

        if (divisions == 0u)
            return 0;
        if (!mesh.empty() && mesh.rows() != 3u)
            return -1;
        // The reservation covers the centre plus one column per division. For example, 4 divisions
        // reserve 5 new columns.
        if (!mesh.reserve(3u, startCol + divisions + 1u, 1u))
            return -199;

        MatrixAlgorithms.push_back<T, T>(center, mesh);

        int status = MeshExpansion.ExpandRotation<T, V>(mesh, startCol, normal, direction, 0.0, 0.0, divisions, false, nodes);

        // A negative status truncates the mesh back to its entry width, dropping the appended
        // centre.
        if (status < 0)
            mesh.resize(3u, startCol);

        return status;
    }

    /// <summary>
    /// Subdivides a parameterised chain of nodes of a two- or three-dimensional mesh.
    /// </summary>
    /// <param name="mesh">Input and output mesh.</param>
    /// <param name="nodes">Indices of the nodes forming the chain.</param>
    /// <param name="parameters">Sorted parameters of the nodes.</param>
    /// <param name="values">Values of the nodes.</param>
    /// <param name="option">Option passed on to the fill.</param>
    /// <param name="minDivisions">Lower bound of the divisions.</param>
    /// <param name="maxDivisions">Upper bound of the divisions.</param>
    /// <param name="step">Step value; double.MaxValue and double.MinValue stand for 0.</param>
    /// <param name="variation">Variation value.</param>
    /// <param name="outNodes">Receives the indices of the created nodes.</param>
    /// <param name="outParameters">Cleared, then receives the parameters of the created nodes.</param>
    /// <param name="outValues">Receives the values of the created nodes.</param>
    /// <returns>Status code
    /// <para> -1 : Mesh is neither 2D nor 3D.</para>
    /// <para> -2 : Fewer than two nodes.</para>
    /// <para> -3 : Parameters do not match the nodes or are not sorted.</para>
    /// <para> -4 : Too few values or values out of range.</para>
    /// <para> -6 : Invalid bounds of the divisions.</para>
    /// <para> Other values : Status code of the fill.</para>
    /// </returns>
    public static int ScanSegment<T, V>(dense2D<T> mesh, dense1D<V> nodes, dense1D<T> parameters, dense1D<T> values, bool option, uint minDivisions, uint maxDivisions, double step,
                                double variation, dense1D<V> outNodes, dense1D<T> outParameters, dense1D<T> outValues)
            where T : new()
            where V : new()
    {
        uint rows = mesh.rows(), nodeCount = nodes.GetRowCount();
        dense1D<V> newNodes = new dense1D<V>();
        dense1D<T> newParameters = new dense1D<T>();
        int status = 0;

        // This is cleared before validation, so every early return leaves outParameters empty.
        outParameters.clear();

        if (rows != 2u && rows != 3u)
            return -1;
        if (nodeCount < 2u)
            return -2;
        if (parameters.GetRowCount() != nodeCount)
            return -3;
        if (!MeshArrayHelpers.IsSorted(parameters))
            return -3;
        if (values.GetRowCount() < nodeCount)
            return -4;
        // Only the first nodeCount values are checked. Extra trailing values are ignored.
        if (!RangeCheck.AllPositiveFinite(values.sub_vector(0u, nodeCount)))
            return -4;
        if (minDivisions > maxDivisions)
            return -6;
        if (minDivisions == 0u)
            return -6;

        // Both extremes act as sentinels meaning no step.
        if (step == double.MaxValue || step == double.MinValue)
            step = 0.0;

        // Both branches differ only in the dimension the samplers are built with.
        if (rows == 2u)
        {
            dense1D<T> range = values.sub_vector(0u, nodeCount);
            SegmentSampler inputSampler = new SegmentSampler(rows);
            SegmentSampler outputSampler = new SegmentSampler(rows);
            ResizableVector<T> input = new ResizableVector<T>(range, inputSampler);
            ResizableVector<T> output = new ResizableVector<T>(outputSampler);

            status = MeshExpansion.RunFill<T, V>(mesh, nodes, parameters, input, option, minDivisions, maxDivisions, step, variation, newNodes, newParameters, output);
            // Fill values are appended to outValues, not replacing it. Only outParameters was
            // cleared.
            outValues.push_back((dense1D<T>)output, true);
        }
        else if (rows == 3u)
        {
            dense1D<T> range = values.sub_vector(0u, nodeCount);
            SegmentSampler inputSampler = new SegmentSampler(rows);
            SegmentSampler outputSampler = new SegmentSampler(rows);
            ResizableVector<T> input = new ResizableVector<T>(range, inputSampler);
            ResizableVector<T> output = new ResizableVector<T>(outputSampler);

            status = MeshExpansion.RunFill<T, V>(mesh, nodes, parameters, input, option, minDivisions, maxDivisions, step, variation, newNodes, newParameters, output);
            outValues.push_back((dense1D<T>)output, true);
        }

        // Results are appended even when the fill returned an error status.
        outNodes.push_back(newNodes, true);
        outParameters.push_back(newParameters, true);
        return status;
    }

    /// <summary>
    /// Sets the coordinates of target nodes by interpolating between the chain nodes that bracket each target value.
    /// </summary>
    /// <param name="mesh">Input and output mesh.</param>
    /// <param name="nodes">Indices of the chain nodes.</param>
    /// <param name="parameters">Sorted parameters of the chain nodes.</param>
    /// <param name="targets">Indices of the nodes to place.</param>
    /// <param name="values">Sorted parameter values of the nodes to place.</param>
    /// <returns>Status code
    /// <para> 0 : Success</para>
    /// <para> -2 : Parameters do not match the chain nodes.</para>
    /// <para> -3 : Parameters are not sorted.</para>
    /// <para> -4 : Values do not match the target nodes.</para>
    /// <para> -5 : Values are not sorted.</para>
    /// </returns>
    public static int FindCrossings<T, V>(dense2D<T> mesh, dense1D<V> nodes, dense1D<T> parameters, dense1D<V> targets, dense1D<T> values)
            where T : new()
            where V : new()
    {
        uint rows = mesh.rows(), targetCount = targets.GetRowCount();
        uint targetIt, parameterIt, valueIt;

        targetIt = targets.begin();
        parameterIt = parameters.begin();
        valueIt = values.begin();

        if (parameters.GetRowCount() != nodes.GetRowCount())
            return -2;
        if (!MeshArrayHelpers.IsSorted(parameters))
            return -3;
        if (values.GetRowCount() != targets.GetRowCount())
            return -4;
        if (!MeshArrayHelpers.IsSorted(values))
            return -5;

        for (uint k = 0u; k < targetCount; k++)
        {
            dynamic targetEntry = targets.getAt(targetIt);
            // The dynamic entry is converted to uint at run time, so V must be convertible to uint
            // here.
            uint targetNode = targetEntry;
            targetIt++;

            dynamic valueEntry = values.getAt(valueIt);
            double value = valueEntry;
            valueIt++;

            // The value is boxed because its argument slot in the call site is bound with runtime
            // type.
            object boxedValue = value;

            // The call site is built on first use and cached in a static field of the generic
            // holder, so each T, V pair binds once and later calls reuse the cached binding.
            if (InterpolationBinders<T, V>.InvokeSubVectorSite == null)
                InterpolationBinders<T, V>.InvokeSubVectorSite = CallSite<Func<CallSite, Type, uint, uint, dense1D<T>, object, object>>.Create(
                    MemberCall(CSharpBinderFlags.None, -100425100, StaticType, Typed, Typed, Typed, Runtime));

            CallSite<Func<CallSite, Type, uint, uint, dense1D<T>, object, object>> searchSite = InterpolationBinders<T, V>.InvokeSubVectorSite;
            // The search starts at parameterIt, not at begin. Because values are sorted, each
            // target's bracket lies at or after the previous one, so the scan resumes where the
            // last search stopped.
            dynamic found = searchSite.Target(searchSite, typeof(DenseAlgorithms), parameterIt, parameters.end(), parameters, boxedValue);
            parameterIt = found;

            // This is the index of the upper bracketing chain node. It is used to look up the node
            // and its neighbour below.
            uint offset = parameterIt - parameters.begin();

            dynamic upperEntry = nodes.getAt(offset);
            uint upperNode = upperEntry;
            uint lowerNode = upperNode;

            dynamic upperParameterEntry = parameters.getAt(parameterIt);
            double upperParameter = upperParameterEntry;
            double lowerParameter = upperParameter;

            // With offset 0 there is no lower neighbour, so both ends stay on the first chain node
            // and the ratio stays 0. The target is then placed on that node.
            if (offset > 0u)
            {
                dynamic lowerEntry = nodes.getAt(offset - 1u);
                lowerNode = lowerEntry;

                dynamic lowerParameterEntry = parameters.getAt(parameterIt - 1u);
                lowerParameter = lowerParameterEntry;
            }

            double ratio = 0.0;

            // This guard avoids dividing by zero when both brackets coincide or share a parameter.
            // For example, lower 2, upper 6 and value 3 give a ratio of (3 - 2) / (6 - 2) = 0.25.
            if (upperParameter > lowerParameter)
                ratio = (value - lowerParameter) / (upperParameter - lowerParameter);

            object boxedRatio = ratio;

            if (InterpolationBinders<T, V>.InvokeInsertPairSite == null)
                InterpolationBinders<T, V>.InvokeInsertPairSite = CallSite<Action<CallSite, Type, object, uint, dense2D<T>, uint, dense2D<T>, uint, dense2D<T>, uint>>.Create(
                    MemberCall(CSharpBinderFlags.ResultDiscarded, -100425119, StaticType, Runtime, Typed, Typed, Typed, Typed, Typed, Typed, Typed));

            CallSite<Action<CallSite, Type, object, uint, dense2D<T>, uint, dense2D<T>, uint, dense2D<T>, uint>> interpolateSite = InterpolationBinders<T, V>.InvokeInsertPairSite;
            // Each coordinate row of the target column is set between the lower and upper columns
            // using the ratio. All three columns come from the same mesh.
            interpolateSite.Target(interpolateSite, typeof(VectorMath), boxedRatio, mesh.data_col(lowerNode), mesh, mesh.data_col(upperNode), mesh, mesh.data_col(targetNode), mesh, rows);
        }

        return 0;
    }

    /// <summary>
    /// Builds a two-node chain with the given values and subdivides it.
    /// </summary>
    /// <param name="mesh">Input and output mesh.</param>
    /// <param name="firstNode">Column of the first node.</param>
    /// <param name="secondNode">Column of the second node.</param>
    /// <param name="firstValue">Value of the first node.</param>
    /// <param name="secondValue">Value of the second node.</param>
    /// <param name="option">Option passed on to the subdivision.</param>
    /// <param name="outNodes">Output array of nodal indices.</param>
    /// <returns>Status code
    /// <para> -2 : First node is not in the mesh.</para>
    /// <para> -3 : Second node is not in the mesh.</para>
    /// <para> -4 : First value is not positive.</para>
    /// <para> -5 : Second value is not positive.</para>
    /// <para> Other values : Status code of the subdivision.</para>
    /// </returns>
    public static int SetupBracket<T, V>(dense2D<T> mesh, uint firstNode, uint secondNode, double firstValue, double secondValue, bool option, dense1D<V> outNodes)
            where T : new()
            where V : new()
    {
        uint cols = mesh.cols();
        dense1D<V> pair = new dense1D<V>(2u);
        dense1D<T> bounds = new dense1D<T>(2u);

        // Both columns must exist in the mesh, and both values must be strictly positive, before
        // the two-node chain is built.
        if (firstNode >= cols)
            return -2;
        if (secondNode >= cols)
            return -3;
        if (firstValue <= 0.0)
            return -4;
        if (secondValue <= 0.0)
            return -5;

        // The arguments are boxed because their value slots in the call sites are bound with
        // runtime type.
        object first = firstNode;
        object second = secondNode;
        object lower = firstValue;
        object upper = secondValue;

        if (SwapBinders<T, V>.InvokeSetFirstSite == null)
            SwapBinders<T, V>.InvokeSetFirstSite = CallSite<Action<CallSite, dense1D<V>, int, object>>.Create(
                MemberCall(CSharpBinderFlags.ResultDiscarded, -100425106, Typed, TypedConstant, Runtime));

        SwapBinders<T, V>.InvokeSetFirstSite.Target(SwapBinders<T, V>.InvokeSetFirstSite, pair, 0, first);

        if (SwapBinders<T, V>.InvokeSetSecondSite == null)
            SwapBinders<T, V>.InvokeSetSecondSite = CallSite<Action<CallSite, dense1D<V>, int, object>>.Create(
                MemberCall(CSharpBinderFlags.ResultDiscarded, -100425125, Typed, TypedConstant, Runtime));

        SwapBinders<T, V>.InvokeSetSecondSite.Target(SwapBinders<T, V>.InvokeSetSecondSite, pair, 1, second);

        if (SwapBinders<T, V>.InvokeSetThirdSite == null)
            SwapBinders<T, V>.InvokeSetThirdSite = CallSite<Action<CallSite, dense1D<T>, int, object>>.Create(
                MemberCall(CSharpBinderFlags.ResultDiscarded, -100425152, Typed, TypedConstant, Runtime));

        SwapBinders<T, V>.InvokeSetThirdSite.Target(SwapBinders<T, V>.InvokeSetThirdSite, bounds, 0, lower);

        if (SwapBinders<T, V>.InvokeSetFourthSite == null)
            SwapBinders<T, V>.InvokeSetFourthSite = CallSite<Action<CallSite, dense1D<T>, int, object>>.Create(
                MemberCall(CSharpBinderFlags.ResultDiscarded, -100425139, Typed, TypedConstant, Runtime));

        SwapBinders<T, V>.InvokeSetFourthSite.Target(SwapBinders<T, V>.InvokeSetFourthSite, bounds, 1, upper);

        // The pair and its bounds go through the general chain routine, which checks them again
        // and handles rollback.
        return LocateRoots<T, V>(mesh, pair, bounds, option, outNodes);
    }

    /// <summary>
    /// Subdivides each consecutive pair of a chain of nodes.
    /// </summary>
    /// <param name="mesh">Input and output mesh.</param>
    /// <param name="nodes">Indices of the chain nodes.</param>
    /// <param name="values">Values of the chain nodes.</param>
    /// <param name="option">Option passed on to the subdivision.</param>
    /// <param name="outNodes">Output array of nodal indices; mesh and array are restored on a non-zero status.</param>
    /// <returns>Status code
    /// <para> 0 : Success, or no nodes given.</para>
    /// <para> -2 : Fewer than two nodes, or nodes not in the mesh.</para>
    /// <para> -3 : Too few values or values out of range.</para>
    /// <para> Other values : Status code of the last subdivision.</para>
    /// </returns>
    public static int LocateRoots<T, V>(dense2D<T> mesh, dense1D<V> nodes, dense1D<T> values, bool option, dense1D<V> outNodes)
            where T : new()
            where V : new()
    {
        uint pairIndex;
        int status;

        uint cols = mesh.cols();
        uint rows = mesh.rows();
        uint nodeCount = nodes.GetRowCount();
        // The output length at entry is kept so that a non-zero status can truncate the appended
        // nodes.
        uint outCount = outNodes.GetRowCount();

        dense1D<V> pairNodes = new dense1D<V>();
        dense1D<T> pairValues = new dense1D<T>();
        dense1D<T> newValues = new dense1D<T>();
        dense1D<T> range = new dense1D<T>();
        dense1D<T> newParameters = new dense1D<T>();

        status = 0;

        if (nodes.empty())
            return 0;

        if (nodes.GetRowCount() < 2u)
            return -2;
        if (!MeshArrayHelpers.AllTruthyWithOffset(nodes, cols))
            return -2;
        if (values.GetRowCount() < nodes.GetRowCount())
            return -3;
        if (!RangeCheck.AllPositiveFinite(values.sub_vector(0u, nodeCount)))
            return -3;

        // Every pair is parameterised over 0 to 1, independently of its position along the chain.
        object lower = 0.0;
        object upper = 1.0;

        if (ResizeBinders<T, V>.InvokeAssignFirstSite == null)
            ResizeBinders<T, V>.InvokeAssignFirstSite = CallSite<Action<CallSite, dense1D<T>, object, object>>.Create(
                MemberCall(CSharpBinderFlags.ResultDiscarded, -100425030, Typed, Runtime, Runtime));

        ResizeBinders<T, V>.InvokeAssignFirstSite.Target(ResizeBinders<T, V>.InvokeAssignFirstSite, range, lower, upper);

        pairIndex = 0u;

        do
        {
            pairNodes = nodes.sub_vector(pairIndex, 2u);
            pairValues = values.sub_vector(pairIndex, 2u);
            // Each pair gets at least one division and no upper limit. The step double.MaxValue is
            // turned into 0 inside ScanSegment.
            status = ScanSegment<T, V>(mesh, pairNodes, range, pairValues, option, 1u, uint.MaxValue, double.MaxValue, 0.0, outNodes, newParameters, newValues);

            // The last node of each pair is dropped, because it is the first node of the next pair
            // and would otherwise appear twice.
            outNodes.pop_back();

            pairIndex++;
        } while (pairIndex < nodeCount - 1u && status == 0);

        // The final chain node is appended once at the end, replacing the one dropped by the last
        // pop_back.
        object last = nodes.back();

        if (ResizeBinders<T, V>.InvokeAssignSecondSite == null)
            ResizeBinders<T, V>.InvokeAssignSecondSite = CallSite<Action<CallSite, dense1D<V>, object>>.Create(
                MemberCall(CSharpBinderFlags.ResultDiscarded, -100425049, Typed, Runtime));

        ResizeBinders<T, V>.InvokeAssignSecondSite.Target(ResizeBinders<T, V>.InvokeAssignSecondSite, outNodes, last);

        // Any non-zero status, positive or negative, restores the mesh width and output length
        // captured at entry.
        if (status != 0)
        {
            mesh.resize(rows, cols);
            outNodes.resize(outCount);
        }

        return status;
    }

    /// <summary>
    /// Fills ivscale with one entry per entry of scale: the square root of the curvature, at that
    /// point, of the chain of X columns that scale lists. The curvature is the inverse radius of the
    /// circle through the point and its two neighbours in the chain; the two ends of the chain and
    /// points on a straight or folded stretch get 0. For a chordal tolerance d, sqrt(8 d) divided
    /// by this value is the chord whose sagitta on that circle is d, which is the bound that
    /// ComputeWeights puts on the weights.
    /// </summary>
    /// <param name="X">Columns of the chain points.</param>
    /// <param name="scale">Columns of X, in chain order.</param>
    /// <param name="ivscale">Output values, one per entry of scale.</param>
    /// <returns>0, or -199 when ivscale could not be sized.</returns>
    public static int ComputeCurvatureScale<T, V>(dense2D<T> X, dense1D<V> scale, dense1D<T> ivscale)
            where T : new()
            where V : new()
    {
        uint count = scale.GetRowCount();
        uint rows = X.rows();

        ivscale.clear();
        if (!ivscale.resize(count))
            return -199;

        for (uint h = 0u; h < count; h++)
        {
            double value = 0.0;

            if (h > 0u && h + 1u < count)
            {
                uint previous = Convert.ToUInt32(scale.getAt(h - 1u));
                uint current = Convert.ToUInt32(scale.getAt(h));
                uint next = Convert.ToUInt32(scale.getAt(h + 1u));

                // a and b are the sides that meet at the point, c the chord between its
                // neighbours: the curvature is 2 |a x b| / (|a| |b| |c|), with |a x b| squared
                // taken as |a|^2 |b|^2 - (a.b)^2 so that 2 and 3 rows both work.
                double aa = 0.0, bb = 0.0, cc = 0.0, ab = 0.0;
                for (uint k = 0u; k < rows; k++)
                {
                    double p = Convert.ToDouble(X.getAt(k, previous));
                    double q = Convert.ToDouble(X.getAt(k, current));
                    double s = Convert.ToDouble(X.getAt(k, next));
                    aa += (q - p) * (q - p);
                    bb += (s - q) * (s - q);
                    cc += (s - p) * (s - p);
                    ab += (q - p) * (s - q);
                }

                double lengths = aa * bb * cc;
                double cross = aa * bb - ab * ab;
                if (lengths > 0.0 && cross > 0.0)
                    value = Math.Sqrt(2.0 * Math.Sqrt(cross) / Math.Sqrt(lengths));
            }

            dynamic entry = value;
            ivscale.insert(h, entry);
        }

        return 0;
    }

    /// <summary>
    /// Builds a member-invocation binder with one argument info per flag. The flag order must match
    /// the delegate's parameters after the CallSite, including the receiver. StaticType marks a
    /// receiver passed as a Type.
    /// </summary>
    private static CallSiteBinder MemberCall(CSharpBinderFlags flags, int nameKey, params CSharpArgumentInfoFlags[] argumentFlags)
    {
        CSharpArgumentInfo[] arguments = new CSharpArgumentInfo[argumentFlags.Length];

        for (int k = 0; k < argumentFlags.Length; k++)
            arguments[k] = CSharpArgumentInfo.Create(argumentFlags[k], null);

        // The member name is resolved from the numeric key. The context type is EventLocator.
        return Binder.InvokeMember(flags, BinderNames.itd(nameKey), null, typeof(EventLocator), arguments);
    }

    /// <summary>
    /// Holder classes for the cached call sites. Being generic, each closed T, V pair gets its own
    /// set of static fields.
    /// </summary>
    private static class InterpolationBinders<T0, T1>
        where T0 : new()
        where T1 : new()
    {
        public static CallSite<Func<CallSite, Type, uint, uint, dense1D<T0>, object, object>> InvokeSubVectorSite;
        public static CallSite<Action<CallSite, Type, object, uint, dense2D<T0>, uint, dense2D<T0>, uint, dense2D<T0>, uint>> InvokeInsertPairSite;
    }

    private static class ResizeBinders<T0, T1>
        where T0 : new()
        where T1 : new()
    {
        public static CallSite<Action<CallSite, dense1D<T0>, object, object>> InvokeAssignFirstSite;
        public static CallSite<Action<CallSite, dense1D<T1>, object>> InvokeAssignSecondSite;
    }

    private static class SwapBinders<T0, T1>
        where T0 : new()
        where T1 : new()
    {
        public static CallSite<Action<CallSite, dense1D<T1>, int, object>> InvokeSetFirstSite;
        public static CallSite<Action<CallSite, dense1D<T1>, int, object>> InvokeSetSecondSite;
        public static CallSite<Action<CallSite, dense1D<T0>, int, object>> InvokeSetThirdSite;
        public static CallSite<Action<CallSite, dense1D<T0>, int, object>> InvokeSetFourthSite;
    }
}
