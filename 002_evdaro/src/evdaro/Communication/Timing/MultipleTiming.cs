/*
 * Combines several Timing ports, each built by the base class from one settings entry, behind one
 * TimingEvents instance. RegisterEvents subscribes a private handler to six events of each current
 * port. Each handler stores the port's sender on the shared TimingEvents and then calls the
 * matching raise method there, so listeners attach once instead of once per port. UnregisterEvents
 * removes the same handlers and should be paired with RegisterEvents.
 */
using System.Collections.Generic;
using System.ComponentModel;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Represents multiple instances of <see cref="Timing"/>.
    /// </summary>
    /// <remarks>Use this if you need to split a large startlist to use multiple timings.</remarks>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="S"></typeparam>
    public class MultipleTiming<T, S> : MultipleCommunication<T, S> where T : Timing where S : TimingSettings
    {
        private TimingEvents timingEvents;
        /// <summary>
        /// Gets the TimingEvents instance raising events.
        /// </summary>
        public TimingEvents TimingEvents
        {
            get { return timingEvents; }
            private set { timingEvents = value; }
        }

        /// <summary>
        /// An array satisfies IList&lt;S&gt;, and passing null means no synchronizing wrapper is
        /// used, so TimingEvents also receives null.
        /// </summary>
        public MultipleTiming(S[] settings) : this(null, settings) { }
        public MultipleTiming(ISynchronizeInvoke wrapper, IList<S> settings) : base(wrapper, settings)
        {
            // This is created after the base constructor has run, and it receives this instance as
            // its source.
            TimingEvents = new TimingEvents(wrapper, this);
        }

        public void AddPort(T port)
        {
        }

        #region Events
        public override void RegisterEvents()
        {
            base.RegisterEvents();
            // Only ports that exist at this moment are subscribed, so ports created later are not
            // wired until RegisterEvents runs again.
            foreach (var t in Ports)
            {
                t.TimingEvents.Channel += Port_Channel;
                t.TimingEvents.Passing += Port_Passing;
                t.TimingEvents.BibStaged += Port_BibStaged;
                t.TimingEvents.BibTimeFinished += Port_BibTimeFinished;
                t.TimingEvents.Speed += Port_Speed;
                t.TimingEvents.ChannelStatesReceived += Port_ChannelStatesReceived;
            }
        }
        public override void UnregisterEvents()
        {
            base.UnregisterEvents();
            // Removes the same method groups added above, so unregistering twice, or without
            // registering first, leaves no handlers behind and raises no error.
            foreach (var t in Ports)
            {
                t.TimingEvents.Channel -= Port_Channel;
                t.TimingEvents.Passing -= Port_Passing;
                t.TimingEvents.BibStaged -= Port_BibStaged;
                t.TimingEvents.BibTimeFinished -= Port_BibTimeFinished;
                t.TimingEvents.Speed -= Port_Speed;
                t.TimingEvents.ChannelStatesReceived -= Port_ChannelStatesReceived;
            }
        }

        private void Port_ChannelStatesReceived(object sender, ChannelStatesEventArgs e)
        {
            // sender is one shared field, overwritten by whichever port fired last, and it is set
            // before the forward so it is already in place during that call.
            TimingEvents.sender = sender;
            TimingEvents.OnChannelStatesReceived(e);
        }

        private void Port_Speed(object sender, SpeedEventArgs e)
        {
            TimingEvents.sender = sender;
            TimingEvents.eea(e);
        }

        private void Port_Passing(object sender, PassingEventArgs e)
        {
            TimingEvents.sender = sender;
            TimingEvents.eee(e);
        }

        private void Port_BibTimeFinished(object sender, int bib, Time time)
        {
            TimingEvents.sender = sender;
            TimingEvents.OnBibFinished(bib, time);
        }

        private void Port_BibStaged(object sender, int bib, StageTypes stage)
        {
            TimingEvents.sender = sender;
            TimingEvents.edu(bib, stage);
        }

        private void Port_Channel(object sender, ChannelEventArgs e)
        {
            TimingEvents.sender = sender;
            TimingEvents.OnChannel(e);
        }
        #endregion

        /// <summary>
        /// Tests if all TimingSettings have an Alge device enabled.
        /// </summary>
        public bool AllAreAlgeTimingDevice
        {
            get
            {
                // Returns true for an empty settings list; with two Alge entries followed by one
                // other device, the check returns false at the third entry.
                foreach (S t in PortSettings) if (!t.IsAlgeDevice) return false;
                return true;
            }
        }

        public void PrintLine(string line)
        {
            // Sends the same line to each port in turn, with no merging or filtering.
            foreach (var t in Ports) t.PrintLine(line);
        }
    }
}
