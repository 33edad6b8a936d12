using evdaro.Competition;
using evdaro.Settings;
using System;
using System.ComponentModel;

namespace evdaro.Display
{
    /// <summary>
    /// ALGE display boards: GAZ (seven-segment digits) and D-Line (LED matrix).
    /// </summary>
    public enum DeviceTypes
    {
        GAZ,
        DLine
    }

    #region Class GazDLine

    /// <summary>
    /// Port to an ALGE GAZ or D-Line board. A board line holds the start number in columns 0-2
    /// (blank for 0), a blank, the rank in columns 4-5 (blank for 0), a blank, then the text,
    /// usually a time in the fixed-width board layout of Time.ToAlgeGazTime. A D-Line takes its
    /// brightness as a line of its own: "B" and the level 01-10.
    /// </summary>
    public class GazDLine : Communication.Communication
    {
        /// <summary>
        /// First character of a D-Line brightness line.
        /// </summary>
        public const string BrightnessCommand = "B";

        public GazDLine(ISynchronizeInvoke synchronizeObject, GazDLineSettings settings)
            : base(synchronizeObject, settings)
        {
        }

        public GazDLineSettings GazDLineSettings
        {
            get { return (GazDLineSettings)settings; }
        }

        /// <summary>
        /// A board line that shows the text with no number and no rank.
        /// </summary>
        public static string GetString(string text)
        {
            return GetGazStringForDLine(0, 0, text);
        }

        /// <summary>
        /// A board line that shows the time in the board layout of Time.ToAlgeGazTime.
        /// </summary>
        public static string GetGazOrDLineString(Time time, Precision precision)
        {
            return GetString(time.ToAlgeGazTime(precision));
        }

        /// <summary>
        /// A board line of start number, rank and text: (42, 3, "12.34") gives " 42  3 12.34".
        /// </summary>
        public static string GetGazStringForDLine(int number, int rank, string text)
        {
            return (number == 0 ? "" : number.ToString()).PadLeft(3) + " " + (rank == 0 ? "" : rank.ToString()).PadLeft(2) + " " + text;
        }

        /// <summary>
        /// The D-Line brightness line for a level from 1 (dark) to 10 (bright), e.g. "B07".
        /// </summary>
        public static string GetDLineBrightnessString(int brightness)
        {
            return BrightnessCommand + brightness.ToString("00");
        }
    }

    #endregion

    #region Class GazDLineSettings

    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<GazDLineSettings>))]
    public class GazDLineSettings : Communication.CommunicationSettings
    {
        public DeviceTypes DeviceType { get; set; }

        public override string ToString()
        {
            return DeviceType + ", " + base.ToString();
        }
    }

    #endregion
}
