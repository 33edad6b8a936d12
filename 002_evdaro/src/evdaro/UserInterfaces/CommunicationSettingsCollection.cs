using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
    /// <summary>
    /// Dialog that displayes a collection of communication settings
    /// </summary>
    public partial class CommunicationSettingsCollection : Form
    {
        List<evdaro.Communication.CommunicationSettings> settings;

        /// <summary>
        /// Uses the given array of settings to display+instantiate DialogResult
        /// </summary>
        /// <param name="settings"></param>
        public CommunicationSettingsCollection(evdaro.Communication.CommunicationSettings[] settings)
        {
            InitializeComponent();
            // Copies into a new list, so adding or removing entries does not change the caller's
            // array, though the setting objects themselves are shared.
            this.settings = new List<Communication.CommunicationSettings>(settings);
        }

        private void Form_Load(object sender, EventArgs e)
        {
            RefreshCollection(false);
        }

        /// <summary>
        /// Gets the list of communication settings
        /// If this function is called while in editing mode,
        /// the dialog will still reference the same objects in the array
        /// </summary>
        /// <returns></returns>
        public evdaro.Communication.CommunicationSettings[] GetCommunicationSettings()
        {
            // Returns a fresh array over the same objects, so edits already saved into them are
            // visible to the caller.
            return settings.ToArray();
        }

        DateTime lastKeyTime = DateTime.MinValue;
        private void DialogResult_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    {
                        //Close
                        if ((DateTime.Now.Subtract(lastKeyTime).TotalSeconds < 1))
                        {
                        Close();
                    }

                        lastKeyTime = DateTime.Now;
                        break;
                    }
            }
        }

        private void CommunicationSettingsCollection_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Save the current setting to its object
            //Get the seleccted settings, and display them
            if (communicationSettingsControl1.Enabled)
            {
                communicationSettingsControl1.SaveCommunicationSettings();
            }

            communicationSettingsControl1.SetCommunicationSettings(settingsCollection.SelectedItem as evdaro.Communication.CommunicationSettings);

            // A cleared selection passes null to the editor and disables delete.
            buttonDel.Enabled = (settingsCollection.SelectedItem != null);
        }

        private void buttonDel_Click(object sender, EventArgs e)
        {
            DeleteSelectedItem();
        }

        private void DeleteSelectedItem()
        {
            // With no selection, SelectedItem is null and there is nothing to remove.
            if (settingsCollection.SelectedIndex < 0) { return; }

            settings.Remove(settingsCollection.SelectedItem as evdaro.Communication.CommunicationSettings);

            //Refresh collection, not not change to next since the user explicitly wants a deletion
            RefreshCollection(false);
        }

        /// <summary>
        /// Refreshes the collection with ListBox
        /// Tries to stay on the old selected item if desired
        /// </summary>
        /// <param name="stayOnOld"></param>
        private void RefreshCollection(bool stayOnOld)
        {
            int oldSelected = settingsCollection.SelectedIndex;


            // The handler is detached so that clearing and refilling the list does not save and
            // reload the editor during a refresh caused by an edit.
            if (stayOnOld)
            {
                //We stay on the old, so avoid doing anything that loads the settings again
                settingsCollection.SelectedIndexChanged -= CommunicationSettingsCollection_SelectedIndexChanged;
            }
            
            settingsCollection.Items.Clear();

            settingsCollection.Items.AddRange(settings.ToArray());

            // The handler is reattached after the old selection is restored, whether or not the
            // old index is still in range.
            if (stayOnOld && oldSelected >= 0 && oldSelected < settingsCollection.Items.Count)
            {
                //Select old one
                settingsCollection.SelectedIndex = oldSelected;
            }

            if (stayOnOld)
            {
                settingsCollection.SelectedIndexChanged += CommunicationSettingsCollection_SelectedIndexChanged;
            }
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            AddItem();
        }

        /// <summary>
        /// Adds an item to the collection and automatically displays it
        /// </summary>
        private void AddItem()
        {
            evdaro.Communication.CommunicationSettings newSetting = new evdaro.Communication.CommunicationSettings();

            settings.Add(newSetting);
            
            RefreshCollection(false);

            // Selecting the new item raises SelectedIndexChanged, which loads it into the editor.
            settingsCollection.SelectedItem = newSetting;
        }

        private void communicationSettingsControl1_PropertyChanged()
        {

            // Refreshes the list so the item text follows edits while the selection stays on the
            // same entry.
            RefreshCollection(true);//Keep the same 
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
