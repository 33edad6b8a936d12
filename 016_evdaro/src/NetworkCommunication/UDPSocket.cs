/*
 * Sends and receives CR-terminated ASCII text lines over UDP. LineReceived, LineSent and
 * ExceptionThrown are raised on the parent form's thread through Invoke. StartListening with a
 * nonzero port binds to that port and starts a receive loop; each ReceiveCallback splits the
 * datagram at CR and arms the next receive. Port 0 makes a broadcast-enabled socket that only
 * sends. Text after the last CR is kept until a later datagram ends the line.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Windows.Forms;
using System.Text;
using System.Security.Permissions;

namespace evdaro.NetworkCommunication
{
    /// <summary>
    /// Simple UDP container
    /// </summary>
    public class UDPSocket
    {
        private Form form;
        private Socket udpsocket;
        private EndPoint epListener;
        private EndPoint epRemote;
        private bool isListening = false;

        /// <summary>
        /// Holds the unfinished text after the last CR. It carries over between datagrams,
        /// whichever sender they come from.
        /// </summary>
        private string buffer = "";
        /// <summary>
        /// One datagram is read into these 1024 bytes. A larger datagram ends the receive with a
        /// MessageSize error, which the error handling below retries on.
        /// </summary>
        private byte[] byteBuffer = new byte[1024];
        private byte lineEnd = 13; // CR
        private Encoding encoding = Encoding.ASCII;

        public delegate void LineReceivedEventHandler(string line);
        public event LineReceivedEventHandler LineReceived;

        public delegate void ExceptionThrownEventHandler(Exception ex);
        public event ExceptionThrownEventHandler ExceptionThrown;

        public delegate void LineSentEventHandler(string line);
        public event LineSentEventHandler LineSent;

        public UDPSocket(Form parent)
        {
            form = parent;
        }

        public UDPSocket(Form parent, int portListen)
        {
            form = parent;
            StartListening(portListen);
        }

        public void StartListening(int portListen)
        {
            // Starting again on a live socket first closes the old one and clears it, so only one
            // socket is in use.
            if (udpsocket != null)
            {
                StopListening(false);
            }

            try
            {
                udpsocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                if (portListen == 0)
                {
                    // Als sender dan kun je geen socket.Bind( localEndPoint ) doen, en geen Receive()

                    udpsocket.EnableBroadcast = true;
                    isListening = false;
                }
                else
                {
                    epListener = new IPEndPoint(IPAddress.Any, portListen);
                    epRemote = new IPEndPoint(IPAddress.Any, 0);

                    udpsocket.Bind(epListener);
                    udpsocket.EnableBroadcast = true;

                    // The socket itself is passed as state. ReceiveCallback can then tell a
                    // callback of the current socket from one of a socket that was replaced.
                    udpsocket.BeginReceiveFrom(byteBuffer, 0, byteBuffer.Length, SocketFlags.None, ref epListener, new AsyncCallback(ReceiveCallback), udpsocket);
                    isListening = true;
                }
            }
            catch (Exception ex)
            {
                OnExceptionThrown(new Exception("Unable to start UDP.", ex));
            }

        }

        public void StopListening(bool allowSending)
        {
            if (udpsocket == null)
            {
                // already closed, or otherwise invalid
                return;
            }
            isListening = false;
            try
            {
                udpsocket.Close();
                // With allowSending true, the listener is replaced by a send-only socket so
                // SendLine keeps working.
                if (allowSending)
                {
                    StartListening(0);
                }
                else
                {
                    udpsocket = null;
                }
            }
            catch (Exception ex)
            {
                OnExceptionThrown(new Exception("Unable to Close UDP", ex));
            }
        }

        public bool IsListening
        {
            get { return isListening; }
        }

        public void SendLine(string line, int port)
        {
            // Sends to the limited broadcast address on the given port. Both socket modes set
            // EnableBroadcast, so this works from a listening socket too.
            Send(line, new IPEndPoint(IPAddress.Broadcast, port));
        }

        public void SendLine(string line, string destinationHost, int port)
        {
            IPAddress host;
            try
            {
                // Only the first IPv4 address that DNS returns is used.
                host = Array.Find(Dns.GetHostEntry(destinationHost).AddressList, a => a.AddressFamily == AddressFamily.InterNetwork);
                // A host that resolves only to IPv6 addresses ends here and is reported through
                // ExceptionThrown.
                if (host == null)
                {
                    throw new Exception("No IPv4 address found.");
                }
            }
            catch (Exception ex)
            {
                OnExceptionThrown(new Exception("Unable to resolve destination.", ex));
                return;
            }

            Send(line, new IPEndPoint(host, port));
        }

        private void Send(string line, IPEndPoint destination)
        {
            if (udpsocket == null)
            {
                return;
            }

            // The CR byte is decoded to a string and appended before encoding. For example, "GO"
            // is sent as the three bytes G, O, 13.
            byte[] byteLine = encoding.GetBytes(line + encoding.GetString(new byte[1] { lineEnd }));
            // SendInfo carries the expected byte count and the line, so SentCallback can compare
            // the count and report the line.
            udpsocket.BeginSendTo(byteLine, 0, byteLine.Length, SocketFlags.None, destination, new AsyncCallback(SentCallback), new SendInfo(byteLine.Length, line, destination));
        }

        private void SentCallback(IAsyncResult ar)
        {
            SendInfo info = (SendInfo)ar.AsyncState;

            int bytes = 0;
            try
            {
                bytes = udpsocket.EndSend(ar);
            }
            catch (Exception ex)
            {
                OnExceptionThrown(ex);
                return;
            }

            // A short send is reported, but LineSent is still raised for the same line below.
            if (bytes < info.bytes)
            {
                OnExceptionThrown(new Exception("Line not sent: " + info.line, null));
            }

            OnLineSent(info.line);
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            int bytes;
            EndPoint source = new IPEndPoint(0, 0);
            try
            {
                // Throws when the socket has been closed or a receive error occurs. Both cases are
                // sorted out in the catch.
                bytes = udpsocket.EndReceiveFrom(ar, ref source);
            }
            catch (Exception ex)
            {
                // IS NOT LISTENING when closed by StopListening; a socket closed by a restart is
                // no longer udpsocket
                if (isListening && ar.AsyncState == udpsocket)
                {
                    SocketException se = ex as SocketException;
                    OnExceptionThrown(ex);
                    // MessageSize means a datagram was larger than byteBuffer. ConnectionReset is
                    // how Windows reports an ICMP port-unreachable reply to an earlier send. Both
                    // keep listening; any other error stops it.
                    if (se != null && (se.SocketErrorCode == SocketError.MessageSize || se.SocketErrorCode == SocketError.ConnectionReset))
                    {
                        ArmReceive();
                    }
                    else
                    {
                        isListening = false;
                    }
                }
                return;
            }


            // It's when somebody delivers a message to the socket that the callback is called
            if ((bytes > 0) && (LineReceived != null))
            {
                // Datagrams that arrive with no LineReceived subscriber are dropped here and leave
                // buffer untouched, but the next receive is still armed.
                int startIndex = 0;
                for (int i = 0; i < bytes; i++)
                {
                    if (byteBuffer[i] == lineEnd)
                    {
                        // Trace: buffer "AB", datagram "C\rDE". At i=1 the event gets "AB"+"C" =
                        // "ABC", startIndex becomes 2, and after the loop "DE" is kept in buffer.
                        // A CR at index 0 sends the buffer alone.
                        if (i > 0)
                        {
                            OnLineReceived(buffer + encoding.GetString(byteBuffer, startIndex, i - startIndex));
                        }
                        else
                        {
                            OnLineReceived(buffer);
                        }
                        buffer = "";
                        startIndex = i + 1;
                    }
                }
                // Text after the last CR, or the whole datagram when it has no CR, is added to the
                // buffer for the next datagram.
                if (startIndex < bytes)
                {
                    buffer += encoding.GetString(byteBuffer, startIndex, bytes - startIndex);
                }
            }

            // Each datagram needs a new BeginReceiveFrom. Without this, reception stops after the
            // first one.
            ArmReceive();
        }

        private void ArmReceive()
        {
            try
            {
                udpsocket.BeginReceiveFrom(byteBuffer, 0, byteBuffer.Length, SocketFlags.None, ref epListener, new AsyncCallback(ReceiveCallback), udpsocket);
            }
            catch (Exception ex)
            {
                // After StopListening, isListening is already false, so a failure to re-arm on the
                // closed socket stays silent.
                if (isListening)
                {
                    isListening = false;
                    OnExceptionThrown(ex);
                }
            }
        }


        private void OnLineReceived(string line)
        {
            if (LineReceived != null)
            {
                try
                {
                    // Invoke blocks the socket callback thread until the form's handler returns.
                    // No further datagram is read until then.
                    if (form.InvokeRequired)
                    {
                        form.Invoke(LineReceived, new object[1] { line });
                    }
                    else
                    {
                        LineReceived(line);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from LineReceived handlers are passed on to ExceptionThrown, so
                    // the receive loop goes on.
                    OnExceptionThrown(ex);
                }
            }
        }

        private void OnLineSent(string line)
        {
            if (LineSent != null)
            {
                if (form.InvokeRequired)
                {
                    form.Invoke(LineSent, new object[1] { line });
                }
                else
                {
                    LineSent(line);
                }
            }
        }

        private void OnExceptionThrown(Exception ex)
        {
            if (ExceptionThrown != null)
            {
                if (form.InvokeRequired)
                {
                    form.Invoke(ExceptionThrown, new object[1] { ex });
                }
                else
                {
                    ExceptionThrown(ex);
                }
            }
        }
    }
}
