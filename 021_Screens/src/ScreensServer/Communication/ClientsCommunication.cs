/*
 * Receives packet objects from TCP clients and turns each one into a call on the RenderManager.
 * Every received object is marshalled onto the dispatcher thread before it is handled, so all
 * rendering work runs there. A packet that is a List<object> is unpacked recursively in order.
 * Each other packet goes through a type chain, and a type the chain does not know is dropped
 * without a log entry. Most packets give no reply; only a new connection and a request for the
 * layouts on disk cause a packet to be sent back to that client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Threading;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Communication.Tcp;
using evdaro.Logging;
using ScreensServer.Presentation;
using Screens.Exchange.Packets;

namespace ScreensServer.Communication
{
  public class ClientsCommunication : evdaro.Communication.Communication
  {
    #region Fields

    /// <summary>
    /// Target of every handled packet; also supplies the logger, the sequence dispatcher and the
    /// preview packet.
    /// </summary>
    private RenderManager mRenderManager;

    #endregion

    #region Construction

    /// <summary>
    /// The dispatcher becomes the base class's synchronizer, which OnObjectReceived uses to run
    /// handlers on the UI thread.
    /// </summary>
    public ClientsCommunication(RenderManager renderManager, Dispatcher dispatcher, CommunicationSettings settings)
      : base(dispatcher.AsSynchronizeInvoke(), settings)
    {
      mRenderManager = renderManager;
    }

    #endregion

    #region Non-public functions

    protected override void OnClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
    {
      base.OnClientConnectionStateChanged(sender, e);

      // Any state other than Connected is treated as a closed connection and is only logged.
      if (e.ClientState != enumConnectionState.Connected)
      {
        mRenderManager.Logger.Log(LogTypes.Information, string.Format("Actual connection with client '{0}' closed.", e.Client.RemoteEndpoint), null);
      }
      else
      {
        //force sending preview to newly connected client
        var previewLayoutsPacket = mRenderManager.PreparePreviewPacket();
        // The preview goes out at once, so a new client does not wait for the next run of the
        // periodic preview loop.
        e.Client.Send(previewLayoutsPacket);
        mRenderManager.Logger.Log(LogTypes.Information, string.Format("New connection with client '{0}'.", e.Client.RemoteEndpoint), null);
      }
    }

    protected override void OnObjectReceived(object sender, ObjectReceivedEventArgs e)
    {
      // The event args are copied to a local so the lambda below captures that reference for the
      // call.
      var dummy = e;
      base.OnObjectReceived(sender, dummy);
      // ISynchronizeInvoke.Invoke blocks the receiving thread until PacketReceived has finished on
      // the dispatcher thread.
      synchronizationObject.Invoke(new Action(() => PacketReceived(dummy.Client, dummy.Object)), null);
    }

    /// <summary>
    /// Resolves a packet by its runtime type; the first branch that matches wins.
    /// </summary>
    private void PacketReceived(TcpServerClient client, object packet)
    {
      //an array of packets
      {
        var packets = packet as List<object>;
        if (packets != null)
        {
          // Nested lists are flattened depth first, so a batch [A, [B, C]] runs A, B, C in that
          // order.
          foreach (var innerPacket in packet as List<object>)
          {
            PacketReceived(client, innerPacket);
          }
          return;
        }
      }

      //normal package
      {
        // Tested ahead of the general chain; the packet is passed on as a LoadLayoutPacket with
        // showing turned on.
        var loadAndShowLayoutPacket = packet as LoadAndShowLayoutPacket;
        if (loadAndShowLayoutPacket != null)
        {
          LoadLayout(packet as LoadLayoutPacket, true);
          return;
        }
      }

      if (packet is LoadLayoutPacket)
      {
        LoadLayout(packet as LoadLayoutPacket, false);
      }
      else if (packet is ShowLayoutPacket)
      {
        ShowLayout((packet as ShowLayoutPacket).FileName, (packet as ShowLayoutPacket).UseTransition);
      }
      else if (packet is SetPropertyPacket)
      {
        SetProperty((packet as SetPropertyPacket));
      }
      else if (packet is SetDataContextPropertyPacket)
      {
        SetDataContextProperty(packet as SetDataContextPropertyPacket);
      }
      else if (packet is CallMethodPacket)
      {
        CallMethod(packet as CallMethodPacket);
      }
      else if (packet is ChangeBrightnessPacket)
      {
        ChangeBrightness(packet as ChangeBrightnessPacket);
      }
      else if (packet is UnloadAllLayoutsPacket)
      {
        UnloadAllLayouts();
      }
      else if (packet is UnloadLayoutPacket)
      {
        UnloadLayout(packet as UnloadLayoutPacket);
      }
      else if (packet is SequencePacket)
      {
        Sequence(packet as SequencePacket);
      }
      else if (packet is RequestRenderLayoutsOnDiskPacket)
      {
        // Only this request uses the sender, because the reply goes back to the client that asked.
        RequestRenderLayoutsOnDisk(client, packet as RequestRenderLayoutsOnDiskPacket);
      }
    }

    private void SetDataContextProperty(SetDataContextPropertyPacket packet)
    {
      mRenderManager.SetDataContextProperty(packet);
    }

    private void RequestRenderLayoutsOnDisk(TcpServerClient receiver, RequestRenderLayoutsOnDiskPacket packet)
    {
      var renderLayoutsOnDiskPacket = mRenderManager.CreateRenderLayoutsOnDiskPacket();
      receiver.Send(renderLayoutsOnDiskPacket);
    }

    private void Sequence(SequencePacket packet)
    {
      // ToList hands the dispatcher its own list, so StopSequence's Clear leaves the packet's
      // collection untouched.
      mRenderManager.mSequenceDispatcher.RunSequence(packet.SequenceName, packet.Layouts.ToList());
    }

    private void UnloadLayout(UnloadLayoutPacket packet)
    {
      // An empty or null file name clears the whole canvas, the same as UnloadAllLayouts.
      if (string.IsNullOrEmpty(packet.FileName))
      {
        mRenderManager.RenderScreenCanvas(null);
      }
      else
      {
        // A name that is not loaded is logged as a warning and nothing is closed.
        var viewModel = mRenderManager.GetLayout(packet.FileName);
        if (viewModel == null)
        {
          mRenderManager.Logger.Log(LogTypes.Warning, "Layout '" + packet.FileName + "' has not been removed, as it is not present in the background.", null);
          return;
        }
        viewModel.Close();
      }
    }

    private void UnloadAllLayouts()
    {
      mRenderManager.RenderScreenCanvas(null);
    }

    private void ChangeBrightness(ChangeBrightnessPacket packet)
    {
      mRenderManager.SetBrightness(packet.Brightness);
    }

    private void SetProperty(SetPropertyPacket packet)
    {
      mRenderManager.SetProperty(packet);
    }

    private void CallMethod(CallMethodPacket packet)
    {
      mRenderManager.CallMethods(packet);
    }

    private void ShowLayout(string fileName, bool useTransition)
    {
      mRenderManager.ShowLayout(fileName, useTransition);
    }

    private void LoadLayout(LoadLayoutPacket packet, bool showAfterLoad)
    {
      // The running sequence is stopped first; otherwise its thread would soon load its next
      // layout over this one.
      mRenderManager.mSequenceDispatcher.StopSequence();
      mRenderManager.LoadFullScreenLayout(packet.UniqueName, packet.FileName, false);
      if (showAfterLoad)
      {
        // The layout is shown by file name, not by its unique name, and always with a transition.
        mRenderManager.ShowLayout(packet.FileName, true);
      }
    }

    #endregion
  }
}
