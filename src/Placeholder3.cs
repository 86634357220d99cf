/*
 * Empty sealed class holding only a parameterless constructor and no state.
 */
#pragma warning disable 429

internal sealed class Placeholder3
{

public Placeholder3()
{
}

}
