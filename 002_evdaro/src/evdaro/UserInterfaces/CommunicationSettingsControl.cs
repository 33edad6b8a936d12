using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
    /// <summary>
    /// Edits one CommunicationSettings of the CommunicationSettingsCollection dialog in a property
    /// grid; the grid writes every change straight into the object.
    /// </summary>
    public class CommunicationSettingsControl : UserControl
    {
        public delegate void PropertyChangedEventHandler();

        /// <summary>
        /// Raised after each edit, so the dialog can refresh the entry's text.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly PropertyGrid propertyGrid = new PropertyGrid();

        public CommunicationSettingsControl()
        {
            this.propertyGrid.Dock = DockStyle.Fill;
            this.propertyGrid.ToolbarVisible = false;
            this.propertyGrid.PropertyValueChanged += (sender, e) => PropertyChanged?.Invoke();
            this.Controls.Add(this.propertyGrid);
        }

        /// <summary>
        /// Shows the settings; null empties and disables the control.
        /// </summary>
        public void SetCommunicationSettings(evdaro.Communication.CommunicationSettings settings)
        {
            this.propertyGrid.SelectedObject = settings;
            this.Enabled = settings != null;
        }

        /// <summary>
        /// Nothing is pending: the grid has already written every edit into the object.
        /// </summary>
        public void SaveCommunicationSettings()
        {
        }
    }
}
