/*
 * Turns an existing TextBlock, Label or WPF status-bar item into a Timy status indicator. The
 * element's text at construction is kept as the base label; when a Timy wrapper is given, the
 * start state and each connection change recolour the element green or red and append the device
 * count, or clear the colour when USB is disabled. A right click opens a cached context menu whose
 * one item opens the test window for the wrapper. Brushes come from resources named GreenBrush,
 * YellowBrush and RedBrush, found from the element, with fixed colours as fallback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace evdaro.Communication.Timing.Usb.Wpf
{
    public class StatusBarItem
    {
        #region Private

        /// <summary>
        /// Base label read once at construction; every status text is rebuilt from it, so counts
        /// never pile up.
        /// </summary>
        private string _initialContent;
        private AlgeTimy _timy;
        private FrameworkElement _wpfComponent;
        private ContextMenu _contextMenu;
        private System.Windows.Media.Brush _greenBrush;
        private System.Windows.Media.Brush _yellowBrush;
        private System.Windows.Media.Brush _redBrush;

        #endregion Private

        /// <summary>
        /// Chains to the element constructor first, so the element, base label and brushes are
        /// ready before the subscription and the first UpdateStatus set the initial state.
        /// </summary>
        public StatusBarItem(AlgeTimy timy, FrameworkElement element) : this(element)
        {
            this._timy = timy;

            LoadBrushes();

            timy.DeviceConnectionStateChanged += Timy_DeviceConnectionStateChanged;

            UpdateStatus();
        }

        /// <summary>
        /// Without a wrapper the element keeps its text and colour and the menu item does nothing.
        /// </summary>
        public StatusBarItem(FrameworkElement element)
        {
            this._wpfComponent = element;

            this._initialContent = GetContent();
            LoadBrushes();

            element.MouseDown += Element_MouseDown;
        }

        private void LoadBrushes()
        {
            // TryFindResource searches up from the element to application resources and returns
            // null when the key is absent, which selects the fallback brush.
            this._greenBrush = this._wpfComponent.TryFindResource("GreenBrush") as System.Windows.Media.Brush ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
            this._yellowBrush = this._wpfComponent.TryFindResource("YellowBrush") as System.Windows.Media.Brush ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Orange);
            this._redBrush = this._wpfComponent.TryFindResource("RedBrush") as System.Windows.Media.Brush ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
        }

        private string GetContent()
        {
            // Only these three types are accepted; a status-bar item or label must have non-null
            // Content because ToString is called on it.
            if (this._wpfComponent is TextBlock)
            {
                return (this._wpfComponent as TextBlock).Text;
            }
            else if (this._wpfComponent is System.Windows.Controls.Primitives.StatusBarItem)
            {
                return (this._wpfComponent as System.Windows.Controls.Primitives.StatusBarItem).Content.ToString();
            }
            else if (this._wpfComponent is Label)
            {
                return (this._wpfComponent as Label).Content.ToString();
            }

            throw new NotSupportedException();
        }

        private void Element_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                ContextMenu contextMenu = GetContextMenu();

                // The menu is attached at click time and opened at once, so a right press on the
                // element shows it.
                this._wpfComponent.ContextMenu = contextMenu;
                this._wpfComponent.ContextMenu.IsOpen = true;
            }
        }

        private ContextMenu GetContextMenu()
        {
            // Built once and reused, so the Click handler is wired only once however many right
            // clicks occur.
            if (this._contextMenu is null)
            {
                this._contextMenu = new ContextMenu();

                MenuItem testTimyMenuItem = new MenuItem()
                {
                    Header = "TestTiming"
                };

                testTimyMenuItem.Click += TestTimyMenuItem_Click;

                this._contextMenu.Items.Add(testTimyMenuItem);
            }

            return this._contextMenu;
        }

        private void TestTimyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing for an indicator made without a wrapper; otherwise each click opens a
            // new non-modal test window.
            if (this._timy is null) return;
            TimyUsbTestWindow testWindow = new TimyUsbTestWindow(this._timy);
            testWindow.Show();
        }

        private void Timy_DeviceConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // Invoke runs the update on the element's UI thread whichever thread raised the
            // connection event.
            this._wpfComponent.Dispatcher.Invoke(new Action(delegate
            {
                // The element is disabled while the wrapper reports USB as off.
                this._wpfComponent.IsEnabled = this._timy.UsbEnabled;

                if (this._timy.UsbEnabled)
                {
                    if (this._timy is not null)
                    {
                        SetColor(this._timy.CountConnectedDevices > 0 ? this._greenBrush : this._redBrush);
                        // E.g. base label "Timy" with 2 devices shows "Timy (2)" on green; with 0
                        // it shows just "Timy" on red.
                        SetContent(_initialContent + (this._timy.CountConnectedDevices > 0 ? " (" + this._timy.CountConnectedDevices.ToString() + ")" : ""));
                    }
                }
                else
                {
                    // ClearValue drops the local background so a style or inherited value applies
                    // again.
                    ResetColor();
                    SetContent(this._initialContent);
                }
            }));
        }

        private void ResetColor()
        {
            // Label and the status-bar item both derive from ContentControl, so the second branch
            // covers them.
            if (this._wpfComponent is TextBlock)
            {
                (this._wpfComponent as TextBlock).ClearValue(TextBlock.BackgroundProperty);
            }
            else if(this._wpfComponent is ContentControl)
            {
                (this._wpfComponent as ContentControl).ClearValue(ContentControl.BackgroundProperty);
            }
        }

        private void SetColor(System.Windows.Media.Brush brush)
        {
            if (this._wpfComponent is TextBlock)
            {
                (this._wpfComponent as TextBlock).Background = brush;
            }
            else if (this._wpfComponent is ContentControl)
            {
                (this._wpfComponent as ContentControl).Background = brush;
            }
        }

        private void SetContent(string str)
        {
            if (this._wpfComponent is TextBlock)
            {
                (this._wpfComponent as TextBlock).Text = str;
            }
            else if (this._wpfComponent is ContentControl)
            {
                (this._wpfComponent as ContentControl).Content = str;
            }
            else
            {
                // Unlike the colour setters, which ignore other element types, this one throws for
                // them.
                throw new NotSupportedException();
            }
        }
    }
}
