/*
 * Gives a number's ordinal text through the GetOrdinalString extension; null and 0 give an empty
 * string.
 */
using evdaro.Assorted;

namespace evdaro.Scriban.Functions
{
    public class NumberFunctions
    {
        public static string GetOrdinal(int? number)
        {
            if (number == null || number == 0)
                return "";

            return number.Value.GetOrdinalString();
        }
    }
}
