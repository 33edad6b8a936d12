using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.Communication;
using evdaro.Competition;
using QuariRex;
using QuariRex.Communication;
using Xunit;

namespace QuariRex.Tests
{
    /// <summary>
    /// The clock's packets as TimingDeviceCommands builds and queues them. Expected lines are put
    /// together from the same lookups the builders use, so only the layout is asserted.
    /// </summary>
    public class CommandBuilderTests
    {
        internal static string R(int id)
        {
            return ResourceStrings.GetCachedString(id);
        }

        internal static TimingDeviceCommands Clock()
        {
            return new TimingDeviceCommands(null, new StateMachineCommunicationSettings(), new List<Program>());
        }

        [Fact]
        public void StartListIsSplitIntoPacketsOfSixteenPaddedSlots()
        {
            TimingDeviceCommands clock = Clock();
            List<int> bibs = Enumerable.Range(101, 20).ToList();

            List<Packet> packets = clock.BuildIntPacketCommands(bibs);

            Assert.Equal(2, packets.Count);
            Assert.Equal(R(16674) + 0.ToString(R(20472)) + string.Concat(bibs.Take(16).Select(b => b.ToString(R(16677)))), packets[0].LineToSend);
            Assert.Equal(R(16674) + 1.ToString(R(20472)) + string.Concat(bibs.Skip(16).Select(b => b.ToString(R(16677)))) + string.Concat(Enumerable.Repeat(R(16677), 12)), packets[1].LineToSend);
            Assert.All(packets, p => Assert.Equal(R(16681), Assert.IsType<ResponsePacket>(p).ExpectedResponse));
            // Queued in order for the sender; the log shows the newest first.
            Assert.Equal(packets, clock.PendingPackets);
            Assert.Equal(packets.AsEnumerable().Reverse(), clock.PacketLog);
            Assert.Empty(clock.BuildIntPacketCommands(new List<int>()));
        }

        [Fact]
        public void StartTimesGoEightToAPacketAsWholeSeconds()
        {
            TimingDeviceCommands clock = Clock();
            List<Starttime> times = Enumerable.Range(0, 9).Select(i => new Starttime { Bib = i + 1, Time = Time.FromSeconds(i * 30 + 12.7m) }).ToList();

            List<Packet> packets = clock.BuildStarttimeCommands(times);

            Assert.Equal(2, packets.Count);
            Assert.Equal(R(16684) + 0.ToString(R(20472)) + string.Concat(Enumerable.Range(0, 8).Select(i => (i * 30 + 12).ToString(R(16687)))) + string.Concat(Enumerable.Repeat(R(16687), 8)), packets[0].LineToSend);
            Assert.Equal(R(16684) + 1.ToString(R(20472)) + 252.ToString(R(16687)) + string.Concat(Enumerable.Repeat(R(16687), 15)), packets[1].LineToSend);
            Assert.All(packets, p => Assert.Equal(R(16661), ((ResponsePacket)p).ExpectedResponse));
        }

        [Fact]
        public void SingleCommandsKeepTheirRulesAndReplies()
        {
            TimingDeviceCommands clock = Clock();

            // A digit outside 0 to 9 is refused before anything is queued.
            Assert.Throws<KeyNotFoundException>(() => clock.CreateDigitCommand(10));
            Assert.Throws<KeyNotFoundException>(() => clock.CreateDigitCommand(-1));
            Assert.Empty(clock.PendingPackets);

            // The timer reset is sent without waiting for a reply; version and status take any reply.
            Packet reset = clock.CreateTimerResetCommand();
            Assert.IsType<PlainPacket>(reset);
            Assert.Equal(TimeSpan.Zero, reset.ResponseTimeout);
            Assert.IsType<PlainPacket>(clock.ReadVersion());
            Assert.IsType<PlainPacket>(clock.ReadStatus());

            // Switching the output on and off expects different acknowledgements.
            Assert.Equal(R(16728) + R(16743), ((ResponsePacket)clock.CreateOutputCommand(true)).ExpectedResponse);
            Assert.Equal(R(16726) + R(16743), ((ResponsePacket)clock.CreateOutputCommand(false)).ExpectedResponse);
            Assert.Equal(R(16743) + R(16751), clock.PendingPackets.Skip(3).First().LineToSend);
        }
    }
}
