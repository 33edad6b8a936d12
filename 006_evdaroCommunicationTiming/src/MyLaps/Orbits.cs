/*
 * Parses comma-separated decoder lines into passing events timed against a shared start time. A C
 * line whose fifth and sixth fields are O and N sets the static StartTime from its fourth field. A
 * P line with four fields raises a passing for the code in its second field, at its time plus
 * StartTime. Until such a C line arrives, StartTime is zero.
 */
using System;
using System.Text;
using System.Collections.Concurrent;
using evdaro.Competition;
using evdaro.Communication;
using evdaro.Communication.Timing;

namespace evdaro.Communication.Timing.MyLaps
{
    /* http://www.mylaps.com/downloads/downloads-external/Orbits_Data_Output_Format_v1.9.pdf */
    public static class Orbits
    {
        public static Time StartTime { get; set; }
        static Orbits()
        {
            StartTime = Time.Zero;
        }
        public static bool ParseLine(TimingEvents timing, string @line)
        {
            // Empty fields are dropped, which shifts indexes: "P,123,,00:01:02.500" yields three
            // entries and is rejected.
            var splitted = line.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (splitted.Length < 1)
                return false;

            switch (splitted[0])
            {
                case "C":
                    if (splitted.Length == 6 && splitted[4] == "O" && splitted[5] == "N")
                    {
                        // Null characters are stripped from every field that is used, here and in
                        // the P case.
                        StartTime = new Time(splitted[3].Replace("\0", ""), true);
                        return true;
                    }
                    break;

                case "P":
                    if (splitted.Length == 4)
                    {
                        var time = new Time(splitted[3].Replace("\0", ""), true) + StartTime;
                        var channel = splitted[1].Replace("\0", "");
                        timing.OnPassing(new PassingEventArgs(channel)
                        {
                            Channel = ProtocolStrings.Decoder,
                            ChannelType = ChannelTypes.Regular,
                            Time = time,
                        });
                        return true;
                    }
                    break;
            }
            return false;
        }
        public static TimingSettings DefaultTimingSettings
        {
            get 
            { 
                TimingSettings s = new TimingSettings();
                s.Device = Devices.MyLaps_Orbits;
                s.Layer = CommunicationSettings.enumLayer.TcpClient;
                // Connects out as a TCP client to port 50000; lines end with CR LF.
                s.TcpClientSettings.RemotePort = 50000;
                s.LineEndDelimiter = new int[] { 13, 10 };
                return s; 
            }
        }
    }
}
