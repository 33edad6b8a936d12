using System.Collections.Generic;
using System.Linq;
using System.Text;
using evdaro.Communication;
using Xunit;

namespace evdaroCommunication.Tests
{
    public class ReceiveBufferTests
    {
        private static string Split(int[] begin, int[] end, params string[] chunks)
        {
            ReceiveBuffer buffer = new ReceiveBuffer();
            List<string> lines = new List<string>();
            foreach (string chunk in chunks)
                lines.AddRange(buffer.SplitLines(Encoding.ASCII.GetBytes(chunk), begin, end).Select(l => Encoding.ASCII.GetString(l)));
            return string.Join("|", lines);
        }

        [Fact]
        public void LinesAreSplitOnTheDelimiters()
        {
            int[] none = new int[0];
            // End delimiter only, lines across and within chunks; the rest waits for its end.
            Assert.Equal("a|bc|d", Split(none, new[] { 13 }, "a\rb", "c\rd\re"));
            // A two-byte end delimiter split over two chunks.
            Assert.Equal("a|b", Split(none, new[] { 13, 10 }, "a\r", "\nb\r\n"));
            // With a begin delimiter, bytes before it are dropped.
            Assert.Equal("x|y", Split(new[] { 2 }, new[] { 3 }, "noise\u0002x\u0003junk\u0002", "y\u0003"));
            // Without an end delimiter every chunk is a line.
            Assert.Equal("ab|c", Split(none, none, "ab", "c"));
        }

        [Fact]
        public void ObjectFramesAreCutByTheirLengthPrefix()
        {
            ReceiveBuffer buffer = new ReceiveBuffer();
            byte[] frames = { 2, 0, 0, 0, 7, 8, 1, 0, 0, 0, 9, 3, 0 };
            Assert.Empty(buffer.SplitFrames(frames.Take(5).ToArray()));
            List<byte[]> payloads = buffer.SplitFrames(frames.Skip(5).ToArray());
            Assert.Equal(new[] { new byte[] { 7, 8 }, new byte[] { 9 } }, payloads);
            Assert.Empty(buffer.SplitFrames(new byte[] { 0 }));
        }
    }
}
