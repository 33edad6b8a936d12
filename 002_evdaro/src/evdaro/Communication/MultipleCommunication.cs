using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using evdaro.Assorted;

namespace evdaro.Communication
{
    /// <summary>
    /// Several ports of one kind, one per settings entry, whose events are raised again here
    /// with the port as sender.
    /// </summary>
    public class MultipleCommunication<T, S> where T : Communication where S : CommunicationSettings
    {
        #region Constructors
        public MultipleCommunication()
        {
        }

        public MultipleCommunication(IList<S> settings) : this(null, settings)
        {
        }

        /// <summary>
        /// Creates every port through its constructor (ISynchronizeInvoke, S) and registers the
        /// events.
        /// </summary>
        public MultipleCommunication(ISynchronizeInvoke synchronizationObject, IList<S> settings)
        {
            this.SynchronizationObject = synchronizationObject;
            this.PortSettings = settings;
            foreach (S portSettings in settings)
                this.Ports.Add((T)Activator.CreateInstance(typeof(T), synchronizationObject, portSettings));
            this.RegisterEvents();
        }
        #endregion

        #region Properties
        public ISynchronizeInvoke SynchronizationObject { get; set; }

        public List<T> Ports { get; } = new List<T>();

        public IList<S> PortSettings { get; private set; }

        /// <summary>
        /// Over the enabled ports: Connected or Disconnected when all agree, Connecting otherwise;
        /// Disconnected without enabled ports.
        /// </summary>
        public enumConnectionState ConnectionState
        {
            get
            {
                List<enumConnectionState> states = this.Ports.Where(p => p.Settings.Enabled).Select(p => p.ConnectionState).Distinct().ToList();
                if (states.Count == 0) return enumConnectionState.Disconnected;
                return states.Count == 1 ? states[0] : enumConnectionState.Connecting;
            }
        }
        #endregion

        #region Events
        public event EventHandler<PortConnectionStateChangedEventArgs> PortConnectionStateChanged;
        public event EventHandler<ClientConnectionStateChangedEventArgs> ClientConnectionStateChanged;
        public event EventHandler<LineReceivedEventArgs> LineReceived;
        public event EventHandler<ObjectReceivedEventArgs> ObjectReceived;

        public virtual void RegisterEvents()
        {
            foreach (T port in this.Ports)
            {
                port.PortConnectionStateChanged += this.Port_PortConnectionStateChanged;
                port.ClientConnectionStateChanged += this.Port_ClientConnectionStateChanged;
                port.LineReceived += this.Port_LineReceived;
                port.ObjectReceived += this.OnObjectReceived;
            }
        }

        public virtual void UnregisterEvents()
        {
            foreach (T port in this.Ports)
            {
                port.PortConnectionStateChanged -= this.Port_PortConnectionStateChanged;
                port.ClientConnectionStateChanged -= this.Port_ClientConnectionStateChanged;
                port.LineReceived -= this.Port_LineReceived;
                port.ObjectReceived -= this.OnObjectReceived;
            }
        }

        protected virtual void OnObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            Events.OnEvent(this.ObjectReceived, sender, e, this.SynchronizationObject);
        }

        private void Port_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            Events.OnEvent(this.PortConnectionStateChanged, sender, e, this.SynchronizationObject);
        }

        private void Port_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            Events.OnEvent(this.ClientConnectionStateChanged, sender, e, this.SynchronizationObject);
        }

        private void Port_LineReceived(object sender, LineReceivedEventArgs e)
        {
            Events.OnEvent(this.LineReceived, sender, e, this.SynchronizationObject);
        }
        #endregion

        #region Methods
        public CommunicationSettings[] GetSettings()
        {
            return this.Ports.Select(p => p.Settings).ToArray();
        }

        public void Connect()
        {
            this.Ports.ForEach(p => p.Connect());
        }

        public void Disconnect()
        {
            this.Ports.ForEach(p => p.Disconnect());
        }

        public void SendEncapsulated(string line)
        {
            this.Ports.ForEach(p => p.SendEncapsulated(line));
        }

        public virtual void Send(object obj)
        {
            this.Ports.ForEach(p => p.Send(obj));
        }
        #endregion
    }

    /// <summary>
    /// Ports of any kind, for subclasses that fill Ports themselves.
    /// </summary>
    public class MultipleCommunication : MultipleCommunication<Communication, CommunicationSettings>
    {
        public MultipleCommunication()
        {
        }

        public MultipleCommunication(ISynchronizeInvoke synchronizationObject, IList<CommunicationSettings> settings)
            : base(synchronizationObject, settings)
        {
        }
    }
}
