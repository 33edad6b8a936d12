/*
 * Saved form of one group: a name, nested groups, and hosts of any supported settings type. The
 * constructor starts with empty lists, so a new group can be walked and serialized without null
 * checks.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using evdaro.Application;
using evdaro.Settings;

namespace evdaro.RemoteManagement.Hosts
{
    [TypeConverter(typeof(ExpandableConverter<HostsGroupSettings>))]
    public class HostsGroupSettings
    {
        #region Properties
        public string Name { get; set; }
        public List<HostsGroupSettings> Groups { get; set; }
        /// <summary>
        /// Each listed type gets its own XML element name, so XmlSerializer writes subclass entries
        /// under their type and reads them back as the same subclass.
        /// </summary>
        [XmlArrayItem(typeof(HostSettings))]
        [XmlArrayItem(typeof(ClientSettings))]
        [XmlArrayItem(typeof(EthernetVoltmeterSettings))]
        [XmlArrayItem(typeof(NanostationSettings))]
        [XmlArrayItem(typeof(AirCamSettings))]
        public List<HostSettings> Hosts { get; set; }
        #endregion

        public HostsGroupSettings()
        {
            this.Name = "";
            this.Groups = new List<HostsGroupSettings>();
            this.Hosts = new List<HostSettings>();
        }
    }
}
