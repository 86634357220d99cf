using System;

/// <summary>
/// Searches the extremum of a function of one real variable within an interval.  The function is supplied either as an
/// object exposing functionMethod, evaluated through late binding, or as a functor exposing functorMethod.
/// The search direction is chosen by the strings "MIN" and "MAX".
/// </summary>
internal sealed class DynamicOptimizer
{
    /// <summary>
    /// Samples the interval in "MIN" mode, choosing the overload from the runtime type of the function object.
    /// </summary>
    /// <param name="input_lo">The lower limit of the interval; narrowed around the best sample on return.</param>
    /// <param name="input">Receives the best sampled input.</param>
    /// <param name="input_hi">The upper limit of the interval; narrowed around the best sample on return.</param>
    /// <param name="functionObject">The object used to compute the function.</param>
    /// <param name="sampleCount">The number of steps across the interval.</param>
    /// <param name="localExtremum">Receives the best sampled value.</param>
    public static void DispatchSampleSearch(ref double input_lo, ref double input, ref double input_hi, object functionObject, uint sampleCount, ref double localExtremum)
    {
        // The cast to dynamic picks the overload at run time: a MeshSearch.ObjectiveEvaluator<T>
        // goes to the generic RunSampleSearch<T>, and any other object goes to the late-bound one.
        // An object without functionMethod fails only when it is first evaluated.
        RunSampleSearch(ref input_lo, ref input, ref input_hi, (dynamic)functionObject, "MIN", sampleCount, ref localExtremum);
    }

    /// <summary>
    /// Samples the interval in "MAX" mode, choosing the overload from the runtime type of the function object.
    /// </summary>
    /// <param name="input_lo">The lower limit of the interval; narrowed around the best sample on return.</param>
    /// <param name="input">Receives the best sampled input.</param>
    /// <param name="input_hi">The upper limit of the interval; narrowed around the best sample on return.</param>
    /// <param name="functionObject">The object used to compute the function.</param>
    /// <param name="sampleCount">The number of steps across the interval.</param>
    /// <param name="localExtremum">Receives the best sampled value.</param>
    public static void DispatchSampleSearchNamed(ref double input_lo, ref double input, ref double input_hi, object functionObject, uint sampleCount, ref double localExtremum)
    {
        string currentFunction = "MAX";
        RunSampleSearch(ref input_lo, ref input, ref input_hi, (dynamic)functionObject, currentFunction, sampleCount, ref localExtremum);
    }

    /// <summary>
    /// Evaluates the function at evenly spaced inputs from input_lo to input_hi and keeps the best one.
    /// In "MIN" mode a greater value is better, in "MAX" mode a smaller one.
    /// </summary>
    /// <param name="input_lo">The lower limit of the interval; narrowed to one step below the best input on return.</param>
    /// <param name="input">Receives the best sampled input.</param>
    /// <param name="input_hi">The upper limit of the interval; narrowed to one step above the best input on return.</param>
    /// <param name="functionObject">An object with a functionMethod that computes the value of the function at the given input value.</param>
    /// <param name="currentFunction">"MIN" or "MAX".</param>
    /// <param name="sampleCount">The number of steps across the interval.</param>
    /// <param name="localExtremum">Receives the best sampled value.</param>
    public static void SampleSearch(ref double input_lo, ref double input, ref double input_hi, dynamic functionObject, string currentFunction, uint sampleCount, ref double localExtremum)
    {
        // The start is kept because input_lo is reassigned at the end. The final Math.Max still
        // reads the original lower limit, since input_lo is unchanged until then.
        double start = input_lo;
        // With sampleCount zero the loop does not run and only input_lo is evaluated. The step is
        // then infinite, or NaN when the limits are equal, so the narrowed limits depend on how
        // Math.Max and Math.Min treat those values.
        double step = (input_hi - input_lo) / sampleCount;
        // sampleCount steps give sampleCount + 1 evaluations, both limits included. For example, 0
        // to 1 with 4 steps samples 0, 0.25, 0.5, 0.75 and 1.
        double bestInput = input = start;

        localExtremum = functionObject.functionMethod(input);
        double bestValue = localExtremum;

        // The input is advanced by repeated addition, so the last sample can differ slightly from
        // input_hi by rounding.
        for (uint sample = 1u; sample <= sampleCount; sample++)
        {
            input = input + step;
            localExtremum = functionObject.functionMethod(input);

            // The comparison is strict, so on ties the earliest sample is kept.
            if ((currentFunction == "MIN" && localExtremum > bestValue) || (currentFunction == "MAX" && localExtremum < bestValue))
            {
                bestValue = localExtremum;
                bestInput = input;
            }
        }

        localExtremum = bestValue;
        input = bestInput;
        // The limits are clamped so they never widen past the original interval. With best 0.5 and
        // step 0.25 the result is [0.25, 0.75]. With best 0 the lower limit stays 0.
        input_lo = Math.Max(input_lo, input - step);
        input_hi = Math.Min(input_hi, input + step);
    }

