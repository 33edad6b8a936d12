/*
 * Connects to a timing system through the MylapsSDK on a background task and raises each newly
 * created passing through TimingEvents. Connect starts the task, which builds the SDK objects,
 * attaches the notify handlers, connects and pumps the message queue until it is cancelled.
 * Disconnect cancels the task and waits for it. Every state change goes through
 * OnConnectionStateChanged, which updates the bindable ConnectionState and raises
 * PortConnectionStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

// Mylaps SDK 
using MylapsSDK.Containers;
using MylapsSDK.Objects;
using MylapsSDK.MylapsSDKLibrary;


namespace evdaro.Communication.Timing.MyLaps
{
	public class X2 : evdaro.Wpf.NotifyPropertyChanged, ICommunication
	{
		#region Fields
		TimingEvents timingEvents;
		CancellationTokenSource sdkCancelationToken;
		Task sdkTask;
		enumConnectionState connectionState;
		MyLapsX2Settings settings;
		#endregion

		#region Properties
		public TimingEvents TimingEvents
		{
			get { return timingEvents; }
			set { timingEvents = value; }
		}
		public enumConnectionState ConnectionState 
		{ 
			get
			{
				return connectionState;
			}
			set
			{
				connectionState = value;
				OnPropertyChanged(nameof(ConnectionState));
			}
		}
		public event EventHandler<PortConnectionStateChangedEventArgs> PortConnectionStateChanged;
		public MyLapsX2Settings Settings
		{
			get { return settings; }
			set { settings = value; }
		}
		/// <summary>
		/// Reads and writes the settings object directly, so Settings must be set before this is
		/// used.
		/// </summary>
		public bool Enabled
		{
			get { return Settings.Enabled; }
			set { Settings.Enabled = value; }
		}
		#endregion

		#region Constructors
		public X2(MyLapsX2Settings settings)
		{
			this.Settings = settings;
			timingEvents = new TimingEvents(null, this);
		}
		#endregion

		#region Methods
		public void Reconnect()
		{
			this.Disconnect();
			this.Connect();
		}
		/// <summary>
		/// Any running task is stopped first, so only one SDK loop runs per instance.
		/// </summary>
		public virtual void Connect()
		{
			if (sdkTask != null)
			{
				this.Disconnect();
			}
			this.OnConnectionStateChanged(enumConnectionState.Connecting);

			this.sdkCancelationToken = new CancellationTokenSource();
			sdkTask = new Task(SdkTask, this.sdkCancelationToken.Token);
			sdkTask.Start();
		}
		/// <summary>
		/// Sets the property first, so PropertyChanged fires before PortConnectionStateChanged
		/// subscribers run.
		/// </summary>
		private void OnConnectionStateChanged(enumConnectionState state)
		{
			ConnectionState = state;
			this.PortConnectionStateChanged?.Invoke(this, new PortConnectionStateChangedEventArgs()
			{
				ConnectionState = state,
			});
		}
		/// <summary>
		/// Signals the loop and waits up to one second, then drops the task reference even if the
		/// task has not ended. Before any Connect the token is null; the resulting exception is
		/// swallowed, so the state still becomes Disconnected.
		/// </summary>
		public virtual void Disconnect()
		{
			try
			{
				this.sdkCancelationToken.Cancel();
				sdkTask?.Wait(1000);
			}
			catch (Exception)
			{
			}
			sdkTask = null;
			this.OnConnectionStateChanged(enumConnectionState.Disconnected);
		}
		/// <summary>
		/// Runs on the background task. Both using blocks dispose the MTA and the SDK once the loop
		/// returns.
		/// </summary>
		private void Sdk()
		{
			var cancellationToken = this.sdkCancelationToken.Token;
			using (var sdk = SDK.CreateSDK(SDKLibraryType.AMB))
			using (var mta = sdk.CreateMTA())
			{
				mta.NotifyConnectHandlers += OnNotifyConnect;
				mta.NotifyConnectionStateHandlers += OnNotifyConnectionState;

				var transponderContainer = mta.TransponderContainer;
				transponderContainer.NotifyHandlers += onNotifyTransponder;
				mta.SubscribeToObjectData(MTAOBJECTDATA.MTADATAID_TRANSPONDERS);

				var transponderGroupContainer = mta.TransponderGroupContainer;
				transponderGroupContainer.NotifyHandlers += onNotifyTransponderGroup;
				mta.SubscribeToObjectData(MTAOBJECTDATA.MTADATAID_TRANSPONDERGROUPS);

				var loopContainer = mta.LoopContainer;
				loopContainer.NotifyHandlers += onNotifyLoop;
				mta.SubscribeToObjectData(MTAOBJECTDATA.MTADATAID_LOOPS);

				var competitorContainer = mta.CompetitorContainer;
				competitorContainer.NotifyHandlers += onNotifyCompetitor;
				mta.SubscribeToObjectData(MTAOBJECTDATA.MTADATAID_COMPETITORS);

				// Passings come from live event data, and onNotifyPassing forwards only the
				// created ones.
				EventData eventData = mta.CreateEventDataLive();
				var utcTime = mta.GetUTCTimeAsDateTime();

				var passingContainer = eventData.PassingContainer;
				passingContainer.NotifyHandlers += onNotifyPassing;
				eventData.SubscribeToEventData(MTAEVENTDATA.MTAEVENTDATA_PASSINGS, 0, false);

				// Connect leaves the state at Connecting; only OnNotifyConnect, registered above,
				// moves it to Connected or Disconnected.
				mta.Connect(Settings.Host, Settings.Username, Settings.Password);

				// Cancellation is checked once per pass, and each pass gives the SDK message
				// processing a 100 ms timeout.
				while (true)
				{
					if (cancellationToken.IsCancellationRequested)
					{
						this.OnConnectionStateChanged(enumConnectionState.Disconnected);
						try
						{
							mta.Disconnect();
							return;
						}
						catch (Exception)
						{
							return;
						}
					}
					sdk.ProcessMessageQueue(true, TimeSpan.FromMilliseconds(100));
				}
			}
		}

		private void onNotifyCompetitor(MDP_NOTIFY_TYPE a, List<Competitor> b, MTA c)
		{
		}

		private void onNotifyLoop(MDP_NOTIFY_TYPE a, List<Loop> b, MTA c)
		{
		}

		private void onNotifyTransponderGroup(MDP_NOTIFY_TYPE a, List<TransponderGroup> b, MTA c)
		{
		}

		private void onNotifyTransponder(MDP_NOTIFY_TYPE a, List<Transponder> b, MTA c)
		{
		}

		private void onNotifyDriverInfo(MDP_NOTIFY_TYPE a, List<DriverInfo> b, EventData c)
		{
		}

		/// <summary>
		/// Only a reconnect request triggers any action: it calls Connect, which stops the current
		/// task and starts a new one. All other states are ignored.
		/// </summary>
		private void OnNotifyConnectionState(CONNECTIONSTATE a, MTA b)
		{
			switch (a)
			{
				case CONNECTIONSTATE.CONNECTIONSTATE_DETERMINED:
				case CONNECTIONSTATE.CONNECTIONSTATE_RETRYING_CONNECT_TO_MERGE:
				case CONNECTIONSTATE.CONNECTIONSTATE_INITIALIZING_FINISHLINE:
				case CONNECTIONSTATE.CONNECTIONSTATE_CONNECTING:
				case CONNECTIONSTATE.CONNECTIONSTATE_INITIALIZING_BASIC:
				case CONNECTIONSTATE.CONNECTIONSTATE_INITIALIZING_TOD:
				case CONNECTIONSTATE.CONNECTIONSTATE_INITIALIZING_CHANNELS:
				case CONNECTIONSTATE.CONNECTIONSTATE_INITIALIZING_LOOPS:
					break;
				case CONNECTIONSTATE.CONNECTIONSTATE_NEEDS_RECONNECT:
					this.Connect();
					break;
			}
		}

		private void OnNotifyConnect(bool a, MTA b)
		{
			if (a)
			{
				this.OnConnectionStateChanged(enumConnectionState.Connected);
			}
			else
			{
				this.OnConnectionStateChanged(enumConnectionState.Disconnected);
			}
		}

		/// <summary>
		/// Only eCREATED notifications are forwarded; other notify types are ignored.
		/// </summary>
		private void onNotifyPassing(MDP_NOTIFY_TYPE a, List<Passing> b, EventData c)
		{
			if (a == MDP_NOTIFY_TYPE.eCREATED)
			{
				onNotifyPassingCreated(b, c);
			}
		}

		/// <summary>
		/// Falls back to the transponder id when the transponder is not found, to "Loop &lt;id&gt;"
		/// when the loop is not found, and to an empty bib when there is no owner. For example, a
		/// passing on unknown loop 3 gets the channel "Loop 3".
		/// </summary>
		private void onNotifyPassingCreated(List<Passing> passings, EventData c)
		{
			foreach (var passing in passings)
			{
				var transponder = c.MTA.TransponderContainer.Find(passing.TransponderID);
				var driverInfo = this.GetLatestDriverInfo(transponder, c);
				var competitor = c.MTA.CompetitorContainer.FindTransponderOwner(transponder);
				var loop = c.MTA.LoopContainer.Find(passing.LoopID);

				var e = new PassingEventArgs(transponder?.Label ?? passing.TransponderID.ToString())
				{
					Time = evdaro.Competition.Time.FromDateTime(ToMilliseconds(passing.TimeOfDayAsDateTime)),
					Channel = loop?.Name ?? string.Format("Loop {0}", passing.LoopID),
					Bib = competitor?.Number ?? "",
				};
				this.TimingEvents.OnPassing(e);
			}
		}
		/// <summary>
		/// Returns the latest driver info only when its DriverID is positive; otherwise, or for a
		/// null transponder, it returns null.
		/// </summary>
		DriverInfo GetLatestDriverInfo(Transponder transponder, EventData eventData)
		{
			if (transponder == null)
				return null;
			var driverInfo = eventData.DriverInfoContainer.LatestForTransponder(transponder);
			if (driverInfo != null)
			{
				if (driverInfo.DriverID > 0)
					return driverInfo;
			}
			return null;
		}
		/// <summary>
		/// Drops sub-millisecond ticks by truncating: 12,345,678 ticks become 1234.5678, then 1234,
		/// then 12,340,000. The result has Unspecified kind.
		/// </summary>
		DateTime ToMilliseconds(DateTime a)
		{
			return new DateTime((long)(a.Ticks / (decimal)10000) * 10000);
		}
		private void SdkTask()
		{
			this.Sdk();
		}
		#endregion
	}
}
