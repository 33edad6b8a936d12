/*
 * Holds the serial and network communication settings for one timing device, extended by the
 * selected device type. Device is the central value. DeviceIndex exposes it as an int, and
 * DeviceString and the Is...Device flags are derived from its enum member name.
 * AppyDefaultSettings picks a preset for the device and copies the preset's communication fields
 * onto this instance through MergeSettings. Device must therefore be set before
 * AppyDefaultSettings is called; the constructor only fills a serial port placeholder and a 9600
 * baud rate.
 */
using System.ComponentModel;
using System.Linq;
using evdaro.Communication.Timing.Evdaro;
using evdaro.Communication.Timing.DigitechTiming;
using evdaro.Communication.Timing.Localization;
using evdaro.Communication.Timing.Macsha;
using evdaro.Communication.Timing.Matrix;
using evdaro.Communication.Timing.Microgate;
using evdaro.Communication.Timing.MyLaps;
using evdaro.Communication.Timing.RaceResult;
using evdaro.Communication.Timing.TagHeuer;

namespace evdaro.Communication.Timing
{
	/// <summary>
	/// Timingeinstellungen
	/// </summary>
	[System.Serializable]
	public class TimingSettings: CommunicationSettings
	{
	    /// <summary>
	    /// Category name under which Device is grouped in a property grid.
	    /// </summary>
	    private const string catTiming = "Timing";
        
        /// <summary>
        /// Timinggerät
        /// </summary>
        [Category(catTiming)]
        public Devices Device
		{
			get { return device; }
			set { device = value; }
		}

	    private Devices device;

	    /// <summary>
	    /// Der Device-Wert in Ganzzahliger Form, z.b. zur Deserialisierung
	    /// </summary>
	    [Browsable(false)]
	    public int DeviceIndex
	    {
	        // The cast is unchecked in both directions, so any int is stored as is, even one with
	        // no matching Devices member.
	        get { return (int)Device; }
	        set { this.Device = (Devices)value; }
	    }

        public TimingSettings()
		{
			// These are placeholders until AppyDefaultSettings or the user overwrites them.
			// MergeSettings never copies Port, so "COMx" stays until it is set explicitly.
			SerialSettings.Port = "COMx";
            SerialSettings.Baudrate = 9600;
        }

        public override string ToString()
		{
            // Produces the Device name, then " @ ", then the base class text.
            return Device.ToString() + " @ " + base.ToString();
        }

        /// <summary>
        /// Setzt alle Optionen auf den Standardwert von <see cref="Device"/>
        /// </summary>
        public void AppyDefaultSettings()
	    {
            // Several devices share one preset object. All the listed Alge models plus
            // evdaro_SerialHandshake use the eight-data-bit Tdc8000 preset, while Alge_S3 alone
            // uses the seven-data-bit one.
            TimingSettings defaultSettings = null;
	        switch (this.Device)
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
                case Devices.Alge_Ted2:
                case Devices.Alge_Asc3:
                    defaultSettings = AlgeSerialSettings.Tdc8000EightDataBits;
                    break;
                case Devices.Alge_S3:
                    defaultSettings = AlgeSerialSettings.Tdc8000SevenDataBits;
                    break;
                case Devices.evdaro_TransponderManager:
                    defaultSettings = evdaro.Communication.Timing.Evdaro.TransponderManager.DefaultTimingSettings;
                    break;
                case Devices.MyLaps_Orbits:
                    defaultSettings = evdaro.Communication.Timing.MyLaps.Orbits.DefaultTimingSettings;
                    break;
                case Devices.RaceResult_RaceResultSystem:
                    defaultSettings = evdaro.Communication.Timing.RaceResult.RaceResultSystem.DefaultTimingSettings;
                    break;
                case Devices.TagHeuer_Cp540:
                    defaultSettings = evdaro.Communication.Timing.TagHeuer.Cp540.DefaultTimingSettings;
                    break;
                case Devices.MyLaps_P3Protocol:
                    defaultSettings = evdaro.Communication.Timing.MyLaps.P3Protocol.DefaultTimingSettings;
                    break;
                case Devices.TagHeuer_ChronelecDecoder:
                    defaultSettings = TimingMessageHandler.DefaultTagHeuerSettings;
                    break;
                case Devices.MyLaps_ToolkitTcpIpExporter:
                    defaultSettings = evdaro.Communication.Timing.MyLaps.ToolkitTcpIpExporter.DefaultTimingSettings;
                    break;
                case Devices.DigitechTiming_Master:
                    defaultSettings = evdaro.Communication.Timing.DigitechTiming.Master.DefaultTimingSettings;
                    break;
                case Devices.Macsha_All4One:
                    defaultSettings = evdaro.Communication.Timing.Macsha.All4One.DefaultTimingSettings;
                    break;
                case Devices.Matrix_Powertag:
                    defaultSettings = evdaro.Communication.Timing.Matrix.Powertag.DefaultTimingSettings;
                    break;
                case Devices.Microgate_Rei2:
                    defaultSettings = evdaro.Communication.Timing.Microgate.Rei2Protocol.DefaultSerialSettings;
                    break;
                // Devices without a preset end here. The instance is left unchanged because
                // MergeSettings is not reached.
                default:
                    throw new System.NotSupportedException();
	        }
            // Copies from the preset into this instance. Device itself is not among the copied
            // fields, so it keeps the value that selected the preset.
            MergeSettings(this, defaultSettings);
        }

