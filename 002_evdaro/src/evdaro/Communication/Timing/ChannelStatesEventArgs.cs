using System;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Represents the data associated with a <see cref="ChannelStatesEventHandler"/> event.
    /// </summary>
    public class ChannelStatesEventArgs : EventArgs
    {
        private evdaro.Competition.Time timeOfDay;
        private bool[] channels;

        /// <summary>
        /// Time of the event (time of day at the timing device. No network time)
        /// </summary>
        public evdaro.Competition.Time TimeOfDay
        {
            get { return timeOfDay; }
            set { timeOfDay = value; }
        }


        /// <summary>
        /// Array of channel states. True, if that channel is okay; False of the cable was disconnected or something else went wrong.
        /// </summary>
        public bool[] Channels
        {
            get { return channels; }
            set { channels = value; }
        }

        /// <summary>
        /// Starts with an empty array so Channels is never null for readers that only count or loop
        /// over it.
        /// </summary>
        public ChannelStatesEventArgs()
        {
            Channels = new bool[0];
        }
    }
}
