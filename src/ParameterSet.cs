/// <summary>
/// Scales in place by factor the count entries of values that lie increment apart, starting at
/// 1-based position offset. A count or increment of zero or less leaves values unchanged.
/// </summary>
internal sealed class ParameterSet
{
	public ParameterSet()
	{
	}

	public void ScaleVector(int count, double factor, ref double[] values, int offset, int increment)
	{
		int index = 0;
		int remainder = 0;
		int limit = 0;
		int baseIndex = -1 + offset;
		if (count <= 0 || increment <= 0)
		{
			return;
		}
		if (increment != 1)
		{
			limit = count * increment;
			index = 1;
			while (increment >= 0 ? index <= limit : index >= limit)
			{
				values[index + baseIndex] *= factor;
				index += increment;
			}
			return;
		}
		// With unit stride the leftover count mod 5 entries go first, then groups of five; count 7
		// scales entries 1 and 2, then 3 to 7.
		remainder = IntegerMath.Mod(count, 5);
		if (remainder != 0)
		{
			index = 1;
			while (index <= remainder)
			{
				values[index + baseIndex] *= factor;
				index++;
			}
			if (count < 5)
			{
				return;
			}
		}
		index = remainder + 1;
		while (index <= count)
		{
			values[index + baseIndex] *= factor;
			values[index + 1 + baseIndex] *= factor;
			values[index + 2 + baseIndex] *= factor;
			values[index + 3 + baseIndex] *= factor;
			values[index + 4 + baseIndex] *= factor;
			index += 5;
		}
	}
}
