/*
 * Test window that injects simulated input into the additional timing. It can inject a channel
 * impulse or a transponder passing built from the text boxes, or a block of debug timing data from
 * resources. Each injection runs on a new thread, so handlers are called off the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using evdaro.Competition;
using System.Threading;
using evdaro.Communication.Timing;

namespace evdaro.AdditionalTimingLibrary
{
    /// <summary>
    /// Interaktionslogik für DebugWindow.xaml
    /// </summary>
    public partial class DebugWindow : Window
    {
        private AdditionalTiming m_AdditionalTiming;

        #region Konstruktoren
        public DebugWindow(AdditionalTiming additionalTiming)
        {
            this.InitializeComponent();
            this.m_AdditionalTiming = additionalTiming;
        }
        #endregion

        private void DeviceA(object _sender, RoutedEventArgs _e)
        {
            // Text box values are read here on the UI thread before the worker starts, and the
            // thread only uses the captured copies.
            string bib = this.BibTextBox.Text;
            string channel = this.ChannelTextBox.Text;
            Time time = new Time(this.ClockTextBox.Text, true);
            new Thread(() => m_AdditionalTiming.OnImpulseReceived(null, new ChannelEventArgs("", bib) { Time = time, Channel = channel, ChannelType = ChannelTypes.Regular })).Start();
        }

        private void ClearGroup(object sender, RoutedEventArgs e)
        {
            // Starts a thread with an empty body, so the button has no effect on the timing.
            new Thread(() => { }).Start();
        }

        private void ClearManualPassings(object sender, RoutedEventArgs e)
        {
            new Thread(() => { }).Start();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            new Thread(SendTestData).Start();
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            string code = CodeTextBox.Text;
            string bib = BibTextBox.Text;
            string channel = this.ChannelTextBox.Text;
            Time time = new Time(this.ClockTextBox.Text, true);
            // Builds a passing with the given transponder code and bib, as if it came from a
            // timing device, and feeds it straight to the passing handler.
            new Thread(() => m_AdditionalTiming.TimingEvents_Passing(null, new Communication.Timing.PassingEventArgs(code) { Bib = bib, Time = time, Channel = channel, ChannelType = ChannelTypes.Regular })).Start();
        }

        #region Private-Methoden
        private void SendTestData() => this.m_AdditionalTiming.ProcessTimingData(null, Properties.Resources.DebugTimingData);
        #endregion
    }
}
