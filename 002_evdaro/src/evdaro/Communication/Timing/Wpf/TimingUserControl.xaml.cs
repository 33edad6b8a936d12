/*
 * Shows live timing status for the Timing object set as the control's DataContext. While loaded,
 * it listens for channel events and writes the latest channel and time into a text block. For one
 * device type it also colors one text block per channel state. Handlers are attached in Loaded and
 * detached in Unloaded, against whichever Timing is the DataContext at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace evdaro.Communication.Timing.Wpf
{
    /// <summary>
    /// Interaction logic for TimingUserControl.xaml
    /// </summary>
    public partial class TimingUserControl : UserControl
    {
        public TimingUserControl()
        {
            InitializeComponent();
        }

        private Timing TimingPort
        {
            get
            {
                return this.DataContext as Timing;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Timing ti = TimingPort;
            if (ti != null)
            {
                ti.TimingEvents.Channel += new EventHandler<ChannelEventArgs>(ti_Channel);

                if (ti.TimingSettings.Device == Devices.Alge_Timy_PCTimer)
                {
                    ti.TimingEvents.ChannelStatesReceived += new EventHandler<ChannelStatesEventArgs>(TimingEvents_ChannelStatesReceived);
                }
                else
                {
                    TimyChannelStatesStackPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Timing ti = TimingPort;
            if (ti != null)
            {
                // A new delegate with the same target and method compares equal, so this removes
                // the handler added in Loaded.
                ti.TimingEvents.Channel -= new EventHandler<ChannelEventArgs>(ti_Channel);
                if (ti.TimingSettings.Device == Devices.Alge_Timy_PCTimer)
                {
                    ti.TimingEvents.ChannelStatesReceived -= new EventHandler<ChannelStatesEventArgs>(TimingEvents_ChannelStatesReceived);
                }
            }
        }

        private void ti_Channel(object sender, ChannelEventArgs c)
        {
            LastChannelTextBlock.Text = c.Channel + "\t" + c.Time.ToString();
        }

        private void TimingEvents_ChannelStatesReceived(object sender, ChannelStatesEventArgs c)
        {
            try
            {
                TimyChannelStatesStackPanel.Visibility = Visibility.Visible;
                // Child i shows channel i: salmon when its state is true, white smoke otherwise.
                // If there are more channels than children, the indexer throws, and the empty
                // catch leaves the remaining channels uncolored.
                for (int ch = 0; ch < c.Channels.Length; ch++)
                {
                    (TimyChannelStatesStackPanel.Children[ch] as TextBlock).Background = new SolidColorBrush(c.Channels[ch] ? Colors.Salmon : Colors.WhiteSmoke);
                }
            }
            catch (Exception) { }
        }
    }
}
