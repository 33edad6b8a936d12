/*
 * Code-behind for the H.264 settings editor: when the camera type changes, it enables the
 * request-URI field only for Other and the Axis profile and camera-number fields only for Axis.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture.H264;

/// <summary>
///     Interaction logic for H264SettingsControl.xaml
/// </summary>
public partial class H264SettingsControl : UserControl
{
    public H264SettingsControl()
    {
        InitializeComponent();
    }

    void CameraTypeSelectionChanged( object sender, SelectionChangedEventArgs e )
    {
        var settings = DataContext as H264CameraSettings;
        RequestUriTextBox.IsEnabled          = settings.Type == H264CameraTypes.Other;
        AxisStreamProfileNameTextBox.IsEnabled = settings.Type == H264CameraTypes.Axis;
        AxisCameraNumberTextBox.IsEnabled    = settings.Type == H264CameraTypes.Axis;
    }
}
