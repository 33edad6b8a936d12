/*
 * Turns an existing TextBlock, Label or primitive StatusBarItem into a live indicator of an
 * AlgeTimy's USB state. The element's text at construction becomes the base label. When USB is
 * off, Refresh disables the element and restores that label; otherwise it applies the connected or
 * disconnected brush and appends the device count. A right-click opens a context menu whose single
 * item opens a TimyUsbTestWindow for the device. Connection-state events trigger Refresh, which
 * runs through the element's Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.Communication.Timing.Usb.Wpf
{
    public class StatusBarItem
    {
        /// <summary>
        /// Captured once at construction, and every refresh builds on it, so text set on the
        /// element later is overwritten.
        /// </summary>
        private string initialText;
        private AlgeTimy timy;
        private FrameworkElement element;
        private ContextMenu ctxtMenu;

        private System.Windows.Media.Brush connectedBrush;
        private System.Windows.Media.Brush connectingBrush;
        private System.Windows.Media.Brush disconnectedBrush;

        /// <summary>
        /// The chained constructor first captures the text and hooks the mouse handler. This one
        /// then stores the device, subscribes to its events and draws the initial state.
        /// </summary>
        public StatusBarItem(AlgeTimy timy, FrameworkElement element)
            : this(element)
        {
            this.timy = timy;
            this.InitializeColors();
            timy.DeviceConnectionStateChanged += timy_DeviceConnectionStateChanged;
            Refresh();
        }

        public StatusBarItem(FrameworkElement element)
        {
            this.element = element;
            this.initialText = GetInitialText();
            InitializeColors();
            element.MouseDown += txt_MouseDown;
        }

        /// <summary>
        /// TryFindResource searches the element's resource lookup. A missing key, or a value that
        /// is not a Brush, falls back to a fixed colour.
        /// </summary>
        private void InitializeColors()
        {
            this.connectedBrush = element.TryFindResource("gpsConnected") as System.Windows.Media.Brush ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
            this.connectingBrush = element.TryFindResource("gpsConnecting") as System.Windows.Media.Brush ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Orange);
            this.disconnectedBrush = element.TryFindResource("gpsDisconnected") as System.Windows.Media.Brush ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
        }

        /// <summary>
        /// Label and primitive StatusBarItem content is turned into text with ToString. Any other
        /// element type throws NotSupportedException, so construction fails for it.
        /// </summary>
        private string GetInitialText()
        {
            if (element as TextBlock != null)
            {
                return (element as TextBlock).Text;
            }
            else if (element as System.Windows.Controls.Primitives.StatusBarItem != null)
            {
                return (element as System.Windows.Controls.Primitives.StatusBarItem).Content.ToString();
            }
            else if (element as Label != null)
            {
                return (element as Label).Content.ToString();
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        private void txt_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // The menu is attached only when the right button is pressed and is opened at
                // once, so the element has no context menu until its first right-click.
                ContextMenu menu = GetContextMenu();
                element.ContextMenu = menu;
                element.ContextMenu.IsOpen = true;
            }
        }

        private ContextMenu GetContextMenu()
        {
            // Built once and reused on later clicks, so the click handler is attached only once.
            if (this.ctxtMenu == null)
            {
                this.ctxtMenu = new ContextMenu();
                MenuItem mnuItem = new MenuItem() { Header = "Test connection" };
                mnuItem.Click += portInfoMenuItem_Click;
                ctxtMenu.Items.Add(mnuItem);
            }
            return this.ctxtMenu;
        }

        void portInfoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (timy == null)
            {
                return;
            }
            TimyUsbTestWindow window = new TimyUsbTestWindow(timy);
            window.Show();
        }

        void timy_DeviceConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            element.Dispatcher.Invoke(() => 
            {
                element.IsEnabled = timy.UsbEnabled;
                if (!timy.UsbEnabled)
                {
                    ClearBackgroundColor();
                    SetText(initialText);
                    return;
                }
                if (timy == null)
                {
                    return;
                }
                SetBackgroundColor(timy.CountConnectedDevices > 0 ? connectedBrush : disconnectedBrush);
                // Example: an initial text of "Timy" with 2 devices gives "Timy - 2 connected" on
                // the connected brush; with none it stays "Timy" on the disconnected brush.
                SetText(initialText + (timy.CountConnectedDevices > 0 ? " - " + timy.CountConnectedDevices.ToString() + " connected" : ""));
            });
            
        }

        /// <summary>
        /// Label and the primitive StatusBarItem both derive from ContentControl, and that branch
        /// is how these helpers reach them. Clearing the local value lets a style or an inherited
        /// background take effect again.
        /// </summary>
        private void ClearBackgroundColor()
        {
            if (element as TextBlock != null)
            {
                (element as TextBlock).ClearValue(TextBlock.BackgroundProperty);
            }
            else if (element as ContentControl != null)
            {
                (element as ContentControl).ClearValue(ContentControl.BackgroundProperty);
            }
        }

        private void SetBackgroundColor(System.Windows.Media.Brush brush)
        {
            if (element as TextBlock != null)
            {
                (element as TextBlock).Background = brush;
            }
            else if (element as ContentControl != null)
            {
                (element as ContentControl).Background = brush;
            }
        }

        /// <summary>
        /// Unlike the two background helpers, which do nothing for an unsupported type, this one
        /// throws.
        /// </summary>
        private void SetText(string text)
        {
            if (element as TextBlock != null)
            {
                (element as TextBlock).Text = text;
            }
            else if (element as ContentControl != null)
            {
                (element as ContentControl).Content = text;
            }
            else
            {
                throw new NotSupportedException();
            }
        }
    }
}
