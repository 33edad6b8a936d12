using System;
using System.IO;
using System.Linq;
using evdaro.Logging;
using evdaro.Settings;
using Xunit;

namespace evdaro.Tests
{
    public class SampleSettings : XMLSettings
    {
        public string Port { get; set; } = "COM1";
        public int Baud { get; set; } = 9600;
        public evdaro.Competition.Precision Precision { get; set; } = evdaro.Competition.Precision.Hundredths;
    }

    [Serializable]
    public class SampleBinarySettings : BinarySettings
    {
        public string Name = "";
    }

    public class SettingsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "evdaro.Tests." + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void XmlSettingsSaveAndLoad()
        {
            string file = Path.Combine(folder, "settings.xml");
            var settings = XMLSettings.LoadFromFile<SampleSettings>(file);
            Assert.Equal("COM1", settings.Port);
            settings.Port = "/dev/pts/3";
            settings.Save();
            var loaded = XMLSettings.LoadFromFile<SampleSettings>(file);
            Assert.Equal("/dev/pts/3", loaded.Port);
            Assert.Equal(9600, loaded.Baud);
            // An alias of a precision is stored under its first name.
            Assert.Contains("<Precision>p1_100</Precision>", File.ReadAllText(file));
        }

        [Fact]
        public void SettingsRoundTripThroughStrings()
        {
            string xml = new SampleSettings { Baud = 19200 }.SerializeToString();
            Assert.Equal(19200, BaseSettings.LoadFromString<SampleSettings>(xml).Baud);
            string text = new SampleBinarySettings { Name = "Finish" }.SerializeToString();
            Assert.Equal("Finish", BinarySettings.DeserializeFromString<SampleBinarySettings>(text).Name);
        }

        [Fact]
        public void LoggingWritesItsFileAndRaisesLogOccured()
        {
            var log = new Logging.Logging(folder, "test.log", false);
            LogEventArgs received = null;
            log.LogOccured += (s, e) => received = e;
            log.Log(LogTypes.Warning, "Timer", "Battery low");
            log.Log("Shown only in the file");
            log.Close();
            Assert.Equal(LogTypes.Warning, received.Type);
            Assert.Equal("Battery low", received.Text);
            string[] lines = File.ReadAllLines(log.Filename);
            Assert.Contains(lines, l => l.EndsWith("\tWarning\tTimer\tBattery low"));
            Assert.Contains(lines, l => l.EndsWith("\tShown only in the file"));
        }

        [Fact]
        public void EncryptionRoundTrip()
        {
            string secret = evdaro.Encryption.Encryption.Encrypt("ACCC8E000001", "key");
            Assert.NotEqual("ACCC8E000001", secret);
            Assert.Equal("ACCC8E000001", evdaro.Encryption.Encryption.Decrypt(secret, "key"));
        }

        [Fact]
        public void LocalizedTextsComeFromTheResources()
        {
            Assert.Equal("Enabled", evdaro.Wpf.Strings.Enabled);
            var table = new evdaro.Localization.DataTableLocalization(null);
            table.DataTable.Rows.Add("Start", "en", "Start %1");
            Assert.Equal("Start 12", table.GetString("Start", new object[] { 12 }));
            Assert.Equal("-Missing- not found", table.GetString("Missing"));
        }
    }
}
