using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Alge;
using evdaro.Competition;
using Xunit;

namespace TimingTests
{
    /// <summary>The rules the parsers and the port's helpers rest on.</summary>
    public class RuleTests
    {
        static EventLog Parse(Func<TimingEvents, string, bool> parser, params string[] lines)
        {
            TimingEvents events = new TimingEvents(null, null);
            EventLog log = new EventLog(events);
            foreach (string line in lines) parser(events, line);
            return log;
        }

        [Fact]
        public void TimyPcTimerStatusLinesGiveTheChannelStates()
        {
            // 'C' (67 - 64 = 3) sets channels 0 and 1; 'I' (9) sets channels 6 and 9.
            Assert.Equal(new[] { "States 12:00:00.100 1100001001" }, Parse(TimyPcTimer.ParseLine, "12:00:00.1             CI").Lines);
        }

        [Fact]
        public void StageLinesSelectTheBibForStartOrFinish()
        {
            Assert.Equal(new[] { "Staged 12 Finish", "Staged 7 Start" }, Parse(TimyBackup.ParseLine, "n0012", "s0007").Lines);
            Assert.Equal(new[] { "Staged 3 Finish", "Staged 4 Start" }, Parse(TimyStopwatch.ParseLine, "n0003", "s0004").Lines);
            // A deleted (l) or duplicated (+) check line finishes no run.
            Assert.Empty(Parse(TimyStopwatch.ParseLine, "l0003 ck      1:23.4500", "+0003 ck      1:23.4500").Lines);
            // TDC 8000: "S" is the finish, with the course in column 5; "s" is the start.
            Assert.Equal(new[] { "Course 12 Red Finish", "Course 13 Blue Finish", "Staged 14 Finish", "Staged 15 Start" },
                Parse(Tdc8000.ParseLine, "S0012I", "S0013b", "S0014", "s0015").Lines);
        }

        [Theory]
        [InlineData("AB12C", 12, "AB")]
        [InlineData("12", 12, "")]
        [InlineData("ABC", 0, "ABC")]
        public void BibsSplitIntoPrefixAndNumber(string bib, int number, string prefix)
        {
            TimingEvents.ParseBib(bib, out int n, out string p);
            Assert.Equal((number, prefix), (n, p));
            Assert.Equal(number, new ChannelEventArgs("", bib).BibInteger);
        }

        [Fact]
        public void TimesAreReadAsClockTimesOrAsSeconds()
        {
            Assert.Equal("1:02.500", Timy.ParseTimeOfDay("1:02.5").ToString(Precision.p1_1000));
            Assert.Equal("10:01:02.500", Timy.ParseTimeOfDay("10:01:02.5", true).ToString(Precision.p1_1000));
            Assert.Equal(12.5m, Timy.ParseTimeOfDay("12,5", true).TotalSeconds);
            Assert.Equal(0, Timy.ParseTimeOfDay("abc").Value);
        }

        [Fact]
        public void TrackTimerAddsRunTimesToTheLastStart()
        {
            string start = "T0001 M   10:00:00.0000 01", split = "T0001 C1   0:01:05.0000 01";
            Assert.Equal(new[] { "Channel 1 M  10:00:00.000 Regular", "Channel 1 c1 1:05.000 Regular", "Channel 1 C1 10:01:05.000 Regular" },
                Parse(TimyTrackTimer.ParseLine, start, split).Lines);
        }

        [Fact]
        public void ShowJumpingReportsPointsAndSeconds()
        {
            Assert.Equal(new[] { "Points 5 Faults 4", "Points 5 Runtime 62.35" },
                Parse(TdC8000_ShowJumping.ParseLine, "I0005 FO  +4.00      ", "I0005 R   62.35      ").Lines);
        }

        [Fact]
        public void SpeedsAreReadWithTheirUnits()
        {
            Assert.Equal(new[] { "Speed 7 kmh 123.45" }, Parse(TimySpeed.ParseLine, "c0007 kmh    0123.45 ").Lines);
            Assert.Equal(new[] { "Speed 8 VM  98.7" }, Parse(TdC8000_Speed.ParseLine, "I0008 VM     98.7    ").Lines);
            // A line without its trailing blanks is read to its end.
            Assert.Equal(new[] { "Speed 8 VM  98.7" }, Parse(TdC8000_Speed.ParseLine, "I0008 VM     98.7").Lines);
        }

        [Fact]
        public void TrainingRefRunsAndIntermediates()
        {
            Assert.Equal(new[] { "TrainingRef 3 2 Finish Runtime 12.340", "TrainingRef 4 1 Start Runtime 1.500" },
                Parse(TimyTrainingRef.ParseLine, "J0003 end        12.340 02", "R0004 run         1.500 01").Lines);
            // The intermediate's number stands after its three-letter tag.
            TimingEvents events = new TimingEvents(null, null);
            TrainingRefEventArgs intermediate = null;
            events.TrainingRefReceived += (s, a) => intermediate = a;
            TimyTrainingRef.ParseLine(events, "R0005 msr1        0.750 02");
            Assert.Equal((TrainingRefMeasurementPoints.Intermediate, 1), (intermediate.MeasurementPoint, intermediate.IntermediateNumber));
        }

