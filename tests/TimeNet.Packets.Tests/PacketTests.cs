using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TimeNet.Packets.Runs;
using Xunit;

namespace TimeNet.Packets.Tests
{
    public class PacketTests
    {
        // Packets travel as [Serializable] objects; a result list must arrive with its rows.
        [Fact]
        public void ResultlistSerializesAndReadsBack()
        {
            var list = new Resultlist();
            list.Competitors.Add(new ResultlistCompetitor { Rank = "1", Bib = "12", Name = "Muster", Time = "1:02.34", CurrentRun = "31.10" });
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, list);
            stream.Position = 0;
            var read = (Resultlist)new BinaryFormatter().Deserialize(stream);
            Assert.Equal("Muster", read.Competitors[0].Name);
            Assert.Equal("31.10", read.Competitors[0].CurrentRun);
        }
    }
}
