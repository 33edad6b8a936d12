using System.IO;
using evdaro.Clients.Packets;
using evdaro.RemoteManagement;
using evdaro.RemoteManagement.Hosts;
using evdaroCommunication.Tests;
using RemoteClientAgent;
using Xunit;

namespace NetworkOverview.Tests
{
    /// <summary>
    /// Client PCs through the agent stand-in on this machine (the client's Port setting).
    /// </summary>
    public class ClientTests
    {
        public ClientTests()
        {
            Program.Settings = new Settings { SleepDuration = 1000 };
        }

        [Fact]
        public void ClientShowsTheAgentsScreenAndSendsItsCommands()
        {
            int port = Wait.FreeTcpPort();
            using (Agent agent = new Agent(port))
            {
                Config config = new Config();
                config.HostsGroups.Hosts.Add(new ClientSettings { Name = "pc", RemoteHost = "127.0.0.1", Port = port });
                Program.HostsDispatcher = new HostsDispatcher(config);
                ClientManager manager = new ClientManager(config);
                Client client = Assert.Single(manager.Clients);

                Wait.Until(() => client.Screenshot != null);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { client.Screenshot[0], client.Screenshot[1], client.Screenshot[2], client.Screenshot[3] });

                client.Reboot();
                Assert.True(Assert.IsType<RequestShutdown>(Wait.Next(agent.Received)).Reboot);
                client.Shutdown();
                Assert.False(Assert.IsType<RequestShutdown>(Wait.Next(agent.Received)).Reboot);

                Program.Settings.InfosystemUrl = "http://127.0.0.1/info";
                client.StartInfosystemChrome();
                Assert.Equal("--kiosk http://127.0.0.1/info", Assert.IsType<RequestProcessStart>(Wait.Next(agent.Received)).Arguments);
                client.StopInfosystem();
                Assert.Equal("chrome", Assert.IsType<RequestProcessStop>(Wait.Next(agent.Received)).ProcessName);

                string script = Path.Combine(Path.GetTempPath(), "restart.ps1");
                File.WriteAllText(script, "Restart-Service Spooler");
                client.SendScript(script);
                RequestScript sent = Assert.IsType<RequestScript>(Wait.Next(agent.Received));
                Assert.Equal("restart.ps1", sent.FileName);
                Assert.Equal("Restart-Service Spooler", sent.Script);
                File.Delete(script);

                client.Remove();
                Assert.Empty(manager.Clients);
                Assert.Empty(config.HostsGroups.Hosts);
                manager.Stop();
                Program.HostsDispatcher.Stop();
            }
        }
    }
}
