/*
 * Holds the enabled flag and the host and login that X2 passes to the SDK connect call.
 */
namespace evdaro.Communication.Timing.MyLaps
{
	[System.Serializable]
	public class MyLapsX2Settings
	{
		public bool Enabled { get; set; }
		public string Host { get; set; } = "";
		public string Username { get; set; } = "";
		public string Password { get; set; } = "";
	}
}
