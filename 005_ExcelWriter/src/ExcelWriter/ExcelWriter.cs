using System;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using evdaro.Communication.Timing.Usb;
using ExcelWriter;

static class Program
{
    #region Properties
    internal static string AppDirectory;
    internal static string DocumentsDirectory;
    internal static string SettingsPath;
    internal static Settings CurrentSettings;
    #endregion       

    #region private static System.Reflection.Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    /// <summary>
    /// Resolves assemblies through AlgeTimy.
    /// </summary>
    /// <param name="sender">Required typed parameter.</param>
    /// <param name="args">Required typed parameter.</param>
    /// <returns></returns>
    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
        return AlgeTimy.ResolveAssembly(sender, args);
    }
    #endregion

    #region private static void UnhandledExceptionFunction(object sender, UnhandledExceptionEventArgs args)
    /// <summary>
    /// Exception handling.
    /// </summary>
    /// <param name="sender">Required object parameter.</param>
    /// <param name="args">Required object parameter.</param>
    private static void UnhandledExceptionFunction(object sender, UnhandledExceptionEventArgs args)
    {
        evdaro.UserInterface.ExceptionDialog exceptionDialog = new evdaro.UserInterface.ExceptionDialog((Exception)args.ExceptionObject);
		exceptionDialog.ShowDialog();
    }
    #endregion

    #region static void Main(String[] args)
    /// <summary>
    /// Main method as entry point for the program.
    /// </summary>
    /// <param name="args">Filename of settings file (opt.) to use.</param>
    [STAThread]
    static void Main(String[] args)
    {
        #region Exception handling
        // The resolver is attached first, before any code that may need assemblies loaded through
        // AlgeTimy.
        AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        // Under a debugger, unhandled exceptions are left to the debugger rather than shown in the
        // dialog.
        if (System.Diagnostics.Debugger.IsAttached == false)
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionFunction;
        }
        #endregion

        // Settings file determination.
		AppDirectory = Application.StartupPath;
		// The folder paths get a trailing backslash so that file names can be joined to them by
		// plain string concatenation.
		if (!AppDirectory.EndsWith(@"\")) AppDirectory = AppDirectory + @"\";
		DocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		if (!DocumentsDirectory.EndsWith(@"\"))
            DocumentsDirectory = DocumentsDirectory + @"\";
		// By default the settings live in the user's documents folder, and a first command line
		// argument replaces the whole path, not only the folder.
		SettingsPath = DocumentsDirectory + @"Settings.xml";
		if (args.Length > 0)
            SettingsPath = args[0];

        // Loading and using settings.
        CurrentSettings = Settings.LoadSettings(SettingsPath);
        // An invalid culture name makes the CultureInfo constructor throw here, before the main
        // window exists.
        if (!String.IsNullOrEmpty(CurrentSettings.Locale))
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(CurrentSettings.Locale);
            // The UI culture follows the chosen culture, so resource strings are looked up in the
            // same language as number and date formatting.
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        }

        // GUI start.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // This applies only at start; changing the option while the program runs has no effect
        // until the next start.
        if (CurrentSettings.PreventSystemToSleep)
            evdaro.Assorted.Environment.PreventSystemToSleep();

        // Run blocks until the main window closes; settings changed in the UI reach the file only
        // through the save below.
        Application.Run(new FormMain());

        // When closing the main window, save the settings.
        if (CurrentSettings != null)
            Settings.SaveSettings(SettingsPath, CurrentSettings);
    }
    #endregion
}

namespace ExcelWriter
{
    using evdaro.Communication.Timing;

    #region class IDCam : Timing
    /// <summary>
    /// The base Timing class does all the work; this type only gives the ID camera connection a
    /// class of its own.
    /// </summary>
    public class IDCam : evdaro.Communication.Timing.Timing
    {
        #region IDCam(Form form, TimingSettings settings) : base(form, settings)
        /// <summary>
        /// Constructor initializing the parent with IDCams conventions.
        /// </summary>
        /// <param name="form">Form to which to handle events for.</param>
        /// <param name="settings">TimingSettings.</param>
        public IDCam(Form form, TimingSettings settings) : base(form, settings)
        {            
        }
        #endregion
    }
    #endregion
}
