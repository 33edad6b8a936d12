/*
 * Sends layout commands to screen processes over the MultipleCommunication base: loading, showing
 * and unloading layouts, setting element properties and data contexts, and calling element
 * methods. Each command is built as a packet and passed to Send. Every packet goes through the
 * Send override, so between BeginSetProperties and EndSetProperties they are buffered in one list
 * and sent together. Load methods return a ScreensClientLayout tied to this client and the
 * layout's unique name, which later calls use to address it. Received RenderLayoutsOnDiskPacket
 * objects are cached in AvailableRenderLayous after base handling.
 */
using Screens.Exchange.Packets;
using Screens.Exchange.UserControls;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using evdaro.Communication;
using System.ComponentModel;

namespace Screens.Exchange
{
    public class ScreenClient : MultipleCommunication
    {
        public ScreensClientSettings Settings { get; private set; }
        public ScreenClient(ISynchronizeInvoke synchronizeInvoke, ScreensClientSettings settings)
            : base(synchronizeInvoke, settings.Ports)
        {
            Settings = settings;
        }

        public ScreensClientLayout LoadLayout(string filename, string uniqueName)
        {
            var packet = new LoadLayoutPacket()
            {
                Filename = filename,
                UniqueName = uniqueName
            };
            Send(packet);
            // The packet is sent before the layout object is built, and the returned object only
            // records the name and file name, not whether the screen accepted them.
            return new ScreensClientLayout(this, packet);
        }

        public ScreensClientLayout LoadLayout(string filename)
        {
            string uniqueName = GetRandomID();
            var packet = new LoadLayoutPacket()
            {
                Filename = filename,
                UniqueName = uniqueName
            };
            Send(packet);
            return new ScreensClientLayout(this, packet);
        }

        public ScreensClientLayout LoadAndShowLayout(string filename, string uniqueName)
        {
            var packet = new LoadAndShowLayoutPacket()
            {
                Filename = filename,
                UniqueName = uniqueName
            };
            Send(packet);
            return new ScreensClientLayout(this, packet);
        }

        public ScreensClientLayout LoadAndShowLayout(string filename)
        {
            string uniqueName = GetRandomID();
            var packet = new LoadAndShowLayoutPacket()
            {
                Filename = filename,
                UniqueName = uniqueName
            };
            Send(packet);
            return new ScreensClientLayout(this, packet);
        }

        private static string GetRandomID()
        {
            // Guid's default format has 36 characters including four hyphens, so removing them
            // leaves 32 hex digits and the name is always 33 characters starting with a letter.
            return "L" + Guid.NewGuid().ToString().Replace("-", "");
        }

        public void ShowLayout(string uniqueName, bool shouldBeOnlyLayout = true)
        {
            ShowLayoutPacket packet = new ShowLayoutPacket()
            {
                UniqueName = uniqueName,
                ShouldBeOnlyLayout = shouldBeOnlyLayout
            };
            Send(packet);
        }

        public void UnloadLayout(ScreensClientLayout layout)
        {
            UnloadLayoutPacket packet = new UnloadLayoutPacket()
            {
                UniqueName = layout.UniqueName
            };
            Send(packet);
        }

        public void UnloadLayout(string uniqueName)
        {
            UnloadLayoutPacket packet = new UnloadLayoutPacket()
            {
                UniqueName = uniqueName
            };
            Send(packet);
        }

        public void UnloadAllWindows()
        {
            UnloadAllLayoutsPacket packet = new UnloadAllLayoutsPacket();
            Send(packet);
        }

