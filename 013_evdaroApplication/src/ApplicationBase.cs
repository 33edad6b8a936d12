using evdaro.Logging;

namespace evdaro.Application
{
    /// <summary>
    /// Messages a library gives the running program: a status line goes to the program's log
    /// (and so to its log views), an error to the user.
    /// </summary>
    public static class ApplicationBase
    {
        public static void ShowStatus(System.Windows.Window window, string text)
        {
            Logging.Logging.DefaultLogging.Log(LogTypes.Information, text, window);
        }

        public static void ShowError(string text)
        {
            Logging.Logging.DefaultLogging.Log(LogTypes.Error, text);
            System.Windows.MessageBox.Show(text, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }
}
