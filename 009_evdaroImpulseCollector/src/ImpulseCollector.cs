/*
 * Builds the collector's runtime model from an XML settings file: Load reads the settings, then
 * Initialize creates the port set and one group per group setting, each group making one subgroup
 * per subgroup setting. When AllowSendDataFromTargetToSourcePort is on, every line received on a
 * subgroup's destination port is sent back out of that subgroup's source port. Save writes the
 * settings back, and SendToAllPorts sends each configured port a command built for it.
 */
using evdaro.Communication.Timing;
using evdaro.Communication;
using evdaro.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;

namespace evdaro.ImpulseCollector
{
    public class ImpulseCollector : Application.BindableBase
    {
        public ImpulseCollectorSettings Settings { get; set; }

        public MultipleTiming<Timing, TimingSettings> Ports { get; set; }

        public ImpulseCollectorGroup[] Groups { get; set; }

        /// <summary>
        /// The program's Raw.log and Timestamps.log, written by the subgroups.
        /// </summary>
        internal Logging.Logging RawLog { get; private set; }

        internal Logging.Logging ChannelLog { get; private set; }

        /// <summary>
        /// Private, so instances come only from Load, which sets the logs and runs Initialize
        /// before returning.
        /// </summary>
        private ImpulseCollector()
        {
        }

        /// <param name="synchronizationObject">Where the port events are handled: the window's dispatcher in the program</param>
        public static ImpulseCollector Load(string filename, ISynchronizeInvoke synchronizationObject, Logging.Logging rawLog, Logging.Logging channelLog)
        {
            var obj = new ImpulseCollector()
            {
                Settings = XMLSettings.LoadFromFile<ImpulseCollectorSettings>(filename),
                RawLog = rawLog,
                ChannelLog = channelLog
            };
            obj.Initialize(synchronizationObject);
            return obj;
        }

        private void Initialize(ISynchronizeInvoke synchronizationObject)
        {
            // Port events are raised through the synchronization object, which the subgroups
            // also use for the ports they are given later.
            Ports = new MultipleTiming<Timing, TimingSettings>(synchronizationObject, Settings.Ports);

            // Groups keep the order of the settings array, index i built from Settings.Groups[i].
            Groups = new ImpulseCollectorGroup[Settings.Groups.Length];
            for (int i = 0; i < Groups.Length; i++)
            {
                var group = new ImpulseCollectorGroup(this, Settings.Groups[i]);
                Groups[i] = group;
            }

            // register for reply handling
            if (Settings.AllowSendDataFromTargetToSourcePort)
            {
                foreach (var group in Groups)
                {
                    foreach (var subgroup in group.SubGroups)
                    {
                        // Ports are collected without duplicates so each gets a single handler
                        // even when several subgroups share it; with two subscriptions every line
                        // would be forwarded twice.
                        if (subgroup.DestinationPort is object && !destinationPorts.Contains(subgroup.DestinationPort))
                        {
                            destinationPorts.Add(subgroup.DestinationPort);
                        }
                    }
                }

                foreach (var destinationPort in this.destinationPorts)
                {
                    destinationPort.LineReceived += destinationPort_LineReceived;
                }
            }
        }

        /// <summary>
        /// Filled only when replies are allowed, and only Initialize adds to it, so just the
        /// destination ports set at that time are hooked.
        /// </summary>
        List<Communication.Communication> destinationPorts = new List<Communication.Communication>();

        void destinationPort_LineReceived(object sender, LineReceivedEventArgs e)
        {
            var destinationPort = sender as Communication.Communication;

            // done holds source ports that already got this line, so a source shared by several
            // subgroups on this destination receives it once; subgroups without a source port are
            // skipped.
            var done = new List<Communication.Communication>();
            foreach (var group in Groups)
            {
                foreach (var subgroup in group.SubGroups)
                    if (subgroup.DestinationPort == destinationPort && subgroup.SourcePort is object && !done.Contains(subgroup.SourcePort))
                    {
                        done.Add(subgroup.SourcePort);
                        subgroup.SourcePort.SendEncapsulated(e.Line);
                    }
            }
        }

        internal void Save()
        {
            Settings.Save();
        }

        /// <summary>
        /// Sends every port the command its device builds, e.g. a sync time; an empty command
        /// (a device without it) sends only the line end.
        /// </summary>
        internal void SendToAllPorts(Func<Timing, string> command)
        {
            foreach (var port in Ports.Ports)
            {
                // The delegate is called once per port with that port, so each device type can
                // build its own command text.
                port.SendEncapsulated(command(port));
            }
        }
    }

    [Serializable]
    [TypeConverter(typeof(evdaro.Settings.ExpandableConverter<ImpulseCollectorSettings>))]
    public class ImpulseCollectorSettings : XMLSettings
    {
        public TimingSettings[] Ports { get; set; }

        public ImpulseCollectorGroupSettings[] Groups { get; set; }

        public bool AllowSendDataFromTargetToSourcePort { get; set; }

        public bool AddPlaceholderItems { get; set; }

        /// <summary>
        /// Empty arrays let a new settings object give a collector with no ports and no groups
        /// instead of failing on null; placeholder items are on and replies off by default.
        /// </summary>
        public ImpulseCollectorSettings()
        {
            Ports = new TimingSettings[] { };
            Groups = new ImpulseCollectorGroupSettings[] { }; AllowSendDataFromTargetToSourcePort = false;
            AddPlaceholderItems = true;
        }

        /// <summary>
        /// Total subgroups over all groups, e.g. groups with 2 and 3 subgroups give 5.
        /// </summary>
        public int CountSubGroups => Groups.Sum(g => g.SubGroups.Length);

        /// <summary>
        /// Stays false unless set, and then AlgeMT1Connector creates no searcher and opens no
        /// timers.
        /// </summary>
        public bool ConnectToAllMt1s { get; set; }
    }

    public class ImpulseCollectorGroup
    {
        internal ImpulseCollector impulseCollector;

        public ImpulseCollectorGroupSettings Settings { get; set; }

        public ImpulseCollectorSubGroup[] SubGroups { get; set; }

        public ImpulseCollectorGroup(ImpulseCollector impulseCollector, ImpulseCollectorGroupSettings settings)
        {
            this.impulseCollector = impulseCollector;
            Settings = settings;

            // Subgroups keep settings order, index i built from settings.SubGroups[i], and each is
            // given this group as its owner.
            SubGroups = new ImpulseCollectorSubGroup[settings.SubGroups.Length];
            for (int i = 0; i < SubGroups.Length; i++)
            {
                var subGroup = new ImpulseCollectorSubGroup(this, settings.SubGroups[i]);
                SubGroups[i] = subGroup;
            }
        }
    }

    [Serializable]
    [TypeConverter(typeof(evdaro.Settings.ExpandableConverter<ImpulseCollectorGroupSettings>))]
    public class ImpulseCollectorGroupSettings
    {
        public string Name { get; set; }

        public ImpulseCollectorSubGroupSettings[] SubGroups { get; set; }

        public ImpulseCollectorGroupSettings()
        {
            // An empty array keeps a new group usable before any subgroups are configured.
            SubGroups = new ImpulseCollectorSubGroupSettings[] { };
        }

        public override string ToString()
        {
            // A group named "Start" with two subgroups shows as "Start (2 subgroups)".
            return $"{Name} ({SubGroups.Length} subgroups)";
        }
    }
}
