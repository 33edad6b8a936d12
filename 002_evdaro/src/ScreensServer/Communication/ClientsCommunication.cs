/*
 * Receives packets from TCP clients of the screens server and turns each one into a call on the
 * render manager. Preview requests are answered straight away on the receiving path. Every other
 * packet goes through ReceivedObject, which queues objects between begin and end batch markers,
 * unpacks lists and batch packets recursively, and hands single packets to the render manager
 * through Invoke. Batch state is one flag and one list on the instance, shared by all connected
 * clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Communication.Tcp;
using evdaro.Logging;
using Screens.Exchange.Packets;
using ScreensInternals.Localization;
using ScreensServer.Presentation;

namespace ScreensServer.Communication
{
    /// <summary>
    /// Server-side communication object that connects the network layer to an IRenderManager.
    /// </summary>
    public class ClientsCommunication : evdaro.Communication.Communication
    {
        private readonly IRenderManager _renderManager;
        /// <summary>
        /// True between a BeginBatchPacket and the next EndBatchPacket. A second BeginBatchPacket
        /// does not nest, so the first EndBatchPacket ends the batch.
        /// </summary>
        private bool receivingBatch;
        /// <summary>
        /// Objects held back while receivingBatch is set, kept in arrival order and replayed on
        /// EndBatchPacket.
        /// </summary>
        private readonly List<object> batchObjects = new List<object>();

        public ClientsCommunication(IRenderManager renderManager, System.Windows.Threading.Dispatcher dispatcher, CommunicationSettings settings)
            : base(null, settings)
        {
            // A mode of None is replaced by Binary on the passed settings object after the base
            // constructor has run.
            if (settings.SerializationMode == StreamSerializationModes.None)
                settings.SerializationMode = StreamSerializationModes.Binary;
            _renderManager = renderManager;
        }
        protected override void OnDeserializationException(object sender, DeserializationExceptionEventArgs e)
        {
            _renderManager.Log.Log(LogTypes.Error, Strings.TCPDeserializationError);
            base.OnDeserializationException(sender, e);
        }

        protected override void OnClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            base.OnClientConnectionStateChanged(sender, e);
            // Every state other than Connected is logged as a disconnect.
            if(e.ConnectionState == enumConnectionState.Connected)
                _renderManager.Log.Log(evdaro.Logging.LogTypes.Information, $"{Strings.ClientConnected} {e.Client.RemoteEndpoint}");
            else
                _renderManager.Log.Log(evdaro.Logging.LogTypes.Information, $"{Strings.ClientDisconnected} {e.Client.RemoteEndpoint}");
        }

        protected override void OnObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            base.OnObjectReceived(sender, e);

            // A preview request is answered with a screenshot packet sent back to the same client,
            // without going through Invoke or batching.
            if (e.Object is RequestPreviewPacket)
            {
                var preview = _renderManager.GetScreenshotPacket();
                e.TcpServerClient.Send(preview);
                return;
            }

            ReceivedObject(e.TcpServerClient, e.Object);
        }

        /// <summary>
        /// Routes one object, calling itself for the contents of batches, lists and batch packets.
        /// Example: Begin, A, B, End gives two queued objects, then A and B are routed in that
        /// order when End arrives. The catch logs exceptions from the unpacking and any that Invoke
        /// passes back.
        /// </summary>
        private void ReceivedObject(TcpServerClient client, object objectReceived)
        {
            try
            {
                if (objectReceived is BeginBatchPacket)
                {
                    receivingBatch = true;
                    return;
                }

                if (objectReceived is EndBatchPacket)
                {
                    // The flag is cleared before the replay so the replayed objects are dispatched
                    // instead of being queued again.
                    receivingBatch = false;
                    foreach (var objectReceive in batchObjects)
                        ReceivedObject(client, objectReceive);
                    // Cleared only after the replay, so the list is not changed while the foreach
                    // walks it.
                    batchObjects.Clear();
                    return;
                }

                // While batching, lists and batch packets are queued whole and unpacked only on
                // replay.
                if (receivingBatch)
                {
                    batchObjects.Add(objectReceived);
                    return;
                }

                if (objectReceived is List<object> packets)
                {
                    foreach (var packet in packets)
                        ReceivedObject(client, packet);
                    return;
                }

                if (objectReceived is BatchPacket batchPacket)
                {
                    foreach (var packet in batchPacket.Packets)
                        ReceivedObject(client, packet);

                    return;
                }

                // Single packets are handled inside the render manager's Invoke. A type that
                // matches none of the checks below is ignored.
                _renderManager.Invoke(() =>
                {
                    if (objectReceived is LoadAndShowLayoutPacket)
                    {
                        // A LoadAndShowLayoutPacket is loaded and then shown as the only layout.
                        LoadLayout(objectReceived as LoadLayoutPacket, true);
                        return;
                    }

                    if (objectReceived is LoadLayoutPacket loadLayout)
                    {
                        LoadLayout(objectReceived as LoadLayoutPacket, false);
                        return;
                    }

                    if (objectReceived is ShowLayoutPacket showLayout)
                    {
                        ShowLayout(showLayout.LayoutName, showLayout.ShouldBeOnlyLayout);
                        return;
                    }

                    if (objectReceived is SetPropertyPacket property)
                    {
                        SetProperty(property);
                        return;
                    }

                    if (objectReceived is SetDataContextPropertyPacket dataProperty)
                    {
                        SetDataProperty(dataProperty);
                        return;
                    }

                    if (objectReceived is CallMethodPacket method)
                    {
                        CallMethod(method);
                        return;
                    }

                    if (objectReceived is ChangeBrightnessPacket brightness)
                    {
                        BrightnessScreen(brightness);
                        return;
                    }

                    if (objectReceived is UnloadAllLayoutsPacket)
                    {
                        UnloadAllLayouts();
                        return;
                    }

                    if (objectReceived is UnloadLayoutPacket unloadLayout)
                    {
                        UnloadLayout(unloadLayout);
                        return;
                    }

                    if (objectReceived is SequencePacket sequence)
                    {
                        Sequece(sequence);
                        return;
                    }

                    if (objectReceived is RequestRenderLayoutsOnDiskPacket)
                    {
                        // The list of layouts on disk is sent back only to the client that asked.
                        RequestRenderLayoutsOnDisk(client, objectReceived as RequestRenderLayoutsOnDiskPacket);
                        return;
                    }
                });
            }
            catch (Exception e)
            {
                _renderManager.Log.Log("Exception:", e);
            }
        }

        private void BrightnessScreen(ChangeBrightnessPacket brightness)
        {
            _renderManager.ChangeBrightness(brightness.Brightness);
        }

        private void SetProperty(SetPropertyPacket packet)
        {
            _renderManager.SetProperty(packet);
        }

        private void CallMethod(CallMethodPacket packet)
        {
            _renderManager.CallMethod(packet);
        }

        private void ShowLayout(string layoutName, bool isOnlyLayout)
        {
            _renderManager.ShowLayout(layoutName, isOnlyLayout);
        }

        /// <summary>
        /// StopSequence runs before every load, including load-and-show. With andShow the layout is
        /// shown as the only layout.
        /// </summary>
        private void LoadLayout(LoadLayoutPacket packet, bool andShow)
        {
            _renderManager.StopSequence();
            _renderManager.LoadLayout(packet.Filename, packet.LayoutName);
            if (andShow)
            {
                _renderManager.ShowLayout(packet.LayoutName, true);
            }
        }

        private void UnloadLayout(UnloadLayoutPacket packet)
        {
            // A null or empty LayoutName unloads every layout. A named unload that returns false
            // only logs a warning with the name.
            if (!string.IsNullOrEmpty(packet.LayoutName))
            {
                if (!_renderManager.UnloadLayout(packet.LayoutName))
                    _renderManager.Log.Log(LogTypes.Warning, "возможно отсутсвует " + packet.LayoutName + " в layouts");
                return;
            }

            _renderManager.UnloadAllLayouts();
        }

        private void UnloadAllLayouts()
        {
            _renderManager.UnloadAllLayouts();
        }
    

        private void SetDataProperty(SetDataContextPropertyPacket packet)
        {
            _renderManager.OnSetDataContextProperty(packet);
        }

        private void RequestRenderLayoutsOnDisk(TcpServerClient client, RequestRenderLayoutsOnDiskPacket packet)
        {
            var available = _renderManager.GetAvailableRenderLayoutsOnDisk();
            client.Send(available);
        }


        private void Sequece(SequencePacket sequencePacket)
        {
            // ToList passes the render manager a new list built from the packet's layouts.
            _renderManager.RunSequence(sequencePacket.SequenceName, sequencePacket.Layouts.ToList());
        }
    }
}
