/// <summary>
/// Holds no state; Add returns the sum of two doubles.
/// </summary>
internal sealed class Context
{
	public Context()
	{
	}

	public double Add(double left, double right)
	{
		return left + right;
	}
}
