/*
 * Extra array helpers for templates that work on arrays of dynamic objects, built on Scriban's own
 * array functions. Index lookups use Skip and FirstOrDefault, so an index past the end gives null
 * instead of throwing.
 */
using System.Dynamic;
using System.Linq;
using Scriban.Syntax;

namespace evdaro.Scriban.Functions

{
    public class ArrayFunctions : global::Scriban.Functions.ArrayFunctions
    {
        /// <summary>
        /// Zero-based lookup. A null array gives null, and an index at or past the end gives null
        /// through FirstOrDefault.
        /// </summary>
        public static ExpandoObject GetAtIndex(ExpandoObject[] arr, int index)
        {
            if (arr == null) return null;
            return arr.Skip(index).FirstOrDefault();
        }

        /// <summary>
        /// One-based lookup: position 1 is the first element. Position 0 or below also gives the
        /// first element, since Skip with a count of zero or less skips nothing.
        /// </summary>
        public static ExpandoObject GetAtPosition(ExpandoObject[] arr, int position)
        {
            return arr.Skip(position - 1).FirstOrDefault();
        }
        public static int Count(ExpandoObject[] arr)
        {
            return arr.Count();
        }

        public static int Length(ExpandoObject[] arr)
        {
            return arr.Length;
        }

        /// <summary>
        /// Despite the parameter name, index is a zero-based start. Asking for more items than
        /// remain returns only the rest of the array.
        /// </summary>
        public static ExpandoObject[] Take(ExpandoObject[] arr, int index, int count)
        {
            return arr.Skip(index).Take(count).ToArray();
        }
    }
}
