/*
 * Listens to one timing source port for channel impulses, bib stages, heartbeats and raw lines,
 * and runs each handler through Invoke so the work happens on the collector's port thread. Every
 * collected event is logged, may be forwarded to a destination port, and is inserted at index 0 of
 * Timestamps, so the list stays newest first. When the collector's AddPlaceholderItems is on, each
 * sibling subgroup then gets a placeholder row. Ports are resolved by index in the constructor,
 * and SetSourcePort and RemoveSourcePort attach and detach the handlers as a pair.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using evdaro.Assorted;
using evdaro.Application;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using Clock = evdaro.Competition.Clock;

namespace evdaro.ImpulseCollector
{
    public class ImpulseCollectorSubGroup : BindableBase
    {
        /// <summary>
        /// The owning group, used to reach the collector's ports, logs and settings and the sibling
        /// subgroups.
        /// </summary>
        public ImpulseCollectorGroup Group;
        private evdaro.Communication.Timing.Timing _sourcePort;

        public ImpulseCollectorSubGroupSettings Settings { get; set; }
        public ObservableCollection<Timestamp> Timestamps { get; set; }
        public evdaro.Communication.Timing.Timing SourcePort
        {
            get => _sourcePort;
            set
            {
                _sourcePort = value;
                OnPropertyChanged("");
            }
        }
        public Communication.Communication DestinationPort { get; set; }
        public string TimeOfDay
        {
            get => _timeOfDay;
            set
            {
                _timeOfDay = value;
                OnPropertyChanged("TimeOfDay");
            }
        }

        /// <summary>
        /// Shown until a heartbeat arrives whose Seconds differ from the stored default Time.
        /// </summary>
        private string _timeOfDay = "-";

        private evdaro.Competition.Time _previousHeartbeat = new evdaro.Competition.Time();

        public ImpulseCollectorSubGroup(ImpulseCollectorGroup group, ImpulseCollectorSubGroupSettings settings)
        {
            Group = group;
            Settings = settings;
            // Skip(index).FirstOrDefault yields null when the index is past the end of the list,
            // which leaves SourcePort null, and SourceMappingString then reports the port as not
            // found. The cast throws unless Ports is that MultipleCommunication type.
            if (Settings.SourcePortIndex != null)
            {
                SetSourcePort(((MultipleCommunication<Timing, evdaro.Communication.Timing.TimingSettings>)group.impulseCollector.Ports).Ports.Skip(Settings.SourcePortIndex.Value).FirstOrDefault());
            }
            if (Settings.DestinationPortIndex != null)
            {
                // The destination is only written to, so no handlers are attached to it.
                DestinationPort = ((MultipleCommunication<Timing, evdaro.Communication.Timing.TimingSettings>)group.impulseCollector.Ports).Ports.Skip(Settings.DestinationPortIndex.Value).FirstOrDefault();
            }
            Timestamps = new ObservableCollection<Timestamp>();
        }

        /// <summary>
        /// Set SourcePort before the null check so that clearing still raises the change
        /// notification. Calling this twice with the same port subscribes every handler twice.
        /// </summary>
        internal void SetSourcePort(Timing sourcePort)
        {
            SourcePort = sourcePort;
            if(sourcePort == null) return;
            sourcePort.TimingEvents.Heartbeat += TimingEventsOnHeartbeat;
            sourcePort.TimingEvents.Channel += TimingEvents_Channel;
            sourcePort.TimingEvents.BibStaged += TimingEvents_BibStaged;
            sourcePort.LineReceived += SourcePort_LineReceived;
        }

        /// <summary>
        /// SourcePort is cleared whatever is passed, and handlers are detached only from the given
        /// port, which should be the one passed to SetSourcePort.
        /// </summary>
        internal void RemoveSourcePort(Timing sourcePort)
        {
            SourcePort = null;
            if (sourcePort == null) return;
            sourcePort.TimingEvents.Heartbeat -= TimingEventsOnHeartbeat;
            sourcePort.TimingEvents.Channel -= TimingEvents_Channel;
            sourcePort.TimingEvents.BibStaged -= TimingEvents_BibStaged;
            sourcePort.LineReceived -= SourcePort_LineReceived;
        }

        /// <summary>
        /// Runs the action where the collector's port events are handled and waits for it; an MT1
        /// found on USB raises its events on its own thread.
        /// </summary>
        private void Invoke(System.Action action)
        {
            // With no synchronization object, the action runs directly on the thread that raised
            // the event.
            var synchronizationObject = Group.impulseCollector.Ports.SynchronizationObject;
            if (synchronizationObject != null && synchronizationObject.InvokeRequired)
                synchronizationObject.Invoke(action, null);
            else
                action();
        }

        private void SourcePort_LineReceived(object sender, LineReceivedEventArgs e)
        {
            Invoke(() =>
            {
                Communication.Communication port = sender as Communication.Communication;
                // Raw log format: port description, or "-" when it is null, then a tab, then the
                // received line.
                Group.impulseCollector.RawLog.Log((port.Settings.Description ?? "-") + "\t" 
                                                                                          + e.Line);
            });
        }

        private void TimingEvents_BibStaged(object sender, int bib, StageTypes selection)
        {
            Invoke(() =>
            {
                // Tab-separated channel log entry: source description, subgroup name, "Stage", bib
                // and selection.
                Group.impulseCollector.ChannelLog.Log((SourcePort?.Settings.Description ?? "-") + "\t" 
                                                                                     + Settings.Name + "\t" 
                                                                                     + $"Stage\t{bib}\t{selection}");
                // Stage events carry no time, so the clock's current time is used. Start maps to
                // channel "S" and any other selection to "F". For example, bib 12 with Start gives
                // Channel "S" and Bib "12", and a bib of 0 or less gives "0".
                Stage timestamp = new Stage
                {
                    Channel = (selection == StageTypes.Start ? "S" : "F"),
                    Time = Clock.CurrentTime,
                    Line = null,
                    Bib = bib > 0 ? bib.ToString() : "0"
                };
                // SendStage also checks DestinationOutputEnabled, so both switches must be on for
                // the stage line to go out.
                if (Settings.DestinationStageOutputEnabled)
                {
                    SendStage(bib, selection);
                }
                Timestamps.Insert(0, timestamp);
                if (Group.impulseCollector.Settings.AddPlaceholderItems)
                {
                    // ToList takes a snapshot of the subgroups. Every subgroup, this one included,
                    // is called, and this one skips itself inside.
                    Group.SubGroups.ToList().ForEach(s => s.OnTimestampAddedInOtherGroup(this, timestamp));
                }
            });
        }


        private void TimingEvents_Channel(object sender, ChannelEventArgs e)
        {
            Invoke(() =>
            {
                // Only these four channel types are collected; all other types are ignored. A
                // general (live) impulse is ChannelTypes.Regular in the timing library.
                if (e.ChannelType != ChannelTypes.Transponder
                    && e.ChannelType != ChannelTypes.Regular
                    && e.ChannelType != ChannelTypes.Background
                    && e.ChannelType != ChannelTypes.Direct
                )
                {
                    return;
                }
                // Events with Flanke set are dropped.
                if (e.Flanke)
                {
                    return;
                }
                // Only the configured SourceChannel is collected, compared as an exact string.
                if (e.Channel != Settings.SourceChannel)
                {
                    return;
                }
                // An event whose time value equals any stored entry's time is dropped as a repeat.
                // Placeholders have a null Time and never match, but Stage entries can.
                if (Timestamps.FirstOrDefault(t => t != null && t.Time != null && t.Time.Value == e.Time.Value) != null)
                {
                    return;
                }
                Group.impulseCollector.ChannelLog.Log((SourcePort?.Settings.Description ?? "-") + "\t" 
                                                                                     + Settings.Name + "\t" 
                                                                                     + e.Channel + "\t"
                                                                                     + e.Time);
                // A bib of null, empty or "0" is stored as "", so no bib is forwarded.
                ProcessedTimestamp timestamp = new ProcessedTimestamp
                {
                    Channel = e.Channel,
                    Time = e.Time,
                    Line = e.Line,
                    Bib = e.Bib.IsNullOrEmpty() || e.Bib == "0" ? "" : e.Bib
                };
                // Sending uses only Line, Bib, Channel and Time, so it does not depend on the
                // DifferenceToPrevious set below.
                SendTimestamp(timestamp);
                // Because the list is newest first, this finds the most recent processed impulse
                // and skips Stage and placeholder rows.
                var previousTimestamp = Timestamps.FirstOrDefault(t => t is ProcessedTimestamp);
                if (previousTimestamp != null)
                {
                    timestamp.DifferenceToPrevious = timestamp.Time.Subtract(previousTimestamp.Time);
                }
                Timestamps.Insert(0, timestamp);
                if (Group.impulseCollector.Settings.AddPlaceholderItems)
                {
                    Group.SubGroups.ToList().ForEach(s => s.OnTimestampAddedInOtherGroup(this, timestamp));
                }
            });
        }

        private void TimingEventsOnHeartbeat(object sender, HeartbeatEventArgs e)
        {
            Invoke(() =>
            {
                // TimeOfDay is updated only when the heartbeat's Seconds value changes, which
                // limits UI refreshes.
                if (_previousHeartbeat.Seconds != e.Heartbeat.Seconds)
                {
                    _previousHeartbeat = e.Heartbeat;
                    // Formatted to whole seconds, rounded down.
                    TimeOfDay = e.Heartbeat.ToString(Precision.Seconds, true, RoundingMode.Floor);
                }
            });
        }

        public string SourceMappingString
        {
            get
            {
                // Gives "channel / description", falling back to the port settings' ToString. For
                // example, channel "C1" with a missing port at index 2 gives "C1 /  Port 2 not
                // found".
                string result = Settings.SourceChannel + " / ";

                if (SourcePort != null)
                {
                    result += !string.IsNullOrEmpty(SourcePort.Settings.Description) ? SourcePort.Settings.Description : SourcePort.Settings.ToString();
                }
                else
                {
                    result += " Port " + Settings.SourcePortIndex + " not found";
                }
                return result;
            }
        }

        public string DestinationMappingString
        {
            get
            {
                // The channel prefix is added only when a destination channel override is set.
                string result = (string.IsNullOrEmpty(Settings.DestinationPortChannel) ? "" : Settings.DestinationPortChannel + " / ");

                if (DestinationPort != null)
                {
                    result += !string.IsNullOrEmpty(DestinationPort.Settings.Description) ? DestinationPort.Settings.Description : DestinationPort.Settings.ToString();
                }
                else if (Settings.DestinationPortIndex != null)
                {
                    result += " / Port " + Settings.DestinationPortIndex + " not found";
                }
                else
                {
                    // No destination is configured at all, so nothing is shown.
                    return "";
                }
                return result;
            }
        }

        /// <summary>
        /// Sends a timestamp via its respective destination port
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="forceSend">Whether to send the timestamp regardles the destination output being enabled or not</param>
        internal void SendTimestamp(ProcessedTimestamp timestamp, bool forceSend = false)
        {
            // forceSend bypasses DestinationOutputEnabled but not a missing destination port.
            if (DestinationPort != null && (Settings.DestinationOutputEnabled || forceSend))
            {
                // There are three cases. A null Line builds an impulse on the timestamp's own
                // channel. Otherwise, with no DestinationPortChannel, the received line is
                // forwarded unchanged. With a DestinationPortChannel, an impulse is sent on that
                // channel instead.
                if (timestamp.Line == null)
                {
                    // A manual impulse has no received line: the port builds a channel impulse on
                    // the timestamp's channel.
                    (DestinationPort as Timing).SendChannel(timestamp.Bib, timestamp.Channel, timestamp.Time);
                }
                else if (string.IsNullOrEmpty(Settings.DestinationPortChannel))
                {
                    DestinationPort.SendEncapsulated(timestamp.Line);
                }
                else
                {
                    (DestinationPort as Timing).SendChannel(timestamp.Bib, Settings.DestinationPortChannel, timestamp.Time);
                }
            }
        }

        private void SendStage(int bib, StageTypes selection, bool forceSend = false)
        {
            if (DestinationPort != null && (Settings.DestinationOutputEnabled || forceSend))
            {
                // Start becomes "s" and any other selection "n", followed by the bib padded to
                // four digits, so bib 42 with Start gives "s0042".
                string line = $"{((selection == StageTypes.Start) ? "s" : "n")}{bib:0000}";
                DestinationPort.SendEncapsulated(line);
            }
        }

        /// <summary>
        /// Triggered whenever a new timestamp is added in another subgroup
        /// Takes care of adding a placeholder item in all other subgroups
        /// </summary>
        /// <param name="sourceSubGroup"></param>
        /// <param name="timestamp"></param>
        private void OnTimestampAddedInOtherGroup(ImpulseCollectorSubGroup sourceSubGroup, Timestamp timestamp)
        {
            if (sourceSubGroup != this) // Skip source subgroup
            {
                // A placeholder has a null Time, so it is ignored by the duplicate check in the
                // channel handler and by ResendFromTimestamp.
                PlaceholderTimestamp placeholderTimestamp = new PlaceholderTimestamp();
                var previousProcessedTimestamp = Timestamps.FirstOrDefault(t => t is ProcessedTimestamp);
                // Both Stage and processed entries from the source have a Time. The difference is
                // taken against this subgroup's own latest processed impulse.
                if (previousProcessedTimestamp != null && timestamp.Time != null)
                {
                    placeholderTimestamp.DifferenceToProcessed = timestamp.Time.Subtract(previousProcessedTimestamp.Time);
                }
                Timestamps.Insert(0, placeholderTimestamp);
            }
        }

        internal void ResendFromTimestamp(Timestamp firstTimestamp)
        {
            if (firstTimestamp == null) return;
            // Timestamps is newest first, so the selection is sorted ascending and resends oldest
            // first. Rows with a null Time, such as placeholders, are excluded.
            var timestamps = Timestamps.Where(t => t.Time != null && t.Time >= firstTimestamp.Time).OrderBy(t => t.Time);
            foreach (var timestamp in timestamps)
            {
                // Only processed impulses are resent, forced past DestinationOutputEnabled, and
                // Stage rows are skipped.
                if (timestamp is ProcessedTimestamp)
                {
                    SendTimestamp(timestamp as ProcessedTimestamp, true);
                }
            }
        }

    }
}
