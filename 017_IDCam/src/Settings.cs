/*
 * Holds the application's configuration as one XML-serializable object: camera sources, recording
 * times around an impulse, communication ports, export, preview, timing and disk-check options.
 * The constructor assigns every default and records itself in the static LastSettings. Two
 * WPF-typed properties are stored as plain numbers and converted on each get and set. The settings
 * window edits an instance directly, replacing the Cameras array whenever a camera is added or
 * removed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Xml.Serialization;
using evdaro.CameraCapture;
using evdaro.Communication;
using evdaro.Competition;
using evdaro.Settings;
using evdaro.UserInterface;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Orientation = System.Windows.Controls.Orientation;

namespace IDCam
{
	[Serializable]
	public class Settings : XMLSettings
	{
		public enum ArrivalDirections
		{
			ArrivalFromLeft,
			ArrivalFromRight
		}

		/// <summary>
		/// Each attribute maps one concrete camera settings type to its own element, so the array
		/// can hold mixed camera kinds; XmlSerializer cannot write a subtype not listed here.
		/// </summary>
		[XmlElement(Type = typeof (DirectShowCameraCaptureSettings))]
		[XmlElement(Type = typeof (MjpegCameraCaptureSettings))]
		[XmlElement(Type = typeof (StaticJpegCameraCaptureSettings))]
		[XmlElement(Type = typeof (AxisH264CameraCaptureSettings))]
		[XmlElement(Type = typeof (AxisMjpegCameraCaptureSettings))]
		public CameraCaptureSettings[] Cameras { get; set; }

		public Time PreImpulseRecordTime { get; set; }
		public Time PostImpulseRecordTime { get; set; }
		public Time EvaluationMarkerToFrameMarkerMatchingInterval { get; set; }
		public string CompetitionLocation { get; set; }

		[Browsable(false)]
		public string LastLoadedCompetition { get; set; }

		[Editor(typeof (ImageFileNameEditor), typeof (System.Drawing.Design.UITypeEditor))]
		public string ExportLogoFilename { get; set; }

		public double ExportLogoHeight { get; set; }

		// The WPF values are held in plain fields, so the settings also load where WPF is missing
		// (Mono); black and vertical are the defaults.
		private uint exportLogoBackgroundBarColor = 0xFF000000;
		private int livePreviewOrientation = 1;

		public Color ExportLogoBackgroundBarColor
		{
			// Unpacks the stored ARGB word one byte per channel: the default 0xFF000000 gives A
			// 255, R 0, G 0, B 0, which is opaque black.
			get { var c = exportLogoBackgroundBarColor; return Color.FromArgb((byte)(c >> 24), (byte)(c >> 16), (byte)(c >> 8), (byte)c); }
			// Packs the channels as A<<24|R<<16|G<<8|B; with A 255 the int is negative, but the
			// uint cast keeps the same bits, so (255, 16, 32, 48) stores 0xFF102030.
			set { exportLogoBackgroundBarColor = (uint)(value.A << 24 | value.R << 16 | value.G << 8 | value.B); }
		}

		public bool AskBeforeExit { get; set; }

		public CommunicationSettings CommunicationPort { get; set; }
		public CommunicationSettings TimingOutputPort { get; set; }

		public IDCamTimingSettings Timing { get; set; }

		private bool showLastRecordingAutomatically;

		public bool ShowLastRecordingAutomatically
		{
			get { return showLastRecordingAutomatically; }
			// Unlike the auto-properties, this setter and the one below raise OnPropertyChanged on
			// every assignment, even when the value is unchanged.
			set
			{
				showLastRecordingAutomatically = value;
				OnPropertyChanged("ShowLastRecordingAutomatically");
			}
		}

		private bool showNextRecordingOnly;

		public bool ShowNextRecordingOnly
		{
			get { return showNextRecordingOnly; }
			set
			{
				showNextRecordingOnly = value;
				OnPropertyChanged("ShowNextRecordingOnly");
			}
		}

		public bool ShowLivePreviewDuringRecording { get; set; }

		public Orientation LivePreviewOrientation
		{
			// Casts the stored int; WPF defines Horizontal as 0 and Vertical as 1.
			get { return (Orientation)livePreviewOrientation; }
			set { livePreviewOrientation = (int)value; }
		}

		public ArrivalDirections ArrivalDirection { get; set; }

		/// <summary>
		/// Integer view of ArrivalDirection: 0 is ArrivalFromLeft and 1 is ArrivalFromRight,
		/// matching the order in which the settings window fills its arrival combo box; any other
		/// int is cast without a check.
		/// </summary>
		public int ArrivalDirectionIndex
		{
			get { return (int) ArrivalDirection; }
			set { ArrivalDirection = (ArrivalDirections) value; }
		}

		public Time FrameTimeOffset { get; set; }

		public DataTable TransponderMapping { get; set; }

		public bool ShowMatchingRecordMarker { get; set; }
		public bool SyncToNextImpulse { get; set; }

		public string Language { get; set; }

		public WindowPositionSettings AddEvaluationMakerWindow { get; set; }

		public bool SendOutEvaluationToTimingOutputPort { get; set; }

		public bool ForwardTimingLinesToTimingOutputPort { get; set; }

		public bool UseSpaceKeyForRecord { get; set; }

		public bool TakeMemoryFramesWhenManuallyRecording { get; set; }

		public bool ShowFrameTimeOfDay { get; set; }

		public Precision TimeOfDayPrecision { get; set; }

		/// <summary>
		/// Each constructor call overwrites this, so it refers to the most recently created
		/// instance.
		/// </summary>
		public static Settings LastSettings { get; set; }

		public Settings()
		{
			LastSettings = this;

			// An empty array rather than null, so Length and ToList in the settings window work
			// before any camera is added.
			Cameras = new CameraCaptureSettings[0];

			PreImpulseRecordTime = Time.FromTimeSpan(TimeSpan.FromSeconds(1));
			PostImpulseRecordTime = Time.FromTimeSpan(TimeSpan.FromSeconds(0.5));
			EvaluationMarkerToFrameMarkerMatchingInterval = Time.FromTimeSpan(TimeSpan.FromSeconds(1));

			Timing = new IDCamTimingSettings();
			CommunicationPort = CommunicationSettings.CreateTcpServer(8758, true);

			TimingOutputPort = CommunicationSettings.CreateTcpServer(4448, false);

			ShowLivePreviewDuringRecording = true;

			ArrivalDirection = ArrivalDirections.ArrivalFromLeft;

			ExportLogoFilename = "";
			ExportLogoHeight = 20;

			FrameTimeOffset = new Time(4000);

			AskBeforeExit = true;

			// DataTable XML serialization needs a table name; each row pairs a string Code with a
			// string Bib.
			TransponderMapping = new DataTable("TransponderMapping");
			TransponderMapping.Columns.Add("Code", typeof (string));
			TransponderMapping.Columns.Add("Bib", typeof (string));

			ShowMatchingRecordMarker = true;

			SyncToNextImpulse = true;

			Language = "";

			UseSpaceKeyForRecord = true;
			ForwardTimingLinesToTimingOutputPort = true;
			SendOutEvaluationToTimingOutputPort = true;

			AddEvaluationMakerWindow = new WindowPositionSettings();

			TakeMemoryFramesWhenManuallyRecording = false;

			ShowFrameTimeOfDay = true;
			TimeOfDayPrecision = Precision.Hundredths;

			// These two are declared after the constructor but defaulted here: a check every
			// minute, warning below 500 megabytes.
			CheckDiskspaceInterval = Time.FromTimeSpan(TimeSpan.FromMinutes(1));
			CheckDiskspaceWarningBelowMegabytes = 500;
		}

		public Time CheckDiskspaceInterval { get; set; }
		public int CheckDiskspaceWarningBelowMegabytes { get; set; }
	}
}
