namespace ScreensClient
{
    public static class StringExtensions
    {
        /// <summary>
        /// Writes a value by what it holds: a whole number in its plain form ("007" gives "7"),
        /// any other text as it is, and null as "".
        /// </summary>
        public static string FormatByArgumentClass(this string text)
        {
            int number;
            if (int.TryParse(text, out number))
                return number.ToString();

            return text ?? "";
        }
    }
}
