/*
 * Provides the UI for one display group, taken from the DataContext when the control loads. The
 * menu items open settings editors for the group, or for the template group behind the clicked
 * item. They set or clear the reference time of day on relative-module templates, and send a
 * brightness line through the group's ParseAndForward.
 */
using evdaro.Display;
using evdaro.Display.Wpf;
using evdaro.UserInterface;
using System;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.DisplayTool.Profile
{

    #region DisplayGroupUserControl

    public partial class DisplayGroupUserControl : UserControl
    {
        #region Variables

        DisplayGroup displayGroup;

        #endregion

        #region Constructor

        public DisplayGroupUserControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Initiation

        /// <summary>
        /// The DataContext is read only here, so a menu click before loading would find
        /// displayGroup null.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // get display group
            this.displayGroup = this.DataContext as DisplayGroup;
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Button events

        private void EditDisplayGroupSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // invoke edit display group settings window
            EditSettings editSettingsWindow = new EditSettings(displayGroup.Settings);
            editSettingsWindow.ShowDialog();
        }
        /// <summary>
        /// The template group is the DataContext of the clicked item, so each template entry edits
        /// its own settings.
        /// </summary>
        private void EditTemplateSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // invoke edit template group settings window
            EditSettings editSettingsWindow = new EditSettings((sender as FrameworkElement).DataContext as TemplateGroupSettings);
            editSettingsWindow.ShowDialog();
        }
        /// <summary>
        /// Only the three relative-module modes get a reference time, and all other templates are
        /// left as they are. The time is local time as a 24-hour "HH:mm:ss" string, for example
        /// "14:05:09".
        /// </summary>
        private void SetReferenceTimeOfDayMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // get this template groups
            TemplateGroupSettings templateGroup = (sender as FrameworkElement).DataContext as TemplateGroupSettings;

            // loop over templates
            foreach (DisplayTemplateSettings templateSettings in templateGroup.DisplayTemplates)
                // check if template is relative module
                if (templateSettings.Mode == DisplayTemplateSettings.TemplateModes.RelativeModuleRemote7Outputs
                    || templateSettings.Mode == DisplayTemplateSettings.TemplateModes.RelativeModuleRemote6Outputs
                    || templateSettings.Mode == DisplayTemplateSettings.TemplateModes.RelativeModuleRemote4Outputs)
                    // template is relative, set reference time of day
                    templateSettings.ReferenceTimeOfDay = DateTime.Now.ToString("HH:mm:ss");
        }
        /// <summary>
        /// An empty string clears the reference time on the same three relative-module modes.
        /// </summary>
        private void ResetReferenceTimeOfDayMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // get this template groups
            TemplateGroupSettings templateGroup = (sender as FrameworkElement).DataContext as TemplateGroupSettings;

            // loop over templates
            foreach (DisplayTemplateSettings templateSettings in templateGroup.DisplayTemplates)
                // check if template is relative module
                if (templateSettings.Mode == DisplayTemplateSettings.TemplateModes.RelativeModuleRemote7Outputs
                 || templateSettings.Mode == DisplayTemplateSettings.TemplateModes.RelativeModuleRemote6Outputs
                 || templateSettings.Mode == DisplayTemplateSettings.TemplateModes.RelativeModuleRemote4Outputs)
                    // template is relative, reset
                    templateSettings.ReferenceTimeOfDay = "";
        }
        /// <summary>
        /// The menu item's Tag holds the level as text, for example "3" becomes 3, and int.Parse
        /// throws on any other text. Passing isFromPort false forwards the line even while
        /// templates are active, and it is not counted as received activity for inactivity
        /// timeouts.
        /// </summary>
        private void DLineBrightness_Click(object sender, RoutedEventArgs e)
        {
            int dLineBrightness = int.Parse((sender as System.Windows.Controls.MenuItem).Tag.ToString());
            displayGroup.ParseAndForward(GazDLine.GetDLineBrightnessString(dLineBrightness), false);
        }

        #endregion
    }

    #endregion

}
