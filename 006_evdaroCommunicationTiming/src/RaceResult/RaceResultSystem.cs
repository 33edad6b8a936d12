/*
 * Turns semicolon-separated lines from a RaceResult decoder into timing events and keeps the
 * passings stored in the decoder caught up. ParseLine handles two kinds of line. An "SR" line
 * reports how many passings the decoder holds and may trigger a request for the ones not yet
 * received. A passing line has its file number remembered, so the next request starts after it.
 * Progress is kept for each Timing instance in a weak table, and every update is also copied to
 * the public static fields; DefaultTimingSettings supplies a fresh connection profile for this
 * device.
 */
using System;
using System.Runtime.CompilerServices;
using evdaro.Competition;

namespace evdaro.Communication.Timing.RaceResult
{
    public class RaceResultSystem
    {
        /// <summary>
        /// These static counters mirror the latest values seen by any RaceResult connection;
        /// catch-up requests use the counters kept for each Timing instance.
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
        /// Keyed by Timing reference, so an entry disappears when its Timing is garbage-collected.
        /// GetOrCreateValue hands back a zeroed DecoderState on first use, so a new connection
        /// starts from passing 0.
        /// </summary>
        private static readonly ConditionalWeakTable<Timing, DecoderState> decoderStates = new ConditionalWeakTable<Timing, DecoderState>();
        #region Event handlers
        internal static bool ParseLine(Timing timing, String line)
        {
            
            string[] parts = line.Split(new string[] { ";" }, StringSplitOptions.None);
            // A line without any semicolon is not treated as a decoder message; only lines that
            // pass this check update lastTimeReceived.
            if (parts.Length == 1) return false;
            lastTimeReceived = DateTime.Now;
            if (parts[0] == "SR") /*serial downloading*/
            {
                DecoderState state = decoderStates.GetOrCreateValue(timing);
                // A non-numeric count makes Int32.Parse throw out of ParseLine.
                state.PassingsCountInDecoder = Int32.Parse(parts[1]);
                PassingsCountInDecoder = state.PassingsCountInDecoder;
                int decoder_passing_count = state.PassingsCountInDecoder - state.RecentPassingNumberReceivedFromDecoder;
                // A decoder reporting fewer passings than have already been read is treated as a
                // new or reset decoder, and reading restarts at 1: a report of 20 after reading up
                // to 150 gives -130, so the request becomes "1;20".
                if (decoder_passing_count < 0)//new decoder
                {
                    state.RecentPassingNumberReceivedFromDecoder = 0;
                    RecentPassingNumberReceivedFromDecoder = 0;
                    decoder_passing_count = state.PassingsCountInDecoder;
                }
                // Requests the missing range as "first;last": with 100 read and 120 reported it
                // sends "101;120", and a difference of zero sends nothing.
                if (decoder_passing_count > 0) //we haven't read in all passings from decoder
                    timing.SendEncapsulated((state.RecentPassingNumberReceivedFromDecoder + 1).ToString() + ";" + state.PassingsCountInDecoder.ToString()); //request new last numbers
                return true;
            }
            if (parts.Length < 6) return false;
            // A leading "CH" shifts every field one place to the right; otherwise the file number
            // is the first field.
            int offset =(parts[0]=="CH")?1:0;
            int file_number = 0;
            // Storing the file number before the event is raised means the next "SR" request
            // starts right after this passing.
            if (Int32.TryParse(parts[offset++], out file_number))
            {
                decoderStates.GetOrCreateValue(timing).RecentPassingNumberReceivedFromDecoder = file_number;
                RecentPassingNumberReceivedFromDecoder = file_number;
                string bib = parts[offset++];
                // The field after the bib and the field after the time are skipped; the field
                // after the second skip is the code.
                offset++;
                Time race_time = new Time(parts[offset++],true);
                offset++;
                string code_string = parts[offset++];
                // Up to five further fields are skipped, stopping at the end of the array, and the
                // field after them marks a passing replayed from decoder storage when it reads
                // "STORED".
                if (parts.Length > offset) offset++;
                if (parts.Length > offset) offset++;
                if (parts.Length > offset) offset++;
                if (parts.Length > offset) offset++;
                if (parts.Length > offset) offset++;
                bool storedPassing = (parts.Length > offset ? parts[offset++] : "") == "STORED";
                // A "Start" or empty code is raised as a channel event with no bib, and any other
                // code as a passing carrying the bib; both use channel "T0".
                if (code_string == "Start" || code_string == "")
                    timing.TimingEvents.OnChannel(new ChannelEventArgs(line) { Bib = "", Channel = "T0", Time = race_time });
                else
                    timing.TimingEvents.OnPassing(new PassingEventArgs(bib) { Channel="T0", Time = race_time, IsStoredDetection = storedPassing  });
                return true;
            }
            // A non-numeric file number means the line is not read as a passing and nothing is
            // raised.
            return false;
        }
        #endregion

        /// <summary>
        /// Each get builds a new TimingSettings: a TCP client to port 3601, with lines ending in CR
        /// LF (13, 10).
        /// </summary>
        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.RaceResult_RaceResultSystem;
                settings.Layer = CommunicationSettings.enumLayer.TcpClient;
                settings.TcpClientSettings.RemotePort = 3601;
                settings.LineEndDelimiter = new int[]{13,10};
                return settings;
            }
        }
    }
}
