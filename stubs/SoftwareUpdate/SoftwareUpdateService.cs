// Stand-in for the vendor's software-update service client (namespace SoftwareUpdate). The update
// server is not to be had here: every check finds that the running version is current.
using System.Reflection;
using System.Windows.Forms;

namespace SoftwareUpdate
{
    public class SoftwareUpdateServiceSettings
    {
        public SoftwareUpdateServiceSettings(string serviceUrl)
        {
            ServiceUrl = serviceUrl;
        }

        public string ServiceUrl { get; private set; }

        public static SoftwareUpdateServiceSettings ForEvdaroAppService(string productGroup)
        {
            return new SoftwareUpdateServiceSettings(productGroup);
        }
    }

    public class SoftwareUpdateService
    {
        public SoftwareUpdateService(SoftwareUpdateServiceSettings settings)
        {
            Settings = settings;
        }

        public SoftwareUpdateServiceSettings Settings { get; private set; }

        /// <summary>
        /// The version that runs; with no update server it is also the newest one known.
        /// </summary>
        public string CurrentVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(SoftwareUpdateService).Assembly).GetName().Version.ToString(); }
        }

        /// <summary>
        /// A quiet check: nothing newer is found, so nothing is shown.
        /// </summary>
        public bool AutomaticallyCheckForUpdates(bool force = false)
        {
            return false;
        }

        /// <summary>
        /// Shows that the running version is current; true only when updates were installed, so never.
        /// </summary>
        public bool? CheckForUpdatesAndShowDialog()
        {
            MessageBox.Show("Version " + CurrentVersion + " is the current version.", "Check for updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
    }
}
