using System.Windows.Controls;
using System.Windows.Media;

namespace QuariRex
{
    /// <summary>
    /// The General tab: the text the software countdown last sent to the clock, and the state of
    /// the clock port.
    /// </summary>
    public class GeneralUserControl : UserControl
    {
        /// <summary>
        /// The control of the open main window.
        /// </summary>
        internal static UserControl UC;

        private readonly TextBlock portState = new TextBlock();
        private readonly TextBlock text = new TextBlock { FontFamily = new FontFamily("Consolas"), FontSize = 24 };

        public GeneralUserControl()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(portState);
            panel.Children.Add(text);
            Content = panel;
            UC = this;
        }

        internal void ShowError(string message)
        {
            text.Text = message;
        }

        /// <summary>
        /// Shows the port's state, in red when it is an error.
        /// </summary>
        internal static void ShowError(evdaro.Communication.Communication port, bool error)
        {
            GeneralUserControl control = UC as GeneralUserControl;
            if (control != null)
            {
                control.portState.Text = port + ": " + port.ConnectionState;
                control.portState.Foreground = error ? Brushes.Red : Brushes.Black;
            }
        }
    }
}
