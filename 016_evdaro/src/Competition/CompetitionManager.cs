/*
 * Keeps one competition object of type T together with the path of its file, writes it with
 * GraphSerializer and reads it back, raising PropertyChanged when either changes and EventLoaded
 * after a load. Create builds a fresh T, saves it to the path and then runs Load on that path, so
 * new and existing files end in the same load step and event. Load of a path that does not exist
 * goes to Create. Unless turned off in the constructor, a background thread wakes every
 * saveInterval to copy the current file into a Backup folder and then save over it. Writes to disk
 * are serialized through saveLock.
 */
using evdaro.Assorted;
using evdaro.Serialization;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace evdaro.Competition
{
    /// <summary>
    /// Carries the path of the file whose contents were just deserialized into Competition.
    /// </summary>
    public class EventLoadedEventArgs : EventArgs
    {
        public string Filename { get; set; }
    }


    /// <summary>
    /// T must have a public parameterless constructor because Create makes each new competition
    /// with new T().
    /// </summary>
    public class CompetitionManager<T> : INotifyPropertyChanged where T :class, new()
    {
        private T competition;
        public T Competition
        {
            get { return competition; }
            set
            {
                competition = value;
                OnPropertyChanged("Competition");
            }
        }

        private string filename = "";
        public string Filename
        {
            get { return filename; }
            set
            {
                filename = value;
                OnPropertyChanged("Filename");
            }
        }

        /// <summary>
        /// Set before the loaded object is assigned to Competition, so it is already true when the
        /// PropertyChanged for Competition fires during Load.
        /// </summary>
        public bool IsLoading = false;
        /// <summary>
        /// Pause between two passes of the periodic backup-and-save loop; the first pass runs as
        /// soon as the thread starts.
        /// </summary>
        private TimeSpan saveInterval = TimeSpan.FromMinutes(1);
        Thread saveThread;
        // Context of the constructing thread; periodic saves run on it so they do not overlap edits there.
        private readonly SynchronizationContext saveContext = SynchronizationContext.Current;
        /// <summary>
        /// Held only while a stream is open and being written, so two saves never write the same
        /// file at once; Filename is updated after the lock is released.
        /// </summary>
        private readonly object saveLock = new object();

        /// <summary>
        /// With savePeriodically false no thread is started, and the competition is written only
        /// when Save or Create is called.
        /// </summary>
        public CompetitionManager(bool savePeriodically)
        {
            if (savePeriodically) StartSaveThread();
        }

        /// <summary>
        /// The parameterless form always turns periodic saving on.
        /// </summary>
        public CompetitionManager()
            : this(true)
        {
        }

        /// <summary>
        /// Create a new competition. Gets the filename from a dialog.
        /// </summary>
        public void Create(string directory, string extension)
        {
            // ShowDialog returns a nullable bool; only a confirmed dialog goes on to Create with
            // the chosen path.
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = $"Competition (*.{extension})|*.{extension}";
            dlg.InitialDirectory = directory;
            if ((bool)dlg.ShowDialog())
            {
                Create(dlg.FileName);
            }
        }


        public void Create(string filename)
        {
            // Assigning through the property raises PropertyChanged before the file exists.
            Competition = new T();
            Filename = filename;
            // Save writes the empty T to the path, so the Load right after finds an existing file
            // and takes the normal load branch rather than calling Create again.
            Save();
            Load(filename);
        }

        /// <summary>
        /// File.Create truncates an existing file before the graph is written. The given path
        /// becomes the current Filename afterwards, so later periodic saves go to it.
        /// </summary>
        public void Save(string filename)
        {
            lock (saveLock)
            {
                using (Stream stream = File.Create(filename))
                    GraphSerializer.Serialize(competition, stream);
            }
            Filename = filename;
        }

        public void Save()
        {
            // Nothing is written while no competition is held or no path is known, which also
            // keeps the periodic loop quiet before the first Create or Load.
            if (competition == null || String.IsNullOrEmpty(filename)) return;
            Save(filename);
        }

        public void Load(string directory, string extension)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.Filter = $"Competition (*.{extension})|*.{extension}";
            dlg.InitialDirectory = directory;
            if ((bool)dlg.ShowDialog())
            {
                Load(dlg.FileName);
            }
        }

        /// <summary>
        /// For an existing file it replaces Competition with the deserialized graph and updates
        /// Filename before raising EventLoaded, so handlers see the new state; a missing path falls
        /// through to Create, which ends by calling Load again on the file it just wrote.
        /// </summary>
        public void Load(string filename)
        {
            if (File.Exists(filename))
            {
                IsLoading = true;
                using (Stream stream = File.OpenRead(filename))
                    Competition = GraphSerializer.Deserialize<T>(stream);
                Filename = filename;
                IsLoading = false;
                Events.OnEvent(EventLoaded, this, new EventLoadedEventArgs() { Filename = filename });
            }
            else
            {
                // file does not exist: create a new competition
                Create(filename);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first so a subscriber removed on another thread between
        /// the check and the call cannot leave a null delegate to invoke.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler<EventLoadedEventArgs> EventLoaded;

        /// <summary>
        /// A background thread does not keep the process alive when the last foreground thread
        /// ends; below-normal priority keeps saves behind other work.
        /// </summary>
        void StartSaveThread()
        {
            saveThread = new Thread(this.OnSaveThread);
            saveThread.IsBackground = true;
            saveThread.Priority = ThreadPriority.BelowNormal;
            saveThread.Start();
        }

        void OnSaveThread()
        {
            // The loop never exits on its own; any exception from the backup or save is swallowed
            // and the next attempt comes one interval later.
            while (true)
            {
                try
                {
                    // The backup copies the file as last written before Save overwrites it. Both
                    // run in one callback, so when the copy throws, that round's Save is skipped.
                    SendOrPostCallback save = _ => { CreateAutomaticBackup(); Save(); };
                    if (saveContext != null) saveContext.Send(save, null);
                    else save(null);
                }
                catch (Exception) { }
                Thread.Sleep(saveInterval);
            }
        }

        /// <summary>
        /// The copy goes into a Backup folder beside the file, named with a "yyyy-MM-dd HH-mm-ss"
        /// timestamp, a space and the original file name; the folder is created on first use.
        /// File.Copy is called without overwrite, so it throws if that name already exists or the
        /// source file is missing.
        /// </summary>
        public void CreateAutomaticBackup()
        {
            if (competition == null || String.IsNullOrEmpty(this.filename)) return;

            string currentDirectory = Path.GetDirectoryName(filename);
            string currentFilename = Path.GetFileName(filename);
            string backupDirectory = Path.Combine(currentDirectory, "Backup");
            string backupFilename = Path.Combine(backupDirectory, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " " + currentFilename);
            if (!Directory.Exists(backupDirectory)) Directory.CreateDirectory(backupDirectory);
            File.Copy(filename, backupFilename);
        }


        /// <summary>
        /// Unlike Load(directory, extension), this dialog does not set CheckFileExists; a chosen
        /// path that exists is loaded and any other is created.
        /// </summary>
        public void LoadOrCreate(string directory, string extension)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = $"Competition (*.{extension})|*.{extension}";
            dlg.InitialDirectory = directory;
            if ((bool)dlg.ShowDialog())
            {
                if (File.Exists(dlg.FileName))
                {
                    Load(dlg.FileName);
                }
                else
                {
                    Create(dlg.FileName);
                }
            }
        }

        public void LoadOrCreate(string filename)
        {
            if (File.Exists(filename))
            {
                Load(filename);
            }
            else
            {
                Create(filename);
            }
        }

    }
}
