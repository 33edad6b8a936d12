/*
 * Code-behind for the NDI settings panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture.Ndi;

/// <summary>
///  Interaction logic for NdiSettingsControl.xaml
/// </summary>
public partial class NdiSettingsControl : UserControl
{
    public NdiSettingsControl()
    {
        InitializeComponent();    
    }

    private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
    {
        // On load, a bare settings DataContext is wrapped in the view model; a context already
        // wrapped fails this type test, so a repeated Loaded does not wrap it again.
        if (DataContext is NdiCaptureSettings settings)
        {
            this.DataContext = new NdiCaptureSettingsViewModel()
            {
                Settings = settings
            };    
        }
    }
}
