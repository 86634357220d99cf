/*
 * Runs one deflation-and-step pass over an array z that holds four values per index, with pingPong
 * choosing which slots of each group are current. Converged entries are first removed from the end
 * of the active range [first, last] and stored with sigma added. The range may then be reversed,
 * and a shift tau from LineSearcher is tried through InitialStep until it is accepted, falling
 * back to StepFinisher's unshifted step. sigma absorbs tau at the end with a carried error term.
 * failures, iterations and divisions are only ever incremented, so callers own their totals.
 */
using System;
using devDept.Meshing;

sealed class LineSearchSolver
{
	private InitialStep initialStep;
	private StepFinisher stepFinisher;
	private LineSearcher lineSearcher;
	private ParameterProvider parameters;

	/// <summary>
	/// Takes ready-made collaborators; the parameterless constructor builds a default set instead.
	/// </summary>
	public LineSearchSolver(InitialStep initialStep, StepFinisher stepFinisher, LineSearcher lineSearcher, ParameterProvider parameters)
	{
		this.initialStep = initialStep;
		this.stepFinisher = stepFinisher;
		this.lineSearcher = lineSearcher;
		this.parameters = parameters;
	}

	/// <summary>
	/// In the default graph, ColumnMapper, DoubleBufferB and IndexMapper share one Context, and
	/// this solver and its StepFinisher use the same ParameterProvider.
	/// </summary>
	public LineSearchSolver()
	{
		ParameterProvider parameters;

		InitialStep initialStep = new InitialStep();
		ConnectivityMap connectivity = new ConnectivityMap();
		Context context = new Context();
		LineSearcher lineSearcher = new LineSearcher();
		ColumnMapper columnMapper = new ColumnMapper(context);
		DoubleBufferB buffer = new DoubleBufferB(context);
		IndexMapper indexMapper = new IndexMapper(context);
		RuleBuilder rules = new RuleBuilder(context, columnMapper, buffer, indexMapper);
		parameters = new ParameterProvider(connectivity, rules);
		StepFinisher stepFinisher = new StepFinisher(parameters);

		this.initialStep = initialStep;
		this.stepFinisher = stepFinisher;
		this.lineSearcher = lineSearcher;
		this.parameters = parameters;
	}


