/*
 * Combines several timing ports into one source of events. Each TimingSettings entry gets its own
 * Timing port, and the events of every port are forwarded through this class's shared TimingEvents
 * object. InitializePorts builds the ports and can be rerun to replace them: it unregisters and
 * disconnects the old ports before new ones are created and subscribed. Each forwarding handler
 * first records the sending port in TimingEvents.sender, so listeners can tell the ports apart.
 */
using System;
using System.Collections.Generic;
using evdaro.Communication;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
	public class MultipleTiming : MultipleCommunication
	{
		public IList<TimingSettings> TimingSettings;
		public TimingEvents TimingEvents;
        public Timing[] TimingPorts { get; set; }

		/// <summary>
		/// A null synchronization wrapper is passed on, and the array serves as the IList of
		/// settings.
		/// </summary>
		public MultipleTiming(TimingSettings[] settings)
            : this(null, settings)
		{
		}

		public MultipleTiming(System.ComponentModel.ISynchronizeInvoke wrapper, IList<TimingSettings> settings)
		{
			SynchronizationObject = wrapper;
			TimingEvents = new TimingEvents(wrapper, this);
			TimingSettings = settings;
			// Ports are built as the last step, so the TimingEvents object already exists when
			// port events start being forwarded.
			InitializePorts();
		}
		
		public void InitializePorts()
		{			
			//remove any existing channels
			if (TimingPorts != null)
			{
				// Must run while TimingPorts still holds the old ports, because it walks that
				// array to detach the handlers.
				UnregisterEvents();
				foreach (Timing port in TimingPorts)
					port.Disconnect();
				Ports.Clear();
			}

			//create new channels
			TimingPorts = new Timing[TimingSettings.Count];
			// One port is created per settings entry, in list order, and an empty settings list
			// yields no ports.
			for (int i = 0; i < TimingPorts.Length; ++i)
			{
				Timing p = new Timing(SynchronizationObject, TimingSettings[i]);
				TimingPorts[i] = p;

			}
			//add to collection
			Ports.AddRange(TimingPorts);
			//register events
			RegisterEvents();
		}

		public override void RegisterEvents()
		{
			base.RegisterEvents();
			foreach (Timing port in TimingPorts)
			{
				port.TimingEvents.Channel += new EventHandler<ChannelEventArgs>(TimingEvents_Channel);
				port.TimingEvents.Passing += new EventHandler<PassingEventArgs>(TimingEvents_Passing);
				port.TimingEvents.BibStaged += new BibStagedEventHandler(TimingEvents_BibStaged);
				port.TimingEvents.BibTimeFinished += new BibTimeEventHandler(TimingEvents_BibTimeFinished);
				port.TimingEvents.Speed += new EventHandler<SpeedEventArgs>(TimingEvents_Speed);
				port.TimingEvents.ChannelStatesReceived += new EventHandler<ChannelStatesEventArgs>(TimingEvents_ChannelStatesReceived);
			}
		}

		public override void UnregisterEvents()
		{
			base.UnregisterEvents();
			foreach (Timing port in TimingPorts)
			{
				// Removal with a new delegate still detaches the handler, because delegates
				// compare equal by target and method.
				port.TimingEvents.Channel -= new EventHandler<ChannelEventArgs>(TimingEvents_Channel);
				port.TimingEvents.Passing -= new EventHandler<PassingEventArgs>(TimingEvents_Passing);
				port.TimingEvents.BibStaged -= new BibStagedEventHandler(TimingEvents_BibStaged);
				port.TimingEvents.BibTimeFinished -= new BibTimeEventHandler(TimingEvents_BibTimeFinished);
				port.TimingEvents.Speed -= new EventHandler<SpeedEventArgs>(TimingEvents_Speed);
				port.TimingEvents.ChannelStatesReceived -= new EventHandler<ChannelStatesEventArgs>(TimingEvents_ChannelStatesReceived);						
			}
		}

		void TimingEvents_ChannelStatesReceived(object sender, ChannelStatesEventArgs e)
		{
			// sender is one shared field that each forwarded event overwrites, so it identifies
			// the port of the event being raised right now.
			TimingEvents.sender = sender;
			TimingEvents.OnChannelStatesReceived(e);
		}

		void TimingEvents_Speed(object sender, SpeedEventArgs e)
		{
			TimingEvents.sender = sender;
			TimingEvents.OnSpeed(e);
		}

		void TimingEvents_Passing(object sender, PassingEventArgs e)
		{
			TimingEvents.sender = sender;
			TimingEvents.OnPassing(e);
		}

		void TimingEvents_BibTimeFinished(object sender, int bib, Time time)
		{
			TimingEvents.sender = sender;
			TimingEvents.OnBibFinished(bib, time);
		}

		void TimingEvents_BibStaged(object sender, int bib, StageTypes selection)
		{
			TimingEvents.sender = sender;
			TimingEvents.OnBibStaged(bib, selection);
		}

		void TimingEvents_Channel(object sender, ChannelEventArgs e)
		{
			TimingEvents.sender = sender;
			TimingEvents.OnChannel(e);
		}

		public bool AllAreAlgeTimingDevice
		{
			get
			{
				// Returns true for an empty settings list and false at the first entry that is not
				// an Alge device.
				foreach (var item in TimingSettings)
					if (!item.IsAlgeDevice)
						return false;
				return true;
			}
		}

		public void PrintLine(string line)
		{
			// Sends the same line to each port in turn.
			foreach (var port in TimingPorts)
				port.PrintLine(line);
		}

	}
}
