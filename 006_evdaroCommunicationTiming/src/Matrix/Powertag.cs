/*
 * Turns fixed-width serial lines from a timing decoder into passing events and supplies the port's
 * default serial settings. ParsePassing stamps a static last-received time, then reads the loop
 * number, time of day and transponder code from fixed columns. OnPortConnected sends one framed
 * command each time the port reports Connected.
 */
using System;
using System.Text;
using System.Collections.Concurrent;
using System.IO.Ports;
using evdaro.Competition;
using evdaro.Communication;
using evdaro.Communication.Timing;
using System.Net.Sockets;

namespace evdaro.Communication.Timing.Matrix
{
    public class Powertag
    {
        public static DateTime lastTimeReceived = DateTime.MinValue;
        internal static bool ParsePassing(Timing timing, string @line)
        {
            // Set before the length check, so every line counts as activity, even one that is then
            // rejected.
            lastTimeReceived = DateTime.Now;
            if (line.Length != 25)
                return false;

            // Columns are 0–6 loop, 7–15 time as HHMMSSmmm and 16–24 code:
            // "0000001"+"123045678"+"000012345" gives 12:30:45.678 and code "12345" once the
            // leading zeros are trimmed. int.Parse throws on a non-digit loop field instead of
            // returning false.
            int loop = int.Parse(line.Substring(0, 7));
            Time time = new Time(line.Substring(7, 2) + ":" + line.Substring(9, 2) + ":" + line.Substring(11, 2) + "." + line.Substring(13, 3), true);
            var code = line.Substring(16, 9).TrimStart(new char[] { '0' });
            timing.TimingEvents.OnPassing(new PassingEventArgs(code)
            {
                Channel = ProtocolStrings.Decoder,
                Time = time,
            });

            return true;
        }


        internal static void OnPortConnected(Timing timing, PortConnectionStateChangedEventArgs e)
        {
            if (e.ConnectionState == enumConnectionState.Connected)
                timing.SendEncapsulated("\x02,0,7\x03");
        }


        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings s = new TimingSettings();
                s.Device = Devices.Matrix_Powertag;
                s.Layer = CommunicationSettings.enumLayer.Serial;
                s.SerialSettings.Baudrate = 9600;
                s.SerialSettings.Databits = 7;
                s.SerialSettings.Stopbits = StopBits.One;
                s.SerialSettings.Parity = Parity.Even;
                s.LineEndDelimiter = new int[] { 0x0D, 0x0A };
                return s;
            }
        }

    }
}
