/*
 * Byte-array search helpers: one checks for a pattern at a fixed offset, the other finds the first
 * place a pattern occurs within a bounded window of a buffer.
 */
using System;


namespace evdaro.CameraCapture.MJPEG
{
    internal static class Extensions
    {
        /// <summary>
        /// There is no bounds check, so the caller must ensure start + sequence.Length &lt;=
        /// array.Length, or an IndexOutOfRangeException is thrown.
        /// </summary>
        public static bool BytesEquals(byte[] array, byte[] sequence, int start)
        {
            for (int i = start, j = 0; j < sequence.Length; i++, j++)
            {
                if (array[i] != sequence[j])
                {
                    return false;
                }
            }
            return true;
        }

        public static int IndexOfSequence(byte[] buffer, byte[] pattern, int startIndex, int count)
        {
            var patternLength = pattern.Length;

            while (count >= patternLength)
            {

                // Only start positions where the whole pattern still fits are scanned; for
                // example, count 10 with a 4-byte pattern scans 7 positions.
                var i = Array.IndexOf(buffer, pattern[0], startIndex, count - patternLength + 1);

                if (i == -1)
                {
                    return -1;
                }

                for (var j = 0; j < patternLength; j++)
                {
                    if (buffer[i + j] != pattern[j])
                    {
                        // On a mismatch, the window shrinks past the candidate and the search
                        // resumes just after it; for example, startIndex 0 with a candidate at 3
                        // gives startIndex 4 and count reduced by 4.
                        count -= i - startIndex + 1;
                        startIndex = i + 1;

                        break;
                    }

                    if (j == patternLength - 1)
                        return i;
                }
            }

            // Reached when the remaining window is shorter than the pattern.
            return -1;
        }
    }
}
