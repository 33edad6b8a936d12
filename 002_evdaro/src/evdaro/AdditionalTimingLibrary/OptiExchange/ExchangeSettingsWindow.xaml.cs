/*
 * Settings window for the exchange outputs. On load it pairs each output's connection, or its list
 * of ports, with a status element from the XAML. It adds one tab per output holding a Windows
 * Forms PropertyGrid bound to that output's settings, and binds the main property grid to the
 * complete settings object. A debug panel, shown only with a debugger attached, can inject a
 * random wind value or an intermediate time into the heat in focus, or open a debug window.
 */
#pragma warning disable 1591
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using evdaro.Communication;
using evdaro.Communication.Wpf;
using System.Windows.Forms.Integration;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using System.Xml.Serialization;
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Interaction logic for ExchangeSettingsWindow.xaml
    /// </summary>
    public partial class ExchangeSettingsWindow : Window
    {
        /// <summary>
        /// Initializes new instance
        /// </summary>
        public ExchangeSettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set only by the exchange constructor. Window_Loaded dereferences it, so the window must
        /// be built with that constructor before it is shown.
        /// </summary>
        private OptiExchange optiExchange;

        /// <summary>
        /// Initializes new instance
        /// </summary>
        /// <param name="exchange">OptiExchange instance</param>
        public ExchangeSettingsWindow(OptiExchange exchange) : this()
        {
            this.optiExchange = exchange;
        }
        

        #region EventHandlers

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DebugPanel.Visibility = System.Diagnostics.Debugger.IsAttached ? Visibility.Visible : Visibility.Collapsed;

            new StatusBarItem(optiExchange.AlgeOutput, AlgeOutPortElement);

            // Tabs appear in the order of these addTab calls, after any tabs already declared in
            // TabPanel.
            addTab(optiExchange.Settings.AlgeOutputPort, "Alge");

            // Outputs with several ports pass all of them, cast to the base communication type, to
            // a single status element.
            new StatusBarItem(optiExchange.AlgeVersatileExchangeOutput.Ports.Cast<Communication.Communication>().ToList(), AlgeVersatileOutputPortElement);

            addTab(optiExchange.Settings.AlgeVersatileExchangeProtocolOutput, "Versatile Alge");

            new StatusBarItem(optiExchange.AlgeDisplayOutput.Ports.Cast<Communication.Communication>().ToList(), DisplayPortElement);
            
            addTab(optiExchange.Settings.AlgeDisplayOutput, "Display");

            new StatusBarItem(optiExchange.LegacyColumnsOutput, ColumnsOutputElement);
            
            addTab(optiExchange.Settings.LegacyColumnsOutput, "Columns");

            new StatusBarItem(optiExchange.NSWHarnessScoreboardOutput, NSWHarnessScoreboard);

            addTab(optiExchange.Settings.NSWHarnessScoreboardOutput, "NSW Harness Scoreboard");

            new StatusBarItem(optiExchange.NSWHarnessStartlistScoreboard, NSWHarnessStartlistScoreboard);

            addTab(optiExchange.Settings.NSWHarnessStartlistScoreboardOutput, "NSW Harness Startlist Scoreboard");

            new StatusBarItem(optiExchange.ScreensClient, ScreensClientPort);

            addTab(optiExchange.Settings.ScreensClient, "Screens Pro M");

            new StatusBarItem(optiExchange.Infosystem, InfosystemPort);

            addTab(optiExchange.Settings.Infosystem, "Infosystem");

            new StatusBarItem(optiExchange.OptiXmlSockets.Ports.Cast<Communication.Communication>().ToList(), OptiXmlSockets);

            addTab(optiExchange.Settings.OptiXmlSocket, "OptiXml Socket");

            propertyGrid.ToolbarVisible = false;
            propertyGrid.HelpVisible = false;

            // The main grid edits the complete settings object, including the sections that also
            // have their own tab.
            propertyGrid.SelectedObject = optiExchange.Settings;
        }

        private void addTab(object obj, string header)
        {
            TabItem tabItem = new TabItem()
            {
                Header = header
            };

            // A Windows Forms PropertyGrid cannot be placed directly in a WPF tab, so a
            // WindowsFormsHost wraps it.
            WindowsFormsHost windowsFormsHost = new WindowsFormsHost();

            tabItem.Content = windowsFormsHost;

            System.Windows.Forms.PropertyGrid portPropertyGrid = new System.Windows.Forms.PropertyGrid();

            portPropertyGrid.SelectedObject = obj;
            portPropertyGrid.HelpVisible = false;
            portPropertyGrid.ToolbarVisible = false;

            windowsFormsHost.Child = portPropertyGrid;

            TabPanel.Items.Add(tabItem);
        }
        
        #endregion

        private void debug1_Click(object sender, RoutedEventArgs e)
        {
            // Heat id 0 is used when no heat is in focus. NextDouble in [0,1) times 10 minus 5
            // gives a wind in [-5,5), rounded to one decimal: 0.73 gives 2.3 m/s.
            optiExchange.ProcessHeatWind(new evdaro.AdditionalTimingLibrary.OptiExchange.Exchange.HeatWind()
            {
                HeatId = optiExchange.OptiHeatInFocus?.Id ?? 0,
                Wind = (decimal)Math.Round(Assorted.Random.Rnd.NextDouble() * 10 - 5, 1),
                WindUnit = WindUnits.MetersPerSecond
            });
        }

        private void debug2_Click(object sender, RoutedEventArgs e)
        {
            // Elapsed time since the focused heat's start; with no heat in focus, a default Time
            // is subtracted instead.
            Time intermediateTime = Clock.CurrentTime.Subtract(optiExchange.OptiHeatInFocus?.Starttime ?? new Time());

            // The fake intermediate is held for 5 seconds and shown at 1/100 precision.
            optiExchange.ProcessHeatIntermediate(new HeatIntermediate()
            {
                HeatId = optiExchange.OptiHeatInFocus?.Id ?? 0,
                HoldTime = TimeSpan.FromSeconds(5),
                Runtime = intermediateTime,
                RuntimePrecision = Precision.p1_100
            });
        }

        private void debug3_Click(object sender, RoutedEventArgs e)
        {
            // Opens the debug window of the additional timing component.
            optiExchange.AdditionalTiming.ShowDebugWindow();
        }
    }
}
