/*
 * Keeps one competition's timeline of camera frames, recording markers and evaluation markers in
 * memory, and keeps the current selection of each in step by timestamp. OpenOrCreate rebuilds the
 * frame list from the JPEG files in each CameraN folder and merges the stored record and
 * evaluation markers into one time-sorted Timeline. Setting any Selected* property also moves the
 * other selections to the nearest earlier marker and picks, for each camera, the first frame at or
 * after that time. Frames recorded later arrive through OnFrameRecorded on the dispatcher thread,
 * and each may auto-select itself when the recording settings ask for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using evdaro.Settings;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;

namespace IDCam
{
    /// <summary>
    /// Only the record and evaluation marker lists are left without XmlIgnore; frames, the Timeline
    /// and all selections are rebuilt from disk and from user actions each time a competition is
    /// opened.
    /// </summary>
    [Serializable]
    public class Competition : XMLSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by OpenOrCreate, so it refers to the last competition opened.
        /// </summary>
        public static Competition CurrentCompetition;


        [XmlIgnore]
        public string CompetitionPath { get; set; }


        /// <summary>
        /// Holds frames, record markers and evaluation markers together, sorted by ascending
        /// timestamp by AddMarker; GoTo*Marker and SelectedMarkerIndex work on this list.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<Marker> Timeline { get; set; }

        /// <summary>
        /// Every list is created empty here, so all Add and GoTo methods can run before
        /// OpenOrCreate without null checks on the collections.
        /// </summary>
        public Competition()
            :base()
        {
            Timeline = new ObservableCollection<Marker>();
            Frames = new ObservableCollection<FrameMarker>();
            EvaluationMarker = new ObservableCollection<EvaluationMarker>();
            RecordMarker = new ObservableCollection<RecordMarker>();
        }

        #region GeneralStuffs

        [XmlIgnore]
        internal CameraManager cameraManager;

        /// <summary>
        /// SettingsFilename must already be set, because CompetitionPath is taken as its folder and
        /// every camera path is built from it. cameraManager is stored first because AddFrame,
        /// reached through InitLists, reads cameraManager.Settings.
        /// </summary>
        public void OpenOrCreate(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;
            CompetitionPath = Path.GetDirectoryName(SettingsFilename);

            if (!Directory.Exists(MainCameraPath))
            {
                Directory.CreateDirectory(MainCameraPath);
            }

            int cameraCount = cameraManager.Settings.Cameras.Length;
            int competitionCameraCount = Directory.GetDirectories(CompetitionPath, "Camera*").Length;
            // The array is sized to the larger of the configured cameras and the Camera* folders
            // on disk. For example, with 2 configured cameras and 3 folders it has 3 slots, so
            // frames from an extra folder still load.
            selectedCameraFrameMarkers = new FrameMarker[Math.Max(cameraCount, competitionCameraCount)];



            InitLists();
            CurrentCompetition = this;

            // The first frame is taken if any exist; with no frames SelectedMarker is set to null,
            // which clears the per-camera selection.
            SelectedMarker = Frames.FirstOrDefault();
        }
        public void Save()
        {
            // Serializes this save against any other code that locks the same instance.
            lock (this)
            {
                base.Save();
            }
        }
        /// <summary>
        /// Frames are loaded with appendOnly false, so each file is inserted by timestamp whatever
        /// order the file system returns it in. The stored markers are then merged into Timeline,
        /// which starts empty because it is never serialized.
        /// </summary>
        private void InitLists()
        {
            for (int i = 0; i < selectedCameraFrameMarkers.Length; i++)
            {
                string path = GetCameraPath(i);
                if (Directory.Exists(path))
                {
                    string[] fileList = Directory.GetFiles(path, "*.jpg");
                    foreach (string file in fileList)
                    {
                        AddFrame(i, file, false);
                    }

                }

            }


            foreach (RecordMarker recordMarker in RecordMarker)
            {
                AddMarker(recordMarker);
            }
            foreach (EvaluationMarker evaluationMarker in EvaluationMarker)
            {
                AddMarker(evaluationMarker);
            }

        }
        public void Close()
        {

        }


        /// <summary>
        /// The Selected* setters write the backing fields of the other selections directly, so this
        /// raises change notifications for all of them at once.
        /// </summary>
        private void OnAllMarkerChanged()
        {
            //evt
            OnPropertyChanged("SelectedFrameMarker");
            OnPropertyChanged("SelectedCameraFrameMarkers");

            OnPropertyChanged("SelectedRecordMarker");
            OnPropertyChanged("SelectedEvaluationMarker");
            OnPropertyChanged("SelectedMarker");


            //idx
            SelectedMarkerIndex = Timeline.IndexOf(selectedMarker) + 1;
            SelectedFrameMarkerIndex = Frames.IndexOf(selectedFrameMarker) + 1;
            SelectedEvaluationMarkerIndex = EvaluationMarker.IndexOf(selectedEvaluationMarker) + 1;
            SelectedRecordMarkerIndex = RecordMarker.IndexOf(selectedRecordMarker) + 1;


            OnPropertyChanged("SelectedFrameMarkerIndex");
            OnPropertyChanged("SelectedRecordMarkerIndex");
            OnPropertyChanged("SelectedEvaluationMarkerIndex");
            OnPropertyChanged("SelectedMarkerIndex");
        }

        #endregion

        #region EvaluatonMarker

        private EvaluationMarker selectedEvaluationMarker;
        [XmlIgnore]
        public EvaluationMarker SelectedEvaluationMarker
        {
            get { return selectedEvaluationMarker; }
            // Picks the last record marker and last frame whose timestamp is at or before this
            // marker, so the view shows the recording and image in effect at that moment. A null
            // value clears both, along with the per-camera frames.
            set
            {
                selectedEvaluationMarker = value;
                selectedMarker = value;
                if (value != null)
                {
                    selectedRecordMarker = RecordMarker.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                    selectedFrameMarker = Frames.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                }
                else
                {
                    selectedRecordMarker = null;
                    selectedFrameMarker = null;
                }
                SyncCameraFrameMarkers(value);
                OnAllMarkerChanged();

            }
        }
        public int SelectedEvaluationMarkerIndex { get; set; }

        public ObservableCollection<EvaluationMarker> EvaluationMarker { get; set; }

        /// <summary>
        /// Scans from the end because new markers usually come last. Every entry with a timestamp
        /// at or after the new one is checked, so an entry with the same timestamp and bib is
        /// always found, and the call then does nothing. With timestamps [1,3,5] and a new 4, the
        /// scan stops at 3 and inserts at index 2, giving [1,3,4,5].
        /// </summary>
        public void AddEvaluationMarker(EvaluationMarker evaluationMarker)
        {
            bool added = false;
            for (int i = EvaluationMarker.Count - 1; i >= 0; i--)
            {
                if (EvaluationMarker[i].Timestamp.Value == evaluationMarker.Timestamp.Value && EvaluationMarker[i].Bib == evaluationMarker.Bib)
                {
                    return;
                }

                if (EvaluationMarker[i].Timestamp < evaluationMarker.Timestamp)
                {
                    EvaluationMarker.Insert(i + 1, evaluationMarker);
                    added = true;
                    break;
                }
            }
            // Reached when the list is empty or every entry is later than the new marker.
            if (!added)
            {
                EvaluationMarker.Insert(0, evaluationMarker);
            }



            AddMarker(evaluationMarker);
        }

        public void GoToFirstEvaluationMarker()
        {

            SelectedEvaluationMarker = EvaluationMarker.FirstOrDefault();


        }
        public void GoToLastEvaluationMarker()
        {

            SelectedEvaluationMarker = EvaluationMarker.LastOrDefault();


        }
        public void GoToNextEvaluationMarker()
        {
            // If nothing is selected, or the selection is not in this list, IndexOf gives -1 and
            // the first marker is chosen. At the last marker the selection stays put.
            int index = EvaluationMarker.IndexOf(SelectedEvaluationMarker);
            if (index < 0)
            {
                GoToFirstEvaluationMarker();
                return;
            }

            if (index < EvaluationMarker.Count - 1)
            {
                SelectedEvaluationMarker = EvaluationMarker[index + 1];
            }

        }
        public void GoToPreviousEvaluationMarker()
        {
            // With nothing selected this goes to the last marker; at the first marker the
            // selection stays put.
            int index = EvaluationMarker.IndexOf(SelectedEvaluationMarker);
            if (index < 0)
            {
                GoToLastEvaluationMarker();
                return;
            }

            if (index > 0)
            {
                SelectedEvaluationMarker = EvaluationMarker[index - 1];
            }

        }
        public void GoToNextEvaluationMarker(string bib)
        {

            // SelectedEvaluationMarkerIndex is 1-based, so skipping that many entries starts the
            // search just after the current marker. If EvaluationMarker[1] is selected the index
            // is 2 and the search starts at [2]. With no selection it starts at the beginning. If
            // no later marker has this bib, the selection becomes null.
            EvaluationMarker evaluationMarker = EvaluationMarker.Skip(SelectedEvaluationMarkerIndex).FirstOrDefault(m => m.Bib == bib);
            SelectedEvaluationMarker = evaluationMarker;

        }

        #endregion
        #region recordmarker
        private RecordMarker selectedRecordMarker;
        [XmlIgnore]
        public RecordMarker SelectedRecordMarker
        {
            get { return selectedRecordMarker; }
            // Unlike the evaluation setter, a null value here leaves the evaluation, frame and
            // per-camera selections as they were.
            set
            {
                selectedRecordMarker = value;
                selectedMarker = value;

                if (value != null)
                {
                    selectedEvaluationMarker = EvaluationMarker.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                    selectedFrameMarker = Frames.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                    SyncCameraFrameMarkers(value);
                }
                OnAllMarkerChanged();

            }
        }
        public int SelectedRecordMarkerIndex { get; set; }


        public ObservableCollection<RecordMarker> RecordMarker { get; set; }

        /// <summary>
        /// Sorted by timestamp in the same way as AddEvaluationMarker, but with no duplicate check.
        /// A marker whose timestamp equals an existing one is placed before it, because the scan
        /// stops only at a strictly smaller timestamp.
        /// </summary>
        internal void AddRecordMarker(RecordMarker recordMarker)
        {
            bool added = false;
            for (int i = RecordMarker.Count - 1; i >= 0; i--)
            {
                if (RecordMarker[i].Timestamp < recordMarker.Timestamp)
                {
                    RecordMarker.Insert(i + 1, recordMarker);
                    added = true;
                    break;
                }
            }
            if (!added)
            {
                RecordMarker.Insert(0, recordMarker);
            }

            AddMarker(recordMarker);
        }

        public void GoToFirstRecordMarker()
        {

            SelectedRecordMarker = RecordMarker.FirstOrDefault();


        }
        public void GoToLastRecordMarker()
        {

            SelectedRecordMarker = RecordMarker.LastOrDefault();


        }
        public void GoToNextRecordMarker()
        {
            int index = RecordMarker.IndexOf(SelectedRecordMarker);
            if (index < 0)
            {
                GoToFirstRecordMarker();
                return;
            }

            if (index < RecordMarker.Count - 1)
            {
                SelectedRecordMarker = RecordMarker[index + 1];
            }

        }
        public void GoToPreviousRecordMarker()
        {
            int index = RecordMarker.IndexOf(SelectedRecordMarker);
            if (index < 0)
            {
                GoToLastRecordMarker();
                return;
            }

            if (index > 0)
            {
                SelectedRecordMarker = RecordMarker[index - 1];
            }

        }
        #endregion
        #region frames

        private FrameMarker selectedFrameMarker;

        [XmlIgnore]
        public FrameMarker SelectedFrameMarker
        {
            get { return selectedFrameMarker; }
            // The per-camera frames are synced even for null, which clears them. The evaluation
            // and record selections are only moved when a frame is given.
            set
            {
                selectedFrameMarker = value;
                selectedMarker = value;

                SyncCameraFrameMarkers(value);

                if (value != null)
                {
                    selectedEvaluationMarker = EvaluationMarker.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                    selectedRecordMarker = RecordMarker.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                }
                OnAllMarkerChanged();
            }
        }

        /// <summary>
        /// Remembers which recording already caused an automatic jump in AddFrame, so each
        /// recording triggers at most one jump.
        /// </summary>
        private RecordMarker lastAutoShownRecordMarker;

        /// <summary>
        /// Frames is sorted by time, so FirstOrDefault returns each camera's earliest frame at or
        /// after the marker. For example, camera 1 frames at 10 and 12 and a marker at 11 give the
        /// frame at 12. A camera with no later frame gets null.
        /// </summary>
        private void SyncCameraFrameMarkers(Marker value)
        {
            if (value != null)
            {
                for (int cameraIndex = 0; cameraIndex < selectedCameraFrameMarkers.Length; cameraIndex++)
                {
                    selectedCameraFrameMarkers[cameraIndex] = Frames.FirstOrDefault(e => e.CameraIndex == cameraIndex && e.Timestamp >= value.Timestamp);
                }
            }
            else
            {
                for (int i = 0; i < selectedCameraFrameMarkers.Length; i++)
                {
                    selectedCameraFrameMarkers[i] = null;
                }
            }
        }

        private FrameMarker[] selectedCameraFrameMarkers;
        public int SelectedFrameMarkerIndex { get; set; }



        [XmlIgnore]
        public ObservableCollection<FrameMarker> Frames { get; set; }
        /// <summary>
        /// The file name is expected as "&lt;time&gt;;&lt;sequence&gt;.jpg", the form built by
        /// GetCameraFilename. Dashes are turned back into colons before the time is parsed, and a
        /// missing or unreadable sequence number becomes 0.
        /// </summary>
        private void AddFrame(int cameraIndex, string filename, bool appendOnly)
        {
            string prepared = Path.GetFileNameWithoutExtension(filename).Replace("-", ":");
            string[] arr = prepared.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            evdaro.Competition.Time timestamp = new evdaro.Competition.Time(arr[0], true);
            int sequenceNr = 0;
            if (arr.Length > 1)
            {
                int.TryParse(arr[1], out sequenceNr);
            }

            FrameMarker frame = new FrameMarker()
            {
                Filename = filename,
                Timestamp = timestamp,
                CameraIndex = cameraIndex,
                SequenceNr = sequenceNr
            };

            // Append mode adds the frame to the end of both lists without sorting, so the caller
            // must pass frames in time order.
            if (appendOnly)
            {
                Frames.Add(frame);
                Timeline.Add(frame);
            }
            else
            {
                // The same backward sorted insert as for the markers. With frames at [1,3,5], a
                // new frame at 3 goes before the existing 3.
                bool added = false;
                for (int i = Frames.Count - 1; i >= 0; i--)
                {
                    if (Frames[i].Timestamp < frame.Timestamp)
                    {
                        Frames.Insert(i + 1, frame);
                        added = true;
                        break;
                    }
                }
                if (!added)
                {
                    Frames.Insert(0, frame);
                }
                AddMarker(frame);

            }







            // The jump happens only for a selected recording not yet handled, only while the shown
            // frame is absent or earlier than that recording, and only for the first arriving
            // frame strictly later than it. With a recording at 10:00:00, a shown frame at
            // 09:59:59 and a new frame at 10:00:01, the new frame is selected.
            if (cameraManager.Settings.ShowLastRecordingAutomatically || cameraManager.Settings.ShowNextRecordingOnly)
            {
                if (!object.ReferenceEquals(SelectedRecordMarker, lastAutoShownRecordMarker) && SelectedRecordMarker != null)
                {
                    if (SelectedFrameMarker == null || SelectedFrameMarker.Timestamp < SelectedRecordMarker.Timestamp)
                    {
                        if (frame.Timestamp > SelectedRecordMarker.Timestamp)
                        {
                            lastAutoShownRecordMarker = SelectedRecordMarker;
                            SelectedFrameMarker = frame;

                            // ShowNextRecordingOnly is a one-shot: after one jump both flags are
                            // off. With only ShowLastRecordingAutomatically set, that flag stays
                            // on and later recordings jump again.
                            if (cameraManager.Settings.ShowNextRecordingOnly)
                            {
                                cameraManager.Settings.ShowLastRecordingAutomatically = false;
                            }

                            cameraManager.Settings.ShowNextRecordingOnly = false;
                        }
                    }
                }
            }


        }
        public void GoToFirstFrame()
        {
            SelectedFrameMarker = Frames.FirstOrDefault();
        }
        public void GoToLastFrame()
        {
            SelectedFrameMarker = Frames.LastOrDefault();
        }
        public void GoToNextFrame()
        {
            int index = Frames.IndexOf(SelectedFrameMarker);
            if (index < 0)
            {
                GoToFirstFrame();
                return;
            }

            if (index < Frames.Count - 1)
            {
                SelectedFrameMarker = Frames[index + 1];
            }


        }
        public void GoToPreviousFrame()
        {
            int index = Frames.IndexOf(SelectedFrameMarker);
            if (index < 0)
            {
                GoToLastFrame();
                return;
            }

            if (index > 0)
            {
                SelectedFrameMarker = Frames[index - 1];
            }

        }

        /// <summary>
        /// Selects the first frame at or after the time across all cameras, or null if none is that
        /// late.
        /// </summary>
        public void GoToNextFrame(evdaro.Competition.Time time)
        {
            var frameMarker = Frames.FirstOrDefault(f => f.Timestamp >= time);

            SelectedFrameMarker = frameMarker;
        }
        #endregion


        [XmlIgnore]
        public FrameMarker[] SelectedCameraFrameMarkers
        {
            get { return selectedCameraFrameMarkers; }
            set { selectedCameraFrameMarkers = value; }
        }





        private Marker selectedMarker;
        [XmlIgnore]
        public Marker SelectedMarker
        {
            get { return selectedMarker; }
            set
            {
                selectedMarker = value;


                // Each branch hands off to a typed setter, which sets selectedMarker again and
                // syncs the other selections. A null value takes the first branch, so the frame
                // and per-camera selections are cleared while the record and evaluation selections
                // stay.
                if (selectedMarker is FrameMarker || selectedMarker == null)
                {
                    SelectedFrameMarker = selectedMarker as FrameMarker;
                }
                else if (selectedMarker is RecordMarker || selectedMarker == null)
                {
                    SelectedRecordMarker = selectedMarker as RecordMarker;
                }
                else if (selectedMarker is EvaluationMarker || selectedMarker == null)
                {
                    SelectedEvaluationMarker = selectedMarker as EvaluationMarker;
                }
                OnPropertyChanged("SelectedMarker");
            }
        }

        public int SelectedMarkerIndex { get; set; }

        /// <summary>
        /// The same backward scan as the typed Add methods, so Timeline stays ordered by timestamp
        /// across all three marker kinds.
        /// </summary>
        private void AddMarker(Marker marker)
        {

            for (int i = Timeline.Count - 1; i >= 0; i--)
            {
                if (Timeline[i].Timestamp < marker.Timestamp)
                {
                    Timeline.Insert(i + 1, marker);
                    return;
                }
            }
            Timeline.Insert(0, marker);


        }






        public void GoToFirstMarker()
        {

            SelectedMarker = Timeline.FirstOrDefault();


        }
        public void GoToLastMarker()
        {

            SelectedMarker = Timeline.LastOrDefault();


        }
        public void GoToNextMarker()
        {
            // With no selection this goes to the first Timeline entry; at the end the selection
            // stays put.
            int index = Timeline.IndexOf(SelectedMarker);
            if (index < 0)
            {
                GoToFirstMarker();
                return;
            }

            if (index < Timeline.Count - 1)
            {
                SelectedMarker = Timeline[index + 1];
            }

        }
        public void GoToPreviousMarker()
        {
            // With no selection this goes to the last Timeline entry; at the start the selection
            // stays put.
            int index = Timeline.IndexOf(SelectedMarker);
            if (index < 0)
            {
                GoToLastMarker();
                return;
            }

            if (index > 0)
            {
                SelectedMarker = Timeline[index - 1];
            }

        }
        /// <summary>
        /// Creates the camera folder on demand and builds "&lt;time&gt;;&lt;sequence&gt;.jpg", the
        /// name that AddFrame later splits on the semicolon.
        /// </summary>
        internal string GetCameraFilename(int cameraIndex, RecordableFrame recordableFrame)
        {
            string cameraPath = Path.Combine(CompetitionPath, "Camera" + cameraIndex);
            if (!Directory.Exists(cameraPath))
            {
                Directory.CreateDirectory(cameraPath);
            }
            return Path.Combine(cameraPath, recordableFrame.Timestamp.ToFileString() + ";" + recordableFrame.SequenceNr + ".jpg");
        }

        /// <summary>
        /// Returns the subdirectories that hold at least one .idCamCompetition file, as the paths
        /// Directory.GetDirectories gives.
        /// </summary>
        internal static List<string> GetCompetitions(string competitionPath)
        {

            string[] competitionDirs = Directory.GetDirectories(competitionPath);
            List<string> result = new List<string>();
            foreach (string dir in competitionDirs)
            {
                if (Directory.GetFiles(Path.Combine(competitionPath, dir), "*.idCamCompetition").Length > 0)
                {
                    result.Add(dir);
                }
            }
            return result;
        }

        /// <summary>
        /// Counted from the disk on every read, so it reflects folders created by
        /// GetCameraFilename.
        /// </summary>
        public int CameraCount
        {
            get
            {
                return Directory.GetDirectories(CompetitionPath, "Camera*").Length;
            }
        }
        /// <summary>
        /// Reads the main camera folder on each call; this throws if the folder does not exist.
        /// </summary>
        public int FrameCountMainCamera
        {
            get
            {
                return Directory.GetFiles(MainCameraPath, "*.jpg").Length;
            }
        }
        public string MainCameraPath
        {
            get
            {
                return GetCameraPath(0);
            
            }
        }



        public string GetCameraPath(int cameraIndex)
        {
          return Path.Combine(CompetitionPath, "Camera" + cameraIndex);
        }

        /// <summary>
        /// Dispatcher.Invoke runs AddFrame synchronously on the dispatcher thread, so the
        /// observable collections change on that thread while the calling recorder thread waits.
        /// </summary>
        internal void OnFrameRecorded(int cameraIndex, string filename)
        {
            cameraManager.dispatcher.Invoke(new Action(() => {
                AddFrame(cameraIndex, filename, false);

            }), null);


        }
    }
}
