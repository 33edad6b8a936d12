/*
 * Reads fixed-width 25-character lines from a Matrix Powertag reader and raises bib passings on
 * the channel Powertag. Once the port connects it sends Q to the device, and it supplies serial
 * settings of 9600 baud, 7 data bits and even parity.
 */
using evdaro.Competition;
using evdaro.Communication.Serial;
using System;
using System.IO.Ports;

namespace evdaro.Communication.Timing.Matrix
{
    public class Powertag
    {
        public static DateTime lastTimeReceived = DateTime.MinValue;

        internal static bool ParseLine(Timing source, string line)
        {
            DateTime timeNow = DateTime.Now;
            // This is set for every line, including lines rejected below.
            lastTimeReceived = timeNow;
            if (line.Length == 25)
            {
                // int.Parse throws if the first seven characters are not digits.
                int transponder = int.Parse(line.Substring(0, 7));
                // Characters 7 to 15 give hours, minutes, seconds and milliseconds, so 101502345
                // becomes 10:15:02.345.
                Time time = new Time(line.Substring(7, 2) + ":" + line.Substring(9, 2) + ":" + line.Substring(11, 2) + "." + line.Substring(13, 3),true);
                // Leading zeros are trimmed from the nine-character bib, so 000001234 becomes
                // 1234.
                string bib = line.Substring(16, 9).TrimStart(new char[] {'0'});
                source.TimingEvents.OnBibPassing(new PassingEventArgs(bib) {Channel = "Powertag", Time = time});
                return true;
            }
            return false;
        }

        internal static void HandleStateChange(Timing timing, PortConnectionStateChangedEventArgs args)
        {
            if (args.ConnectionState == PortConnectionState.Connected)
            {
                timing.SendEncapsulated("Q");
            }
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.Matrix_Powertag;
                settings.Layer = CommunicationSettings.enumLayer.Serial;
                settings.SerialSettings.Baudrate = 9600;
                settings.SerialSettings.Databits = 7;
                settings.SerialSettings.Stopbits = StopBits.One;
                settings.SerialSettings.Parity = Parity.Even;
                settings.LineEndDelimiter = new[] { 0x0D, 0x0A };
                return settings;
            }
        }



    }
}
