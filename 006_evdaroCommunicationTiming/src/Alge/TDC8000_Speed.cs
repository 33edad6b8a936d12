using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    public class TdC8000_Speed
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length <= 12)
                return false;

            int bib = 0;
            if (line.Length < 5) return false;
            if (!int.TryParse(line.Substring(1, 4), out bib))
                return false;

            if (line.Substring(0, 1) == "I")
            {
                if (line.Substring(6, 3) == "VM " || line.Substring(6, 3) == "VH " || line.Substring(6, 3) == "V1 ")
                {
                    SpeedEventArgs ea = new SpeedEventArgs(bib, line.Substring(6, 3));
                    decimal speed;
                    // Reads up to 8 characters at offset 13, with the dot replaced by the
                    // culture's decimal separator. An unparsable value leaves speed at 0, and the
                    // event is still raised.
                    decimal.TryParse(line.Substring(13, Math.Min(8, line.Length - 13)).Replace(".", System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), out speed);
                    ea.Speed = speed;
                    timing.OnSpeed(ea);
                    return true;
                }
            }

            string channelSign = line.Substring(0, 1);
            string channelName = line.Substring(6, 2);

            if (line.Length < 23) return false;

            ChannelTypes channelType;
            if (channelSign == "I")
                channelType = ChannelTypes.Regular;
            else
                channelType = ChannelTypes.Duplicated;
            timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = channelName, Time = new Time(line.Substring(10, 13).TrimEnd(), true), ChannelType = channelType });
            return false;
        }
    }
}
