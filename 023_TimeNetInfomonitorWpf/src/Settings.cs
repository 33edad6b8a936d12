using System;
using evdaro.Communication;

namespace TimeNet.InfomonitorWpf
{
    /// <summary>
    /// Persisted settings: the parameterless constructor supplies the defaults used when no
    /// settings file exists yet.
    /// </summary>
    [Serializable]
    public class Settings : evdaro.Settings.XMLSettings
    {
        #region Properties
        /// <summary>
        /// The connection to the TimeNet server: found by its broadcast, or a TCP host on port 11580.
        /// </summary>
        public CommunicationSettings PortSettings { get; set; }
        public string LanguageName { get; set; }
        public bool ShowConnectionDialogAtStartup { get; set; }
        public double FontSize { get; set; }
        public string HeaderNation { get; set; }

        // Column widths of the Multisport lists, kept when the window closes.
        public double WidthFinishFlag { get; set; }
        public double WidthRank { get; set; }
        public double WidthBib { get; set; }
        public double WidthName { get; set; }
        public double WidthNation { get; set; }
        public double WidthTime { get; set; }
        public double WidthGroup { get; set; }
        public double WidthMeasurementPoint { get; set; }
        #endregion

        #region Constructors
        public Settings()
        {
            this.PortSettings = CommunicationSettings.CreateTcpClient("localhost", 11580, true);
            this.PortSettings.Layer = CommunicationSettings.enumLayer.BroadcastClient;
            this.ShowConnectionDialogAtStartup = true;
            this.FontSize = 14;
            this.HeaderNation = Localization.Strings.Nation;
            this.WidthFinishFlag = 30;
            this.WidthRank = 50;
            this.WidthBib = 50;
            this.WidthName = 200;
            this.WidthNation = 60;
            this.WidthTime = 90;
            this.WidthGroup = 80;
            this.WidthMeasurementPoint = 100;
        }
        #endregion
    }
}
