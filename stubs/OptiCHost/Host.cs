// Stand-in for the OptiC host program, which loads the Additional Timing Library. An example that
// does what the host does and no more: it writes the host's install directory to the registry
// (Mono keeps a registry of its own), loads the library's settings, creates AdditionalTiming,
// connects it, answers its questions and writes what it reports to the console. The settings are
// not saved (under Mono too a settings file is read, saved and read back). The heat calls
// (AdditionalTiming.OptiExchange.SetFinishFocusHeat, ProcessHeatStart, ...) are made on it by the
// host's heat windows, which are not rebuilt.
using System;
using System.IO;
using evdaro.AdditionalTimingLibrary;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using Microsoft.Win32;

namespace OptiCHost
{
    public class Host
    {
        public AdditionalTiming Atl { get; private set; }

        /// <summary>
        /// Where the host's installer writes its directory, which holds ExchangeFiles.
        /// </summary>
        public static void RegisterInstallDirectory(OptiCVersions version, string directory)
        {
            string key = version == OptiCVersions.OptiC2 ? @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\SELVAREL\ATL" : @"HKEY_CURRENT_USER\Software\PRISARIO";
            Registry.SetValue(key, "InstallDir", directory);
        }

        public Host(AdditionalTimingSettings settings, OptiCVersions version, TextWriter log)
        {
            Atl = new AdditionalTiming(null, settings, version);
            Atl.ImpulseReceived += (sender, e) => log.WriteLine("Impulse: bib " + e.Bib + ", channel " + e.Channel + ", " + e.Timestamp);
            Atl.TotzeitImpulseReceived += (sender, e) => log.WriteLine("Impulse within the dead time: bib " + e.Bib + ", channel " + e.Channel + ", " + e.Timestamp);
            Atl.PassingReceived += (sender, e) => log.WriteLine("Passing: transponder " + e.TransponderCode + ", bib " + e.Bib + ", " + e.Timestamp);
            Atl.WindReceived += (sender, e) => log.WriteLine("Wind: " + e.Wind);
            Atl.TimingConnectionStateChanged += (sender, e) => log.WriteLine("Timing port: " + e.ConnectionState);
            Atl.IdCamObjectReceived += (sender, e) => log.WriteLine("From the ID camera: " + e.Object);
            Atl.OptiExchange.Log += (sender, e) => log.WriteLine(e.LogLevel + ": " + e.Message);
            Atl.OptiExchange.HeatReactiontimesReceived += (sender, e) => log.WriteLine("Reaction times received" + (e.Exception != null ? ": " + e.Exception.Message : ""));
            Atl.OptiExchange.RecordingStateChanged += (sender, e) => log.WriteLine("Recording: " + e.Record + " for " + e.Timeout);
            // The host's own meet; this example holds none.
            Atl.OptiExchange.GetMeetStructure += () => new OptiMeet();
        }

        /// <summary>
        /// OptiCHost.exe [settings file] [OptiC2|OptiC3]: the install directory is the program's
        /// own; its ExchangeFiles folder would hold the licence file.
        /// </summary>
        public static void Main(string[] args)
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            string settingsFile = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(directory, "AdditionalTimingSettings.xml"));
            OptiCVersions version = args.Length > 1 ? (OptiCVersions)Enum.Parse(typeof(OptiCVersions), args[1]) : OptiCVersions.OptiC2;

            RegisterInstallDirectory(version, directory);
            AdditionalTimingSettings settings = AdditionalTimingSettings.Load(settingsFile);
            Host host = new Host(settings, version, Console.Out);
            host.Atl.Connect();
            Console.WriteLine(host.Atl.VersionString);
            Console.WriteLine("Licences: " + host.Atl.Dongle.GetAllLicensesForAttachedUsbDonglesOrConnectedCameras());
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            host.Atl.Disconnect();
        }
    }
}
