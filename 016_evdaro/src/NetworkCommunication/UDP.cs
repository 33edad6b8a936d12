/*
 * Sends and receives text lines over UDP, ending each line with a carriage-return byte and raising
 * events for received lines, sent lines and errors. StartListening either binds to a port and
 * starts an asynchronous receive loop, or, for port 0, opens an unbound client that can only send.
 * StopListening closes the client and can reopen it send-only. Received datagrams are split at the
 * line-end byte, and trailing partial text is kept in a buffer shared across datagrams and
 * senders. LineReceived, LineSent and ExceptionThrown are marshalled onto the form's thread when
 * needed; LineReceivedDirect runs on the receiving thread.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace evdaro.NetworkCommunication
{
    public class UDP
    {
        #region Private Fields
        private Form form;
        private UdpClient udpclient;
        private IPEndPoint epListener;
        /// <summary>
        /// Holds text that followed the last line-end byte in earlier datagrams; it is prepended to
        /// the next completed line and then cleared.
        /// </summary>
        private String buffer = "";
        /// <summary>
        /// Matching one raw byte works with UTF-8, because 0x0D never appears inside a multi-byte
        /// UTF-8 sequence.
        /// </summary>
        private Byte lineEnd = (Byte)'\r';
        private Boolean isListening = false;
        private Encoding encoding = Encoding.UTF8;
        #endregion
        #region Public Fields
        #region Events
        public event LineReceivedEventHandler LineReceived;
        /// <summary>
        /// Raised before LineReceived for each line, directly on the callback thread, with no form
        /// marshalling.
        /// </summary>
        public event LineReceivedEventHandler LineReceivedDirect;
        public event ExceptionThrownEventHandler ExceptionThrown;
        public event LineSentEventHandler LineSent;
        #endregion
        #endregion
        public delegate void LineSentEventHandler(String line);
        public delegate void LineReceivedEventHandler(String line, IPEndPoint sender);
        public delegate void ExceptionThrownEventHandler(Exception ex);

        public UDP(Form parent, Int32 portListen)
        {
            form = parent;
            StartListening(portListen);
        }
        public void StartListening(Int32 portListen)
        {
            // A previous client is closed and cleared first, so at most one receive loop owns
            // udpclient.
            if (udpclient != null) { StopListening(false); }

            try
            {
                // With port 0 no receive is started, so ReceiveCallback never runs for this
                // client.
                if (portListen == 0)
                {
                    udpclient = new UdpClient();
                    isListening = false;
                }
                else
                {
                    epListener = new IPEndPoint(IPAddress.Any, portListen);
                    udpclient = new UdpClient(epListener);
                    // Starts the loop that ReceiveCallback keeps alive by re-arming itself after
                    // each datagram.
                    udpclient.BeginReceive(new AsyncCallback(this.ReceiveCallback), null);
                    isListening = true;
                }
            }
            catch (Exception e)
            {
                // If construction fails, udpclient stays null and Send returns without doing
                // anything.
                OnExceptionThrown(new Exception("Unable to start UDP.", e));
            }
        }
        public void StopListening(Boolean allowSending)
        {
            if (udpclient == null) { return; }

            isListening = false;
            try
            {
                // Closing makes a pending EndReceive throw, which ReceiveCallback catches to end
                // its loop.
                udpclient.Close();
                if (allowSending)
                {
                    // StartListening sees the closed client as non-null, calls
                    // StopListening(false) to clear it, and then creates a fresh unbound client.
                    StartListening(0);
                }
                else
                {
                    udpclient = null;
                }
            }
            catch (Exception e)
            {
                OnExceptionThrown(new Exception("Unable to Close UDP", e));
            }
        }
        public Boolean IsListening { get { return isListening; } }
        public void SendLine(String line)
        {
            // Broadcasts to the port given to the last nonzero StartListening call, because
            // epListener is only set there.
            Send(line, new IPEndPoint(IPAddress.Broadcast, epListener.Port));
        }
        public void SendLine(String line, Int32 port)
        {
            Send(line, new IPEndPoint(IPAddress.Broadcast, port));
        }
        public void SendLine(String line, String destinationHost, Int32 port)
        {
            IPAddress destination;
            // Only the first resolved IPv4 address is used, as the client is IPv4.
            try { destination = Array.Find(Dns.GetHostEntry(destinationHost).AddressList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? throw new Exception("No IPv4 address found."); }
            catch (Exception e)
            {
                OnExceptionThrown(new Exception("Unable to resolve destination.", e));
                return;
            }
            Send(line, new IPEndPoint(destination, port));
        }
        
        #region Private Methods
        private void Send(String line, IPEndPoint destination)
        {
            if (udpclient == null) { return; }

            // Example: "hi" becomes the bytes 68 69 0D, three bytes in all.
            Byte[] data = encoding.GetBytes(line + encoding.GetString(new Byte[1] { lineEnd }));
            // SendInfo carries the expected byte count and the text to SentCallback, which
            // compares them with the result of EndSend.
            udpclient.BeginSend(data, data.Length, destination, new AsyncCallback(SentCallback), new SendInfo(data.Length, line, destination));
        }
        private void SentCallback(IAsyncResult ar)
        {
            int bytes;
            SendInfo info = (SendInfo)ar.AsyncState;
            try { bytes = udpclient.EndSend(ar); }
            catch (Exception e)
            {
                OnExceptionThrown(e);
                return;
            }
            // After a short send the exception is raised, but LineSent still fires afterwards.
            if (bytes < info.bytes)
            {
                OnExceptionThrown(new Exception("Line not sent: " + info.line));
            }
            OnLineSent(info.line);
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            Byte[] data;
            IPEndPoint sender = null;

            try
            {
                data = udpclient.EndReceive(ar, ref sender);
            }
            catch (SocketException e) when (isListening && e.SocketErrorCode == SocketError.ConnectionReset)
            {
                // a reset after sending to a closed port: receiving goes on
                data = new Byte[0];
            }
            catch (Exception) //thrown on purpose when udpclient is closed
            {
                return;
            }

            // Without subscribers the datagram is dropped and the buffer is left as it was.
            if (data.Length > 0 && (LineReceived != null || LineReceivedDirect != null))
            {
                int startIndex = 0;
                // Example: buffer "ab" and data "c\rde" raise the line "abc", clear the buffer,
                // set startIndex to 2, and then store "de" as the new buffer.
                for (int index = 0; index < data.Length; index++)
                {
                    if (data[index] == lineEnd)
                    {
                        // At index 0 the datagram begins with the line end, so the buffered text
                        // alone completes the line. For consecutive line ends, the count is 0 and
                        // the line is empty.
                        if (index > 0)
                        {
                            OnLineReceivedDirect(buffer + encoding.GetString(data, startIndex, index - startIndex), sender);
                            OnLineReceived(buffer + encoding.GetString(data, startIndex, index - startIndex), sender);
                        }
                        else{ 
                            OnLineReceivedDirect(buffer, sender);
                            OnLineReceived(buffer, sender);
                        }
                        buffer = "";
                        startIndex = index + 1;
                    }
                }
                if (startIndex < data.Length) { buffer += encoding.GetString(data, startIndex, (data.Length - startIndex)); }
            }
            // Copied into a local because StopListening on another thread may set udpclient to
            // null between the check and the call.
            UdpClient client = udpclient;
            if (client == null) { return; }
            try
            {
                client.BeginReceive(new AsyncCallback(ReceiveCallback), null);
            }
            catch (Exception) //thrown when udpclient is closed meanwhile
            {
                return;
            }
        }
        private void OnLineReceived(String line, IPEndPoint sender)
        {
            if (LineReceived == null) { return; }
            try
            {
                // Invoke blocks until the form's thread runs the handlers. Without a handle, or
                // when already on that thread, they run inline. Exceptions from the handlers are
                // passed to ExceptionThrown either way.
                if (form.InvokeRequired && form.IsHandleCreated && !form.IsDisposed)
                {
                    form.Invoke(LineReceived, line, sender);
                }
                else
                {
                    LineReceived(line, sender);
                }
            }
            catch (Exception ex)
            {
                OnExceptionThrown(ex);
            }
        }
        private void OnLineReceivedDirect(String line, IPEndPoint sender)
        {
            if (LineReceivedDirect == null) { return; }
            try { LineReceivedDirect(line, sender); }
            catch (Exception ex) { OnExceptionThrown(ex); }
        }
        private void OnLineSent(String line)
        {
            if (LineSent == null) { return; }
            // Unlike OnLineReceived, exceptions from LineSent handlers are not caught here; they
            // propagate into SentCallback.
            if (form.InvokeRequired && form.IsHandleCreated && !form.IsDisposed)
            {
                form.Invoke(LineSent, line);
            }
            else
            {
                LineSent(line);
            }
        }
        private void OnExceptionThrown(Exception ex)
        {
            if (ExceptionThrown == null) { return; }
            // Marshalled like the other events, so error handlers can touch the form's controls.
            if (form.InvokeRequired && form.IsHandleCreated && !form.IsDisposed)
            {
                form.Invoke(ExceptionThrown, ex);
            }
            else
            {
                ExceptionThrown(ex);
            }
        }
        #endregion
    }
    public struct SendInfo
    {
        /// <summary>
        /// Encoded length of the line including the line-end byte, used to detect a short send.
        /// </summary>
        public Int32 bytes;
        public String line;
        public IPEndPoint destination;

        public SendInfo(Int32 bytes, String line, IPEndPoint destination)
        {
            this.bytes = bytes;
            // Only the first 255 characters are kept, so the LineSent event and the "Line not
            // sent" message show at most that much of a long line.
            if (line.Length > 255)
            {
                this.line = line.Substring(0, 255);
            }
            else
            {
                this.line = line;
            }
            this.destination = destination;
        }
    }
}