        internal void SetDataContextFromObject(string layoutName, object obj)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            // Only public instance properties that have a setter go into the dictionary, keyed by
            // property name, with values read at the moment of the call.
            PropertyInfo[] propertyInfoArray = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo propertyInfo in propertyInfoArray)
            {
                if (propertyInfo.CanWrite)
                    dictionary.Add(propertyInfo.Name, propertyInfo.GetValue(obj, null));
            }
            var packet = new SetDataContextPropertyPacket()
            {
                UniqueName = layoutName,
                Dictionary = dictionary,
            };
            Send(packet);
        }

        public void SetProperty(string layoutName, string elementName, string propertyName, object value)
        {
            if (value is ListData)
            {
                var v = value as ListData; // Force callback and extraction of current
                v.ToString();
            }
            var packet = new SetPropertyPacket
            {
                LayoutName = layoutName,
                ElementName = elementName,
                PropertyName = propertyName,
                Value = value
            };
            Send(packet);
        }

        //
        // Use this to set properties on an XAML based if unable to use Reflection due to data not available until runtime
        //
        public void SetProperties(string layoutName, object obj, int maximumReflectionDepth = 2)
        {
            // All packets are gathered first and then sent as one list object; inside a
            // Begin/EndSetProperties bracket that whole list becomes a single entry of the buffer.
            List<object> list = new List<object>();
            // generate SetPropertyPackets into list
            SetProperties(layoutName, obj, "", list, 1, maximumReflectionDepth);
            Send(list);
        }

        //
        // Actual work to iterate reflection to maximum depth
        //
        private void SetProperties(string layoutName, object obj, string prefix, List<object> list, int depth, int maximumReflectionDepth)
        {
            var properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            // The dot is added only for nested calls, so top-level names have no leading dot: a
            // property Address with a child Street yields element names "Address" and
            // "Address.Street".
            if (!string.IsNullOrWhiteSpace(prefix))
                prefix += ".";

            foreach (PropertyInfo propertyInfo in properties)
            {
                try
                {
                    object v = propertyInfo.GetValue(obj, null); // evaluate this just once for speed.
                    // Whatever the property's type, its ToString() text is written to the
                    // element's "Text" property, and null becomes an empty string.
                    var packet = new SetPropertyPacket
                    {
                        LayoutName = layoutName,
                        ElementName = prefix + propertyInfo.Name,
                        PropertyName = "Text",
                        Value = (v != null ? v.ToString() : null) ?? "",
                    };
                    list.Add(packet);

                    // Depth starts at 1, so the default maximum of 2 covers top-level properties
                    // and their children only. If v is null, the nested call throws on GetType,
                    // the catch swallows it, and the parent's packet stays in the list.
                    if (depth < maximumReflectionDepth)
                        SetProperties(layoutName, v, prefix + propertyInfo.Name, list, depth + 1, maximumReflectionDepth);
                }
                catch (Exception)
                {
                }
            }
        }

        public void CallMethod(string layoutName, string elementName, string methodName, params object[] values)
        {
            CallMethodPacket packet = new CallMethodPacket()
            {
                LayoutName = layoutName,
                ElementName = elementName,
                MethodName = methodName,
                Values = values
            };
            Send(packet);
        }

        readonly List<object> SetPropertyAggregator = new List<object>();
        bool fSetPropertyAggregatorInProgress = false;

        /// <summary>
        /// While buffering, every packet is held back, including load, show and unload packets, not
        /// just SetProperty ones, and their order is kept.
        /// </summary>
        public override void Send(object packet)
        {
            if (fSetPropertyAggregatorInProgress)
                SetPropertyAggregator.Add(packet);
            else
                base.Send(packet);
        }

        public void BeginSetProperties()
        {
            // Clearing only when no batch is open lets nested Begin calls keep adding to the same
            // batch, which one EndSetProperties then sends.
            if (!fSetPropertyAggregatorInProgress)
                SetPropertyAggregator.Clear();
            fSetPropertyAggregatorInProgress = true;
        }

        public void EndSetProperties()
        {
            fSetPropertyAggregatorInProgress = false;
            // The flag is cleared first so this Send reaches the base class instead of adding the
            // list to itself; the next BeginSetProperties clears this same list instance.
            Send(SetPropertyAggregator);
        }


        public Packets.RenderLayoutsOnDiskPacket AvailableRenderLayous { get; set; } = new RenderLayoutsOnDiskPacket();

        protected override void OnObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            base.OnObjectReceived(sender, e);
            if (e.Object is RenderLayoutsOnDiskPacket)
            {
                OnRenderLayoutsOnDiskPacket(e.Object as RenderLayoutsOnDiskPacket);
            }
        }

        private void OnRenderLayoutsOnDiskPacket(RenderLayoutsOnDiskPacket obj)
        {
            AvailableRenderLayous = obj;
        }
    }
}
