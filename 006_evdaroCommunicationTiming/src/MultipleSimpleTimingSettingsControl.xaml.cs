/*
 * Edits a list of TimingSettings taken from the DataContext when the control loads. The New and
 * Delete buttons change that list, rebind listBox1 and raise DeviceAddedOrRemoved so the owner can
 * react to the change.
 */
namespace evdaro.Communication.Timing
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Windows;
    using global::System.Windows.Controls;

    public partial class MultipleSimpleTimingSettingsControl : UserControl
    {
        private IList<TimingSettings> _settings;
        public event EventHandler<EventArgs> DeviceAddedOrRemoved;

        public MultipleSimpleTimingSettingsControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Holds null if the DataContext is not an IList<TimingSettings>, and both button
            // handlers work on this list.
            _settings = DataContext as IList<TimingSettings>;
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            var timingSettings = new TimingSettings();
            _settings.Add(timingSettings);
            // Clearing ItemsSource first makes the ListBox reread the list, because assigning the
            // same instance again would not refresh it.
            listBox1.ItemsSource = null;
            listBox1.ItemsSource = _settings;
            this.DeviceAddedOrRemoved?.Invoke(this, new EventArgs());
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            var toRemove = listBox1.SelectedItem as TimingSettings;
            _settings.Remove(toRemove);
            listBox1.ItemsSource = null;
            listBox1.ItemsSource = _settings;
            this.DeviceAddedOrRemoved?.Invoke(this, new EventArgs());
        }
    }
}
