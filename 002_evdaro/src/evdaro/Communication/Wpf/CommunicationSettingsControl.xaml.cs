using System;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.Wpf
{
    /// <summary>
    /// Edits the CommunicationSettings in its DataContext: enabled, layer, and the addresses of
    /// the chosen layer only.
    /// </summary>
    public partial class CommunicationSettingsControl : UserControl
    {
        public CommunicationSettingsControl()
        {
            InitializeComponent();
            this.LayerComboBox.ItemsSource = Enum.GetValues(typeof(CommunicationSettings.enumLayer));
            this.PortComboBox.ItemsSource = Serial.SerialPort.AvailablePorts;
            this.DataContextChanged += (sender, e) => this.ShowLayerPanel();
            this.ShowLayerPanel();
        }

        private void LayerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ShowLayerPanel();
        }

        private void ShowLayerPanel()
        {
            CommunicationSettings settings = this.DataContext as CommunicationSettings;
            FrameworkElement[] panels = { SerialPanel, TcpClientPanel, TcpServerPanel, UdpSenderPanel, UdpReceiverPanel, BroadcastServerPanel, BroadcastClientPanel };
            for (int i = 0; i < panels.Length; i++)
                panels[i].Visibility = settings != null && (int)settings.Layer == i ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
