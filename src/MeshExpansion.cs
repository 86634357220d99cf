#pragma warning disable 1591

using System;
using devDept.Meshing;

/// <summary>
/// Static helpers that grow a column matrix from sampled columns and refine weighted segment sets;
/// failures are reported as negative return codes, not exceptions.
/// </summary>
internal static class MeshExpansion
{
    public static int
    ExpandSegment<SO_t, SI_t>(dense2D<SO_t> X,
                              uint i,
                              vector_fixed<SO_t> V,
                              double start,
                              double end,
                              uint N,
                              bool abs,
                              dense1D<SI_t> S)
    where SO_t : new()
    where SI_t : new()
    {
        // Appends N scaled copies of the selected column of X and records
        // the selected column followed by the index of every added column in S.
        double r = 0.0;
        uint I, count;
        double sum;
        r = VectorMath2.Length<SO_t>(V);
        count = X.cols();
        // Every error check runs before any reservation or push, so a non-zero return leaves X and
        // S unchanged.
        if (X.rows() != V.size())
        {
            return -1;
        }
        if (i >= count)
        {
            return -2;
        }
        // When N is zero the count is derived from r, start and end, so every input to that
        // derivation must be usable; the three checks below return -3, -4 and -5 in that order.
        if (N == 0 && r == 0)
        { // error if both zero
            return -3;
        }
        if (N == 0 && start <= 0)
        {
            return -4;
        }
        if (N == 0 && end <= 0)
        {
            return -5;
        }

        if (N == 0)
        { // N = number of columns to add
            r = SamplerBase.val(r, start, end, false);
            // The abs flag picks 2 instead of 1 as the second argument to RoundToMultiple, which changes the
            // derived count.
            N = Convert.ToUInt32(SamplerBase.RoundToMultiple(r, abs ? 2u : 1u));
            // If the derivation rounds down to zero the loop would add nothing, so at least one
            // column is always added.
            N = Math.Max(N, 1u); // at least a sample
        }

        // Reserving both containers before the loop means the pushes never run partway and then
        // fail; -199 is the shared out-of-memory code.
        if (!X.reserve(X.rows(), X.cols() + N, 1u))
            return -199; // unable to reserve memory fail

        // S receives one entry for the selected column plus one per added column, hence N + 1.
        if (!S.reserve(S.GetRowCount() + N + 1u, 1u))
            return -199; // unable to reserve memory fail

        vector_fixed<SO_t> u, w;
        // The selected column is copied into u first because pushing new columns onto X can move
        // its storage; w is the scratch column rebuilt on every pass.
        u = new vector_fixed<SO_t>(X.seg(i).size());
        w = new vector_fixed<SO_t>(u.size());
        VectorMath.CopySegmentToVector<SO_t, SO_t>(X.seg(i), u); // setup base column

        dynamic row = i;
        S.push_back(row); // store which is the selected row

        // With N = 4 the step is 0.25, so the samples run 0.25, 0.5, 0.75, 1.0: the last one
        // reaches 1 and zero is never sampled.
        double step = 1.0 / (double)N;

        for (I = 1; I <= N; ++I)
        { // setup N column and push back to X
            // w starts from the untouched base column on each pass, so offsets do not build up
            // from one pass to the next.
            VectorMath.CopyVectorToVector<SO_t, SO_t>(u, w);

            sum = I * step;
            // The linear sample is remapped through ParameterAtFraction only when both bounds are positive;
            // otherwise it stays linear.
            if (start > 0 && end > 0)
            {
                sum = SamplerBase.ParameterAtFraction(sum, start, end);
            }

            VectorMath.CopyFixedVector<SO_t>(sum, 0u, V, 0u, w);

            // push into X
            MatrixAlgorithms.push_back<SO_t, SO_t>(w, X);

            // count began at the old column total, so each recorded index is the position the new
            // column takes in X.
            dynamic column = count;
            S.push_back(column);

            ++count;
        }

        return 0; // normal exit!
    }


