using System;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Contains helper functions for easier handling of byte arrays.
    /// </summary>
    static class ByteArrayHelper
    {
        /// <summary>
        /// Compares the contents of two arrays.
        /// </summary>
        /// <param name="array">The target array.</param>
        /// <param name="needle">The needle, the array to be compared.</param>
        /// <param name="startIndex">The start index in the target array.</param>
        /// <returns>True,if the arrays are matching, otherwise false.</returns>
        public static bool Compare(byte[] array, byte[] needle, int startIndex)
        {
            // No bounds check: array must hold needle.Length bytes from startIndex, or indexing
            // throws.
            int length = needle.Length;
            int index = 0;
            int sourceIndex = startIndex;

            while (index < length)
            {
                if (array[sourceIndex] != needle[index])
                {
                    return false;
                }

                index++;
                sourceIndex++;
            }

            // An empty needle matches at any index.
            return true;
        }

        /// <summary>
        /// Searches an array for a match with another array.
        /// </summary>
        /// <param name="array">The target array.</param>
        /// <param name="needle">The needle, the array to be found.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="sourceLength">Length of the source.</param>
        /// <returns>The first matching index, -1 if not found.</returns>
        public static int Find(byte[] array, byte[] needle, int startIndex, int sourceLength)
        {
            // An empty needle makes needle[0] throw, so callers must pass at least one byte.
            int length = needle.Length;

            // Searching stops once fewer bytes remain than the needle's length, so a match never
            // runs past the window.
            while (sourceLength >= length)
            {
                // The search only looks at start positions where the whole needle still fits in
                // the window.
                int matchIndex = Array.IndexOf(array, needle[0], startIndex, sourceLength - length + 1);
                if (matchIndex == -1)
                    return -1;

                int index = 0;
                int foundIndex = matchIndex;
                while (index < length)
                {
                    if (array[foundIndex] != needle[index])
                        break;
                    index++;
                    foundIndex++;
                }
                if (index == length)
                    return matchIndex;

                // The window shrinks by the bytes skipped. For example, with start 0, length 10
                // and a false hit at 3, the next search covers 6 bytes from index 4.
                sourceLength -= (matchIndex - startIndex + 1);
                startIndex = matchIndex + 1;
            }

            return -1;
        }
    }
}
