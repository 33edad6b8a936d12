/*
 * A WPF control that shows the last channel time of the Timing bound as its DataContext. For the
 * Alge_Timy_PCTimer device it also colours one box for each input channel by that channel's state.
 * Handlers are attached on Loaded and detached on Unloaded, and both look up the Timing from the
 * DataContext at that moment.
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
            this.InitializeComponent();
        }
        #region Private properties
        Timing Timing
        {
            get
            {
                // Null when the DataContext is not a Timing, and in that case Loaded and Unloaded
                // do nothing.
                return DataContext as Timing;
            }
        }
        #endregion        
        #region Event handlers
        private void TimingUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Timing t = Timing;
            if (t != null)
            {
                t.TimingEvents.Channel += new EventHandler<ChannelEventArgs>(EventsChannel);
                // Channel states are subscribed only for the Alge_Timy_PCTimer device; for any
                // other device the state panel is collapsed.
                if (t.TimingSettings.Device == Devices.Alge_Timy_PCTimer)
                {
                    t.TimingEvents.ChannelStatesReceived += new EventHandler<ChannelStatesEventArgs>(TimyChannelStatesReceived);
                }
                else
                    TimyChannelStatesStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void TimingUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Timing t = Timing;
            if (t != null)
            {
                t.TimingEvents.Channel -= new EventHandler<ChannelEventArgs>(EventsChannel);
                if (t.TimingSettings.Device == Devices.Alge_Timy_PCTimer)
                {
                    t.TimingEvents.ChannelStatesReceived -= new EventHandler<ChannelStatesEventArgs>(TimyChannelStatesReceived);
                }
            }
        }
        void EventsChannel(object sender, ChannelEventArgs e)
        {
            // Displays the channel and time as "channel:time", replacing the previous text.
            LastChannelTextBlock.Text = e.Channel + ":" + e.Time.ToString();
        }

        void TimyChannelStatesReceived(object sender, ChannelStatesEventArgs e)
        {
            try
            {
                TimyChannelStatesStackPanel.Visibility = System.Windows.Visibility.Visible;
                // Child i of the panel shows channel i, salmon when its flag is true and
                // whitesmoke when false. With more channels than children, the first missing index
                // throws and the catch ends the loop, leaving earlier boxes coloured; a child that
                // is not a TextBlock also throws and stops the loop at that point.
                for (int ch = 0; ch < e.Channels.Length; ch++)
                {
                    (TimyChannelStatesStackPanel.Children[ch] as TextBlock).Background = new SolidColorBrush(e.Channels[ch] ? Colors.Salmon : Colors.WhiteSmoke);
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
