using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using evdaro.Wpf;

namespace evdaro.Settings
{
    /// <summary>
    /// The settings class can be extended to make settings persistant
    /// It must either be serializable or implement IXmlSerializable or ISerializable
    /// </summary>
    [Serializable]
    public class BinarySettings : NotifyPropertyChanged
    {
        /// <summary>
        /// The user's document folder
        /// </summary>
        protected static string pathUserDocs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "evdaro");

       
        /// <summary>
        /// The path of the file in which the settings object has been deserialized from
        /// </summary>
        public string SettingsFilename = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public BinarySettings()
        {
            // Failures are swallowed here. If the folder cannot be created, a later Save into it
            // fails and is reported there instead.
            try
            {
                if (!Directory.Exists(pathUserDocs))
                {
                    Directory.CreateDirectory(pathUserDocs);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Loads an instance with a given name from the user's document folder. If no instance is available, a new instance is created and returned
        /// </summary>
        /// <typeparam name="T">Type of a class that extends the Settings class</typeparam>
        public static T LoadFromMyDocuments<T>(string appName) where T : BinarySettings
        {
            // For example, appName "Foo" gives "<Personal folder>\evdaro\settingsFoo.obj". An
            // empty appName gives "settings.obj".
            return LoadFromFile<T>(Path.Combine(pathUserDocs, "settings" + appName + ".obj"));
        }


        /// <summary>
        /// Expects the Base64 text produced by SerializeToString. Malformed Base64 makes
        /// Convert.FromBase64String throw.
        /// </summary>
        public static T DeserializeFromString<T>(string str) where T : BinarySettings
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(str)))
                return (T)new BinaryFormatter().Deserialize(stream);
        }

        /// <summary>
        /// Null or any non-string input yields a new default instance of T instead of an exception.
        /// </summary>
        public static T DeserializeFromString<T>(object obj) where T : BinarySettings
        {
            if ((obj == null) || !(obj is string))
            {
                return (T)Activator.CreateInstance(typeof(T));
            }
            else
            {
                return DeserializeFromString<T>(obj as string);
            }
        }

        public string SerializeToString()
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, this);
                return Convert.ToBase64String(stream.ToArray());
            }
        }


        /// <summary>
        /// Saves the settings instance to the user's document folder
        /// </summary>
        public void Save()
        {

            // Writes back to the file this instance was loaded from. An empty SettingsFilename
            // makes the write throw, which is handled by the error path below.
            Save(SettingsFilename);
        }

        /// <summary>
        /// Saves the settings instance to a given filename
        /// </summary>
        public void Save(string filename)
        {
            try
            {

                // Serializing into memory first means a serialization failure never touches the
                // file on disk. Only WriteAllBytes writes to it.
                MemoryStream fs = new MemoryStream();

                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(fs, this);
                File.WriteAllBytes(filename, fs.ToArray());
                fs.Close();
            }
            catch (Exception ex)
            {
                // With a debugger attached the error propagates instead of being shown in a
                // message box.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    throw ex;
                }
                // Copies the current file aside before reporting the error.
                MakeBackup(filename);
                MessageBox.Show("Error on serializing settings: \n" + ex.Message);
            }
        }

        /// <summary>
        /// Loads a settings instance from the specified filename
        /// </summary>
        public static T LoadFromFile<T>(string filename) where T:BinarySettings
        {
            T result;
            FileStream fs = null;
            try
            {

                // OpenOrCreate creates an empty file when none exists. Deserializing that file
                // throws, which leads to the default instance below.
                fs = new FileStream(filename, FileMode.OpenOrCreate);
                BinaryFormatter formatter = new BinaryFormatter();

                result = (T)formatter.Deserialize(fs);

            }
            catch (Exception)
            {

                MakeBackup(filename);
                result = (T)Activator.CreateInstance(typeof(T));
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            // Set on both the loaded and the fallback instance, so a later Save() writes to this
            // same path.
            result.SettingsFilename = filename;
            return result;
        }

        private static void MakeBackup(string filename)
        {
            try
            {
                // The yyyyMMddHHmmss suffix keeps successive backups apart. A second backup within
                // the same second makes Copy throw, and that is ignored.
                File.Copy(filename, filename + ".backup" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            catch (Exception)
            {
            }
        }
    }
}
