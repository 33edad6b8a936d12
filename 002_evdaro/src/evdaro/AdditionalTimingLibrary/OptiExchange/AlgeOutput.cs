/*
 * Turns competitor results and heat start, intermediate and finish times into text lines and sends
 * them over a serial or network connection to a timing device. It also watches lines coming back
 * from that device for a configured channel that starts video recording. Each send method checks
 * the base Enabled flag, then its own switch in AlgeOutputSettings, builds one line and passes it
 * to SendEncapsulated. Incoming lines arrive through OnLineReceived and are reported back through
 * the shared OptiExchange instance.
 */
#pragma warning disable 1591
using System;
using System.Linq;
using evdaro.Communication;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.Assorted;
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Sends runtimes, channel times and heat times to the alge device
    /// </summary>
    /// <remarks>
    /// Manual: https://www.alge-timing.com/fileadmin/user_upload/downloads/produkte/manual/Programming_Manual_2016-05-09.pdf
    ///
    /// Default Ports (Settings of the Backstop)
    /// Port 1: 9600.E.7.1
    /// Port 2: Ethernet
    /// Port 3: 9600.E.7.1
    /// Port 4: 9600.E.7.1
    /// </remarks>
    public class AlgeOutput : Communication.Communication
    {
        /// <summary>
        /// The port settings come from the exchange's settings, and the constructor opens the
        /// connection at once, so no further call is needed before sending.
        /// </summary>
        public AlgeOutput(OptiExchange optiExchange) : base(optiExchange.Settings.AlgeOutputPort)
        {
            // Set before Connect because OnLineReceived raises log and recording events through
            // this field.
            optiExchange_ = optiExchange;
            Connect();
        }

        private OptiExchange optiExchange_;


        public void SendResults(OptiCompetitorResults comp)
        {
            if (!Settings.Enabled) return;

            AlgeOutputSettings settings = this.Settings as AlgeOutputSettings;
            
            string line;

            // The lifted comparison is false when comp or its runtime is null, so a missing or
            // zero runtime sends nothing. The runtime line carries a "0:" prefix and uses the
            // competitor's own display precision.
            if (settings.SendRuntime == true && comp?.RuntimeDisplay?.Value > 0)
            {
                // The rank field stays blank for ranks of 0 or int.MaxValue, so unranked
                // competitors show no place.
                line = "#MX\t1\t" + comp.Bib.ToString().Trim(4, Assorted.StringExtensions.enumAlignment.Right, "0") + "\t2\t\t0:" + (comp.RuntimeDisplay ?? new Time()).ToAlgeTime(comp.RuntimeDisplayPrecision) + "\t4\t\t" + (comp.Rank > 0 && comp.Rank < int.MaxValue ? comp.Rank.ToString() : "").Trim(4, Assorted.StringExtensions.enumAlignment.Right);
                SendEncapsulated(line);
            }
            // This check is independent of the runtime line, so with both switches on, a finished
            // competitor produces two lines. The finish time always goes out at 1/10000 precision.
            if (settings.SendChanneltime == true && comp?.Finishtime?.Value > 0)
            {
                line = "#MX\t1\t" + comp.Bib.ToString().Trim(4, Assorted.StringExtensions.enumAlignment.Right, "0") + "\t2\t\t" + (comp.Finishtime ?? new Time()).ToAlgeTime(Precision.p1_10000) + "\t4\t\t" + (comp.Rank > 0 && comp.Rank < int.MaxValue ? comp.Rank.ToString() : "").Trim(4, Assorted.StringExtensions.enumAlignment.Right);
                SendEncapsulated(line);
            }
        }

        public void SendStart(Time time)
        {
            if (!Settings.Enabled) return;

            if (((this.Settings as AlgeOutputSettings).SendHeatStart == true))
            {

                // A negative time is replaced by a default-constructed Time before formatting. A
                // null time gets the prefix without the slash and is also formatted from a new
                // Time.
                if (time != null && time.Value < 0) time = new Time();

                string line = ((time != null && time.Value >= 0 ? "#SR1S/" : "#SR1S") +
                    "9".Trim(4, Assorted.StringExtensions.enumAlignment.Right, "9") +
                    "HLC|HLN2|HLS2|HNUM S 01|HTYP S |WNUM" +
                    (time ?? new Time()).ToAlgeTime(Precision.p1_10000) +
                    "|WLU0|WAL|WNOL1" +
                    "".Trim(4, Assorted.StringExtensions.enumAlignment.Right, "#"));

                SendEncapsulated(line);
            }
        }


        public void SendIntermediate(Time time)
        {
            if (!Settings.Enabled) return;

            if (((this.Settings as AlgeOutputSettings).SendHeatIntermediate == true))
            {
                if (time != null && time.Value < 0) time = new Time();

                string line = ((time != null && time.Value >= 0 ? "#SR1I" : "#SR1I") +
                    "9".Trim(4, Assorted.StringExtensions.enumAlignment.Right, "9") +
                    "HLC|HLN2|HLS2|HNUM I 01|HTYP S |WNUM" +
                    (time ?? new Time()).ToAlgeTime(Precision.p1_10000) +
                    "|WLU0|WAL|WNOL1" +
                    "".Trim(4, Assorted.StringExtensions.enumAlignment.Right, "#"));

                SendEncapsulated(line);
            }
        }


        public void SendFinish(Time time)
        {
            if (!Settings.Enabled) return;

            if (((this.Settings as AlgeOutputSettings).SendHeatFinish == true))
            {
                // Same clamping as SendStart; the line differs only in the F heat marker.
                if (time != null && time.Value < 0) time = new Time();

                string line = ((time != null && time.Value >= 0 ? "#SR1F" : "#SR1F") +
                    "9".Trim(4, Assorted.StringExtensions.enumAlignment.Right, "9") +
                    "HLC|HLN2|HLS2|HNUM F 01|HTYP S |WNUM" +
                    (time ?? new Time()).ToAlgeTime(Precision.p1_10000) +
                    "|WLU0|WAL|WNOL1" +
                    "".Trim(4, Assorted.StringExtensions.enumAlignment.Right, "#"));

                SendEncapsulated(line);
            }
        }


        protected override void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            base.OnLineReceived(sender, e);

            var Settings = this.Settings as AlgeOutputSettings;
            

            // Trigger recording when the configured channel is received
            if (e.Line.Length >= 8)
            {
                // Characters 6 and 7 of the incoming line are compared with RecordingChannelIn
                // (default "C1"). The length check above keeps Substring from throwing on shorter
                // lines.
                if (e.Line.Substring(6,2) == Settings.RecordingChannelIn)
                {
                    if (Settings.TriggerRecordingOnChanneltime == true)
                    {
                        optiExchange_.RaiseLogEvent(LogLevels.Information, Settings.RecordingChannelIn + " received from photocell" , null);
                        // RecordingDuration is in milliseconds, so the default of 800 asks for a
                        // recording of 0.8 seconds.
                        optiExchange_.RaiseRecordingStateChanged(true, TimeSpan.FromMilliseconds(Settings.RecordingDuration));
                    }
                }
            }

        }

        internal void SendResults(OptiHeat heat)
        {

            // Each competitor goes through the single-result overload, which rechecks the enabled
            // flags on every call, so switching output off mid-heat stops the remaining lines.
            foreach (var c in heat.Competitors)
                SendResults(c);
        }
    }
}
