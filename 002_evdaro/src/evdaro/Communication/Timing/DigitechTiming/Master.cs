/*
 * Reads semicolon-separated records from a Digitech timer and raises each one as a channel event,
 * with the first field as the channel name and the second as the number. It also supplies the
 * serial settings this device uses.
 */
using evdaro.Communication.Timing;
using evdaro.Competition;
using evdaro.Communication.Serial;
using System;
using evdaro.Communication.Timing.Evdaro;

namespace evdaro.Communication.Timing.DigitechTiming
{
    public class Master
    {

        internal static bool ParseLine(Timing source, string line)
        {
            line = line.Trim();
            string[] block = line.Split(new string[] { ";" }, StringSplitOptions.None);
            if (block.Length >= 5)
            {
                // int.Parse throws when either of the first two fields is not an integer, so such
                // lines raise an exception instead of returning false.
                int adr = int.Parse(block[0]);
                int nr = int.Parse(block[1]);
                Time t = null;
                // A nine-digit time such as 123456789 becomes 12:34:56.789; any other length gives
                // a default Time.
                if (block[2].Length == 9)
                {
                    string b = block[2];
                    t = new Time(b.Substring(0, 2) + ":" + b.Substring(2, 2) + ":" + b.Substring(4, 2) + "." + b.Substring(6, 3), true);
                }
                else
                { t = new Time(); }
                source.TimingEvents.OnChannel(new ChannelEventArgs(line, nr) { Channel = adr.ToString(), Time = t });
                return true;
            }
            return false;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.Digitech_Timing_1;
                settings.Layer = CommunicationSettings.enumLayer.Serial;
                settings.SerialSettings.Baudrate = 19200;
                settings.LineEndDelimiter = new[] { 0x0D };
                return settings;
            }
        }
    }
}
