/*
 * Parses lines from a decoder connection, splitting each on a separator literal. One kind of line
 * reports how many passings the decoder holds. That count is compared with the highest passing
 * number already received for the same Timing instance, and the gap is requested through
 * SendEncapsulated. Other lines are read as passings, which update that number and raise a channel
 * or interval event. Per-instance counters live in a ConditionalWeakTable, while the public static
 * fields copy the latest values from whichever instance parsed last.
 */
using System;
using System.Runtime.CompilerServices;

namespace evdaro.Communication.Timing.RaceResult
{
    public class RaceResultSystem
    {
        /// <summary>
        /// These static counters mirror the latest values seen by any Timing instance; catch-up
        /// requests use the counters kept for each Timing instance.
        /// </summary>
        public static int PassingsCountInDecoder = 0;
        public static int RecentPassingNumberReceivedFromDecoder = 0;
        public static DateTime lastTimeReceived = DateTime.MinValue;

        private class DecoderState
        {
            public int PassingsCountInDecoder;
            public int RecentPassingNumberReceivedFromDecoder;
        }

        /// <summary>
        /// Entries live as long as their Timing key; GetOrCreateValue starts a new entry with both
        /// counters at zero.
        /// </summary>
        private static readonly ConditionalWeakTable<Timing, DecoderState> decoderStates = new ConditionalWeakTable<Timing, DecoderState>();

        internal static bool ParseLine(Timing t, string line)
        {
            string[] parts = line.Split(new string[] { "" }, StringSplitOptions.None);
            // Without the separator, Split returns the whole line as one part, so such lines are
            // rejected before lastTimeReceived changes.
            if (parts.Length == 1)
            {
                return false;
            }

            lastTimeReceived = DateTime.Now;

            if (parts[0] == "")
            {
                DecoderState state = decoderStates.GetOrCreateValue(t);
                state.PassingsCountInDecoder = int.Parse(parts[1]);
                PassingsCountInDecoder = state.PassingsCountInDecoder;
                // Worked example: the decoder holds 120 and the last received is 100, so 20 are
                // missing and passings 101 to 120 are requested. If the decoder holds 50 after 100
                // were received, the count went backwards: the counter resets to 0 and passings 1
                // to 50 are requested. Equal values request nothing.
                int missingPassings = state.PassingsCountInDecoder - state.RecentPassingNumberReceivedFromDecoder;
                if (missingPassings < 0)
                {
                    state.RecentPassingNumberReceivedFromDecoder = 0;
                    RecentPassingNumberReceivedFromDecoder = 0;
                    missingPassings = state.PassingsCountInDecoder;
                }
                if (missingPassings > 0)
                {
                    t.SendEncapsulated((state.RecentPassingNumberReceivedFromDecoder + 1).ToString() + "" + state.PassingsCountInDecoder.ToString());
                }
                return true;
            }

            // A passing line needs six fields, read in order: number, transponder, date, time,
            // event id and hits.
            if (parts.Length < 6)
            {
                return false;
            }

            int index = parts[0] == "" ? 1 : 0;
            int passingNumber = 0;
            if (!int.TryParse(parts[index++], out passingNumber))
            {
                return false;
            }
            // The passing number is stored as soon as it parses, so the next count line only
            // requests passings after it.
            decoderStates.GetOrCreateValue(t).RecentPassingNumberReceivedFromDecoder = passingNumber;
            RecentPassingNumberReceivedFromDecoder = passingNumber;

            string transponder = parts[index++];
            string date = parts[index++];
            evdaro.Competition.Time time = new evdaro.Competition.Time(parts[index++], true);
            string eventId = parts[index++];
            string hits = parts[index++];
            if (parts.Length > index) index++;
            if (parts.Length > index) index++;
            if (parts.Length > index) index++;
            if (parts.Length > index) index++;
            if (parts.Length > index) index++;
            bool isStoredDetection = (parts.Length > index ? parts[index++] : "") == "";

            if (hits == "" || hits == "")
            {
                t.TimingEvents.OnChannel(new ChannelEventArgs(line) { Bib = "", Channel = "", Time = time });
            }
            else
            {
                t.TimingEvents.OnInterval(new PassingEventArgs(transponder) { Channel = "", Time = time, IsStoredDetection = isStoredDetection });
            }
            return true;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings ts = new TimingSettings();
                ts.Device = Devices.RaceResult_System;
                ts.Layer = CommunicationSettings.enumLayer.TcpClient;
                ts.TcpClientSettings.RemotePort = 3601;
                ts.LineEndDelimiter = new int[] { 13, 10 };
                return ts;
            }
        }
    }
}
