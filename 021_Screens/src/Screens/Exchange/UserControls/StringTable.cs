namespace Screens.Exchange.UserControls
{
    /// <summary>
    /// The lookup of the library's hidden strings, which are not part of this source: it gives back
    /// the key it is asked for.
    /// </summary>
    internal static class StringTable
    {
        public static string Get(int key)
        {
            return key.ToString();
        }
    }
}
