/*
 * Serializable SDK connection settings; Host, Username and Password start as empty strings, not
 * null.
 */
using System;

namespace evdaro.Communication.Timing.MyLaps
{
    [Serializable]
    public class MyLapsX2Settings
    {
        public bool Enabled { get; set; }
        public string Host { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
    }
}
