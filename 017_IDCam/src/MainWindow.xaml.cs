using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using evdaro.CameraCapture;
using evdaro.Competition;
using evdaro.Logging;
using evdaro.Settings;
using evdaro.Wpf;
using IDCam.Library;

namespace IDCam
{
    /// <summary>
    /// The main window: creates and starts the camera manager, shows a live view per camera, the
    /// selected frame of each camera and the marker lists, and turns keys and menus into the
    /// camera manager's jobs.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly Settings settings;
        private readonly CameraManager cameraManager;
        private readonly List<Image> frameImages = new List<Image>();
        private readonly List<TextBlock> frameTexts = new List<TextBlock>();
        private readonly ScaleTransform zoom = new ScaleTransform();
        private readonly DispatcherTimer diskSpaceTimer = new DispatcherTimer();
        private Competition shownCompetition;
        private bool diskSpaceWarned;

        public MainWindow(Settings settings, Logging logging)
        {
            InitializeComponent();
            this.settings = settings;

            // DirectShow cameras get the window's handle for their property pages.
            cameraManager = new CameraManager(new SynchronizeInvokeWrapper(Dispatcher), settings, new WindowInteropHelper(this).EnsureHandle(), logging);
            AxisMjpegCameraSettingsControl.IpPresets = cameraManager.ApplicationVersion.DiscoveredIps;

            cameraManager.PropertyChanged += (s, e) => ShowCompetition();
            cameraManager.RecordStateChanged += (s, e) =>
            {
                RecordStateTextBlock.Text = e.IsRecording ? "Recording" : "Idle";
                RecordStateTextBlock.Background = e.IsRecording ? Brushes.Red : Brushes.Transparent;
            };
            cameraManager.ApplicationVersion.ApplicationVersionChanged += (s, e) => Dispatcher.Invoke(() => { EditionTextBlock.Text = e.ApplicationVersion.ToString(); });
            EditionTextBlock.Text = cameraManager.ApplicationVersion.CurrentApplicationVersion.ToString();
            cameraManager.Synchronized += (s, e) => logging.Log(LogTypes.Info, "Clock synchronized: " + Clock.CurrentTime);

            var liveOrientation = settings.LivePreviewOrientation;
            LivePanel.Orientation = liveOrientation;
            foreach (var camera in cameraManager.Cameras)
                LivePanel.Children.Add(new CameraLiveControl { DataContext = camera, Width = 320, Height = 240, Margin = new Thickness(2) });
            FramesPanel.RenderTransform = zoom;
            FramesPanel.RenderTransformOrigin = new Point(0.5, 0.5);
            ShowCompetition();

            diskSpaceTimer.Interval = settings.CheckDiskspaceInterval.ToTimeSpan();
            diskSpaceTimer.Tick += (s, e) => CheckDiskSpace();
            diskSpaceTimer.Start();
            CheckDiskSpace();

            cameraManager.Start();
        }

        #region Competition and frames

        /// <summary>
        /// Binds the lists to the current competition and builds one frame view per camera slot.
        /// </summary>
        private void ShowCompetition()
        {
            var competition = cameraManager.Competition;
            if (competition == null || competition == shownCompetition)
                return;
            if (shownCompetition != null)
                shownCompetition.PropertyChanged -= Competition_PropertyChanged;
            shownCompetition = competition;
            competition.PropertyChanged += Competition_PropertyChanged;
            DataContext = competition;
            CompetitionTextBlock.Text = Path.GetFileNameWithoutExtension(competition.SettingsFilename);

            FramesPanel.Children.Clear();
            frameImages.Clear();
            frameTexts.Clear();
            int slots = Math.Max(cameraManager.Cameras.Count, competition.SelectedCameraFrameMarkers.Length);
            for (int i = 0; i < slots; i++)
            {
                var image = new Image { Stretch = Stretch.Uniform };
                var text = new TextBlock { Foreground = Brushes.Yellow, Background = Brushes.Black, VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Left };
                var cell = new Grid();
                cell.Children.Add(image);
                cell.Children.Add(text);
                FramesPanel.Children.Add(cell);
                frameImages.Add(image);
                frameTexts.Add(text);
            }
            ShowFrames();
        }

