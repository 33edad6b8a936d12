/*
 * Rebuilds the grid of RtnmUserControls each time the DataContext changes, clearing the old cells
 * first. Each rtnm is placed by the 1-based row and column of its input port setting.
 */
using evdaro.DisplayTool.Profile;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.DisplayTool
{
    /// <summary>
    /// Interaction logic for RtnmsUserControl.xaml
    /// </summary>
    public partial class RtnmsUserControl : UserControl
    {
        public RtnmsUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RtnmsGrid.Children.Clear();
            RtnmsGrid.RowDefinitions.Clear();
            RtnmsGrid.ColumnDefinitions.Clear();
            Profile.Rtnm[] rtnms = e.NewValue as Profile.Rtnm[];
            // Any value that is not an Rtnm array leaves the grid empty.
            if (rtnms == null)
            {
                return;
            }
            foreach (Rtnm rtnm in rtnms)
            {
                RtnmInOutDisplaySettings settings = rtnm.Settings;
                // Adds rows and columns until the count reaches the 1-based position; for example
                // Row 3 needs three rows and uses index 2.
                while (RtnmsGrid.RowDefinitions.Count < settings.PortIn.Row)
                {
                    RtnmsGrid.RowDefinitions.Add(new RowDefinition());
                }
                while (RtnmsGrid.ColumnDefinitions.Count < settings.PortIn.Column)
                {
                    RtnmsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                }
                RtnmUserControl userControl = new RtnmUserControl(rtnm);
                Grid.SetRow(userControl, settings.PortIn.Row - 1);
                Grid.SetColumn(userControl, settings.PortIn.Column - 1);
                RtnmsGrid.Children.Add(userControl);
            }
        }
    }
}
