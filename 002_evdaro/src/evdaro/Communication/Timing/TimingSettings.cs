using System;
using System.ComponentModel;
using System.Linq;
using evdaro.Communication.Timing.MyLaps;
using evdaro.Communication.Timing.TagHeuer;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Represents the configuration of a specific timing device.
    /// Contains protocol and connection information.
    /// </summary>
    [Serializable]
    public class TimingSettings : CommunicationSettings
    {
        private const string catTiming = "Timing";
        private Devices device;

        #region Properties

        /// <summary>
        /// Gets or sets the type of the connected timing device.
        /// </summary>
        /// <remarks>
        /// This value determines which communication protocol and driver logic are used.
        /// </remarks>
        [Category(catTiming)]
        public Devices Device
        {
            get { return device; }
            set { device = value; }
        }

        /// <summary>
        /// Gets or sets the type of the connected timing device.
        /// </summary>
        /// <remarks>
        /// This property is a helper for selecting a device via an integer index. It isn't notifying about property changes!
        /// </remarks>
        [Browsable(false)]
        public int DeviceIndex
        {
            // Casts without a range check; any int is accepted, even one that matches no Devices
            // value.
            get { return (int)Device; }
            set { Device = (Devices)value; }
        }
        #endregion

        public TimingSettings()
        {
            // These placeholders apply until AppyDefaultSettings or the user sets real values.
            SerialSettings.Port = "COMx";
            SerialSettings.Baudrate = 9600;
        }

        public override string ToString()
        {
            return Device.ToString() + " @ " + base.ToString();
        }

        /// <summary>
        /// Applies default communication settings for the currently selected device.
        /// </summary>
        public void AppyDefaultSettings()
        {
            // Every listed device assigns s; an unlisted device throws NotSupportedException
            // before any merge, so the settings stay unchanged.
            TimingSettings s = null;
            switch (Device)
            {

                case Devices.Alge_Tdc_8000:
                case Devices.Alge_Tdc_4000:
                case Devices.Alge_Comet_Stopwatch:
                case Devices.Alge_Comet_Memotimer:
                case Devices.Alge_S4_Channel:
                case Devices.Alge_S4_Sequential:
                case Devices.Alge_Timy_Stopwatch:
                case Devices.Alge_Timy_Backup:
                case Devices.Alge_Timy_PCTimer:
                case Devices.Alge_Timy_Speed:
                case Devices.Alge_Timy_TrackTimer:
                case Devices.Alge_Opti:
                case Devices.Alge_Tdc_8000_Speed:
                case Devices.Alge_Tdc_8000_ShowJumping:
                case Devices.Alge_Tdc_8000_Parallel:
                case Devices.Alge_SelftimerSF3:
                case Devices.Alge_Timy_ParallelDiff:
                case Devices.Alge_Timy_TrainingRef:
                case Devices.evdaro_SerialHandshake:
                case Devices.Alge_Mt1:
                    s = pj.fce;
                    break;
                case Devices.Alge_S3:
                    s = pj.fcf;
                    break;
                case Devices.evdaro_TransponderManager:
                    s = evdaro.Communication.Timing.Evdaro.TransponderManager.DefaultTimingSettings;
                    break;
                case Devices.MyLaps_Orbits:
                    s = Orbits.DefaultTimingSettings;
                    break;
                case Devices.RaceResult_RaceResultSystem:
                    s = evdaro.Communication.Timing.RaceResult.RaceResultSystem.DefaultTimingSettings;
                    break;
                case Devices.TagHeuer_Cp540:
                    s = Cp540.DefaultTimingSettings;
                    break;
                case Devices.MyLaps_P3Protocol:
                    s = P3Protocol.DefaultTimingSettings;
                    break;
                case Devices.TagHeuer_ChronelecDecoder:
                    s = pc.fca;
                    break;
                case Devices.MyLaps_ToolkitTcpIpExporter:
                    s = ToolkitTcpIpExporter.DefaultTimingSettings;
                    break;
                case Devices.DigitechTiming_Master:
                    s = evdaro.Communication.Timing.DigitechTiming.Master.DefaultTimingSettings;
                    break;
                case Devices.Macsha_All4One:
                    s = evdaro.Communication.Timing.Macsha.All4One.DefaultTimingSettings;
                    break;
                case Devices.Matrix_Powertag:
                    s = evdaro.Communication.Timing.Matrix.Powertag.DefaultTimingSettings;
                    break;
                default:
                    throw new System.NotSupportedException();
            }

            // This instance is the target; the device defaults are the source of the merge.
            MergeSettings(this, s);
        }

        /// <summary>
        /// Copies only protocol and connection parameters. The serial port name, TCP host and
        /// Device are left alone so the user's chosen port and address survive a device change.
        /// </summary>
        public void MergeSettings(TimingSettings sourceSettings, TimingSettings newSettings)
        {
            // If either side is null, nothing is copied and no exception is thrown.
            if (sourceSettings == null || newSettings == null) return;
            sourceSettings.Layer = newSettings.Layer;
            // The delimiters are copied into new arrays so this instance does not share them with
            // the defaults object; later edits to one do not reach the other.
            sourceSettings.LineBeginDelimiter = newSettings.LineBeginDelimiter.Select(b => b).ToArray();
            sourceSettings.LineEndDelimiter = newSettings.LineEndDelimiter.Select(b => b).ToArray();
            sourceSettings.SerializationMode = newSettings.SerializationMode;

            sourceSettings.SerialSettings.Databits = newSettings.SerialSettings.Databits;
            sourceSettings.SerialSettings.Handshake = newSettings.SerialSettings.Handshake;
            sourceSettings.SerialSettings.Parity = newSettings.SerialSettings.Parity;
            sourceSettings.SerialSettings.Stopbits = newSettings.SerialSettings.Stopbits;
            sourceSettings.SerialSettings.Baudrate = newSettings.SerialSettings.Baudrate;

            sourceSettings.TcpClientSettings.RemotePort = newSettings.TcpClientSettings.RemotePort;

            sourceSettings.UdpReceiveSettings.ListeningPort = newSettings.UdpReceiveSettings.ListeningPort;
        }

        /// <summary>
        /// Gets the device name of this TimingSettings.
        /// </summary>
        [Browsable(false)]
        public string DeviceString
        {
            // The enum name is the localization key, so renaming a Devices member changes the text
            // that is looked up.
            get { return Localization.Localization.GetText(Device.ToString(), System.Array.Empty<string>()); }
        }

        /// <summary>
        /// Gets a value indicating if the Device of this TimingSettings is one of the Alge devices.
        /// </summary>
        [Browsable(false)]
        public bool IsAlgeDevice { get { return Device.ToString().StartsWith("Alge"); } }

        /// <summary>
        /// Gets a value indicating if the Device of this TimingSettings is one of the Alge Timy devices.
        /// </summary>
        [Browsable(false)]
        public bool IsAlgeTimyDevice { get { return Device.ToString().StartsWith("Alge_Timy"); } }
    }
}
