using System.Globalization;

/// <summary>
/// Lookup of the program's hidden strings (clock commands, replies, formats, messages and some
/// resource keys). Their table is not in the repository; this plainest form gives back the key.
/// </summary>
internal static class ResourceStrings
{
    internal static string GetCachedString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