        [Fact]
        public void Mt1FinishAndStartLines()
        {
            Assert.Equal(new[] { "Course 21 Blue Finish", "Staged 22 Start", "Speed 23 333 45.6", "Finished 24 10:00:01.500" },
                Parse(Mt1.ParseLine, "1002122", "20022", "U0023 333    45+6    ", "U0024 MFK 10:00:01.500").Lines);
        }

        [Fact]
        public void DecoderChecksumsAreTheSumOfTheLine()
        {
            string body = "<STA 000042 10:00:01.234 05 03 1 ";
            int sum = body.Skip(1).Take(32).Sum(c => c);
            Assert.True(evdaro.Communication.Timing.TagHeuer.Passing.FromLine(body + sum.ToString("0000") + ">").Valid);
            Assert.False(evdaro.Communication.Timing.TagHeuer.Passing.FromLine(body + (sum + 1).ToString("0000") + ">").Valid);
        }

        static readonly Dictionary<string, Func<TimingEvents, string, bool>> Parsers = new Dictionary<string, Func<TimingEvents, string, bool>>
        {
            ["TimyBackup"] = TimyBackup.ParseLine, ["TimyPcTimer"] = TimyPcTimer.ParseLine, ["Tdc4000"] = Tdc4000.ParseLine,
            ["Tdc8000"] = Tdc8000.ParseLine, ["TdC8000_ShowJumping"] = TdC8000_ShowJumping.ParseLine, ["TdC8000_Speed"] = TdC8000_Speed.ParseLine,
            ["TimySpeed"] = TimySpeed.ParseLine, ["TimyLapTimer"] = TimyLapTimer.ParseLine, ["TimyParallelDiff"] = TimyParallelDiff.ParseLine,
            ["TimyTrackTimer"] = TimyTrackTimer.ParseLine, ["TimyTrainingRef"] = TimyTrainingRef.ParseLine, ["CometStopwatch"] = CometStopwatch.ParseLine,
            ["CometMemotimer"] = CometMemotimer.ParseLine, ["Opti"] = Opti.ParseLine, ["Asc3"] = Asc3.ParseLine, ["Mt1"] = Mt1.ParseLine,
            ["Cp540"] = evdaro.Communication.Timing.TagHeuer.Cp540.ParseLine,
            ["TransponderManager"] = evdaro.Communication.Timing.Evdaro.TransponderManager.ParseLine,
            ["Orbits"] = evdaro.Communication.Timing.MyLaps.Orbits.ParseLine,
        };

        [Theory]
        [InlineData("TimyBackup", "n00123")]
        [InlineData("TimyPcTimer", " 001")]
        [InlineData("Tdc4000", "001 P  ")]
        [InlineData("Tdc8000", "S01")]
        [InlineData("TdC8000_ShowJumping", "Iabcd FO  +4.00")]
        [InlineData("TdC8000_Speed", "I0008 VM")]
        [InlineData("TimySpeed", "cabcd kmh 0123.45 ")]
        [InlineData("TimyLapTimer", "*0001 zzzz 10:00:00.00")]
        [InlineData("TimyParallelDiff", "x0001 l   10:00:00.0000")]
        [InlineData("TimyTrackTimer", "T0001 M   10:00:00.0000")]
        [InlineData("TimyTrainingRef", "J0003 end")]
        [InlineData("CometStopwatch", "012X       1:23.4500")]
        [InlineData("CometMemotimer", "abcd    A  1:23.4500")]
        [InlineData("Opti", "1211\tx\t6.0")]
        [InlineData("Asc3", "DS0001")]
        [InlineData("Mt1", "1")]
        [InlineData("Cp540", "TN 0042 short")]
        [InlineData("TransponderManager", "Kanal;C1;7")]
        [InlineData("Orbits", "P,1234,z")]
        public void MalformedLinesAreRejected(string parser, string line)
        {
            Func<TimingEvents, string, bool> parse = Parsers[parser];
            TimingEvents events = new TimingEvents(null, null);
            EventLog log = new EventLog(events);
            Assert.False(parse(events, line));
            Assert.Empty(log.Lines);
        }

        [Fact]
        public void Tdc4000SkipsOnlyARepeatOfTheSameLapAndTime()
        {
            Assert.Equal(new[] { "Finished 1 10:00:00.000", "Finished 2 10:00:00.000" },
                Parse(Tdc4000.ParseLine, "001P    10:00:00.00   ", "002P    10:00:00.00   ", "002P    10:00:00.00   ").Lines);
        }

