using System;
using evdaro.RemoteManagement;
using evdaro.RemoteManagement.Services;
using evdaroCommunication.Tests;
using Xunit;

namespace NetworkOverview.Tests
{
    public class ServiceTests
    {
        public ServiceTests()
        {
            Program.Settings = new Settings { SleepDuration = 100 };
        }

        private static ServicesDispatcher Services(params ServiceSettings[] services)
        {
            Config config = new Config();
            config.ServicesGroups.Services.AddRange(services);
            return Program.ServicesDispatcher = new ServicesDispatcher(config);
        }

        [Fact]
        public void SerialUpsReportsOnBattery()
        {
            using (PseudoTerminal ups = new PseudoTerminal())
            {
                UpsSerial service = (UpsSerial)Services(new UpsSettings { Name = "ups", Port = ups.SlaveName }).Groups.Services[0];

                ups.ReadUntil("Y");
                ups.Write("SM\r\n");
                ups.ReadUntil("Q");
                ups.Write("10\r\n");
                ups.ReadUntil("f");
                ups.Write("080.0\r\n");
                Wait.Until(() => service.IsAlive);
                service.Dispose();

                Assert.Equal(UpsPowerStates.OnBattery_BatteryGood, service.PowerState);
                Assert.False(service.IsGoodCondition);
                Assert.Equal("On battery", service.StatusText);
                Assert.Equal("Battery 80%", service.InfoText);
            }
        }

        [Fact]
        public void UpsWithoutDeviceIsDown()
        {
            ServicesDispatcher dispatcher = Services(new UpsSettings { Name = "serial", Port = "/dev/no-such-ups" }, new UpsUsbSettings { Name = "usb" });

            foreach (Service service in dispatcher.Groups.Services)
                Wait.Until(() => service.StatusText != "");
            dispatcher.Stop();

            Assert.All(dispatcher.Groups.Services, service => Assert.False(service.IsAlive));
        }

        [Fact]
        public void ServiceChangesAreRaisedOnTheServices()
        {
            ServicesDispatcher dispatcher = Services();
            Program.HostsDispatcher = new evdaro.RemoteManagement.Hosts.HostsDispatcher(new Config());
            ServicesGroupSettings from = new ServicesGroupSettings { Name = "from" }, to = new ServicesGroupSettings { Name = "to" };
            from.Services.Add(new UpsSettings { Name = "ups", Port = "/dev/no-such-ups" });
            dispatcher.Groups.Add(new ServicesGroup(dispatcher.Groups, from));
            dispatcher.Groups.Add(new ServicesGroup(dispatcher.Groups, to));
            int servicesChanged = 0, hostsChanged = 0;
            dispatcher.Changed += (s, e) => servicesChanged++;
            Program.HostsDispatcher.Changed += (s, e) => hostsChanged++;

            Service service = dispatcher.Groups.Groups[0].Services[0];
            dispatcher.Groups.Groups[1].Add(service);
            Assert.Same(dispatcher.Groups.Groups[1], service.Parent);
            Assert.Same(service.Settings, Assert.Single(to.Services));
            Assert.Empty(from.Services);
            service.Remove();
            dispatcher.Groups.Groups[0].Remove();

            Assert.Equal(3, servicesChanged);
            Assert.Equal(0, hostsChanged);
            Assert.Empty(to.Services);
            Assert.Single(dispatcher.Groups.Settings.Groups);
            dispatcher.Stop();
        }
    }
}
