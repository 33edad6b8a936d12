using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using evdaro.Communication;
using evdaro.Competition;
using evdaroCommunication.Tests;
using QuariRex.Communication;
using Xunit;
using static QuariRex.Tests.CommandBuilderTests;

namespace QuariRex.Tests
{
    /// <summary>
    /// Remote commands on the exchange port, joined to the clock sender and the software countdown
    /// as App joins them, sent by a client on this machine.
    /// </summary>
    public class ExchangeTests : IDisposable
    {
        private readonly TimingDeviceCommands clock = Clock();
        private readonly CountdownController session = new CountdownController(new SoftwareCountdownSettings(), Clock());
        private readonly DeviceCommunication exchange;
        private readonly StreamWriter remote;

        public ExchangeTests()
        {
            int port = Wait.FreeTcpPort();
            exchange = new DeviceCommunication(null, CommunicationSettings.CreateTcpServer(port, false), clock, session);
            exchange.Connect();
            remote = new StreamWriter(new TcpClient("127.0.0.1", port).GetStream()) { AutoFlush = true, NewLine = "\r" };
            Wait.Until(() => exchange.ConnectedClientsCount == 1);
        }

        public void Dispose()
        {
            remote.Dispose();
            exchange.Disconnect();
        }

        private void Send(int command, params object[] values)
        {
            remote.WriteLine(string.Join(",", new object[] { R(command) }.Concat(values)));
        }

        private string Queued()
        {
            Wait.Until(() => clock.PacketLog.Count > 0);
            return clock.PacketLog[0].LineToSend;
        }

        [Fact]
        public void RawCommandIsForwardedToTheClock()
        {
            Send(16773, "XYZ");
            Assert.Equal("XYZ", Queued());
        }

        [Fact]
        public void BibsAndBlanksAreSentAsTheStartListFromTheirPositions()
        {
            Send(16396, 5);
            Send(16396, "x"); // not a bib: ignored
            Send(16396, 7);
            Send(16828, 2);
            Send(16848);
            Send(16396, 9);
            Send(16838);

            // The reset position overwrote the first bib; the blanks stay as bib 0.
            string slot = R(16677);
            Assert.Equal(R(16674) + 0.ToString(R(20472)) + 9.ToString(slot) + 7.ToString(slot) + 0.ToString(slot) + 0.ToString(slot) + string.Concat(Enumerable.Repeat(slot, 12)), Queued());
        }

        [Fact]
        public void MinimumTimesGoOutAsStartTimesAndABadListIsDropped()
        {
            Send(16789, "0|x|60");
            Send(16789, "0|30|");
            string slot = R(16687);
            Assert.Equal(R(16684) + 0.ToString(R(20472)) + 0.ToString(slot) + 30.ToString(slot) + string.Concat(Enumerable.Repeat(slot, 14)), Queued());
            Assert.Single(clock.PacketLog);
        }

        [Fact]
        public void DistanceStartsTheSoftwareCountdownForTheBib()
        {
            Send(16889, 30);       // too few values: dropped
            Send(16889, 40, 12);
            Wait.Until(() => session.Tick(Time.FromDateTime(DateTime.Now)).Countdown != null);

            CountdownState state = session.Tick(Time.FromDateTime(DateTime.Now));
            Assert.Equal(12, state.Bib);
            Assert.InRange(state.Countdown.TotalSeconds, 39, 42);
            Assert.Empty(clock.PacketLog);
        }
    }
}
