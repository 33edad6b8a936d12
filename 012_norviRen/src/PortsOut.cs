using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using evdaro.Communication;

namespace norviRen
{
    /// <summary>
    /// The output ports: each time the input ticks goes on to all of them.
    /// </summary>
    public class PortsOut : MultipleCommunication
    {
        private string lastLine;

        public PortsOut(ISynchronizeInvoke synchronizationObject, IList<CommunicationSettings> settings, PortIn input)
            : base(synchronizationObject, settings)
        {
            input.ClockTick += this.Input_ClockTick;
        }

        public int CountConnected => this.Count(enumConnectionState.Connected);
        public int CountConnecting => this.Count(enumConnectionState.Connecting);
        public int CountDisconnected => this.Count(enumConnectionState.Disconnected);

        private int Count(enumConnectionState state)
        {
            return this.Ports.Count(p => p.ConnectionState == state);
        }

        /// <summary>
        /// The time goes out as the Timy PC timer's status line (tenths, no channel active), so
        /// a timing port reads it back; each line is sent once, however often the input ticks.
        /// </summary>
        private void Input_ClockTick(object sender, DateTime time)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.f}  ;          @@", time);
            if (line == this.lastLine) return;
            this.lastLine = line;
            this.SendEncapsulated(line);
        }
    }
}
