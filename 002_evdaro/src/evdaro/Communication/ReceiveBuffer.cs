using System;
using System.Collections.Generic;

namespace evdaro.Communication
{
    /// <summary>
    /// Collects the bytes of one connection until a whole line or a whole object frame is there.
    /// </summary>
    internal class ReceiveBuffer
    {
        private readonly List<byte> bytes = new List<byte>();

        /// <summary>
        /// Adds a chunk and returns the complete lines, without their delimiters. With a begin
        /// delimiter, bytes before it are dropped; without an end delimiter every chunk is a line.
        /// </summary>
        internal List<byte[]> SplitLines(byte[] chunk, int[] begin, int[] end)
        {
            List<byte[]> lines = new List<byte[]>();
            if (end == null || end.Length == 0)
            {
                lines.Add(chunk);
                return lines;
            }

            this.bytes.AddRange(chunk);
            while (true)
            {
                int start = 0;
                if (begin != null && begin.Length > 0)
                {
                    int found = IndexOf(begin, 0);
                    if (found < 0)
                    {
                        // Keeps only what may be the first part of a begin delimiter.
                        this.bytes.RemoveRange(0, Math.Max(0, this.bytes.Count - begin.Length + 1));
                        break;
                    }
                    this.bytes.RemoveRange(0, found);
                    start = begin.Length;
                }

                int stop = IndexOf(end, start);
                if (stop < 0) break;
                lines.Add(this.bytes.GetRange(start, stop - start).ToArray());
                this.bytes.RemoveRange(0, stop + end.Length);
            }
            return lines;
        }

        /// <summary>
        /// Adds a chunk and returns the payloads of the complete frames: each frame is a 4-byte
        /// little-endian length followed by that many bytes.
        /// </summary>
        internal List<byte[]> SplitFrames(byte[] chunk)
        {
            List<byte[]> payloads = new List<byte[]>();
            this.bytes.AddRange(chunk);
            while (this.bytes.Count >= 4)
            {
                int length = this.bytes[0] | this.bytes[1] << 8 | this.bytes[2] << 16 | this.bytes[3] << 24;
                if (this.bytes.Count < 4 + length) break;
                payloads.Add(this.bytes.GetRange(4, length).ToArray());
                this.bytes.RemoveRange(0, 4 + length);
            }
            return payloads;
        }

        private int IndexOf(int[] pattern, int from)
        {
            for (int i = from; i <= this.bytes.Count - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && this.bytes[i + j] == (byte)pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
