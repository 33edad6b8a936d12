/*
 * Client side of the screens protocol: each public call builds a packet naming a layout and sends
 * it over the configured ports. Loading a layout returns a ScreensClientLayout wrapper, which
 * sends its later calls back through this class under its layout name. Between BeginSetProperties
 * and EndSetProperties, Send queues packets instead of transmitting them, and EndSetProperties
 * ships them as one BatchPacket. Every new connection asks the server for a preview snapshot.
 * Incoming RenderLayoutsOnDiskPacket objects replace the cached list of available layouts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Screens.Exchange.Packets;
using Screens.Exchange.UserControls;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Settings;

namespace Screens.Exchange
{
	public class ScreenClient : MultipleCommunication<Communication, CommunicationSettings>
	{
		public ScreensClientSettings Settings { get; private set; }
		/// <summary>
		/// While true, Send adds packets to deferredPackets, and SetPropertyPacket instances also
		/// go to deferredSetPropertyPackets.
		/// </summary>
		bool isDeferring = false;
		List<object> deferredPackets = new List<object>();
		List<SetPropertyPacket> deferredSetPropertyPackets = new List<SetPropertyPacket>();
		RenderLayoutsOnDiskPacket availableRenderLayouts = new RenderLayoutsOnDiskPacket();

		public ScreenClient(ISynchronizeInvoke synchronizeInvoke, ScreensClientSettings settings) : base(synchronizeInvoke, settings.Ports)
		{
			// Port settings left at None are switched to Binary on the caller's own settings
			// objects.
			Array.ForEach(settings.Ports, a => { if (a.SerializationMode == StreamSerializationModes.None) a.SerializationMode = StreamSerializationModes.Binary; });
			Settings = settings;
			PortConnectionStateChanged += OnPortConnectionStateChanged;
		}

		void OnPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
		{
			// Asking for a snapshot on each (re)connect brings the server's preview back in line
			// after a drop.
			if (e.ConnectionState == enumConnectionState.Connected)
				RequestSnapshot();
		}

		public void RequestSnapshot()
		{
			Send(new RequestPreviewPacket());
		}

		/// <summary>
		/// The wrapper is returned as soon as the packet is sent; the server does not confirm that
		/// the layout loaded.
		/// </summary>
		public ScreensClientLayout LoadLayout(string filename, string uniqueName)
		{
			var packet = new LoadLayoutPacket { Filename = filename, LayoutName = uniqueName };
			Send(packet);
			return new ScreensClientLayout(this, packet);
		}

		public ScreensClientLayout LoadLayout(string filename)
		{
			// A generated name such as "L" followed by 32 hex digits fits the element-name rule
			// noted in CreateUniqueName.
			var uniqueName = CreateUniqueName();
			var packet = new LoadLayoutPacket { Filename = filename, LayoutName = uniqueName };
			Send(packet);
			return new ScreensClientLayout(this, packet);
		}

		public ScreensClientLayout LoadAndShowLayout(string filename, string uniqueName)
		{
			var packet = new LoadAndShowLayoutPacket { Filename = filename, LayoutName = uniqueName };
			Send(packet);
			return new ScreensClientLayout(this, packet);
		}

		public ScreensClientLayout LoadAndShowLayout(string filename)
		{
			var uniqueName = CreateUniqueName();
			var packet = new LoadAndShowLayoutPacket { Filename = filename, LayoutName = uniqueName };
			Send(packet);
			return new ScreensClientLayout(this, packet);
		}

		static string CreateUniqueName()
		{
			// A layout's name becomes its element name on the server, which takes no dots or dashes.
			return "L" + Guid.NewGuid().ToString().Replace("-", "");
		}

		public void ShowLayout(string uniqueName, bool shouldBeOnlyLayout = true)
		{
			var packet = new ShowLayoutPacket { LayoutName = uniqueName, ShouldBeOnlyLayout = shouldBeOnlyLayout };
			Send(packet);
		}

		public void UnloadLayout(ScreensClientLayout layout)
		{
			var packet = new UnloadLayoutPacket { LayoutName = layout.UniqueName };
			Send(packet);
		}

		public void UnloadLayout(string uniqueName)
		{
			var packet = new UnloadLayoutPacket { LayoutName = uniqueName };
			Send(packet);
		}

		public void UnloadAllWindows()
		{
			var packet = new UnloadAllLayoutsPacket();
			Send(packet);
		}

		/// <summary>
		/// Every readable public instance property of item is copied into a name-to-value
		/// dictionary, which is sent as the layout's data context.
		/// </summary>
		internal void SetDataContextProperty(string layoutName, object item)
		{
			const BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public;
			var propertyValues = new Dictionary<string, object>();
			foreach (var property in item.GetType().GetProperties(bindingFlags))
			{
				if (property.CanRead)
					propertyValues.Add(property.Name, property.GetValue(item, null));
			}
			var packet = new SetDataContextPropertyPacket { LayoutName = layoutName, Dictionary = propertyValues };
			Send(packet);
		}

		public void SetProperty(string layoutName, string elementName, string propertyName, object value)
		{
			var isList = value as ListData;
			// A ListData value is refreshed with Update before it is placed in the packet.
			isList?.Update();
			var packet = new SetPropertyPacket { LayoutName = layoutName, ElementName = elementName, PropertyName = propertyName, Value = value };
			Send(packet);
		}

		public void SetProperties(string layoutName, object obj, int maximumReflectionDepth = 2)
		{
			var list = new List<object>();
			AddPropertyPackets(layoutName, obj, "", list, 1, maximumReflectionDepth);
			// The whole list goes to Send as a single object, so while deferring it is queued as
			// one entry and is not added to DeferedSetPropertiesPackets.
			Send(list);
		}

		/// <summary>
		/// Walks the public properties of element and adds one SetPropertyPacket per property,
		/// targeting its "Content" with the value converted to a string. Nested properties get
		/// dotted names: with the default depth of 2, a property Address holding City yields
		/// "Address" and "Address.City".
		/// </summary>
		void AddPropertyPackets(string layoutName, object element, string parentName, List<object> list, int currentDepth, int maximumReflectionDepth)
		{
			var properties = element.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
			if (!string.IsNullOrEmpty(parentName))
				parentName += ".";
			foreach (var property in properties)
			{
				try
				{
					var value = property.GetValue(element, null);
					var packet = new SetPropertyPacket
					{
						LayoutName = layoutName,
						ElementName = parentName + property.Name,
						PropertyName = "Content",
						Value = value?.ToString() ?? "",
					};
					list.Add(packet);
					// Recursion stops at maximumReflectionDepth. A null value makes the nested
					// call throw, and the catch below skips it, as it does any property whose
					// getter throws.
					if (currentDepth < maximumReflectionDepth)
						AddPropertyPackets(layoutName, value, parentName + property.Name, list, currentDepth + 1, maximumReflectionDepth);
				}
				catch (Exception) { }
			}
		}

		public void CallMethod(string layoutName, string elementName, string methodName, params object[] values)
		{
			var packet = new CallMethodPacket { LayoutName = layoutName, ElementName = elementName, MethodName = methodName, Values = values };
			Send(packet);
		}

		/// <summary>
		/// Every send in this class passes through here, so deferral covers layout, method and
		/// property packets alike.
		/// </summary>
		public override void Send(object packet)
		{
			if (!isDeferring)
				base.Send(packet);
			else
			{
				deferredPackets.Add(packet);
				var setPropertyPacket = packet as SetPropertyPacket;
				if (setPropertyPacket != null)
					deferredSetPropertyPackets.Add(setPropertyPacket);
			}
		}

		public void BeginSetProperties(bool clearExistingDeferredPackets = false)
		{
			// Calling Begin again while already deferring keeps the queued packets unless
			// clearExistingDeferredPackets is true.
			if (!isDeferring || clearExistingDeferredPackets)
			{
				deferredPackets = new List<object>();
				deferredSetPropertyPackets = new List<SetPropertyPacket>();
			}
			isDeferring = true;
		}

		/// <summary>
		/// This returns the live list, which keeps growing until the next BeginSetProperties
		/// replaces it.
		/// </summary>
		public List<SetPropertyPacket> DeferedSetPropertiesPackets => deferredSetPropertyPackets;

		public void EndSetProperties()
		{
			// The flag must be cleared before sending; otherwise the batch would be queued into
			// the very list it carries.
			isDeferring = false;
			var packet = new BatchPacket { Packets = deferredPackets };
			Send(packet);
		}

		protected override void OnObjectReceived(object sender, ObjectReceivedEventArgs e)
		{
			// The base handler runs first, then a RenderLayoutsOnDiskPacket is cached.
			base.OnObjectReceived(sender, e);
			if (e.Object is RenderLayoutsOnDiskPacket)
				OnRenderLayoutsOnDiskReceived(e.Object as RenderLayoutsOnDiskPacket);
		}

		/// <summary>
		/// This holds an empty packet until the server sends one.
		/// </summary>
		public RenderLayoutsOnDiskPacket AvailableRenderLayous
		{
			get { return availableRenderLayouts; }
			set { availableRenderLayouts = value; }
		}

		void OnRenderLayoutsOnDiskReceived(RenderLayoutsOnDiskPacket packet)
		{
			AvailableRenderLayous = packet;
		}
	}
}
