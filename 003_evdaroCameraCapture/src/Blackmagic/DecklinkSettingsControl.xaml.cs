/*
 * When loaded with DecklinkCaptureSettings as its DataContext, swaps it for a view model wrapping
 * those settings; a later Loaded finds the view model and leaves it in place.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture.Blackmagic;

/// <summary>
/// Interaction logic for DecklinkSettingsControl.xaml
/// </summary>
public partial class DecklinkSettingsControl : UserControl
{
    public DecklinkSettingsControl()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is DecklinkCaptureSettings settings)
        {
            DataContext = new DecklinkSettingsViewModel()
            {
                Settings = settings,
            };
        }
    }
}
