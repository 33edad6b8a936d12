using evdaro.Application;
using evdaro.Communication;
using evdaro.Communication.Packets;
using evdaro.RemoteManagement.Hosts;
using evdaro.UserInterface;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

using Microsoft.VisualBasic;

using evdaro.RemoteManagement.Windows;
namespace evdaro.RemoteManagement.Views
{
	/// <summary>
	/// Interaction logic for ClientUserControl.xaml
	/// </summary>
	public partial class ClientUserControl : UserControl
	{
		public ClientUserControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Null when the data context is not a client.
		/// </summary>
		Hosts.Client Client { get { return DataContext as Hosts.Client; } }

		#region Actions
		private void EditSettingsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ShowSettings();
		}

		/// <summary>
		/// An empty property name tells bindings that every property changed, so the view refreshes
		/// after editing.
		/// </summary>
		private void ShowSettings()
		{
			var client = Client;
			var editSettings = new EditSettings(client.Settings) { Text = client.Settings.Description };
			editSettings.ShowDialog();
			client.OnPropertyChanged("");
		}

		private void StartInfosystemMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Client.StartInfosystemChrome();
		}

		private void RebootMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Client.Reboot();
		}

		private void ShutdownMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Client.Shutdown();
		}

		private void ReconnectMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var client = Client;
			client.Port.Settings.TcpClientSettings.RemoteHost = client.Settings.RemoteHost;
			client.Port.Settings.TcpClientSettings.RemotePort = client.Settings.Port;
			client.Port.Reconnect();
		}

		private void VncMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Client.OpenVnc();
		}

		private void TeamViewerMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Client.OpenTeamViewer();
		}

		private void NetworkSharesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Client.OpenNetworkShare();
		}

		private void SendScriptMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var client = Client;
			var dialog = new OpenFileDialog();
			dialog.InitialDirectory = (System.Windows.Application.Current as App).Path.ScriptsPath;
			dialog.Filter = "Powershell Scripts (*.ps1)|*.ps1";
			if (dialog.ShowDialog() == true)
			{
				client.SendScript(dialog.FileName);
			}
		}

		private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				var client = Client;
				// A cancelled input box gives an empty text, which keeps the name.
				var text = Interaction.InputBox("Enter new name for " + client.Settings.Description, client.Settings.Description, client.Settings.Name);
				if (string.IsNullOrEmpty(text)) return;
				client.Settings.Name = text;
				client.OnPropertyChanged("");
			}
		}

		/// <summary>
		/// The click position is sent as a fraction of the shown screenshot's size, so the client
		/// can map it to its own screen resolution.
		/// </summary>
		private void Screenshot_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var client = Client;

			if ( client.Screenshot != null )
			{
				// Get position in image
				Point p = e.GetPosition( sender as Image );

				RequestMouseOperation operation = new RequestMouseOperation();
				operation.ClickType = e.LeftButton == MouseButtonState.Pressed ? Assorted.SimulateMouseKeyboard.ClickTypes.Left : Assorted.SimulateMouseKeyboard.ClickTypes.Right;
				// For example, a click at 200 on a screenshot 800 wide gives 0.25.
				operation.PercentageX = (float)p.X / (float)(sender as Image).ActualWidth;
				operation.PercentageY = (float)p.Y / (float)(sender as Image).ActualHeight;

				// Negative fractions are not sent.
				if ( operation.PercentageX >= 0 && operation.PercentageY >= 0 )
				{
					client.Port.Send( operation );
				}
			}
		}

		private void StopInfosystemMenuItem_Clikc(object sender, RoutedEventArgs e)
		{
			Client.StopInfosystem();
		}
		#endregion

		#region Events
		/// <summary>
		/// The handler moves from the previous client's port to the new one's.
		/// </summary>
		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is Hosts.Client oldClient)
				oldClient.Port.ObjectReceived -= Port_ObjectReceived;
			if (e.NewValue is Hosts.Client newClient)
				newClient.Port.ObjectReceived += Port_ObjectReceived;
		}

		/// <summary>
		/// Flashes the activity marker whenever the client's port receives an object; the port
		/// raises it on its own thread.
		/// </summary>
		private void Port_ObjectReceived(object sender, ObjectReceivedEventArgs e)
		{
			Dispatcher.BeginInvoke(new System.Action(() => (Resources["ActivityStoryboard"] as Storyboard).Begin(this)));
		}

		#endregion

		/// <summary>
		/// Opens the same context menu as the screenshot area, placed at the button.
		/// </summary>
		private void SettingsButton_Click(object sender, RoutedEventArgs e)
		{
			SettingsContextMenu.PlacementTarget = sender as Button;
			SettingsContextMenu.IsOpen = true;
		}

		private void RemoveMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Client.Remove();
		}
	}
}
