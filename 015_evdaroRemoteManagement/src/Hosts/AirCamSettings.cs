/*
 * Settings for a camera host: the credentials that the login form posts, and whether a login comes
 * before each snapshot fetch. A new instance starts with a default user name and with
 * authentication switched on.
 */
using System.ComponentModel;
using evdaro.Settings;

namespace evdaro.RemoteManagement.Hosts
{
    [TypeConverter(typeof(ExpandableConverter<AirCamSettings>))]
    public class AirCamSettings : HostSettings
    {
        #region Properties
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RequiresAuthentication { get; set; }
        #endregion

        public AirCamSettings()
        {
            this.Username = "ubnt";
            this.Password = "YOUR_PASSWORD";
            this.RequiresAuthentication = true;
        }
    }
}
