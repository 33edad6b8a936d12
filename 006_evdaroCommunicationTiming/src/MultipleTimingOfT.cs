/*
 * Generic port aggregator. The base class holds ports of type T and their settings of type S, and
 * this class forwards each port's timing events through one TimingEvents object. RegisterEvents
 * and UnregisterEvents both walk the current Ports collection, so they must run over the same set
 * of ports for the handlers to be removed. Each forwarding handler stores the raising port in
 * TimingEvents.sender before raising the matching event.
 */
namespace evdaro.Communication.Timing
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Linq;

    using Competition;

    public class MultipleTiming<T, S> : MultipleCommunication<T, S> where T : Timing where S : TimingSettings
    {
        public TimingEvents TimingEvents { get; private set; }

        public MultipleTiming(S[] settings)
            : this(null, settings)
        {
        }

        public MultipleTiming(ISynchronizeInvoke wrapper, IList<S> settings)
            : base(wrapper, settings)
        {
            // Set after the base constructor has run, using the same wrapper and this aggregator
            // as owner.
            this.TimingEvents = new TimingEvents(wrapper, this);
        }

        public void AddPort(T port)
        {
        }

        public override void RegisterEvents()
        {
            base.RegisterEvents();
            // Calls the base version first and then attaches six handlers to each port.
            foreach (T port in this.Ports)
            {
                port.TimingEvents.Channel += OnPortChannel;
                port.TimingEvents.Passing += OnPortPassing;
                port.TimingEvents.BibStaged += OnPortBibStaged;
                port.TimingEvents.BibTimeFinished += OnPortBibTimeFinished;
                port.TimingEvents.Speed += OnPortSpeed;
                port.TimingEvents.ChannelStatesReceived += OnChannelStatesReceived;
            }
        }

        public override void UnregisterEvents()
        {
            base.UnregisterEvents();
            foreach (T port in this.Ports)
            {
                // Method-group removal detaches the same handlers that RegisterEvents attached to
                // each port.
                port.TimingEvents.Channel -= OnPortChannel;
                port.TimingEvents.Passing -= OnPortPassing;
                port.TimingEvents.BibStaged -= OnPortBibStaged;
                port.TimingEvents.BibTimeFinished -= OnPortBibTimeFinished;
                port.TimingEvents.Speed -= OnPortSpeed;
                port.TimingEvents.ChannelStatesReceived -= OnChannelStatesReceived;
            }
        }

        private void OnChannelStatesReceived(object sender, ChannelStatesEventArgs e)
        {
            // Written just before the event is raised, so handlers that read sender see the port
            // of this event.
            this.TimingEvents.sender = sender;
            this.TimingEvents.OnChannelStatesReceived(e);
        }

        private void OnPortSpeed(object sender, SpeedEventArgs e)
        {
            this.TimingEvents.sender = sender;
            this.TimingEvents.OnSpeed(e);
        }

        private void OnPortPassing(object sender, PassingEventArgs e)
        {
            this.TimingEvents.sender = sender;
            this.TimingEvents.OnPassing(e);
        }

        private void OnPortBibTimeFinished(object sender, int bib, Time time)
        {
            this.TimingEvents.sender = sender;
            this.TimingEvents.OnBibFinished(bib, time);
        }

        private void OnPortBibStaged(object sender, int bib, StageTypes e)
        {
            this.TimingEvents.sender = sender;
            this.TimingEvents.OnBibStaged(bib, e);
        }

        private void OnPortChannel(object sender, ChannelEventArgs e)
        {
            this.TimingEvents.sender = sender;
            this.TimingEvents.OnChannel(e);
        }

        public bool AllAreAlgeTimingDevice
        {
            get
            {
                // Treats Alge and Microgate devices alike, and returns true when PortSettings is
                // empty.
                foreach (S setting in this.PortSettings)
                {
                    if (!(setting.IsAlgeDevice || setting.IsMicrogateDevice))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public void PrintLine(string line)
        {
            // Forwards the line to each port in the order of Ports.
            foreach (T port in this.Ports)
            {
                port.PrintLine(line);
            }
        }
    }
}
