/*
 * Builds one linear constraint per triangle face, then moves a point by repeated search steps.
 * Solve calls SetUpFaceConstraints first, which sizes and fills the matrix, offset, residual,
 * weights and product fields. Each pass then computes residuals, asks MeshSearch.TryMinimize for a
 * direction, bounds the step with ComputeMaxStep and refines it with LineSearch. The loop stops
 * when the scaled step measure falls to tolerance squared times the first measured one, or when
 * the pass cap is reached. Arithmetic on the generic element type T goes through cached dynamic
 * call sites. GivensRotation2 divides one complex number by another, and BandedDriver processes a
 * block of columns of a column-major matrix through reflectors, writing tau, off-diagonal values
 * and a work panel.
 */
using devDept.Meshing;

internal sealed partial class Solver<T> where T : new()
{
    /// <summary>
    /// Holds the mean squared face-normal length after SetUpFaceConstraints, because Solve passes
    /// this field by ref, and then its reciprocal for the rest of Solve; 0 until the first setup.
    /// </summary>
    private double scale;
    private double tolerance;
    /// <summary>
    /// Three rows by one column per face, with column k holding face k's normal; each
    /// SetUpFaceConstraints call resizes it and the dense fields below, so they all describe the
    /// latest face set.
    /// </summary>
    private dense2D<T> matrix = new dense2D<T>();
    private dense1D<T> offset = new dense1D<T>();
    /// <summary>
    /// Per-face values from ComputeResidual; ComputeMaxStep reads them as values, and the
    /// line-search evaluator receives this same object.
    /// </summary>
    private dense1D<T> residual = new dense1D<T>();
    /// <summary>
    /// Per-face bounds read by ComputeMaxStep, scaled by factor, in its branch for a non-negative
    /// factor.
    /// </summary>
    private dense1D<T> limits = new dense1D<T>();
    private dense1D<T> weights = new dense1D<T>();
    /// <summary>
    /// Scratch space ComputeMaxStep fills from matrix and the search direction; it is zeroed before
    /// each use.
    /// </summary>
    private dense1D<T> product = new dense1D<T>();
    public Solver(double tolerance = 0.001)
    {
        scale = 0;
        this.tolerance = tolerance;
    }

    /// <summary>
    /// Returns false at once when SetUpFaceConstraints yields a non-positive scale. Otherwise the result is true
    /// only if TryMinimize has set step to a positive value.
    /// </summary>
    public bool Solve<V>(dense2D<T> source, System.Collections.Generic.List<DynamicPredicates<V>> predicates, ref vector_fixed<T> position, ref double step) where V : new()
    {
        vector_fixed<T> direction;
        double stepLength;
        double norm;
        double initialNorm;
        MeshSearch functors;
        vector_fixed<T> start;
        uint iteration;
        // The cap equals the face count, but the test below uses the count from before the
        // increment, so the loop can run count + 1 passes; for example 3 faces allow 4 passes.
        uint maxIterations = (uint)predicates.Count;
        // With the default tolerance 0.001 this is 1e-6, so the loop stops once norm falls to a
        // millionth of initialNorm or below.
        double toleranceSquared = tolerance * tolerance;
        functors = new MeshSearch();
        direction = new vector_fixed<T>(3u);
        start = new vector_fixed<T>(3u);
        stepLength = 0;
        initialNorm = 0;
        iteration = 0u;
        // double.MinValue is the most negative double, not the smallest positive one, so step > 0
        // stays false unless TryMinimize raises it.
        step = double.MinValue;
        // Besides overwriting the scale field through ref, the setup resizes every dense field and
        // fills start with the mean of the face corners.
        SetUpFaceConstraints(source, predicates, ref start, ref scale);
        // No faces, or only faces whose normals are zero, leave scale at 0, so no pass runs and
        // step keeps its initial value.
        if (scale <= 0)
        {
            return false;
        }

        // scale is passed to SetUpFaceConstraints by ref on every call and then replaced by its reciprocal. For
        // example, 4 becomes 0.25.
        scale = 1.0 / scale;
        VectorMath.CopyVector<T>(start, position);
        uint previous;
        do
        {
            // The residual is rebuilt at the current position on each pass because TryMinimize and
            // ComputeMaxStep both read it.
            ComputeResidual(position, residual);
            // TryMinimize writes the search direction and may set step through ref; in the code
            // shown its bool only decides when initialNorm is captured.
            bool converged = functors.TryMinimize<T>(matrix, weights, residual, scale, direction, ref step);
            // norm is measured on the direction TryMinimize returned, before any step length is
            // applied.
            norm = VectorMath2.VectorNorm(direction);
            // initialNorm is captured once, on the first pass where TryMinimize returns true. Until
            // then it is 0, and the loop stops only when norm reaches 0 or the cap is hit.
            if (converged && initialNorm == 0)
            {
                initialNorm = norm;
            }

            // ComputeMaxStep reads the residual just computed and the new direction, and its
            // result becomes the upper bound handed to LineSearch.
            stepLength = ComputeMaxStep(residual, direction, step);
            // stepLength goes in as the upper end of the search and comes back through ref as the
            // value the search settled on.
            LineSearch(functors, direction, position, ref stepLength);
            VectorMath.CopyFixedVector<T>(stepLength, 0u, direction, 0u, position);
            // Scaling by stepLength squared makes the stopping test reflect the step actually
            // taken; for example norm 2 with stepLength 0.1 becomes 0.02.
            norm *= stepLength * stepLength;
            // previous keeps the count from before the increment for the loop test.
            previous = iteration;
            iteration = previous + 1u;
        }
        while (previous < maxIterations && toleranceSquared * initialNorm < norm);

        VectorMath.CopyAllElements<T>(start, position);
        return step > 0;
    }

