using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using evdaro.RemoteManagement.Hosts;
using evdaro.RemoteManagement.Views;
using System.IO;
using evdaro.RemoteManagement.Services;

namespace evdaro.RemoteManagement
{
	/// <summary>
	/// App.xaml 的交互逻辑
	/// </summary>
	public partial class App : System.Windows.Application, INotifyPropertyChanged
	{

		public DocumentsPath Path { get; set; }
		public Settings Settings { get { return Program.Settings; } set { Program.Settings = value; } }

		public HostsDispatcher HostsDispatcher
		{
			get { return Program.HostsDispatcher; }
			set
			{
				Program.HostsDispatcher = value;
				OnPropertyChanged("HostsDispatcher");
			}
		}

		ClientManager clientManager;
		public ClientManager ClientManager
		{
			get { return clientManager; }
			set
			{
				clientManager = value;
				OnPropertyChanged("ClientManager");
			}
		}

		public ServicesDispatcher ServicesDispatcher
		{ 
			get { return Program.ServicesDispatcher; }
			set
			{
				Program.ServicesDispatcher = value;
				OnPropertyChanged("ServicesDispatcher");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Settings must be loaded here, before the main window's Loaded handler reads them.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			Path = new DocumentsPath();
			Settings = Settings.LoadFromFile<Settings>(Path.SettingsFilename);
		}

		/// <summary>
		/// Settings are saved on every exit, so changes persist without using Save Settings.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);
			Settings.Save();
		}

		void OnPropertyChanged([CallerMemberName]string propertyName = null)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	/// <summary>
	/// Documents folder for this tool, used for settings, configs, layout and scripts.
	/// </summary>
	public class DocumentsPath : Application.DocumentsPath
	{
		public DocumentsPath()
			:base ("evdaro.NetworkOverview")
		{ }

		/// <summary>
		/// The Scripts subfolder is created on first access if it does not exist.
		/// </summary>
		public string ScriptsPath { get { return GetOrCreateMyDocumentsPath("Scripts"); } }
	}
}
