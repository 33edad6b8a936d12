/*
 * Supplies default serial settings for this device and decodes its plus-separated lines into
 * channel events. A line needs at least five fields: channel number, bib number and a nine-digit
 * time, with any further fields ignored.
 */
using System;
using evdaro.Communication;

using evdaro.Competition;
using evdaro.Communication.Serial;

namespace evdaro.Communication.Timing.DigitechTiming
{
    public class Master
    {
        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                // Lines end at carriage return (13); the port runs at 19200 baud.
                settings.LineEndDelimiter = new int[] { 13 };
                settings.Device = Devices.DigitechTiming_Master;
                settings.Layer = CommunicationSettings.enumLayer.Serial;
                settings.SerialSettings.Baudrate = 19200;
                return settings;
            }
        }

        internal static bool ParseLine(Timing timing, string line)
        {
            line = line.Trim();
            string[] arr = line.Split(new string[] { "+" }, StringSplitOptions.None);
            if (arr.Length < 5)
            {
                return false;
            }
            // int.Parse throws on a non-numeric channel or bib field instead of returning false.
            int channel = int.Parse(arr[0]);
            int zeit = int.Parse(arr[1]);
            Time time = null;
            if (arr[2].Length == 9)
            {
                string zeitStrMsMs = arr[2];
                // Nine digits become hours, minutes, seconds and thousandths: "123456789" gives
                // "12:34:56.789"; any other length yields a default Time.
                time = new Time(zeitStrMsMs.Substring(0, 2) + ":" + zeitStrMsMs.Substring(2, 2) + ":" + zeitStrMsMs.Substring(4, 2) + "." + zeitStrMsMs.Substring(6, 3), false);
            }
            else
            {
                time = new Time();
            }
        
            // The channel number is turned back into text, so "03" is reported as channel "3".
            timing.TimingEvents.OnChannel(new ChannelEventArgs(line, zeit) { Channel = channel.ToString(), Time = time });
            return true;
        }
    }

}
