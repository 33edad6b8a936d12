/*
 * Code-behind for the output window. Its constructor starts a background thread that broadcasts
 * preview packets to every packet client at the configured interval. The window counts finished
 * animations on the current full-screen layout, and SequenceDispatcher uses that count to decide
 * when a layout is done. The user cannot close the window; only CloseFromApplication can.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Screens.Exchange.Packets;
using Screens.Exchange.UserControls;

namespace ScreensServer.Presentation
{
  public partial class RenderWindow
  {
    #region Fields

    private readonly RenderManager mRenderManager;

    private bool mShouldClose;

    #endregion

    #region Construction

    public RenderWindow(RenderManager renderManager)
    {
      mRenderManager = renderManager;
      InitializeComponent();

      var thread = new Thread(AnimationTimerThreadBody);
      thread.IsBackground = true;
      thread.Start();

      // Each finished animation raises visibilityAttempts, which SequenceDispatcher compares with
      // a layout's AnimationCount.
      Finished += new FinishedRoutedEventHandler(AnimationFinished);
    }

    private void AnimationFinished(object d, FinishedRoutedEventArgs e)
    {
      var layout = mRenderManager.mFullScreenLayout;
      if (layout != null)
        layout.visibilityAttempts++;
    }

    private void AnimationTimerThreadBody()
    {
      // The interval is read once here, so setting it to 0 later does not stop a loop that is
      // already running.
      var previewInterval = mRenderManager.Settings.PreviewInterval;
      while (previewInterval > 0)
      {
        var previewLayoutsPacket = mRenderManager.PreparePreviewPacket();
        mRenderManager.ClientsCommunication.Send(previewLayoutsPacket);
        // The sleep reads the setting again and has a floor of 1000 ms, so a PreviewInterval of
        // 200 still waits one second.
        Thread.Sleep(Math.Max(1000, mRenderManager.Settings.PreviewInterval));
      }
    }

    #endregion

    #region Public functions

    public void SetDemoMode(bool isDongleAttached)
    {
      DemoElement.Visibility = isDongleAttached ? Visibility.Collapsed : Visibility.Visible;
    }

    public void CloseFromApplication()
    {
      mShouldClose = true;
      Close();
    }

    private void RenderWindow_OnClosing(object sender, CancelEventArgs e)
    {
      // Any close not started by CloseFromApplication is cancelled, so the window stays open.
      if (!mShouldClose)
      {
        e.Cancel = true;
      }
    }

    #endregion
  }
}
