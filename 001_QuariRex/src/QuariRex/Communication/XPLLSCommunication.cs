/*
 * Sends queued text lines one at a time and pairs each with the next line received. AddPacket or
 * EnqueuePacket records a packet at the head of PacketLog and queues it under requestsLock. A
 * background thread dequeues it into lastRequest, sends it, then waits on eventResponseReceived,
 * which OnLineReceived sets after storing the line. A signal or a timeout settles the packet's
 * state, and lastRequest is cleared before the next loop. Nothing is sent until
 * StartWriteReadThread runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using evdaro.Communication;
using QuariRex;
using QuariRex.Communication;

namespace QuariRex.Communication
{
    public class StateMachineCommunicationSettings : CommunicationSettings
    {
        public evdaro.Competition.Time DefaultTimeout { get; set; }

        public StateMachineCommunicationSettings()
        {
            // Used for packets whose ResponseTimeout is null, and as the idle wait when nothing is
            // in flight.
            this.DefaultTimeout = evdaro.Competition.Time.FromSeconds(5);
        }
    }
}

class PacketSender : evdaro.Communication.Communication
{
    private Queue<Packet> requests;
    private ObservableCollection<Packet> requestsObservableCollection;
    private System.Threading.Thread thread;
    private AutoResetEvent eventResponseReceived = new AutoResetEvent(false);

    private Packet lastRequest;
    private readonly object requestsLock = new object();

    public PacketSender(System.ComponentModel.ISynchronizeInvoke synchronizationObject, StateMachineCommunicationSettings settings)
        : base(synchronizationObject, settings)
    {
        this.PendingPackets = new Queue<Packet>();
        this.PacketLog = new ObservableCollection<Packet>();
        // Created unstarted; as a background thread it will not keep the process alive on exit.
        thread = new System.Threading.Thread(this.ThreadProcessCommands);
        thread.IsBackground = true;
    }

    /// <summary>
    /// Starts sending once the port is open; later calls, on each reconnection, change nothing. A
    /// wake-up left by packets queued before is dropped: the thread reads the queue first.
    /// </summary>
    public void StartWriteReadThread()
    {
        // Thread.Start on a thread that has already started would throw, so the Unstarted flag
        // gates it.
        if ((thread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
        {
            eventResponseReceived.Reset();
            thread.Start();
        }
    }

    public StateMachineCommunicationSettings CommSettings
    {
        get { return base.Settings as StateMachineCommunicationSettings; }
    }

    public Packet AddPacket(string lineToSend, string expectedResponse = null)
    {
        Packet command;
        // Null or empty gives a PlainPacket, which accepts any reply; otherwise the reply must
        // match exactly.
        if (string.IsNullOrEmpty(expectedResponse))
            command = new PlainPacket();
        else
            command = new ResponsePacket { ExpectedResponse = expectedResponse };
        command.LineToSend = lineToSend;
        return this.EnqueuePacket(command);
    }

    public Queue<Packet> PendingPackets
    {
        get { return this.requests; }
        set { this.requests = value; }
    }

    public Packet EnqueuePacket(Packet requestPacket)
    {
        // Newest first, inserted on the caller's thread outside the lock.
        this.PacketLog.Insert(0, requestPacket);
        lock (this.requestsLock)
        {
            this.PendingPackets.Enqueue(requestPacket);
            // Wakes the thread only when it is idle, meaning the queue was empty and nothing is in
            // flight. For example, an idle thread sits in a five-second wait; the enqueue sets the
            // event, WaitOne returns at once, no state changes because lastRequest is null, and
            // the next loop dequeues the packet.
            if (this.PendingPackets.Count == 1)
            {
                if (this.lastRequest == null)
                    this.eventResponseReceived.Set();
            }
        }
        return requestPacket;
    }

    public ObservableCollection<Packet> PacketLog
    {
        get
        {
            return this.requestsObservableCollection;
        }
        set
        {
            this.requestsObservableCollection = value;
        }
    }

    /// <summary>
    /// Background thread that sends the queued packets
    /// </summary>
    private void ThreadProcessCommands()
    {
        while (true)
        {
            try
            {
                int nRequests;
                lock (this.requestsLock)
                {
                    // The count check and the dequeue happen under the same lock EnqueuePacket
                    // uses, so its lastRequest test sees a consistent picture.
                    nRequests = this.PendingPackets.Count;
                    if (nRequests > 0)
                        this.lastRequest = this.PendingPackets.Dequeue();
                }
                if (nRequests > 0)
                {
                    this.lastRequest.TimestampSent = DateTime.Now;
                    this.lastRequest.State = PacketStates.Sent_WaitingForResponse;
                    this.Send(this.lastRequest.LineToSend);
                }
                // Example: a packet with a null ResponseTimeout and the default settings waits
                // five seconds for its reply.
                TimeSpan timeout = (this.lastRequest != null ? this.lastRequest.ResponseTimeout : null) ?? this.CommSettings.DefaultTimeout.ToTimeSpan();
                bool isResponseReceived = this.eventResponseReceived.WaitOne(timeout);
                if (this.lastRequest != null)
                {
                    if (isResponseReceived) // Normal case
                    {
                        // The packet's own CanSend judges the stored reply.
                        if (this.lastRequest.CanSend() == true)
                            this.lastRequest.State = PacketStates.ResponseReceived_Acknowledged;
                        else
                            this.lastRequest.State = PacketStates.ResponseReceived_NotAcknowledged;
                    }
                    else // Timeout
                    {
                        this.lastRequest.State = PacketStates.TimeoutEncounered;
                    }
                }
                // Cleared so that OnLineReceived ignores unsolicited lines and EnqueuePacket sees
                // the thread as idle.
                this.lastRequest = null;
            }
            catch (ThreadAbortException)
            {
                break; // Stop this thread
            }
        } // while(true)
    }

    protected override void OnLineReceived(object sender, evdaro.Communication.LineReceivedEventArgs e)
    {
        // A line arriving with no packet in flight is not attached to any packet.
        if (this.lastRequest != null)
        {
            this.lastRequest.LineReceived = e.Line;
            this.eventResponseReceived.Set();
        }
        // Every line still reaches the base handling, whether or not it was paired.
        base.OnLineReceived(sender, e);
    }
}