	public void AdaptiveStep(int first, ref int last, ref double[] z, int offset, int pingPong, ref double dmin, ref double sigma, ref double sigmaError, ref double qmax, ref int failures, ref int iterations, ref int divisions, bool ieee, ref int shiftType, ref double dmin1, ref double dmin2, ref double dn, ref double dn1, ref double dn2, ref double tau)
	{
		int baseIndex, nn, index4;
		double value;
		int mirror = 0;
		index4 = 0;
		double ratio, swap, tolSquared, tolerance;
		int lastIn = 0;
		nn = 0;
		double epsilon = 0.0;
		double bias;
		double gain = 0.0;
		ratio = 0.0;
		bias = 0.0;
		value = 0.0;
		swap = 0.0;
		tolerance = 0.0;
		tolSquared = 0.0;

		// Subtracting 1 makes 1-based positions such as 4*i-3 land on z[offset + 4*i - 4].
		baseIndex = -1 + offset;
		// lastIn keeps the entry range end so later code can tell whether anything deflated.
		lastIn = last;
		epsilon = parameters.GetParameter(BinderNames.itd(-100405380));
		bias = parameters.GetParameter(BinderNames.itd(-100406345));
		// tolSquared is the relative threshold below which a coupling value counts as negligible
		// in the deflation tests.
		tolerance = epsilon * 100.0;
		tolSquared = Math.Pow(tolerance, 2.0);
		gain = 0.0;
		while (true)
		{
			if (last < first)
			{
				return;
			}
			bool pair = false;
			// A lone entry deflates alone and two remaining entries deflate as a pair. Otherwise
			// the last entry deflates alone when either of its couplings is small, the last two
			// deflate together when only the earlier couplings are small, and the loop breaks when
			// all are significant.
			if (last != first)
			{
				// nn addresses the last group, shifted by pingPong to read the current slots.
				nn = 4 * last + pingPong;
				if (last == first + 1)
				{
					pair = true;
				}
				else if (z[nn - 5 + baseIndex] > tolSquared * (sigma + z[nn - 3 + baseIndex]) && z[nn - 2 * pingPong - 4 + baseIndex] > tolSquared * z[nn - 7 + baseIndex])
				{
					if (z[nn - 9 + baseIndex] > tolSquared * sigma && z[nn - 2 * pingPong - 8 + baseIndex] > tolSquared * z[nn - 11 + baseIndex])
					{
						break;
					}
					pair = true;
				}
			}
			if (!pair)
			{
				// The converged value goes to its result slot with sigma added back.
				z[4 * last - 3 + baseIndex] = z[4 * last + pingPong - 3 + baseIndex] + sigma;
				last--;
				continue;
			}

			// Orders the pair so z[nn-7] holds the larger value.
			if (z[nn - 3 + baseIndex] > z[nn - 7 + baseIndex])
			{
				ratio = z[nn - 3 + baseIndex];
				z[nn - 3 + baseIndex] = z[nn - 7 + baseIndex];
				z[nn - 7 + baseIndex] = ratio;
			}
			// Both branches compute the same ratio algebraically; the form is chosen by whether
			// ratio is at most value.
			if (z[nn - 5 + baseIndex] > z[nn - 3 + baseIndex] * tolSquared)
			{
				value = 0.5 * (z[nn - 7 + baseIndex] - z[nn - 3 + baseIndex] + z[nn - 5 + baseIndex]);
				ratio = z[nn - 3 + baseIndex] * (z[nn - 5 + baseIndex] / value);
				if (ratio <= value)
				{
					ratio = z[nn - 3 + baseIndex] * (z[nn - 5 + baseIndex] / (value * (1.0 + Math.Sqrt(1.0 + ratio / value))));
				}
				else
				{
					ratio = z[nn - 3 + baseIndex] * (z[nn - 5 + baseIndex] / (value + Math.Sqrt(value) * Math.Sqrt(value + ratio)));
				}
				// The larger value grows by ratio plus the coupling, and the smaller is scaled by
				// old-larger over new-larger, so their product is preserved.
				value = z[nn - 7 + baseIndex] + (ratio + z[nn - 5 + baseIndex]);
				z[nn - 3 + baseIndex] = z[nn - 3 + baseIndex] * (z[nn - 7 + baseIndex] / value);
				z[nn - 7 + baseIndex] = value;
			}
			// Both values are stored with sigma added, and the range shrinks by two.
			z[4 * last - 7 + baseIndex] = z[nn - 7 + baseIndex] + sigma;
			z[4 * last - 3 + baseIndex] = z[nn - 3 + baseIndex] + sigma;
			last -= 2;
		}

		// After a deflation, or when dmin is not positive, the range is reversed if 1.5 times its
		// first value is below its last value.
		if (dmin <= 0.0 || last < lastIn)
		{
			if (1.5 * z[4 * first + pingPong - 3 + baseIndex] < z[4 * last + pingPong - 3 + baseIndex])
			{
				// mirror pairs group i with group first+last-i, crossing the last two slots with
				// the partner's shifted slots. Example: first=1, last=4 gives mirror=20, and
				// index4 takes the values 4 and 8, swapping groups 1↔4 and 2↔3.
				mirror = 4 * (first + last);
				index4 = 4 * first;
				while (index4 <= 2 * (first + last - 1))
				{
					swap = z[index4 - 3 + baseIndex];
					z[index4 - 3 + baseIndex] = z[mirror - index4 - 3 + baseIndex];
					z[mirror - index4 - 3 + baseIndex] = swap;
					swap = z[index4 - 2 + baseIndex];
					z[index4 - 2 + baseIndex] = z[mirror - index4 - 2 + baseIndex];
					z[mirror - index4 - 2 + baseIndex] = swap;
					swap = z[index4 - 1 + baseIndex];
					z[index4 - 1 + baseIndex] = z[mirror - index4 - 5 + baseIndex];
					z[mirror - index4 - 5 + baseIndex] = swap;
					swap = z[index4 + baseIndex];
					z[index4 + baseIndex] = z[mirror - index4 - 4 + baseIndex];
					z[mirror - index4 - 4 + baseIndex] = swap;
					index4 += 4;
				}
				if (last - first <= 4)
				{
					z[4 * last + pingPong - 1 + baseIndex] = z[4 * first + pingPong - 1 + baseIndex];
					z[4 * last - pingPong + baseIndex] = z[4 * first - pingPong + baseIndex];
				}
				// dmin2, the end minima and qmax are refreshed from the reversed data.
				dmin2 = Math.Min(dmin2, z[4 * last + pingPong - 1 + baseIndex]);
				z[4 * last + pingPong - 1 + baseIndex] = Math.Min(z[4 * last + pingPong - 1 + baseIndex], Math.Min(z[4 * first + pingPong - 1 + baseIndex], z[4 * first + pingPong + 3 + baseIndex]));
				z[4 * last - pingPong + baseIndex] = Math.Min(z[4 * last - pingPong + baseIndex], Math.Min(z[4 * first - pingPong + baseIndex], z[4 * first - pingPong + 4 + baseIndex]));
				qmax = Math.Max(qmax, Math.Max(z[4 * first + pingPong - 3 + baseIndex], z[4 * first + pingPong + 1 + baseIndex]));
				dmin = -0.0;
			}
		}
		bool finished = false;
		// A shift is tried only when dmin is negative or bias*qmax is below the smallest end
		// value.
		if (dmin < 0.0 || bias * qmax < Math.Min(z[4 * last + pingPong - 1 + baseIndex], Math.Min(z[4 * last + pingPong - 9 + baseIndex], dmin2 + z[4 * last - pingPong + baseIndex])))
		{
			lineSearcher.ChooseShift(first, last, z, offset, pingPong, lastIn, dmin, dmin1, dmin2, dn, dn1, dn2, ref tau, ref shiftType, ref gain);
			while (true)
			{
				initialStep.RunShiftedStep(first, last, ref z, offset, pingPong, tau, ref dmin, ref dmin1, ref dmin2, ref dn, ref dn1, ref dn2, ieee);
				// Each attempt counts last-first+2 divisions and one iteration, even when it is
				// rejected.
				divisions = divisions + (last - first + 2);
				iterations = iterations + 1;
				if (dmin >= 0.0 && dmin1 > 0.0)
				{
					finished = true;
					break;
				}
				if (dmin < 0.0 && dmin1 > 0.0)
				{
					// A negative dmin is still accepted when the end entry and dn are within
					// tolerance of sigma; that entry is zeroed and dmin becomes 0.
					if (z[4 * (last - 1) - pingPong + baseIndex] < tolerance * (sigma + dn1) && Math.Abs(dn) < tolerance * sigma)
					{
						z[4 * (last - 1) - pingPong + 2 + baseIndex] = 0.0;
						dmin = 0.0;
						finished = true;
						break;
					}
				}
				if (dmin < 0.0)
				{
					// On rejection, tau moves toward tau+dmin when dmin1 is positive and to a
					// quarter of itself otherwise, and shiftType drops by 11 or 12. Once shiftType
					// is below -22, the retry uses tau = 0. Example: tau=1.0, dmin=-0.2 gives
					// tau=0.8*(1-2*epsilon).
					failures = failures + 1;
					if (shiftType >= -22)
					{
						if (dmin1 > 0.0)
						{
							tau = (tau + dmin) * (1.0 - 2.0 * epsilon);
							shiftType -= 11;
						}
						else
						{
							tau *= 0.25;
							shiftType -= 12;
						}
					}
					else
					{
						tau = 0.0;
					}
				}
				else
				{
					// This test is false only for NaN, which retries with tau = 0. A non-negative
					// dmin with dmin1 <= 0 leaves the loop unfinished, so the unshifted step runs.
					if (dmin == dmin)
					{
						break;
					}
					tau = 0.0;
				}
			}
		}

		if (!finished)
		{
			// Used when no shifted step was accepted or none was tried; tau is zeroed so no shift
			// is added.
			stepFinisher.RunUnshiftedStep(first, last, ref z, offset, pingPong, ref dmin, ref dmin1, ref dmin2, ref dn, ref dn1, ref dn2);
			divisions = divisions + (last - first + 2);
			iterations = iterations + 1;
			tau = 0.0;
		}
		// Compensated sum: sigmaError keeps the low-order part lost when tau is added. Example:
		// sigma=1, sigmaError=0, tau=1e-20 gives sigma=1.0 and sigmaError=1e-20.
		if (tau < sigma)
		{
			sigmaError = sigmaError + tau;
			double total = sigma + sigmaError;
			sigmaError = sigmaError + (-(total - sigma));
			sigma = total;
		}
		else
		{
			double total = sigma + tau;
			sigmaError = sigma - (total - tau) + sigmaError;
			sigma = total;
		}
	}
}
