/*
 * Tracks the source index holding the best value seen so far: a higher position always wins, and
 * at an equal position a smaller value wins.
 */
using devDept.Meshing;

internal sealed class DenseRangeCursor<T> where T : new()
{
    public readonly dense1D<T> Source;
    public uint Position;
    public uint CurrentValue;
    public uint CursorIndex;
    public uint AnchorIndex;

    public DenseRangeCursor(uint index, dense1D<T> source)
    {
      this.Source = source;
      this.Position = 0U;
      dynamic value = source.getAt(index);
      this.CurrentValue = value;
      this.CursorIndex = index;
      this.AnchorIndex = index;
    }

    public void Seek(uint index)
    {
    }

    public bool evaluate_and_continue(uint index, uint position)
    {
      // CursorIndex moves even when the call is rejected just below.
      this.CursorIndex = index;
      if (position < this.Position)
        return false;
      dynamic value = this.Source.getAt(index);
      // With Position 3 and CurrentValue 7, position 3 with value 5 moves the anchor, while value
      // 9 leaves it.
      if (position > this.Position || (position == this.Position && value < this.CurrentValue))
      {
        this.Position = position;
        value = this.Source.getAt(index);
        this.CurrentValue = value;
        this.AnchorIndex = index;
      }
      return true;
    }

    public uint GetCursorIndex()
    {
      return this.CursorIndex;
    }
}
