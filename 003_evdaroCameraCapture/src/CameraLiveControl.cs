#if OPTIC3 // the ALGE OptiC3 camera class is nowhere in the repo (see README)
using AlgeTiming.OptiC3;
#endif
using evdaro.Competition;
using ManagedUPnP;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace evdaro.CameraCapture
{
	/// <summary>
	/// Interaction logic for CameraLiveControl.xaml
	/// </summary>
	public partial class CameraLiveControl : UserControl
	{
		CameraCapture source;

		public CameraLiveControl()
		{
			InitializeComponent();
		}

		private void OnControlLoaded(object sender, RoutedEventArgs e)
		{
			this.source = this.DataContext as CameraCapture;
			if (this.source != null)
			{
				this.source.ConnectionStateChanged += OnSourceConnectionStateChanged;
				this.source.FrameCaptured += OnFrameCaptured;
				var axisSource = this.source as AxisMjpegCameraCapture;
				if (axisSource != null)
				{
					axisSource.SerialNumberQueried += AxisSource_SerialNumberQueried;
				}
				if (this.source.LastConnectionStateChanged != null)
				{
					// Replays the last known state so a control loaded after the source already
					// connected or failed still shows the right overlay instead of waiting for the
					// next change.
					OnSourceConnectionStateChanged(null, this.source.LastConnectionStateChanged);
				}
				// Menu entries are shown only for the source types whose handlers support them.
				this.PinPropertiesMenuItem.Visibility = this.source is DirectShowCameraCapture ? Visibility.Visible : Visibility.Collapsed;
				this.QuerySerialNumberMenuItem.Visibility = this.source is AxisMjpegCameraCapture ? Visibility.Visible : Visibility.Collapsed;
				this.ControlCameraMenuItem.Visibility = Visibility.Collapsed;
				this.PingMenuItem.Visibility = this.source is AxisMjpegCameraCapture ? Visibility.Visible : Visibility.Collapsed;
				this.AxisCameraSettingsMenuItem.Visibility = this.source is AxisMjpegCameraCapture ? Visibility.Visible : Visibility.Collapsed;
				this.AxisFocusMenuItem.Visibility = this.source is AxisMjpegCameraCapture ? Visibility.Visible : Visibility.Collapsed;
				UpdatePhotofinishLine();
			}
		}
		public void UpdatePhotofinishLine()
		{
#if OPTIC3
			this.PhotofinishLine.Visibility = (source is AlgeTiming.OptiC3.AlgeOptiC3Camera && (source as AlgeTiming.OptiC3.AlgeOptiC3Camera).Settings.ShowPhotofinishLine) ? Visibility.Visible : Visibility.Collapsed;
#endif
		}

		private void AxisSource_SerialNumberQueried(object sender, EventArgs e)
		{
			var axisSource = sender as AxisMjpegCameraCapture;
			var state = axisSource.SerialNumberState;
			switch (state)
			{
				case AxisMjpegCameraCapture.SerialNumberStates.Unknown:
					this.SerialNumberTextBlock.Text = "";
					break;
				case AxisMjpegCameraCapture.SerialNumberStates.StartedQuery:
					this.SerialNumberTextBlock.Text = "Querying...";
					break;
				case AxisMjpegCameraCapture.SerialNumberStates.QueryFailed:
					// On failure the serial number value is shown in brackets to set it apart from
					// a successful result.
					this.SerialNumberTextBlock.Text = "[" + axisSource.SerialNumber + "]";
					break;
				case AxisMjpegCameraCapture.SerialNumberStates.QuerySuceeded:
					this.SerialNumberTextBlock.Text = "SN: " + axisSource.SerialNumber;
					break;
				default:
					throw new NotSupportedException();
			}
		}


		private void OnSourceConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
		{
			// Unknown carries no information for the overlays, so it leaves the current grids
			// untouched.
			if (e.ConnectionState == ConnectionStateChangedEventArgs.ConnectionStates.Unknown) return;
			var ExceptionText = e.Exception?.Message ?? "";
			// A byte-parsing failure shows a localized message in place of the raw exception text.
			var text = e.ExceptionOnParsingBytes ? Localization.Strings.CouldNotParseBytesError : ExceptionText;
			this.DisconnectedGrid.Visibility = e.ConnectionState == ConnectionStateChangedEventArgs.ConnectionStates.Disconnected ? Visibility.Visible : Visibility.Collapsed;
			this.DisconnectedTextBlock.Text = text;
			this.ConnectingGrid.Visibility = e.ConnectionState == ConnectionStateChangedEventArgs.ConnectionStates.Connecting ? Visibility.Visible : Visibility.Collapsed;
			this.ConnectingTextBox.Text = text;
		}

		private void OnControlUnLoaded(object sender, RoutedEventArgs e)
		{
			if (this.source != null)
			{
				// Only FrameCaptured is detached here; the connection-state and serial-number
				// handlers stay attached to the source.
				this.source.FrameCaptured -= OnFrameCaptured;
				this.source = null;
			}
		}

		private void OnFrameCaptured(object sender, FrameCapturedEventArgs e)
		{
			bool streaming = this.LiveImageEnabled.IsChecked;
			if (streaming)
			{
				var bitmapSource = e.BitmapSource;
				if (bitmapSource != null)
				{
					this.LiveImage.Source = e.BitmapSource;
					this.LiveImage.Opacity = 1.0;
				}
			}
			else
			{
				// With live image off, the last frame stays but is dimmed to 0.2 to show it is
				// stale.
				this.LiveImage.Opacity = 0.2;
			}
			this.FramerateTextblock.Text = e.Framerate + "/s";
			// The timestamp and sequence number are shown only for a positive timestamp; a null or
			// zero one clears the text.
			this.TimestampTextblock.Text = e.Timestamp != null && e.Timestamp > Time.Zero ? e.Timestamp.ToString(Precision.MilliSeconds) + "\n" + e.SequenceNr + "\n" : "";
			// Any received frame proves the stream is alive, so both overlays are hidden
			// regardless of the last reported state.
			this.ConnectingGrid.Visibility = Visibility.Collapsed;
			this.DisconnectedGrid.Visibility = Visibility.Collapsed;
		}

		private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The clipboard copy applies the same vertical flip the source is configured with; a
			// scale of -1 on Y mirrors the frame top to bottom. Throws if no frame has been
			// captured yet.
			Clipboard.SetImage(new TransformedBitmap(this.source.LastCapturedFrame.BitmapSource, new ScaleTransform(1, source.BaseSettings.FlipY ? -1 : 1)));
		}

		private void LayoutGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.LiveImageContextMenu.PlacementTarget = this.LayoutGrid;
			this.LiveImageContextMenu.IsOpen = true;
		}

		private void PropertiesMenuItem_Click_1(object sender, RoutedEventArgs e)
		{
			// DirectShowCameraCapture is checked before the other types; the order decides which
			// page opens when a source matches more than one branch. Unmatched source types throw.
			if (this.source is DirectShowCameraCapture)
			{
				(this.source as DirectShowCameraCapture).RequestShowPropertyPage();
			}
			else if (this.source is MjpegCameraCapture)
			{
				System.Diagnostics.Process.Start((this.source as MjpegCameraCapture).Settings.SettingsUrl);
			}
			else if (this.source is AxisMjpegCameraCapture)
			{
				try
				{
					System.Diagnostics.Process.Start((this.source as AxisMjpegCameraCapture).Settings.SettingsUrl);
				}
				catch (Exception)
				{
				}
			}
			else if (this.source is StaticJpegCameraCapture)
			{
				System.Diagnostics.Process.Start("http://" + (this.source as StaticJpegCameraCapture).Settings.Host);
			}
#if OPTIC3
			else if (this.source is AlgeOptiC3Camera)
			{
				var opticWindow = new AlgeTiming.OptiC3.SettingsWindow((this.source as AlgeOptiC3Camera).opti, AlgeTiming.OptiC3.SoftwareTypes.OptiButton);
				opticWindow.Owner = Application.Current.MainWindow;
				opticWindow.ShowDialog();
				// Raised after the modal dialog closes, whether or not anything was changed.
				OnSettingsChanged();
			}
#endif
			else throw new NotImplementedException();
		}

		public event EventHandler<EventArgs> SettingsChanged;

		void OnSettingsChanged()
		{
			var handler = this.SettingsChanged;
			if (handler != null)
			{
				// Listeners receive null event arguments.
				handler(this, null);
			}
		}

		private void PinPropertiesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (this.source is DirectShowCameraCapture)
			{
				(this.source as DirectShowCameraCapture).RequestShowPinPropertyPage();
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		private void LiveImageEnabled_Checked(object sender, RoutedEventArgs e)
		{
			// Keeps bitmap generation in the source in step with the menu check, so frames are not
			// converted to bitmaps while the live image is off.
			if (this.source != null)
				this.source.BaseSettings.GenerateBitmapSource = this.LiveImageEnabled.IsChecked;
		}

		private void QuerySerialNumberMenuItem_Click(object sender, RoutedEventArgs e)
		{
			QuerySerialNumber();
		}

		private void SerialNumberTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
		{
			QuerySerialNumber();
		}

		private void QuerySerialNumber()
		{
			var source = this.source as AxisMjpegCameraCapture;
			// Sets the state and raises the event first so the text block shows "Querying..."
			// before the device search starts.
			source.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.StartedQuery;
			source.OnSerialNumberQueried();
			// The result arrives later through SerialNumberQueried, not from this call.
			AxisDeviceManager.Instance.BeginSearch();
		}

		private void ControlCameraMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var settingsWindow = new AxisMjpegCameraSettingsWindow(this.source as AxisMjpegCameraCapture);
			settingsWindow.Show();
		}

		private void ReconnectMenuItem_Click(object sender, RoutedEventArgs e)
		{
			this.source.Stop();
			this.source.Start();
		}

		private void PingMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var host = (source as AxisMjpegCameraCapture).Settings.Host;
			// A host made only of letters, digits, '.', '-' and ':' is passed to cmd.exe; anything
			// else returns without starting a process, so shell metacharacters never reach the
			// command line. A null host is not filtered and yields a bare "ping -t".
			if (host != null && !host.All(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == ':')) return;
			System.Diagnostics.Process.Start("cmd.exe", "/C ping -t " + host);
		}

		private void AxisCameraSettingsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Failures to launch the browser are ignored; the menu item then does nothing.
				System.Diagnostics.Process.Start((this.source as AxisMjpegCameraCapture).Settings.SettingsUrl + "ssi/");
			}
			catch (Exception)
			{
			}
		}

		private void AxisFocusMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start((this.source as AxisMjpegCameraCapture).Settings.SettingsUrl + "cs/focus_legacy.cgi");
			}
			catch (Exception)
			{
			}
		}
	}
}
