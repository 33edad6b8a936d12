using System;

namespace evdaro.Communication
{
    /// <summary>
    /// A connection that is not a Communication but shows its state the same way.
    /// </summary>
    public interface ICommunication
    {
        enumConnectionState ConnectionState { get; }
        bool Enabled { get; set; }
        event EventHandler<PortConnectionStateChangedEventArgs> PortConnectionStateChanged;
        void Connect();
        void Disconnect();
        string ToString();
    }
}
