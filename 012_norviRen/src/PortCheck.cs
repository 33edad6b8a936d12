using evdaro.Communication;
using evdaro.Communication.Wpf;

namespace evdaro.UserInterfaces
{
    /// <summary>
    /// The port dialog of the status bar: the live monitor of the input port or of the output
    /// ports (state, lines in and out, connect, disconnect, send).
    /// </summary>
    public class PortCheck : CommunicationWindow
    {
        public PortCheck(Communication.Communication port) : base(port, port.ToString())
        {
        }

        public PortCheck(MultipleCommunication ports) : base(ports.Ports, "Ports Out")
        {
        }
    }
}
