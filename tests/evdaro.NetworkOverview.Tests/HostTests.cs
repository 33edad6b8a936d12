using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using evdaro.RemoteManagement;
using evdaro.RemoteManagement.Hosts;
using evdaro.RemoteManagement.Services;
using evdaroCommunication.Tests;
using Xunit;

namespace NetworkOverview.Tests
{
    public class HostTests
    {
        public HostTests()
        {
            Program.Settings = new Settings { SleepDuration = 50 };
        }

        [Fact]
        public void PingMarksAHostAliveAndResetClearsItsStatistics()
        {
            Host host = new Host(null, new HostSettings { Name = "gateway", RemoteHost = "127.0.0.1" });
            host.Dispose();
            host.PingSync();

            Assert.True(host.IsAlive);
            Assert.EndsWith("ms", host.StatusText);
            Assert.Equal("100%", host.StatisticsText);

            host.ResetStatistics();
            Assert.Equal("---", host.StatisticsText);
        }

        [Fact]
        public void ConstantPingCountsTheRepliesBeforeIt()
        {
            List<evdaro.RemoteManagement.Windows.PingReply> replies = new List<evdaro.RemoteManagement.Windows.PingReply>();
            using (Ping ping = new Ping())
            {
                for (int i = 0; i < 3; i++)
                    replies.Insert(0, new evdaro.RemoteManagement.Windows.PingReply(ping.Send("127.0.0.1", 500), replies));
            }

            Assert.True(replies[0].IsSuccess);
            Assert.StartsWith("2 sent, 2 success, 100% success, ", replies[0].AllRepliesInfoString);
        }

        [Fact]
        public void GroupsBuildEachHostTypeAndADraggedHostKeepsPinging()
        {
            Config config = new Config();
            HostsGroupSettings first = new HostsGroupSettings { Name = "first" };
            first.Hosts.Add(new HostSettings { Name = "gateway", RemoteHost = "127.0.0.1" });
            first.Hosts.Add(new ClientSettings { Name = "pc", RemoteHost = "127.15.0.99", Port = Wait.FreeTcpPort() });
            first.Hosts.Add(new EthernetVoltmeterSettings { Name = "battery", RemoteHost = "127.15.0.99" });
            first.Hosts.Add(new NanostationSettings { Name = "link", RemoteHost = "127.15.0.99" });
            first.Hosts.Add(new AirCamSettings { Name = "cam", RemoteHost = "127.15.0.99" });
            config.HostsGroups.Groups.Add(first);
            config.HostsGroups.Groups.Add(new HostsGroupSettings { Name = "second" });
            HostsDispatcher dispatcher = Program.HostsDispatcher = new HostsDispatcher(config);

            HostsGroup from = dispatcher.Groups.Groups[0], to = dispatcher.Groups.Groups[1];
            Assert.Equal(new[] { "Host", "Client", "EthernetVoltmeter", "Nanostation", "AirCam" }, from.Hosts.Select(h => h.HostType));
            Assert.Equal("pc", Assert.Single(dispatcher.Groups.Clients).Settings.Name);

            Host gateway = from.Hosts[0];
            to.Add(gateway);
            Assert.Same(to, gateway.Parent);
            Assert.DoesNotContain(gateway.Settings, first.Hosts);
            Assert.Same(gateway.Settings, Assert.Single(to.Settings.Hosts));

            int sent = gateway.TotalSent;
            Wait.Until(() => gateway.TotalSent > sent + 1);
            dispatcher.Stop();
        }

        [Fact]
        public void ConfigSavesAndLoadsEveryHostAndServiceType()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".networkOverviewConfig");
            Config config = Config.LoadFromFile<Config>(file);
            Assert.Empty(config.HostsGroups.Groups);

            HostsGroupSettings venue = new HostsGroupSettings { Name = "venue" };
            venue.Hosts.Add(new NanostationSettings { Name = "link", RemoteHost = "127.15.0.2", Password = "secret" });
            venue.Hosts.Add(new ClientSettings { Name = "pc", RemoteHost = "127.0.0.1", Port = 4711 });
            venue.Hosts.Add(new AirCamSettings { Name = "cam", RequiresAuthentication = false });
            venue.Hosts.Add(new EthernetVoltmeterSettings { Name = "battery" });
            venue.Hosts.Add(new HostSettings { Name = "gateway" });
            config.HostsGroups.Groups.Add(venue);
            config.ServicesGroups.Services.Add(new UpsSettings { Name = "ups", Port = "/dev/ttyS1" });
            config.ServicesGroups.Services.Add(new UpsUsbSettings { Name = "usb" });
            config.Save();

            Config loaded = Config.LoadFromFile<Config>(file);
            File.Delete(file);
            List<HostSettings> hosts = loaded.HostsGroups.Groups.Single().Hosts;
            Assert.Equal(new[] { "NanostationSettings", "ClientSettings", "AirCamSettings", "EthernetVoltmeterSettings", "HostSettings" }, hosts.Select(h => h.GetType().Name));
            Assert.Equal("secret", ((NanostationSettings)hosts[0]).Password);
            Assert.Equal(4711, ((ClientSettings)hosts[1]).Port);
            Assert.False(((AirCamSettings)hosts[2]).RequiresAuthentication);
            Assert.Equal("/dev/ttyS1", ((UpsSettings)loaded.ServicesGroups.Services[0]).Port);
            Assert.IsType<UpsUsbSettings>(loaded.ServicesGroups.Services[1]);
        }

        [Fact]
        public void VncStartsTheSettingsProgramWithTheHost()
        {
            string script = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sh"), output = script + ".out";
            File.WriteAllText(script, "echo \"$@\" > " + output + "\n");
            Program.Settings.VncPath = "\"/bin/sh\"";
            Program.Settings.VncParameters = script + " -connect {host} -password x";

            Host host = new Host(null, new HostSettings { Name = "pc", RemoteHost = "127.0.0.1" });
            host.Dispose();
            host.OpenVnc();

            Wait.Until(() => File.Exists(output) && File.ReadAllText(output) != "");
            Assert.Equal("-connect 127.0.0.1 -password x\n", File.ReadAllText(output));
            File.Delete(script);
            File.Delete(output);
        }
    }
}
