// BinderNames: a plain stand-in for the product's hidden string table.
// The code hides its own strings (messages, labels, file section headers, format strings,
// option flags and the member names of late-bound calls) behind an int id. The real table is
// not part of this source, and no decoder is written here: each method returns a fixed
// placeholder made from the id alone, the same for the same id and different for two ids.
// A late-bound call whose member name is hidden therefore fails to bind at run time, and
// output that uses a hidden label shows the placeholder.
using System.Globalization;

internal static class BinderNames
{
    public static string itd(int id)
    {
        return "[" + id.ToString(CultureInfo.InvariantCulture) + "]";
    }

    public static string Get(int id)
    {
        return itd(id);
    }

    public static string GetName(int id)
    {
        return itd(id);
    }

    public static string GetString(int id)
    {
        return itd(id);
    }

    public static string Lookup(int id)
    {
        return itd(id);
    }

    public static string Resolve(int id)
    {
        return itd(id);
    }
}
