/*
 * Code-behind for the window that renders the layouts. It counts Finished events on the current
 * layout, which SequenceDispatcher uses to decide when to move on. The window can be dragged with
 * the mouse, and each new position is written back to the settings. It can close only through
 * CloseFromApplication. SetPositionAndSize sizes the window from the settings and sizes the render
 * grid from the preview or cut packet.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using evdaro.Assorted;
using Screens.Exchange.Packets;

namespace ScreensServer.Presentation
{
    /// <summary>
    ///     Interaction logic for RenderWindow.xaml
    /// </summary>
    public partial class RenderWindow
    {
        private readonly RenderManager _renderManager;
        /// <summary>
        /// Set only by CloseFromApplication. While false, RenderWindow_OnClosing cancels every
        /// close.
        /// </summary>
        private bool _closeFromApplication;

        public RenderWindow(RenderManager renderManager)
        {
            _renderManager = renderManager;
            InitializeComponent();
            Finished += RenderWindow_Finished;
            if (!renderManager.Settings.HideMouseCursor)
                return;
            Cursor = Cursors.None;
        }

        /// <summary>
        /// Increments CountFinished on the layout that is current when the event arrives. With no
        /// current layout the event is ignored.
        /// </summary>
        private void RenderWindow_Finished(object sender, Screens.Exchange.UserControls.FinishedRoutedEventArgs e)
        {
            var currentLayout = _renderManager.CurrentLayout;
            if (currentLayout != null)
                currentLayout.CountFinished++;
        }

        public void SetDemoMode(bool isCorrectDongleAttached)
        {
            // The demo element is hidden only when a correct dongle is attached.
            DemoElement.Visibility = isCorrectDongleAttached ? Visibility.Collapsed : Visibility.Visible;
        }

        public void CloseFromApplication()
        {
            _closeFromApplication = true;
            Close();
        }

        private void RenderWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (!_closeFromApplication)
                e.Cancel = true;
        }

        private void RenderWindow_OnInitialized(object sender, EventArgs e)
        {
            // Example: a description "Hall" and a title "Render" give "Hall – Render".
            if (!_renderManager.Settings.Description.IsNullOrEmpty())
                Title = _renderManager.Settings.Description + " – " + Title;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Cursor = Cursors.Hand;
            // DragMove throws when the left mouse button is not pressed. The catch then puts back
            // the configured cursor.
            try
            {
                DragMove();
            }
            catch (Exception)
            {
                Cursor = _renderManager.Settings.HideMouseCursor ? Cursors.None : Cursors.Arrow;
            }
        }

        private void RenderWindow_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            Cursor = _renderManager.Settings.HideMouseCursor ? Cursors.None : Cursors.Arrow;
            // The position is cast to int, which drops any fraction. A change notification is
            // raised after each of the two values.
            _renderManager.Settings.RenderScreensLeft = (int) Left;
            _renderManager.Settings.OnPropertyChanged(nameof(RenderManagerSettings.RenderScreensLeft));
            _renderManager.Settings.RenderScreensTop = (int) Top;
            _renderManager.Settings.OnPropertyChanged(nameof(RenderManagerSettings.RenderScreensTop));
        }

        public void SetPositionAndSize()
        {
            Left = _renderManager.Settings.RenderScreensLeft;
            Top = _renderManager.Settings.RenderScreensTop;
            // A width or height of zero or less falls back to 1280 by 720.
            Width = _renderManager.Settings.RenderScreenWidth > 0 ? _renderManager.Settings.RenderScreenWidth : 1280;
            Height = _renderManager.Settings.RenderScreenHeight > 0 ? _renderManager.Settings.RenderScreenHeight : 720;
            RenderGrid.Width = Width;
            RenderGrid.Height = Height;
            
            
            if (_renderManager.PreviewPacket != null && _renderManager.PreviewPacket.FrameWidth > 0 && _renderManager.PreviewPacket.FrameHeight > 0)
            {
                RenderGrid.Width = _renderManager.PreviewPacket.FrameWidth;
                RenderGrid.Height = _renderManager.PreviewPacket.FrameHeight;
            }
            
            // The cut packet is applied last, so it wins. Example: preview 1920x1080 and cut
            // 1024x768 give a grid of 1024x768.
            if (_renderManager.CutPacket != null && _renderManager.CutPacket.FrameWidth > 0 && _renderManager.CutPacket.FrameHeight > 0 )
            {
                RenderGrid.Width = _renderManager.CutPacket.FrameWidth;
                RenderGrid.Height = _renderManager.CutPacket.FrameHeight;
            }
        }
    }
}