    /// <summary>
    /// Sets up one constraint per face, with points measured from start, the mean of the face
    /// nodes (Solve works relative to it). Column k of matrix is the normal (p1 - p0) x (p2 - p0)
    /// of face k and offset[k] = normal . (start - p0), so offset[k] + normal . x is det(p1 - p0,
    /// p2 - p0, x + start - p0), six times the signed volume of the face with the point (positive
    /// on the side the node sits on). weights[k] is 1, so the objective is that volume squared
    /// with its sign, as MeshRefiner4.__correct_node measures it. scale gets the mean |normal|^2,
    /// which turns the gradient of a squared residual into a displacement; 0 without faces.
    /// </summary>
    private void SetUpFaceConstraints<V>(dense2D<T> source, System.Collections.Generic.List<DynamicPredicates<V>> predicates, ref vector_fixed<T> start, ref double scale) where V : new()
    {
        // An empty list sizes every field to zero and skips the first two loops, which leaves
        // scale at 0 and start at the origin.
        uint count = (uint)predicates.Count;
        double[][][] p = new double[count][][];
        double[] centre = new double[3];
        scale = 0;
        // Three rows for x, y and z, and one column per face.
        matrix.resize(3u, count);
        offset.resize(count);
        weights.resize(count);
        residual.resize(count);
        product.resize(count);
        for (uint k = 0u; k < count; k++)
        {
            p[k] = new double[3][];
            for (uint corner = 0u; corner < 3u; corner++)
            {
                // Node indices select columns of source, whose rows 0 to 2 are read as the
                // coordinates.
                uint node = predicates[(int)k].GetNode(corner);
                p[k][corner] = new double[3];
                for (uint axis = 0u; axis < 3u; axis++)
                {
                    p[k][corner][axis] = System.Convert.ToDouble((object)source.getAt(axis, node));
                    // Each corner adds 1/(3·count) of its coordinate, so centre is the mean over
                    // all 3·count corners, and a node shared by several faces counts once per
                    // face. For one face (0,0,0), (1,0,0), (0,1,0), centre is (1/3, 1/3, 0).
                    centre[axis] += p[k][corner][axis] / (3.0 * count);
                }
            }
        }

        for (uint k = 0u; k < count; k++)
        {
            double[][] q = p[k];
            double[] u = { q[1][0] - q[0][0], q[1][1] - q[0][1], q[1][2] - q[0][2] };
            double[] v = { q[2][0] - q[0][0], q[2][1] - q[0][1], q[2][2] - q[0][2] };
            // Cross product of the two edges from corner 0. For the example face, u = (1,0,0) and
            // v = (0,1,0) give normal (0,0,1), whose length is twice the face area.
            double[] normal = { u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0] };
            double constant = 0;
            for (uint axis = 0u; axis < 3u; axis++)
            {
                matrix.insertAt(axis, k, (dynamic)normal[axis]);
                // This uses centre rather than start, since start is filled only after this loop.
                // For the example face, constant = (0,0,1)·(1/3,1/3,0) = 0.
                constant += normal[axis] * (centre[axis] - q[0][axis]);
            }

            offset.insert(k, (dynamic)constant);
            weights.insert(k, (dynamic)1.0);
            // Dividing each squared length by count builds the mean. A face with collinear corners
            // adds 0 here and leaves a zero column above.
            scale += (normal[0] * normal[0] + normal[1] * normal[1] + normal[2] * normal[2]) / count;
        }

