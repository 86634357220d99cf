/// <summary>
/// Both process overloads have empty bodies, so calling them changes nothing.
/// </summary>
internal sealed class Tally
{
    /// <summary>
    /// Method, template
    /// </summary>
    /// <typeparam name="SieverValue">type of parameter</typeparam>
    /// <param name="a">parameter</param>

    public void process<SieverValue>(SieverValue a)
    {
    }

    /// <summary>
    /// Method, template
    /// </summary>
    /// <typeparam name="SieverValue">type of parameters</typeparam>
    /// <param name="a">parameter</param>
    /// <param name="i">parameter</param>
    public void process<SieverValue>(SieverValue a, SieverValue i)
    {
    }
}
