using evdaro.Communication;
using evdaro.Display.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace evdaro.DisplayTool.Profile
{

    #region DisplayGroup

    /// <summary>
    /// Represents a display group
    /// </summary>
    public class DisplayGroup
    {
        internal DateTime lastTimeLineReceived;
        private Thread templateThread;
        private Func<Competition.Time> templateSleepDuration;

        #region Properties

        public DisplayGroupSettings Settings { get; set; }
        public List<Communication.Communication> SourcePorts { get; set; }
        public List<Communication.Communication> DestinationPorts { get; set; }
        public GazDlineDisplay[] GazDlineDisplays { get; set; }
        public RtnmDisplay[] RtnmDisplays { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Port indices outside 0..ports.Length-1 are skipped without an error, so a profile that
        /// names a missing port still loads.
        /// </summary>
        public DisplayGroup(DisplayGroupSettings settings, Communication.Communication[] ports, Func<Competition.Time> templateSleepDuration)
        {
            this.Settings = settings;
            this.templateSleepDuration = templateSleepDuration;

            // get source ports
            SourcePorts = new List<Communication.Communication>();
            foreach (int sourcePortIndex in settings.SourcePortIndices)
                if (sourcePortIndex >= 0 && sourcePortIndex < ports.Length)
                    SourcePorts.Add(ports[sourcePortIndex]);

            // get destination ports
            DestinationPorts = new List<Communication.Communication>();
            foreach (int destinationPortIndex in settings.DestinationPortIndices)
                if (destinationPortIndex >= 0 && destinationPortIndex < ports.Length)
                    DestinationPorts.Add(ports[destinationPortIndex]);

            // create displays
            GazDlineDisplays = new GazDlineDisplay[settings.GazDlines.Length];
            for (int i = 0; i < settings.GazDlines.Length; i++)
                GazDlineDisplays[i] = new GazDlineDisplay(settings.GazDlines[i]);

            // bind to ports
            foreach (Communication.Communication port in PortsInUse)
                port.LineReceived += port_LineReceived;

            // start template thread
            templateThread = new Thread(OnTemplateThread);
            // A background thread does not keep the process alive after the main window closes.
            templateThread.IsBackground = true;
            templateThread.Name = settings.Name + " template thread";
            templateThread.Start();
        }
        /// <summary>
        /// Close must be called once for each group; otherwise the template thread keeps running
        /// and the port handlers keep the group alive.
        /// </summary>
        public void Close()
        {
            // stop template thread
            templateThread.Abort();

            // unbind from ports
            foreach (Communication.Communication port in PortsInUse)
                port.LineReceived -= port_LineReceived;
        }

        #endregion

        /// <summary>
        /// This method forwards the line to the desination port
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void port_LineReceived(object sender, LineReceivedEventArgs e)
        {
            // only process if forward to destination is set
            if (Settings.ForwardToDestination)
                ParseAndForward(e.Line, true);
        }

        #region Public methods

        /// <summary>
        /// Parses the specified line for displays
        /// and forwards to destination ports if enabled
        /// </summary>
        /// <param name="line"></param>
        internal void ParseAndForward(string line, bool isFromPort)
        {
            // set time line has been raised
            if (isFromPort)
                lastTimeLineReceived = DateTime.Now;

            // parse all displays
            foreach (GazDlineDisplay gazDlineDisplay in GazDlineDisplays)
                gazDlineDisplay.Parse(line);

            // only process if forwarding is enabled
            // or call is not caused by receiving a line
            if (!Settings.Templates.Any(delegate (TemplateGroupSettings t)
            {
                // While any template group is active, port lines are still parsed for display but
                // are not forwarded; template output (isFromPort false) is always forwarded.
                return (t.Enabled.HasValue && t.Enabled.Value) || t.InactivityTimeoutApplies(this);
            }) || !isFromPort)
            {
                // forward message
                foreach (Communication.Communication destinationPort in DestinationPorts)
                    destinationPort.SendEncapsulated(line);
            }
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Gets the ports in use
        /// </summary>
        private IEnumerable<Communication.Communication> PortsInUse
        {
            get
            {
                // Distinct keeps each port once, so a port that is both source and destination is
                // not subscribed twice.
                return SourcePorts.Concat(DestinationPorts).Distinct();
            }
        }

        #endregion

        #region Template thread
        /// <summary>
        /// Runs until Close aborts it. Other exceptions end only the current pass, and the loop
        /// waits TemplateSleepDuration between passes.
        /// </summary>
        private void OnTemplateThread()
        {
            // process template groups as long as thread is not stopped
            while (true)
            {
                try
                {
                    // process template groups
                    foreach (TemplateGroupSettings templateGroup in Settings.Templates.Where(delegate (TemplateGroupSettings t)
                    {
                        // Same test as in ParseAndForward: a group runs when it is explicitly
                        // enabled or when its inactivity timeout applies.
                        return (t.Enabled.HasValue && t.Enabled.Value) || t.InactivityTimeoutApplies(this);
                    }))
                    {
                        // proccess template group
                        ProcessTemplate(templateGroup);
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // thread abort exception means we're leaving
                    break;
                }
                catch (Exception)
                {
                    // nothing to do, just try again next time
                }

                // sleep before continuing
                Thread.Sleep((int)(templateSleepDuration().TotalMilliseconds));
            }
        }
        private void ProcessTemplate(TemplateGroupSettings templateGroup)
        {
            // iterate through display templates
            foreach (DisplayTemplateSettings displayTemplateSettings in templateGroup.DisplayTemplates)
            {
                // get display
                GazDlineDisplay display = displayTemplateSettings.DisplayIndex >= 0 && displayTemplateSettings.DisplayIndex < GazDlineDisplays.Length ? GazDlineDisplays[displayTemplateSettings.DisplayIndex] : null;
                if (display == null)
                    continue;

                // get display output for template
                string displayOutput = display.GetTemplateOutput(displayTemplateSettings);

                // parse and forward it
                ParseAndForward(displayOutput, false);
            }
        }

        #endregion
    }

    #endregion

}
