/*
 * Lets the user pick between a fixed TCP host and automatic connection, and whether this dialog
 * shows at startup. On load it fills the controls from App.Settings. OK writes the choice back,
 * calls Reconnect and closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace TimeNet.InfomonitorWpf
	{
	public partial class Connection : Window
		{
		/// <summary>
		/// Constructor
		/// </summary>
		public Connection()
			{
			InitializeComponent();
			}
     
		void Window_Loaded(object sender, RoutedEventArgs e)
			{
			// Only the TcpClient layer counts as a static connection. Any other stored layer
			// selects the automatic option, and on OK that option is saved as BroadcastClient.
			if (App.Settings.PortSettings.Layer == evdaro.Communication.CommunicationSettings.enumLayer.TcpClient)
				{
				rbStaticConnection.IsChecked = true;
				txtHostname.Text = App.Settings.PortSettings.TcpClientSettings.RemoteHost;
				}
			else
				rbAutomatic.IsChecked = true;
			chkShowDialogAtStartup.IsChecked = App.Settings.ShowConnectionDialogAtStartup;
			}
		
		private void btnOK_Click(object sender, RoutedEventArgs e)
			{
			evdaro.Communication.CommunicationSettings ts = App.Settings.PortSettings;
			App.Settings.ShowConnectionDialogAtStartup = (bool)chkShowDialogAtStartup.IsChecked;
			if ((bool)rbStaticConnection.IsChecked)
				{
				ts.Layer = evdaro.Communication.CommunicationSettings.enumLayer.TcpClient;
				ts.TcpClientSettings.RemoteHost = txtHostname.Text;
				// Only the host comes from the dialog; the remote port is always set to 11580.
				ts.TcpClientSettings.RemotePort = 11580;
				}
			else
				ts.Layer = evdaro.Communication.CommunicationSettings.enumLayer.BroadcastClient;
			// Reconnect runs after the layer, host and startup flag are written, so it uses the
			// values just chosen.
			App.Communication.Reconnect();
			this.Close();
			}
		}
	}
