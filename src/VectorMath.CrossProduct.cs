using System.Runtime.CompilerServices;
using devDept.Meshing;

static partial class VectorMath
{
    /// <summary>
    /// Writes result[outStart+i] = left[leftStart+i] - right[rightStart+i] for each i below count,
    /// using getAt for both dense inputs, in unrolled blocks of four. A count of 0 writes nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubtractDenseRows<T>(uint leftStart, dense2D<T> left, uint rightStart, dense2D<T> right, uint outStart, vector_fixed<T> result, uint count) where T: new()
    {
        if(count >= 4)
        {
            // For example, count 7 gives one block of four and leaves count 3 for the tail code
            // below.
            uint blocks = count / 4;
            count &= 3;
            for(uint k = 0; k < blocks; ++k)
            {
                // Values are held as dynamic because T only has the new() constraint, so the
                // subtraction operator is resolved at run time.
                dynamic right0 = right.getAt(rightStart);
                dynamic right1 = right.getAt(rightStart + 1);
                dynamic right2 = right.getAt(rightStart + 2);
                dynamic right3 = right.getAt(rightStart + 3);
                result[outStart] = left.getAt(leftStart) - right0;
                result[outStart + 1] = left.getAt(leftStart + 1) - right1;
                result[outStart + 2] = left.getAt(leftStart + 2) - right2;
                result[outStart + 3] = left.getAt(leftStart + 3) - right3;
                // All three cursors advance together, so the tail code continues exactly where the
                // blocks stopped.
                leftStart += 4;
                rightStart += 4;
                outStart += 4;
            }
        }
        if(count == 1)
        {
            dynamic rightValue = right.getAt(rightStart);
            result[outStart] = left.getAt(leftStart) - rightValue;
            return;
        }
        // A remainder of two or three goes to the helpers, starting from the advanced offsets.
        if(count == 2)
        {
            SubtractDenseGetAtIntoVector(leftStart, left, rightStart, right, outStart, result);
            return;
        }
        if(count == 3)
        {
            SubtractGetAtToFixed(leftStart, left, rightStart, right, outStart, result);
        }
    }
    /// <summary>
    /// Writes the 3D cross product left × right into three consecutive result slots; each input
    /// needs three elements from its start index.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ComputeCrossProduct<T>(uint leftStart, vector_fixed<T> left, uint rightStart, T[] right, uint outStart, vector_fixed<T> result) where T: new()
    {
        dynamic rx = right[rightStart];
        dynamic ry = right[rightStart + 1];
        dynamic rz = right[rightStart + 2];
        // Each component pairs the other two axes, for example x = ly·rz − lz·ry.
        result[outStart] = left[leftStart + 1] * rz - left[leftStart + 2] * ry;
        result[outStart + 1] = left[leftStart + 2] * rx - left[leftStart] * rz;
        result[outStart + 2] = left[leftStart] * ry - left[leftStart + 1] * rx;
    }
}
