/*
 * Declares an empty internal class that has only a parameterless constructor and holds no state.
 */
namespace devDept.Meshing
{
	internal class Placeholder2
	{
		public Placeholder2()
		{
		}
	}
}
