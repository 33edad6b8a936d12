/*
 * A serializable packet carrying one time value, CurrentTime.
 */
using System;
using evdaro.Competition;

namespace IDCam.Packets
{
    [Serializable]
    public class Sync
    {
        public Time CurrentTime { get; set; }
    }
}
