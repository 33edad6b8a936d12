/*
 * Base class for settings kept as an XML file. Loading picks a file and either deserializes it or
 * falls back to a new default instance, then remembers the file name and attribute overrides on
 * the object, so a later Save writes back to the same file with the same overrides. Saving
 * serializes into a temporary file and copies it over the target; a timestamped copy of the old
 * file is kept only when the save fails. During loading, an UnknownElement handler redirects
 * elements the current type no longer knows onto other properties, found by name through
 * reflection.
 */
using evdaro.Assorted;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace evdaro.Settings
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class XMLSettings : BaseSettings
    {
        /// <summary>
        /// Per-user folder "evdaro" inside My Documents, created on first load.
        /// </summary>
        protected static string pathUserDocs = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "evdaro");
        /// <summary>
        /// Shared by all loads: LoadFromFile resets it to null and sets it when deserializing
        /// fails, so it describes only the most recent load.
        /// </summary>
        public static Exception ExceptionOnLoadFromFile = null;

        /// <summary>
        /// Kept from the load so Save builds its XmlSerializer with the same overrides.
        /// </summary>
        private XmlAttributeOverrides xmlAttributeOverrideWhenLoaded;

        [Browsable(false)]
        public string SettingsFilename { get; set; }

        public XMLSettings()
        {
            SettingsFilename = "";
        }

        public static T LoadFromMyDocuments<T>(string appName, string filename = null)
            where T : XMLSettings
        {
            // An explicit file is used only if it exists; otherwise the default per-app file
            // applies, e.g. appName "Editor" gives settingsEditor.xml in that folder.
            if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                return XMLSettings.LoadFromFile<T>(filename);

            if (!Directory.Exists(pathUserDocs))
                Directory.CreateDirectory(pathUserDocs);
            // A missing file is not an error: LoadFromFile returns a default instance whose
            // SettingsFilename already points here, so the first save creates the file.
            return XMLSettings.LoadFromFile<T>(Path.Combine(pathUserDocs, "settings" + appName + ".xml"));
        }

        public void SaveToMyDocuments()
        {
            SaveToFile(SettingsFilename);
        }

        public void Save()
        {
            SaveToFile(SettingsFilename);
        }

        public void SaveToFile(string filename)
        {
            string backup = "";

            try
            {
                // The backup returns "" when the target does not yet exist, and the save goes on
                // regardless.
                backup = MakeBackup(filename);
            }
            catch (Exception)
            { 
            }

            try
            {
                // Writing to a temp file first means a serialization exception leaves the existing
                // settings file untouched; only a complete document is copied over it.
                var tempFileName = Path.GetTempFileName();

                StreamWriter writer = new StreamWriter(tempFileName);
                XmlSerializer serializer = new XmlSerializer(this.GetType(), xmlAttributeOverrideWhenLoaded);
                serializer.Serialize(writer, this);
                writer.Flush();
                writer.Close();

                File.Copy(tempFileName, filename, true);

            }
            catch (Exception err)
            {
                if (System.Diagnostics.Debugger.IsAttached) throw err;
                System.Windows.Forms.MessageBox.Show("Error on serializing settings: \n" + err.ToCombinedString());
                // Keep the backup when the save did not complete.
                backup = "";

                try
                {
                    // The error text is appended to a file beside the settings, e.g.
                    // settings.xml.error, and any failure to write it is ignored.
                    using (var errorWriter = new StreamWriter(filename + ".error", append: true))
                        errorWriter.WriteLine("Error serializing settings: " + err.ToCombinedString());
                }
                catch (Exception e)
                { 
                }
            }

            try
            {
                // A successful save removes the backup, so backups pile up only from failed saves
                // and failed loads.
                if (!string.IsNullOrEmpty(backup))
                    File.Delete(backup);
            }
            catch (Exception)
            { 
            }
        }

        public static T LoadFromFile<T>(string filename, string[] args = null, XmlAttributeOverrides or = null)
            where T : XMLSettings
        {
            if (args?.Length >= 1)
            {
                // Quotes are stripped from the first command-line argument, and it replaces
                // filename only if that path exists.
                var potential = args[0].Replace("\"", "");
                if (File.Exists(potential)) //if the file exists, load it instead
                    filename = potential;
            }

            ExceptionOnLoadFromFile = null;
            StreamReader reader = null;
            T settings = null;
            try
            {
                if (File.Exists(filename))
                {
                    reader = new StreamReader(filename);

                    XmlSerializer serializer = new XmlSerializer(typeof(T), or);
                    serializer.UnknownElement += new XmlElementEventHandler(xml_UnknownElement);

                    settings = (T)serializer.Deserialize(reader);
                }
                else
                {
                    // No file yet, so a fresh instance with its constructor defaults is used.
                    settings = (T)Activator.CreateInstance(typeof(T));
                }
            }
            catch (Exception err)
            {
                if (System.Diagnostics.Debugger.IsAttached) throw err;

                ExceptionOnLoadFromFile = err;

                // The unreadable file is copied aside before defaults are returned, because the
                // next save will overwrite it.
                MakeBackup(filename);
                settings = (T)Activator.CreateInstance(typeof(T));
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            // Set after the try so the defaults path also remembers where to save.
            settings.SettingsFilename = filename;
            settings.xmlAttributeOverrideWhenLoaded = or;
            return settings;
        }

        /// <summary>
        /// Runs for each element that has no matching member in the type being read. The listed
        /// names are moved to the same-named property of the object's RenderManager property, with
        /// the text converted by that property's type; decimal, double and float use the invariant
        /// culture, so "1.5" parses the same under any locale. An exception thrown here ends the
        /// Deserialize call, and LoadFromFile then falls back to defaults.
        /// </summary>
        static void xml_UnknownElement(object sender, XmlElementEventArgs e)
        {
            switch (e.Element.Name)
            {
                case "RenderScreenWidth":
                case "RenderScreensLeft":
                case "ScreensClientPort":
                case "RenderScreenHeight":
                case "RenderScreensTop":
                case "WorkingDirectory":
                case "RenderScreenIsTopMost":
                case "StartupLayoutFileName":
                case "DisableHighDpiScaling":
                case "BackgroundLayoutFilenames":
                case "Brightness":
                case "BackgroundColor":
                case "ScaleLayouts":
                case "TextClientPort":
                    {
                        var renderManager = e.ObjectBeingDeserialized.GetType().GetProperty("RenderManager").GetValue(e.ObjectBeingDeserialized, null);
                        var propToLoad = renderManager.GetType().GetProperty(e.Element.Name);
                        object val = null;
                        if (propToLoad.PropertyType == typeof(string))
                            val = e.Element.InnerText;
                        else if (propToLoad.PropertyType == typeof(int))
                            val = int.Parse(e.Element.InnerText);
                        else if (propToLoad.PropertyType == typeof(decimal))
                            val = decimal.Parse(e.Element.InnerText, CultureInfo.InvariantCulture);
                        else if (propToLoad.PropertyType == typeof(double))
                            val = double.Parse(e.Element.InnerText, CultureInfo.InvariantCulture);
                        else if (propToLoad.PropertyType == typeof(float))
                            val = float.Parse(e.Element.InnerText, CultureInfo.InvariantCulture);
                        else if (propToLoad.PropertyType == typeof(bool))
                            val = bool.Parse(e.Element.InnerText);
                        else if (propToLoad.PropertyType == typeof(string[]))
                            val = e.Element.InnerText.Split(new string[] {System.Environment.NewLine}, StringSplitOptions.None);
                        else
                        {
                            XmlSerializer s = new XmlSerializer(propToLoad.PropertyType);
                            var xml = e.Element.InnerXml.ToString();
                            // Other types are read by wrapping the element's inner XML in a root
                            // element named after the type, which matches XmlSerializer's default
                            // root name for plain class types, and deserializing that as a
                            // standalone document.
                            xml = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><{0} xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">{1}</{0}>", propToLoad.PropertyType.Name, xml);
                            StringReader r = new StringReader(xml);
                            val = s.Deserialize(r);
                        }

                        propToLoad.SetValue(renderManager, val, BindingFlags.SetProperty, null, null, null);
                }
                break;
            }

            if (e.Element.Name == "LineEnd")
            {
                var lineEndsProp = e.ObjectBeingDeserialized.GetType().GetProperty("LineEndings");
                if (lineEndsProp != null)
                {
                    int[] lineEnds;
                    int lineEndCode = 0;
                    // A number is taken as one character code, so "10" gives [10]; any other text
                    // gives each character's code, so "AB" gives [65, 66].
                    if (int.TryParse(e.Element.InnerText, out lineEndCode))
                    {
                        lineEnds = new[] { lineEndCode };
                    }
                    else
                    lineEnds = e.Element.InnerText.ToCharArray().Select(c => (int)c).ToArray();

                    lineEndsProp.SetValue(e.ObjectBeingDeserialized, lineEnds, null);
                }
            }

            if (e.Element.Name == "UseStreamSerialization")
            {
                var mode = bool.Parse(e.Element.InnerText);
                // The old boolean becomes the numeric SerializationMode, with true as 1 and false
                // as 0.
                e.ObjectBeingDeserialized.GetType().GetProperty("SerializationMode").SetValue(e.ObjectBeingDeserialized, mode ? 1 : 0);
            }
        }

        private static string MakeBackup(string filename)
        {
            try
            {
                // The name appends the time to the second, as settings.xml.backup followed by
                // yyyyMMddHHmmss. A second backup in the same second fails because File.Copy does
                // not overwrite, and the empty return then means no backup.
                var backup = Path.Combine(filename + ".backup" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                File.Copy(filename, backup);
                return backup;
            }
            catch (Exception e)
            {
            }

            return "";
        }

        [Browsable(false)]
        public string SettingsFilenameOnly
        {
            // For example, settingsEditor.xml in any folder gives settingsEditor.
            get { return Path.GetFileNameWithoutExtension(SettingsFilename); }
        }
    }
}