	    /// <summary>
	    /// Kopiert die Kommunikationseinstellungen aus <paramref name="newSettings"/> in <paramref name="sourceSettings"/>.
	    /// </summary>
	    /// <param name="sourceSettings">Ziel</param>
	    /// <param name="newSettings">Quelle</param>
	    public void MergeSettings(TimingSettings sourceSettings, TimingSettings newSettings)
	    {
	        // If either argument is null nothing is copied, so a device whose preset is null
	        // silently keeps all its current values.
	        if( sourceSettings == null || newSettings == null)
            {
                return;
            }
            sourceSettings.Layer = newSettings.Layer;
            // Select(...).ToArray() builds fresh arrays, so later edits to one object's delimiters
            // do not change the preset's arrays, and the reverse holds too.
            sourceSettings.LineBeginDelimiter = newSettings.LineBeginDelimiter.Select(b => b).ToArray();
            sourceSettings.LineEndDelimiter = newSettings.LineEndDelimiter.Select(b => b).ToArray();
            sourceSettings.SerializationMode = newSettings.SerializationMode;
            // Only these serial fields are copied. Port is left alone, so the chosen COM port
            // survives a device change.
            sourceSettings.SerialSettings.Databits = newSettings.SerialSettings.Databits;
            sourceSettings.SerialSettings.Handshake = newSettings.SerialSettings.Handshake;
            sourceSettings.SerialSettings.Parity = newSettings.SerialSettings.Parity;
            sourceSettings.SerialSettings.Stopbits = newSettings.SerialSettings.Stopbits;
            sourceSettings.SerialSettings.Baudrate = newSettings.SerialSettings.Baudrate;
            // For TCP and UDP only these port numbers are taken from the preset.
            sourceSettings.TcpClientSettings.RemotePort = newSettings.TcpClientSettings.RemotePort;
            sourceSettings.TcpServerSettings.LocalPort = newSettings.TcpServerSettings.LocalPort;
            sourceSettings.UdpReceiveSettings.ListeningPort = newSettings.UdpReceiveSettings.ListeningPort;
        }

        /// <summary>
        /// Übersetze Name des aktuellen Devices
        /// </summary>
        [Browsable(false)]
	    public string DeviceString
	    {
	        // The enum member name is used as the lookup key for the localized text.
	        get { return Localization.Localization.GetText(this.Device.ToString()); }
	    }

	    [Browsable(false)]
        public bool IsAlgeDevice
        {
            // Relies on the enum member name. Alge_Timy_Speed gives true here and for
            // IsAlgeTimyDevice, while evdaro_SerialHandshake gives false even though it shares the
            // Alge preset. Renaming an enum member changes these results.
            get { return this.Device.ToString().StartsWith("Alge"); }
        }
       
        /// <summary>
        /// Ist das ein Microgate?
        /// </summary>
        [Browsable(false)]
        public bool IsMicrogateDevice
        {
            get { return this.Device.ToString().StartsWith("Microgate"); }
        }

        /// <summary>
        /// Ist das ein ALGE-Timy?
        /// </summary>
        [Browsable(false)]
        public bool IsAlgeTimyDevice
        {
            get { return this.Device.ToString().StartsWith("Alge_Timy"); }
        }
    }
}