        private void Competition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedCameraFrameMarkers")
                Dispatcher.Invoke(ShowFrames);
        }

        /// <summary>
        /// Shows each camera's selected frame from disk with its time of day and the markers that
        /// match it.
        /// </summary>
        private void ShowFrames()
        {
            var markers = cameraManager.Competition.SelectedCameraFrameMarkers;
            for (int i = 0; i < frameImages.Count; i++)
            {
                var marker = i < markers.Length ? markers[i] : null;
                frameImages[i].Source = marker != null && File.Exists(marker.Filename) ? LoadImage(marker.Filename) : null;
                if (marker == null)
                {
                    frameTexts[i].Text = "";
                    continue;
                }
                var text = settings.ShowFrameTimeOfDay ? marker.TimestampString : "";
                foreach (var evaluationMarker in marker.MatchingEvaluationMarker ?? Enumerable.Empty<EvaluationMarker>())
                    text += "  " + evaluationMarker.InfoString;
                if (settings.ShowMatchingRecordMarker)
                    foreach (var recordMarker in marker.MatchingRecordMarker ?? Enumerable.Empty<RecordMarker>())
                        text += "  [" + recordMarker.Reason + "]";
                frameTexts[i].Text = text;
            }
        }

        private static BitmapImage LoadImage(string filename)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(filename);
            image.EndInit();
            return image;
        }

        #endregion

        #region Keyboard

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource is TextBox)
                return;
            var meaning = cameraManager.GetKeyboardMeaning(e);
            if (meaning == CameraManager.KeyboardMeanings.None)
                return;
            if (!cameraManager.ProcessKeyboard(meaning))
                HandleKeyboardMeaning(meaning);
            e.Handled = true;
        }

        /// <summary>
        /// The meanings the camera manager leaves to the window.
        /// </summary>
        private void HandleKeyboardMeaning(CameraManager.KeyboardMeanings meaning)
        {
            switch (meaning)
            {
                case CameraManager.KeyboardMeanings.Help: ShowHelp(); break;
                case CameraManager.KeyboardMeanings.StartRecord: cameraManager.StartRecord(RecordMarker.RecordReasons.Manual); break;
                case CameraManager.KeyboardMeanings.StopRecord: cameraManager.StopRecord(); break;
                case CameraManager.KeyboardMeanings.GainFocus: Activate(); Focus(); break;
                case CameraManager.KeyboardMeanings.ZoomIn: SetZoom(zoom.ScaleX * 1.25); break;
                case CameraManager.KeyboardMeanings.ZoomOut: SetZoom(Math.Max(1, zoom.ScaleX / 1.25)); break;
                case CameraManager.KeyboardMeanings.ResetZoom: SetZoom(1); break;
                case CameraManager.KeyboardMeanings.Zoom2: SetZoom(2); break;
                case CameraManager.KeyboardMeanings.Zoom3: SetZoom(3); break;
                case CameraManager.KeyboardMeanings.Zoom4: SetZoom(4); break;
                case CameraManager.KeyboardMeanings.Zoom5: SetZoom(5); break;
                case CameraManager.KeyboardMeanings.AddEvaluationMarker: AddEvaluationMarker(); break;
                case CameraManager.KeyboardMeanings.ToggleAllowRecording: SetAllowRecording(!cameraManager.AllowRecording); break;
                case CameraManager.KeyboardMeanings.PlayPause: PlayPause(); break;
            }
        }

        private void SetZoom(double factor)
        {
            zoom.ScaleX = zoom.ScaleY = factor;
        }

        private void SetAllowRecording(bool allow)
        {
            cameraManager.AllowRecording = allow;
            AllowRecordingMenuItem.IsChecked = allow;
        }

        private void PlayPause()
        {
            if (cameraManager.Player.PlayMode == Player.PlayModes.Playing)
                cameraManager.Player.Pause();
            else
                cameraManager.Player.Play();
        }

        /// <summary>
        /// Asks for a bib and marks the selected frame's time (or now) with it; the marker goes to
        /// the timing output port too when the settings say so.
        /// </summary>
        private void AddEvaluationMarker()
        {
            var bib = InputDialog.Ask(this, "Evaluation marker", "Bib", settings.AddEvaluationMakerWindow);
            if (bib == null)
                return;
            var frame = cameraManager.Competition.SelectedFrameMarker;
            var marker = new EvaluationMarker { Bib = bib, Source = EvaluationMarker.EvaluationSources.Manual, Timestamp = frame != null ? frame.Timestamp : Clock.CurrentTime };
            cameraManager.Competition.AddEvaluationMarker(marker);
            cameraManager.Competition.Save();
            cameraManager.UpdateCurrentFrame();
            if (settings.SendOutEvaluationToTimingOutputPort)
                cameraManager.AlgeOutputPort.SendEncapsulated("evaluationmarker|add|bib|" + bib + "|time|" + marker.Timestamp.ToString(Precision.Millisecond, true));
        }

        private void ShowHelp()
        {
            MessageBox.Show(this,
                "F8 / Divide / Space: record\nF11: start recording\nF12: stop recording\nLeft, Right: previous, next frame\nH: last frame\n" +
                "Page up, Page down: previous, next recording\nZ: last recording\nUp, Down: previous, next evaluation marker\nN: last evaluation marker\n" +
                "Plus: add evaluation marker\nCtrl+Plus, Ctrl+Minus, Ctrl+0..5: zoom\nDelete: fade out passings\nPause: allow recording on/off\nP: play / pause",
                "IDCam keys");
        }

        #endregion

        #region Menus

        private void NewCompetition_Click(object sender, RoutedEventArgs e)
        {
            var name = InputDialog.Ask(this, "New competition", "Name", null);
            if (!string.IsNullOrWhiteSpace(name))
                cameraManager.CreateNewCompetition(name.Trim());
        }

        private void OpenCompetitionMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            while (OpenCompetitionMenuItem.Items.Count > 1)
                OpenCompetitionMenuItem.Items.RemoveAt(1);
            if (!Directory.Exists(settings.CompetitionLocation))
                return;
            foreach (var directory in Competition.GetCompetitions(settings.CompetitionLocation))
            {
                var file = Directory.GetFiles(directory, "*.idCamCompetition").First();
                var item = new MenuItem { Header = Path.GetFileName(directory) };
                item.Click += (s, a) => cameraManager.LoadCompetition(file);
                OpenCompetitionMenuItem.Items.Add(item);
            }
        }

        private void OpenCompetition_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "IDCam competition|*.idCamCompetition", InitialDirectory = settings.CompetitionLocation };
            if (dialog.ShowDialog(this) == true)
                cameraManager.LoadCompetition(dialog.FileName);
        }

        private void ExportFrame_Click(object sender, RoutedEventArgs e)
        {
            var frame = cameraManager.Competition.SelectedFrameMarker;
            if (frame == null)
                return;
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "JPEG|*.jpg", FileName = Path.GetFileName(frame.Filename).Replace(";", "_") };
            if (dialog.ShowDialog(this) == true)
                FrameExport.Export(frame, settings, dialog.FileName);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Record_Click(object sender, RoutedEventArgs e)
        {
            cameraManager.ProcessKeyboard(CameraManager.KeyboardMeanings.Record);
        }

        private void StartRecord_Click(object sender, RoutedEventArgs e)
        {
            HandleKeyboardMeaning(CameraManager.KeyboardMeanings.StartRecord);
        }

        private void StopRecord_Click(object sender, RoutedEventArgs e)
        {
            HandleKeyboardMeaning(CameraManager.KeyboardMeanings.StopRecord);
        }

        private void AllowRecording_Click(object sender, RoutedEventArgs e)
        {
            SetAllowRecording(AllowRecordingMenuItem.IsChecked);
        }

        private void PlayPause_Click(object sender, RoutedEventArgs e)
        {
            PlayPause();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow(cameraManager) { Owner = this }.ShowDialog();
            settings.Save();
        }

        private void TimingSettings_Click(object sender, RoutedEventArgs e)
        {
            new TimingSettingsWindow(cameraManager) { Owner = this }.ShowDialog();
            settings.Save();
        }

        private void LicenceStatus_Click(object sender, RoutedEventArgs e)
        {
            var version = cameraManager.ApplicationVersion;
            MessageBox.Show(this, version.CurrentApplicationVersion + Environment.NewLine + version.Status + Environment.NewLine + version.GetSerialNumbersString(), "IDCam");
        }

        private void SearchAxisCameras_Click(object sender, RoutedEventArgs e)
        {
            cameraManager.ApplicationVersion.BeginSearchForAxisCameras();
        }

        private void DownloadSerialNumbers_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                cameraManager.ApplicationVersion.DownloadDaldemexSerialNumbersFromInternet();
                cameraManager.ApplicationVersion.DownloadEvdaroSerialNumbersFromInternet();
                MessageBox.Show(this, Library.Localization.Localization.GetText("RestartRequired"), "IDCam");
            }
            catch (Exception x)
            {
                MessageBox.Show(this, x.Message, "IDCam", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void Debug_Click(object sender, RoutedEventArgs e)
        {
            cameraManager.Debug();
        }

        #endregion

        /// <summary>
        /// Shows the free space of the competition drive and warns once when it falls below the
        /// setting.
        /// </summary>
        private void CheckDiskSpace()
        {
            try
            {
                long freeMegabytes = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(settings.CompetitionLocation))).AvailableFreeSpace / (1024 * 1024);
                DiskSpaceTextBlock.Text = freeMegabytes + " MB free";
                bool low = freeMegabytes < settings.CheckDiskspaceWarningBelowMegabytes;
                if (low && !diskSpaceWarned)
                    MessageBox.Show(this, "Only " + freeMegabytes + " MB free for the competitions.", Library.Localization.Localization.GetText("Attention"), MessageBoxButton.OK, MessageBoxImage.Warning);
                diskSpaceWarned = low;
            }
            catch (Exception x)
            {
                DiskSpaceTextBlock.Text = x.Message;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (settings.AskBeforeExit && !cameraManager.ApplicationVersion.ExpirationTimeout &&
                MessageBox.Show(this, "Exit IDCam?", "IDCam", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                e.Cancel = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            diskSpaceTimer.Stop();
            cameraManager.Player.Stop();
            cameraManager.Stop();
            cameraManager.Competition.Save();
            settings.Save();
        }
    }

    /// <summary>
    /// A one-line text question; null when cancelled.
    /// </summary>
    internal class InputDialog : Window
    {
        private readonly TextBox textBox = new TextBox { MinWidth = 200, Margin = new Thickness(0, 4, 0, 8) };

        private InputDialog(string title, string label)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 70 };
            ok.Click += (s, e) => DialogResult = true;
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = label });
            panel.Children.Add(textBox);
            panel.Children.Add(ok);
            Content = panel;
            Loaded += (s, e) => textBox.Focus();
        }

        public static string Ask(Window owner, string title, string label, WindowPositionSettings position)
        {
            var dialog = new InputDialog(title, label) { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            if (position != null && position.PositionPersistanceEnabled)
                new WindowPosition(position, dialog);
            return dialog.ShowDialog() == true ? dialog.textBox.Text : null;
        }
    }
}
