using System;

namespace evdaro.Communication.Timing
{
	public class ChannelStatesEventArgs : EventArgs
	{
				
		private evdaro.Competition.Time timeOfDay;
		private bool[] channels;
		
		/// <summary>
		/// Zeit der Erfassung
		/// </summary>
		public evdaro.Competition.Time TimeOfDay
		{
			get { return timeOfDay; }
			set { timeOfDay = value; }
		}
		
		/// <summary>
		/// true, wenn der Laeufer den Kanal kreuzt, sonst false.
		/// </summary>
		public bool[] Channels
		{
			get { return channels; }
			set { channels = value; }
		}
		

		public ChannelStatesEventArgs()
		{
			// Starts as an empty array rather than null, so readers can take Length without
			// checking.
			this.Channels = new bool[0];
		}
	}
}
