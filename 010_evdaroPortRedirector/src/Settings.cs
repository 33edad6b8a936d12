/*
 * Root object of settings.xml, holding port settings, mapping settings and the window position;
 * the constructor starts with empty arrays, so a fresh file yields no ports and no mappings.
 */
using evdaro.Communication;
using evdaro.PortRedirector.Mapping;
using evdaro.Settings;

namespace evdaro.PortRedirector
{
    public class Settings : XMLSettings
    {
        public CommunicationSettings[] Ports { get; set; }
        public MappingSettings[] Mappings { get; set; }
        public WindowPositionSettings WindowPosition { get; set; }

        public Settings() : base()
        {
            this.Ports = new CommunicationSettings[] { };
            this.Mappings = new MappingSettings[] { };
            this.WindowPosition = new WindowPositionSettings();
        }
    }
}
