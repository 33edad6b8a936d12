using System;
using evdaro.Competition;
using Xunit;

namespace evdaro.Tests
{
    public class TimeTests
    {
        [Fact]
        public void ParsesFormatsAndComputesRunTimes()
        {
            var start = new Time("10:00:00.1234", true);
            var finish = new Time("10:01:02.3456", true);
            Assert.Equal(360001234, start.Value);
            Time run = finish - start;
            Assert.Equal("1:02.22", run.ToRuntime(Precision.p1_100));
            Assert.Equal("10:01:02.345", finish.ToString(Precision.Milliseconds, true));
            // Equal times are one key.
            Assert.Single(new System.Collections.Generic.HashSet<Time> { start, new Time("10:00:00.1234", true) });
            // Unix time keeps the time of day, as FromUnixTime does.
            Assert.Equal(3723u, Time.FromUnixTime(3723).ToUnixTime());
        }

        [Fact]
        public void RaceResultFormatsShowTheSign()
        {
            Assert.Equal("-5", evdaro.Scriban.Functions.DateTimeFunctions.FormatRaceResult(TimeSpan.FromSeconds(-5), "+s"));
            Assert.Equal("+5", evdaro.Scriban.Functions.DateTimeFunctions.FormatRaceResult(TimeSpan.FromSeconds(5), "+s"));
            Assert.Equal("", evdaro.Scriban.Functions.DateTimeFunctions.FormatRaceResult(TimeSpan.FromSeconds(-5), "s"));
        }

        [Fact]
        public void RoundingModesAndAliases()
        {
            var time = new Time(123456);
            time.Round(RoundingMode.Round, Precision.Hundredths);
            Assert.Equal(123500, time.Value);
            var up = new Time(123401);
            up.Round(RoundingMode.RoundUp, Precision.p1_10);
            Assert.Equal(124000, up.Value);
            Assert.Equal(Precision.p1_1, Precision.Seconds);
            Assert.Equal(RoundingMode.Trim, RoundingMode.Truncated);
            Assert.Equal(12300, new Time(12345, Precision.p1_100).Value);
        }

        [Fact]
        public void ConverterTurnsTextIntoTime()
        {
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(Time));
            var time = (Time)converter.ConvertFrom("0:00:05.5");
            Assert.Equal(55000, time.Value);
        }

        [Fact]
        public void ClockKeepsItsOffsetToTheComputer()
        {
            try
            {
                Clock.Set(DateTime.Now.AddHours(-1));
                var diff = DateTime.Now - Clock.CurrentDateTime;
                Assert.InRange(diff.TotalMinutes, 59.9, 60.1);
                Clock.Reset();
                Assert.InRange((DateTime.Now - Clock.CurrentDateTime).TotalSeconds, -1, 1);
            }
            finally
            {
                Clock.Reset();
            }
        }

        [Fact]
        public void RanksAndSorting()
        {
            Assert.Equal("=3.", new Rank(3, true).ToString(true));
            Assert.Equal("", new Rank(0, true).ToString());
            var times = new System.Collections.Generic.List<Time> { new Time(300), null, new Time(100) };
            times.Sort(Sorter.SortTime);
            Assert.Equal(100, times[0].Value);
            Assert.Null(times[2]);
        }
    }
}