    /// <summary>
    /// Rotation counterpart of ExpandSegment: appends N copies of the selected column of X turned
    /// about the point C by the rotation vector R (its length is the angle) scaled with each
    /// sample, and records the selected column followed by the index of every added column in S.
    /// </summary>
    public static int
    ExpandRotation<SO_t, SI_t>(dense2D<SO_t> X,
                    uint i,
                    vector_fixed<SO_t> C,
                    vector_fixed<SO_t> R,
                    double start,
                    double end,
                    uint N,
                    bool abs,
                    dense1D<SI_t> S)
    where SO_t : new()
    where SI_t : new()
    {
        double r = 0.0;
        uint I, count;
        double sum;
        count = X.cols();
        // The rotation works on 3-row columns only.
        if (X.rows() != 3u || C.size() != 3u || R.size() != 3u)
        {
            return -1;
        }
        if (i >= count)
        {
            return -2;
        }

        vector_fixed<SO_t> u, w, axis;
        u = new vector_fixed<SO_t>(3u);
        w = new vector_fixed<SO_t>(3u);
        axis = new vector_fixed<SO_t>(3u);
        // u is the selected column taken relative to C; it is kept apart from X because pushing
        // new columns can move X's storage.
        VectorMath.SubtractVectorFromDense<SO_t>(X.data_col(i), X, 0u, C, 0u, u);
        // The length of the swept arc is the angle times the distance to the axis, that is
        // |u x R|.
        VectorMath.CrossProductVectors<SO_t>(0u, u, 0u, R, 0u, w);
        r = VectorMath2.Length<SO_t>(w);

        // The same checks and count derivation as ExpandSegment, on the arc length.
        if (N == 0 && r == 0)
        {
            return -3;
        }
        if (N == 0 && start <= 0)
        {
            return -4;
        }
        if (N == 0 && end <= 0)
        {
            return -5;
        }

        if (N == 0)
        {
            r = SamplerBase.val(r, start, end, false);
            N = Convert.ToUInt32(SamplerBase.RoundToMultiple(r, abs ? 2u : 1u));
            N = Math.Max(N, 1u);
        }

        if (!X.reserve(X.rows(), X.cols() + N, 1u))
            return -199;

        if (!S.reserve(S.GetRowCount() + N + 1u, 1u))
            return -199;

        RodriguesRotation<SO_t> rotation = new RodriguesRotation<SO_t>();

        dynamic row = i;
        S.push_back(row);

        double step = 1.0 / (double)N;

        for (I = 1; I <= N; ++I)
        {
            sum = I * step;
            if (start > 0 && end > 0)
            {
                sum = SamplerBase.ParameterAtFraction(sum, start, end);
            }

            // The sample scales the rotation vector, so the last column is turned by all of R.
            dynamic angle = sum;
            VectorMath.ApplyScalarToVector<SO_t>((SO_t)angle, R, axis);
            rotation.ComputeFromVector(axis);

            // w = C + rotation * u
            VectorMath.CopyVectorToVector<SO_t, SO_t>(C, w);
            MatrixAlgorithms.DispatchFixedSolve<SO_t>(rotation.ExponentialMatrix, u, w, 1);

            MatrixAlgorithms.push_back<SO_t, SO_t>(w, X);

            dynamic column = count;
            S.push_back(column);

            ++count;
        }

        return 0;
    }


    /// <summary>
    /// Clamps the weight stored for each index in scale to [0, maxb], where maxb comes from bb and
    /// a per-index scale that ComputeCurvatureScale computes.
    /// </summary>
    public static int
    ComputeWeights<SO_t, SI_t>(dense2D<SO_t> X,
                               dense1D<SI_t> scale,
                               ResizableVector<SO_t> wgscale,
                               double bb,
                               double stop)
    where SO_t : new()
    where SI_t : new()
    {

        uint ntp = scale.GetRowCount();
        dense1D<SO_t> ivscale = new dense1D<SO_t>();
        MutableScalar res = new MutableScalar();
        int r;

        r = 0;
        // The code of ComputeCurvatureScale becomes the return value, but the loop below runs whatever it returns.
        r = EventLocator.ComputeCurvatureScale<SO_t, SI_t>(X, scale, ivscale); // compute value to scale with

        // Only the caller's copy of bb is negative; the -8 factor makes the root real in that case
        // (bb = -2 gives sqrt(16) = 4).
        bb = Math.Sqrt(-8.0 * bb);
        for (uint h = 0; h < ntp; ++h)
        {
            dynamic w = scale[h];
            uint bpm = w;

            dynamic u = ivscale.getAt(h);
            double relwd = u;
            double maxb = double.MaxValue;

            // With a zero or negative scale maxb stays at double.MaxValue, so that weight is only
            // clamped below at 0.
            if (relwd > 0)
            {
                maxb = bb / relwd;
            }
            // stop is a floor on the upper bound, so a very large relwd cannot push the clamp
            // below stop.
            maxb = Math.Max(maxb, stop);

            wgscale.get_val(bpm, res);
            res.ClampTo(0.0, maxb);
            wgscale.set_val(bpm, (double)res);
        }

        return r;
    }


