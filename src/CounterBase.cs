/// <summary>
/// Source of pseudo-random numbers: a 64-bit linear congruential generator whose high 32 bits
/// are returned. The same seed always gives the same sequence, so runs are repeatable.
/// </summary>
internal class CounterBase
{
	private ulong state;

	public CounterBase(uint seed)
	{
		Seed(seed);
	}

	public CounterBase(CounterBase other)
	{
		state = other.state;
	}

	/// <summary>
	/// Restarts the sequence from seed.
	/// </summary>
	public void Seed(uint seed)
	{
		state = seed;
	}

	/// <summary>
	/// Next value, uniform over the whole uint range.
	/// </summary>
	public uint NextUInt()
	{
		state = state * 6364136223846793005UL + 1442695040888963407UL;
		return (uint)(state >> 32);
	}

	/// <summary>
	/// Next value in [0, 1).
	/// </summary>
	public double NextDouble()
	{
		return NextUInt() / 4294967296.0;
	}

	/// <summary>
	/// Next value in the open interval (0, 1).
	/// </summary>
	public double NextDoubleOpen()
	{
		return (NextUInt() + 0.5) / 4294967296.0;
	}
}
