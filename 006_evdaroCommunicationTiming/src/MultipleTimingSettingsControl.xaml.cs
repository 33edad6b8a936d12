/*
 * Edits a list of TimingSettings taken from the DataContext at load time. New appends a default
 * entry and Delete removes the selected one. Each change rebinds listBox1 and raises
 * DeviceAddedOrRemoved with null event arguments.
 */
namespace evdaro.Communication.Timing
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public partial class MultipleTimingSettingsControl : UserControl
    {
        private IList<TimingSettings> _settings;
        public event EventHandler<EventArgs> DeviceAddedOrRemoved;

        public MultipleTimingSettingsControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Must run before either button is used, because both handlers add to or remove from
            // this field.
            _settings = this.DataContext as IList<TimingSettings>;
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            var timingSettings = new TimingSettings();
            _settings.Add(timingSettings);
            this.listBox1.ItemsSource = null;
            this.listBox1.ItemsSource = _settings;
            this.DeviceAddedOrRemoved?.Invoke(this, null);
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            var toRemove = this.listBox1.SelectedItem as TimingSettings;
            _settings.Remove(toRemove);
            this.listBox1.ItemsSource = null;
            // Reassigning after the null step makes the list box rebuild its items from the
            // changed list.
            this.listBox1.ItemsSource = _settings;
            this.DeviceAddedOrRemoved?.Invoke(this, null);
        }
    }
}