        // start is written last, from the finished mean.
        for (uint axis = 0u; axis < 3u; axis++)
        {
            start[axis] = (dynamic)centre[axis];
        }
    }

    /// <summary>
    /// Copies offset into target first, so DispatchDenseSolve with matrix and point starts from the
    /// per-face constants and not from whatever target held. target must already have one entry per
    /// face.
    /// </summary>
    private void ComputeResidual(vector_fixed<T> point, dense1D<T> target)
    {
        VectorMath.CopyDense1D(offset, target);
        MatrixAlgorithms.DispatchDenseSolve<T>(matrix, point, target, 1);
    }

    /// <summary>
    /// Dynamic call sites for ComputeMaxStep, one field per operation. Each site is built the first
    /// time its field is null and reused after that. Because the class is nested in
    /// Solver&lt;T&gt;, each T gets its own set.
    /// </summary>
    private static class ScalarCallSites
    {
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>> LessThanSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, bool>> IsTrueSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, double, object, object>> DivideSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double>> ConvertToDoubleSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, double, object, object>> ScaleSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, object, object>> StaticInvokeSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T, object>> SubtractSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>> MultiplySite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, double, object, object>> MathInvokeSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double>> ConvertToDoubleAltSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>> ScaleVectorSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>> NegateSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, double, object, object>> MathCallSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double>> ToDoubleFallbackSite;
    }

    /// <summary>
    /// Returns a step bound from the faces whose product entry is negative; other faces do not
    /// restrict it. With factor &lt; 0, face i offers -values[i] / product[i], so values 2 and
    /// product -4 give 0.5. With factor &gt;= 0, it offers (M(factor·limits[i]) - values[i]) /
    /// product[i], where M is the System.Math method named through BinderNames.itd. The running
    /// limit is combined with each offer through a second System.Math method named the same way.
    /// </summary>
    private double ComputeMaxStep(dense1D<T> values, vector_fixed<T> direction, double factor)
    {
        double limit;
        uint index;
        double inverse;
        object value;
        uint count = values.GetRowCount();
        limit = double.MaxValue;
        // product is cleared first so the dispatch starts from zeros and not from values left by
        // the previous pass.
        VectorMath2.FillDense1D<double, T>(0, product);
        MatrixAlgorithms.DispatchDenseSolve<T>(matrix, direction, product, 1);
        for (index = 0u; index < count; index++)
        {
            value = product.getAt(index);
            if (ScalarCallSites.LessThanSite == null)
            {
                ScalarCallSites.LessThanSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.LessThan, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.Constant, null) }));
            }

            // value is an element of T boxed as object, so the comparison with 0 is bound at run
            // time.
            object isNegative = ScalarCallSites.LessThanSite.Target(ScalarCallSites.LessThanSite, value, 0);
            if (ScalarCallSites.IsTrueSite == null)
            {
                ScalarCallSites.IsTrueSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, bool>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.IsTrue, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
            }

            if (ScalarCallSites.IsTrueSite.Target(ScalarCallSites.IsTrueSite, isNegative))
            {
                if (ScalarCallSites.DivideSite == null)
                {
                    ScalarCallSites.DivideSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, double, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Divide, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.Constant, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
                }

                // inverse is negative here because value is; multiplying by it later divides by
                // value.
                object reciprocal = ScalarCallSites.DivideSite.Target(ScalarCallSites.DivideSite, 1, value);
                if (ScalarCallSites.ConvertToDoubleSite == null)
                {
                    ScalarCallSites.ConvertToDoubleSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(Solver<T>)));
                }

                inverse = ScalarCallSites.ConvertToDoubleSite.Target(ScalarCallSites.ConvertToDoubleSite, reciprocal);
                // factor is Solve's step, which starts at double.MinValue, so this branch runs
                // only after TryMinimize has set step to zero or more.
                if (factor >= 0)
                {
                    object bound = limits.getAt(index);
                    if (ScalarCallSites.ScaleSite == null)
                    {
                        ScalarCallSites.ScaleSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, double, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Multiply, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
                    }

                    object scaled = ScalarCallSites.ScaleSite.Target(ScalarCallSites.ScaleSite, factor, bound);
                    if (ScalarCallSites.StaticInvokeSite == null)
                    {
                        ScalarCallSites.StaticInvokeSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.itd(-100415792), null, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
                    }

                    object magnitude = ScalarCallSites.StaticInvokeSite.Target(ScalarCallSites.StaticInvokeSite, typeof(System.Math), scaled);
                    if (ScalarCallSites.SubtractSite == null)
                    {
                        ScalarCallSites.SubtractSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, T, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Subtract, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
                    }

                    object difference = ScalarCallSites.SubtractSite.Target(ScalarCallSites.SubtractSite, magnitude, values.getAt(index));
                    if (ScalarCallSites.MultiplySite == null)
                    {
                        ScalarCallSites.MultiplySite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Multiply, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
                    }

                    object candidate = ScalarCallSites.MultiplySite.Target(ScalarCallSites.MultiplySite, difference, inverse);
                    if (ScalarCallSites.MathInvokeSite == null)
                    {
                        ScalarCallSites.MathInvokeSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, double, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.itd(-100423542), null, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
                    }

                    if (ScalarCallSites.ConvertToDoubleAltSite == null)
                    {
                        ScalarCallSites.ConvertToDoubleAltSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(Solver<T>)));
                    }

                    limit = ScalarCallSites.ConvertToDoubleAltSite.Target(ScalarCallSites.ConvertToDoubleAltSite, ScalarCallSites.MathInvokeSite.Target(ScalarCallSites.MathInvokeSite, typeof(System.Math), limit, candidate));
                    // continue skips the negative-factor formula below for this face.
                    continue;
                }

                object current = values.getAt(index);
                if (ScalarCallSites.NegateSite == null)
                {
                    ScalarCallSites.NegateSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Negate, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
                }

                if (ScalarCallSites.ToDoubleFallbackSite == null)
                {
                    ScalarCallSites.ToDoubleFallbackSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.Convert(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, typeof(double), typeof(Solver<T>)));
                }

                if (ScalarCallSites.ScaleVectorSite == null)
                {
                    ScalarCallSites.ScaleVectorSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, System.Linq.Expressions.ExpressionType.Multiply, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
                }

                if (ScalarCallSites.MathCallSite == null)
                {
                    ScalarCallSites.MathCallSite = System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, System.Type, double, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, BinderNames.itd(-100423542), null, typeof(Solver<T>), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.IsStaticType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) }));
                }

                // Computes -(current · inverse): with values 2 and product -4, inverse is -0.25
                // and the offer is 0.5 before it is combined with limit.
                limit = ScalarCallSites.ToDoubleFallbackSite.Target(ScalarCallSites.ToDoubleFallbackSite, ScalarCallSites.MathCallSite.Target(ScalarCallSites.MathCallSite, typeof(System.Math), limit, ScalarCallSites.NegateSite.Target(ScalarCallSites.NegateSite, ScalarCallSites.ScaleVectorSite.Target(ScalarCallSites.ScaleVectorSite, current, inverse))));
            }
        }

        // MaxValue means no face had a negative product entry. Both that case and a negative limit
        // return 0, which Solve then passes to LineSearch as the upper bound.
        if (limit == double.MaxValue || limit < 0)
        {
            limit = 0;
        }

        return limit;
    }

    /// <summary>
    /// Searches the step along direction between 0 and upper with an ObjectiveEvaluator that
    /// captures the solver's shared arrays, scale, direction and position. A sampled search with
    /// the count 6 comes first, then a bracketed search down to precision. lower, upper and middle
    /// pass by ref between the two calls, so the second starts from the bracket the first leaves,
    /// and upper returns to the caller through ref.
    /// </summary>
    private double LineSearch(MeshSearch functors, vector_fixed<T> direction, vector_fixed<T> position, ref double upper)
    {
        MeshSearch.ObjectiveEvaluator<T> functor;
        // Precision is 5% of the incoming upper bound, floored at 1e-12 so that a zero bound still
        // gives a positive precision; upper 0.5 gives 0.025.
        double precision = System.Math.Max(0.05 * upper, 1E-12);
        double minimum;
        double lower = 0;
        double middle = upper;
        minimum = 0;
        functor = new MeshSearch.ObjectiveEvaluator<T>(matrix, weights, offset, residual, scale, direction, position);
        DynamicOptimizer.DispatchSampleSearchNamed(ref lower, ref upper, ref middle, functor, 6u, ref minimum);
        DynamicOptimizer.DispatchBracketedSearch(ref lower, ref upper, ref middle, functor, 0, precision, ref minimum);
        return minimum;
    }

    /// <summary>
    /// Further cached dynamic call sites, for storing into vector_fixed&lt;T&gt; and
    /// dense1D&lt;T&gt; values and for reading doubles. The TItem parameter gives a separate set of
    /// fields for each TItem.
    /// </summary>
    private static class VectorCallSites<TItem> where TItem : new()
    {
        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, vector_fixed<T>, object>> VectorIndexSetSite;
        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, System.Type, object, vector_fixed<T>>> StaticVectorSetSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double>> ToDoubleSite;
        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T>, object>> DenseSetSite;
        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T>, object>> DenseStoreSite;
        public static System.Runtime.CompilerServices.CallSite<System.Func<System.Runtime.CompilerServices.CallSite, object, double>> ReadDoubleSite;
        public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, dense1D<T>, object>> DenseAssignSite;
    }
}

