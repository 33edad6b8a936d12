/*
 * Code-behind for the settings dialog, whose controls bind to the CameraManager's Settings object
 * and change it in place. Camera add and delete handlers never modify the Cameras array itself:
 * they copy it to a list, change the list, assign a new array and hand that array to the list box
 * again. Every camera change sets restartRequired, and the closing handler then tells the user a
 * restart is needed. Adding DirectShow, static JPEG or Axis H.264 cameras is limited by the
 * application version's maximum camera count, while both MJPEG entries skip that check.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evdaro.CameraCapture;
using evdaro.UserInterface;
using IDCam.Library.Localization;
using Localization = IDCam.Library.Localization.Localization;
using Binding=System.Windows.Data.Binding;
using MessageBox=System.Windows.MessageBox;

namespace IDCam
{
	/// <summary>
	/// Interaction logic for SettingsWindow.xaml
	/// </summary>
	public partial class SettingsWindow : Window
	{
		/// <summary>
		/// Null when the parameterless constructor is used; every handler that reads it needs the
		/// other constructor.
		/// </summary>
		private CameraManager cameraManager;
		private bool restartRequired;

		public SettingsWindow(CameraManager cameraManager)
		{
			this.cameraManager = cameraManager;

			// Assigned on the type, so it is shared by every Axis MJPEG settings control, and
			// before InitializeComponent builds them.
			AxisMjpegCameraSettingsControl.IpPresets = cameraManager.ApplicationVersion.DiscoveredIps;

			// Set before InitializeComponent, so bindings in the XAML resolve against the settings
			// as soon as they are created.
			DataContext = cameraManager.Settings;
			InitializeComponent();

			// Items are added in enum declaration order, so an item's index equals its
			// ArrivalDirections value, as Settings.ArrivalDirectionIndex expects.
			foreach (string name in System.Enum.GetNames(typeof (Settings.ArrivalDirections)))
			{
				ArrivalDirectionsComboBox.Items.Add(Localization.GetText(name));
			}
		}

		/// <summary>
		/// Builds only the XAML; cameraManager stays null and the arrival combo box stays empty.
		/// </summary>
		public SettingsWindow()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateRemoveButtons();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// For a window shown with ShowDialog, setting DialogResult closes it, which also runs
			// Window_Closing.
			DialogResult = true;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (restartRequired)
			{
				MessageBox.Show(Localization.GetText("RestartRequired"), Localization.GetText("Information"),
				                MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		private void CameraAddButton_Click(object sender, RoutedEventArgs e)
		{
			AddCameraContextMenu.PlacementTarget = CameraAddButton;
			AddCameraContextMenu.IsOpen = true;
		}

		private void DirectShowCameraDeleteButton_Click(object sender, RoutedEventArgs e)
		{
			if (CamerasListBox.SelectedItem != null)
			{
				// Removes by reference from a copy; a selection that is not a
				// CameraCaptureSettings becomes null and removes nothing.
				var cameras = cameraManager.Settings.Cameras.ToList();
				cameras.Remove(CamerasListBox.SelectedItem as CameraCaptureSettings);

				cameraManager.Settings.Cameras = cameras.ToArray();
				// Arrays raise no change notifications, so the list box must be given the new
				// array to show the removal.
				CamerasListBox.ItemsSource = cameraManager.Settings.Cameras;
			}
			UpdateRemoveButtons();
			restartRequired = true;
		}

		private void DirectShowCamerasListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateRemoveButtons();
		}

		/// <summary>
		/// Delete is enabled, with its image fully opaque, only while a camera is selected, and
		/// hidden entirely while the list is empty.
		/// </summary>
		private void UpdateRemoveButtons()
		{
			CameraDeleteButton.IsEnabled = CamerasListBox.SelectedItem != null;
			DirectShowCameraRemoveImage.Opacity = CamerasListBox.SelectedItem != null ? 1 : 0.5;
			CameraDeleteButton.Visibility = CamerasListBox.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		private void AddAxisMjpegCameraMenuItem_Click(object sender, RoutedEventArgs e)
		{
			AddCamera(new AxisMjpegCameraCaptureSettings());
		}

		private void AddMjpegCameraMenuItem_Click(object sender, RoutedEventArgs e)
		{
			AddCamera(new MjpegCameraCaptureSettings());
		}

		private void AddDirectShowCameraMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (!cameraManager.ApplicationVersion.AllCamerasAvailable)
			{
				MessageBox.Show(Localization.GetText("OnlyAxisCamerasAllowed"),
				                Localization.GetText("Information"),
				                MessageBoxButton.OK,
				                MessageBoxImage.Warning);
			}
			// With a maximum of 2 and two cameras configured, 2 >= 2 shows the limit message and
			// nothing is added.
			if (cameraManager.Settings.Cameras.Length >= cameraManager.ApplicationVersion.MaximumCamerasCount)
			{
				MessageBox.Show(Localization.GetText("OnlyOneCameraAllowed"),
				                Localization.GetText("Information"),
				                MessageBoxButton.OK,
				                MessageBoxImage.Warning);
				return;
			}
			AddCamera(new DirectShowCameraCaptureSettings());
		}

		private void AddStaticJpegCameraMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (!cameraManager.ApplicationVersion.AllCamerasAvailable)
			{
				MessageBox.Show(Localization.GetText("OnlyAxisCamerasAllowed"),
				                Localization.GetText("Information"),
				                MessageBoxButton.OK,
				                MessageBoxImage.Warning);
			}
			if (cameraManager.Settings.Cameras.Length >= cameraManager.ApplicationVersion.MaximumCamerasCount)
			{
				MessageBox.Show(Localization.GetText("OnlyOneCameraAllowed"),
				                Localization.GetText("Information"),
				                MessageBoxButton.OK,
				                MessageBoxImage.Warning);
				return;
			}
			AddCamera(new StaticJpegCameraCaptureSettings());
		}

		private void AddCamera(CameraCaptureSettings camera)
		{
			// The new camera is appended, so existing cameras keep their positions in the array.
			var cameraList = cameraManager.Settings.Cameras.ToList();
			cameraList.Add(camera);

			cameraManager.Settings.Cameras = cameraList.ToArray();
			CamerasListBox.ItemsSource = cameraManager.Settings.Cameras;
			UpdateRemoveButtons();
			restartRequired = true;
		}

		private void AddAxisH264CameraMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (!cameraManager.ApplicationVersion.AllCamerasAvailable)
			{
				MessageBox.Show(Localization.GetText("OnlyAxisCamerasAllowed"),
				                Localization.GetText("Information"),
				                MessageBoxButton.OK,
				                MessageBoxImage.Warning);
			}
			if (cameraManager.Settings.Cameras.Length >= cameraManager.ApplicationVersion.MaximumCamerasCount)
			{
				MessageBox.Show(Localization.GetText("OnlyOneCameraAllowed"),
				                Localization.GetText("Information"),
				                MessageBoxButton.OK,
				                MessageBoxImage.Warning);
				return;
			}
			AddCamera(new AxisH264CameraCaptureSettings());
		}

		private void MoreSettingsLinkLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// EditSettings receives the same Settings object; this window then closes without
			// setting DialogResult, and Window_Closing still shows the restart notice if a camera
			// changed.
			var editSettings = new EditSettings(cameraManager.Settings);
			editSettings.ShowDialog();
			Close();
		}
	}
}
