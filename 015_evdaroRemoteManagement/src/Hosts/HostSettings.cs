/*
 * Saved settings shared by every host type: a display name, plus the address or name that pinging
 * and the launchers use. Changing either one raises PropertyChanged with an empty name, which WPF
 * bindings treat as all properties changed, so the computed Description refreshes as well.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using evdaro.Application;
using evdaro.Settings;

namespace evdaro.RemoteManagement.Hosts
{
    [TypeConverter(typeof(ExpandableConverter<HostSettings>))]
    public class HostSettings : BindableBase
    {
        #region Variables
        string name = "";
        string remoteHost = "";
        #endregion

        #region Properties
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                base.OnPropertyChanged("");
            }
        }

        public string RemoteHost
        {
            get
            {
                return this.remoteHost;
            }
            set
            {
                this.remoteHost = value;
                base.OnPropertyChanged("");
            }
        }

        public virtual string Description
        {
            get
            {
                return this.Name;
            }
        }
        #endregion

        public HostSettings()
        {
        }
    }
}