internal sealed class GivensRotation2
{
    public GivensRotation2()
    {
    }

    /// <summary>
    /// Divides numeratorReal + numeratorImaginary·i by denominatorReal + denominatorImaginary·i and
    /// writes the quotient's two parts. It divides through by the larger denominator part, so the
    /// ratio stays at most 1 in size and the squared magnitude of the denominator is never formed,
    /// which keeps intermediates from overflowing where the direct formula would.
    /// </summary>
    public void ComputeRotation(double numeratorReal, double numeratorImaginary, double denominatorReal, double denominatorImaginary, ref double quotientReal, ref double quotientImaginary)
    {
        double ratio;
        double denominator;
        ratio = 0;
        denominator = 0;
        // The strict < sends equal magnitudes, including a zero denominator, to the second branch;
        // when both parts are zero, ratio is 0/0 and both outputs are NaN.
        if (System.Math.Abs(denominatorImaginary) < System.Math.Abs(denominatorReal))
        {
            ratio = denominatorImaginary / denominatorReal;
            denominator = denominatorReal + denominatorImaginary * ratio;
            quotientReal = (numeratorReal + numeratorImaginary * ratio) / denominator;
            quotientImaginary = (numeratorImaginary - numeratorReal * ratio) / denominator;

            return;
        }

        // Example: (1 + 2i)/(3 + 4i) lands here with ratio 0.75 and denominator 4 + 3·0.75 = 6.25,
        // giving real (2 + 0.75)/6.25 = 0.44 and imaginary (-1 + 1.5)/6.25 = 0.08.
        ratio = denominatorReal / denominatorImaginary;
        denominator = denominatorImaginary + denominatorReal * ratio;
        quotientReal = (numeratorImaginary + numeratorReal * ratio) / denominator;
        quotientImaginary = (-numeratorReal + numeratorImaginary * ratio) / denominator;
    }
}

