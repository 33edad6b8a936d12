/*
 * Handles line-based text commands from TCP clients and maps them onto the same RenderManager
 * calls as the packet channel. Each received line is run on the dispatcher thread before the base
 * handler sees it. A line can hold several commands separated by the EOT character (\x04), and
 * each command is split on the literal "<SPLIT>" into a name followed by its arguments. Names are
 * matched case-insensitively. A command with too few arguments logs a warning, and an unknown name
 * is ignored. No reply is ever sent back.
 */
using System;
using System.Windows.Threading;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Logging;
using ScreensServer.Presentation;
using Screens.Exchange.Packets;

namespace ScreensServer.Communication
{
  public class TextClientsCommunication : evdaro.Communication.Communication
  {
    #region Fields

    /// <summary>
    /// Target of every text command and the source of the logger and the sequence dispatcher.
    /// </summary>
    private RenderManager mRenderManager;

    #endregion

    #region Construction

    public TextClientsCommunication(RenderManager renderManager, Dispatcher dispatcher, CommunicationSettings settings)
      : base(dispatcher.AsSynchronizeInvoke(), settings)
    {
      mRenderManager = renderManager;
    }

    #endregion

    #region Non-public functions

    protected override void OnClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
    {
      base.OnClientConnectionStateChanged(sender, e);

      if (e.ClientState != enumConnectionState.Connected)
      {
        mRenderManager.Logger.Log(LogTypes.Information, string.Format("Connection with text client '{0}' closed.", e.Client.RemoteEndpoint), null);
      }
      else
      {
        mRenderManager.Logger.Log(LogTypes.Information, string.Format("New connection with text client '{0}'.", e.Client.RemoteEndpoint), null);
      }
    }

    protected override void OnLineReceived(object sender, LineReceivedEventArgs e)
    {
      var dummy = e;
      // The command runs synchronously on the dispatcher thread before the base class is told the
      // line arrived.
      synchronizationObject.Invoke(new Action(() => PacketReceived(dummy.Line)), null);
      base.OnLineReceived(sender, dummy);
    }

    private void PacketReceived(string packet)
    {
      /*simple methods
      ShowLayout - layoutName
      LoadLayout - layoutName - filename
      LoadAndShowLayout - layoutName - filename
      UnloadLayout - layoutName
      */

      //an array of packets
      foreach (var commandString in packet.Split('\x04'))
      {
        // For example, "ShowLayout<SPLIT>intro.xaml" gives ["ShowLayout", "intro.xaml"]; Split
        // always returns at least one element, so parts[0] exists.
        var parts = commandString.Split(new[] { "<SPLIT>" }, StringSplitOptions.None);

        // ToLower makes "LoadLayout" and "LOADLAYOUT" match the same branch.
        var command = parts[0].ToLower();

        if (command == "loadlayout")
        {
          LoadLayout(parts, false);
        }
        if (command == "loadandshowlayout")
        {
          LoadLayout(parts, true);
          continue;
        }
        if (command == "showlayout")
        {
          ShowLayout(parts);
          continue;
        }
        if (command == "setpropertypacket")
        {
          SetProperty(parts);
          continue;
        }
        if (command == "callmethodpacket")
        {
          CallMethod(parts);
          continue;
        }
        if (command == "unloadalllayoutspacket")
        {
          UnloadAllLayouts(parts);
          continue;
        }
        if (command == "unloadlayoutpacket")
        {
          UnloadLayout(parts);
        }
      }
    }

    private void UnloadAllLayouts(string[] parts)
    {
      mRenderManager.RenderScreenCanvas(null);
    }

    private void UnloadLayout(string[] parts)
    {
      // parts[1] carries the file name of the layout to close.
      if (parts.Length >= 2)
      {
        var filename = parts[1];

        // An empty name, as in "unloadlayoutpacket<SPLIT>", clears the whole canvas.
        if (string.IsNullOrEmpty(filename))
        {
          mRenderManager.RenderScreenCanvas(null);
          return;
        }

        var viewModel = mRenderManager.GetLayout(filename);
        if (viewModel == null)
        {
          mRenderManager.Logger.Log(LogTypes.Warning, "Layout '" + filename + "' has not been removed, as it is not present in the background.", null);
          return;
        }
        viewModel.Close();
      }
      else
      {
        mRenderManager.Logger.Log(LogTypes.Warning, string.Format("Got illegal parameters for command '{0}'.", parts[0]), null);
      }
    }

    private void SetProperty(string[] parts)
    {
      // Needs the command name, context, property, value and at least one name.
      if (parts.Length >= 5)
      {
        var context = parts[1];

        var property = parts[2];
        var value = parts[3];
        // Every part from index 4 on is a name, so
        // "setpropertypacket<SPLIT>ctx<SPLIT>Text<SPLIT>Hi<SPLIT>a<SPLIT>b" gives names ["a",
        // "b"].
        var names = new string[parts.Length - 4];
        Array.Copy(parts, 4, names, 0, names.Length);
        mRenderManager.SetProperty(context, property, value, names);
      }
      else
      {
        mRenderManager.Logger.Log(LogTypes.Warning, string.Format("Got illegal parameters for command '{0}'.", parts[0]), null);
      }
    }

    private void CallMethod(string[] parts)
    {
      // Unlike SetProperty, only parts[4] is used as the names string, and any parts after it are
      // ignored.
      if (parts.Length >= 5)
      {
        var context = parts[1];

        var method = parts[2];
        var parameters = parts[3];
        var names = parts[4];

        mRenderManager.CallMethods(context, method, parameters, names);
      }
      else
      {
        mRenderManager.Logger.Log(LogTypes.Warning, string.Format("Got illegal parameters for command '{0}'.", parts[0]), null);
      }
    }

    private void ShowLayout(string[] parts)
    {
      if (parts.Length >= 2)
      {
        var fileName = parts[1];
        // Text clients cannot choose the transition; it is always on.
        mRenderManager.ShowLayout(fileName, true);
      }
      else
      {
        mRenderManager.Logger.Log(LogTypes.Warning, string.Format("Got illegal parameters for command '{0}'.", parts[0]), null);
      }
    }

    private void LoadLayout(string[] parts, bool showAfterLoad)
    {
      // parts[1] is the unique name and parts[2] is the file name; the layout is shown by file
      // name.
      if (parts.Length >= 3)
      {
        var uniqueName = parts[1];
        var fileName = parts[2];
        // The running sequence is stopped so it does not replace the layout loaded here.
        mRenderManager.mSequenceDispatcher.StopSequence();
        mRenderManager.LoadFullScreenLayout(uniqueName, fileName, false);
        if (showAfterLoad)
        {
          mRenderManager.ShowLayout(fileName, true);
        }
      }
      else
      {
        mRenderManager.Logger.Log(LogTypes.Warning, string.Format("Got illegal parameters for command '{0}'.", parts[0]), null);
      }
    }

    #endregion
  }
}
