using evdaro.Settings;
using System;
using System.ComponentModel;

namespace evdaro.Display.Wpf
{
    /// <summary>
    /// What a template shows on one board of its display group.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<DisplayTemplateSettings>))]
    public class DisplayTemplateSettings
    {
        public enum TemplateModes
        {
            RelativeModuleRemote7Outputs,
            RelativeModuleRemote6Outputs,
            RelativeModuleRemote4Outputs
        }

        /// <summary>
        /// Index of the board in the group's GazDlines.
        /// </summary>
        public int DisplayIndex { get; set; }
        public TemplateModes Mode { get; set; }
        /// <summary>
        /// "HH:mm:ss", or empty for none.
        /// </summary>
        public string ReferenceTimeOfDay { get; set; }

        public DisplayTemplateSettings()
        {
            ReferenceTimeOfDay = "";
        }

        public override string ToString()
        {
            return DisplayIndex + ": " + Mode + (ReferenceTimeOfDay != "" ? " " + ReferenceTimeOfDay : "");
        }
    }
}
