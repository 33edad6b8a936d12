using System.IO;
using evdaro.Communication;
using Screens.Exchange.Packets;
using Xunit;

namespace ScreensClient.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsSaveAndLoadLayoutsSequencesAndPorts()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // As App loads them: a missing file gives the defaults, a TCP client to the server here.
            Settings settings = Settings.LoadFromFile<Settings>(file);
            CommunicationSettings server = settings.ScreensClientSettings.Ports[0];
            Assert.Equal("TcpClient localhost:6610", server.ToString());
            Assert.Equal(StreamSerializationModes.Binary, server.SerializationMode);

            settings.Layouts.Add(new LayoutPacket { Filename = "Live.xaml", LayoutName = "Live", Properties = { new SetPropertyPacket { ElementName = "Name", PropertyName = "Text", Value = "Muster" } } });
            settings.Sequences.Add(new SequencePacket { SequenceName = "Loop", Layouts = { new SequenceLayout { LayoutName = "Live", SecondsElapsed = 5 } } });
            settings.DisplayBoardPort.SerialSettings.Port = "/dev/ttyS1";
            settings.Brightness = 40;
            settings.Save();

            Settings loaded = Settings.LoadFromFile<Settings>(file);
            File.Delete(file);
            Assert.Equal("Muster", loaded.Layouts[0].Properties[0].Value);
            Assert.Equal("Live.xaml", loaded.Layouts[0].Filename);
            Assert.Equal(5, loaded.Sequences[0].Layouts[0].SecondsElapsed);
            Assert.Equal("Serial /dev/ttyS1,2400,None,8,None,One", loaded.DisplayBoardPort.ToString());
            Assert.Equal(40, loaded.Brightness);
            Assert.Single(loaded.ScreensClientSettings.Ports);
        }
    }
}
