using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using evdaro.UserInterface;

namespace evdaro.Settings
{
    /// <summary>
    /// Common base of the settings classes: an XML text form of the object, the settings dialog,
    /// and change notification for bound settings.
    /// </summary>
    [Serializable]
    public class BaseSettings : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string SerializeToString()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(GetType()).Serialize(writer, this);
                return writer.ToString();
            }
        }

        public static T LoadFromString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public bool ShowDialog()
        {
            return ShowDialog(this);
        }

        /// <summary>
        /// Edits the object in place in the property-grid dialog; true when closed with OK.
        /// </summary>
        public static bool ShowDialog(object settings, string title = "", bool expanded = false)
        {
            using (var dialog = new EditSettings(settings))
            {
                if (!string.IsNullOrEmpty(title))
                    dialog.Text = title;
                if (expanded)
                    dialog.ExpandAll();
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            }
        }
    }
}
