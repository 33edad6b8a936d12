/*
 * Event data with a Record flag and a Timeout span. The constructor sets both together, and the
 * public setters keep them writable afterwards. There is no parameterless constructor, so both
 * values must be given whenever the event is raised.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;

using OptiCx.Exchange;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Windows;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class RecordingEventArgs : EventArgs
    {
        private bool rec;
        private TimeSpan outTime;
        public bool Record
        {
            get { return rec; }
            set { rec = value; }
        }
        public TimeSpan Timeout
        {
            get { return outTime; }
            set { outTime = value; }
        }

        public RecordingEventArgs(bool record, TimeSpan timeout)
        {
            Record = record;
            Timeout = timeout;
        }
    }





}
