/*
 * Holds one line to send, the line received back, timing, and a progress state. Only State,
 * LineReceived and TimestampSent raise PropertyChanged, so bound views see those three updates and
 * no others. CanSend is the hook the sender uses to decide whether a received reply counts as
 * acknowledged.
 */
using System;
using System.ComponentModel;
using QuariRex.Communication;

class Packet : INotifyPropertyChanged
{
    private PacketStates state;
    private string lineToSend;
    private string lineReceived;
    private TimeSpan? timeout;
    private DateTime timestampSent;
    private DateTime timestampReceived;

    public PacketStates State
    {
        get
        {
            return this.state;
        }
        set
        {
            this.state = value;
            this.NotifyPropertyChanged("State");
        }
    }

    public string LineToSend
    {
        get
        {
            return this.lineToSend;
        }
        set
        {
            this.lineToSend = value;
        }
    }

    public string LineReceived
    {
        get
        {
            return this.lineReceived;
        }
        set
        {
            this.lineReceived = value;
            this.NotifyPropertyChanged("LineReceived");
        }
    }


    /// <summary>
    /// Null makes the sender wait for the settings' DefaultTimeout instead; set it before
    /// enqueueing, because the sender reads it right after sending.
    /// </summary>
    public TimeSpan? ResponseTimeout
    {
        get
        {
            return this.timeout;
        }
        set
        {
            this.timeout = value;
        }
    }



    public DateTime TimestampSent
    {
        get
        {
            return this.timestampSent;
        }
        set
        {
            this.timestampSent = value;
            this.NotifyPropertyChanged("TimestampSent");
        }
    }

    public DateTime TimestampReceived
    {
        get
        {
            return this.timestampReceived;
        }
        set
        {
            this.timestampReceived = value;
        }
    }

    /// <summary>
    /// The base accepts any reply, so a plain packet that gets a line back is always marked
    /// acknowledged.
    /// </summary>
    internal virtual bool CanSend()
    {
        return true;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Handlers run on the thread that set the property, which for State and TimestampSent is the
    /// sender's background thread.
    /// </summary>
    protected virtual void NotifyPropertyChanged(string propertyName)
    {
        if (this.PropertyChanged != null)
            this.PropertyChanged(this
                , new PropertyChangedEventArgs(propertyName));
    }

}
