using System;
using System.Linq;
using System.Windows.Forms;
using evdaro.Communication;
using evdaro.Settings;

namespace TimingSimulator
{
    /// <summary>
    /// The simulator's settings, kept in the user's documents (evdaro\settingsTimingSimulator.xml)
    /// or in the file named by the first argument.
    /// </summary>
    public class Settings : XMLSettings
    {
        public CommunicationSettings OutputPort { get; set; } = CommunicationSettings.CreateSerial("COM1", 9600, false);

        public bool SendAsS4 { get; set; }
    }

    static class Program
    {
        public static Settings Settings { get; private set; }

        /// <summary>
        /// The port every simulated line goes out on.
        /// </summary>
        public static Communication Output { get; private set; }

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Settings = XMLSettings.LoadFromMyDocuments<Settings>("TimingSimulator", args.FirstOrDefault());
            var form = new Form1();
            Output = new Communication(form, Settings.OutputPort);
            // Connected once the window is up, so that its state events find a window to run on.
            form.Load += (sender, e) => Output.Connect();
            Application.Run(form);
            Output.Disconnect();
            Settings.Save();
        }
    }
}
