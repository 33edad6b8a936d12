/*
 * Serializable log entry carrying a timestamp, a LogTypes category and the message text.
 */
using System;
using evdaro.Logging;

namespace Screens.Exchange.Packets
{
    [Serializable]
    public class ServerLogPacket
    {
        public DateTime Timestamp { get; set; }
        public LogTypes LogType { get; set; }
        public string Message { get; set; }
    }
}
