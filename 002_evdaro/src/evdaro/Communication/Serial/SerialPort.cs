/*
 * Wraps a System.IO.Ports serial port with two background threads that start in the constructor
 * and run for the object's lifetime. One thread polls for incoming bytes and raises BytesReceived,
 * and the other writes the buffers that Send places in a locked queue. Connect applies the shared
 * CommunicationSettings and opens the port. When the open fails, or the receive loop finds the
 * port closed, Reconnect either reports Disconnected or, with AutoReconnect, reports Connecting
 * and retries from a task after five seconds. Pin changes are checked against cached levels and
 * forwarded as PinChanged.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Threading;
using evdaro.Assorted;
using System.IO;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace evdaro.Communication.Serial
{
    public class SerialPort
    {
        #region Members

        /// <summary>
        /// The underlying port is created once in the constructor and reused across every
        /// Connect/Disconnect cycle; Connect reassigns its line settings each time.
        /// </summary>
        private System.IO.Ports.SerialPort serialPort;
        private Communication communication;
        /// <summary>
        /// Passed to every On* raiser except OnPinChanged, so events coming from the worker threads
        /// go through it.
        /// </summary>
        protected ISynchronizeInvoke synchronizationObject;
        /// <summary>
        /// Connect sets this to false and Disconnect(true) sets it to true; Launch reads it only
        /// after its delay.
        /// </summary>
        private bool isDisconnectedByUser;

        /// <summary>
        /// Backing delegates for the events below; the custom accessors update them by
        /// compare-and-swap, and the On* methods read them when raising.
        /// </summary>
        private EventHandler<PortConnectionStateChangedEventArgs> connectionStateChanged;
        private EventHandler<BytesReceivedEventArgs> bytesReceived;
        private EventHandler<LineSentEventArgs> lineSent = null;
        private EventHandler<DebugOccuredEventArgs> debugOccured = null;
        private EventHandler<ObjectReceivedEventArgs> objectReceived = null;

        /// <summary>
        /// Written only through OnConnectionStateChanged; ReceiveLoop reads it on every pass and
        /// reads from the port only while it is Connected.
        /// </summary>
        private enumConnectionState connectionState = enumConnectionState.Disconnected;
        /// <summary>
        /// Holds the buffers handed to Send, which SendLoop consumes one per pass in first-in,
        /// first-out order; every Enqueue and Dequeue happens under a lock on the queue itself.
        /// </summary>
        private Queue<byte[]> rawDataSendingQueue = new Queue<byte[]>();
        private Thread receiveThread;
        private Thread sendThread;
        /// <summary>
        /// This is the same instance the caller passed, and both the constructor and Connect write
        /// corrected values back into its SerialSettings.
        /// </summary>
        private CommunicationSettings settings;
        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="communication"> communication-Instance</param>
        /// <param name="synchronizationObject">Where events are raised into</param>
        public SerialPort(Communication communication, ISynchronizeInvoke synchronizationObject, CommunicationSettings settings)
        {
            //Saving the Members in internal Class-Members
            this.communication = communication;
            this.synchronizationObject = synchronizationObject;
            this.settings = settings;

            //Creating a new Serial Port Instance
            this.serialPort = new System.IO.Ports.SerialPort();
            // An empty port name is replaced in the shared settings object, so the caller sees
            // COM1 afterwards; the port itself only receives the name when Connect runs.
            if (settings.SerialSettings.Port == "")
            {
                settings.SerialSettings.Port = "COM1";
            }

            // After 500 ms Write gives up with a TimeoutException; in SendLoop that lands in the
            // general catch and becomes a DebugOccured message.
            serialPort.WriteTimeout = 500;
            

            // Subscribed once for the object's lifetime; the handler drops events whose pin level
            // has not changed before raising the public PinChanged.
            serialPort.PinChanged += new SerialPinChangedEventHandler(serialPort_PinChanged);

            //Creating a thread for receiving and starting it
            receiveThread = new Thread(ReceiveLoop);
            // Background threads, so the endless loops do not keep the process alive; both start
            // here, before any Connect, and stay idle until the state becomes Connected or the
            // queue receives data.
            receiveThread.IsBackground = true;
            // The name uses PortName as it stands at this point, before Connect assigns the
            // configured port.
            receiveThread.Name = serialPort.PortName + "-ReceiveThread";
            receiveThread.Start();

            // Creating a thread for sending and starting it
            sendThread = new Thread(SendLoop);
            sendThread.IsBackground = true;
            sendThread.Name = serialPort.PortName + "-SendThread";
            sendThread.Start();
        }

        #endregion

        #region Events

        public event EventHandler<PortConnectionStateChangedEventArgs> ConnectionStateChanged
        {
            // Lock-free add: take the current delegate, build the combined one, and store it only
            // if the field still holds the snapshot. If another thread changed the field
            // meanwhile, CompareExchange returns the newer value and the loop retries with it.
            add
            {
                EventHandler<PortConnectionStateChangedEventArgs> handler = this.connectionStateChanged;
                EventHandler<PortConnectionStateChangedEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<PortConnectionStateChangedEventArgs>>(ref this.connectionStateChanged, snapshot + value, handler);
                } while (handler != snapshot);
            }
            // Removal uses the same retry loop; when the field is already null there is nothing to
            // remove, so the loop exits at once.
            remove
            {
                EventHandler<PortConnectionStateChangedEventArgs> handler = this.connectionStateChanged;
                EventHandler<PortConnectionStateChangedEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    if (snapshot != null)
                    {
                        handler = System.Threading.Interlocked.CompareExchange<EventHandler<PortConnectionStateChangedEventArgs>>(ref this.connectionStateChanged, snapshot - value, handler);
                    }
                    else
                    {
                        break;
                    }
                } while (handler != snapshot);
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors as ConnectionStateChanged; the receive thread raises it
        /// with each chunk it reads.
        /// </summary>
        public event EventHandler<BytesReceivedEventArgs> BytesReceived
        {
            add
            {
                EventHandler<BytesReceivedEventArgs> handler = this.bytesReceived;
                EventHandler<BytesReceivedEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<BytesReceivedEventArgs>>(ref this.bytesReceived, snapshot + value, handler);
                } while (handler != snapshot);
            }
            remove
            {
                EventHandler<BytesReceivedEventArgs> handler = this.bytesReceived;
                EventHandler<BytesReceivedEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    if (snapshot != null)
                    {
                        handler = System.Threading.Interlocked.CompareExchange<EventHandler<BytesReceivedEventArgs>>(ref this.bytesReceived, snapshot - value, handler);
                    }
                    else
                    {
                        break;
                    }
                } while (handler != snapshot);
            }
        }

        /// <summary>
        /// Same accessor pattern as the events above.
        /// </summary>
        public event EventHandler<LineSentEventArgs> LineSent
        {
            add
            {
                EventHandler<LineSentEventArgs> handler = this.lineSent;
                EventHandler<LineSentEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<LineSentEventArgs>>(ref this.lineSent, snapshot + value, handler);
                } while (handler != snapshot);
            }
            remove
            {
                EventHandler<LineSentEventArgs> handler = this.lineSent;
                EventHandler<LineSentEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    if (snapshot != null)
                    {
                        handler = System.Threading.Interlocked.CompareExchange<EventHandler<LineSentEventArgs>>(ref this.lineSent, snapshot - value, handler);
                    }
                    else
                    {
                        break;
                    }
                } while (handler != snapshot);
            }
        }

        /// <summary>
        /// Same accessor pattern; it carries error texts from both worker threads and from Connect
        /// and Disconnect.
        /// </summary>
        public event EventHandler<DebugOccuredEventArgs> DebugOccured
        {
            add
            {
                EventHandler<DebugOccuredEventArgs> handler = this.debugOccured;
                EventHandler<DebugOccuredEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<DebugOccuredEventArgs>>(ref this.debugOccured, snapshot + value, handler);
                } while (handler != snapshot);
            }
            remove
            {
                EventHandler<DebugOccuredEventArgs> handler = this.debugOccured;
                EventHandler<DebugOccuredEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    if (snapshot != null)
                    {
                        handler = System.Threading.Interlocked.CompareExchange<EventHandler<DebugOccuredEventArgs>>(ref this.debugOccured, snapshot - value, handler);
                    }
                    else
                    {
                        break;
                    }
                } while (handler != snapshot);
            }
        }

        /// <summary>
        /// Same accessor pattern as the events above.
        /// </summary>
        public event EventHandler<ObjectReceivedEventArgs> ObjectReceived
        {
            add
            {
                EventHandler<ObjectReceivedEventArgs> handler = this.objectReceived;
                EventHandler<ObjectReceivedEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<ObjectReceivedEventArgs>>(ref this.objectReceived, snapshot + value, handler);
                } while (handler != snapshot);
            }
            remove
            {
                EventHandler<ObjectReceivedEventArgs> handler = this.objectReceived;
                EventHandler<ObjectReceivedEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    if (snapshot != null)
                    {
                        handler = System.Threading.Interlocked.CompareExchange<EventHandler<ObjectReceivedEventArgs>>(ref this.objectReceived, snapshot - value, handler);
                    }
                    else
                    {
                        break;
                    }
                } while (handler != snapshot);
            }
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Calls all Subscribers of ConnectionStateChanged via Invoke
        /// </summary>
        /// <param name="connectionState"></param>
        protected void OnConnectionStateChanged(enumConnectionState connectionState)
        {
            // The field is set before subscribers are notified, so ReceiveLoop follows the new
            // state even if a subscriber throws or blocks.
            this.connectionState = connectionState;
            evdaro.Assorted.Events.OnEvent<PortConnectionStateChangedEventArgs>(this.connectionStateChanged, this, new PortConnectionStateChangedEventArgs { ConnectionState = connectionState }, this.synchronizationObject);
        }

        /// <summary>
        /// Calls all Subscribers of LineSent via Invoke
        /// </summary>
        /// <param name="line"></param>
        protected void OnLineSent(string line)
        {
            evdaro.Assorted.Events.OnEvent<LineSentEventArgs>(this.lineSent, this, new LineSentEventArgs { Line = line }, this.synchronizationObject);
        }

        /// <summary>
        /// Calls all the subscribers of BytesReceived via Invoke
        /// </summary>
        /// <param name="bytes"></param>
        protected void OnBytesReceived(byte[] bytes)
        {
            // Each event carries the array from one Read, trimmed to the number of bytes actually
            // read.
            evdaro.Assorted.Events.OnEvent<BytesReceivedEventArgs>(this.bytesReceived, this, new BytesReceivedEventArgs { Bytes = bytes }, this.synchronizationObject);
        }

        /// <summary>
        /// Calls all the subscribers of DebugOccured via Invoke
        /// </summary>
        /// <param name="debug"></param>
        protected void OnDebugOccured(string debug)
        {
            evdaro.Assorted.Events.OnEvent<DebugOccuredEventArgs>(this.debugOccured, this, new DebugOccuredEventArgs { Message = debug }, this.synchronizationObject);
        }

        /// <summary>
        /// Calls all the subscribers of ObjectReceived via Invoke
        /// </summary>
        /// <param name="obj"></param>
        protected void OnObjectReceived(object obj)
        {
            evdaro.Assorted.Events.OnEvent<ObjectReceivedEventArgs>(this.objectReceived, this, new ObjectReceivedEventArgs { Object = obj }, this.synchronizationObject);
        }
        #endregion

        #region Receiving
        /// <summary>
        /// Method which is called by the receive-Thread (Do not call your self!). It checks
        /// wether the port is open, and if so, it receives bytes.
        /// </summary>
        private void ReceiveLoop()
        {
            // Runs until the thread is aborted; any other exception is reported, and the loop
            // continues with its next pass.
            while (true)
            {
                try
                {

                    // Only Connected is handled. In Connecting or Disconnected each pass just
                    // sleeps 1 ms, so nothing is read while a reconnect is pending or after a
                    // disconnect.
                    switch (connectionState)
                    {
                        case enumConnectionState.Connected:
                            if (serialPort.IsOpen)
                            {
                                int Tocheck = serialPort.BytesToRead;
                                // Tocheck only decides whether a read happens at all; an empty
                                // buffer skips straight to the open check.
                                if (Tocheck > 0)
                                {

                                    // BytesToRead is read a second time, so the buffer covers
                                    // bytes that arrived after the check; Read may still return
                                    // fewer, so the array is cut to the count actually read.
                                    byte[] ReceiveBytes = new byte[serialPort.BytesToRead];
                                    int readCount = serialPort.Read(ReceiveBytes, 0, ReceiveBytes.Length);
                                    Array.Resize(ref ReceiveBytes, readCount);

                                    this.OnBytesReceived(ReceiveBytes);
                                }
                            }
                            // If the port closed while the state is Connected, Reconnect moves the
                            // state to Connecting or Disconnected, so this branch runs once per
                            // loss.
                            if (!serialPort.IsOpen)
                            {
                                this.Reconnect();
                            }
                            break;
                    }
                    // The 1 ms sleep keeps the polling from spinning a processor core.
                    Thread.Sleep(1);
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (InvalidOperationException vex)
                {
                    try
                    {
                        // Exceptions whose message contains this text are dropped without a
                        // report; any other InvalidOperationException is reported in the same way
                        // as the general case.
                        if (!vex.Message.Contains("because the port is closed"))
                        {
                            this.OnDebugOccured("Receiving-Exception: " + vex.Message);
                        }
                    }
                    catch
                    { }
                }
                catch (Exception ex)
                {
                    // Reporting sits in its own try, so a subscriber that throws cannot end the
                    // receive thread.
                    try
                    {
                        this.OnDebugOccured("Receiving-Exception: " + ex.Message);
                    }
                    catch
                    { }
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sends a byte-array
        /// </summary>
        /// <param name="bytes">Bytes to send</param>
        public void Send(byte[] bytes)
        {
            // Only enqueues; the write happens later on the send thread, so this call returns at
            // once and reports no write errors.
            lock (rawDataSendingQueue)
            {
                this.rawDataSendingQueue.Enqueue(bytes);
            }
        }

        /// <summary>
        /// Sends a byte-array synchronously
        /// </summary>
        /// <param name="bytes">Bytes to send</param>
        public void SendSynchronous(byte[] bytes)
        {
            try
            {
                // Writes on the caller's thread and bypasses the queue, so these bytes can go out
                // ahead of buffers that are still queued; any exception, including a timeout or a
                // closed port, is discarded.
                this.serialPort.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Method wich is called by the sending thread (Do not call your self!). It checks, wether theres
        /// any data in the send-queue to send and, if so, sends the data.
        /// </summary>
        private void SendLoop()
        {
            {
                while (true)
                {
                    try
                    {
                        // The count is read without the lock; in this class only the send thread
                        // dequeues, so a positive count means an item is still present at Dequeue.
                        int nrOfMessages = this.rawDataSendingQueue.Count;
                        if (nrOfMessages > 0)
                        {
                            byte[] bytesToSend;
                            lock (this.rawDataSendingQueue)
                            {
                                bytesToSend = this.rawDataSendingQueue.Dequeue();
                            }

                            // The buffer has already left the queue, so if this write throws it is
                            // not put back. An InvalidOperationException, such as one from writing
                            // to a closed port, is ignored without a message.
                            this.serialPort.Write(bytesToSend, 0, bytesToSend.Length);
                        }
                        Thread.Sleep(1);
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (System.Runtime.Serialization.SerializationException e)
                    {
                        this.OnDebugOccured("Ouput-serialization-exception: " + e.Message + " - " + e.GetType().Name + " - SendLoop");
                    }
                    catch (IOException e)
                    {
                        this.OnDebugOccured("Ouput-IO-exception: " + e.Message + " - " + e.GetType().Name + " - SendLoop");
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    catch (Exception e)
                    {
                        // A timeout from the 500 ms WriteTimeout ends up here and produces a text
                        // such as "Ouput-TimeoutException-Exception: … - TimeoutException -
                        // SendLoop".
                        this.OnDebugOccured("Ouput-" + e.GetType().Name + "-Exception: " + e.Message + " - " + e.GetType().Name + " - SendLoop");
                    }
                }
            }
        }
        #endregion

        #region control

        #region Main
        /// <summary>
        /// Opens the serial port.
        /// </summary>
        public void Connect()
        {
            // Cleared before anything else, so a Launch task that is still waiting will go on to
            // call Connect, which returns early if this call already opened the port.
            this.isDisconnectedByUser = false;
            try
            {
                // An already open port leaves the method without raising any state change.
                if (this.serialPort.IsOpen) return;

                this.serialPort.PortName = this.settings.SerialSettings.Port;
                this.serialPort.BaudRate = this.settings.SerialSettings.Baudrate;
                this.serialPort.Handshake = this.settings.SerialSettings.Handshake;
                // With no handshake, both RTS and DTR follow UseHardwareHandshakeWhenNone; with
                // any other handshake they keep whatever state the port already had.
                if (serialPort.Handshake == Handshake.None)
                {
                    serialPort.RtsEnable = settings.SerialSettings.UseHardwareHandshakeWhenNone;
                    serialPort.DtrEnable = settings.SerialSettings.UseHardwareHandshakeWhenNone;
                }

                // Databits is clamped to the range 5–8 and the result is written back to the
                // settings: 9 becomes 8, and 3 becomes 5.
                if (this.settings.SerialSettings.Databits < 5)
                {
                    this.settings.SerialSettings.Databits = 5;
                }
                else if (this.settings.SerialSettings.Databits > 8)
                {
                    this.settings.SerialSettings.Databits = 8; 
                }
                this.serialPort.DataBits = this.settings.SerialSettings.Databits;

                this.serialPort.Parity = this.settings.SerialSettings.Parity;
                // StopBits.None is replaced by One, and the replacement is also written back
                // before it reaches the port.
                if (this.settings.SerialSettings.Stopbits == StopBits.None)
                {
                    this.settings.SerialSettings.Stopbits = StopBits.One;
                }
                this.serialPort.StopBits = this.settings.SerialSettings.Stopbits;

                this.serialPort.Open();
            }
            catch (Exception vEx)
            {
                // Errors from any setter or from Open are reported here; whether the port actually
                // opened is decided afterwards from IsOpen, not from the exception.
                this.OnDebugOccured("Fehler beim Verbinden: " + vEx.Message);
            }

            if (this.serialPort.IsOpen)
            {
                this.OnConnectionStateChanged(enumConnectionState.Connected);
            }
            else
            {
                // A failed open schedules another attempt in 5 seconds, which repeats until the
                // port opens or the user disconnects.
                Reconnect();
            }
        }
        /// <summary>
        /// Closes the serial port.
        /// </summary>
        public void Disconnect(bool isDisconnectNotReconnect)
        {
            // Only a user disconnect sets the flag; a Disconnect(false) from Reconnect leaves it
            // unchanged, so the retry can still run.
            if (isDisconnectNotReconnect)
            {
                this.isDisconnectedByUser = true;
            }

            #region Closing port
            try
            {
                this.serialPort.Close();
            }
            catch (Exception vEx)
            {
                this.OnDebugOccured("Fehler beim Schliessen: " + vEx.Message);
            }
            #endregion

            if (isDisconnectNotReconnect)
            {
                // After a user disconnect the reported state follows IsOpen, so a Close that
                // failed still reports Connected.
                this.OnConnectionStateChanged(this.serialPort.IsOpen ? enumConnectionState.Connected : enumConnectionState.Disconnected);
            }
            else
            {
                // The reconnect path always reports Connecting, which also keeps ReceiveLoop from
                // reading until a later Connect succeeds.
                this.OnConnectionStateChanged(enumConnectionState.Connecting);
            }
        }

        /// <summary>
        /// Method to reconnect. It disconnects first, waits for 5 seconds and reconnects afterwards.
        /// The waiting and reconnecting run in a task.
        /// </summary>
        private void Reconnect()
        {
            // With AutoReconnect on, this calls Disconnect(false): the state becomes Connecting
            // and a task retries after 5 s. With AutoReconnect off, Disconnect(true) marks a user
            // disconnect, reports the resulting state, and schedules no retry.
            this.Disconnect(!this.settings.SerialSettings.AutoReconnect);
            if (this.settings.SerialSettings.AutoReconnect) Task.Run((Launch));
        }
        #endregion

        #region Launch
        /// <summary>
        /// Method used from the task to perform reconnection.
        /// </summary>
        private void Launch()
        {
            // Launch runs on a thread-pool task started by Reconnect, so this wait blocks neither
            // the receive thread nor the thread that called Connect.
            Thread.Sleep(5000);
            // Checked after the wait, so a Disconnect(true) during these five seconds cancels the
            // attempt.
            if (this.isDisconnectedByUser) return;
            this.Connect();
        }
        #endregion

        #region static
        public static string[] AvailablePorts
        {
            get
            {
                // Queried again on every read, so the list reflects the ports present at that
                // moment.
                return System.IO.Ports.SerialPort.GetPortNames();
            }
        }

        public static int[] ValidBaudrates
        {
            get
            {
                // A new array is built on every call, holding the same values as the
                // BaudrateConverter list.
                return new int[] { 2400, 4800, 9600, 19200, 38400 };
            }
        }

        public static int[] ValidDatabits
        {
            get
            {
                return new int[] { 5, 6, 7, 8, 9 };
            }
        }
        #endregion

        #region Pins
        /// <summary>
        /// Backing delegate for PinChanged, updated by the same compare-and-swap accessors as the
        /// other events.
        /// </summary>
        private EventHandler<SerialPinChangedEventArgs> pinChanged;
        public event EventHandler<SerialPinChangedEventArgs> PinChanged
        {
            add
            {
                EventHandler<SerialPinChangedEventArgs> handler = this.pinChanged;
                EventHandler<SerialPinChangedEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<SerialPinChangedEventArgs>>(ref this.pinChanged, snapshot + value, handler);
                } while (handler != snapshot);
            }
            remove
            {
                EventHandler<SerialPinChangedEventArgs> handler = this.pinChanged;
                EventHandler<SerialPinChangedEventArgs> snapshot;
                do
                {
                    snapshot = handler;
                    if (snapshot != null)
                    {
                        handler = System.Threading.Interlocked.CompareExchange<EventHandler<SerialPinChangedEventArgs>>(ref this.pinChanged, snapshot - value, handler);
                    }
                    else
                    {
                        break;
                    }
                } while (handler != snapshot);
            }
        }

        /// <summary>
        /// The last level forwarded for each input pin; all start false, so the first change of a
        /// pin to held is reported.
        /// </summary>
        private bool dsrHolding;
        private bool ctsHolding;
        private bool cdHolding;

        /// <summary>
        /// For each pin event the current level is compared with the cached one. Only an actual
        /// change updates the cache and raises PinChanged, and other event types such as Ring or
        /// Break are ignored.
        /// </summary>
        private void serialPort_PinChanged(object sender, System.IO.Ports.SerialPinChangedEventArgs e)
        {
            switch (e.EventType)
            {
                case SerialPinChange.DsrChanged:
                    bool currentHoldingDsr = serialPort.DsrHolding;
                    if (currentHoldingDsr == dsrHolding) return;
                    dsrHolding = currentHoldingDsr;
                    this.OnPinChanged(SerialPins.DatasetReady, currentHoldingDsr);
                    break;
                case SerialPinChange.CtsChanged:
                    var currentHoldingCts = serialPort.CtsHolding;
                    if (currentHoldingCts == ctsHolding) return;
                    ctsHolding = currentHoldingCts;
                    this.OnPinChanged(SerialPins.ClearToSend, currentHoldingCts);
                    break;
                case SerialPinChange.CDChanged:
                    bool currehtHoldingCd = serialPort.CDHolding;
                    if (currehtHoldingCd == cdHolding) return;
                    cdHolding = currehtHoldingCd;
                    this.OnPinChanged(SerialPins.CarrierDetected, currehtHoldingCd);
                    break;
            }
        }

        private void OnPinChanged(SerialPins pin, bool isSet)
        {
            // Unlike the other raisers, this passes no synchronization object, so a different
            // OnEvent overload is used here.
            evdaro.Assorted.Events.OnEvent<SerialPinChangedEventArgs>(this.pinChanged, this, new SerialPinChangedEventArgs(pin, isSet));
        }

        /// <summary>
        /// Only DataTerminalReady has an effect; every other pin falls through to break and changes
        /// nothing.
        /// </summary>
        internal void ChangePinState(SerialPins pin, bool set)
        {
            switch (pin)
            {
                case SerialPins.DataTerminalReady:
                    this.serialPort.DtrEnable = set;
                    break;
                case SerialPins.CarrierDetected:
                case SerialPins.DatasetReady:
                case SerialPins.ClearToSend:
                case SerialPins.RequestToSend:
                default:
                    break;
            }
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Carries one pin and its new level. Inside this namespace the short name refers to this
    /// class, which is why the port handler spells out the System.IO.Ports type in full.
    /// </summary>
    public class SerialPinChangedEventArgs : EventArgs
    {
        #region Members
        private SerialPins pin;
        private bool isSet = false;
        #endregion

        #region Properties
        public SerialPins Pin
        {
            get
            {
                return this.pin;
            }
            set
            {
                this.pin = value;
            }
        }

        public bool IsSet
        {
            get
            {
                return this.isSet;
            }
            set
            {
                this.isSet = value;
            }
        }
        #endregion

        #region Constructor
        public SerialPinChangedEventArgs(SerialPins pin, bool isSet)
        {
            this.Pin = pin;
            this.IsSet = isSet;
        }
        #endregion
    }
}
