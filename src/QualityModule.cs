/*
 * Scores a point moved along a line from a fixed triangle by returning the geometric quality of
 * the tetrahedron the triangle and the point form.
 */
using devDept.Meshing;

sealed internal class QualityModule
{
	internal sealed class GeometricQualityEvaluator<T0, T1> where T0: new() where T1: new()
	{
		private matrix_fixed<T0> coordinates = new matrix_fixed<T0>(3, 3);
		private vector_fixed<T0> origin = new vector_fixed<T0>(3);
		private vector_fixed<T0> direction = new vector_fixed<T0>(3);
		private DynamicPredicates<T1> predicates = new DynamicPredicates<T1>();
		public GeometricQualityEvaluator(dense2D<T0> points, DynamicPredicates<T1> element)
		{
			for (uint k = 0; k < 3; k++)
			{
				// Copies the three element nodes into columns 0 to 2 of coordinates.
				VectorMath.CopyDenseToVector3(points.data_col(element.GetNode(k)), points, coordinates.data_col(k), coordinates);
			}
			// Local indices 0, 1 and 2 address the copied coordinates, not the original points.
			predicates = new DynamicPredicates<T1>(0, 1, 2);
			predicates.ProjectOnto(coordinates, origin);
			predicates.ApplyMethod(coordinates, ref direction);
			predicates.FlipEdge();
		}
		public void UpdateResidual(double step, uint index, vector_fixed<T0> target)
		{
			for (uint k = 0; k < 3; k++)
			{
				// target = origin + step*direction; dynamic lets the generic element type carry
				// out the arithmetic.
				target[k] = origin[k] + step * (dynamic)direction[k];
			}
		}
		public double functorMethod(double step)
		{
			vector_fixed<T0> point = new vector_fixed<T0>(3);
			UpdateResidual(step, 0, point);
			return TetrahedronElement<T1>.geometric_quality(coordinates, 0, predicates.nodes(), 0, point);
		}
	}
}
