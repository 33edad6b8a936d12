/*
 * Settings for a Nanostation host, adding a username and password to the inherited host settings.
 */
using System.ComponentModel;

namespace evdaro.RemoteManagement.Hosts
{
    [TypeConverter(typeof(evdaro.Settings.ExpandableConverter<NanostationSettings>))]
    public class NanostationSettings : HostSettings
    {
        public string Username
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// Each new instance starts with preset credentials, which callers can replace through the
        /// public setters.
        /// </summary>
        public NanostationSettings()
        {
            this.Username = "ubnt";
            this.Password = "<PASSWORD_PLACEHOLDER>";
        }
    }
}
