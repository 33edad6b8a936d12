/*
 * Forwards traffic between groups of communication ports according to one mapping's settings, and
 * writes optional logs of it. The constructor resolves the source and destination index lists
 * against the shared port array, subscribes to the byte and line events of each distinct port, and
 * opens the log files. On each event a handler reads Enabled, Mode and Direction at that moment to
 * decide whether to pass the data on through Send, which skips the port the data came from.
 * Received data is logged whether or not it was forwarded.
 */
namespace evdaro.PortRedirector.Mapping
{
    using evdaro.Communication;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;

    public class Mapping
    {
        /// <summary>
        /// Each writer or stream stays null when its file name is empty or it failed to open; the
        /// handlers test for null before writing.
        /// </summary>
        private StreamWriter logWithTimestamps;
        private StreamWriter log;
        private FileStream binaryLog;
        private StreamWriter extendedLog;
        public MappingSettings Settings { get; set; }
        /// <summary>
        /// Order follows the settings' index list; a port may appear both here and in
        /// DestinationPorts.
        /// </summary>
        public List<evdaro.Communication.Communication> SourcePorts { get; set; }
        public List<evdaro.Communication.Communication> DestinationPorts { get; set; }

        public Mapping(MappingSettings settings, evdaro.Communication.Communication[] ports)
        {
            this.Settings = settings;
            this.SourcePorts = new List<evdaro.Communication.Communication>();
            // Indices outside the port array are skipped without notice: with three ports, indices
            // {0, 5, -1} give a list holding only ports[0].
            foreach (int index in settings.SourcePortIndices)
                if (index >= 0 && index < ports.Length) this.SourcePorts.Add(ports[index]);
            this.DestinationPorts = new List<evdaro.Communication.Communication>();
            foreach (int index in settings.DestinationPortIndices)
                if (index >= 0 && index < ports.Length) this.DestinationPorts.Add(ports[index]);

            // PortsInUse removes repeats, so a port listed as both source and destination
            // subscribes once and each of its events is handled once per mapping.
            foreach (evdaro.Communication.Communication port in this.PortsInUse)
            {
                port.BytesReceived += port_BytesReceived;
                port.LineReceived += port_LineReceived;
            }

            // One base name drives three files: for "trace.log" the text log is trace.log, raw
            // bytes go to trace.logbinary and the hex dump to trace.logextended. Each file is
            // opened for appending on its own, so one failure leaves the others working.
            if (!String.IsNullOrEmpty(this.Settings.LogFilename))
            {
                try
                {
                    this.log = new StreamWriter(this.Settings.LogFilename, true, Encoding.UTF8);
                    this.log.AutoFlush = true;
                }
                catch (Exception ex) { ShowWarning("Unable to start logging.\n" + ex.Message); }
                try
                {
                    this.binaryLog = new FileStream(this.Settings.LogFilename + "binary", FileMode.Append);
                }
                catch (Exception ex) { ShowWarning("Unable to start binary logging.\n" + ex.Message); }
                try
                {
                    this.extendedLog = new StreamWriter(this.Settings.LogFilename + "extended", true, Encoding.UTF8);
                    this.extendedLog.AutoFlush = true;
                }
                catch (Exception ex) { ShowWarning("Unable to start extended logging.\n" + ex.Message); }
            }
            if (!String.IsNullOrEmpty(this.Settings.LogWithTimestampsFilename))
            {
                try
                {
                    this.logWithTimestamps = new StreamWriter(this.Settings.LogWithTimestampsFilename, true, Encoding.UTF8);
                    this.logWithTimestamps.AutoFlush = true;
                }
                catch (Exception ex) { ShowWarning("Unable to start logging with timestamp.\n" + ex.Message); }
            }

        }