    /// <summary>
    /// Evaluates a functor at evenly spaced inputs from input_lo to input_hi and keeps the best one.
    /// In "MIN" mode a greater value is better, in "MAX" mode a smaller one.
    /// </summary>
    /// <param name="input_lo">The lower limit of the interval; narrowed to one step below the best input on return.</param>
    /// <param name="input">Receives the best sampled input.</param>
    /// <param name="input_hi">The upper limit of the interval; narrowed to one step above the best input on return.</param>
    /// <param name="functionObject">The functor that computes the function.</param>
    /// <param name="currentFunction">"MIN" or "MAX".</param>
    /// <param name="sampleCount">The number of steps across the interval.</param>
    /// <param name="localExtremum">Receives the best sampled value.</param>
    public static void SampleSearch<T>(ref double input_lo, ref double input, ref double input_hi, MeshSearch.ObjectiveEvaluator<T> functionObject, string currentFunction, uint sampleCount, ref double localExtremum) where T : new()
    {
        double start = input_lo;
        // This has the same step rule as the late-bound overload. A zero sampleCount gives an
        // infinite or NaN step and no loop iterations.
        double step = (input_hi - input_lo) / sampleCount;
        // The first evaluation is at input_lo, so sampleCount + 1 values are computed in all.
        double bestInput = input = start;

        localExtremum = functionObject.functorMethod(input);
        double bestValue = localExtremum;

        for (uint sample = 1u; sample <= sampleCount; sample++)
        {
            input = input + step;
            localExtremum = functionObject.functorMethod(input);

            // The comparison is strict, so on ties the earliest sample wins.
            if ((currentFunction == "MIN" && localExtremum > bestValue) || (currentFunction == "MAX" && localExtremum < bestValue))
            {
                bestValue = localExtremum;
                bestInput = input;
            }
        }

        localExtremum = bestValue;
        input = bestInput;
        // Clamping keeps the narrowed bracket inside the caller's original limits.
        input_lo = Math.Max(input_lo, input - step);
        input_hi = Math.Min(input_hi, input + step);
    }

    /// <summary>
    /// Runs the bracketed search in "MIN" mode on a quality evaluator.
    /// </summary>
    /// <param name="input_lo">The lower limit of the interval.</param>
    /// <param name="input">Receives the input of the extremum found.</param>
    /// <param name="input_hi">The upper limit of the interval.</param>
    /// <param name="functionObject">The evaluator used to compute the function.</param>
    /// <param name="epsilon">Tolerance on the function values.</param>
    /// <param name="t2">Tolerance on the interval widths.</param>
    /// <param name="localExtremum">Receives the value of the extremum found.</param>
    public static void BracketedExtremumSearch<T, V>(ref double input_lo, ref double input, ref double input_hi, QualityModule.GeometricQualityEvaluator<T, V> functionObject, double epsilon, double t2, ref double localExtremum) where T : new() where V : new()
    {
        // Here the evaluator is passed statically, so the call binds to the late-bound
        // BracketedSearch. The evaluator must expose functionMethod at run time.
        BracketedSearch(ref input_lo, ref input, ref input_hi, functionObject, "MIN", epsilon, t2, ref localExtremum);
    }

