using System;
using System.Collections.Generic;
using evdaro.Logging;
using Screens.Exchange.Packets;

namespace ScreensServer.Presentation
{
    /// <summary>
    /// What the client ports ask of the render manager, in types free of WPF, so the ports and
    /// their protocol also load where WPF does not (the tests under Mono).
    /// </summary>
    public interface IRenderManager
    {
        Logging Log { get; }
        /// <summary>Runs the action on the thread of the output window and waits for it.</summary>
        void Invoke(Action action);
        void LoadLayout(string xamlFilename, string uniqueName);
        void ShowLayout(string uniqueName, bool shouldBeOnlyLayout);
        /// <summary>False when no layout has the name.</summary>
        bool UnloadLayout(string uniqueName);
        void UnloadAllLayouts();
        void SetProperty(SetPropertyPacket packet);
        void OnSetProperty(string layoutName, string elementName, string propertyName, object value);
        void CallMethod(CallMethodPacket packet);
        void OnCallMethod(string layoutName, string elementName, string methodName, string[] values);
        void OnSetDataContextProperty(SetDataContextPropertyPacket packet);
        void ChangeBrightness(int brightness);
        void RunSequence(string sequenceName, List<SequenceLayout> layouts);
        void StopSequence();
        RenderLayoutsOnDiskPacket GetAvailableRenderLayoutsOnDisk();
        PreviewPacket GetScreenshotPacket();
    }
}
