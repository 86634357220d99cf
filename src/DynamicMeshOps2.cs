using devDept.Meshing;

/// <summary>
/// Pairs two operands: values are the product of both results, and every update goes to the first
/// operand, then the second.
/// </summary>
internal class DynamicMeshOps2<T0, T1>
where T0 : new()
where T1 : new()
{
	/// <summary>
	/// Held as dynamic, so members bind at runtime; an operand lacking a called member fails only
	/// when that call is made.
	/// </summary>
	private dynamic firstOperand;
	private dynamic secondOperand;

	public DynamicMeshOps2(object a, object i)
	{
		firstOperand = a;
		secondOperand = i;
	}

	#region with numeric_t

	/// <summary>
	/// Multiplies the values that both operands return for the passed containers.
	/// </summary>
	/// <param name="a">target container</param>
	/// <param name="i">second container passed to both operands</param>
	/// <returns>product of both operands' values</returns>
	public double EvaluateCoupling(dense2D<T1> a, dense2D<T1> i)
	{
		return firstOperand.val(a, i) * secondOperand.val(a, i);
	}

	public void set_ref(dense2D<T1> a)
	{
		firstOperand.set_ref(a);
		secondOperand.set_ref(a);
	}

	/// <summary>
	/// Multiplies the values that both operands return for the passed container.
	/// </summary>
	/// <param name="a">target container</param>
	/// <returns>product of both operands' values</returns>
	public double EvaluateMagnitude(dense2D<T1> a)
	{
		return firstOperand.val(a) * secondOperand.val(a);
	}

	public void replace_mesh(dense2D<T1> a, dense2D<T1> i)
	{
		firstOperand.replace_mesh(a, i);
		secondOperand.replace_mesh(a, i);
	}

	/// <summary>
	/// If the first operand throws, the second is not updated and the two diverge.
	/// </summary>
	public void remove_node(uint a)
	{
		firstOperand.remove_node(a);
		secondOperand.remove_node(a);
	}

	public void add_node(uint a)
	{
		firstOperand.add_node(a);
		secondOperand.add_node(a);
	}

	#endregion
}
