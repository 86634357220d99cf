/*
 * Computes floating-point machine parameters once per instance and answers later lookups from that
 * cache. On the first call, RuleBuilder.ComputeRule supplies the radix, digit count, rounding
 * mode, exponent range and under- and overflow thresholds, from which epsilon, precision and a
 * safe minimum are derived. Each lookup keeps only the first character of the requested name and
 * compares it, through ConnectivityMap.Matches, against a fixed list of keys.
 */
using System;

namespace devDept.Meshing
{
	internal sealed class ParameterProvider
	{
		private ConnectivityMap calculator;

		private RuleBuilder parser;

		/// <summary>
		/// True until the first GetParameter call finishes; after that, the derived values in the
		/// fields below are reused unchanged.
		/// </summary>
		private bool firstCall;

		private double radix;

		private double maxExponent;

		private double minExponent;

		/// <summary>
		/// ComputeRule also writes this through its ref parameter, but the value it gives is
		/// overwritten right below.
		/// </summary>
		private double epsilon;

		private double precision;

		private double overflowThreshold;

		private double underflowThreshold;

		private double rounding;

		/// <summary>
		/// Starts as the underflow threshold, but is raised when needed so that its reciprocal does
		/// not overflow.
		/// </summary>
		private double safeMinimum;

		private double digits;

		public ParameterProvider(ConnectivityMap oCalculator, RuleBuilder oParser)
		{

			calculator = oCalculator;
			parser = oParser;
			firstCall = true;
		}

		public ParameterProvider()
		{

			calculator = new ConnectivityMap();
			Context context = new Context();
			ColumnMapper columnMapper = new ColumnMapper(context);
			DoubleBufferB buffer = new DoubleBufferB(context);
			IndexMapper indexMapper = new IndexMapper(context);
			parser = new RuleBuilder(context, columnMapper, buffer, indexMapper);
			firstCall = true;
		}

		public double GetParameter(string name)
		{
			double result;

			double small;

			int maxExp;

			int digitCount;

			int radixValue;

			int minExp;

			bool roundsUp;

			roundsUp = false;
			radixValue = 0;
			minExp = 0;
			digitCount = 0;
			maxExp = 0;
			result = 0;
			small = 0;
			// Only the first character is compared. An empty name throws
			// ArgumentOutOfRangeException and a null name throws NullReferenceException.
			name = name.Substring(0, 1);
			if (firstCall)
			{
				parser.ComputeRule(ref radixValue, ref digitCount, ref roundsUp, ref epsilon, ref minExp, ref underflowThreshold, ref maxExp, ref overflowThreshold);
				radix = radixValue;
				digits = digitCount;
				// With rounding, epsilon is half a unit in the last place. For example, radix 2
				// with 53 digits gives 2^-52 / 2 = 2^-53, and precision becomes 2^-52.
				if (roundsUp)
				{
					rounding = 1;
					epsilon = Math.Pow(radix, 1 - digitCount) / 2;
				}
				else
				{
					rounding = 0;
					epsilon = Math.Pow(radix, 1 - digitCount);
				}
				precision = epsilon * radix;
				minExponent = minExp;
				maxExponent = maxExp;
				safeMinimum = underflowThreshold;
				small = 1 / overflowThreshold;
				// If 1/overflowThreshold is not below the underflow threshold, the safe minimum
				// moves just above 1/overflowThreshold. Its reciprocal then stays at or below the
				// overflow threshold.
				if (small >= safeMinimum)
				{
					safeMinimum = small * (1 + epsilon);
				}
			}
			// Keys are tried in this order and the first match wins. A name that matches none of
			// them returns 0.
			if (calculator.Matches(name, BinderNames.itd(-100406380)))
			{
				result = epsilon;
			}
			else if (calculator.Matches(name, BinderNames.itd(-100406281)))
			{
				result = safeMinimum;
			}
			else if (calculator.Matches(name, BinderNames.itd(-100406436)))
			{
				result = radix;
			}
			else if (calculator.Matches(name, BinderNames.itd(-100406481)))
			{
				result = precision;
			}
			else if (calculator.Matches(name, BinderNames.itd(-100406489)))
			{
				result = digits;
			}
			else if (calculator.Matches(name, BinderNames.itd(-100406364)))
			{
				result = rounding;
			}
			else if (calculator.Matches(name, BinderNames.itd(-100406406)))
			{
				result = minExponent;
			}
			else if (calculator.Matches(name, BinderNames.itd(-100406473)))
			{
				result = underflowThreshold;
			}
			else if (calculator.Matches(name, BinderNames.itd(-100406465)))
			{
				result = maxExponent;
			}
			else if (calculator.Matches(name, BinderNames.itd(-100406385)))
			{
				result = overflowThreshold;
			}
			double value = result;
			// This is cleared on every call, so even a lookup that matches nothing still locks in
			// the values computed above.
			firstCall = false;
			return value;
		}
	}
}
