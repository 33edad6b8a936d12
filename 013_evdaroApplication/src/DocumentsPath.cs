using System.IO;

namespace evdaro.Application
{
    /// <summary>
    /// A program's folder in the user's documents (My Documents\&lt;application&gt;) and the folders
    /// and files beneath it. Each folder is created when it is first asked for.
    /// </summary>
    public class DocumentsPath
    {
        public DocumentsPath(string applicationName)
        {
            ApplicationName = applicationName;
        }

        public string ApplicationName { get; private set; }

        public string MyDocumentsPath
        {
            get { return CreateIfMissing(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), ApplicationName)); }
        }

        /// <summary>
        /// The program's folder in the local application data, for files that stay on this machine.
        /// </summary>
        public string Local
        {
            get { return CreateIfMissing(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), ApplicationName)); }
        }

        public string SettingsFilename
        {
            get { return GetMyDocumentsFilename("settings.xml"); }
        }

        public string SettingsFile
        {
            get { return SettingsFilename; }
        }

        public string LogsPath
        {
            get { return GetOrCreateMyDocumentsPath("Logs"); }
        }

        public string Log
        {
            get { return LogsPath; }
        }

        public string Logs()
        {
            return LogsPath;
        }

        public string Configs()
        {
            return GetOrCreateMyDocumentsPath("Configs");
        }

        public string ScreensServer()
        {
            return GetOrCreateMyDocumentsPath("ScreensServer");
        }

        public string GetMyDocumentsFilename(string filename)
        {
            return Path.Combine(MyDocumentsPath, filename);
        }

        public string GetOrCreateMyDocumentsPath(string subfolder)
        {
            return CreateIfMissing(Path.Combine(MyDocumentsPath, subfolder));
        }

        private static string CreateIfMissing(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
