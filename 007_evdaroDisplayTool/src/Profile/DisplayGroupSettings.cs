/*
 * Holds a display group's serializable settings. The constructor sets every array to an empty one,
 * so DisplayGroup can iterate them without null checks. Forwarding is on by default. The port
 * indices refer to the profile's port array, and DisplayGroup skips any index outside it. ToString
 * gives "Name - " as a prefix, or an empty string when the group has no name.
 */
using evdaro.Display.Wpf;
using evdaro.Settings;
using System;
using System.ComponentModel;

namespace evdaro.DisplayTool.Profile
{

    #region DisplayGroupSettings

    /// <summary>
    /// Represents a display group
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<DisplayGroupSettings>))]
    public class DisplayGroupSettings
    {
        #region Properties

        public String Name { get; set; }
        public GazDlineDisplaySettings[] GazDlines { get; set; }
        public RtnmDisplaySettings[] Rtnms { get; set; }
        public Int32[] SourcePortIndices { get; set; }
        public Int32[] DestinationPortIndices { get; set; }
        public Boolean ForwardToDestination { get; set; }
        public TemplateGroupSettings[] Templates { get; set; }

        #endregion

        public DisplayGroupSettings()
        {
            Name = "";
            GazDlines = new GazDlineDisplaySettings[0];
            Rtnms = new RtnmDisplaySettings[0];
            SourcePortIndices = new int[0];
            DestinationPortIndices = new int[0];
            ForwardToDestination = true;
            Templates = new TemplateGroupSettings[0];
        }
        public override string ToString()
        {
            if (Name != "")
                return Name + " - ";
            else
                return "";
        }
    }

    #endregion

}
