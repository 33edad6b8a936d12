/*
 * Drives a multi-camera recording. It builds one capture object per configured camera and sends
 * each captured frame either to a rolling FrameBuffer or to FrameRecord, depending on the
 * recording window held in IsRecording, CurrentRecordingStartTime and CurrentRecordingEndTime.
 * Timing impulses, camera motion levels, Axis exchange text lines, packets on the communication
 * port, lines on the output port and keyboard meanings all end up in StartRecord and StopRecord.
 * Each new RecordMarker and each incoming evaluation marker is added to the loaded Competition,
 * which is then saved. After construction, Start subscribes to the cameras and connects the ports,
 * and Stop undoes both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.CameraCapture;
using System.Drawing;
using System.ComponentModel;
using evdaro.Settings;
using evdaro.Competition;
using System.IO;
using System.Windows.Threading;

using evdaro.Communication;
using System.Windows;
using System.Windows.Input;
using evdaro.Assorted;
using IDCam.Packets;
using System.Windows.Interop;
using IDCam.Library.Localization;
using evdaro.Logging;
using evdaro.Communication.Tcp;
using IDCam.Library;
using Localization = IDCam.Library.Localization.Localization;

namespace IDCam
{
    /// <summary>
    /// Owns the recording state shared by the capture, timing and communication handlers below.
    /// INotifyPropertyChanged is raised here only when a new Competition is loaded.
    /// </summary>
    public class CameraManager : INotifyPropertyChanged
    {
        public Settings Settings { get; set; }
        
        /// <summary>
        /// True from the first StartRecord until StopRecord; camera_FrameCaptured reads it to
        /// choose between FrameRecord and FrameBuffer.
        /// </summary>
        public Boolean IsRecording { get; set; }
        public RecordMarker CurrentRecordMarker { get; set; }
        /// <summary>
        /// Lower bound of the recording window. Null means no lower bound; it is set only when it
        /// is still null, and StopRecord clears it.
        /// </summary>
        public evdaro.Competition.Time CurrentRecordingStartTime { get; set; }
        /// <summary>
        /// Upper bound of the recording window. Null means the recording runs until StopRecord;
        /// otherwise the first frame stamped after it stops the recording.
        /// </summary>
        public evdaro.Competition.Time CurrentRecordingEndTime { get; set; }

        /// <summary>
        /// Filled in settings order by Initialize, so a camera's position here is the CameraIndex
        /// stored in its frames and passed to GetCameraFilename.
        /// </summary>
        public List<CameraCapture> Cameras { get; set; }
        
        public FrameBufferManager FrameBuffer { get; set; }
        public FrameRecordManager FrameRecord { get; set; }

        public Competition Competition { get; private set; }
        public Timing Timing { get; set; }
        
        public evdaro.Communication.Communication CommunicationPort { get; set; }
        public evdaro.Communication.Communication AlgeOutputPort { get; set; }

        public ApplicationVersionManager ApplicationVersion { get; set; }

        /// <summary>
        /// Checked only by StartRecord; StopRecord still works while this is false.
        /// </summary>
        public Boolean AllowRecording { get; set; }

        public AxisExchangeServer AxisExchangePort { get; set; }

        public Boolean SyncToNextImpulse { get; set; }

        public Logging Logging { get; set; }

        /// <summary>
        /// Passed on to every camera, Timing, both Communication ports and the Axis server.
        /// </summary>
        internal System.ComponentModel.ISynchronizeInvoke dispatcher;
        public Player Player { get; set; }
        /// <summary>
        /// Order matters. Initialize must create FrameBuffer before InitializeDefaultCompetition,
        /// because LoadCompetition calls FrameBuffer.DequeueAll.
        /// </summary>
        /// <remarks>
        /// The window's handle is passed only to DirectShow cameras; it is taken by the window, so
        /// the manager also loads where WPF is missing (Mono).
        /// </remarks>
        public CameraManager(System.ComponentModel.ISynchronizeInvoke dispatcher, Settings settings, IntPtr windowHandle, Logging logging)
        {
            this.dispatcher = dispatcher;
            this.Settings = settings;
            this.Logging = logging;
            // Player is given this manager.
            this.Player = new Player(this);

            SyncToNextImpulse = true;

            AllowRecording = true;

            // Builds the cameras and both frame managers; Initialize throws
            // NotImplementedException for a camera settings type it does not handle.
            Initialize(dispatcher, settings, windowHandle);

            InitializeDefaultCompetition();

            // Timing is still null at this point, so InitializeTiming creates it and subscribes
            // its two impulse events.
            InitializeTiming();

            // Both ports are only created here; they are connected in Start.
            InitializeCommunicationPort();

            InitializeAlgeOutputPort();

            ApplicationVersion = new ApplicationVersionManager(this);

            // Axis exchange port initialisieren
            this.AxisExchangePort = new AxisExchangeServer(dispatcher, AxisExchangeServer.DefaultSettings);
            // Every motion event from the Axis server starts a MotionDetected recording, which
            // adds a new marker each time.
            this.AxisExchangePort.MotionDetected += new EventHandler<EventArgs>(AxisMotionDetection_MotionDetected);
            this.AxisExchangePort.LineReceived += AxisExchangePort_LineReceived;
        }

        /// <summary>
        /// Maps each camera settings subtype to its matching capture class; only DirectShow
        /// captures get the window handle.
        /// </summary>
        private void Initialize(System.ComponentModel.ISynchronizeInvoke dispatcher, Settings settings, IntPtr windowHandle)
        {
            Cameras = new List<CameraCapture>();
            foreach (CameraCaptureSettings cameraSettings in settings.Cameras)
            {
                if (cameraSettings is DirectShowCameraCaptureSettings)
                {
                    Cameras.Add(new DirectShowCameraCapture(dispatcher, (DirectShowCameraCaptureSettings)cameraSettings, windowHandle));
                }
                else if (cameraSettings is MjpegCameraCaptureSettings)
                {
                    Cameras.Add(new MjpegCameraCapture(dispatcher, (MjpegCameraCaptureSettings)cameraSettings));
                }
                else if (cameraSettings is StaticJpegCameraCaptureSettings)
                {
                    Cameras.Add(new StaticJpegCameraCapture(dispatcher, (StaticJpegCameraCaptureSettings)cameraSettings));
                }
                else if (cameraSettings is AxisH264CameraCaptureSettings)
                {
                    Cameras.Add(new AxisH264CameraCapture(dispatcher, (AxisH264CameraCaptureSettings)cameraSettings));
                }
                else if (cameraSettings is AxisMjpegCameraCaptureSettings)
                {
                    Cameras.Add(new AxisMjpegCameraCapture(dispatcher, (AxisMjpegCameraCaptureSettings)cameraSettings));
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            // Both managers are given this instance and are built after the camera list exists.
            FrameBuffer = new FrameBufferManager(this);
            FrameRecord = new FrameRecordManager(this);
        }

        /// <summary>
        /// The prefix test ignores case ("Record|start" matches), but the handlers compare the
        /// fields after the prefix as written. Lines with any other prefix are dropped.
        /// </summary>
        void AxisExchangePort_LineReceived(object sender, LineReceivedEventArgs e)
        {
            string line = e.Line;
            if (line.ToLower().StartsWith("evaluationmarker"))
            {
                OnEvaluationMarkerRequestReceived(line);
            }
            else if (line.ToLower().StartsWith("record"))
            {
                OnRecordRequestReceived(line);
            }
            else if (line.ToLower().StartsWith("sync"))
            {
                OnSyncRequestReceived(line);
            }
        }

        private void OnRecordRequestReceived(string line)
        {
            // Splits on "|" and keeps empty fields, so "record||start" gives an empty mode and
            // nothing happens.
            var splitted = line.Split(new string[] { "|" }, StringSplitOptions.None);
            
            // Modes are matched case-sensitively. "once" starts an impulse recording that ends
            // after the post-impulse time. "start" starts an open-ended manual recording. "stop"
            // ends the recording at once.
            if (splitted.Length >= 2)
            {
                String mode = splitted[1];
                switch (mode)
                {
                    case "once":
                        StartRecord(RecordMarker.RecordReasons.Impulse, null, false);
                        break;
                    
                    case "start":
                        StartRecord(RecordMarker.RecordReasons.Manual, null, false);
                        break;
                    
                    case "stop":
                        StopRecord();
                        break;
                }
            }
        }


        /// <summary>
        /// Expects "sync|&lt;time&gt;". The time text is parsed by evdaro Time with its second
        /// argument true, then Sync sets the clock and raises Synchronized.
        /// </summary>
        private void OnSyncRequestReceived(string line)
        {
            var splitted = line.Split(new string[] { "|" }, StringSplitOptions.None);
            if (splitted.Length >= 2)
            {
                string time = splitted[1];

                evdaro.Competition.Time synctime = new evdaro.Competition.Time(time,true);
                Sync(synctime);
                Logging.Log(LogTypes.Info, "Synced to " + synctime.ToString());
            }
        }

        /// <summary>
        /// Sends a fixed sample line through the same parser, so the marker it builds is added to
        /// the competition and saved like a real one.
        /// </summary>
        public void Debug()
        {
            OnEvaluationMarkerRequestReceived("evaluationmarker|add|event|1|heat|2|lane|3|touch|4|time|12:34.56.789");
        }

        /// <summary>
        /// Reads "evaluationmarker|add|key|value|..." pairs into a new EvaluationMarker. Only the
        /// mode is lowercased, so keys must be lowercase.
        /// </summary>
        private void OnEvaluationMarkerRequestReceived(string line)
        {
            var splitted = line.Split(new string[] { "|" }, StringSplitOptions.None);

            if (splitted.Length >= 2)
            {
                String mode = splitted[1].ToLower();
                if (mode == "add")
                {
                    EvaluationMarker evaluationMarker = new EvaluationMarker();

                    // Pairs start at index 2. For the Debug line this gives Competition "1", Heat
                    // "2", Lane "3", Touch "4" and a Timestamp parsed from "12:34.56.789". Unknown
                    // keys are skipped, and a trailing key without a value gets null.
                    for (int i = 2; i < splitted.Length; i += 2)
                    {
                        string parameter = splitted[i];
                        string value = (i + 1 < splitted.Length ? splitted[i + 1] : null);

                        switch(parameter)
                        { 
                            case "event":
                                evaluationMarker.Competition = value;
                                break;
                            case "heat":
                                evaluationMarker.Heat = value;
                                break;
                            case "lane":
                                evaluationMarker.Lane = value;
                                break;
                            case "touch":
                                evaluationMarker.Touch = value;
                                break;
                            case "bib":
                                evaluationMarker.Bib = value;
                                break;
                            case "time":
                                evaluationMarker.Timestamp = new evdaro.Competition.Time(value, true);
                                break;
                        }
                    }
                    // The marker is added even when no known key was present.
                    AddEvaluationMarkerWithSafeAndUpdate(evaluationMarker);
                }
            }
        }

        void AxisMotionDetection_MotionDetected(object sender, EventArgs e)
        {
            StartRecord(RecordMarker.RecordReasons.MotionDetected);
        }

        /// <summary>
        /// Can run again later. Only the first call creates Timing and subscribes the handlers;
        /// later calls reinitialize the existing instance, so the handlers are not subscribed
        /// twice.
        /// </summary>
        internal void InitializeTiming()
        {
            if (Timing == null)
            {
                Timing = new Timing(dispatcher, Settings.Timing, this);
                Timing.RecordImpulseReceived += Timing_RecordImpulsReceived;
                Timing.EvaluationMarkerImpulseReceived += Timing_EvaluationMarkerImpulseReceived;
            }
            else
            {
                Timing.Initialize();
            }
        }

        void Timing_EvaluationMarkerImpulseReceived(object sender, EvaluationMarkerEventArgs e)
        {
            AddEvaluationMarkerWithSafeAndUpdate(e.EvaluationMarker);
        }

        /// <summary>
        /// Without UseTimyFlanke, every impulse starts an Impulse recording. With it, the impulse's
        /// Flanke value decides: false starts an open-ended Manual recording, and true stops the
        /// recording.
        /// </summary>
        private void Timing_RecordImpulsReceived(object sender, evdaro.Communication.Timing.ChannelEventArgs e)
        {
            if(!Settings.Timing.UseTimyFlanke)
            { 
                StartRecord(RecordMarker.RecordReasons.Impulse, e);
            }
            else
            {
                if(!e.Flanke)
                    StartRecord(RecordMarker.RecordReasons.Manual, e);
                else
                    StopRecord();
            }
        }
        
        /// <summary>
        /// The frame managers are started before cameras subscribe and start, so the first frames
        /// already have somewhere to go. The ports connect last.
        /// </summary>
        public void Start()
        {
            FrameBuffer.Start();
            FrameRecord.Start();

            foreach (CameraCapture camera in Cameras)
            {
                camera.FrameCaptured += camera_FrameCaptured;
                camera.Start();
            }
            Timing.Connect();
            CommunicationPort.Connect();
            AxisExchangePort.Connect();
            AlgeOutputPort.Connect();
        }

        /// <summary>
        /// Reverses Start: cameras stop and unsubscribe before the frame managers stop, then all
        /// four ports disconnect.
        /// </summary>
        public void Stop()
        {
            foreach (CameraCapture camera in Cameras)
            {
                camera.Stop();
                camera.FrameCaptured -= camera_FrameCaptured;
            }

            FrameRecord.Stop();
            FrameBuffer.Stop();

            Timing.Disconnect();
            CommunicationPort.Disconnect();
            AlgeOutputPort.Disconnect();
            AxisExchangePort.Disconnect();
        }

        /// <summary>
        /// Single entry point for every recording start. An optional channel event supplies the
        /// impulse time and channel, and takeMemoryFrames lets a manual start pull buffered frames
        /// as well.
        /// </summary>
        public void StartRecord(RecordMarker.RecordReasons reason, evdaro.Communication.Timing.ChannelEventArgs e = null, bool takeMemoryFrames = false)
        {
            if (!AllowRecording)
                return;

            // Read once, so Begin, the start time and the end time all come from the same instant.
            evdaro.Competition.Time currentTime = evdaro.Competition.Clock.CurrentTime;

            RecordMarker recordMarker = null;

            // When live preview is off during recording, bitmap generation is switched off for
            // every camera; StopRecord switches it back on.
            if (!Settings.ShowLivePreviewDuringRecording)
            {
                foreach(CameraCaptureSettings cameraSetting in Settings.Cameras)
                {
                    cameraSetting.GenerateBitmapSource = false;
                }
            }
           
            // OptiManual, OptiImpulse, MotionDetected and Impulse always create a new marker, even
            // during a running recording. Any other reason creates one only when nothing is
            // recording, so a second Manual start adds no marker.
            if (reason == RecordMarker.RecordReasons.OptiManual || reason == RecordMarker.RecordReasons.OptiImpulse || reason == RecordMarker.RecordReasons.MotionDetected || reason == RecordMarker.RecordReasons.Impulse || !IsRecording)
            {
                // Timestamp is the impulse's own time when an event is given, otherwise the
                // current time. Channel falls back to an empty string.
                recordMarker = new RecordMarker() { Timestamp = e == null ? currentTime : e.Time, Reason = reason, Channel = e == null ? "" : e.Channel };
                
                // Example: current time 12:00:10 with a pre-impulse time of two seconds gives
                // Begin 12:00:08.
                recordMarker.Begin = currentTime - Settings.PreImpulseRecordTime;

                // Only the first start of a recording sets the window start. Manual and
                // TimyChannelState start at the current time without pre-impulse frames; the other
                // reasons start at Begin. Later starts keep the window open from that first start.
                if (CurrentRecordingStartTime == null)
                {
                    if(reason == RecordMarker.RecordReasons.Manual || reason == RecordMarker.RecordReasons.TimyChannelState)
                        CurrentRecordingStartTime = currentTime;
                    else
                        CurrentRecordingStartTime = recordMarker.Begin;
                }   
            }


            // OptiImpulse, MotionDetected and Impulse set the end to now plus
            // PostImpulseRecordTime, so each further impulse pushes the end later. Any other
            // reason, OptiManual included, clears the end and leaves the recording open until
            // StopRecord.
            if ((reason == RecordMarker.RecordReasons.OptiManual || reason == RecordMarker.RecordReasons.OptiImpulse || reason == RecordMarker.RecordReasons.MotionDetected || reason == RecordMarker.RecordReasons.Impulse) && reason != RecordMarker.RecordReasons.OptiManual)
                CurrentRecordingEndTime = currentTime.Add(Settings.PostImpulseRecordTime);
            else
                CurrentRecordingEndTime = null;


            // For the four impulse-like reasons, or when takeMemoryFrames is set, the frames
            // FrameBuffer.Dequeue(null, null) returns go to FrameRecord. This happens only if a
            // marker was created above.
            if (reason == RecordMarker.RecordReasons.OptiManual || reason == RecordMarker.RecordReasons.OptiImpulse || reason == RecordMarker.RecordReasons.MotionDetected || reason == RecordMarker.RecordReasons.Impulse || takeMemoryFrames)
            {
                if (recordMarker != null)
                {
                    var preImpulseFrames = FrameBuffer.Dequeue(null, null);
                    if (preImpulseFrames.Count > 0)
                    {
                        // Begin moves to the oldest buffered frame's timestamp;
                        // CurrentRecordingStartTime keeps the value computed above.
                        recordMarker.Begin = preImpulseFrames.First().Timestamp;
                    }
                    FrameRecord.Enqueue(preImpulseFrames);
                }
            }
            
            if (recordMarker != null)
            {
                // Each new marker is saved to the competition file right away. Either display
                // setting makes it the selected marker.
                Competition.AddRecordMarker(recordMarker);
                Competition.Save();

                if (Settings.ShowLastRecordingAutomatically || Settings.ShowNextRecordingOnly)
                    Competition.SelectedRecordMarker = recordMarker;
            }

            // Set even when no marker was created. CurrentRecordMarker then becomes null, and
            // RecordStateChanged fires in both cases.
            IsRecording = true;
            CurrentRecordMarker = recordMarker;
            OnRecordStateChanged();
        }

        /// <summary>
        /// Does not stop anything by itself: it sets the end to now plus PostImpulseRecordTime, and
        /// camera_FrameCaptured calls StopRecord once a frame is stamped after that end.
        /// </summary>
        public void StopRecordAfterPostImpulseTimeout()
        {
            CurrentRecordingEndTime = evdaro.Competition.Clock.CurrentTime.Add(Settings.PostImpulseRecordTime);
        }

        /// <summary>
        /// Clears the whole recording window, writes the current time as End of the competition's
        /// last record marker, then saves.
        /// </summary>
        public void StopRecord()
        {
            if (!Settings.ShowLivePreviewDuringRecording)
            {
                foreach (CameraCaptureSettings cameraSetting in Settings.Cameras)
                {
                    cameraSetting.GenerateBitmapSource = true;
                }
            }
            IsRecording = false;

            CurrentRecordingStartTime = null;
            CurrentRecordingEndTime = null;
            CurrentRecordMarker = null;

            // Takes the last marker in the competition's list, which can differ from
            // CurrentRecordMarker; when the list is empty no End is written.
            var currentRecordMarker = Competition.RecordMarker.LastOrDefault();

            if (currentRecordMarker != null)
            {
                currentRecordMarker.End = evdaro.Competition.Clock.CurrentTime;
            }

            Competition.Save();

            OnRecordStateChanged();
        }

        /// <summary>
        /// Runs for every frame of every subscribed camera. Motion is checked first, so a frame
        /// that triggers recording is routed with the new window already in place.
        /// </summary>
        void camera_FrameCaptured(object sender, FrameCapturedEventArgs e)
        {
            CameraCapture camera = sender as CameraCapture;
            int cameraIndex = this.Cameras.IndexOf(camera);

            //Bewegungserkennung
            EvaluateDetectedMotion(camera, e);

            RecordableFrame recordableFrame = new RecordableFrame();
            recordableFrame.SequenceNr = e.SequenceNr;
            recordableFrame.CameraIndex = cameraIndex;
            recordableFrame.Bytes = e.Bytes;
            recordableFrame.Bitmap = e.Bitmap;
            // OriginalTimestamp keeps the clock reading; Timestamp adds FrameTimeOffset. With an
            // offset of 0.2 s, a frame read at 12:00:10.0 is stamped 12:00:10.2, and that value is
            // tested against the window.
            recordableFrame.OriginalTimestamp = evdaro.Competition.Clock.CurrentTime;
            recordableFrame.Timestamp = recordableFrame.OriginalTimestamp + Settings.FrameTimeOffset;
            // The target filename is taken from the competition for this camera index before the
            // frame is routed.
            recordableFrame.DestinationFilename = Competition.GetCameraFilename(cameraIndex, recordableFrame);
            
            // The flag is read once, so both branches below see the same value.
            bool isDuringRecording = IsRecording;

            if (isDuringRecording)
            {
                // While recording, only frames inside the window go to FrameRecord. With start
                // 12:00:08 and end 12:00:13, a frame at 12:00:13.1 is past the end and goes back
                // to FrameBuffer.
                if ((CurrentRecordingStartTime == null || recordableFrame.Timestamp >= CurrentRecordingStartTime) && (CurrentRecordingEndTime == null || recordableFrame.Timestamp <= CurrentRecordingEndTime))
                {
                    FrameRecord.Enqueue(recordableFrame);
                }
                else
                {
                    FrameBuffer.Enqueue(recordableFrame);
                }
            }
            else
            {
                FrameBuffer.Enqueue(recordableFrame);
            }

            // Bei Sekundengenauen Zeiten tritt alles gleichzeitig ein.
            if (CurrentRecordingEndTime != null && recordableFrame.Timestamp > CurrentRecordingEndTime)
            {
                // The frame that crossed the end has already gone to FrameBuffer above. StopRecord
                // then clears the end, so this runs once per recording.
                StopRecord();
            }
        }

        /// <summary>
        /// The level must be strictly above the camera's trigger level: with trigger 50, a level of
        /// 51 records and 50 does not. Every frame above it calls StartRecord again.
        /// </summary>
        private void EvaluateDetectedMotion(CameraCapture camera, FrameCapturedEventArgs e)
        {
            if (e.MotionLevel > (camera.BaseSettings).MotionDetectionTriggerLevel)
            {
                StartRecord(RecordMarker.RecordReasons.MotionDetected);
            }
        }

        public event EventHandler<RecordStateChangedEventArgs> RecordStateChanged;
        /// <summary>
        /// Sends the current IsRecording value after every StartRecord and StopRecord.
        /// </summary>
        void OnRecordStateChanged()
        {
            if (RecordStateChanged != null)
            {
                RecordStateChanged(this, new RecordStateChangedEventArgs(IsRecording));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Reopens the competition file named in the settings if it still exists. Otherwise it
        /// creates one whose name comes from the localized "AutomaticCompetitionDefaultName" text,
        /// formatted with today's date as yyyy-MM-dd.
        /// </summary>
        private void InitializeDefaultCompetition()
        {
            if (!string.IsNullOrEmpty(Settings.LastLoadedCompetition) && File.Exists(Settings.LastLoadedCompetition))
            {
               LoadCompetition(Settings.LastLoadedCompetition);
            }
            else
            {
                CreateNewCompetition(Localization.GetText("AutomaticCompetitionDefaultName", DateTime.Now.ToString("yyyy-MM-dd")));
            }
        }

        /// <summary>
        /// With CompetitionLocation "Comps" and name "Race", the directory is "Comps\Race" and the
        /// file "Comps\Race\Race.idCamCompetition". The file is then loaded and saved at once.
        /// </summary>
        public void CreateNewCompetition(String competitionName)
        {
            String competitionDirectory = Path.Combine(Settings.CompetitionLocation, competitionName);

            if (!Directory.Exists(competitionDirectory))
            {
                Directory.CreateDirectory(competitionDirectory);
            }
            string filename = Path.Combine(competitionDirectory, competitionName + ".idCamCompetition");
            LoadCompetition(filename);
            Competition.Save();
        }

        /// <summary>
        /// Saves and closes the open competition before loading the next one.
        /// </summary>
        public void LoadCompetition(string filename)
        {
            if (Competition != null)
            {
                Competition.Save();
                Competition.Close();
            }

            Competition competition = XMLSettings.LoadFromFile<Competition>(filename);
            // OpenOrCreate is given this manager before the new competition becomes the current
            // one.
            competition.OpenOrCreate(this);

            // Remembered so that InitializeDefaultCompetition reopens this file on the next start.
            Settings.LastLoadedCompetition = filename;

            // Runs before Competition is replaced; its result is not used here.
            FrameBuffer.DequeueAll();

            Competition = competition;

            OnPropertyChanged("Competition");
        }

        private void InitializeCommunicationPort()
        {
            CommunicationPort = new evdaro.Communication.Communication(dispatcher, Settings.CommunicationPort);
            CommunicationPort.ObjectReceived += CommunicationPort_ClientObjectReceived;
        }

        /// <summary>
        /// Dispatches on the packet's runtime type; objects of any other type are ignored.
        /// </summary>
        void CommunicationPort_ClientObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            object obj = e.Object;
            if (obj is Sync)
            {
                OnSyncReceived(obj as Sync);
            }
            else if (obj is RequestFrame)
            {
                OnRequestFrameReceived(obj as RequestFrame);
            }
            else if (obj is SeekTimestamp)
            {
                OnSeekTimestampReceived(obj as SeekTimestamp);
            }
            else if (obj is SeekBib)
            {
                OnSeekBibReceived(obj as SeekBib);
            }
            else if (obj is SetMarker)
            {
                OnSetMarkerReceived(obj as SetMarker);
            }
            else if (obj is StartRecording)
            {
                OnStartRecordingReceived(obj as StartRecording);
            }
            else if (obj is StopRecording)
            {
                OnStopRecordingReceived(obj as StopRecording);
            }
            else if(obj is StartAutomaticRecording)
            {
                OnStartAutomaticRecording(obj as StartAutomaticRecording);
            }
        }

        /// <summary>
        /// A TcpClient on remote port 1111 or a TcpServer on local port 4445 is rewritten in the
        /// shared settings to a TcpServer on local port 4448, with line forwarding and evaluation
        /// output switched on. Any other configuration is used as it is.
        /// </summary>
        private void InitializeAlgeOutputPort()
        {
            if ((Settings.TimingOutputPort.Layer == CommunicationSettings.enumLayer.TcpClient && Settings.TimingOutputPort.TcpClientSettings.RemotePort == 1111)||
                (Settings.TimingOutputPort.Layer == CommunicationSettings.enumLayer.TcpServer && Settings.TimingOutputPort.TcpServerSettings.LocalPort == 4445))
            {
                Settings.TimingOutputPort.TcpServerSettings.LocalPort = 4448;
                Settings.TimingOutputPort.Layer = CommunicationSettings.enumLayer.TcpServer;
                Settings.ForwardTimingLinesToTimingOutputPort = true;
                Settings.SendOutEvaluationToTimingOutputPort = true;
            }

            AlgeOutputPort = new evdaro.Communication.Communication(dispatcher, Settings.TimingOutputPort);
            AlgeOutputPort.LineReceived += AlgeOutputPort_LineReceived;
        }

        void AlgeOutputPort_LineReceived(object sender, LineReceivedEventArgs e)
        {
            ParseCommandsFromLineReceived(e.Line);
        }

        /// <summary>
        /// Command names are matched case-sensitively. "SEEKBIB|123|C1" seeks bib "123" on channel
        /// "C1"; "SEEKTIME|&lt;time&gt;" seeks a parsed time. A missing third field gives an empty
        /// channel, and other commands are ignored.
        /// </summary>
        internal void ParseCommandsFromLineReceived(string line)
        {
            var splitted = line.Split(new string[] { "|" }, StringSplitOptions.None);
            switch(splitted[0])
            {
                case "SEEKBIB":
                    if (splitted.Length >= 2)
                    {
                        OnSeekBibReceived(new SeekBib() { Bib = splitted[1], Channel = splitted.Length >= 3 ? splitted[2] : ""});
                    }
                    break;
                case "SEEKTIME":
                    if (splitted.Length >= 2)
                    {
                        OnSeekTimestampReceived(new SeekTimestamp() { Timestamp = new evdaro.Competition.Time(splitted[1], true), Channel = splitted.Length >= 3 ? splitted[2] : ""});
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the three recording packets. StartAutomaticRecording maps to OptiImpulse, which
        /// ends after the post-impulse time, and StartRecording maps to OptiManual, which stays
        /// open.
        /// </summary>
        private void OnStartAutomaticRecording(StartAutomaticRecording startAutomaticRecording)
        {
            StartRecord(RecordMarker.RecordReasons.OptiImpulse);
        }

        /// <summary>
        /// A stop packet lets the post-impulse time run before the recording ends.
        /// </summary>
        private void OnStopRecordingReceived(StopRecording stopRecording)
        {
            StopRecordAfterPostImpulseTimeout();
        }

        private void OnStartRecordingReceived(StartRecording startRecording)
        {
            StartRecord(RecordMarker.RecordReasons.OptiManual);
        }

        /// <summary>
        /// Adds the marker only: unlike AddEvaluationMarkerWithSafeAndUpdate, it neither saves nor
        /// refreshes the selected frames.
        /// </summary>
        private void OnSetMarkerReceived(SetMarker setMarker)
        {
            Competition.AddEvaluationMarker(setMarker.Marker);
        }

        /// <summary>
        /// A seek with an empty channel always runs; otherwise RecordChannel must contain the
        /// channel.
        /// </summary>
        private void OnSeekTimestampReceived(IDCam.Packets.SeekTimestamp seekTimestamp)
        {
            if (String.IsNullOrEmpty(seekTimestamp.Channel) || 
                Settings.Timing.RecordChannel.Contains(seekTimestamp.Channel))
                Competition.GoToNextFrame(seekTimestamp.Timestamp);
        }

        /// <summary>
        /// Same channel rule as the time seek, but the channel is checked against
        /// EvaluationMarkerChannel.
        /// </summary>
        private void OnSeekBibReceived(SeekBib seekBib)
        {
            if (String.IsNullOrEmpty(seekBib.Channel) || 
                Settings.Timing.EvaluationMarkerChannel.Contains(seekBib.Channel))
                 Competition.GoToNextEvaluationMarker(seekBib.Bib);
        }

        /// <summary>
        /// A Frame is always sent back. Without a selected frame marker it carries default values,
        /// and otherwise its image is read from the marker's file.
        /// </summary>
        private void OnRequestFrameReceived(RequestFrame requestFrame)
        {
            Frame frame = new Frame();

            if (Competition.SelectedFrameMarker != null)
            {
                frame.Timestamp = Competition.SelectedFrameMarker.Timestamp;
                frame.Bitmap = new Bitmap(Competition.SelectedFrameMarker.Filename);
            }

            CommunicationPort.Send(frame);
        }

        private void OnSyncReceived(Sync sync)
        {
           Sync(sync.CurrentTime);
        }

        /// <summary>
        /// The first matching rule wins, so the order of the tests matters. Only LeftCtrl is read,
        /// from the live keyboard state. Ctrl+NumPad4 gives Zoom4, while NumPad4 alone gives
        /// PreviousFrame when arriving from the left and NextFrame when arriving from the right.
        /// </summary>
        public KeyboardMeanings GetKeyboardMeaning(KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                return KeyboardMeanings.Help;
            }
            else if (e.Key == Key.F8 || e.Key == Key.Divide ||
                     (Settings.UseSpaceKeyForRecord && e.Key == Key.Space))
            {
                return KeyboardMeanings.Record;
            }
            else if (e.Key == Key.F11)
            {
                return KeyboardMeanings.StartRecord;
            }
            else if (e.Key == Key.F12)
            {
                return KeyboardMeanings.StopRecord;
            }
            else if (e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    return KeyboardMeanings.ZoomIn;
                }
            }
            if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    return KeyboardMeanings.ZoomOut;
                }
            }
            // Ctrl with 0 or 1 resets the zoom. NumPad0 without Ctrl toggles showing the last
            // recording, and NumPad1 without Ctrl picks an evaluation marker by arrival direction.
            if ((e.Key == Key.D0 || e.Key == Key.NumPad0 || e.Key == Key.D1 || e.Key == Key.NumPad1))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    return KeyboardMeanings.ResetZoom;
                }
            }
            if ((e.Key == Key.D2 || e.Key == Key.NumPad2))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    return KeyboardMeanings.Zoom2;
                }
            }
            if ((e.Key == Key.D3 || e.Key == Key.NumPad3))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    return KeyboardMeanings.Zoom3;
                }
            }
            if ((e.Key == Key.D4 || e.Key == Key.NumPad4))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    return KeyboardMeanings.Zoom4;
                }
            }
            if ((e.Key == Key.D5 || e.Key == Key.NumPad5))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    return KeyboardMeanings.Zoom5;
                }
            }
            if ((!Settings.UseSpaceKeyForRecord && e.Key == Key.Space) || e.Key == Key.NumPad0)
            {
                return KeyboardMeanings.ToggleAutomaticShowLastRecording;
            }
            else if (e.Key == Key.Decimal)
            {
                return KeyboardMeanings.ToggleJumpToNextRecordingOnly;
            }
            else if (e.Key == Key.F12 || e.Key == Key.Multiply || e.Key == Key.Oem2)
            {
                return KeyboardMeanings.GainFocus;
            }
            else if (( e.Key == Key.Left || e.Key == Key.G || e.Key == Key.NumPad4 ) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromLeft || 
                     ( e.Key == Key.Right || e.Key == Key.J || e.Key == Key.NumPad6) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromRight)
            {
                return KeyboardMeanings.PreviousFrame;
            }
            else if ((e.Key == Key.Left || e.Key == Key.G || e.Key == Key.NumPad4) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromRight ||
                    (e.Key == Key.Right || e.Key == Key.J || e.Key == Key.NumPad6) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromLeft)
            {
                return KeyboardMeanings.NextFrame;
            }
            else if (e.Key == Key.H || e.Key == Key.NumPad5)
            {
                return KeyboardMeanings.LastFrame;
            }
            else if (e.Key == Key.Prior || ((e.Key == Key.T || e.Key == Key.NumPad7) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromLeft) || (e.Key == Key.U || e.Key == Key.NumPad9) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromRight)
            {
                return KeyboardMeanings.PreviousRecordMarker;
            }
            else if (e.Key == Key.Next || ((e.Key == Key.T || e.Key == Key.NumPad7) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromRight) || (e.Key == Key.U || e.Key == Key.NumPad9) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromLeft)
            {
                return KeyboardMeanings.NextRecordMarker;
            }
            else if (e.Key == Key.Z || e.Key == Key.NumPad8)
            {
                return KeyboardMeanings.LastRecordMarker;
            }
            else if (e.Key == Key.Up || ((e.Key == Key.B || e.Key == Key.NumPad1) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromLeft) || (e.Key == Key.M || e.Key == Key.NumPad3) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromRight)
            {
                return KeyboardMeanings.PreviousEvaluationMarker;
            }
            else if (e.Key == Key.Down || ((e.Key == Key.B || e.Key == Key.NumPad1) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromRight) || (e.Key == Key.M || e.Key == Key.NumPad3) && Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromLeft)
            {
                return KeyboardMeanings.NextEvaluationMarker;
            }
            else if (e.Key == Key.N || e.Key == Key.NumPad2)
            {
                return KeyboardMeanings.LastEvaluationMarker;
            }
            else if (e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                return KeyboardMeanings.AddEvaluationMarker;
            }
            else if (e.Key == Key.Delete)
            {
                return KeyboardMeanings.FadeOutPassings;
            }
            else if (e.Key == Key.Pause)
            {
                return KeyboardMeanings.ToggleAllowRecording;
            }
            else if (e.Key == Key.P)
            {
                return KeyboardMeanings.PlayPause;
            }
            else
            {
                return KeyboardMeanings.None;
            }
        }
        
        /// <summary>
        /// Values returned by GetKeyboardMeaning and passed to ProcessKeyboard.
        /// </summary>
        public enum KeyboardMeanings
        {
            None,
            Help,
            FirstFrame,
            PreviousFrame,
            NextFrame,
            LastFrame,
            FirstRecordMarker,
            PreviousRecordMarker,
            NextRecordMarker,
            LastRecordMarker,
            FirstEvaluationMarker,
            PreviousEvaluationMarker,
            NextEvaluationMarker,
            LastEvaluationMarker,
            ToggleAutomaticShowLastRecording,
            ToggleJumpToNextRecordingOnly,
            Record,
            StartRecord,
            StopRecord,
            GainFocus,
            ZoomIn,
            ZoomOut,
            ResetZoom,
            Zoom2,
            Zoom3,
            Zoom4,
            Zoom5,
            AddEvaluationMarker,
            FadeOutPassings,
            ToggleAllowRecording,
            PlayPause,
        }

        /// <summary>
        /// Returns true only for the frame, record-marker and evaluation-marker navigation
        /// meanings, the two display toggles, Record and FadeOutPassings. Every other meaning
        /// returns false without doing anything.
        /// </summary>
        public bool ProcessKeyboard(KeyboardMeanings keyboardMeaning)
        {
            switch (keyboardMeaning)
            {
                case KeyboardMeanings.FirstFrame:
                    Competition.GoToFirstFrame(); 
                    break;
                case KeyboardMeanings.PreviousFrame:
                    Competition.GoToPreviousFrame();
                    break;
                case KeyboardMeanings.NextFrame:
                    Competition.GoToNextFrame();
                    break;
                case KeyboardMeanings.LastFrame:
                    Competition.GoToLastFrame();
                    break;
                case KeyboardMeanings.FirstRecordMarker:
                    Competition.GoToFirstRecordMarker();
                    break;
                case KeyboardMeanings.PreviousRecordMarker:
                    Competition.GoToPreviousRecordMarker();
                    break;
                case KeyboardMeanings.NextRecordMarker:
                    Competition.GoToNextRecordMarker();
                    break;
                case KeyboardMeanings.LastRecordMarker:
                    Competition.GoToLastRecordMarker();
                    break;
                case KeyboardMeanings.FirstEvaluationMarker:
                    Competition.GoToFirstEvaluationMarker();
                    break;
                case KeyboardMeanings.PreviousEvaluationMarker:
                    Competition.GoToPreviousEvaluationMarker();
                    break;
                case KeyboardMeanings.NextEvaluationMarker:
                    Competition.GoToNextEvaluationMarker();
                    break;
                case KeyboardMeanings.LastEvaluationMarker:
                    Competition.GoToLastEvaluationMarker();
                    break;
                case KeyboardMeanings.ToggleAutomaticShowLastRecording:
                    Settings.ShowLastRecordingAutomatically = !Settings.ShowLastRecordingAutomatically;
                    break;
                case KeyboardMeanings.ToggleJumpToNextRecordingOnly:
                    Settings.ShowNextRecordingOnly = !Settings.ShowNextRecordingOnly;
                    break;
                case KeyboardMeanings.Record:
                    // A keyboard Record starts a manual recording and takes memory frames only
                    // when TakeMemoryFramesWhenManuallyRecording is set.
                    StartRecord(RecordMarker.RecordReasons.Manual, null, Settings.TakeMemoryFramesWhenManuallyRecording);
                    break;
                // Sends "FADEOUT;" followed by the evaluation marker channel through the timing
                // port, which is cast to MultipleCommunication; with channel "C1" the text is
                // "FADEOUT;C1".
                case KeyboardMeanings.FadeOutPassings:
                    ((MultipleCommunication)Timing.TimingPort).SendEncapsulated($"FADEOUT;{Timing.Settings.EvaluationMarkerChannel}");
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Shared by timing impulses and Axis lines: adds, saves, then refreshes the frames so
        /// their matching marker is read again.
        /// </summary>
        private void AddEvaluationMarkerWithSafeAndUpdate(EvaluationMarker marker)
        {
            Competition.AddEvaluationMarker(marker);
            Competition.Save();
            UpdateCurrentFrame();
        }

        /// <summary>
        /// Raises "MatchingEvaluationMarker" on every non-null selected frame marker; null entries
        /// in the list are skipped.
        /// </summary>
        public void UpdateCurrentFrame()
        {
            foreach (var frameMarker in Competition.SelectedCameraFrameMarkers)
            {
                if(frameMarker!=null) 
                    frameMarker.OnPropertyChanged("MatchingEvaluationMarker");
            }
        }

        public event EventHandler Synchronized;
        /// <summary>
        /// Sets the shared clock first, so every timestamp read afterwards uses the new time, then
        /// raises Synchronized with null event data.
        /// </summary>
        internal void Sync(evdaro.Competition.Time time)
        {
            Clock.Set(time);

            Events.OnEvent(Synchronized, this, null);
        }
    }
}
