/*
 * Fixed white balance modes sent under the whiteBalanceMode key. Value is the exact text written
 * to the camera and matched by exact string when reading it back, and Description is the label
 * shown.
 */
using System.Collections.Generic;
using System.Windows;

namespace evdaro.CameraCapture
{
	public class WhiteBalance : KeyValueDescription
	{
		public static readonly string Key = "whiteBalanceMode";
		public static List<WhiteBalance> Values = new List<WhiteBalance>
		{
			new WhiteBalance(){ Value="0.auto", Description="Automatic" },
			new WhiteBalance(){ Value="1.outdoor", Description="Outdoor" },
			new WhiteBalance(){ Value="2.indoor", Description="Indoor" },
			new WhiteBalance(){ Value="3.oneShotAuto", Description="Auto hold" },
			new WhiteBalance(){ Value="4.fluorescent", Description="Fluorescent" },
			new WhiteBalance(){ Value="5.fixedOutdoor1", Description="Fixed outdoor 1" },
			new WhiteBalance(){ Value="6.fixedOutdoor2", Description="Fixed outdoor 2" }
		};
	}
}
