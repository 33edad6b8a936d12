using evdaro.Competition;
using evdaro.Settings;
using System;
using System.ComponentModel;

namespace evdaro.Display.Wpf
{
    #region Class GazDlineDisplay

    /// <summary>
    /// What one GAZ or D-Line board of a display group shows: the last board line that reached
    /// it and the last D-Line brightness. Bound by the display tool's views.
    /// </summary>
    public class GazDlineDisplay : evdaro.Wpf.NotifyPropertyChanged
    {
        private string text = "";
        private int brightness = 10;

        public GazDlineDisplay(GazDlineDisplaySettings settings)
        {
            Settings = settings;
        }

        public GazDlineDisplaySettings Settings { get; private set; }

        /// <summary>
        /// The board line shown.
        /// </summary>
        public string Text
        {
            get { return text; }
            private set { text = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// D-Line brightness level, 1 to 10.
        /// </summary>
        public int Brightness
        {
            get { return brightness; }
            private set { brightness = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Takes a line sent to the board: a brightness line sets the brightness, any other line
        /// is shown.
        /// </summary>
        public void Parse(string line)
        {
            int level;
            if (line.Length == 3 && line.StartsWith(GazDLine.BrightnessCommand) && int.TryParse(line.Substring(1), out level))
                Brightness = level;
            else
                Text = line;
        }

        /// <summary>
        /// The board line of a template. The relative modules show the time that has passed since
        /// the template's reference time of day, or the time of day while no reference is set:
        /// 7 outputs hours to tenths, 6 outputs hours to seconds, 4 outputs minutes and seconds.
        /// </summary>
        public string GetTemplateOutput(DisplayTemplateSettings template)
        {
            TimeSpan reference;
            if (!TimeSpan.TryParse(template.ReferenceTimeOfDay, out reference))
                reference = TimeSpan.Zero;
            TimeSpan passed = DateTime.Now.TimeOfDay - reference;
            // A reference later than now was set before midnight.
            if (passed < TimeSpan.Zero)
                passed = passed.Add(TimeSpan.FromDays(1));

            switch (template.Mode)
            {
                case DisplayTemplateSettings.TemplateModes.RelativeModuleRemote7Outputs:
                    return GazDLine.GetGazOrDLineString(Time.FromTimeSpan(passed), Precision.p1_10);
                case DisplayTemplateSettings.TemplateModes.RelativeModuleRemote6Outputs:
                    return GazDLine.GetGazOrDLineString(Time.FromTimeSpan(passed), Precision.p1_1);
                default:
                    return GazDLine.GetGazOrDLineString(Time.FromTimeSpan(new TimeSpan(0, passed.Minutes, passed.Seconds)), Precision.p1_1);
            }
        }

        public override string ToString()
        {
            return Settings + ": " + Text;
        }
    }

    #endregion

    #region Class GazDlineDisplaySettings

    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<GazDlineDisplaySettings>))]
    public class GazDlineDisplaySettings
    {
        public string Name { get; set; }
        public DeviceTypes DeviceType { get; set; }

        public GazDlineDisplaySettings()
        {
            Name = "";
        }

        public override string ToString()
        {
            return Name + " (" + DeviceType + ")";
        }
    }

    #endregion
}
