// Stand-in for the MyLaps SDK (MylapsSDK.dll: MylapsSDK.Objects, MylapsSDK.MylapsSDKLibrary,
// MylapsSDK.Containers), written from what evdaro.Timing's X2 and MyLapsX2Connection call.
// An MTA reaches only a StandInServer started in this process (a test plays the X2 server there);
// notifications are queued and handed to the handlers by SDK.ProcessMessageQueue, on its caller's thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MylapsSDK.MylapsSDKLibrary;

namespace MylapsSDK.MylapsSDKLibrary
{
    public enum SDKLibraryType { AMB }
    public enum MDP_NOTIFY_TYPE { eCREATED, LIVE }
    public enum CONNECTIONSTATE
    {
        CONNECTIONSTATE_DETERMINED, CONNECTIONSTATE_RETRYING_CONNECT_TO_MERGE, CONNECTIONSTATE_INITIALIZING_FINISHLINE,
        CONNECTIONSTATE_CONNECTING, CONNECTIONSTATE_INITIALIZING_BASIC, CONNECTIONSTATE_INITIALIZING_TOD,
        CONNECTIONSTATE_INITIALIZING_CHANNELS, CONNECTIONSTATE_INITIALIZING_LOOPS, CONNECTIONSTATE_NEEDS_RECONNECT,
        EXPORTERCONNECTED,
    }
    public enum MTAOBJECTDATA
    {
        MTADATAID_TRANSPONDERS, MTADATAID_TRANSPONDERGROUPS, MTADATAID_LOOPS, MTADATAID_COMPETITORS,
        OBJECT_TRANSPONDERDATA, OBJECT_TRANSPONDERGROUPDATA, OBJECT_LOOPDATA, OBJECT_COMPETITORDATA,
    }
    public enum MTAEVENTDATA { MTAEVENTDATA_PASSINGS, EVENT_PASSINGDATA }
}

namespace MylapsSDK.Containers
{
    public class Container<T, TOwner>
    {
        internal readonly List<T> Items = new List<T>();
        public event Action<MDP_NOTIFY_TYPE, List<T>, TOwner> NotifyHandlers;
        internal void Notify(MDP_NOTIFY_TYPE type, List<T> items, TOwner owner) => NotifyHandlers?.Invoke(type, items, owner);
    }
}

namespace MylapsSDK.Objects
{
    using MylapsSDK.Containers;

    public class Transponder { public long ID { get; set; } public string Label { get; set; } }
    public class TransponderGroup { }
    public class Loop { public long ID { get; set; } public string Name { get; set; } }
    public class Competitor { public string Number { get; set; } public long TransponderID { get; set; } }
    public class DriverInfo { public int DriverID { get; set; } }
    public class Passing { public long TransponderID { get; set; } public long LoopID { get; set; } public DateTime TimeOfDayAsDateTime { get; set; } }

    public class TransponderContainer : Container<Transponder, MTA> { public Transponder Find(long id) => Items.Find(t => t.ID == id); }
    public class TransponderGroupContainer : Container<TransponderGroup, MTA> { }
    public class LoopContainer : Container<Loop, MTA> { public Loop Find(long id) => Items.Find(l => l.ID == id); }
    public class CompetitorContainer : Container<Competitor, MTA>
    {
        public Competitor FindTransponderOwner(Transponder transponder) => transponder == null ? null : Items.Find(c => c.TransponderID == transponder.ID);
    }
    public class PassingContainer : Container<Passing, EventData> { }
    public class DriverInfoContainer { public DriverInfo LatestForTransponder(Transponder transponder) => null; }

    /// <summary>The X2 server of this process: what an MTA that connects to Host gets.</summary>
    public static class StandInServer
    {
        public static string Host, Username, Password;
        public static readonly List<Loop> Loops = new List<Loop>();
        internal static readonly List<MTA> Connected = new List<MTA>();

        public static void Start(string host, string username, string password)
        {
            Host = host; Username = username; Password = password;
        }

