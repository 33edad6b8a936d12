/*
 * Handles space-separated lines from a passing exporter and acknowledges each message. An S0
 * message gets the fixed reply "R0 0 ACK". An N0 message carries passings between its loop token
 * and its last two tokens; each is raised as a passing, and the message is answered with the loop,
 * S0 and the second-to-last token. The method returns true for every line.
 */
using System;
using evdaro.Competition;
using evdaro.Communication;
using evdaro.Communication.Timing;

namespace evdaro.Communication.Timing.MyLaps
{
    public static class ToolkitTcpIpExporter
    {
        public static bool ParseLine(Timing timing, string line)
        {
            line = line.Trim();
            var chunks = line.Split(new string[] { " " }, StringSplitOptions.None);
            if (chunks.Length >= 2)
            {
                switch (chunks[1])
                {
                    case "S0":
                        timing.SendEncapsulated("R0 0 ACK");
                        break;
                    case "N0":
                        var loop = chunks[0];
                        // Reads the tokens from index 2 up to the last two: "L1 N0 A B X Y" reads
                        // A and B and replies "L1 S0 X".
                        for (int i = 2; i < chunks.Length - 2; i++)
                        {
                            var passing = chunks[i];
                            if (passing.Length >= 20)
                            {
                                // The code is the first 7 characters and the time the next 12.
                                // Tokens under 20 characters, such as the empty ones left by
                                // double spaces, are skipped.
                                var code = passing.Substring(0, 7);
                                var time = new Time(passing.Substring(7, 12), true);
                                timing.TimingEvents.OnPassing(new PassingEventArgs(code)
                                {
                                    Channel = loop,
                                    Time = time,
                                });
                            }
                        }
                        timing.SendEncapsulated(chunks[0] + " S0 " + chunks[chunks.Length - 2]);
                        break;
                }
            }
            return true;
        }
        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings s = new TimingSettings();
                s.LineEndDelimiter = new int[] { 13, 10 };
                s.Device = Devices.MyLaps_ToolkitTcpIpExporter;
                s.Layer = CommunicationSettings.enumLayer.TcpServer;
                // TCP server: the device connects to this local port.
                s.TcpServerSettings.LocalPort = 3097;
                return s;
            }
        }
    }

}
