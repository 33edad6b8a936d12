/*
 * Listens to a multi-device timing port and a Timy USB device and turns their channel, passing and
 * speed events into two outputs: record impulses and evaluation markers. Both devices feed the
 * same handlers, which filter by the configured record and evaluation channel text. Raw lines from
 * either device are passed to the camera manager for forwarding and command parsing. The first
 * Initialize call creates and wires the devices, and later calls reconnect them. With the Timy
 * checksum option on, channel-state reports start and stop recording directly.
 */
using System;
using System.Collections.Generic;
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.Communication.Timing;
using evdaro.Communication;
using evdaro.Communication.Timing.Usb;
using System.Linq;

namespace IDCam
{
    public class Timing
    {

        public MultipleTiming TimingPort;
        public AlgeTimy TimyUsb;
        System.ComponentModel.ISynchronizeInvoke dispatcher;
        public IDCamTimingSettings Settings { get; set; }

        CameraManager cameraManager;

        public event EventHandler<ChannelEventArgs> RecordImpulseReceived;

        public event EventHandler<EvaluationMarkerEventArgs> EvaluationMarkerImpulseReceived;

        /// <summary>
        /// Holds the times of memory-hold impulses, so that a later finish impulse with the same
        /// time value is ignored.
        /// </summary>
        List<Time> memoryImpulses = new List<Time>();

        public Timing(System.ComponentModel.ISynchronizeInvoke dispatcher, IDCamTimingSettings settings, CameraManager cameraManager)
        {
            this.dispatcher = dispatcher;
            this.Settings = settings;
            this.cameraManager = cameraManager;
            Initialize();
        }

        public void Initialize()
        {
            // TimingPort serves as the first-call flag, so the devices are created and their
            // handlers attached only once.
            if (TimingPort == null)
            {
                TimingPort = new MultipleTiming(dispatcher, Settings.Timing);
                TimingPort.TimingEvents.Channel += new EventHandler<ChannelEventArgs>(TimingEvents_Channel);
                TimingPort.TimingEvents.Passing += new EventHandler<PassingEventArgs>(TimingEvents_Passing);
                TimingPort.TimingEvents.Speed += new EventHandler<SpeedEventArgs>(TimingEvents_Speed);
                TimingPort.LineReceived += Timing_LineReceived;

                TimyUsb = new AlgeTimy(dispatcher, Settings.TimyUsb, true);
                TimyUsb.TimingEvents.Channel += new EventHandler<ChannelEventArgs>(TimingEvents_Channel);
                TimyUsb.TimingEvents.Speed += new EventHandler<SpeedEventArgs>(TimingEvents_Speed);
                TimyUsb.LineReceived += new EventHandler<DataReceivedEventArgs>(TimyUsb_LineReceived);

                // The checksum option is read only at creation, so toggling it later does not
                // attach or detach these state handlers; the handler checks the option again on
                // each report.
                if (Settings.UseTimyPcTimerChecksum)
                {
                    TimingPort.TimingEvents.ChannelStatesReceived += new EventHandler<ChannelStatesEventArgs>(TimingEvents_ChannelStatesReceived);
                    TimyUsb.TimingEvents.ChannelStatesReceived += new EventHandler<ChannelStatesEventArgs>(TimingEvents_ChannelStatesReceived);
                }
            }
            else
            {
                // Later calls rerun port setup on the existing objects, reconnect the port with
                // the checksum command, and restart the Timy.
                TimingPort.InitializePorts();
                Connect();
                TimyUsb.Restart();
            }
        }

        void TimyUsb_LineReceived(object sender, DataReceivedEventArgs e)
        {
            OnLineReceived(e.Data);
        }

        void Timing_LineReceived(object sender, LineReceivedEventArgs e)
        {
            OnLineReceived(e.Line);
        }

        void OnLineReceived(string line)
        {
            // Every raw line is echoed to the output port when that setting is on, and then the
            // manager parses it for commands.
            if (cameraManager.Settings.ForwardTimingLinesToTimingOutputPort)
                cameraManager.AlgeOutputPort.SendEncapsulated(line);
            cameraManager.ParseCommandsFromLineReceived(line);
        }

        void TimingEvents_Speed(object sender, SpeedEventArgs e)
        {
            // Speed events match the evaluation channel setting as a whole string, ignoring case,
            // and not by containment as channel events do.
            if (e.Channel.ToLower() == Settings.EvaluationMarkerChannel.ToLower())
                OnSpeedEvaluationMarkerImpulseReceived(e);
        }

