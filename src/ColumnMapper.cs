/*
 * Measures the floating-point radix, the number of radix digits in the mantissa, whether addition
 * rounds, and whether ties round the IEEE way, using sums built through context.Add. The probing
 * runs only while firstCall is set; later calls just copy the cached fields to the ref arguments.
 */
using global::devDept.Meshing;

internal sealed class ColumnMapper
{
	private Context context;

	private bool firstCall;

	private bool isIeee;

	private bool rounds;

	private int radix;

	private int digits;

	public ColumnMapper(Context context)
	{
		this.context = context;
		firstCall = true;
	}

	public ColumnMapper()
	{
		Context newContext = new Context();
		context = newContext;
		firstCall = true;
	}

	public void ProbeMachineParameters(ref int radixResult, ref int digitsResult, ref bool roundsResult, ref bool ieeeResult)
	{
		double sum;
		double power = 0;
		double increment = 0;
		sum = 0;
		double one;
		double probe = 0;
		one = 0;
		double savedSum;
		double quarter = 0;
		savedSum = 0;
		double sumHalfUp = 0;
		double sumHalfSaved = 0;
		if (firstCall)
		{
			one = 1;
			power = 1;
			sum = 1;
			// Doubles power until (power + 1) - power no longer gives 1; for binary doubles this
			// stops at 2^53.
			while (true)
			{
				if (sum != one)
				{
					break;
				}
				power *= 2;
				sum = context.Add(power, one);
				sum = context.Add(sum, -power);
			}
			increment = 1;
			sum = context.Add(power, increment);
			while (true)
			{
				if (sum != power)
				{
					break;
				}
				increment *= 2;
				sum = context.Add(power, increment);
			}
			quarter = one / 4;
			savedSum = sum;
			sum = context.Add(sum, -power);
			// The gap sum - power next to power is the radix; adding a quarter keeps truncation
			// from dropping a sum just under the integer.
			radix = (int)(sum + quarter);
			increment = radix;
			probe = context.Add(increment / 2, -increment / 100);
			sum = context.Add(probe, power);
			if (sum == power)
			{
				rounds = true;
			}
			else
			{
				rounds = false;
			}
			probe = context.Add(increment / 2, increment / 100);
			sum = context.Add(probe, power);
			if (rounds && sum == power)
			{
				rounds = false;
			}
			sumHalfUp = context.Add(increment / 2, power);
			sumHalfSaved = context.Add(increment / 2, savedSum);
			// IEEE-style rounding leaves power + radix/2 at the even value power but rounds the
			// odd savedSum + radix/2 up.
			isIeee = sumHalfUp == power && sumHalfSaved > savedSum && rounds;
			digits = 0;
			power = 1;
			sum = 1;
			// Counts radix multiplications until 1 is lost; binary doubles give 53.
			while (true)
			{
				if (sum != one)
				{
					break;
				}
				digits++;
				power *= radix;
				sum = context.Add(power, one);
				sum = context.Add(sum, -power);
			}
		}
		radixResult = radix;
		digitsResult = digits;
		roundsResult = rounds;
		ieeeResult = isIeee;
		firstCall = false;
	}
}
