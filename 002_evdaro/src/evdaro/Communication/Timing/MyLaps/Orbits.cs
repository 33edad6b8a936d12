/*
 * Parses bracketed records from an Orbits decoder. An RC record on loop 1 sets a shared start
 * time, and each GPS record raises a bib passing whose time is its own time added to that start
 * time. StartTime is static, so GPS records that arrive before any matching RC record are offset
 * from Time.Zero. The value also carries over between calls and between callers.
 */
using evdaro.Competition;
using System;
using System.Linq;
using evdaro.Communication.Serial;
using System.Text;
using System.Windows;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.DigitechTiming;


namespace evdaro.Communication.Timing.MyLaps
{
    public static class Orbits
    {
        public static evdaro.Competition.Time StartTime { get; set; } = Competition.Time.Zero;

        /// <summary>
        /// Parses a line from the Orbits Decoder.
        /// </summary>
        /// <param name="line">
        /// 
        /// Line:
        /// 24.09.2020 22:12:49.054 ORBITS_TIMER         0052                               [ RC! TIME 15:49:57.271],[ GPS! STATION 314158913],[ GPS! LOOP 1],[ GPS! HRC 1971597457092]
        /// 
        /// </param>
        public static bool ParseLine(TimingEvents timing, string line)
        {
            // The line is split at "],[" and empty pieces are dropped; the first piece must equal
            // "[RC!" or "[GPS!" exactly.
            string[] line1 = line.Split(new string[] { "],[" }, StringSplitOptions.RemoveEmptyEntries);
            if (line1.Length < 1) { return false; }
            string check = line1[0];
            switch (check)
            {
                case "[RC!":
                    // Only an RC record with exactly six pieces, whose last two are LOOP and 1,
                    // updates StartTime; any other RC record returns false.
                    if (line1.Length == 6 && line1[4] == "LOOP" && line1[5] == "1")
                    {
                        StartTime = new Time(line1[3].Replace("]", ""),true);
                        return true;
                    }
                    break;
                case "[GPS!":
                    if (line1.Length == 4)
                    {
                        Time t = new Time(line1[3].Replace("]", ""),true) + StartTime;
                        // Piece 1 is the bib and piece 3 is the time, each with closing brackets
                        // removed.
                        string bib = line1[1].Replace("]", "");
                        timing.OnBibPassing(new PassingEventArgs(bib) { Channel = "0", ChannelType = ChannelTypes.Regular, Time = t});
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.MyLaps_Orbits_Slave;
                settings.Layer = CommunicationSettings.enumLayer.TcpClient;
                settings.TcpClientSettings.RemotePort = 50000;
                settings.LineEndDelimiter = new[] { 0x0D, 0x0A };
                return settings;
            }
        }
    }
}
