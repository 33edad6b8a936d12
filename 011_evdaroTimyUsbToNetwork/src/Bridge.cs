using evdaro.Communication;
using evdaro.Communication.Timing.Usb;

namespace evdaro.TimyUsbToNetwork
{
    /// <summary>
    /// Joins the Timy to the network: each Timy line goes to every client of the output port and
    /// to the raw log, and each line from a client goes to the Timy as a command. Kept apart from
    /// the window, which only shows the lines.
    /// </summary>
    public class Bridge
    {
        private readonly AlgeTimy timyUsb;
        private readonly evdaro.Communication.Communication outputPort;
        private readonly evdaro.Logging.Logging rawLog;

        public Bridge(AlgeTimy timyUsb, evdaro.Communication.Communication outputPort, evdaro.Logging.Logging rawLog)
        {
            this.timyUsb = timyUsb;
            this.outputPort = outputPort;
            this.rawLog = rawLog;

            this.outputPort.LineReceived += this.OutputPort_LineReceived;
            this.timyUsb.LineReceived += this.TimyUsb_LineReceived;
        }

        /// <summary>
        /// Every line from a network client is passed unchanged to the device as a command.
        /// </summary>
        private void OutputPort_LineReceived(object sender, LineReceivedEventArgs e)
        {
            this.timyUsb.SendCommand(e.Line);
        }

        /// <summary>
        /// Each device line is first forwarded to clients, then logged.
        /// </summary>
        private void TimyUsb_LineReceived(object sender, DataReceivedEventArgs e)
        {
            this.outputPort.SendEncapsulated(e.Data);
            this.rawLog.LogLine(e.Data);
        }
    }
}
