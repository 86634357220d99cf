/*
 * Multiplies a strided block of values by 1/factor, applying that ratio as a series of partial
 * multipliers so that no step overflows or underflows. The smallest safe magnitude comes from
 * ParameterProvider, and it and its reciprocal go through ScaleNormalizer.ReduceScale. Each pass
 * of the loop hands one multiplier to ParameterSet.ScaleVector with the same count, offset and
 * stride. The parameterless constructor builds the whole dependency chain itself; the other takes
 * ready-made parts.
 */
using System;

namespace devDept.Meshing
{
	internal sealed class IterativeSolver
	{
		private ParameterProvider parameterProvider;

		private ParameterSet parameterSet;

		private ScaleNormalizer scaleNormalizer;

		public IterativeSolver(ParameterProvider provider, ParameterSet parameters, ScaleNormalizer normalizer)
		{

			parameterProvider = provider;
			parameterSet = parameters;
			scaleNormalizer = normalizer;
		}

		public IterativeSolver()
		{

			// One Context instance is shared by the column mapper, buffer, index mapper and
			// RuleBuilder, the same wiring ParameterProvider's own parameterless constructor uses.
			ConnectivityMap calculator = new ConnectivityMap();
			Context context = new Context();
			ParameterSet parameters = new ParameterSet();
			ScaleNormalizer normalizer = new ScaleNormalizer();
			ColumnMapper columnMapper = new ColumnMapper(context);
			DoubleBufferB buffer = new DoubleBufferB(context);
			IndexMapper indexMapper = new IndexMapper(context);
			RuleBuilder ruleBuilder = new RuleBuilder(context, columnMapper, buffer, indexMapper);
			ParameterProvider provider = new ParameterProvider(calculator, ruleBuilder);
			parameterProvider = provider;
			parameterSet = parameters;
			scaleNormalizer = normalizer;
		}

		public void RunIteration(int count, double factor, ref double[] values, int offset, int stride)
		{
			double target;

			double source;

			bool done = false;

			double multiplier, smallNumber;

			double bigNumber = 0;

			source = 0;

			double scaledSource = 0;

			target = 0;

			double scaledTarget = 0;

			multiplier = 0;

			smallNumber = 0;

			// With no elements there is nothing to scale, so values is left untouched and no
			// parameter lookup happens.
			if (count <= 0)
			{
				return;
			}

			// The key is the one ParameterProvider.GetParameter maps to its safeMinimum value.
			smallNumber = parameterProvider.GetParameter(BinderNames.itd(-100406281));

			bigNumber = 1 / smallNumber;
			scaleNormalizer.ReduceScale(ref smallNumber, ref bigNumber);
			source = factor;
			target = 1;
			// The ratio target/source always equals the part of the scaling still to apply. A full
			// step by smallNumber or bigNumber is taken only while it cannot overshoot that ratio;
			// otherwise the remaining ratio is applied in one go. For example, with factor = 2 and
			// a tiny smallNumber, neither test passes, so one pass scales by 0.5 and ends the
			// loop.
			do
			{
				scaledSource = source * smallNumber;
				scaledTarget = target / bigNumber;
				if ((Math.Abs(scaledSource) > Math.Abs(target)) && target != 0)
				{
					multiplier = smallNumber;
					done = false;
					source = scaledSource;
				}
				else if (Math.Abs(scaledTarget) > Math.Abs(source))
				{
					multiplier = bigNumber;
					done = false;
					target = scaledTarget;
				}
				else
				{
					multiplier = target / source;
					done = true;
				}
				parameterSet.ScaleVector(count, multiplier, ref values, offset, stride);
			}
			while (!done);
		}
	}
}