internal sealed class BandedDriver
{
    private ColumnUpdater updater;
    private HessenbergKernel hessenberg;
    private ReflectorApplier reflector;
    private ParameterSet parameters;
    private BandedMatrixKernel bandKernel;
    private ConnectivityMap connectivity;
    private DotProductKernel dotKernel;
    public BandedDriver(ColumnUpdater updater, HessenbergKernel hessenberg, ReflectorApplier reflector, ParameterSet parameters, BandedMatrixKernel bandKernel, ConnectivityMap connectivity, DotProductKernel dotKernel)
    {
        this.updater = updater;
        this.hessenberg = hessenberg;
        this.reflector = reflector;
        this.parameters = parameters;
        this.bandKernel = bandKernel;
        this.connectivity = connectivity;
        this.dotKernel = dotKernel;
    }

    /// <summary>
    /// Builds the kernels with shared collaborators. One ConnectivityMap serves HessenbergKernel,
    /// BandedMatrixKernel, the ParameterProvider and the connectivity field, and one ErrorReporter
    /// serves both kernels. One Context serves ColumnMapper, DoubleBufferB, IndexMapper and
    /// RuleBuilder. The ParameterSet given to ReflectorApplier is the same object ScaleVector is
    /// later called on.
    /// </summary>
    public BandedDriver()
    {
        ColumnUpdater columnUpdater;
        ConnectivityMap connectivityMap;
        ErrorReporter reporter;
        ParameterSet parameterSet;
        BandedMatrixKernel bandedKernel;
        ConnectivityMap map;
        DotProductKernel dotProduct;
        HessenbergKernel hessenbergKernel;
        Context context;
        ColumnMapper columnMapper;
        DoubleBufferB buffer;
        IndexMapper indexMapper;
        RuleBuilder ruleBuilder;
        ReflectorApplier reflectorApplier;
        columnUpdater = new ColumnUpdater();
        connectivityMap = new ConnectivityMap();
        reporter = new ErrorReporter();
        context = new Context();
        ConfigReader configReader = new ConfigReader();
        Clock clock = new Clock();
        parameterSet = new ParameterSet();
        dotProduct = new DotProductKernel();
        hessenbergKernel = new HessenbergKernel(connectivityMap, reporter);
        columnMapper = new ColumnMapper(context);
        buffer = new DoubleBufferB(context);
        indexMapper = new IndexMapper(context);
        ruleBuilder = new RuleBuilder(context, columnMapper, buffer, indexMapper);
        reflectorApplier = new ReflectorApplier(new ParameterProvider(connectivityMap, ruleBuilder), configReader, clock, parameterSet);
        map = connectivityMap;
        bandedKernel = new BandedMatrixKernel(connectivityMap, reporter);
        updater = columnUpdater;
        hessenberg = hessenbergKernel;
        reflector = reflectorApplier;
        parameters = parameterSet;
        bandKernel = bandedKernel;
        connectivity = map;
        dotKernel = dotProduct;
    }

