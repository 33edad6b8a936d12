using System;

namespace evdaro.Communication.Packets
{
    /// <summary>
    /// The heartbeat a server sends its clients: the server's clock and the computer it runs on.
    /// </summary>
    [Serializable]
    public class Ping
    {
        public DateTime ServerTime { get; set; }
        public string ComputerName { get; set; }

        public Ping()
        {
            ServerTime = DateTime.Now;
            ComputerName = Environment.MachineName;
        }
    }
}
