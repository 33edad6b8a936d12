/*
 * Item view for one mapping that lets the user edit that mapping's settings from a menu.
 */
using evdaro.UserInterface;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.PortRedirector.Mapping
{
    /// <summary>
    /// Interaction logic for MappingUserControl.xaml
    /// </summary>
    public partial class MappingUserControl : UserControl
    {
        private Mapping mapping;
        public MappingUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The mapping is taken from DataContext on load; if DataContext is not a Mapping, the
            // field stays null.
            this.mapping = this.DataContext as Mapping;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void EditSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var form = new EditSettings(this.mapping.Settings);
            form.ShowDialog();
        }
    }
}
