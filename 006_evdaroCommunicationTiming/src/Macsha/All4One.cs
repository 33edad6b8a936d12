/*
 * Supplies TCP defaults and decodes lines whose fields are separated by a run of ten S characters
 * into passing events. Each line with that separator updates lastTimeReceived, even one whose
 * first field is in the ignored list. When the connection becomes Connected,
 * OnConnectionStateChanged sends CVRP to the device through SendEncapsulated.
 */
using System;
using evdaro.Communication;
using evdaro.Competition;
using evdaro.Communication.Timing;

namespace evdaro.Communication.Timing.Macsha
{
    public class All4One
    {
        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                return new TimingSettings
                {
                    Device = Devices.Macsha_All4One,
                    Layer = CommunicationSettings.enumLayer.Tcp,
                    TcpClientSettings =
                    {
                        RemotePort = 10002
                    },
                    LineEndDelimiter = new int[] { 13, 10 }
                };
            }
        }

        /// <summary>
        /// Field separator used by Split; a line without it yields one field and is rejected.
        /// </summary>
        private static string[] headers = new string[] { "SSSSSSSSSS" };
        private static string[] ignoredHeaders = new string[]
        {
            StringResources.LookupString(37979),
            StringResources.LookupString(38538),
            StringResources.LookupString(38582),
            StringResources.LookupString(38562),
            StringResources.LookupString(38608),
            StringResources.LookupString(38649),
            StringResources.LookupString(38677),
            StringResources.LookupString(38682),
            StringResources.LookupString(38659),
            StringResources.LookupString(38670),
            StringResources.LookupString(38713),
            StringResources.LookupString(38691),
            StringResources.LookupString(38701),
            StringResources.LookupString(38743),
            StringResources.LookupString(38751),
            StringResources.LookupString(38727),
            StringResources.LookupString(38643)
        };
        internal static bool ParseLine(Timing timing, string line)
        {
            string[] arr = line.Split(headers, StringSplitOptions.None);
            if (arr.Length == 1) return false;

            // Set before the ignored-header check, so ignored lines also count as received data.
            lastTimeReceived = DateTime.Now;
            if (Array.IndexOf(ignoredHeaders, arr[0]) >= 0) return false;
            // int.Parse throws when the first field is neither ignored nor numeric.
            var startnr = int.Parse(arr[0]);
            string device = arr[1];
            string channel = arr[2];
            // Field 3 is skipped; in field 4 each " / " is replaced by two spaces before the time
            // is parsed.
            Time time = new Time(arr[4].Replace(" / ", "  "));
            // Field 2 goes into the PassingEventArgs constructor argument, the slot
            // ChannelLineParser fills with the bib, while field 1 becomes Channel.
            timing.TimingEvents.OnPassing(new PassingEventArgs(channel) { Channel = device, Time = time });
            return true;
        }
        internal static void OnConnectionStateChanged(Timing timing, PortConnectionStateChangedEventArgs e)
        {
            if (e.ConnectionState == enumConnectionState.Connected)
            {
                // Only the Connected state sends CVRP, once per connection.
                timing.SendEncapsulated("CVRP");
            }
        }
        /// <summary>
        /// Public and static, so it is shared by every connection using this class; it stays
        /// DateTime.MinValue until a line with the separator arrives.
        /// </summary>
        public static DateTime lastTimeReceived = DateTime.MinValue;
    }
}