        private void OnSpeedEvaluationMarkerImpulseReceived(SpeedEventArgs e)
        {
            EvaluationMarkerEventArgs ea = new EvaluationMarkerEventArgs(e);
            Events.OnEvent(EvaluationMarkerImpulseReceived, this, ea);
        }

        void TimingEvents_Passing(object sender, PassingEventArgs e)
        {
            bool hasBeenControled = false;

            // Passings with code 255 on STA or BOX are renamed to IN1 or IN2 and get no bib or
            // evaluation marker, but the renamed channel can still raise a record impulse.
            if (e.Code == "255")
            {
                if (e.Channel == "STA" || e.Channel == "BOX")
                {
                    hasBeenControled = true;

                    e.Channel = e.Channel == "STA" ? "IN1" : "IN2";
                }
            }

            if (!hasBeenControled)
            {
                // Single quotes are doubled for the filter expression. The first matching row's
                // Bib wins, and otherwise the code itself becomes the bib, so code 4711 with no
                // row gives bib 4711.
                var mapping = cameraManager.Settings.TransponderMapping.Select("Code='" + (e.Code ?? "").Replace("'", "''") + "'");
                if (mapping != null && mapping.Length > 0)
                {
                    e.Bib = mapping[0]["Bib"] as string;
                }
                else
                {
                    e.Bib = e.Code;
                }

            }

            // The record impulse is a new Finish-type event that carries only the channel; it has
            // no bib or time from the passing.
            if (Settings.RecordChannel.Contains(e.Channel))
                OnRecordImpulseReceived(new ChannelEventArgs() { Channel = e.Channel, ChannelType = ChannelTypes.Finish });

            if (!hasBeenControled)
            {
                var ea = new EvaluationMarkerEventArgs(e);
                Events.OnEvent(EvaluationMarkerImpulseReceived, this, ea);
            }
        }

        public void Connect()
        {
            TimingPort.Connect();

            if (Settings.UseTimyPcTimerChecksum)
            {
                TimingPort.SendEncapsulated("CHK1");
                TimyUsb.SendCommand("CHK1");
            }
        }

        public void Disconnect()
        {
            TimingPort.Disconnect();
        }

        void TimingEvents_ChannelStatesReceived(object sender, ChannelStatesEventArgs e)
        {
            if (!Settings.UseTimyPcTimerChecksum)
                return;

            // Only C0 to C9 in RecordChannel map to state indices. An enabled state clears the
            // planned end time and starts a recording if none is running. A disabled state stops a
            // running recording only when this same rule started it.
            var recordChannels = GetIndicesFromChannel(Settings.RecordChannel);
            foreach (var recordChannel in recordChannels)
            {
                // Indices past the end of the report are skipped, so a report of 4 states covers
                // C0 to C3 only.
                if (e.Channels.Length >= recordChannel + 1)
                {
                    var enabled = e.Channels[recordChannel];
                    if (enabled)
                    {
                        cameraManager.CurrentRecordingEndTime = null;
                        if (!cameraManager.IsRecording)
                            cameraManager.StartRecord(RecordMarker.RecordReasons.TimyChannelState);
                    }
                    else
                    {
                        if (cameraManager.IsRecording)
                        {
                            if (cameraManager == null || cameraManager.CurrentRecordMarker.Reason == RecordMarker.RecordReasons.TimyChannelState)
                                cameraManager.StopRecord();
                        }
                    }
                }
            }
        }

