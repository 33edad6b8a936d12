using System;
using evdaro.Competition;
using QuariRex.Communication;
using Xunit;
using static QuariRex.Tests.CommandBuilderTests;

namespace QuariRex.Tests
{
    /// <summary>
    /// The software countdown's ticks at chosen times before and after the start, with the
    /// default settings: horn at 10 s, relay impulse at 5 s, cadence in the last 3 s.
    /// </summary>
    public class CountdownTests
    {
        private readonly CountdownController countdown = new CountdownController(new SoftwareCountdownSettings(), Clock());
        private Time target;

        private CountdownState At(double secondsToStart)
        {
            return countdown.Tick(target.AddSeconds((float)-secondsToStart));
        }

        private void AssertState(CountdownState state, int countdown, THorn horn, bool relais, PStartState signal)
        {
            Assert.Equal(countdown, (int)state.Countdown.TotalSeconds);
            Assert.Equal(horn, state.Horn);
            Assert.Equal(relais, state.Relais);
            Assert.Equal(signal, state.Signal);
        }

        public CountdownTests()
        {
            countdown.UpdateCountdownTarget(20, 7);
            // The target is on a whole second; the first tick tells it (counting shows one more).
            Time now = Time.FromDateTime(DateTime.Now);
            CountdownState first = countdown.Tick(now);
            target = now + first.Countdown - Time.FromSeconds(1);
            Assert.Equal(0, target.Fractions);
            Assert.Equal(7, first.Bib);
        }

        [Fact]
        public void HornAndRelayFollowTheCadenceToTheStart()
        {
            AssertState(At(10.5), 11, THorn.Off, false, PStartState.StartRunning);
            AssertState(At(9.9), 10, THorn.OutputCond, false, PStartState.StartRunning);
            // The pre-start horn lasts half a second.
            AssertState(At(9.3), 10, THorn.Off, false, PStartState.StartRunning);
            AssertState(At(4.9), 5, THorn.Off, true, PStartState.StartRunning);
            // The relay impulse lasts one second.
            AssertState(At(3.8), 4, THorn.Off, false, PStartState.StartRunning);
            AssertState(At(2.9), 3, THorn.OutputCond, false, PStartState.HornStartCond);
            AssertState(At(2.3), 3, THorn.Off, false, PStartState.HornStartCond);
            AssertState(At(1.9), 2, THorn.OutputCond, false, PStartState.HornStartCond);
            AssertState(At(0.9), 1, THorn.OutputCond, false, PStartState.HornStartCond);
            // Zero: the start horn and the relay; both end after their durations.
            AssertState(At(-0.05), 0, THorn.Output, true, PStartState.HornStart);
            AssertState(At(-0.8), 0, THorn.Output, true, PStartState.HornStart);
            AssertState(At(-1.2), 0, THorn.Off, false, PStartState.HornStart);
        }

        [Fact]
        public void AfterTheDelayTheNextCountdownStarts()
        {
            At(0.5);
            At(-0.05);
            CountdownState restarted = At(-3.1);
            Assert.Equal(PStartState.StartRunning, restarted.Signal);
            // The next start is the interval after the last one.
            Assert.Equal(17, (int)At(-3.2).Countdown.TotalSeconds);
        }
    }
}
