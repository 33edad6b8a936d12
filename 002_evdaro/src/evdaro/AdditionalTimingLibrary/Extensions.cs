namespace evdaro.AdditionalTimingLibrary
{
    internal static class FieldExtensions
    {
        /// <summary>
        /// The number a field holds, e.g. " 12" gives 12 and "-1" gives -1; 0 when it holds none.
        /// </summary>
        public static int ToBib(this string text)
        {
            int number;
            return int.TryParse((text ?? "").Trim(), out number) ? number : 0;
        }
    }
}

namespace evdaro.Assorted
{
    /// <summary>
    /// The lookup of the library's hidden strings, which are not part of this source: it gives back
    /// the key it is asked for.
    /// </summary>
    internal static class NumericEncoding
    {
        public static string lat(int key)
        {
            return key.ToString();
        }
    }
}
