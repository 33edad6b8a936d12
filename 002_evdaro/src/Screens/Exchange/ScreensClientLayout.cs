/*
 * Handle for one loaded layout: it stores the layout's unique name and file and forwards each call
 * to the owning ScreenClient with that name.
 */
using System.Collections.Generic;
using Screens.Exchange.Packets;
using evdaro.Assorted;
using evdaro.Settings;

namespace Screens.Exchange
{
	public class ScreensClientLayout
	{
		ScreenClient screenClient;
		string uniqueName;
		string filename;
		bool isShown;

		/// <summary>
		/// Takes both the name and the filename from the load packet, whether it was a plain load
		/// or a load-and-show.
		/// </summary>
		public ScreensClientLayout(ScreenClient screensClient, LoadLayoutPacket packet)
		{
			screenClient = screensClient;
			UniqueName = packet.LayoutName;
			Filename = packet.Filename;
		}

		public string UniqueName
		{
			get { return uniqueName; }
			set { uniqueName = value; }
		}

		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		public bool IsShown
		{
			get { return isShown; }
			private set { isShown = value; }
		}

		public void Show(bool? shouldBeOnlyVisibleLayout = null)
		{
			// With no argument, the client setting OnlySingleLayoutVisible decides whether other
			// layouts are hidden.
			if (!shouldBeOnlyVisibleLayout.HasValue)
				shouldBeOnlyVisibleLayout = screenClient.Settings.OnlySingleLayoutVisible;
			screenClient.ShowLayout(UniqueName, shouldBeOnlyVisibleLayout.Value);
			// IsShown only records that Show was called; Unload does not reset it.
			IsShown = true;
		}

		public void Unload()
		{
			screenClient.UnloadLayout(this);
		}

		/// <summary>
		/// Deferral lives in the shared ScreenClient, so Begin and End here affect packets sent for
		/// every layout on that client.
		/// </summary>
		public void EndSetProperties()
		{
			screenClient.EndSetProperties();
		}

		public void BeginSetProperties(bool clearExistingDeferredPackets = false)
		{
			screenClient.BeginSetProperties(clearExistingDeferredPackets);
		}

		public void SetProperty(string elementName, string propertyName, object value)
		{
			screenClient.SetProperty(UniqueName, elementName, propertyName, value);
		}

		public void SetProperties(object obj, int maximumReflectionDepth = 2)
		{
			screenClient.SetProperties(UniqueName, obj, maximumReflectionDepth);
		}

		public void CallMethod(string elementName, string methodName, params object[] values)
		{
			screenClient.CallMethod(UniqueName, elementName, methodName, values);
		}

		public void SetDataContextProperty(object value)
		{
			screenClient.SetDataContextProperty(UniqueName, value);
		}

		public List<SetPropertyPacket> GetDeferedSetpropertiesPackets()
		{
			return screenClient.DeferedSetPropertiesPackets;
		}
	}
}
