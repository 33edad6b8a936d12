using System.Collections.Concurrent;
using System.Collections.Generic;
using evdaro.Communication;
using evdaro.Competition;
using evdaroCommunication.Tests;
using QuariRex.Communication;
using Xunit;

namespace QuariRex.Tests
{
    /// <summary>
    /// The clock sender on a pseudo-terminal clock, started as the main window starts it: the
    /// write-read thread runs once the port reports Connected.
    /// </summary>
    public class PacketSenderTests
    {
        [Fact]
        public void QueuedPacketsAreSentOneByOneAndMarkedByTheReply()
        {
            using (PseudoTerminal startClock = new PseudoTerminal())
            {
                StateMachineCommunicationSettings settings = new StateMachineCommunicationSettings();
                settings.SerialSettings.Port = startClock.SlaveName;
                settings.SerialSettings.Baudrate = 2400;
                settings.DefaultTimeout = Time.FromSeconds(1);
                TimingDeviceCommands clock = new TimingDeviceCommands(null, settings, new List<Program>());
                BlockingCollection<string> lines = new BlockingCollection<string>();
                clock.LineReceived += (s, e) => lines.Add(e.Line);
                clock.PortConnectionStateChanged += (s, e) =>
                {
                    if (e.ConnectionState == enumConnectionState.Connected)
                        clock.StartWriteReadThread();
                };

                Packet matching = clock.AddPacket("A1", "OK");
                Packet other = clock.AddPacket("B2", "OK");
                Packet plain = clock.AddPacket("C3");
                Packet unanswered = clock.AddPacket("D4", "OK");
                Assert.Equal(PacketStates.Queued_Unknown_If_Acknowledged, matching.State);
                clock.Connect();

                // Each packet goes out only after the one before it was answered.
                Assert.Equal("A1\r", startClock.ReadUntil("\r"));
                Wait.Until(() => matching.State == PacketStates.Sent_WaitingForResponse);
                startClock.Write("OK\r");
                Assert.Equal("B2\r", startClock.ReadUntil("\r"));
                Assert.Equal(PacketStates.ResponseReceived_Acknowledged, matching.State);
                startClock.Write("NO\r");
                Assert.Equal("C3\r", startClock.ReadUntil("\r"));
                Assert.Equal(PacketStates.ResponseReceived_NotAcknowledged, other.State);
                Assert.Equal("NO", other.LineReceived);
                startClock.Write("anything\r");
                Assert.Equal("D4\r", startClock.ReadUntil("\r"));
                Assert.Equal(PacketStates.ResponseReceived_Acknowledged, plain.State);
                Wait.Until(() => unanswered.State == PacketStates.TimeoutEncounered);
                // Replies still reach the port's listeners.
                Assert.Equal("OK", Wait.Next(lines));
                clock.Disconnect();
            }
        }
    }
}
