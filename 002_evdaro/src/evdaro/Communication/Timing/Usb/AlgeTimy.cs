/*
 * Wraps a USB connection to Alge Timy devices and turns its callbacks into this program's own
 * events and timing data. ResolveAssembly loads the Alge library from a folder matching the
 * process bitness. Start creates a TimyUsb only when Settings.Enabled is true, subscribes to its
 * events and keeps a list of wrapped connected devices. Each received line is raised as
 * LineReceived and then passed to a parser chosen by Settings.Program, which feeds TimingEvents.
 * Stop detaches, clears and disposes the connection, and both Start and Stop raise
 * DeviceConnectionStateChanged.
 */
using Alge;
using evdaro.Assorted;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace evdaro.Communication.Timing.Usb
{
    public class AlgeTimy
    {
        /// <summary>
        /// Matches the ResolveEventHandler signature; it answers only for names containing "Alge"
        /// and returns null for every other name.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            if (args.Name.Contains("Alge"))
            {
                // The folder follows the process bitness: a 64-bit process gets
                // .\Resources\Libraries\TimyUSB\64bit\Alge.dll, any other gets the 32bit folder.
                string assemblyPath = @".\Resources\Libraries\TimyUSB\" + (evdaro.Assorted.Environment.IsX64 ? "64bit" : "32bit") + @"\Alge.dll";

                Assembly @this = Assembly.GetExecutingAssembly();
                // Anchors the relative path at the application base directory, so the result does
                // not depend on the current working directory.
                assemblyPath = Path.Combine(AppContext.BaseDirectory, assemblyPath);
                if (File.Exists(assemblyPath))
                {
                    try
                    {
                        return Assembly.LoadFile(assemblyPath);
                    }
                    catch (Exception ex)
                    {
                        // A load failure and a missing file are handled alike: logged, shown in a
                        // message box and answered with null.
                        var msg = "Error loading assembly " + Path.GetFileName(assemblyPath) + ":\r\n" + ex.Message;

                        evdaro.Logging.Logging.DefaultLogging?.Log(msg, ex, showOnUi: true);
                        MessageBox.Show(msg, "Timing Assembly ResoleError", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return null;
                    }
                }
                else
                {
                    var msg = "Error loading assembly " + Path.GetFileName(assemblyPath) + ", not found";
                    evdaro.Logging.Logging.DefaultLogging?.Log(evdaro.Logging.LogTypes.Error, msg, showOnUi: true);
                    MessageBox.Show(msg, "Timing Assembly ResoleError", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }
            }
            return null;
        }


        /// <summary>
        /// Static, so one TimyUsb is shared by every AlgeTimy instance; Start on a second instance
        /// returns early while it exists, and Stop on any instance tears it down.
        /// </summary>
        static TimyUsb timyUsb;
        public AlgeTimyUsbSettings Settings;

        /// <summary>
        /// Wrappers for devices passed to AddDevice; lookups compare the wrapped TimyUsbDevice by
        /// reference, and a device not in the list yields a null Device in event args.
        /// </summary>
        List<AlgeTimyDevice> connectedDevices = new List<AlgeTimyDevice>();
        public TimingEvents TimingEvents;

        public System.ComponentModel.ISynchronizeInvoke SynchronizationObject;

        /// <summary>
        /// With startNow false the caller must call Start before sends or events have any effect.
        /// </summary>
        public AlgeTimy(ISynchronizeInvoke synchronizationObject, AlgeTimyUsbSettings settings, bool startNow = true)
        {
            this.Settings = settings;
            this.SynchronizationObject = synchronizationObject;
            TimingEvents = new TimingEvents(synchronizationObject, this);
            if (startNow)
                Start();
        }

        public override string ToString()
        {
            return string.Format(Localization.Strings.Timy, Settings.Program);
        }

        /// <summary>
        /// When Settings.Enabled is false, timyUsb stays null and only the state-change event is
        /// raised.
        /// </summary>
        public void Start()
        {
            if (timyUsb != null) return;

            if (Settings.Enabled)
                timyUsb = new TimyUsb();

            if (timyUsb != null)
            {
                // Handlers are attached after Start, then devices already present are added
                // through AddDevice, which skips any that DeviceConnected has already added.
                timyUsb.Start();

                timyUsb.LineReceived += timyUsb_LineReceived;
                timyUsb.DeviceConnected += timyUsb_DeviceConnected;
                timyUsb.DeviceDisconnected += timyUsb_DeviceDisconnected;
                timyUsb.RawReceived += timyUsb_RawReceived;
                timyUsb.HeartbeatReceived += timyUsb_HeartbeatReceived;
                timyUsb.DeviceNeedsToBeDisconnected += TimyUsb_DeviceNeedsToBeDisconnected;

                foreach (var timyUsbDevice in timyUsb.GetConnectedDevices())
                    AddDevice(timyUsbDevice);
            }

            // Raised with default args (Device null, Connected false, count 0) whether or not a
            // connection was made.
            Events.OnEvent(DeviceConnectionStateChanged, this, new DeviceChangedEventArgs(), SynchronizationObject);
        }

        private void TimyUsb_DeviceNeedsToBeDisconnected(object sender, DeviceNeedsToBeDisconnectedEventArgs e)
        {
            MessageBox.Show(Localization.Strings.ReattachTimy, Localization.Strings.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void Stop()
        {
            if (timyUsb != null)
            {
                timyUsb.LineReceived -= timyUsb_LineReceived;
                timyUsb.DeviceConnected -= timyUsb_DeviceConnected;
                timyUsb.DeviceDisconnected -= timyUsb_DeviceDisconnected;
                timyUsb.RawReceived -= timyUsb_RawReceived;
                timyUsb.HeartbeatReceived -= timyUsb_HeartbeatReceived;
                timyUsb.DeviceNeedsToBeDisconnected -= TimyUsb_DeviceNeedsToBeDisconnected;
                // The list is cleared without per-device disconnected events; only the single
                // state-change event below reports the stop.
                connectedDevices.Clear();

                timyUsb?.Stop();
                timyUsb?.Dispose();

                timyUsb = null;
            }
            Events.OnEvent(DeviceConnectionStateChanged, this, new DeviceChangedEventArgs(), SynchronizationObject);
        }

        /// <summary>
        /// Brings the running state in line with Settings.Enabled: stops when disabled and running,
        /// starts when enabled and stopped, and otherwise leaves the connection as it is; a changed
        /// Program still applies because OnLineReceived reads it per line.
        /// </summary>
        public void Restart()
        {
            if (Settings.Enabled == false)
            {
                if (timyUsb == null) return;
                Stop();
                return;
            }

            if (timyUsb == null)
            {
                Start();
                return;
            }
        }

        void timyUsb_HeartbeatReceived(object sender, global::Alge.HeartbeatReceivedEventArgs e)
        {
            Events.OnEvent(HeartbeatReceived, this, new HeartbeatReceivedEventArgs() { Time = e.Time, Device = connectedDevices.FirstOrDefault(d => d.device == e.Device) }, SynchronizationObject);
        }

        void timyUsb_DeviceDisconnected(object sender, global::Alge.DeviceChangedEventArgs e)
        {
            // A device never added gives dev null; the event is still raised, with Device null.
            var dev = connectedDevices.FirstOrDefault(d => d.device == e.Device);
            if (dev != null)
                connectedDevices.Remove(dev);

            // CountConnectedDevices is read from the TimyUsb count, not from connectedDevices.
            Events.OnEvent(DeviceConnectionStateChanged, this, new DeviceChangedEventArgs() { Device = dev, Connected = false, CountConnectedDevices = CountConnectedDevices }, SynchronizationObject);
        }

        void timyUsb_DeviceConnected(object sender, global::Alge.DeviceChangedEventArgs e)
        {
            AddDevice(e.Device);
        }


        void AddDevice(TimyUsbDevice timyUsbDevice)
        {
            AlgeTimyDevice dev = new AlgeTimyDevice(timyUsbDevice);
            // A device already in the list by reference is ignored and raises no event.
            if (connectedDevices.FirstOrDefault(d => d.device == timyUsbDevice) != null)
                return;
            connectedDevices.Add(dev);

            Events.OnEvent(DeviceConnectionStateChanged, this, new DeviceChangedEventArgs() { Device = dev, Connected = true, CountConnectedDevices = CountConnectedDevices }, SynchronizationObject);
        }

        void timyUsb_RawReceived(object sender, global::Alge.DataReceivedEventArgs e)
        {
            Events.OnEvent(RawReceived, this, new DataReceivedEventArgs() { Data = e.Data, Device = connectedDevices.FirstOrDefault(d => d.device == e.Device) }, SynchronizationObject);
        }

        void timyUsb_LineReceived(object sender, global::Alge.DataReceivedEventArgs e)
        {
            OnLineReceived(e.Data, e.Device);
        }

        /// <summary>
        /// Can also be called directly with a line; a device matching no wrapper gives the event a
        /// null Device.
        /// </summary>
        public void OnLineReceived(string line, object device = null)
        {
            // LineReceived fires before parsing, so subscribers see every line even when parsing
            // fails.
            Events.OnEvent(LineReceived, this, new DataReceivedEventArgs() { Data = line, Device = connectedDevices.FirstOrDefault(d => d.device == device) }, SynchronizationObject);

            // Any exception from a parser, including the NotSupportedException below, is caught
            // and dropped, so a bad line yields no timing events and no error.
            try
            {
                // The parser is picked from Settings.Program on each call; a value outside these
                // cases, such as an int set through ProgramIndex, reaches the default branch.
                switch (Settings.Program)
                {
                    case TimyDevices.Alge_Timy_Backup:
                        Alge.TimyBackup.ParseLine(TimingEvents, line);
                        break;
                    case TimyDevices.Alge_Timy_PCTimer:
                        Alge.TimyPcTimer.ParseLine(TimingEvents, line);
                        break;
                    case TimyDevices.Alge_Timy_Stopwatch:
                        Alge.TimyStopwatch.ParseLine(TimingEvents, line);
                        break;
                    case TimyDevices.Alge_Timy_Speed:
                        Alge.TimySpeed.ParseLine(TimingEvents, line);
                        break;
                    case TimyDevices.Alge_Timy_TrackTimer:
                        Alge.TimyTrackTimer.ParseLine(TimingEvents, line);
                        break;
                    case TimyDevices.Alge_Timy_TrainingRef:
                        Alge.TimyTrainingRef.ParseLine(TimingEvents, line);
                        break;
                    case TimyDevices.Alge_Timy_LapTimer:
                        Alge.TimyLapTimer.ParseLine(TimingEvents, line);
                        break;
                    case TimyDevices.Alge_Timy_ParallelDiff:
                        Alge.TimyParallelDiff.ParseLine(TimingEvents, line);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Detaches the data and device handlers but, unlike Stop, neither stops nor disposes the
        /// connection nor clears the device list.
        /// </summary>
        public void Close()
        {
            if (timyUsb != null)
            {
                timyUsb.LineReceived -= timyUsb_LineReceived;
                timyUsb.DeviceConnected -= timyUsb_DeviceConnected;
                timyUsb.DeviceDisconnected -= timyUsb_DeviceDisconnected;
                timyUsb.RawReceived -= timyUsb_RawReceived;
                timyUsb.HeartbeatReceived -= timyUsb_HeartbeatReceived;
            }
        }

        /// <summary>
        /// Returns 0 when no connection has been started.
        /// </summary>
        public int CountConnectedDevices => timyUsb == null ? 0 : timyUsb.ConnectedDevicesCount;

        /// <summary>
        /// True only while a TimyUsb connection exists, which needs Settings.Enabled at Start.
        /// </summary>
        public bool UsbEnabled => timyUsb != null;

        public event EventHandler<DataReceivedEventArgs> RawReceived;
        public event EventHandler<DataReceivedEventArgs> LineReceived;

        public event EventHandler<DeviceChangedEventArgs> DeviceConnectionStateChanged;

        public event EventHandler<HeartbeatReceivedEventArgs> HeartbeatReceived;


        /// <summary>
        /// Each request sends a fixed command string through SendCommand, which sends nothing when
        /// no connection exists.
        /// </summary>
        public void RequestChannelTimes()
        {
            SendCommand("NWOCT");
        }
        public void RequestClassementTotal()
        {
            SendCommand("NTOT");
        }
        public void RequestClassementRun()
        {
            SendCommand("NLAP");
        }
        public void RequestClassementMemory()
        {
            SendCommand("NT");
        }


        public void SendCommand(string str)
        {
            timyUsb?.Send(str);
        }

        /// <summary>
        /// Prefixes the text before sending, so "Hello" goes out as "USB:Hello"; nothing is sent
        /// when no connection exists.
        /// </summary>
        public void PrintLine(string line)
        {
            if (timyUsb != null)
            {
                line = "USB:" + line;
                timyUsb.Send(line);
            }
        }

        /// <summary>
        /// Returns the names in the Devices enum whose lowercase form contains "alge", so matching
        /// ignores case.
        /// </summary>
        public static string[] GetTimingDevices()
        {
            return Enum.GetNames(typeof(Devices)).Where(d => d.ToLower().Contains("alge")).ToArray();
        }

        /// <summary>
        /// Shows the test window modally, blocking the caller until it closes.
        /// </summary>
        public void ShowTestWindow()
        {

            TimyUsbTestWindow w = new TimyUsbTestWindow(this);
            w.ShowDialog();
        }
    }
}
