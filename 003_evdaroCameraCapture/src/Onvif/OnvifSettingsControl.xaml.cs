/*
 * Code-behind for the ONVIF settings panel: when a drop-down opens it swaps a bound
 * OnvifCameraSettings for an OnvifSettingsViewModel, then asks the view model for discovered
 * sources or for profiles, and shows or hides OnvifSourcePanel.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture.Onvif
{
    /// <summary>
    /// Interaction logic for OnvifSettingsControl.xaml
    /// </summary>
    public partial class OnvifSettingsControl : UserControl
    {
        public OnvifSettingsControl()
        {
            InitializeComponent();
        }

        private void ProfileSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = this.DataContext;
        }

        private async void ProfileSelector_OnDropDownOpened(object sender, RoutedEventArgs e)
        {
            // The wrap happens here and not on load, so the view model exists only after this
            // drop-down first opens; the other handlers that test for it do nothing before then.
            if (DataContext is OnvifCameraSettings onvifCameraSettings)
            {
                this.DataContext = new OnvifSettingsViewModel()
                {
                    Settings = onvifCameraSettings
                };    
            }
            // Opening this drop-down refreshes the discovered camera addresses, not the profiles.
            if (this.DataContext is OnvifSettingsViewModel viewModel)
                await viewModel.RefreshSourcesAsync();
        }

        private async void SourceSelector_OnDropDownOpened(object sender, SelectionChangedEventArgs e)
        {
            // This loads profiles for the view model's SelectedSource, so that source and the
            // settings' credentials must be set first.
            if (this.DataContext is OnvifSettingsViewModel viewModel)
                await viewModel.RefreshProfilesAsync();
        }

        private void SourceSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(this.DataContext is OnvifSettingsViewModel viewModel))
                return;
            
            // Choosing a source hides OnvifSourcePanel; the button handler below shows it again.
            OnvifSourcePanel.Visibility = Visibility.Collapsed;
        }

        private void AlternateUrlButton_OnClick(object sender, RoutedEventArgs e)
        {
            OnvifSourcePanel.Visibility = Visibility.Visible;
        }

        private void ProfileSelector_OnLoaded(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
