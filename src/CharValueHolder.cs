/// <summary>
/// Holds a single char that callers read and overwrite through its accessors.
/// </summary>
internal sealed class CharValueHolder
{
  private char value;

  public char GetValue()
  {
    return this.value;
  }

  public void SetValue(char a)
  {
    this.value = a;
  }
}
