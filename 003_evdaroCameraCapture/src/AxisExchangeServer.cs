using evdaro.Communication;
using System;
using System.Linq;
using evdaro.Assorted;
using System.ComponentModel;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Implements the Axis Exchange Server protocol.
    /// </summary>
    public class AxisExchangeServer : Communication.Communication
    {
        /// <summary>
        /// Gets the default CommunicationSettings for this communication object.
        /// </summary>
        public static CommunicationSettings DefaultSettings
        {
            // A new settings object is built on every read, so callers may change the returned
            // instance without affecting later reads.
            get
            {
                CommunicationSettings settings = CommunicationSettings.CreateTcpServer(8888, false);
                settings.TcpServerSettings.LocalPort = 8888;
                // Lines are split on '\n' only, so a trailing '\r' from the device stays in the
                // line text.
                settings.LineEndDelimiter = new int[] { (int)'\n' };
                return settings;
            }
        }

        /// <summary>
        /// Creates a new AxisExchangeServer
        /// </summary>
        /// <param name="synchronizationObject">The synchronizationobject events on this class are invoked from.</param>
        /// <param name="settings">The communication settings.</param>
        public AxisExchangeServer(ISynchronizeInvoke synchronizationObject, CommunicationSettings settings)
            : base(synchronizationObject, settings)
        {
        }

        /// <summary>
        /// This event is raised when the device reports motion.
        /// </summary>
        public event EventHandler<EventArgs> MotionDetected;       

        /// <summary>
        /// A line from the device was received.
        /// </summary>
        /// <param name="e">The reported line.</param>
        protected override void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            string line = e.Line;
            // The match ignores case and accepts "motion" anywhere in the line, so any line
            // containing that word raises the event.
            if (line.ToLower().Contains("motion"))
            {
                // The event is raised through the synchronization object, so handlers run on its
                // thread, not the receiving thread.
                Events.OnEvent(MotionDetected, this, new EventArgs(), synchronizationObject);
            }
            // The base handler still receives every line, including those that raised
            // MotionDetected.
            base.OnLineReceived(sender, e);
        }
    }
}
