using Screens.Exchange.Packets;

namespace Screens.Exchange
{
    /// <summary>
    /// Client-side handle for one loaded layout; all calls are routed through the owning
    /// ScreenClient using the layout's UniqueName.
    /// </summary>
    public class ScreensClientLayout
    {
        private ScreenClient _screensClient;

        /// <summary>
        /// Takes name and file from the packet that loaded it, so it also accepts a
        /// LoadAndShowLayoutPacket passed as the packet type.
        /// </summary>
        public ScreensClientLayout(ScreenClient screensClient, LoadLayoutPacket packet)
        {
            _screensClient = screensClient;
            UniqueName = packet.UniqueName;
            Filename = packet.Filename;
        }

        public string UniqueName { get; set; }
        public string Filename { get; set; }
        public bool IsShown { get; private set; } = false;

        public void Show(bool shouldBeOnlyVisibleLayout = true)
        {
            _screensClient.ShowLayout(UniqueName, shouldBeOnlyVisibleLayout);   // unique name, not package guid
            // IsShown is only set locally; Unload does not reset it and other layouts being shown
            // do not clear it.
            IsShown = true;
        }
        
        public void Unload()
        {
            _screensClient.UnloadLayout(this);  // unique name, not package guid
        }

        /// <summary>
        /// Batching belongs to the whole client, so ending it here sends everything queued for
        /// every layout, not only this one.
        /// </summary>
        public void EndSetProperties()
        {
            _screensClient.EndSetProperties();
        }

        public void BeginSetProperties()
        {
            _screensClient.BeginSetProperties();
        }

        public void SetProperty(string elementName, string propertyName, object value)
        {
            _screensClient.SetProperty(UniqueName, elementName, propertyName, value);   // unique name, not package guid
        }

        public void SetProperties(object obj, int maximumReflectionDepth = 2)
        {
            _screensClient.SetProperties(UniqueName, obj, maximumReflectionDepth);   // unique name, not package guid
        }

        public void CallMethod(string elementName, string methodName, params object[] values)
        {
            _screensClient.CallMethod(UniqueName, elementName, methodName, values);   // unique name, not package guid
        }

        //
        // Used internally and as such not meant to be used by developer
        //
        public void SetDataContextProperty(object value)
        {
            _screensClient.SetDataContextFromObject(UniqueName, value);   // unique name, not package guid
        }
    }
}
