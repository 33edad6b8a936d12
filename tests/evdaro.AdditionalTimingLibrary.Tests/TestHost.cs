using System;
using System.Collections.Concurrent;
using System.IO;
using evdaro.AdditionalTimingLibrary;
using evdaro.AdditionalTimingLibrary.OptiExchange;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Communication;
using evdaro.Competition;
using evdaroCommunication.Tests;
using OptiCHost;
using Xunit;

namespace AdditionalTimingTests
{
    /// <summary>
    /// The library as the example host starts it, with every port off unless a test turns it on,
    /// and the events it raises queued for the test.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        public readonly string Directory = Path.Combine(Path.GetTempPath(), "atl-" + Guid.NewGuid().ToString("N"));
        public readonly AdditionalTimingSettings Settings = new AdditionalTimingSettings();
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
        public readonly BlockingCollection<LogEventArgs> Log = new BlockingCollection<LogEventArgs>();
        public AdditionalTiming Atl;

        public TestHost(Action<AdditionalTimingSettings> configure = null)
        {
            System.IO.Directory.CreateDirectory(Directory);
            Settings.Timing.Enabled = false;
            Settings.OptiExchange.OptiXmlSocket.Ports = new OptiXmlSocketPortSettings[0];
            Settings.OptiExchange.ScreensClient.Enabled = false;
            Settings.OptiExchange.OptiXmlExport.Enabled = false;
            configure?.Invoke(Settings);
            Host.RegisterInstallDirectory(OptiCVersions.OptiC2, Directory);
            Atl = new Host(Settings, OptiCVersions.OptiC2, TextWriter.Null).Atl;
            Atl.ImpulseReceived += (sender, e) => Events.Add("Impulse " + e.Bib + " " + e.Channel + " " + e.Timestamp.ToString(true));
            Atl.TotzeitImpulseReceived += (sender, e) => Events.Add("Dead time " + e.Bib + " " + e.Channel);
            Atl.PassingReceived += (sender, e) => Events.Add("Passing " + e.TransponderCode + " " + e.Channel + " " + e.Timestamp.ToString(true));
            Atl.OptiExchange.Log += (sender, e) => Log.Add(e);
        }

        public OptiExchange Exchange => Atl.OptiExchange;

        /// <summary>
        /// A heat in focus of the finish, with two competitors of which the first has won.
        /// </summary>
        public OptiHeat FocusHeat()
        {
            OptiHeat heat = new OptiHeat { Id = 5, EventId = 2, SessionId = 1, Nr = 3, HeatName = "Final", EventName = "100m", Tag = "100m-F", RuntimePrecision = Precision.p1_100 };
            heat.Competitors.Add(new OptiCompetitorResults { Id = 1, Bib = 7, Lane = 4, Lastname = "Muster", Firstname = "Hans", Nation = "SUI", Rank = 1, RuntimeDisplay = new Time("10.53", false), RuntimeDisplayPrecision = Precision.p1_100, DisqualificationIndex = null });
            heat.Competitors.Add(new OptiCompetitorResults { Id = 2, Bib = 9, Lane = 5, Lastname = "Beispiel", Firstname = "Eva", Nation = "AUT", Disqualification = "DNF", DisqualificationIndex = 1 });
            Exchange.SetFinishFocusHeat(heat);
            return heat;
        }

        public string NextEvent()
        {
            return Wait.Next(Events);
        }

        /// <summary>
        /// The next log message of the level that contains the text.
        /// </summary>
        public LogEventArgs NextLog(LogLevels level, string text)
        {
            LogEventArgs entry;
            while (!((entry = Wait.Next(Log)).LogLevel == level && entry.Message.Contains(text))) { }
            return entry;
        }

        public void Dispose()
        {
            Atl.Disconnect();
            Atl.TimingUsb.Stop();
            Atl.MyLapsPort.Disconnect();
            OptiExchange exchange = Atl.OptiExchange;
            foreach (Communication port in new Communication[] { exchange.AlgeOutput, exchange.LegacyColumnsOutput, exchange.NSWHarnessScoreboardOutput, exchange.NSWHarnessStartlistScoreboard, exchange.Infosystem })
                port.Disconnect();
            exchange.AlgeVersatileExchangeOutput.Disconnect();
            exchange.AlgeDisplayOutput.Disconnect();
            // Its board threads keep running; disabled, they only look again every few seconds.
            exchange.AlgeDisplayOutput.Ports.ForEach(port => port.Settings.Enabled = false);
            exchange.OptiXmlSockets.Ports.ForEach(port => port.Disconnect());
            exchange.ScreensClient.Disconnect();
            try
            {
                System.IO.Directory.Delete(Directory, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
