using evdaro.Settings;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;

namespace evdaro.Display.Rtnm
{
    #region Class Rtnm

    /// <summary>
    /// An RTNM matrix display on a port. A frame is "JW", then for each row
    /// "$X000$Y&lt;row * 8, three digits&gt;$F00" and the row's text, in ASCII; the brightness
    /// frame is "JW$B" and the level 0-100 in three digits.
    /// </summary>
    public class Rtnm
    {
        public const string Header = "JW";

        /// <summary>
        /// One port for each settings object, so every Rtnm made from the same settings drives
        /// the same opened port.
        /// </summary>
        private static readonly ConditionalWeakTable<RtnmSettings, Communication.Communication> ports = new ConditionalWeakTable<RtnmSettings, Communication.Communication>();

        /// <summary>
        /// Opens the port of the settings (if enabled and not yet open).
        /// </summary>
        public Rtnm(RtnmSettings settings)
        {
            Settings = settings;
            Port = ports.GetValue(settings, s => new Communication.Communication(s));
            Port.Connect();
        }

        public RtnmSettings Settings { get; private set; }
        public Communication.Communication Port { get; private set; }

        /// <summary>
        /// The rows of the last frame sent.
        /// </summary>
        public string[] LastSentLines { get; private set; } = new string[0];

        /// <summary>
        /// Shows the lines, one a row.
        /// </summary>
        public void SendLines(string[] lines)
        {
            StringBuilder frame = new StringBuilder(Header);
            for (int row = 0; row < lines.Length; row++)
                frame.Append("$X000$Y" + (row * 8).ToString("000") + "$F00" + lines[row]);
            Port.SendBytes(Encoding.ASCII.GetBytes(frame.ToString()));
            LastSentLines = lines;
        }

        public void ChangeBrightness(int brightness)
        {
            Port.SendBytes(Encoding.ASCII.GetBytes(Header + "$B" + brightness.ToString("000")));
        }
    }

    #endregion

    #region Class RtnmSettings

    /// <summary>
    /// The port of an RTNM and its place in a wall of RTNMs, row and column counted from 1.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<RtnmSettings>))]
    public class RtnmSettings : Communication.CommunicationSettings
    {
        public int Row { get; set; }
        public int Column { get; set; }

        public RtnmSettings()
        {
            Row = 1;
            Column = 1;
        }

        public override string ToString()
        {
            return Row + "/" + Column + " " + base.ToString();
        }
    }

    #endregion
}
