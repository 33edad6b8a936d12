/*
 * Adds accent removal and trimming or padding to Scriban's string functions. TrimPad forwards to
 * BaseFunctions, so the global and the "string" forms behave the same.
 */
using evdaro.Assorted;
using Scriban.Functions;
using Scriban.Runtime;

namespace evdaro.Scriban.Functions
{
    public class StringFunctions : global::Scriban.Functions.StringFunctions
    {
        /// <summary>
        /// Converts the text to Latin characters through the ToLatin extension.
        /// </summary>
        public static string RemoveAccents(string str) => str.ToLatin();

        public static string TrimPad(string text, int length, StringExtensions.enumAlignment alignment = StringExtensions.enumAlignment.Left)
        {
            return BaseFunctions.TrimPad(text, length, alignment);
        }
    }
}
