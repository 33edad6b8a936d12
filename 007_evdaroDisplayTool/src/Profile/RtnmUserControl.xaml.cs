/*
 * Shows one Rtnm by making it the control's DataContext, and the settings menu item opens a modal
 * RtnmControl dialog for that Rtnm's output display.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.DisplayTool.Profile
{
	/// <summary>
	/// Interaction logic for RtnmUserControl.xaml
	/// </summary>

	public partial class RtnmUserControl : UserControl
	{
		Rtnm rtnm;

		public RtnmUserControl()
		{
			InitializeComponent();
		}

		public RtnmUserControl( Rtnm rtnm ) : this()
		{
			this.rtnm = rtnm;
			this.DataContext = rtnm;
		}

		private void SettingsMenuItem_Click( object sender, RoutedEventArgs e )
		{
			new UserInterfaces.RtnmControl( rtnm.PortOut, null, 100 ).ShowDialog();
		}
	}
}