    /// <summary>
    /// Processes blockSize columns of an order × order matrix held column-major in matrix, starting
    /// at matrixOffset with leading dimension leadingDim. For each column, paired dms calls bring
    /// it up to date with the columns already done. GenerateReflector then produces a reflector and
    /// its scalar in tau, and the element the reflector leaves moves into offDiagonal. The matching
    /// work column is built from SymmetricBandMultiply and dms products, then scaled by tau, and
    /// finally alpha times the reflector vector is added to it.
    /// </summary>
    public void ApplyUpdate(string part, int order, int blockSize, ref double[] matrix, int matrixOffset, int leadingDim, ref double[] offDiagonal, int offDiagonalOffset, ref double[] tau, int tauOffset, ref double[] work, int workOffset, int workLeadingDim)
    {
        int k;
        int matrixBase;
        int workBase;
        int workColumn;
        int offDiagonalBase;
        int tauBase;
        double alpha;
        k = 0;
        // These bases turn 1-based (row, column) pairs into array offsets: element (i, j) sits at
        // i + j·leadingDim + matrixBase = matrixOffset + (i - 1) + (j - 1)·leadingDim, so (2, 3)
        // with leadingDim 5 and offset 0 is at 11. offDiagonalBase and tauBase do the same for
        // 1-based vectors, and workBase does it for work.
        matrixBase = -1 - leadingDim + matrixOffset;
        workColumn = 0;
        offDiagonalBase = -1 + offDiagonalOffset;
        tauBase = -1 + tauOffset;
        workBase = -1 - workLeadingDim + workOffset;
        // Only the first character of part is compared below. part must be non-null and non-empty,
        // and this runs before the order check, so an empty part throws even when order is 0.
        part = part.Substring(0, 1);
        // An order of 0 or below leaves every array untouched.
        if (order <= 0)
        {
            return;
        }

        // If Matches accepts part against this BinderNames.itd string, the last blockSize columns
        // are handled from right to left; otherwise the first blockSize columns are handled from
        // left to right.
        if (connectivity.Matches(part, BinderNames.itd(-100406473)))
        {
            k = order;
            while (k >= order - blockSize + 1)
            {
                // Maps column k to a work column from 1 to blockSize. With order 10 and blockSize
                // 3, k = 10, 9, 8 use work columns 3, 2, 1, so the work columns to the right of
                // workColumn hold the columns already done.
                workColumn = k - order + blockSize;
                // For k = order no column to its right is done yet, so the two updates over order
                // - k columns are skipped.
                if (k < order)
                {
                    hessenberg.dms(BinderNames.itd(-100406294), k, order - k, -1, matrix, 1 + (k + 1) * leadingDim + matrixBase, leadingDim, work, k + (workColumn + 1) * workLeadingDim + workBase, workLeadingDim, 1, ref matrix, 1 + k * leadingDim + matrixBase, 1);
                    hessenberg.dms(BinderNames.itd(-100406294), k, order - k, -1, work, 1 + (workColumn + 1) * workLeadingDim + workBase, workLeadingDim, matrix, k + (k + 1) * leadingDim + matrixBase, leadingDim, 1, ref matrix, 1 + k * leadingDim + matrixBase, 1);
                }

                // The reflector covers rows 1 to k-1 above the diagonal, so column 1 gets none.
                if (k > 1)
                {
                    reflector.GenerateReflector(k - 1, ref matrix[k - 1 + k * leadingDim + matrixBase], ref matrix, 1 + k * leadingDim + matrixBase, 1, ref tau[k - 1 + tauBase]);
                    // The entry left at (k-1, k) goes to offDiagonal, and then that entry is set
                    // to 1 so that rows 1 to k-1 of column k serve as the full reflector vector in
                    // the calls that follow.
                    offDiagonal[k - 1 + offDiagonalBase] = matrix[k - 1 + k * leadingDim + matrixBase];
                    matrix[k - 1 + k * leadingDim + matrixBase] = 1;
                    bandKernel.SymmetricBandMultiply(BinderNames.itd(-100406666), k - 1, 1, matrix, matrixOffset, leadingDim, matrix, 1 + k * leadingDim + matrixBase, 1, 0, ref work, 1 + workColumn * workLeadingDim + workBase, 1);
                    if (k < order)
                    {
                        hessenberg.dms(BinderNames.itd(-100406701), k - 1, order - k, 1, work, 1 + (workColumn + 1) * workLeadingDim + workBase, workLeadingDim, matrix, 1 + k * leadingDim + matrixBase, 1, 0, ref work, k + 1 + workColumn * workLeadingDim + workBase, 1);
                        hessenberg.dms(BinderNames.itd(-100406294), k - 1, order - k, -1, matrix, 1 + (k + 1) * leadingDim + matrixBase, leadingDim, work, k + 1 + workColumn * workLeadingDim + workBase, 1, 1, ref work, 1 + workColumn * workLeadingDim + workBase, 1);
                        hessenberg.dms(BinderNames.itd(-100406701), k - 1, order - k, 1, matrix, 1 + (k + 1) * leadingDim + matrixBase, leadingDim, matrix, 1 + k * leadingDim + matrixBase, 1, 0, ref work, k + 1 + workColumn * workLeadingDim + workBase, 1);
                        hessenberg.dms(BinderNames.itd(-100406294), k - 1, order - k, -1, work, 1 + (workColumn + 1) * workLeadingDim + workBase, workLeadingDim, work, k + 1 + workColumn * workLeadingDim + workBase, 1, 1, ref work, 1 + workColumn * workLeadingDim + workBase, 1);
                    }

                    parameters.ScaleVector(k - 1, tau[k - 1 + tauBase], ref work, 1 + workColumn * workLeadingDim + workBase, 1);
                    // alpha = -0.5·tau·(w·v), where w is the scaled work column and v is the
                    // reflector column; adding alpha·v to w completes the work column.
                    alpha = -0.5 * tau[k - 1 + tauBase] * dotKernel.StridedDot(k - 1, work, 1 + workColumn * workLeadingDim + workBase, 1, matrix, 1 + k * leadingDim + matrixBase, 1);
                    updater.AddScaledVector(k - 1, alpha, matrix, 1 + k * leadingDim + matrixBase, 1, ref work, 1 + workColumn * workLeadingDim + workBase, 1);
                }

                k += -1;
            }

            return;
        }

        // Left-to-right branch: columns 1 to blockSize, with work column k holding rows k+1 to
        // order for column k.
        k = 1;
        while (k <= blockSize)
        {
            // For k = 1 these updates span k - 1 = 0 earlier columns.
            hessenberg.dms(BinderNames.itd(-100406294), order - k + 1, k - 1, -1, matrix, k + leadingDim + matrixBase, leadingDim, work, k + workLeadingDim + workBase, workLeadingDim, 1, ref matrix, k + k * leadingDim + matrixBase, 1);
            hessenberg.dms(BinderNames.itd(-100406294), order - k + 1, k - 1, -1, work, k + workLeadingDim + workBase, workLeadingDim, matrix, k + leadingDim + matrixBase, leadingDim, 1, ref matrix, k + k * leadingDim + matrixBase, 1);
            // The last column (k = order) has no rows below the diagonal, so no reflector is made
            // for it.
            if (k < order)
            {
                // Min(k + 2, order) keeps the start of the trailing entries inside the matrix when
                // k + 1 = order, where the reflector has length 1.
                reflector.GenerateReflector(order - k, ref matrix[k + 1 + k * leadingDim + matrixBase], ref matrix, System.Math.Min(k + 2, order) + k * leadingDim + matrixBase, 1, ref tau[k + tauBase]);
                // As in the other branch, the entry at (k+1, k) is saved to offDiagonal[k] and
                // replaced by 1 before the vector is used.
                offDiagonal[k + offDiagonalBase] = matrix[k + 1 + k * leadingDim + matrixBase];
                matrix[k + 1 + k * leadingDim + matrixBase] = 1;
                bandKernel.SymmetricBandMultiply(BinderNames.itd(-100406750), order - k, 1, matrix, k + 1 + (k + 1) * leadingDim + matrixBase, leadingDim, matrix, k + 1 + k * leadingDim + matrixBase, 1, 0, ref work, k + 1 + k * workLeadingDim + workBase, 1);
                hessenberg.dms(BinderNames.itd(-100406701), order - k, k - 1, 1, work, k + 1 + workLeadingDim + workBase, workLeadingDim, matrix, k + 1 + k * leadingDim + matrixBase, 1, 0, ref work, 1 + k * workLeadingDim + workBase, 1);
                hessenberg.dms(BinderNames.itd(-100406294), order - k, k - 1, -1, matrix, k + 1 + leadingDim + matrixBase, leadingDim, work, 1 + k * workLeadingDim + workBase, 1, 1, ref work, k + 1 + k * workLeadingDim + workBase, 1);
                hessenberg.dms(BinderNames.itd(-100406701), order - k, k - 1, 1, matrix, k + 1 + leadingDim + matrixBase, leadingDim, matrix, k + 1 + k * leadingDim + matrixBase, 1, 0, ref work, 1 + k * workLeadingDim + workBase, 1);
                hessenberg.dms(BinderNames.itd(-100406294), order - k, k - 1, -1, work, k + 1 + workLeadingDim + workBase, workLeadingDim, work, 1 + k * workLeadingDim + workBase, 1, 1, ref work, k + 1 + k * workLeadingDim + workBase, 1);
                parameters.ScaleVector(order - k, tau[k + tauBase], ref work, k + 1 + k * workLeadingDim + workBase, 1);
                // Same alpha rule as in the right-to-left branch, taken over the order - k rows
                // below the diagonal.
                alpha = -0.5 * tau[k + tauBase] * dotKernel.StridedDot(order - k, work, k + 1 + k * workLeadingDim + workBase, 1, matrix, k + 1 + k * leadingDim + matrixBase, 1);
                updater.AddScaledVector(order - k, alpha, matrix, k + 1 + k * leadingDim + matrixBase, 1, ref work, k + 1 + k * workLeadingDim + workBase, 1);
            }

            k++;
        }
    }
}
