/*
 * Plays a list of layouts in turn on the full-screen output. A background thread polls every 100
 * ms under a lock. When a sequence starts, it loads the first layout. It moves to the next layout
 * once the current one has been shown longer than its Duration in seconds, or has finished its
 * animations AnimationCount times. Loading is queued to the UI dispatcher, so the polling thread
 * never waits for it. RunSequence replaces the list, and StopSequence empties it so the loop goes
 * idle.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using evdaro.Assorted;
using evdaro.Logging;
using Screens.Exchange;
using Screens.Exchange.Packets;

namespace ScreensServer.Presentation
{
  public class SequenceDispatcher
  {
    #region Fields

    private readonly RenderManager mRenderManager;
    private List<SequenceLayout> mCurrentLayouts = new List<SequenceLayout>();

    private SequenceLayout mCurrentSequenceLayout;
    private string mSequenceName;
    /// <summary>
    /// Guards the layout list, the current layout and the sequence name between the polling thread
    /// and callers.
    /// </summary>
    private readonly object mLock = new object();
    /// <summary>
    /// Set on the UI thread once loading is complete, and read by the polling thread without the
    /// lock, which is why it is volatile.
    /// </summary>
    private volatile SequenceLayout mLoadedSequenceLayout;

    #endregion

    #region Construction

    public SequenceDispatcher(RenderManager renderManager)
    {
      mRenderManager = renderManager;

      var thread = new Thread(SequenceDispatchThreadBody);
      thread.IsBackground = true;
      thread.Start();
    }

    #endregion

    #region Public properties

    public List<SequenceLayout> CurrentLayouts
    {
      get { return mCurrentLayouts; }
      set { mCurrentLayouts = value; }
    }

    public SequenceLayout CurrentSequenceLayout
    {
      get { return mCurrentSequenceLayout; }
      set { mCurrentSequenceLayout = value; }
    }

    #endregion

    #region Public functions

    public void RunSequence(string sequenceName, List<SequenceLayout> layouts)
    {
      lock (mLock)
      {
      mSequenceName = sequenceName;

      CurrentLayouts = layouts;
      // Resetting the current layout makes the next poll start from the first layout in the new
      // list.
      CurrentSequenceLayout = null;
      }
      mRenderManager.Logger.Log(LogTypes.Information, string.Format("Sequence '{0}' started.", sequenceName), null);
    }

    #endregion

    #region Non-public functions

    private void SequenceDispatchThreadBody()
    {
      while (true)
      {
        lock (mLock)
        {
        var nrCurrentLayouts = CurrentLayouts.Count;
        if (nrCurrentLayouts > 0)
        {
          if (CurrentSequenceLayout == null)
          {
            ActualShowSequenceLayout(CurrentLayouts[0]);
          }
          else
          {
            var isFinished = false;
            var fullScreenLayout = mRenderManager.mFullScreenLayout;
            // Timing counts only after the queued load has finished; before then, fullScreenLayout
            // may still be the previous layout.
            var isLoaded = fullScreenLayout != null && mLoadedSequenceLayout == CurrentSequenceLayout;

            var duration = CurrentSequenceLayout.Duration;
            if (isLoaded && duration.HasValue)
            {
              // With Duration 10 and shownAt 12 seconds ago, elapsed is 12, which is greater than
              // 10, so the sequence moves on.
              var elapsed = (DateTime.Now - fullScreenLayout.shownAt).TotalSeconds;
              isFinished = elapsed > duration.Value;
            }

            if (isLoaded && !isFinished)
            {
              var animationCount = CurrentSequenceLayout.AnimationCount;
              if (animationCount.HasValue)
              {
                // Checked only if the duration has not already ended the layout.
                isFinished = fullScreenLayout.visibilityAttempts >= animationCount.Value;
              }
            }

            if (isFinished)
            {
              // Next picks the layout that follows the current one in the list.
              ActualShowSequenceLayout(CurrentLayouts.Next(CurrentSequenceLayout, true, true));
            }
          }
        }

        }
        Thread.Sleep(100);
      }
    }

    private void ActualShowSequenceLayout(SequenceLayout sequenceLayout)
    {
      CurrentSequenceLayout = sequenceLayout;
      // Cleared first so the polling thread treats the layout as not yet loaded until the
      // dispatcher work sets it again.
      mLoadedSequenceLayout = null;
      // BeginInvoke queues the load and returns at once, so the lock is not held while the layout
      // loads.
      mRenderManager.dispatcher.BeginInvoke(new Action(() =>
        {
          var fullScreenLayout = mRenderManager.LoadFullScreenLayout(sequenceLayout.UniqueName, sequenceLayout.FileName, false);
          foreach (var modifier in sequenceLayout.SetPropertyPackets)
          {
            fullScreenLayout.Modify(modifier);
          }
          fullScreenLayout.BeginAnimation();
          mRenderManager.RenderScreenCanvas(fullScreenLayout);
          // Set last, after the layout is on the canvas, so timing starts only once it is visible.
          mLoadedSequenceLayout = sequenceLayout;
        }), null);
    }

    internal void StopSequence()
    {
      lock (mLock)
      {
      CurrentLayouts.Clear();
      // The stop is logged only if a layout was actually playing.
      if (CurrentSequenceLayout != null)
      {
        CurrentSequenceLayout = null;
        mRenderManager.Logger.Log(LogTypes.Information, string.Format("Sequence '{0}' stopped.", mSequenceName), null);
      }
      }
    }

    #endregion
  }
}