        int[] GetIndicesFromChannel(string channels)
        {
            List<int> r = new List<int>();
            // Tokens are split on space, comma, semicolon or hyphen. Unknown tokens are dropped,
            // so the default list yields 0 to 9 twice and nothing for kmh.
            var chans = channels.Split(new string[] { " ", ",", ";", "-" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var c in chans)
            {
                int i = GetIndexFromChannel(c);
                if (i >= 0)
                    r.Add(i);
            }
            return r.ToArray();
        }

        int GetIndexFromChannel(string channel)
        {
            // Matching ignores case, and any other token, including multi-digit channels, returns
            // -1.
            switch (channel.ToLower())
            {
                case "c0":
                    return 0;
                case "c1":
                    return 1;
                case "c2":
                    return 2;
                case "c3":
                    return 3;
                case "c4":
                    return 4;
                case "c5":
                    return 5;
                case "c6":
                    return 6;
                case "c7":
                    return 7;
                case "c8":
                    return 8;
                case "c9":
                    return 9;
            }
            return -1;
        }


        /// <summary>
        /// Channel events from both devices arrive here. One event can raise a record impulse and
        /// then an evaluation marker.
        /// </summary>
        internal void TimingEvents_Channel(object sender, ChannelEventArgs e)
        {
            // handle as record impulse
            if (IsStartRecord(sender, e))
                OnRecordImpulseReceived(e);

            // handle as evaluation
            if (IsEvaluationMarker(sender, e))
                OnEvaluationMarkerImpulseReceived(e);
        }

        bool IsEvaluationMarker(object sender, ChannelEventArgs e)
        {
            var timingDevice = GetTimingDevice(sender);
            if (Settings.EvaluationMarkerChannel.Contains(e.Channel))
            {
                // Touch-pad Timy markers (the track timer program, whose lines carry the touch and
                // runtime) are raised here with lane, touch and runtime, and false
                // stops the generic marker from being raised a second time.
                if (timingDevice == Devices.Alge_Timy_TrackTimer)
                {
                    var mea = new EvaluationMarkerEventArgs(e);
                    mea.EvaluationMarker.Heat = e.Bib;
                    // The lane is the channel with its first character dropped, parsed as a
                    // number, so C3 gives lane 3.
                    mea.EvaluationMarker.Lane = int.Parse(e.Channel.Substring(1)).ToString();
                    mea.EvaluationMarker.Touch = e.Group.ToString();
                    mea.EvaluationMarker.Runtime = e.Runtime.ToString(false);
                    Events.OnEvent(EvaluationMarkerImpulseReceived, this, mea);
                    return false;
                }
                else
                    return true;
            }
            return false;
        }

        bool IsStartRecord(object sender, ChannelEventArgs e)
        {
            var timingDevice = GetTimingDevice(sender);
            // This sync check runs before the internal-type filter, so an internal C0 impulse from
            // the track timer can still sync.
            if (timingDevice == Devices.Alge_Timy_TrackTimer && e.Channel == "C0" && cameraManager.SyncToNextImpulse)
                cameraManager.Sync(e.Time);

            // Internal impulses never start recording here, though they can still become
            // evaluation markers.
            if (e.ChannelType == ChannelTypes.Intern)
                return false;

            return Settings.RecordChannel.Contains(e.Channel);
        }

        /// <summary>
        /// For the Timy USB the device comes from its program setting; every other sender must be a
        /// Timing whose settings give the device.
        /// </summary>
        Devices GetTimingDevice(object sender)
        {
            if (sender == TimyUsb)
            {
                // Each Timy program equals the timing device of the same name.
                return (Devices)Settings.TimyUsb.Program;
            }
            return (sender as evdaro.Communication.Timing.Timing).TimingSettings.Device;
        }

        private void OnEvaluationMarkerImpulseReceived(ChannelEventArgs e)
        {
            // A marker needs a positive numeric bib or any bib text other than 0, and only the
            // internal, finish and regular types pass; for example, bib "0" is dropped.
            if (e.BibInteger > 0 || e.Bib != "0")
            {
                if (e.ChannelType == ChannelTypes.Intern || e.ChannelType == ChannelTypes.Finish || e.ChannelType == ChannelTypes.Regular)
                {
                    var mea = new EvaluationMarkerEventArgs(e);
                    Events.OnEvent(EvaluationMarkerImpulseReceived, this, mea);
                }
            }
        }

        private void OnRecordImpulseReceived(ChannelEventArgs e)
        {
            // A finish impulse whose time value equals a stored memory-hold time returns early, so
            // it neither syncs nor raises a record impulse.
            if (e.ChannelType == ChannelTypes.MemoryHold)
            {
                memoryImpulses.Add(e.Time);
            }
            else if (e.ChannelType == ChannelTypes.Finish)
            {
                var impulse = memoryImpulses.FirstOrDefault(t => t.Value == e.Time.Value);
                if (impulse != null)
                    return;
            }

            if (cameraManager.SyncToNextImpulse)
                cameraManager.Sync(e.Time);

            // Other channel types may sync the clock above but never trigger recording.
            // Regular is evdaro.Timing's type of an ordinary channel impulse.
            if (e.ChannelType == ChannelTypes.RemoteTime ||
                e.ChannelType == ChannelTypes.Regular ||
                e.ChannelType == ChannelTypes.Start ||
                e.ChannelType == ChannelTypes.MemoryHold ||
                e.ChannelType == ChannelTypes.Finish)
            {
                Events.OnEvent(RecordImpulseReceived, this, e);
            }
        }
    }
}
