using System;

/// <summary>
/// Reads the one-letter option flags (trans, uplo, side, diag, norm, ...) of the linear-algebra
/// routines.
/// </summary>
internal sealed class ConnectivityMap
{
    public ConnectivityMap()
    {
    }

    /// <summary>
    /// True when the first characters of flag and code are the same letter, ignoring case: "t"
    /// matches "Transpose". An empty flag or code throws.
    /// </summary>
    public bool Matches(string flag, string code)
    {
        return char.ToUpperInvariant(flag[0]) == char.ToUpperInvariant(code[0]);
    }
}
