/*
 * Decodes fixed-column lines from a timer into channel, start and finish events on a TimingEvents
 * object, choosing the line kind from a one- or two-character prefix. It also formats outgoing
 * print lines: PrintLine adds a prefix, then AppendChecksum appends a character-sum checksum only
 * when the link is serial. The result goes out through SendEncapsulated.
 */
using System;

namespace evdaro.Communication.Timing.TagHeuer
{
    public class Cp540
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Trim();
            // Lines under 36 characters are rejected, so the column reads below, which reach index
            // 28 at most, cannot run past the end.
            if (line.Length < 36)
            {
                return false;
            }

            // Stays 0 when the bib columns are not numeric, because TryParse failures are ignored.
            int bib = 0;
            if (line.Substring(0, 1) == "")
            {
                int.TryParse(line.Substring(3, 4), out bib);
                string channel = line.Substring(14, 1);
                string timeText = line.Substring(16, 13);
                string trimmedTimeText = timeText.TrimStart(new char[] { ' ' });
                // Restores the 13-column width after leading spaces are removed. With 3 leading
                // spaces the trimmed text has 10 characters, so 3 characters from the pad literal
                // are put in front.
                if (trimmedTimeText.Length < 13)
                {
                    timeText = "".Substring(0, 13 - trimmedTimeText.Length) + trimmedTimeText;
                }
                evdaro.Competition.Time time = new evdaro.Competition.Time(timeText, true);

                // Stays Regular unless column 1 matches one of the markers below.
                ChannelTypes channelType = ChannelTypes.Regular;
                if (line.Substring(1, 1) == "")
                {
                    channelType = ChannelTypes.Regular;
                }
                else if (line.Substring(1, 1) == "")
                {
                    channelType = ChannelTypes.Deleted;
                }
                else if (line.Substring(1, 1) == "")
                {
                    channelType = ChannelTypes.Duplicated;
                }
                else if (line.Substring(1, 1) == "")
                {
                    channelType = ChannelTypes.Manually;
                }

                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = channel, Time = time, ChannelType = channelType });
                return true;
            }

            if (line.Substring(0, 2) == "")
            {
                int.TryParse(line.Substring(8, 4), out bib);
                evdaro.Competition.Time finishTime = new evdaro.Competition.Time(line.Substring(16, 13).Trim(), false);
                timing.OnBibFinished(bib, finishTime);
                return true;
            }

            if (line.Substring(0, 2) == "")
            {
                int.TryParse(line.Substring(8, 4), out bib);
                evdaro.Competition.Time startTime = new evdaro.Competition.Time(line.Substring(16, 13).Trim(), false);
                timing.OnBibStarted(bib, startTime);
                return true;
            }

            if (line.Substring(0, 2) == "")
            {
                int channelNumber = 0;
                int.TryParse(line.Substring(3, 1), out channelNumber);
                evdaro.Competition.Time channelTime = new evdaro.Competition.Time(line.Substring(16, 13).Trim(), false);
                // Column 3 holds a zero-based channel number that is shown one-based, so 0 becomes
                // channel 1. The bib stays 0 on this path.
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = (channelNumber + 1).ToString(), Time = channelTime, ChannelType = ChannelTypes.Regular });
                return true;
            }

            return false;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings ts = new TimingSettings();
                ts.Device = Devices.TagHeuer_Cp540;
                ts.Layer = CommunicationSettings.enumLayer.TcpClient;
                ts.TcpClientSettings.RemotePort = 7000;
                ts.LineEndDelimiter = new int[] { 13 };
                return ts;
            }
        }

        internal static void PrintLine(Timing t, string text)
        {
            text = AppendChecksum(t, "" + text);
            t.SendEncapsulated(text);
        }

        internal static string AppendChecksum(Timing t, string text)
        {
            if (t.Settings.Layer == CommunicationSettings.enumLayer.Serial)
            {
                text = text + "" + CalculateChecksum(text);
            }
            return text;
        }

        private static string CalculateChecksum(string text)
        {
            // Spaces are not counted, and the sum is of character codes, so A B gives 65 + 66 =
            // 131. PadLeft only lengthens, so a sum with more than four digits stays whole.
            text = text.Replace(" ", "");
            int sum = 0;
            foreach (char c in text)
            {
                sum += c;
            }
            return sum.ToString("").PadLeft(4, '0');
        }
    }
}
