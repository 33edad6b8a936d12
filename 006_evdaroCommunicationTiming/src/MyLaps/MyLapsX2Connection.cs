/*
 * Runs a timing SDK session on a background task and turns its live passings into PassingEventArgs
 * on TimingEvents. Connect creates a cancellation source and starts a task that builds the SDK
 * objects, attaches callbacks, connects to the configured host and then pumps the SDK message
 * queue in 100 ms waits until cancelled. The callbacks and the pump report state through SetState,
 * which updates ConnectionState and raises PortConnectionStateChanged. Disconnect cancels the
 * source, waits up to one second for the task and marks the connection Disconnected.
 */
using evdaro.Competition;
using evdaro.Wpf;
using MylapsSDK.MylapsSDKLibrary;
using MylapsSDK.Objects;
using Competitor = MylapsSDK.Objects.Competitor;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace evdaro.Communication.Timing.MyLaps
{
    public class MyLapsX2Connection : NotifyPropertyChanged,ICommunication
    {
        TimingEvents _timingEvents;
        CancellationTokenSource _cts;
        Task _MylapsTask;
        enumConnectionState _Connectionstate;

        public TimingEvents TimingEvents
        {
            get => _timingEvents; set
            {
                _timingEvents = value;
            }
        }

        public enumConnectionState ConnectionState
        {
            get => _Connectionstate; set
            {
                _Connectionstate = value;
                OnPropertyChanged(nameof(ConnectionState));
            }
        }
        public event EventHandler<PortConnectionStateChangedEventArgs> PortConnectionStateChanged;

        public MyLapsX2Settings Settings { get; set; }

        /// <summary>
        /// Reads and writes through Settings, so it throws if Settings is null.
        /// </summary>
        public bool Enabled { get => Settings.Enabled; set => Settings.Enabled = value; }

        public MyLapsX2Connection(MyLapsX2Settings settings)
        {
            Settings = settings;
            // This connection owns the TimingEvents instance that OnPassing raises passings on.
            TimingEvents = new TimingEvents(null, this);

        }
        public void Reconnect()
        {
            // Stops the running loop, waiting up to a second, before a new task and cancellation
            // source are created.
            Disconnect();
            Connect();
        }

        /// <summary>
        /// Restarts the session when one is already running, then starts a new loop. The token
        /// passed to the Task only prevents a start that has not happened yet; Main itself polls
        /// the token source that was current when it started.
        /// </summary>
        public virtual void Connect()
        {
            if (_MylapsTask != null)
                Disconnect();

            SetState(enumConnectionState.Connecting);


            _cts = new CancellationTokenSource();
            // The task runs Main, which runs the whole SDK session in mylaps.
            _MylapsTask = new Task(Main, _cts.Token);
            _MylapsTask.Start();
        }


        private void SetState(enumConnectionState state)
        {
            ConnectionState = state;
            // The property is set first, which raises PropertyChanged, and then the event carries
            // the same state; both run on whichever thread calls SetState, including the
            // background task.
            PortConnectionStateChanged?.Invoke(this, new PortConnectionStateChangedEventArgs() { ConnectionState = state });
        }

        public virtual void Disconnect()
        {
            try
            {
                // Before the first Connect, _cts is null. The resulting exception is swallowed, so
                // Disconnect still ends in the Disconnected state.
                _cts.Cancel();

                // The loop checks for cancellation between 100 ms queue pumps, so it normally ends
                // within this wait. If it has not ended after one second, the task reference is
                // dropped anyway and the loop exits later on its own. Exceptions from Wait, such
                // as those from a faulted or cancelled task, are ignored.
                _MylapsTask?.Wait(1000);
            }
            catch (Exception) { }
            _MylapsTask = null;

            SetState(enumConnectionState.Disconnected);
        }

        void mylaps()
        {
            CancellationTokenSource cts = _cts;
            // The using block disposes the SDK once the loop returns, after the MTA disconnect
            // attempt.
            using (MylapsSDK.Objects.SDK sdk = MylapsSDK.Objects.SDK.CreateSDK("G06A1034"))
            {
                MTA mta = sdk.CreateMTA();

                // All callbacks and data subscriptions are attached before mta.Connect, so the
                // connect result and the first data find their handlers in place.
                mta.NotifyConnectHandlers += OnConnect;
                mta.NotifyConnectionStateHandlers += OnConnectionState;

                mta.TransponderContainer.NotifyHandlers += OnTransponders;
                mta.SubscribeToObjectData(MTAOBJECTDATA.OBJECT_TRANSPONDERDATA);

                mta.TransponderGroupContainer.NotifyHandlers += OnTransponderGroup;
                mta.SubscribeToObjectData(MTAOBJECTDATA.OBJECT_TRANSPONDERGROUPDATA);

                mta.LoopContainer.NotifyHandlers += OnLoop;
                mta.SubscribeToObjectData(MTAOBJECTDATA.OBJECT_LOOPDATA);

                mta.CompetitorContainer.NotifyHandlers += OnCompetitor;
                mta.SubscribeToObjectData(MTAOBJECTDATA.OBJECT_COMPETITORDATA);

                EventData eventData = mta.CreateEventDataLive();
                DateTime time = mta.GetUTCTimeAsDateTime();

                eventData.PassingContainer.NotifyHandlers += OnPassing;
                eventData.SubscribeToEventData(MTAEVENTDATA.EVENT_PASSINGDATA, 0);

                // Host and credentials are read from Settings at this point; later changes take
                // effect only on the next Connect.
                mta.Connect(Settings.Host, Settings.Username, Settings.Password);

                while (true)
                {
                    if (cts.IsCancellationRequested)
                    {
                        // Reported before the MTA disconnect, which can fail silently; the state
                        // is Disconnected either way.
                        SetState(enumConnectionState.Disconnected);
                        try
                        {
                            mta.Disconnect();
                        }
                        catch (Exception) { }

                        return;
                    }
                    // Waits up to 100 ms for SDK messages; this timeout bounds how long a
                    // cancellation request goes unnoticed.
                    sdk.ProcessMessageQueue(true, TimeSpan.FromMilliseconds(100));
                }
            }
        }

        void OnCompetitor(MDP_NOTIFY_TYPE notifytype, List<Competitor> competitors, MTA mta)
        {

        }

        void OnLoop(MDP_NOTIFY_TYPE notifytype, List<Loop> loops, MTA mta)
        {

        }

        void OnTransponderGroup(MDP_NOTIFY_TYPE notifytype, List<TransponderGroup> transpondergroups, MTA mta)
        {
        }

        void OnTransponders(MDP_NOTIFY_TYPE notifytype, List<Transponder> transponders, MTA mta)
        {

        }

        void OnDriverInfo(MDP_NOTIFY_TYPE notify_type, List<DriverInfo> driverInfoList, EventData eventData)
        {
        }

        void OnConnectionState(CONNECTIONSTATE state, MTA mta)
        {
            switch (state)
            {
                case CONNECTIONSTATE.EXPORTERCONNECTED:
                    // The session is already running on the SDK task; only the state is reported.
                    SetState(enumConnectionState.Connected);
                    break;

                default:
                    break;
            }
        }
        void OnConnect(bool success, MTA mta)
        {
            // A failed connect only changes the reported state; the pump loop keeps running until
            // it is cancelled.
            if (success)
            {
                SetState(enumConnectionState.Connected);
            }
            else
            {
                SetState(enumConnectionState.Disconnected);
            }
        }
        void OnPassing(MDP_NOTIFY_TYPE notifytype, List<Passing> passings, EventData eventData)
        {
            // Only LIVE notifications become passing events; other notification types are ignored.
            if (notifytype == MDP_NOTIFY_TYPE.LIVE)
                foreach (Passing pass in passings)
                {
                    Transponder transponder = eventData.MTA.TransponderContainer.Find(pass.TransponderID);
                    Competitor competitor = eventData.MTA.CompetitorContainer.FindTransponderOwner(transponder);
                    DriverInfo driverInfo = FindDriverInfo(transponder, eventData);

                    var loop = eventData.MTA.LoopContainer.Find(pass.LoopID);



                    // Fallbacks keep the event usable when lookups fail. The code is the
                    // transponder label or its numeric ID; the channel is the loop name or "Loop_"
                    // plus the ID (an unknown loop 3 gives "Loop_3"); the bib is the competitor
                    // number or empty.
                    PassingEventArgs args = new PassingEventArgs(transponder?.Label ?? pass.TransponderID.ToString())
                    {
                        Time = Time.FromDateTime(MakeTimeOfDayUnique(pass.TimeOfDayAsDateTime)),
                        Channel = loop?.Name ?? $"Loop_{pass.LoopID}",
                        Bib = competitor?.Number ?? "",
                    };
                    TimingEvents.OnPassing(args);
                }
        }

        DriverInfo FindDriverInfo(Transponder transponder, EventData eventData)
        {
            if (transponder == null)
                return null;

            // Returns a record only if its DriverID is positive; a missing record or a DriverID of
            // zero or less gives null.
            DriverInfo driverInfo = eventData.DriverInfoContainer.LatestForTransponder(transponder);
            if (driverInfo != null)
            {
                if (driverInfo.DriverID > 0)
                    return driverInfo;
            }
            return null;
        }

        DateTime MakeTimeOfDayUnique(DateTime time)
        {
            // Truncates to whole milliseconds, so 10:00:00.1234567 becomes 10:00:00.123. The
            // decimal division followed by the cast to long drops the sub-millisecond ticks, and
            // the new DateTime has Unspecified kind.
            return new DateTime((long)(time.Ticks / (decimal)TimeSpan.TicksPerMillisecond) * TimeSpan.TicksPerMillisecond);
        }

        void Main()
        {
            mylaps();
        }
    }
}
