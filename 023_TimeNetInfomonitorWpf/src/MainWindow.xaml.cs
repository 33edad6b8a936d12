/*
 * Hosts the main window, which links App.Communication to the UI. On load it binds to the App,
 * subscribes to connection-state, object and broadcast-advertisement events, then shows the
 * connection dialog or calls Reconnect, and finally checks for updates. Each received packet is
 * tested by type and routed to the Runs or Multisport window held on the App. Those windows are
 * created only when a CompetitionTypeChanged packet with Open set arrives. Closing this window or
 * choosing Exit shuts the whole application down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Markup;
using evdaro.UserInterface;
using evdaro.Communication;
using evdaro.Communication.Packets;
using TimeNet.Packets;
using TimeNet.Packets.Runs;
using TimeNet.Packets.Multisport;
using TimeNet.InfomonitorWpf.Localization;
using System.Windows.Media;
using SoftwareUpdate;
using Language = evdaro.Localization.Language;

namespace TimeNet.InfomonitorWpf
	{
	/// <summary>
	/// Lógica de interacción para MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
		{
		private delegate void UpdateConnectionStateDelegate(enumConnectionState ConnectionState);
		private delegate void UpdateObjectReceivedDelegate(object PacketReceived);

		private UpdateObjectReceivedDelegate UpdateObjectReceivedDelegateInstance;
		private UpdateConnectionStateDelegate UpdateConnectionStateDelegateInstance;

		private App MyApplication;

		public MainWindow()
			{
			InitializeComponent();
			}

		private void Window_Loaded(object sender, RoutedEventArgs e)
			{
			MainWindow Me = this;
			MyApplication = Application.Current as App;
			Me.MyApplication = MyApplication;
			// Bindings in the XAML resolve against the App instance.
			this.DataContext = MyApplication;
			LanguageComboBox.SelectedItem = MyApplication.Localization.GetLanguageByName(App.Settings.LanguageName);

			// We connect the update events.
			UpdateObjectReceivedDelegateInstance = new UpdateObjectReceivedDelegate(UpdateObjectReceived);
			UpdateConnectionStateDelegateInstance = new UpdateConnectionStateDelegate(UpdateConnectionState);
			// The handlers are attached before either path below reaches Reconnect, so the
			// earliest state changes and packets reach this window.
			App.Communication.PortConnectionStateChanged += new
				EventHandler<PortConnectionStateChangedEventArgs>(this.App_ConnectionStateChanged);
			App.Communication.ObjectReceived += new
				EventHandler<ObjectReceivedEventArgs>(this.App_ObjectReceived);
			App.Communication.BroadcastAdvertisementReceived += new
				EventHandler<BroadcastAdvertisementReceivedEventArgs>(App_BroadcastAdvertisementReceived);

			// We stablish the different settings we have kept earlier
			if (App.Settings.ShowConnectionDialogAtStartup)
				{
				Connection nc = new Connection();
				// ShowDialog blocks until the dialog closes. Reconnect then happens only if the
				// user pressed OK there, since this branch does not call it.
				nc.ShowDialog();
				}
			else
				App.Communication.Reconnect();

			(Application.Current as App).UpdateStyles();

			// A failure while creating the updater or starting the automatic check is swallowed,
			// so startup completes without it.
			try
				{ // check for update
				var updater = new SoftwareUpdate.SoftwareUpdateService(new SoftwareUpdateServiceSettings("https://www.timenet.com/Servicios/VersionUpdates/timenet_versions_xml.php"));
				updater.AutomaticallyCheckForUpdates(true);
				}
			catch (Exception) { } // if fails we continue anyway
			}

		private void App_BroadcastAdvertisementReceived(object sender, BroadcastAdvertisementReceivedEventArgs e)
			{
			// The newest advertisement goes to the top of the list as local time, then host:port.
			lblLog.Items.Insert(0, DateTime.Now.ToLongTimeString() + " -> " + e.RemoteHost + ":" + e.RemotePort);
			}

		private void App_ObjectReceived(object sender, ObjectReceivedEventArgs e)
			{
			// Delegate.Invoke calls UpdateObjectReceived synchronously on whichever thread raised
			// ObjectReceived.
			UpdateObjectReceivedDelegateInstance.Invoke(e.Object);
			}

		/// <summary>
		/// Type tests run in a fixed order, and each handled case returns. When the target window
		/// of a Stage, Resultlist, RunningTimes, Multisport Resultlist or PreFinish packet is null,
		/// there is no return. The packet then falls through the remaining type tests.
		/// </summary>
		private void UpdateObjectReceived(object PacketReceived)
			{
			// Ping
			if (PacketReceived as Ping != null)
				{
				UpdatePing(PacketReceived as Ping);
				return;
				}

			// Competition Type Change
			if (PacketReceived as CompetitionTypeChanged != null)
				{
				UpdateCompetitionTypeChanged(PacketReceived as CompetitionTypeChanged);
				return;
				}

			// Stage
			if (PacketReceived as Stage != null)
				{
				// We Stage if the window already exists, otherwise it doesn't make sense
				if (MyApplication.RunsWindow != null)
					{
					MyApplication.RunsWindow.OnStaged(PacketReceived as Stage);
					return;
					}
				}

			// ResultList
			if (PacketReceived as TimeNet.Packets.Runs.Resultlist != null)
				{
				// We write results if the window already exists, otherwise it doesn't make sense
				if (MyApplication.RunsWindow != null)
					{
					// Two packet types share the name Resultlist. The full namespace selects the
					// Runs one here and the Multisport one below.
					MyApplication.RunsWindow.OnResultlist(PacketReceived as TimeNet.Packets.Runs.Resultlist);
					return;
					}
				}

			// RunningTimes
			if (PacketReceived as RunningTimes != null)
				{
				// we write running times if the window already exists
				if (MyApplication.RunsWindow != null)
					{
					MyApplication.RunsWindow.OnRunningTimes(PacketReceived as RunningTimes);
					return;
					}
				}

			// MultiSport Resultlist
			if (PacketReceived as TimeNet.Packets.Multisport.Resultlist != null)
				{
				// We write results if the window already exists, otherwise it doesn't make sense
				if (MyApplication.MultisportWindow != null)
					{
					MyApplication.MultisportWindow.OnResultlist(PacketReceived as TimeNet.Packets.Multisport.Resultlist);
					return;
					}
				}

			// PreFinish
			if (PacketReceived as TimeNet.Packets.Multisport.PreFinish != null)
				{
				if (MyApplication.MultisportWindow != null)
					{
					MyApplication.MultisportWindow.OnPreFinish(PacketReceived as TimeNet.Packets.Multisport.PreFinish);
					return;
					}
				}

			// Live
			if (PacketReceived as TimeNet.Packets.Multisport.Live != null)
				{
				// Live is the last test, so a missing Multisport window simply ends the method.
				if (MyApplication.MultisportWindow != null)
					MyApplication.MultisportWindow.OnLive(PacketReceived as TimeNet.Packets.Multisport.Live);
				}
			}

		private void UpdateCompetitionTypeChanged(CompetitionTypeChanged compTchg)
			{
			// A packet with Open false, or with any other competition type, changes nothing.
			if (compTchg.Open)
				{
				// Open desired window
				switch (compTchg.CompetitionType)
					{
					case CompetitionTypeChanged.CompetitionTypes.Runs:
						// An already open Runs window is left as it is. It is not activated or
						// reset.
						if (MyApplication.RunsWindow == null)
							{
							// Open the window because it is not opened yet
							MyApplication.RunsWindow = new Runs();
							MyApplication.RunsWindow.Show();

							// Bring window in foreground
							MyApplication.RunsWindow.Activate();
							}
						break;
					case CompetitionTypeChanged.CompetitionTypes.Multisport:
						if (MyApplication.MultisportWindow == null)
							{
							// Open the window because it is not opened yet
							MyApplication.MultisportWindow = new Multisport(compTchg.MeasurementPoints);
							MyApplication.MultisportWindow.Show();

							// Bring window in foreground
							MyApplication.MultisportWindow.Activate();
							}
						else
							MyApplication.MultisportWindow.MeasurementPoints = compTchg.MeasurementPoints;
						break;
					}
				}
			}

		private void UpdatePing(Ping Clock)
			{
			// Shows the server time and the sending computer's name. The ping is then passed to
			// each competition window that is open, so both can show the same clock.
			lblHeartbeat.Content = Clock.ServerTime + " von " + Clock.ComputerName;
			if (MyApplication.RunsWindow != null) MyApplication.RunsWindow.OnClock(Clock);
			if (MyApplication.MultisportWindow != null) MyApplication.MultisportWindow.OnClock(Clock);
			}

		private void App_ConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
			{
			this.UpdateConnectionState(e.ConnectionState);
			}

		private void UpdateConnectionState(enumConnectionState ConnectionState)
			{
			switch (ConnectionState)
				{
				// Connected is green, Connecting yellow and Disconnected salmon. Any other state
				// keeps the current background, but the label text is still refreshed.
				case enumConnectionState.Connected: lblConnection.Background = new SolidColorBrush(Colors.LightGreen); break;
				case enumConnectionState.Connecting: lblConnection.Background = new SolidColorBrush(Colors.Yellow); break;
				case enumConnectionState.Disconnected: lblConnection.Background = new SolidColorBrush(Colors.Salmon); break;
				}
			lblConnection.Content = App.Communication.ToString();
			}

		private void Exit_Click(object sender, RoutedEventArgs e)
			{
			Application.Current.Shutdown();
			}

		private void Window_Closed(object sender, RoutedEventArgs e)
			{
			Application.Current.Shutdown();
			}

		private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
			{
			// The stored name is what Window_Loaded looks up to reselect the language on the next
			// start.
			App.Settings.LanguageName = (LanguageComboBox.SelectedItem as Language).Name;
			}

		private void menuCheckForUpdatesItem_Click(object sender, RoutedEventArgs e)
			{
			var updater = new SoftwareUpdate.SoftwareUpdateService(new SoftwareUpdateServiceSettings("https://www.timenet.com/Servicios/VersionUpdates/timenet_versions_xml.php"));
			// The result is a nullable bool, and null is treated the same as false. This window
			// closes only when updates were installed.
			var updatesInstalled = updater.CheckForUpdatesAndShowDialog();

			if (updatesInstalled ?? false) // if updates are installed exit.
				Close();
			}

		private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
			{
			EditSettings frmSettings = new EditSettings(App.Settings);
			// The settings dialog is modal, so UpdateStyles runs only after it closes and applies
			// whatever was edited.
			frmSettings.ShowDialog();
			(Application.Current as App).UpdateStyles();
			}


		}
	}
