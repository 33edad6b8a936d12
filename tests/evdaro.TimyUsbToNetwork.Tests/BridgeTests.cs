using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Alge;
using evdaro.Communication.Timing.Usb;
using evdaro.Settings;
using evdaroCommunication.Tests;
using Xunit;

namespace evdaro.TimyUsbToNetwork.Tests
{
    public class BridgeTests
    {
        [Fact]
        public void TimyLinesReachTheClientsOfPort5009AndTheRawLogAndClientLinesReachTheTimy()
        {
            string folder = Path.Combine(Path.GetTempPath(), "TimyUsbToNetwork" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Settings settings = new Settings();
            AlgeTimy timy = new AlgeTimy(null, settings.TimyUsb);
            evdaro.Communication.Communication outputPort = new evdaro.Communication.Communication(null, settings.OutputPort);
            evdaro.Logging.Logging rawLog = new evdaro.Logging.Logging(folder, "RawLog", true);
            new Bridge(timy, outputPort, rawLog);
            TimyUsbDevice device = TimyUsbDevice.Attach(1);
            try
            {
                outputPort.Connect();
                using (TcpClient client = new TcpClient("127.0.0.1", 5009))
                {
                    Wait.Until(() => outputPort.ConnectedClientsCount == 1);
                    device.SendLine(" 0012 C1  10:31:22.1234 00");

                    client.ReceiveTimeout = Wait.Timeout;
                    StringBuilder received = new StringBuilder();
                    while (!received.ToString().EndsWith("\r"))
                        received.Append((char)client.GetStream().ReadByte());
                    Assert.Equal(" 0012 C1  10:31:22.1234 00\r", received.ToString());

                    client.GetStream().Write(Encoding.ASCII.GetBytes("NWOCT\r"), 0, 6);
                    Wait.Until(() => device.Received.Contains("NWOCT"));
                }
                Assert.Contains("\t 0012 C1  10:31:22.1234 00", File.ReadAllText(rawLog.Filename));
            }
            finally
            {
                device.Detach();
                timy.Stop();
                outputPort.Disconnect();
            }
        }

        [Fact]
        public void SettingsKeepTheTimyProgramAndTheOutputPort()
        {
            string file = Path.Combine(Path.GetTempPath(), "TimyUsbToNetwork" + Guid.NewGuid().ToString("N") + ".xml");
            Settings settings = XMLSettings.LoadFromFile<Settings>(file);
            Assert.Equal(5009, settings.OutputPort.TcpServerSettings.LocalPort);
            settings.TimyUsb.Program = evdaro.Communication.Timing.TimyDevices.Alge_Timy_LapTimer;
            settings.OutputPort.TcpServerSettings.LocalPort = 5010;
            settings.Save();

            Settings loaded = XMLSettings.LoadFromFile<Settings>(file);
            Assert.Null(XMLSettings.ExceptionOnLoadFromFile);
            Assert.Equal(evdaro.Communication.Timing.TimyDevices.Alge_Timy_LapTimer, loaded.TimyUsb.Program);
            Assert.Equal(5010, loaded.OutputPort.TcpServerSettings.LocalPort);
            Assert.Equal(evdaro.Communication.CommunicationSettings.enumLayer.TcpServer, loaded.OutputPort.Layer);
            File.Delete(file);
        }
    }
}
