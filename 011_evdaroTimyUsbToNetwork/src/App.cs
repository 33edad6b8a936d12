/*
 * Builds the objects the whole program shares at start-up and saves the settings on exit.
 * OnStartup finds the documents folder and loads the settings from its settings file. From those
 * settings it creates the device link and the output port, each given a wrapper around the UI
 * dispatcher. It then opens a raw log and joins device, port and log in a Bridge. The main window
 * reads these properties through Application.Current.
 */
using System;
using System.Windows;

using System.Reflection;

using evdaro.Communication.Timing.Usb;

using System.Xml.Serialization;

using evdaro.Application;
using evdaro.Settings;
using evdaro.Wpf;


namespace evdaro.TimyUsbToNetwork
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        #region Properties
        public DocumentsPath Documents { get; set; }
        public Settings Settings { get; set; }
        // TimyUsb:
        public AlgeTimy TimyUsb { get; set; }        
        // Output port:
        public evdaro.Communication.Communication OutputPort { get; set; }
        public evdaro.Logging.Logging RawLog { get; set; }
        public Bridge Bridge { get; set; }
        #endregion

        #region Methods
        protected override void OnStartup(StartupEventArgs e)
        {
            // Attached before the device and port objects are created, so a failed assembly load
            // during their construction reaches the handler.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            base.OnStartup(e);

            // Initializations:            
            this.Documents = new DocumentsPath("evdaro.TimyUsbToNetwork");

            // Load settings:
            this.Settings = XMLSettings.LoadFromFile<Settings>(this.Documents.SettingsFilename, null, null);

            // TimyUsb:
            this.TimyUsb = new AlgeTimy(new SynchronizeInvokeWrapper(this.Dispatcher), this.Settings.TimyUsb, 
                                        true);

            // Output port:
            this.OutputPort = new evdaro.Communication.Communication(new SynchronizeInvokeWrapper(this.Dispatcher),
                                                                        this.Settings.OutputPort);            
            // Needed by the Bridge below, so it is opened before the Bridge is built.
            this.RawLog = new evdaro.Logging.Logging(this.Documents.LogsPath, "RawLog", true);
            // Joined before the window connects the output port, so that no line from a client is missed.
            this.Bridge = new Bridge(this.TimyUsb, this.OutputPort, this.RawLog);
        }


        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Every failed lookup is handed to AlgeTimy.ResolveAssembly, and its result is
            // returned unchanged.
            return AlgeTimy.ResolveAssembly(sender, args);
        }

        /// <summary>
        /// Saving here keeps any changes made through the settings dialog during the session.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // Save settings:
            this.Settings.Save();

            base.OnExit(e);            
        }
        #endregion
    }
}
