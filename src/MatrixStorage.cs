using devDept.Meshing;

/// <summary>
/// Symmetric matrix stored as its packed upper triangle, column by column: a11, a12, a22 for order
/// 2, then a13, a23, a33 for order 3.
/// </summary>
internal sealed class MatrixStorage<T> : vector_fixed<T> where T : new()
{
    public MatrixStorage(uint order) : base(order * (order + 1u) / 2u)
    {
    }
}
