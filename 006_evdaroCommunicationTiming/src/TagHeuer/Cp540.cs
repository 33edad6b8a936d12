/*
 * Parses fixed-column text lines from a TagHeuer CP540 into channel and bib-finish events, and
 * builds commands to send back. ParseLine picks the kind of line from its first one or two
 * characters and reads the code, channel and time from fixed positions. Outgoing commands get a
 * literal "<CR><LF>" text prefix and, on a serial link only, a "+" followed by a hex checksum.
 * DefaultTimingSettings gives the TCP profile.
 */
using System;
using System.Net.Sockets;
using System.IO.Ports;
using evdaro.Assorted;
using evdaro.Competition;

namespace evdaro.Communication.Timing.TagHeuer
{
    public class Cp540
    {
        #region TagHeuer timing events
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Trim();
            // Lines shorter than 36 characters are rejected before any fixed-column Substring
            // runs.
            if (line.Length < 36)
                return false;
            int code = 0;
            if (line.Substring(0, 1) == "T")
            {
                // When the field is not numeric, TryParse leaves code at 0.
                int.TryParse(line.Substring(3, 4), out code);

                string channel = line.Substring(14, 1);
                string t = line.Substring(16, 13);
                string time = t.TrimStart(new char[] { ' ' });
                // Leading spaces are replaced by zeros so the time keeps 13 characters: "
                // 1:23:45.678" becomes "001:23:45.678".
                if (time.Length < 13)
                    t = "0000000000000".Substring(0, 13 - time.Length) + time;
                Time race_time = new Time(t, true);
                ChannelTypes channel_type = ChannelTypes.Regular;
                // The second character sets the kind: N is regular, D deleted, W duplicated and T
                // manual; any other letter stays Regular.
                if (line.Substring(1, 1) == "N") //normal
                    channel_type = ChannelTypes.Regular;
                else if (line.Substring(1, 1) == "D") channel_type = ChannelTypes.Deleted;
                else if (line.Substring(1, 1) == "W") channel_type = ChannelTypes.Duplicated;
                else if (line.Substring(1, 1) == "T") channel_type = ChannelTypes.Manually;
                timing.OnChannel(new ChannelEventArgs(line, code) { Channel = channel, Time = race_time, ChannelType = channel_type });
                return true;
            }
            // CT and CS lines share one layout, with the bib in columns 8 to 11 and the time from
            // column 16; CT reports a finish and CS a finish timeout.
            if (line.Substring(0, 2) == "CT")
            {
                int.TryParse(line.Substring(8, 4), out code);
                Time race_time = new Time(line.Substring(16, 13).Trim(), false);
                timing.OnBibFinished(code, race_time);
                return true;
            }
            if (line.Substring(0, 2) == "CS")
            {
                int.TryParse(line.Substring(8, 4), out code);
                Time race_time = new Time(line.Substring(16, 13).Trim(), false);
                timing.OnBibFinishedTimeout(code, race_time);
                return true;
            }
            if (line.Substring(0, 2) == "#H")
            {
                int channel = 0;
                // The one-digit channel is reported one higher, so "#H0" becomes channel "1"; code
                // stays 0 because this branch never reads it.
                int.TryParse(line.Substring(3, 1), out channel);
                Time race_time = new Time(line.Substring(16, 13).Trim(), false);
                timing.OnChannel(new ChannelEventArgs(line, code) { Channel = (channel + 1).ToString(), Time = race_time, ChannelType = ChannelTypes.Regular });
                return true;
            }
            return false;
        }
        #endregion

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.TagHeuer_Cp540;
                settings.Layer = CommunicationSettings.enumLayer.TcpClient;
                settings.TcpClientSettings.RemotePort = 7000;
                // Lines end with CR (13) only.
                settings.LineEndDelimiter = new int[] { 13 };
                return settings;
            }
        }

        #region Commands
        internal static void SendCommand(Timing t, string commandText)
        {
            commandText = AppendChecksum(t, @"<CR><LF>" + commandText);
            t.SendEncapsulated(commandText);
        }

        /// <summary>
        /// On a serial link this appends "+" and the checksum; on any other layer the text is
        /// returned unchanged.
        /// </summary>
        internal static string AppendChecksum(Timing t, string commandText)
        {
            if (t.Settings.Layer == CommunicationSettings.enumLayer.Serial)
                commandText += @"+" + CreateChecksum(commandText);
            return commandText;
        }
        private static string CreateChecksum(string commandText)
        {
            // Only the literal "<CR><LF>" text is removed before summing, so the prefix never
            // counts toward the checksum.
            commandText = commandText.Replace("<CR><LF>", "");
            int i = 0;
            foreach (char c in commandText)
                i += c;
            // Sums the character codes and prints the total as uppercase hex of at least four
            // digits: "AB" gives 65+66=131, which is "0083", so a serial link sends
            // "<CR><LF>AB+0083". PadLeft adds nothing after X4, and sums above 0xFFFF produce more
            // digits.
            return i.ToString(@"X4").PadLeft(4, '0');
        }
        #endregion
    }
}
