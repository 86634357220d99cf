/// <summary>
/// Counts how many times a value can be divided by radix while each step still round-trips. Each
/// pass lowers exponent from 1 by one. A pass fails when the quotient, multiplied back, divided by
/// inverse or summed radix times, no longer equals the previous value, and the loop stops after it.
/// So a failure on the fourth pass leaves exponent at -3.
/// </summary>
internal sealed class DoubleBufferB
{
	private Context context;

	public DoubleBufferB(Context context)
	{
		this.context = context;
	}

	public DoubleBufferB()
	{
		Context created = new Context();
		this.context = created;
	}

	public void RefineSolution(ref int exponent, double start, int radix)
	{
		double current = start;
		double inverse = 1.0 / (double)radix;
		double zero = 0.0;
		exponent = 1;
		double next = (double)this.context.Add(current * inverse, zero);
		double scaled = 0.0;
		double upDown = current;
		double downUp = current;
		double sumDown = current;
		double sumScaled = current;
		while (upDown == current && downUp == current && sumDown == current && sumScaled == current)
		{
			exponent = exponent - 1;
			current = next;
			next = (double)this.context.Add(current / radix, zero);
			upDown = (double)this.context.Add(next * radix, zero);
			sumDown = zero;
			for (int k = 1; k <= radix; k++)
			{
				sumDown += next;
			}
			scaled = (double)this.context.Add(current * inverse, zero);
			downUp = (double)this.context.Add(scaled / inverse, zero);
			sumScaled = zero;
			for (int k = 1; k <= radix; k++)
			{
				sumScaled += scaled;
			}
		}
	}
}
