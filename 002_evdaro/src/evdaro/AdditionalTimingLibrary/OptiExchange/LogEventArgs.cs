/*
 * Carries one log entry as event data: a LogLevels severity, a message text and an optional
 * exception, each kept in a private field behind a read-write property that does no checking.
 */
using System;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class LogEventArgs : EventArgs
    {

        private LogLevels logLevel;
        public LogLevels LogLevel
        {
            get { return logLevel; }
            set { logLevel = value; }
        }

        private string message;
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        private Exception exception;
        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }


    }
}
