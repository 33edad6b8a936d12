using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using SoftwareUpdate;
using evdaro.RemoteManagement.Hosts;
using evdaro.RemoteManagement.Views;

namespace evdaro.RemoteManagement
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window
	{
		public Config Config { get; private set; }
		App app;
		SoftwareUpdateService _updateService = null;

		const string configExtension = "networkOverviewConfig";

		public MainWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns early when the current application is not App, leaving the config unloaded.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{

			app = System.Windows.Application.Current as App;
			if (app == null)
				return;

			new evdaro.Settings.WindowPosition(app.Settings.WindowPosition, this);

			// Load last loaded config
			if (string.IsNullOrEmpty(app.Settings.LastLoadedConfig))
				app.Settings.LastLoadedConfig = app.Path.GetMyDocumentsFilename("DefaultConfig." + configExtension);
			// On first start this falls back to DefaultConfig in the documents folder.
			LoadConfig(app.Settings.LastLoadedConfig);

			// Check for software updates
			Task.Run(
				() =>
				{
					// The update check runs in the background and any failure is ignored, so
					// startup never waits on it or fails because of it.
					try
					{
						_updateService = new SoftwareUpdateService(
							SoftwareUpdateServiceSettings.ForEvdaroAppService("evdaro.Tools")
						);
						_updateService.AutomaticallyCheckForUpdates();
					}
					catch (Exception)
					{
						// ignore errors
					}
				}
			);
		}

		/// <summary>
		/// Saves the open config and stops its dispatchers before the window closes.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			CloseConfig();
			DockingManager.SaveLayout();
		}

		#region Main Menu
		/// <summary>
		/// The previous config is saved and its workers stopped before a new one replaces them, so
		/// two sets of dispatchers never run together.
		/// </summary>
		private void LoadConfig(string fileName)
		{
			if (Config != null)
				CloseConfig();

			// The file name is recorded before loading, so it becomes the one opened on next
			// start.
			app.Settings.LastLoadedConfig = fileName;
			LoadedConfigTextBlock.Text = System.IO.Path.GetFileNameWithoutExtension(fileName);
			LoadedConfigTextBlock.ToolTip = fileName;

			Config = Config.LoadFromFile<Config>(fileName);

			// Each setter raises PropertyChanged, so bound views switch to the new config.
			app.HostsDispatcher = new HostsDispatcher(Config);
			app.ClientManager = new ClientManager(Config);
			app.ServicesDispatcher = new Services.ServicesDispatcher(Config);
		}

		/// <summary>
		/// Requires a loaded config and all three managers, since it dereferences each without a
		/// check.
		/// </summary>
		private void CloseConfig()
		{
			Config.Save();
			app.ClientManager.Stop();
			app.HostsDispatcher.Stop();
			app.ServicesDispatcher.Stop();
		}

		private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			app.Settings.ShowDialog();
		}

		private void SaveSettingsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			app.Settings.Save();
		}

		private void ResetStatisticsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			app.HostsDispatcher.Groups.ResetStatistics();
		}
		#endregion

		#region Toolbar
		/// <summary>
		/// A left click opens the button's context menu, which otherwise needs a right click.
		/// </summary>
		private void LoadSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			(sender as Button).ContextMenu.IsOpen = true;
		}

		private void SettingsCollectorMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Config.ShowDialog();
		}
		#endregion

		#region LoadSettings Menu
		/// <summary>
		/// Choosing a file name that does not exist yet creates a new config from it.
		/// </summary>
		private void NewConfigMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new Microsoft.Win32.SaveFileDialog
			{
				Filter = $"Config|*.{configExtension}",
				InitialDirectory = app.Path.MyDocumentsPath
			};

			if (dialog.ShowDialog() == true)
			{
				LoadConfig(dialog.FileName);
			}
		}

		private void LoadConfigMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new Microsoft.Win32.OpenFileDialog
			{
				Filter = $"Config|*.{configExtension}",
				InitialDirectory = app.Path.MyDocumentsPath
			};

			if (dialog.ShowDialog() == true)
			{
				LoadConfig(dialog.FileName);
			}
		}
		#endregion

		private void CheckForUpdatesMenuItem_Click( object sender, RoutedEventArgs e )
		{
			// Does nothing while the background update service is still being created or failed to
			// start.
			_updateService?.CheckForUpdatesAndShowDialog();
		}

		private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
		{
			new evdaro.Wpf.AboutDialog("evdaro.NetworkOverview", "info@vendor.example").ShowDialog();
		}

		private void DockingManager_Loaded(object sender, RoutedEventArgs e)
		{
			DockingManager.Show(
				app.Path.GetMyDocumentsFilename("WindowLayout.xml"),
				typeof(ClientsView),
				typeof(HostsView),
				typeof(ServicesView)
			);
		}
	}
}