    /// <summary>
    /// Narrows the interval by halving around the current estimate until the values or the interval widths are within tolerance.
    /// In "MIN" mode a greater value is better, in "MAX" mode a smaller one.
    /// </summary>
    /// <param name="input_lo">The lower limit of the interval.</param>
    /// <param name="input">Receives the input of the extremum found.</param>
    /// <param name="input_hi">The upper limit of the interval.</param>
    /// <param name="functionObject">An object with a functionMethod that computes the value of the function at the given input value.</param>
    /// <param name="currentFunction">"MIN" or "MAX".</param>
    /// <param name="epsilon">Tolerance on the function values.</param>
    /// <param name="t2">Tolerance on the interval widths.</param>
    /// <param name="localExtremum">Receives the value of the extremum found.</param>
    private static void BracketedSearch(ref double input_lo, ref double input, ref double input_hi, dynamic functionObject, string currentFunction, double epsilon, double t2, ref double localExtremum)
    {
        // Both limits are evaluated before the degenerate-interval check. A reversed or empty
        // interval therefore still returns input = input_lo and localExtremum = f(input_lo).
        input = input_lo;
        double input_lower, input_higher;
        double optimValue_lo = localExtremum = functionObject.functionMethod(input_lo);

        double optimValue_hi = functionObject.functionMethod(input_hi);

        if (input_lo >= input_hi)
            return;

        // The midpoint becomes the current estimate. Each iteration then either halves toward one
        // side or shrinks the bracket to the two quarter points.
        input = 0.5 * (input_lo + input_hi);
        localExtremum = functionObject.functionMethod(input);

        double optimValue_lower, optimValue_higher;
        do
        {
            // The quarter points are recomputed from the current bracket on every pass. Only the
            // branch where the midpoint beats both ends evaluates both of them.
            input_lower = 0.5 * (input_lo + input);
            input_higher = 0.5 * (input + input_hi);

            // When the midpoint beats both ends, the better side is sought among the quarter
            // points. Otherwise the bracket simply moves toward the better end.
            if ((currentFunction == "MIN" && localExtremum > optimValue_lo && localExtremum > optimValue_hi) || (currentFunction == "MAX" && localExtremum < optimValue_lo && localExtremum < optimValue_hi))
            {
                optimValue_lower = functionObject.functionMethod(input_lower);
                optimValue_higher = functionObject.functionMethod(input_higher);

                // The lower quarter point is tested first, so if both quarter points beat the
                // midpoint, the lower half is chosen.
                if ((currentFunction == "MIN" && optimValue_lower > localExtremum) || (currentFunction == "MAX" && optimValue_lower < localExtremum))
                {
                    input_hi = input;
                    input = input_lower;
                    optimValue_hi = localExtremum;
                    localExtremum = optimValue_lower;
                }
                else if ((currentFunction == "MIN" && optimValue_higher > localExtremum) || (currentFunction == "MAX" && optimValue_higher < localExtremum))
                {
                    input_lo = input;
                    input = input_higher;
                    optimValue_lo = localExtremum;
                    localExtremum = optimValue_higher;
                }
                else
                {
                    // Neither quarter point beats the midpoint, so the bracket closes in
                    // symmetrically around it. The estimate stays put and the quarter values
                    // become the new end values.
                    input_lo = input_lower;
                    input_hi = input_higher;
                    optimValue_lo = optimValue_lower;
                    optimValue_hi = optimValue_higher;
                }
            }
            else if ((currentFunction == "MIN" && optimValue_hi > optimValue_lo) || (currentFunction == "MAX" && optimValue_hi < optimValue_lo))
            {
                input_lo = input;
                input = input_higher;
                optimValue_lo = localExtremum;
                // Only the newly chosen point is evaluated here. The old midpoint value becomes
                // the new lower end value.
                localExtremum = optimValue_higher = functionObject.functionMethod(input_higher);
            }
            else
            {
                input_hi = input;
                input = input_lower;
                optimValue_hi = localExtremum;
                localExtremum = optimValue_lower = functionObject.functionMethod(input_lower);
            }
        }
        while (!(Math.Max(Math.Abs(localExtremum - optimValue_lo), Math.Abs(localExtremum - optimValue_hi)) <= epsilon) && (!(input - input_lo <= t2) || !(input_hi - input <= t2)));

        // After the loop an end point may still hold a better value than the estimate. If so, that
        // end is returned instead, and the opposite limit is pulled in to the old estimate when
        // the estimate was better than it.
        if ((currentFunction == "MIN" && optimValue_lo > localExtremum && optimValue_lo > optimValue_hi) || (currentFunction == "MAX" && optimValue_lo < localExtremum && optimValue_lo < optimValue_hi))
        {
            if ((currentFunction == "MIN" && localExtremum > optimValue_hi) || (currentFunction == "MAX" && localExtremum < optimValue_hi))
                input_hi = input;

            input = input_lo;
            localExtremum = optimValue_lo;
        }

        // This runs after the check on the lower end, so localExtremum may already hold
        // optimValue_lo here.
        if ((currentFunction == "MIN" && optimValue_hi > localExtremum && optimValue_hi > optimValue_lo) || (currentFunction == "MAX" && optimValue_hi < localExtremum && optimValue_hi < optimValue_lo))
        {
            if ((currentFunction == "MIN" && localExtremum > optimValue_lo) || (currentFunction == "MAX" && localExtremum < optimValue_lo))
                input_lo = input;

            input = input_hi;
            localExtremum = optimValue_hi;
        }
    }

