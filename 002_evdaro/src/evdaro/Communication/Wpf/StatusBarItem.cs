/*
 * Shows the connection state of a communication source as the background color of a WPF status bar
 * element, and gives the element a right-click menu to connect, disconnect and open settings
 * windows. Every public constructor chains to the element-only one, which stores the element,
 * captures its text as the description and hooks the mouse. The other constructors then keep one
 * kind of source (an ICommunication, one Communication, a MultipleCommunication or a plain list),
 * subscribe to its state events and paint once. Each event calls RefreshGui, which moves to the
 * element's dispatcher thread and branches on whichever source field is set. The click handlers
 * use the same fields to pick the source they act on.
 */
using evdaro.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace evdaro.Communication.Wpf
{
    public class StatusBarItem
    {
        /// <summary>
        /// Text of the element, read once in the base constructor. The TcpServer display appends a
        /// client count to this saved value, so the suffix is replaced on each refresh rather than
        /// stacked.
        /// </summary>
        string description;
        /// <summary>
        /// Only one of these four source fields is set, by the constructor used. The element-only
        /// constructor leaves all four null, and then RefreshGui and the click handlers do nothing.
        /// </summary>
        ICommunication communicationState;
        Communication port;
        MultipleCommunication<Communication, CommunicationSettings> ports;
        List<Communication> communications;
        FrameworkElement element;
        /// <summary>
        /// Filled by InitializeBrushes from resources looked up from the element, with fixed colors
        /// as the fallback.
        /// </summary>
        Brush brushConnected;
        Brush brushConnecting;
        Brush brushDisconnected;
        /// <summary>
        /// Built on the first right-click and reused after that.
        /// </summary>
        System.Windows.Controls.ContextMenu contextMenu;


        /// <summary>
        /// Creates a status bar item for multiple ports
        /// </summary>
        /// <param name="port">port object</param>
        /// <param name="element">associatedFramworkElement</param>
        public StatusBarItem(MultipleCommunication<Communication, CommunicationSettings> port, FrameworkElement element) : this(element)
        {
            ports = port;
            // The element is collapsed when no port is enabled. For example, three ports that all
            // have Enabled false give a count of 0 and hide it. RefreshGui never touches
            // Visibility, so enabling a port later does not show the element again.
            element.Visibility = ports.Ports.Count(x => x.Settings.Enabled) > 0 ? Visibility.Visible : Visibility.Collapsed;
            InitializeBrushes();
            port.PortConnectionStateChanged += OnPortConnectionStateChanged;
            port.ClientConnectionStateChanged += OnClientConnectionStateChanged;
            RefreshGui();
        }


        void InitializeBrushes()
        {
            // TryFindResource returns null for a missing key, and the as-cast gives null for a
            // resource of another type, so in either case ?? supplies the fixed color.
            brushConnected = element.TryFindResource("MnWpf-StatusBarGreenOnBrush") as Brush ?? new SolidColorBrush(Colors.LightGreen);
            brushConnecting = element.TryFindResource("MnWpf-StatusBarYellowOnBrush") as Brush ?? new SolidColorBrush(Colors.Orange);
            brushDisconnected = element.TryFindResource("MnWpf-StatusBarRedOnBrush") as Brush ?? new SolidColorBrush(Colors.Red);
        }


        /// <summary>
        /// Factory that only forwards to the MultipleCommunication constructor.
        /// </summary>
        public static StatusBarItem FromMultiple(MultipleCommunication<Communication, CommunicationSettings> port, FrameworkElement element)
        {
            return new StatusBarItem(port, element);
        }


        /// <summary>
        /// This source has no client event and no settings, so its context menu offers only Connect
        /// and Disconnect.
        /// </summary>
        public StatusBarItem(ICommunication communicationState, FrameworkElement element) : this(element)
        {
            this.communicationState = communicationState;
            InitializeBrushes();
            communicationState.PortConnectionStateChanged += OnPortConnectionStateChanged;
            RefreshGui();
        }




        /// <summary>
        /// Initializer
        /// </summary>
        /// <param name="port">port object</param>
        /// <param name="element">associatedFramworkElement</param>
        public StatusBarItem(Communication port, FrameworkElement element) : this(element)
        {
            this.port = port;
            InitializeBrushes();
            port.PortConnectionStateChanged += OnPortConnectionStateChanged;
            // Client events matter here because a TcpServer port shows its connected client count.
            port.ClientConnectionStateChanged += OnClientConnectionStateChanged;
            RefreshGui();
        }
        public StatusBarItem(List<Communication> ports, FrameworkElement element) : this(element)
        {
            // The list object itself is kept, so the aggregate in RefreshGui sees links added to
            // it or removed from it later. Handlers, however, are attached only to the links
            // present now.
            communications = ports;
            element.Visibility = ports.Count(x => x.Settings.Enabled) > 0 ? Visibility.Visible : Visibility.Collapsed;
            InitializeBrushes();
            foreach (var communication in ports)
            {
                communication.PortConnectionStateChanged += OnPortConnectionStateChanged;
                communication.ClientConnectionStateChanged += OnClientConnectionStateChanged;
            }
            RefreshGui();
        }
        /// <summary>
        /// Base for every other constructor. It does not paint; each chaining constructor paints
        /// after it has set its source. For an element other than a TextBlock, Label or primitives
        /// StatusBarItem, CreateDescription throws NotSupportedException here.
        /// </summary>
        public StatusBarItem(FrameworkElement element)
        {
            this.element = element;
            description = CreateDescription();
            InitializeBrushes();

            element.MouseDown += Element_MouseDown;
        }

        /// <summary>
        /// Reads the visible text of the element: Text for a TextBlock, and Content as a string for
        /// the other two kinds. Any other element type is rejected.
        /// </summary>
        string CreateDescription()
        {
            var item = element as System.Windows.Controls.TextBlock;

            if (item != null)
                return (element as System.Windows.Controls.TextBlock).Text;
            else if (element is System.Windows.Controls.Primitives.StatusBarItem)
                return (element as System.Windows.Controls.Primitives.StatusBarItem).Content.ToString();
            else if (element is System.Windows.Controls.Label)
                return (element as System.Windows.Controls.Label).Content.ToString();
            else
                throw new NotSupportedException();
        }

        void Element_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // MouseDown fires for every button, so any press made while the right button is held
            // opens the menu. Other presses are ignored. The menu is attached to the element and
            // then opened directly.
            switch (e.RightButton)
            {
                case MouseButtonState.Pressed:
                    var menu = GetContextMenu();
                    element.ContextMenu = menu;
                    menu.IsOpen = true;
                    break;
            }
        }


        ContextMenu GetContextMenu()
        {
            if (contextMenu == null)
            {
                contextMenu = new ContextMenu();
                // On first use, any menu already set on the element is absorbed: its items come
                // first, then a separator, then the connection entries.
                var existingMenu = this.element.ContextMenu;
                if (existingMenu != null)
                {
                    // The items are copied to a list first, because removing from Items while
                    // enumerating it would throw.
                    var list = new List<object>();
                    foreach (var item in existingMenu.Items)
                    {
                        list.Add(item);
                    }

                    foreach (var item in list)
                    {
                        // An item can belong to only one menu, so it is removed from the old menu
                        // before being added to the new one.
                        existingMenu.Items.Remove(item);
                        contextMenu.Items.Add(item);
                    }
                    contextMenu.Items.Add(new System.Windows.Controls.Separator());
                }
                var menu = new MenuItem
                {
                    Header = Strings.Connect,
                };
                menu.Icon = new Image
                {
                    Source = new BitmapImage(new Uri("pack://application:,,,/evdaroCommunication;component/Communication/Resources/Connect.png")),
                };
                menu.Click += Connect_Click;
                contextMenu.Items.Add(menu);

                menu = new MenuItem
                {
                    Header = Strings.Disconnect,
                };
                menu.Icon = new Image
                {
                    Source = new BitmapImage(new Uri("pack://application:,,,/evdaroCommunication;component/Communication/Resources/Disconnect.png")),
                };
                menu.Click += Disconnect_Click;
                contextMenu.Items.Add(menu);

                // The settings entries need a settings object or a set of ports, which the
                // ICommunication source does not provide. They are therefore added only for the
                // other three sources.
                if (port != null || ports != null || communications != null)
                {
                    contextMenu.Items.Add(new Separator());
                    menu = new MenuItem
                    {
                        Header = Strings.EnhancedSettings,
                    };
                    menu.Icon = new Image
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/evdaroCommunication;component/Communication/Resources/Settings.png")),
                    };
                    menu.Click += Settings_Click;
                    contextMenu.Items.Add(menu);

                    menu = new MenuItem
                    {
                        Header = Strings.Settings,
                    };
                    menu.Icon = new Image
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/evdaroCommunication;component/Communication/Resources/Communication.png")),
                    };

                    menu.Click += CommunicationWindow_Click;
                    contextMenu.Items.Add(menu);
                }
            }
            return contextMenu;
        }

        /// <summary>
        /// Opens a non-modal editor, titled with the description, for the settings of the current
        /// source. For a list, it passes a lazy projection of each link's Settings.
        /// </summary>
        void Settings_Click(object sender, RoutedEventArgs e)
        {
            if (port != null)
            {
                var win = new EditSettings(description, port.Settings);
                win.Show();
            }
            else if (ports != null)
            {
                var win = new EditSettings(description, ports.GetSettings());
                win.Show();
            }
            else if (communications != null)
            {
                var win = new EditSettings(description, communications.Select(x => x.Settings));
                win.Show();
            }
        }


        /// <summary>
        /// Opens the communication window for the single port, for the ports inside the
        /// MultipleCommunication, or for the list.
        /// </summary>
        void CommunicationWindow_Click(object sender, RoutedEventArgs e)
        {
            if (port != null)
            {
                var win = new CommunicationWindow(port, description);
                win.Show();
            }
            else if (ports != null)
            {
                var win = new CommunicationWindow(ports.Ports, description);
                win.Show();
            }
            else if (communications != null)
            {
                var win = new CommunicationWindow(communications, description);
                win.Show();
            }
        }
        void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the first non-null source field. For a list, each link is disconnected in
            // turn.
            if (port != null)
                port.Disconnect();
            else if (ports != null)
                ports.Disconnect();
            else if (communications != null)
                communications.ForEach(x => x.Disconnect());
            else if (communicationState != null)
                communicationState.Disconnect();
        }

        void Connect_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors Disconnect_Click, calling Connect on the source that is set.
            if (port != null)
                port.Connect();
            else if (ports != null)
                ports.Connect();
            else if (communications != null)
                communications.ForEach(x => x.Connect());
            else if(communicationState!=null)
                communicationState.Connect();
        }



        /// <summary>
        /// Updates the display when the connection state of the communication layer changes.
        /// </summary>
        /// <param name="sender">sendor object</param>
        /// <param name="e">communication event args</param>
        void OnPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            // RefreshGui checks the thread itself, so this handler works whichever thread raises
            // the event.
            RefreshGui();
        }


        void OnClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            // Client joins and leaves change the TcpServer client count that RefreshGui shows.
            RefreshGui();
        }

        void RefreshGui()
        {
            // Off the UI thread, the method re-runs itself through a blocking Dispatcher.Invoke
            // and then returns, so the calling thread waits until the repaint ends. No invoke is
            // tried once dispatcher shutdown has begun. Exceptions from Invoke, including those
            // thrown by the repaint itself, are swallowed.
            var check = this.element.Dispatcher.CheckAccess();
            if (!check)
            {
                if (!this.element.Dispatcher.HasShutdownStarted && !this.element.Dispatcher.HasShutdownFinished)
                {
                    try
                    {
                        this.element.Dispatcher.Invoke(new Action(RefreshGui));
                    }
                    catch (Exception)
                    {
                        // Dispatcher might be shut down
                    }
                }
                return;
            }

            // Only the first non-null source field is painted.
            if (communicationState != null)
            {
                var enabled = communicationState.Enabled;
                // A disabled source gets a WhiteSmoke background and, through SetEnabled, a silver
                // foreground, whatever its state. A state outside the three throws.
                if (communicationState.Enabled)
                    switch (communicationState.ConnectionState)
                    {
                        case enumConnectionState.Connected:
                            SetBackgroundColor(brushConnected);
                            break;
                        case enumConnectionState.Connecting:
                            SetBackgroundColor(brushConnecting);
                            break;
                        case enumConnectionState.Disconnected:
                            SetBackgroundColor(brushDisconnected);
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                else
                    SetBackgroundColor(new SolidColorBrush(Colors.WhiteSmoke));
                SetToolTip(communicationState.ToString());
                SetEnabled(enabled);
            }
            else if (port != null)
            {
                // A disabled port is painted WhiteSmoke with silver text. An enabled port is
                // colored according to its layer.
                SetEnabled(port.Settings.Enabled);
                if (port.Settings.Enabled)
                    switch (port.Settings.Layer)
                    {
                        // For these layers the color follows only the port state, and the text is
                        // left unchanged.
                        case CommunicationSettings.enumLayer.Serial:
                        case CommunicationSettings.enumLayer.TcpClient:
                        case CommunicationSettings.enumLayer.UdpSender:
                        case CommunicationSettings.enumLayer.UdpReceiver:
                        case CommunicationSettings.enumLayer.BroadcastServer:
                        case CommunicationSettings.enumLayer.BroadcastClient:
                            switch (port.ConnectionState)
                            {
                                case enumConnectionState.Connected:
                                    SetBackgroundColor(brushConnected);
                                    break;
                                case enumConnectionState.Connecting:
                                    SetBackgroundColor(brushConnecting);
                                    break;
                                case enumConnectionState.Disconnected:
                                    SetBackgroundColor(brushDisconnected);
                                    break;
                                default:
                                    throw new NotImplementedException();
                            }
                            break;
                        // A listening server shows its client count only while Connected. For
                        // example, description "Server" with 3 clients becomes "Server (3)", and 0
                        // clients gives "Server (0)" because "0" is not empty. In the other states
                        // the text goes back to the bare description.
                        case CommunicationSettings.enumLayer.TcpServer:
                            string clientsCount = "";
                            switch (port.ConnectionState)
                            {
                                case enumConnectionState.Connected:
                                    SetBackgroundColor(brushConnected);
                                    clientsCount = port.ConnectedClientsCount.ToString();
                                    break;
                                case enumConnectionState.Connecting:
                                    SetBackgroundColor(brushConnecting);
                                    clientsCount = "";
                                    break;
                                case enumConnectionState.Disconnected:
                                    SetBackgroundColor(brushDisconnected);
                                    clientsCount = "";
                                    break;
                                default:
                                    throw new NotImplementedException();
                            }
                            SetText(description + (!String.IsNullOrEmpty(clientsCount) ? " (" + clientsCount + ")" : ""));
                            break;
                        // Any other layer keeps whatever background it already had.
                        default:
                            break;
                    }
                else
                    SetBackgroundColor(new SolidColorBrush(Colors.WhiteSmoke));
                SetToolTip(port.ToString());
            }
            else if (ports != null)
            {
                // Uses the collection's own aggregate state. This source gets no tooltip and no
                // foreground change.
                switch (ports.ConnectionState)
                {
                    case enumConnectionState.Connected:
                        SetBackgroundColor(brushConnected);
                        break;
                    case enumConnectionState.Connecting:
                        SetBackgroundColor(brushConnecting);
                        break;
                    case enumConnectionState.Disconnected:
                        SetBackgroundColor(brushDisconnected);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            else if (communications != null)
            {
                // Aggregate rule for a plain list, over its enabled links (a disabled link stays
                // Disconnected): all Connected gives green and all Disconnected gives red.
                // Otherwise yellow only if at least one link is Connecting. A mix of only Connected
                // and Disconnected links shows Disconnected, so two links with one up and one down
                // show red. No enabled link shows Connected, because All is true on no elements.
                List<Communication> enabledLinks = communications.Where(y => y.Settings.Enabled).ToList();
                enumConnectionState state = enumConnectionState.Connected;

                // This check repeats the initial value. It is kept so the outcomes read in
                // order.
                if (enabledLinks.All(y => y.ConnectionState == enumConnectionState.Connected))
                    state = enumConnectionState.Connected;
                else if (enabledLinks.All(y => y.ConnectionState == enumConnectionState.Disconnected))
                    state = enumConnectionState.Disconnected;
                else if (enabledLinks.Any(y => y.ConnectionState == enumConnectionState.Connecting))
                    state = enumConnectionState.Connecting;
                else
                    state = enumConnectionState.Disconnected;

                // Maps the computed state to a brush. The default case is reached only by a value
                // outside the three states.
                switch (state)
                {
                    case enumConnectionState.Connected:
                        SetBackgroundColor(brushConnected);
                        break;
                    case enumConnectionState.Connecting:
                        SetBackgroundColor(brushConnecting);
                        break;
                    case enumConnectionState.Disconnected:
                        SetBackgroundColor(brushDisconnected);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        void SetToolTip(string text)
        {
            element.ToolTip = text;
        }


        /// <summary>
        /// A silver foreground marks a disabled source. ClearValue removes the local value so that
        /// the styled or inherited foreground returns. An element that is neither a TextBlock nor a
        /// Control is left unchanged.
        /// </summary>
        void SetEnabled(bool enabled)
        {
            var textblock = element as TextBlock;
            if (textblock != null)
            {
                if (enabled)
                    textblock.ClearValue(TextBlock.ForegroundProperty);
                else
                    textblock.Foreground = new SolidColorBrush(Colors.Silver);
            }
            else
            {
                var control = element as Control;
                if (control != null)
                {
                    // Control.ForegroundProperty and TextBlock.ForegroundProperty are owners of
                    // the same TextElement property, so clearing TextBlock.ForegroundProperty
                    // removes the Foreground set below.
                    if (enabled)
                        control.ClearValue(TextBlock.ForegroundProperty);
                    else
                        control.Foreground = new SolidColorBrush(Colors.Silver);
                }
            }
        }

        /// <summary>
        /// Only TextBlock and ContentControl elements take a background. Other elements are skipped
        /// without error, so the state color does not show on them.
        /// </summary>
        void SetBackgroundColor(Brush brush)
        {
            var textblock = element as TextBlock;
            if (textblock != null)
            {
                (element as TextBlock).Background = brush;
            }
            else
            {
                if (element is ContentControl)
                {
                    (element as ContentControl).Background = brush;
                }
            }
        }


        /// <summary>
        /// Unlike the background setter, this throws for an unsupported element. It is reached only
        /// for a TcpServer port.
        /// </summary>
        void SetText(string text)
        {
            var textblock = element as TextBlock;
            if (textblock != null)
            {
                (element as TextBlock).Text = text;
            }
            else
            {
                if (element is ContentControl)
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
}
