/*
 * Plays a named sequence of layouts on a background thread that polls every 100 ms. RunSequence
 * and Stop only swap the layout list and the current layout. The thread reads them and decides
 * when to load the next layout. It moves on after a layout's SecondsElapsed, counted from the
 * current layout's schedule time, or after its CountFinished, counted by RenderWindow. Loading
 * runs on the render manager's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using evdaro.Assorted;
using Screens.Exchange.Packets;
using ScreensInternals.Localization;

namespace ScreensServer.Presentation
{
    public class SequenceDispatcher
    {
        private readonly RenderManager _renderManager;
        /// <summary>
        /// Starts empty, so the polling thread sees a count of zero until RunSequence sets a list.
        /// </summary>
        private List<SequenceLayout> _currentLayouts = new List<SequenceLayout>();
        private SequenceLayout _currentSequenceLayout;
        private string _sequenceName;

        public SequenceDispatcher(RenderManager renderManager)
        {
            _renderManager = renderManager;
            // The thread starts in the constructor and runs for the life of the process. As a
            // background thread it does not keep the process alive.
            var thread = new Thread(SequenceThread);
            thread.IsBackground = true;
            thread.Start();
        }

        public List<SequenceLayout> CurrentLayouts
        {
            get => _currentLayouts;
            set => _currentLayouts = value;
        }

        public SequenceLayout CurrentSequenceLayout
        {
            get => _currentSequenceLayout;
            set => _currentSequenceLayout = value;
        }

        public void RunSequence(string sequenceName, List<SequenceLayout> layouts)
        {
            _sequenceName = sequenceName;
            CurrentLayouts = layouts;
            // Clearing the current layout makes the next poll load layouts[0].
            CurrentSequenceLayout = null;
            _renderManager.Log.Log(evdaro.Logging.LogTypes.Information,
                StringExtensions.Format(Strings.SequenceStarted, sequenceName));
        }

        private void SequenceThread()
        {
            while (true)
            {
                // Stop and RunSequence change the list and the layout on the UI thread, so both
                // are read once.
                var layouts = CurrentLayouts;
                var current = CurrentSequenceLayout;
                if (layouts.Count > 0)
                {
                    if (current == null)
                    {
                        LoadSequenceLayout(layouts[0]);
                    }
                    else if (current.SecondsElapsed != null && DateTime.Now.Subtract(_renderManager.CurrentLayout._scheduleTime).TotalSeconds > current.SecondsElapsed)
                    {
                        LoadSequenceLayout(layouts.Next(current, true, true));
                    }
                    else if (current.CountFinished != null && _renderManager.CurrentLayout.CountFinished >= current.CountFinished)
                    {
                        LoadSequenceLayout(layouts.Next(current, true, true));
                    }
                }

                Thread.Sleep(100);
            }
        }

        private void LoadSequenceLayout(SequenceLayout layoutPacket)
        {
            // Set before the synchronous Invoke, so the thread's next pass compares against this
            // layout.
            CurrentSequenceLayout = layoutPacket;
            _renderManager.Dispatcher.Invoke((() =>
            {
                // The order is load, apply the packet's properties, show, then call
                // UnloadAllLayouts with the new layout.
                var layout = _renderManager.LoadLayout(layoutPacket.Filename, layoutPacket.LayoutName, false);
                foreach (var property in layoutPacket.Properties)
                    layout.SetProperty(property);
                layout.ShowLayout();
                _renderManager.UnloadAllLayouts(layout);
            }));
        }

        internal void Stop()
        {
            // Acts only when a sequence layout is current. The list is replaced with a new one and
            // not cleared, so the polling thread's local reference is never changed under it.
            if (CurrentSequenceLayout != null)
            {
                CurrentLayouts = new List<SequenceLayout>();
                CurrentSequenceLayout = null;

                _renderManager.Log.Log(evdaro.Logging.LogTypes.Information,
                    StringExtensions.Format(Strings.SequenceStoped, _sequenceName));
            }
        }
    }
}