        [Fact]
        public void SelftimerTakesTheFirstLineAndSkipsARepeatedOne()
        {
            TimingEvents events = new TimingEvents(null, null);
            EventLog log = new EventLog(events);
            // The first line has no line before it.
            SelftimerSF3.ParseLine(events, "TimgA:   00:12:34.56    ", null);
            SelftimerSF3.ParseLine(events, "TimgA:   00:12:34.56    ", "TimgA:   00:12:34.56    \r");
            Assert.Single(log.Lines);
            Assert.StartsWith("Channel", log.Lines[0]);
        }

        [Theory]
        [InlineData(Devices.Alge_S3, CommunicationSettings.enumLayer.Serial, 9600, 7, 0)]
        [InlineData(Devices.Alge_Timy_PCTimer, CommunicationSettings.enumLayer.Serial, 9600, 8, 0)]
        [InlineData(Devices.DigitechTiming_Master, CommunicationSettings.enumLayer.Serial, 19200, 8, 0)]
        [InlineData(Devices.Matrix_Powertag, CommunicationSettings.enumLayer.Serial, 9600, 7, 0)]
        [InlineData(Devices.MyLaps_P3Protocol, CommunicationSettings.enumLayer.TcpClient, 9600, 8, 5403)]
        [InlineData(Devices.MyLaps_Orbits, CommunicationSettings.enumLayer.TcpClient, 9600, 8, 50000)]
        [InlineData(Devices.RaceResult_RaceResultSystem, CommunicationSettings.enumLayer.TcpClient, 9600, 8, 3601)]
        [InlineData(Devices.Macsha_All4One, CommunicationSettings.enumLayer.TcpClient, 9600, 8, 10002)]
        [InlineData(Devices.MyLaps_ToolkitTcpIpExporter, CommunicationSettings.enumLayer.TcpServer, 9600, 8, 3097)]
        public void DefaultSettingsPerDevice(Devices device, CommunicationSettings.enumLayer layer, int baud, int databits, int port)
        {
            TimingSettings s = new TimingSettings { Device = device };
            s.AppyDefaultSettings();
            Assert.Equal((layer, baud, databits), (s.Layer, s.SerialSettings.Baudrate, s.SerialSettings.Databits));
            if (layer == CommunicationSettings.enumLayer.TcpClient) Assert.Equal(port, s.TcpClientSettings.RemotePort);
            if (layer == CommunicationSettings.enumLayer.TcpServer) Assert.Equal(port, s.TcpServerSettings.LocalPort);
        }

        [Fact]
        public void SyncAndChannelStringsPerDevice()
        {
            Timing tdc = new Timing(new TimingSettings { Device = Devices.Alge_Tdc_8000 });
            Timing orbits = new Timing(new TimingSettings { Device = Devices.MyLaps_Orbits });
            Time t = new Time("10:00:01.5", true);
            Assert.Equal("#S" + t.ToAlgeTime(Precision.p1_1000), tdc.GetWaitForSyncTimeString(t));
            Assert.Equal("#T" + t.ToAlgeTime(Precision.p1_1000), tdc.GetSyncNowTimeString(t));
            Assert.Equal("", orbits.GetSyncNowTimeString(t));
            Assert.Equal("#f  12#C1##" + t.ToAlgeTime(Precision.p1_1000) + "#;@", tdc.GetChannelString("12", "C1", t));
            Assert.Equal("#IP1", tdc.GetChangePrinterStateString(true));
            Assert.Null(orbits.GetChangePrinterStateString(true));
        }

        [Fact]
        public void DeviceListsForTheSettingsControls()
        {
            string[] timys = Enum.GetNames(typeof(TimyDevices));
            Assert.Equal(timys.OrderBy(n => n), Timing.GetTimingDevicesUsb().OrderBy(n => n));
            Assert.Equal(timys.OrderBy(n => n), Timing.GetTimingDevices("Alge_Timy").OrderBy(n => n));
            Assert.DoesNotContain("Alge_S3", Timing.GetTimingDevices("Alge", "Alge_S3 Alge_Opti"));
            SupportedTimingDeviceFacade facade = SupportedTimingDeviceFacade.CreateForUsbOnly(Devices.Alge_Timy_Speed);
            Assert.Equal(Devices.Alge_Timy_Speed, facade.SelectedUsbDevice.Device);
            Assert.All(facade.SupportedUsbDevices, d => Assert.StartsWith("Alge_Timy", d.Device.ToString()));
            Assert.NotEmpty(facade.SupportedUsbDevices);
            string changed = null;
            facade.PropertyChanged += (o, e) => changed = e.PropertyName;
            facade.SelectedUsbDevice = facade.SupportedUsbDevices[0];
            Assert.Equal("SelectedUsbDevice", changed);
            Assert.Equal("ALGE Timy Speed", new TimingDevice(Devices.Alge_Timy_Speed).Name);
        }
    }
}