        /// <summary>
        /// Kept apart so that the mapping runs where WPF is missing (tests under Mono) as long as
        /// every log opens.
        /// </summary>
        private static void ShowWarning(string text)
        {
            MessageBox.Show(text, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void client_BytesReceived(object sender, BytesReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Handles one decoded line from a port. A port found in SourcePorts counts as a source
        /// even when it is also a destination, so with BothWays its lines go only to the
        /// destinations, and with DestinationToSource such a port forwards nothing.
        /// </summary>
        private void port_LineReceived(object sender, LineReceivedEventArgs e)
        {
            evdaro.Communication.Communication port = sender as evdaro.Communication.Communication;

            bool isSourcePort = this.SourcePorts.Contains(port);
            bool sentFromDestinationToSource = false;
            // When the mapping is disabled or not in Lines mode, nothing is forwarded here, but
            // the line is still logged below.
            if (this.Settings.Enabled && this.Settings.Mode == MappingSettings.Modes.Lines)
            {
                if (isSourcePort && (this.Settings.Direction == MappingSettings.Directions.SourceToDestination || this.Settings.Direction == MappingSettings.Directions.BothWays))
                {
                    isSourcePort = true;
                    this.Send(e.Line, port, this.DestinationPorts);
                }
                else if (!isSourcePort && (this.Settings.Direction == MappingSettings.Directions.DestinationToSource || this.Settings.Direction == MappingSettings.Directions.BothWays))
                {
                    sentFromDestinationToSource = true;
                    this.Send(e.Line, port, this.SourcePorts);
                }
            }

            if (this.log != null)
                this.log.WriteLine(DateTime.Now.ToString("HH:mm:ss.ff") + "\t" + port + "\t" + sentFromDestinationToSource + "\t" + e.Line);

            DateTimeOffset nowOffset = DateTimeOffset.Now;

            // Only lines from source ports reach the timestamped log, which records the date and
            // UTC offset.
            if (this.logWithTimestamps != null & isSourcePort) this.logWithTimestamps.WriteLine(nowOffset.ToString("yyyy-MM-dd HH:mm:ss.f zzz") + "|" + e.Line);
        }

        /// <summary>
        /// Handles raw bytes from a port; forwarding happens only in Bytes mode, while both byte
        /// logs are written in every mode.
        /// </summary>
        private void port_BytesReceived(object sender, BytesReceivedEventArgs e)
        {

            evdaro.Communication.Communication port = sender as evdaro.Communication.Communication;
            // When the event carries a TCP server client, the bytes go to every source and
            // destination port except the sender, regardless of Direction.
            if (e.TcpServerClient != null)
            {
                List<evdaro.Communication.Communication> destinationAndSourcePorts = new List<evdaro.Communication.Communication>();
                destinationAndSourcePorts.AddRange(this.DestinationPorts);
                destinationAndSourcePorts.AddRange(this.SourcePorts);

                if (this.Settings.Enabled && this.Settings.Mode == MappingSettings.Modes.Bytes)
                    this.Send(e.Bytes, sender as evdaro.Communication.Communication, destinationAndSourcePorts);
            }
            else
            {
                bool isSourcePort = this.SourcePorts.Contains(port);
                if (this.Settings.Enabled && this.Settings.Mode == MappingSettings.Modes.Bytes)
                {
                    if (isSourcePort && (this.Settings.Direction == MappingSettings.Directions.SourceToDestination || this.Settings.Direction == MappingSettings.Directions.BothWays))
                        this.Send(e.Bytes, port, this.DestinationPorts);
                    else if (!isSourcePort && (this.Settings.Direction == MappingSettings.Directions.DestinationToSource || this.Settings.Direction == MappingSettings.Directions.BothWays))
                        this.Send(e.Bytes, port, this.SourcePorts);
                }
            }

            if (this.binaryLog != null)
            {
                // Raw bytes are appended unchanged and flushed on each event, since FileStream has
                // no AutoFlush.
                this.binaryLog.Write(e.Bytes, 0, e.Bytes.Length);
                this.binaryLog.Flush();
            }

            if (this.extendedLog != null)
            {
                string line = "";
                string line0x = "";
                // Each byte becomes a five-character ASCII cell and a hex token, so bytes 0x41
                // 0x42 give the lines "  A    B  " and " 0x41 0x42"; bytes above 0x7F show as '?'
                // in the first line.
                for (int i = 0; i < e.Bytes.Length; i++)
                {
                    line += "  " + Encoding.ASCII.GetString(e.Bytes, i, 1) + "  ";
                    line0x += " 0x" + e.Bytes[i].ToString("x2");
                }
                this.extendedLog.WriteLine(line);
                this.extendedLog.WriteLine(line0x);
            }
        }

        /// <summary>
        /// Sends the same buffer to each listed port except the one it arrived on, so a port that
        /// sits in the target list does not get its own data echoed back.
        /// </summary>
        private void Send(byte[] bytes, evdaro.Communication.Communication originPort, List<evdaro.Communication.Communication> destinationPorts)
        {
            foreach (evdaro.Communication.Communication destinationPort in destinationPorts)
                if (destinationPort != originPort) destinationPort.SendBytes(bytes);
        }

        /// <summary>
        /// Follows the same skip-the-origin rule as the byte overload, sending each line with
        /// SendEncapsulated.
        /// </summary>
        private void Send(String line, evdaro.Communication.Communication originPort, List<evdaro.Communication.Communication> destinationPorts)
        {
            foreach (evdaro.Communication.Communication destinationPort in destinationPorts)
                if (destinationPort != originPort) destinationPort.SendEncapsulated(line);
        }

        /// <summary>
        /// Union of both lists without repeats, used for event subscription.
        /// </summary>
        private IEnumerable<evdaro.Communication.Communication> PortsInUse { get { return this.SourcePorts.Concat(this.DestinationPorts).Distinct(); } }
    }
}