    /// <summary>
    /// Narrows the interval by halving around the current estimate of a functor until the values or the interval widths are within tolerance.
    /// In "MIN" mode a greater value is better, in "MAX" mode a smaller one.
    /// </summary>
    /// <param name="input_lo">The lower limit of the interval.</param>
    /// <param name="input">Receives the input of the extremum found.</param>
    /// <param name="input_hi">The upper limit of the interval.</param>
    /// <param name="functionObject">The functor that computes the function.</param>
    /// <param name="currentFunction">"MIN" or "MAX".</param>
    /// <param name="epsilon">Tolerance on the function values.</param>
    /// <param name="t2">Tolerance on the interval widths.</param>
    /// <param name="localExtremum">Receives the value of the extremum found.</param>
    private static void BracketedFunctorSearch<T>(ref double input_lo, ref double input, ref double input_hi, MeshSearch.ObjectiveEvaluator<T> functionObject, string currentFunction, double epsilon, double t2, ref double localExtremum) where T : new()
    {
        // As in the late-bound version, both limits are evaluated before the degenerate check. An
        // empty or reversed interval returns f(input_lo) at input_lo.
        input = input_lo;
        double input_lower, input_higher;
        double optimValue_lo = localExtremum = functionObject.functorMethod(input_lo);

        double optimValue_hi = functionObject.functorMethod(input_hi);

        if (input_lo >= input_hi)
            return;

        input = 0.5 * (input_lo + input_hi);
        localExtremum = functionObject.functorMethod(input);

        double optimValue_lower, optimValue_higher;
        do
        {
            input_lower = 0.5 * (input_lo + input);
            input_higher = 0.5 * (input + input_hi);

            // The logic matches BracketedSearch but evaluates through functorMethod, so the two
            // methods must be changed together.
            if ((currentFunction == "MIN" && localExtremum > optimValue_lo && localExtremum > optimValue_hi) || (currentFunction == "MAX" && localExtremum < optimValue_lo && localExtremum < optimValue_hi))
            {
                optimValue_lower = functionObject.functorMethod(input_lower);
                optimValue_higher = functionObject.functorMethod(input_higher);

                // The lower half is preferred when both quarter points improve on the midpoint.
                if ((currentFunction == "MIN" && optimValue_lower > localExtremum) || (currentFunction == "MAX" && optimValue_lower < localExtremum))
                {
                    input_hi = input;
                    input = input_lower;
                    optimValue_hi = localExtremum;
                    localExtremum = optimValue_lower;
                }
                else if ((currentFunction == "MIN" && optimValue_higher > localExtremum) || (currentFunction == "MAX" && optimValue_higher < localExtremum))
                {
                    input_lo = input;
                    input = input_higher;
                    optimValue_lo = localExtremum;
                    localExtremum = optimValue_higher;
                }
                else
                {
                    // The bracket shrinks to the quarter points and the midpoint estimate is kept.
                    input_lo = input_lower;
                    input_hi = input_higher;
                    optimValue_lo = optimValue_lower;
                    optimValue_hi = optimValue_higher;
                }
            }
            else if ((currentFunction == "MIN" && optimValue_hi > optimValue_lo) || (currentFunction == "MAX" && optimValue_hi < optimValue_lo))
            {
                input_lo = input;
                input = input_higher;
                optimValue_lo = localExtremum;
                localExtremum = optimValue_higher = functionObject.functorMethod(input_higher);
            }
            else
            {
                input_hi = input;
                input = input_lower;
                optimValue_hi = localExtremum;
                localExtremum = optimValue_lower = functionObject.functorMethod(input_lower);
            }
        }
        while (!(Math.Max(Math.Abs(localExtremum - optimValue_lo), Math.Abs(localExtremum - optimValue_hi)) <= epsilon) && (!(input - input_lo <= t2) || !(input_hi - input <= t2)));

        // An end point that beats the estimate replaces it. The opposite limit is tightened only
        // when the estimate was better than that end.
        if ((currentFunction == "MIN" && optimValue_lo > localExtremum && optimValue_lo > optimValue_hi) || (currentFunction == "MAX" && optimValue_lo < localExtremum && optimValue_lo < optimValue_hi))
        {
            if ((currentFunction == "MIN" && localExtremum > optimValue_hi) || (currentFunction == "MAX" && localExtremum < optimValue_hi))
                input_hi = input;

            input = input_lo;
            localExtremum = optimValue_lo;
        }

        if ((currentFunction == "MIN" && optimValue_hi > localExtremum && optimValue_hi > optimValue_lo) || (currentFunction == "MAX" && optimValue_hi < localExtremum && optimValue_hi < optimValue_lo))
        {
            if ((currentFunction == "MIN" && localExtremum > optimValue_lo) || (currentFunction == "MAX" && localExtremum < optimValue_lo))
                input_lo = input;

            input = input_hi;
            localExtremum = optimValue_hi;
        }
    }

