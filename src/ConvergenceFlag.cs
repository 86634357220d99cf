/// <summary>
/// Start-cell estimate of the point-location walk: the random generator the walk draws from and
/// the number of sides of a cell, the range of the sides it may cross first.
/// </summary>
internal sealed class ConvergenceFlag
{
	private UnsignedCounter generator;
	private readonly uint sides;

	public ConvergenceFlag(UnsignedCounter counter, uint faces)
	{
		generator = counter;
		sides = faces;
	}

	/// <summary>
	/// Draws from counter from now on, so the estimate follows a generator that was just reset.
	/// </summary>
	public void SetCounter(UnsignedCounter counter)
	{
		generator = counter;
	}

	/// <summary>
	/// The side the walk tests first in its next cell, drawn from the generator.
	/// </summary>
	public uint NextSide()
	{
		return generator.NextModuloValue(sides);
	}
}