        /// <summary>A passing over a loop: every connected MTA with live passings gets it.</summary>
        public static void AddPassing(long transponderId, long loopId, DateTime timeOfDay)
        {
            lock (Connected)
                foreach (MTA mta in Connected)
                    mta.Live?.Passing(new Passing { TransponderID = transponderId, LoopID = loopId, TimeOfDayAsDateTime = timeOfDay });
        }

        public static void Stop()
        {
            Host = null;
            lock (Connected)
                foreach (MTA mta in Connected.ToArray())
                    mta.Disconnect();
        }
    }

    public class SDK : IDisposable
    {
        internal readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        public static SDK CreateSDK(string applicationId) => new SDK();
        public static SDK CreateSDK(SDKLibraryType type) => new SDK();
        public MTA CreateMTA() => new MTA(this);

        /// <summary>Runs the queued notifications; with wait it waits up to timeout for the first.</summary>
        public void ProcessMessageQueue(bool wait, TimeSpan timeout)
        {
            Action a;
            if (Queue.TryTake(out a, wait ? (int)timeout.TotalMilliseconds : 0))
                do a(); while (Queue.TryTake(out a));
        }

        public void Dispose() { }
    }

    public class MTA : IDisposable
    {
        readonly SDK sdk;
        internal EventData Live;
        internal MTA(SDK sdk) { this.sdk = sdk; }

        public event Action<bool, MTA> NotifyConnectHandlers;
        public event Action<CONNECTIONSTATE, MTA> NotifyConnectionStateHandlers;
        public TransponderContainer TransponderContainer { get; } = new TransponderContainer();
        public TransponderGroupContainer TransponderGroupContainer { get; } = new TransponderGroupContainer();
        public LoopContainer LoopContainer { get; } = new LoopContainer();
        public CompetitorContainer CompetitorContainer { get; } = new CompetitorContainer();

        public void SubscribeToObjectData(MTAOBJECTDATA data) { }
        public EventData CreateEventDataLive() => Live = new EventData(this);
        public DateTime GetUTCTimeAsDateTime() => DateTime.UtcNow;
        internal void Post(Action a) => sdk.Queue.Add(a);

        /// <summary>Succeeds only against a started StandInServer with the same host and login.</summary>
        public void Connect(string host, string username, string password)
        {
            bool ok = host == StandInServer.Host && username == StandInServer.Username && password == StandInServer.Password;
            if (ok)
            {
                lock (StandInServer.Connected) StandInServer.Connected.Add(this);
                List<Loop> loops = new List<Loop>(StandInServer.Loops);
                Post(() => { LoopContainer.Items.AddRange(loops); LoopContainer.Notify(MDP_NOTIFY_TYPE.eCREATED, loops, this); });
                Post(() => NotifyConnectionStateHandlers?.Invoke(CONNECTIONSTATE.CONNECTIONSTATE_DETERMINED, this));
            }
            Post(() => NotifyConnectHandlers?.Invoke(ok, this));
        }

        public void Disconnect()
        {
            lock (StandInServer.Connected)
                if (!StandInServer.Connected.Remove(this)) return;
            Post(() => NotifyConnectHandlers?.Invoke(false, this));
        }

        public void Dispose() { lock (StandInServer.Connected) StandInServer.Connected.Remove(this); }
    }

    public class EventData
    {
        internal EventData(MTA mta) { MTA = mta; }
        public MTA MTA { get; }
        public PassingContainer PassingContainer { get; } = new PassingContainer();
        public DriverInfoContainer DriverInfoContainer { get; } = new DriverInfoContainer();
        bool subscribed;
        public void SubscribeToEventData(MTAEVENTDATA data, int fromIndex) => subscribed = true;
        public void SubscribeToEventData(MTAEVENTDATA data, int fromIndex, bool withHistory) => subscribed = true;

        internal void Passing(Passing p)
        {
            if (!subscribed) return;
            List<Passing> list = new List<Passing> { p };
            // Both notify kinds the callers filter on: created records that are live.
            MTA.Post(() => { PassingContainer.Notify(MDP_NOTIFY_TYPE.eCREATED, list, this); PassingContainer.Notify(MDP_NOTIFY_TYPE.LIVE, list, this); });
        }
    }
}