    /// <summary>
    /// Runs the bracketed search in "MAX" mode, choosing the overload from the runtime type of the function object.
    /// </summary>
    /// <param name="input_lo">The lower limit of the interval.</param>
    /// <param name="input">Receives the input of the extremum found.</param>
    /// <param name="input_hi">The upper limit of the interval.</param>
    /// <param name="functionObject">The object used to compute the function.</param>
    /// <param name="epsilon">Tolerance on the function values.</param>
    /// <param name="t2">Tolerance on the interval widths.</param>
    /// <param name="localExtremum">Receives the value of the extremum found.</param>
    public static void DispatchBracketedSearch(ref double input_lo, ref double input, ref double input_hi, object functionObject, double epsilon, double t2, ref double localExtremum)
    {
        // The dynamic cast selects RunBracketedSearch<T> for a MeshSearch.ObjectiveEvaluator<T> and
        // the object overload otherwise. Both overloads take the mode string.
        RunBracketedSearch(ref input_lo, ref input, ref input_hi, (dynamic)functionObject, "MAX", epsilon, t2, ref localExtremum);
    }

    private static void RunBracketedSearch(ref double input_lo, ref double input, ref double input_hi, object functionObject, string currentFunction, double epsilon, double t2, ref double localExtremum)
    {
        BracketedSearch(ref input_lo, ref input, ref input_hi, functionObject, currentFunction, epsilon, t2, ref localExtremum);
    }

    private static void RunBracketedSearch<T>(ref double input_lo, ref double input, ref double input_hi, MeshSearch.ObjectiveEvaluator<T> functionObject, string currentFunction, double epsilon, double t2, ref double localExtremum) where T : new()
    {
        BracketedFunctorSearch<T>(ref input_lo, ref input, ref input_hi, functionObject, currentFunction, epsilon, t2, ref localExtremum);
    }

    /// <summary>
    /// This overload takes no mode string, so it always searches in "MAX" mode through
    /// DispatchBracketedSearch.
    /// </summary>
    private static void RunBracketedSearch(ref double input_lo, ref double input, ref double input_hi, object functionObject, double epsilon, double t2, ref double localExtremum)
    {
        DispatchBracketedSearch(ref input_lo, ref input, ref input_hi, functionObject, epsilon, t2, ref localExtremum);
    }

    /// <summary>
    /// This overload takes no mode string, so it always searches in "MAX" mode through
    /// DispatchSampleSearchNamed.
    /// </summary>
    private static void RunSampleSearch(ref double input_lo, ref double input, ref double input_hi, object functionObject, uint sampleCount, ref double localExtremum)
    {
        DispatchSampleSearchNamed(ref input_lo, ref input, ref input_hi, functionObject, sampleCount, ref localExtremum);
    }

    private static void RunSampleSearch(ref double input_lo, ref double input, ref double input_hi, object functionObject, string currentFunction, uint sampleCount, ref double localExtremum)
    {
        // functionObject is typed object here, so the dynamic SampleSearch is chosen at compile
        // time, and functionMethod is bound when it is first called.
        SampleSearch(ref input_lo, ref input, ref input_hi, functionObject, currentFunction, sampleCount, ref localExtremum);
    }

    private static void RunSampleSearch<T>(ref double input_lo, ref double input, ref double input_hi, MeshSearch.ObjectiveEvaluator<T> functionObject, string currentFunction, uint sampleCount, ref double localExtremum) where T : new()
    {
        SampleSearch<T>(ref input_lo, ref input, ref input_hi, functionObject, currentFunction, sampleCount, ref localExtremum);
    }
}