    /// <summary>
    /// Refines the segment set pass by pass until it stops growing, then appends the added columns
    /// to X and writes indices, steps and weights to S, F and res.
    /// </summary>
    public static int
    IterateFill<SO_t, SI_t>(dense2D<SO_t> X,
                            dense1D<SI_t> scale,
                            dense1D<SO_t> step,
                            ResizableVector<SO_t> center,
                            bool parse,
                            uint lds,
                            uint mit,
                            double bb,
                            double stop,
                            dense1D<SI_t> S,
                            dense1D<SO_t> F,
                            ResizableVector<SO_t> res)
    where SO_t : new()
    where SI_t : new()
    {
        uint tag = center.DefaultTag;
        uint cols = X.cols();
        uint ntp = scale.GetRowCount();
        dense2D<SO_t> work = new dense2D<SO_t>();
        dense2D<SO_t> added = new dense2D<SO_t>();
        SegmentSampler outerSampler = new SegmentSampler(tag);
        SegmentSampler innerSampler = new SegmentSampler(tag);
        ResizableVector<SO_t> weights = new ResizableVector<SO_t>(outerSampler);
        ResizableVector<SO_t> newWeights = new ResizableVector<SO_t>(innerSampler);
        double back = 0.0;
        dense1D<SO_t> steps = new dense1D<SO_t>();
        dense1D<SO_t> newSteps = new dense1D<SO_t>();
        dense1D<SI_t> original = new dense1D<SI_t>();
        dense1D<SI_t> index = new dense1D<SI_t>();
        uint last = uint.MaxValue;
        uint pass = 0u;
        int ret = 0;

        // The outputs are cleared first so a result from an earlier call is never mixed into this
        // one.
        S.clear();
        F.clear();
        res.clear();

        MatrixKernels.push_back<SO_t, SI_t>(X, scale, work);
        original.resize(ntp);
        DenseAlgorithms.FillIndexed<SI_t>(original, 0u, original.end());
        index.copy(original);
        steps.copy(step);
        weights.copy(center);

        // Weights are rescaled only when bb is negative, which matches the sqrt(-8 * bb) in
        // ComputeWeights.
        if (bb < 0.0)
        {
            ComputeWeights<SO_t, SI_t>(work, index, weights, bb, stop);
        }
        weights.SetBack(back);

        while (true)
        {
            res.Kernel.BuildWeightedSegments<SO_t, SI_t>(work, index, steps, weights, 0.0, parse, lds, mit, added, newWeights, newSteps);

            // Each pass rebuilds work from its first ntp columns plus the newest added set, so
            // added columns from earlier passes do not pile up.
            work.resize(tag, ntp);
            work.push_back(added);

            index.clear();
            // The index list is the first point, one entry per added column, and the last point,
            // which makes it two longer than added.
            index.resize(added.cols() + 2u);
            DenseAlgorithms.FillIndexed<SI_t>(index, ntp - 1u, index.end());
            dynamic first = 0u;
            index.insert(0, first);
            dynamic lastIndex = ntp - 1u;
            index.insert(index.end() - 1u, lastIndex);

            steps.resize(1u);
            steps.push_back(newSteps, true);
            dynamic lastStep = step.back();
            steps.push_back(lastStep);

            weights.resize(1u);
            weights.push_back(newWeights);
            weights.push_back(back);

            // With only two points there is nothing between the ends to refine, so one pass is
            // enough.
            if (ntp == 2u)
            {
                break;
            }
            if (pass > 0u)
            {
                // Crossings are located only after the first pass, once index and steps describe a
                // refined set.
                EventLocator.FindCrossings<SO_t, SI_t>(work, original, step, index, steps);
            }
            // Stop when the column count no longer grows, or when the added set hits the lds
            // limit.
            if (work.cols() >= last || added.cols() + 1u == lds)
            {
                break;
            }
            last = work.cols();
            ++pass;
        }

        X.push_back(added);
        // The final indices are moved into X's numbering, which starts at the old column count,
        // and the ends are mapped back to the caller's first and last scale entries.
        DenseAlgorithms.FillIndexed<SI_t>(index, cols - 1u, index.end());
        dynamic front = scale.front();
        index.insert(index.begin(), front);
        dynamic backIndex = scale.back();
        index.insert(index.end() - 1u, backIndex);

        S.push_back(index, true);
        F.push_back(steps, true);
        res.push_back(weights);
        return ret;
    }


    /// <summary>
    /// Thin entry point that passes every argument straight to IterateFill and returns its code.
    /// </summary>
    public static int
    RunFill<SO_t, SI_t>(dense2D<SO_t> X,
                        dense1D<SI_t> scale,
                        dense1D<SO_t> step,
                        ResizableVector<SO_t> center,
                        bool parse,
                        uint lds,
                        uint mit,
                        double bb,
                        double stop,
                        dense1D<SI_t> S,
                        dense1D<SO_t> D,
                        ResizableVector<SO_t> res)
    where SO_t : new()
    where SI_t : new()
    {
        int ret = 0;

        ret = IterateFill<SO_t, SI_t>(X, scale, step, center, parse, lds, mit, bb, stop, S, D, res);

        return ret;
    }

}
