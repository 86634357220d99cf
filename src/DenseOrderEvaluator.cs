/*
 * Compares two indices by the values stored there, yielding a strict order.
 */
using devDept.Meshing;

internal sealed class DenseOrderEvaluator<T> where T : new()
{
    public dense1D<T> source;

    public DenseOrderEvaluator(dense1D<T> a)
    {
        this.source = a;
    }

    public bool functorMethod(uint a, uint i)
    {
        dynamic left = this.source.getAt(a);
        // Equal values fall back to index comparison, so distinct indices never tie; operators
        // resolve at run time through dynamic.
        return left < this.source.getAt(i) || (left == this.source.getAt(i) && a < i);
    }
}
