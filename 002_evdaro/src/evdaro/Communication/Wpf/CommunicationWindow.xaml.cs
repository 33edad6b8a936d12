using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace evdaro.Communication.Wpf
{
    /// <summary>
    /// Live monitor of one or more ports: state changes, clients, lines and objects received and
    /// lines sent, newest first; a line typed below is sent to every port.
    /// </summary>
    public partial class CommunicationWindow : Window
    {
        private const int MaxEntries = 1000;
        private readonly List<Communication> ports;

        public CommunicationWindow(Communication port, string title) : this(new[] { port }, title)
        {
        }

        public CommunicationWindow(IEnumerable<Communication> ports, string title)
        {
            InitializeComponent();
            this.ports = ports.ToList();
            this.Title = title;
            foreach (Communication port in this.ports)
            {
                this.Add(port, port.ConnectionState.ToString());
                port.PortConnectionStateChanged += Port_PortConnectionStateChanged;
                port.ClientConnectionStateChanged += Port_ClientConnectionStateChanged;
                port.LineReceived += Port_LineReceived;
                port.LineSent += Port_LineSent;
                port.ObjectReceived += Port_ObjectReceived;
                port.DebugOccured += Port_DebugOccured;
            }
            this.Closed += CommunicationWindow_Closed;
        }

        private void CommunicationWindow_Closed(object sender, EventArgs e)
        {
            foreach (Communication port in this.ports)
            {
                port.PortConnectionStateChanged -= Port_PortConnectionStateChanged;
                port.ClientConnectionStateChanged -= Port_ClientConnectionStateChanged;
                port.LineReceived -= Port_LineReceived;
                port.LineSent -= Port_LineSent;
                port.ObjectReceived -= Port_ObjectReceived;
                port.DebugOccured -= Port_DebugOccured;
            }
        }

        private void Port_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            this.Add(sender, e.ConnectionState.ToString());
        }

        private void Port_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            this.Add(sender, e.Client + " " + e.ClientState);
        }

        private void Port_LineReceived(object sender, LineReceivedEventArgs e)
        {
            this.Add(sender, "< " + e.Line);
        }

        private void Port_LineSent(object sender, LineSentEventArgs e)
        {
            this.Add(sender, "> " + e.Line);
        }

        private void Port_ObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            this.Add(sender, "< " + e.Object);
        }

        private void Port_DebugOccured(object sender, DebugOccuredEventArgs e)
        {
            this.Add(sender, "! " + e.Message);
        }

        /// <summary>
        /// Ports may raise on any thread, so the entry is added through the dispatcher.
        /// </summary>
        private void Add(object port, string text)
        {
            string entry = DateTime.Now.ToString("HH:mm:ss.fff") + "  " + port + "  " + text;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.LogListBox.Items.Insert(0, entry);
                if (this.LogListBox.Items.Count > MaxEntries) this.LogListBox.Items.RemoveAt(MaxEntries);
            }));
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            this.ports.ForEach(p => p.Connect());
        }

        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            this.ports.ForEach(p => p.Disconnect());
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            this.ports.ForEach(p => p.SendEncapsulated(this.SendTextBox.Text));
            this.SendTextBox.Clear();
        }
    }
}
