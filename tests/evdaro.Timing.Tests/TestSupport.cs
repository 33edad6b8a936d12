using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using Xunit;

// The parsers keep static state (P3 buffer, Orbits start time, RaceResult counters): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TimingTests
{
    /// <summary>Every timing event as one line of text, e.g. "Channel 12 C1 10:00:01.234 Regular".</summary>
    public class EventLog
    {
        readonly List<string> lines = new List<string>();
        readonly Action<string> echo;

        public EventLog(TimingEvents e, Action<string> echo = null)
        {
            this.echo = echo;
            e.Channel += (s, a) => Add($"Channel {a.Bib} {a.Channel} {T(a.Time)} {a.ChannelType}");
            e.Passing += (s, a) => Add($"Passing {a.Bib} {a.Code} {a.Channel} {T(a.Time)}{(a.IsStoredDetection ? " stored" : "")}");
            e.BibTimeFinished += (s, b, t) => Add($"Finished {b} {T(t)}");
            e.BibStaged += (s, b, st) => Add($"Staged {b} {st}");
            e.BibCourseSelected += (s, b, c, st) => Add($"Course {b} {c} {st}");
            e.Speed += (s, a) => Add($"Speed {a.Bib} {a.Channel} {a.Speed.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            e.ChannelStatesReceived += (s, a) => Add($"States {T(a.TimeOfDay)} {string.Concat(a.Channels.Select(c => c ? '1' : '0'))}");
            e.SecondsOrPointsReceived += (s, a) => Add($"Points {a.Bib} {a.Type} {a.ValueString}");
            e.TrainingRefReceived += (s, a) => Add($"TrainingRef {a.Bib} {a.Run} {a.MeasurementPoint} {a.Type} {T(a.Runtime)}");
            e.BibLapFinished += (s, b, lap, t) => Add($"Lap {b} {lap} {T(t)}");
            e.BibTimeReceived += (s, b, t) => Add($"TimeReceived {b} {T(t)}");
            e.RunFinished += (s, b, t) => Add($"RunFinished {b} {T(t)}");
            e.BibTransited += (s, b, t) => Add($"Transited {b} {T(t)}");
            e.IrmStatusReceived += (s, a) => Add($"Irm {a.Bib} dsq={a.IsDisqualified} dns={a.IsDidNotStart} dnf={a.IsDidNotFinish}");
            e.Heartbeat += (s, a) => Add($"Heartbeat {T(a.Heartbeat)}");
        }

        static string T(Time t) => t == null ? "-" : t.ToString(Precision.p1_1000);

        void Add(string line)
        {
            lock (lines) { lines.Add(line); Monitor.PulseAll(lines); }
            echo?.Invoke(line);
        }

        public string[] Lines { get { lock (lines) return lines.ToArray(); } }

        /// <summary>Waits until the expected lines have been logged (in any order).</summary>
        public void Expect(params string[] expected)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            lock (lines)
                while (expected.Except(lines).Any() && DateTime.UtcNow < end)
                    Monitor.Wait(lines, 100);
            Assert.Empty(expected.Except(Lines));
        }
    }

    public static class Wait
    {
        public static void Until(Func<bool> condition, string what, int seconds = 10)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>A device on 127.0.0.1 that a TcpClient port connects to.</summary>
    public sealed class LoopbackDevice : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        TcpClient client;
        NetworkStream stream;
        readonly List<byte> received = new List<byte>();

        public LoopbackDevice() { listener.Start(); }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Accept()
        {
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(10000), "the port did not connect");
            client = accept.Result;
            stream = client.GetStream();
            new Thread(() =>
            {
                byte[] buffer = new byte[4096];
                int n;
                try { while ((n = stream.Read(buffer, 0, buffer.Length)) > 0) lock (received) received.AddRange(buffer.Take(n)); }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Send(string text) => Send(Encoding.ASCII.GetBytes(text));
        public void Send(byte[] bytes) => stream.Write(bytes, 0, bytes.Length);

        public string Received { get { lock (received) return Encoding.GetEncoding("ISO-8859-1").GetString(received.ToArray()); } }

        public void ExpectReceived(string text) => Wait.Until(() => Received.Contains(text), "the port to send " + text);

        public void Dispose() { client?.Close(); listener.Stop(); }
    }

    public static class Ports
    {
        /// <summary>A port for the device with its default settings, as a TcpClient to 127.0.0.1:port.</summary>
        public static Timing TcpClient(Devices device, int port)
        {
            TimingSettings s = new TimingSettings { Device = device };
            s.AppyDefaultSettings();
            s.Layer = CommunicationSettings.enumLayer.TcpClient;
            s.TcpClientSettings.RemoteHost = "127.0.0.1";
            s.TcpClientSettings.RemotePort = port;
            return new Timing(s);
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    /// <summary>
    /// A serial timing device: a pseudo-terminal (ptybridge.py) and, on its other end, a Timing port
    /// in a child mono process (SerialProbe) with libptysignals.so preloaded, since Mono's SerialPort
    /// cannot set the modem lines of a pseudo-terminal. The child prints the port's timing events.
    /// </summary>
    public sealed class SerialDevice : IDisposable
    {
        readonly Process pty, probe;
        readonly List<string> events = new List<string>();
        readonly List<byte> fromPort = new List<byte>();

        public SerialDevice(Devices device)
        {
            string dir = Path.GetDirectoryName(typeof(SerialDevice).Assembly.Location);
            pty = Start("python3", $"\"{Path.Combine(dir, "ptybridge.py")}\"", null);
            string slave = pty.StandardOutput.ReadLine();
            new Thread(() =>
            {
                string hex;
                while ((hex = pty.StandardOutput.ReadLine()) != null)
                    lock (fromPort) fromPort.AddRange(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)));
            }) { IsBackground = true }.Start();
            probe = Start("mono", $"\"{typeof(SerialDevice).Assembly.Location}\" probe {slave} {device}", Path.Combine(dir, "libptysignals.so"));
            new Thread(() =>
            {
                string line;
                while ((line = probe.StandardOutput.ReadLine()) != null)
                    lock (events) events.Add(line);
            }) { IsBackground = true }.Start();
            ExpectEvents("State Connected");
        }

        static Process Start(string file, string args, string preload)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            if (preload != null) info.EnvironmentVariables["LD_PRELOAD"] = preload;
            return Process.Start(info);
        }

        /// <summary>The device sends a line ending with CR.</summary>
        public void SendLine(string line) => SendBytes(Encoding.GetEncoding("ISO-8859-1").GetBytes(line + "\r"));

        public void SendBytes(byte[] bytes)
        {
            pty.StandardInput.WriteLine(string.Concat(bytes.Select(b => b.ToString("x2"))));
            pty.StandardInput.Flush();
        }

        /// <summary>Asks the port in the child to run a command (see SerialProbe).</summary>
        public void Command(string command)
        {
            probe.StandardInput.WriteLine(command);
            probe.StandardInput.Flush();
        }

        public void ExpectEvents(params string[] expected)
        {
            Wait.Until(() => { lock (events) return !expected.Except(events).Any(); }, string.Join(", ", expected) + " (got: " + string.Join(" | ", events) + ")");
        }

        public void ExpectFromPort(byte[] expected)
        {
            Wait.Until(() => { lock (fromPort) return Contains(fromPort, expected); }, "the port to send " + BitConverter.ToString(expected));
        }

        static bool Contains(List<byte> list, byte[] part) =>
            Enumerable.Range(0, Math.Max(0, list.Count - part.Length + 1)).Any(i => list.Skip(i).Take(part.Length).SequenceEqual(part));

        public void Dispose()
        {
            try { Command("exit"); probe.WaitForExit(5000); } catch (Exception) { }
            foreach (Process p in new[] { probe, pty })
                try { if (!p.HasExited) p.Kill(); } catch (Exception) { }
        }
    }

    /// <summary>
    /// The child process of SerialDevice: "probe PORT DEVICE" opens a Timing port on the serial
    /// PORT and prints its state changes and timing events; stdin lines are commands.
    /// </summary>
    public static class SerialProbe
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3 || args[0] != "probe") return 1;
            TimingSettings s = new TimingSettings { Device = (Devices)Enum.Parse(typeof(Devices), args[2]) };
            s.AppyDefaultSettings();
            s.SerialSettings.Port = args[1];
            s.Layer = CommunicationSettings.enumLayer.Serial;
            var timing = new Timing(s);
            object gate = new object();
            Action<string> print = l => { lock (gate) { Console.WriteLine(l); Console.Out.Flush(); } };
            new EventLog(timing.TimingEvents, print);
            timing.PortConnectionStateChanged += (o, e) => print("State " + e.ConnectionState);
            timing.Connect();
            string command;
            while ((command = Console.ReadLine()) != null && command != "exit")
            {
                if (command == "RequestChannelTimes") timing.RequestChannelTimes();
                else if (command == "RequestClassementTotal") timing.RequestClassementTotal();
                else if (command.StartsWith("PrintLine ")) timing.PrintLine(command.Substring(10));
            }
            timing.Disconnect();
            return 0;
        }
    }
}
