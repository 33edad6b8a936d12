/*
 * Routes a timing device's incoming data to the parser for that device, and builds the commands
 * sent back to it. The device is read from the settings on every call and never cached. Incoming
 * data takes one of four paths. Raw bytes go to OnBytesReceived, text lines to OnLineReceived,
 * control-line changes to HandleSerialPinChanged, and connection changes to
 * OnPortConnectionStateChanged. Parsers report results through the shared TimingEvents object or
 * through this instance. The Request, Send and Get methods build a device-specific string or byte
 * sequence, or do nothing for devices without one. ApplySerialDefaults writes settings based on
 * the device, so it must run after the device is chosen.
 */
using evdaro.Assorted;
using evdaro.Communication.Serial;
using evdaro.Communication.Timing.Alge;
using evdaro.Communication.Timing.Evdaro;
using evdaro.Communication.Timing.DigitechTiming;
using evdaro.Communication.Timing.Macsha;
using evdaro.Communication.Timing.Matrix;
using evdaro.Communication.Timing.Microgate;
using evdaro.Communication.Timing.MyLaps;
using evdaro.Communication.Timing.RaceResult;
using evdaro.Communication.Timing.TagHeuer;
using evdaro.Competition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Extends Communication by overriding its receive and connection hooks; each override does its
    /// device work first and then calls the base method. The two receive hooks catch parser errors,
    /// so the base method still runs; the connection hook does not catch them.
    /// </summary>
    public class Timing : Communication
    {
        /// <summary>
        /// Parsers that take TimingEvents report through this object; parsers that take the Timing
        /// instance itself reach it, or the connection, through this class. It is assigned only in
        /// the constructors.
        /// </summary>
        public TimingEvents TimingEvents;
        /// <summary>
        /// The raw text of the previous received line, NUL characters included, as it was before
        /// trimming; it stays null until the first line arrives.
        /// </summary>
        private string lastLine;
        /// <summary>
        /// Without a wrapper, TimingEvents gets null for its wrapper argument; the overload below
        /// passes a wrapper through instead.
        /// </summary>
        public Timing(TimingSettings settings) : base(settings)
        {
            // TimingEvents gets a reference back to this instance as well as the wrapper argument.
            this.TimingEvents = new TimingEvents(null, this);
            // Pin changes are only acted on for evdaro_SerialHandshake, whose signals are
            // carried by serial control lines instead of text lines.
            base.SerialPinChanged += new System.EventHandler<evdaro.Communication.Serial.SerialPinChangedEventArgs>(this.HandleSerialPinChanged);
        }
        /// <summary>
        /// The same wrapper goes to both the base class and TimingEvents. The pin-change handler is
        /// subscribed here too, just as in the other constructor.
        /// </summary>
        public Timing(ISynchronizeInvoke wrapper, TimingSettings settings) : base(wrapper, settings)
        {
            this.TimingEvents = new TimingEvents(wrapper, this);
            base.SerialPinChanged += new System.EventHandler<evdaro.Communication.Serial.SerialPinChangedEventArgs>(this.HandleSerialPinChanged);
        }
        /// <summary>
        /// Runs for every pin change on every device, but only acts when the device is
        /// evdaro_SerialHandshake; for all other devices the event is ignored.
        /// </summary>
        private void HandleSerialPinChanged(object sender, evdaro.Communication.Serial.SerialPinChangedEventArgs e)
        {
            if (this.TimingSettings.Device == Devices.evdaro_SerialHandshake)
            {
                evdaro.Communication.Timing.Evdaro.SerialHandshake.OnSerialPinChanged(this.TimingEvents, e);
            }
        }
        /// <summary>
        /// Shows the connection as its settings' text, for example in a list of connections.
        /// </summary>
        public override string ToString() { return settings.ToString(); }
        /// <summary>
        /// Only two devices use raw bytes here: MyLaps_P3Protocol and TagHeuer_ChronelecDecoder.
        /// For every other device this override only calls the base method.
        /// </summary>
        protected override void OnBytesReceived(object sender, BytesReceivedEventArgs e)
        {
            try
            {
                Devices device = this.TimingSettings.Device;
                // The check is inverted: the else branch handles P3. TagHeuer_ChronelecDecoder is
                // handled inside the if, and its lines are also passed to ProcessLine in
                // OnLineReceived, so that device's data arrives by both routes.
                if (device != Devices.MyLaps_P3Protocol)
                {
                    if (device == Devices.TagHeuer_ChronelecDecoder)
                    {
                        TimingMessageHandler.ProcessBytes(this, e.Bytes);
                    }
                }
                else
                {
                    evdaro.Communication.Timing.MyLaps.P3Protocol.ParseBytes(this.TimingEvents, e.Bytes);
                }
            }
            catch (Exception exc)
            {
                // Parser exceptions are reported through OnDebug and are not rethrown, so one bad
                // packet does not stop reception and the base call below still runs.
                this.OnDebug(this, new DebugOccuredEventArgs { Message = "Error handling received bytes!", Exception = exc });
            }
            base.OnBytesReceived(sender, e);
        }
        /// <summary>
        /// Lets the two network-style devices react to the port opening or closing before the base
        /// class raises its own notification.
        /// </summary>
        protected override void OnPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            // All4One
            if (this.TimingSettings.Device == Devices.Macsha_All4One)
            {
                evdaro.Communication.Timing.Macsha.All4One.portConnection(this, e);
            }
            // These are two separate ifs, but Device holds a single value, so at most one hook
            // runs. An exception thrown by a hook is not caught here and would skip the base call.
            if (this.TimingSettings.Device == Devices.Matrix_Powertag)
            {
                evdaro.Communication.Timing.Matrix.Powertag.OnPortConnected(this, e);
            }
            base.OnPortConnectionStateChanged(sender, e);
        }
        /// <summary>
        /// Dispatches each received line to the parser for the current device. Some parsers take
        /// TimingEvents and others take this instance, which gives them access to sending as well
        /// as to the events.
        /// </summary>
        protected override void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            try
            {
                string text = e.Line;
                // Only leading and trailing NUL characters are removed; NULs inside the line and
                // other whitespace remain. For example, "\0\0ABC\0" becomes "ABC", and " ABC\0"
                // becomes " ABC".
                text = text.Trim(new char[]
                {
                    Convert.ToChar(0)
                });
                switch (this.TimingSettings.Device)
                {
                    // These devices are handled outside this method. MyLaps_P3Protocol parses raw
                    // bytes in OnBytesReceived, and evdaro_SerialHandshake reacts to pin
                    // changes, so their lines are ignored on purpose.
                    case Devices.MyLaps_P3Protocol:
                    case Devices.evdaro_SerialHandshake:
                        break;
                    case Devices.Alge_Comet_Stopwatch:
                        evdaro.Communication.Timing.Alge.CometStopwatch.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Comet_Memotimer:
                        evdaro.Communication.Timing.Alge.CometMemotimer.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_S3:
                        evdaro.Communication.Timing.Alge.S3.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_S4_Channel:
                        evdaro.Communication.Timing.Alge.S4_Channel.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_S4_Sequential:
                        evdaro.Communication.Timing.Alge.S4_SplitSequential.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Tdc_4000:
                        evdaro.Communication.Timing.Alge.Tdc4000.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Tdc_8000:
                        evdaro.Communication.Timing.Alge.Tdc8000.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Timy_Backup:
                        evdaro.Communication.Timing.Alge.TimyBackup.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Timy_PCTimer:
                        evdaro.Communication.Timing.Alge.TimyPcTimer.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Timy_Stopwatch:
                        evdaro.Communication.Timing.Alge.TimyStopwatch.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Timy_TrackTimer:
                        evdaro.Communication.Timing.Alge.TimyTrackTimer.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Tdc_8000_ShowJumping:
                        evdaro.Communication.Timing.Alge.TdC8000_ShowJumping.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Tdc_8000_Speed:
                        evdaro.Communication.Timing.Alge.TdC8000_Speed.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Tdc_8000_Parallel:
                        evdaro.Communication.Timing.Alge.Tdc8000_Parallel.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Timy_Speed:
                        evdaro.Communication.Timing.Alge.TimySpeed.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Timy_TrainingRef:
                        evdaro.Communication.Timing.Alge.TimyTrainingRef.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Timy_ParallelDiff:
                        evdaro.Communication.Timing.Alge.TimyParallelDiff.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Opti:
                        evdaro.Communication.Timing.Alge.Opti.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_SelftimerSF3:
                        // SelftimerSF3 also receives the previous raw line, so its parser can
                        // interpret a line in the context of the one before. On the first line
                        // that value is null.
                        evdaro.Communication.Timing.Alge.SelftimerSF3.ParseLine(this.TimingEvents, text, this.lastLine);
                        break;
                    case Devices.Alge_Timy_LapTimer:
                        evdaro.Communication.Timing.Alge.TimyLapTimer.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.TagHeuer_Cp540:
                        evdaro.Communication.Timing.TagHeuer.Cp540.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.TagHeuer_ChronelecDecoder:
                        // The Chronelec decoder is handled by TimingMessageHandler, which takes
                        // the Timing instance rather than TimingEvents. The same handler also
                        // receives this device's raw bytes in OnBytesReceived.
                        TimingMessageHandler.ProcessLine(this, text);
                        break;
                    case Devices.evdaro_TransponderManager:
                        evdaro.Communication.Timing.Evdaro.TransponderManager.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.MyLaps_Orbits:
                        evdaro.Communication.Timing.MyLaps.Orbits.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.RaceResult_RaceResultSystem:
                        evdaro.Communication.Timing.RaceResult.RaceResultSystem.ParseLine(this, text);
                        break;
                    case Devices.MyLaps_ToolkitTcpIpExporter:
                        evdaro.Communication.Timing.MyLaps.ToolkitTcpIpExporter.ParseLine(this, text);
                        break;
                    case Devices.DigitechTiming_Master:
                        evdaro.Communication.Timing.DigitechTiming.Master.ParseLine(this, text);
                        break;
                    case Devices.Macsha_All4One:
                        evdaro.Communication.Timing.Macsha.All4One.ParseLine(this, text);
                        break;
                    case Devices.Matrix_Powertag:
                        evdaro.Communication.Timing.Matrix.Powertag.ParsePassing(this, text);
                        break;
                    case Devices.Alge_Mt1:
                        evdaro.Communication.Timing.Alge.Mt1.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Ted2:
                        evdaro.Communication.Timing.Alge.Ted2Parser.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Alge_Asc3:
                        evdaro.Communication.Timing.Alge.Asc3.ParseLine(this.TimingEvents, text);
                        break;
                    case Devices.Microgate_Rei2:
                        // Rei2 also receives the raw bytes of the same line alongside the trimmed
                        // text, so its parser can look at data the trimming has changed.
                        evdaro.Communication.Timing.Microgate.Rei2Protocol.ParseLine(this.TimingEvents, text, e.Bytes);
                        break;
                    default:
                        // Lines from a device with no case here raise this exception, which the
                        // catch below turns into a debug message. Adding a device therefore needs
                        // a case here, or every one of its lines is reported as an error.
                        throw new System.NotSupportedException();
                }
            }
            catch (System.Exception exc)
            {
                // The message includes the untrimmed line, so the original data, NULs and all, can
                // be seen when diagnosing a parse failure.
                this.OnDebug(this, new DebugOccuredEventArgs
                {
                    Message = "Error handling received bytes! \r\n\r\n" + e.Line,
                    Exception = exc
                });
            }
            // Updated after the dispatch, even when the parser threw, so the SelftimerSF3 parser
            // always sees the line received before the current one, not the current one.
            this.lastLine = e.Line;
            base.OnLineReceived(sender, e);
        }
        /// <summary>
        /// Returns the names of the Devices enum, which Enum.GetNames orders by underlying value.
        /// These strings are what the filtering methods below match against.
        /// </summary>
        public static string[] GetAllTimingDevices()
        {
            return System.Enum.GetNames(typeof(Devices));
        }
        /// <summary>
        /// Narrows the full device list by an optional name prefix, then drops names found in
        /// ignoreDevice. Both filters are case-sensitive, and a null or blank argument disables its
        /// filter.
        /// </summary>
        public static string[] GetTimingDevices(string startsWithArgument, string ignoreDevice = "")
        {
            string[] devices = Timing.GetAllTimingDevices();
            if (!string.IsNullOrWhiteSpace(startsWithArgument))
            {
                // For example, "Alge_Timy" keeps every Timy program, and "Alge_" keeps every Alge
                // device.
                devices = devices.Where(name => name.StartsWith(startsWithArgument)).ToArray();
            }
            if (!string.IsNullOrWhiteSpace(ignoreDevice))
            {
                // The test is whether a name occurs anywhere inside the ignoreDevice string, so
                // several names can be passed in one string. For example, "Alge_S3;Alge_Opti"
                // removes both. Any name contained in a longer one is also removed: passing
                // "Alge_Tdc_8000_Speed" drops "Alge_Tdc_8000" as well.
                devices = devices.Where(name => !ignoreDevice.Contains(name)).ToArray();
            }
            return devices;
        }
        /// <summary>
        /// Returns only the device names starting with "Alge_Timy".
        /// </summary>
        public static string[] GetTimingDevicesUsb()
        {
            string[] allTimingDevices = Timing.GetAllTimingDevices();
            List<string> allDevices = new List<string>(allTimingDevices);
            // The loop enumerates allDevices but removes from this separate copy. Removing from
            // the list being enumerated would make the foreach throw InvalidOperationException.
            List<string> timyDevices = new List<string>(allDevices);
            foreach (string text in allDevices)
            {
                // Only the Timy programs, which a Timy also runs over USB, are kept.
                if (!text.StartsWith("Alge_Timy"))
                {
                    timyDevices.Remove(text);
                }
            }
            return timyDevices.ToArray();
        }
        /// <summary>
        /// The settings passed to the constructor, viewed as TimingSettings. The 'as' cast gives
        /// null if the stored settings are of another type, and every device switch in this class
        /// would then throw NullReferenceException.
        /// </summary>
        public TimingSettings TimingSettings
        {
            get { return this.settings as TimingSettings; }
        }
        /// <summary>
        /// Overwrites any serial framing and line delimiters already in the settings with the
        /// defaults for the current device. It must be called after Device is set, and any custom
        /// values must be reapplied afterwards.
        /// </summary>
        public void ApplySerialDefaults()
        {
            // Alge_S3 uses 7 data bits, no parity and two stop bits. Every other device, including
            // network-based ones, gets 8 data bits, no parity and one stop bit.
            if (this.TimingSettings.Device != Devices.Alge_S3)
            {
                this.TimingSettings.SerialSettings.Databits = 8;
                this.TimingSettings.SerialSettings.Parity = System.IO.Ports.Parity.None;
                this.TimingSettings.SerialSettings.Stopbits = System.IO.Ports.StopBits.One;
            }
            else
            {
                this.TimingSettings.SerialSettings.Databits = 7;
                this.TimingSettings.SerialSettings.Parity = System.IO.Ports.Parity.None;
                this.TimingSettings.SerialSettings.Stopbits = System.IO.Ports.StopBits.Two;
            }
            // Rei2 lines end with CR followed by LF; every other device uses CR alone. No device
            // uses a begin delimiter, so a line starts right after the previous end delimiter.
            if (this.TimingSettings.Device == Devices.Microgate_Rei2)
            {
                // An empty array, not null, so code reading the delimiter can take its length
                // without a null check.
                this.TimingSettings.LineBeginDelimiter = new int[0];
                this.TimingSettings.LineEndDelimiter = new int[]
                {
                    13,
                    10
                };
            }
            else
            {
                this.TimingSettings.LineBeginDelimiter = new int[0];
                this.TimingSettings.LineEndDelimiter = new int[]
                {
                    13
                };
            }
        }
        /// <summary>
        /// Asks the device to send its stored channel times. Devices in the first group do nothing,
        /// and so does any device not listed at all, such as Microgate_Rei2, through the default
        /// branch.
        /// </summary>
        public void RequestChannelTimes()
        {
            switch (this.TimingSettings.Device)
            {
                case Devices.MyLaps_P3Protocol:
                case Devices.TagHeuer_Cp540:
                case Devices.Alge_Comet_Memotimer:
                case Devices.Alge_S3:
                case Devices.evdaro_SerialHandshake:
                case Devices.Alge_Timy_Speed:
                case Devices.Alge_Timy_TrackTimer:
                case Devices.Alge_Opti:
                case Devices.TagHeuer_ChronelecDecoder:
                case Devices.evdaro_TransponderManager:
                case Devices.MyLaps_Orbits:
                case Devices.DigitechTiming_Master:
                case Devices.Macsha_All4One:
                case Devices.Matrix_Powertag:
                case Devices.MyLaps_ToolkitTcpIpExporter:
                    break;
                // All five TDC variants share one command and send it through SendEncapsulated,
                // which is the send path used for most commands in this class.
                case Devices.Alge_Tdc_8000:
                case Devices.Alge_Tdc_4000:
                case Devices.Alge_Tdc_8000_Speed:
                case Devices.Alge_Tdc_8000_ShowJumping:
                case Devices.Alge_Tdc_8000_Parallel:
                    {
                        this.SendEncapsulated("#KM");
                        break;
                    }
                case Devices.Alge_Comet_Stopwatch:
                    {
                        // The frame is assembled here in full: the same control character before
                        // and after the command, and a carriage return after "SS11". It goes out
                        // through SendPlain rather than SendEncapsulated.
                        this.SendPlain(Convert.ToChar(16)
                            .ToString() + "SS11" + Convert.ToChar(13).ToString()
                            + Convert.ToChar(16).ToString());
                        break;
                    }
                case Devices.Alge_S4_Channel:
                case Devices.Alge_S4_Sequential:
                    {
                        // The S4 programs get two raw bytes, the second a carriage return. These
                        // are the same bytes sent by every classement request below, so these
                        // requests cannot be told apart on this device.
                        this.SendBytes(new byte[]
                        {
					133,
					13
				        }, null);
                        break;
                    }
                // The Timy programs listed here, together with Mt1 and Ted2, share the "xf"
                // command. Timy_Speed and Timy_TrackTimer are in the no-op group instead.
                case Devices.Alge_Timy_Stopwatch:
                case Devices.Alge_Timy_Backup:
                case Devices.Alge_Timy_PCTimer:
                case Devices.Alge_Timy_LapTimer:
                case Devices.Alge_Mt1:
                case Devices.Alge_Ted2:
                    {
                        this.SendEncapsulated("xf");
                        break;
                    }
                // Asc3 requests are fixed eight-character strings, and each request type uses a
                // different string.
                case Devices.Alge_Asc3:
                    {
                        this.SendEncapsulated("@@F@F@@@");
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Requests the overall classement. The TDC variants, Timy_Stopwatch, Mt1 and Ted2 share
        /// "#P", the same command used for RequestClassementRun and RequestClassementMemory.
        /// </summary>
        public void RequestClassementTotal()
        {
            switch (this.TimingSettings.Device)
            {
                case Devices.MyLaps_P3Protocol:
                case Devices.TagHeuer_Cp540:
                case Devices.Alge_Comet_Stopwatch:
                case Devices.Alge_Comet_Memotimer:
                case Devices.Alge_S3:
                case Devices.evdaro_SerialHandshake:
                case Devices.Alge_Timy_Speed:
                case Devices.Alge_Timy_ParallelDiff:
                case Devices.Alge_Opti:
                case Devices.TagHeuer_ChronelecDecoder:
                case Devices.Alge_SelftimerSF3:
                case Devices.evdaro_TransponderManager:
                case Devices.MyLaps_Orbits:
                case Devices.RaceResult_RaceResultSystem:
                case Devices.MyLaps_ToolkitTcpIpExporter:
                case Devices.DigitechTiming_Master:
                case Devices.Macsha_All4One:
                case Devices.Matrix_Powertag:
                case Devices.Alge_Timy_TrackTimer:
                case Devices.Alge_Timy_LapTimer:
                case Devices.Alge_Timy_Backup:
                case Devices.Alge_Timy_PCTimer:
                    break;
                case Devices.Alge_Tdc_8000:
                case Devices.Alge_Tdc_4000:
                case Devices.Alge_Timy_Stopwatch:
                case Devices.Alge_Tdc_8000_Speed:
                case Devices.Alge_Tdc_8000_ShowJumping:
                case Devices.Alge_Tdc_8000_Parallel:
                case Devices.Alge_Mt1:
                case Devices.Alge_Ted2:
                    {
                        this.SendEncapsulated("#P");
                        break;
                    }
                case Devices.Alge_S4_Channel:
                case Devices.Alge_S4_Sequential:
                    {
                        this.SendBytes(new byte[]
                        {
					133,
					13
				        }, null);
                        break;
                    }
                case Devices.Alge_Asc3:
                    {
                        this.SendEncapsulated("@@C@@@@@");
                        break;
                    }
                // Builds the control character, "M", the request number, the type digit '2' and a
                // fixed 0, then CR. For example, if GetSendRequestNr returns 7, the text after the
                // control character is "M720" followed by "\r".
                case Devices.Microgate_Rei2:
                    {
                        this.SendEncapsulated(string.Format("{0}M{1}{2}{3}\r",
                            new object[]
                            {
                        '\u0011',
                        Rei2Protocol.GetSendRequestNr(),
                        '2',
                        0
                            }));
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// The same as RequestClassementTotal for every device except Rei2. For Rei2, runNr
        /// replaces the fixed 0 and the type digit is '1'. Other devices ignore runNr.
        /// </summary>
        public void RequestClassementRun(int runNr = 0)
        {
            switch (this.TimingSettings.Device)
            {
                case Devices.MyLaps_P3Protocol:
                case Devices.TagHeuer_Cp540:
                case Devices.Alge_Comet_Stopwatch:
                case Devices.Alge_Comet_Memotimer:
                case Devices.Alge_S3:
                case Devices.evdaro_SerialHandshake:
                case Devices.Alge_Timy_Speed:
                case Devices.Alge_Timy_ParallelDiff:
                case Devices.Alge_Opti:
                case Devices.TagHeuer_ChronelecDecoder:
                case Devices.Alge_SelftimerSF3:
                case Devices.evdaro_TransponderManager:
                case Devices.MyLaps_Orbits:
                case Devices.RaceResult_RaceResultSystem:
                case Devices.MyLaps_ToolkitTcpIpExporter:
                case Devices.DigitechTiming_Master:
                case Devices.Macsha_All4One:
                case Devices.Matrix_Powertag:
                case Devices.Alge_Timy_TrackTimer:
                case Devices.Alge_Timy_LapTimer:
                case Devices.Alge_Timy_Backup:
                case Devices.Alge_Timy_PCTimer:
                    break;
                case Devices.Alge_Tdc_8000:
                case Devices.Alge_Tdc_4000:
                case Devices.Alge_Timy_Stopwatch:
                case Devices.Alge_Tdc_8000_Speed:
                case Devices.Alge_Tdc_8000_ShowJumping:
                case Devices.Alge_Tdc_8000_Parallel:
                case Devices.Alge_Mt1:
                case Devices.Alge_Ted2:
                    {
                        this.SendEncapsulated("#P");
                        break;
                    }
                case Devices.Alge_S4_Channel:
                case Devices.Alge_S4_Sequential:
                    {
                        this.SendBytes(new byte[]
                        {
					133,
					13
				        }, null);
                        break;
                    }
                case Devices.Alge_Asc3:
                    {
                        this.SendEncapsulated("@@C@@@@@");
                        break;
                    }
                case Devices.Microgate_Rei2:
                    {
                        // For example, request number 7 and runNr 2 give "M712\r" after the
                        // control character. A run number of 12 gives "M7112\r", because the
                        // fields are joined without separators.
                        int sendRequestNr = Rei2Protocol.GetSendRequestNr();
                        this.SendEncapsulated(string.Format("{0}M{1}{2}{3}\r",
                            new object[]
                            {
                         '\u0011',
                         sendRequestNr,
                        '1',
                         runNr
                            }));
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Only Microgate_Rei2 sends anything; for every other device this method does nothing. If
        /// several flags are true, the first one tested wins: did-not-start, then did-not-finish,
        /// then disqualified.
        /// </summary>
        public void RequestClassementStates(int runNr,
            bool isDidNotStart = false, bool isDidNotFinish = false, bool isDisqualified = false)
        {
            if (this.TimingSettings.Device == Devices.Microgate_Rei2)
            {
                int stateCode = 0;
                int stateValue = 0;
                if (isDidNotStart)
                {
                    stateValue = 0;
                    // The code is cast to char, so 80, 65 and 81 are sent as single characters.
                    // stateValue is sent as decimal digits, for example "255", not as a byte.
                    stateCode = 80;
                }
                else if (isDidNotFinish)
                {
                    stateValue = 255;
                    stateCode = 65;
                }
                else if (isDisqualified)
                {
                    stateValue = 255;
                    stateCode = 81;
                }
                else
                {
                    // With no flag set there is no state to request, so nothing is sent and no
                    // request number is taken.
                    return;
                }

                // For example, did-not-finish with request number 7 and run 2 sends the control
                // character, "M7", (char)65, "255", "2" and then CR. Did-not-start sends "0" in
                // place of "255".
                int sendRequestNr = Rei2Protocol.GetSendRequestNr();
                this.SendEncapsulated(string.Format("{0}M{1}{2}{3}{4}\r"
                    , new object[]
                    {
            '\u0011'
                , sendRequestNr
                , (char)stateCode
                , stateValue
                , runNr
                    }));
            }
        }
        /// <summary>
        /// Requests the classement memory. Timy_Stopwatch and the TDC variants use "#P", as do Mt1
        /// and Ted2 in their own case; S4 uses the shared byte pair, and Asc3 has a string of its
        /// own.
        /// </summary>
        public void RequestClassementMemory()
        {
            switch (this.TimingSettings.Device)
            {
                case Devices.MyLaps_P3Protocol:
                case Devices.TagHeuer_Cp540:
                case Devices.Alge_Comet_Stopwatch:
                case Devices.Alge_Comet_Memotimer:
                case Devices.Alge_S3:
                case Devices.evdaro_SerialHandshake:
                case Devices.Alge_Timy_ParallelDiff:
                case Devices.Alge_Opti:
                case Devices.TagHeuer_ChronelecDecoder:
                case Devices.Alge_SelftimerSF3:
                case Devices.evdaro_TransponderManager:
                case Devices.MyLaps_Orbits:
                case Devices.RaceResult_RaceResultSystem:
                case Devices.MyLaps_ToolkitTcpIpExporter:
                case Devices.DigitechTiming_Master:
                case Devices.Macsha_All4One:
                case Devices.Matrix_Powertag:
                case Devices.Alge_Timy_LapTimer:
                case Devices.Alge_Timy_Backup:
                case Devices.Alge_Timy_PCTimer:
                case Devices.Alge_Timy_Speed:
                case Devices.Alge_Timy_TrainingRef:
                case Devices.Alge_Timy_TrackTimer:
                    break;
                case Devices.Alge_Tdc_8000:
                case Devices.Alge_Tdc_4000:
                case Devices.Alge_Timy_Stopwatch:
                case Devices.Alge_Tdc_8000_Speed:
                case Devices.Alge_Tdc_8000_ShowJumping:
                case Devices.Alge_Tdc_8000_Parallel:
                    {
                        this.SendEncapsulated("#P");
                        break;
                    }
                case Devices.Alge_S4_Channel:
                case Devices.Alge_S4_Sequential:
                    {
                        this.SendBytes(new byte[]
                        {
					133,
					13
				        }, null);
                        break;
                    }
                // Listed apart from the TDC group above but sends the same "#P" command.
                case Devices.Alge_Mt1:
                case Devices.Alge_Ted2:
                    {
                        this.SendEncapsulated("#P");
                        break;
                    }
                case Devices.Alge_Asc3:
                    {
                        this.SendEncapsulated("@@@A@@@@");
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Sends one line of text to the device's printer. It returns true only when something was
        /// sent, so a caller can fall back to another output when it returns false.
        /// </summary>
        public bool PrintLine(string line)
        {
            switch (this.TimingSettings.Device)
            {
                case Devices.MyLaps_P3Protocol:
                case Devices.Alge_Comet_Memotimer:
                case Devices.evdaro_SerialHandshake:
                case Devices.Alge_SelftimerSF3:
                case Devices.Alge_Tdc_8000_Parallel:
                case Devices.TagHeuer_ChronelecDecoder:
                case Devices.Alge_Mt1:
                case Devices.Alge_Ted2:
                case Devices.Alge_Asc3:
                case Devices.Microgate_Rei2:
                case Devices.Alge_Tdc_8000:
                case Devices.Alge_Tdc_4000:
                case Devices.Alge_Comet_Stopwatch:
                case Devices.Alge_S3:
                case Devices.Alge_S4_Channel:
                case Devices.Alge_S4_Sequential:
                case Devices.Alge_Opti:
                case Devices.Alge_Tdc_8000_Speed:
                case Devices.Alge_Tdc_8000_ShowJumping:
                case Devices.Alge_Timy_TrainingRef:
                case Devices.Alge_Timy_TrackTimer:
                case Devices.Alge_Timy_ParallelDiff:
                    return false;
                case Devices.Alge_Timy_Stopwatch:
                case Devices.Alge_Timy_Backup:
                case Devices.Alge_Timy_PCTimer:
                case Devices.Alge_Timy_Speed:
                case Devices.Alge_Timy_LapTimer:
                    // This break leaves the switch for the five Timy programs that reach the
                    // shared Timy print call after it; every other path returns from inside the
                    // switch.
                    break;
                case Devices.TagHeuer_Cp540:
                    {
                        // The Cp540 has its own command format, so the line is passed to its
                        // SendCommand instead of the Timy print call.
                        evdaro.Communication.Timing.TagHeuer.Cp540.SendCommand(this, line);
                        return true;
                    }
                case Devices.evdaro_TransponderManager:
                case Devices.MyLaps_Orbits:
                case Devices.RaceResult_RaceResultSystem:
                case Devices.MyLaps_ToolkitTcpIpExporter:
                case Devices.DigitechTiming_Master:
                case Devices.Macsha_All4One:
                case Devices.Matrix_Powertag:
                    return false;
                default:
                    return false;
            }
            // Reached only by the five Timy programs listed above the break; the third argument is
            // passed as an empty string.
            evdaro.Communication.Timing.Alge.Timy.PrintLine(this, line, "");
            return true;
        }
        /// <summary>
        /// Fills a combo box with one localized entry for each Precision name that starts with
        /// "p1_". The box holds the translated text, not enum names, so the selection has to be
        /// mapped back by position.
        /// </summary>
        public static void FillPrecision(ComboBox comboBox)
        {
            // Cleared first so that calling this again does not add the entries a second time.
            comboBox.Items.Clear();
            // One entry a precision: the other names of the enum are aliases of these five.
            foreach (object obj in Enum.GetNames(typeof(Precision)).Where(name => name.StartsWith("p1_")))
            {
                comboBox.Items.Add(Localization.Localization.GetText(obj.ToString(), new string[0]));
            }
        }

        /// <summary>
        /// Builds the message that writes a time for a bib on a channel into the device. It returns
        /// an empty string for devices without such a message, including any device not listed,
        /// through the default branch.
        /// </summary>
        public string GetChannelString(string bib, string channel, Time time)
        {
            string text = "";
            switch (this.TimingSettings.Device)
            {
                case Devices.MyLaps_P3Protocol:
                case Devices.Alge_Tdc_4000:
                case Devices.Alge_Comet_Stopwatch:
                case Devices.Alge_Comet_Memotimer:
                case Devices.Alge_S3:
                case Devices.Alge_S4_Channel:
                case Devices.Alge_S4_Sequential:
                case Devices.evdaro_SerialHandshake:
                case Devices.Alge_Timy_TrackTimer:
                case Devices.Alge_SelftimerSF3:
                case Devices.Alge_Timy_ParallelDiff:
                case Devices.TagHeuer_ChronelecDecoder:
                    break;
                case Devices.TagHeuer_Cp540:
                    {
                        // The Cp540 message joins "DMK", the bib formatted to width 4, " TEU", the
                        // channel formatted to width 1 with "0", then "0#" and the time at
                        // thousandths.
                        text = string.Concat(new string[]
                        {
                    "DMK",
                    bib.Trim(4, evdaro.Assorted.StringExtensions.enumAlignment.Right, " ", false),
                    " TEU",
                    channel.Trim(1, evdaro.Assorted.StringExtensions.enumAlignment.Left, "0", false),
                    "0#",
                    time.ToAlgeTime(Precision._1000S)
                        });
                        // The whole Cp540 message then passes through the same Trim extension with
                        // width 36 and a NUL fill string.
                        text = text.Trim(36, evdaro.Assorted.StringExtensions.enumAlignment.Left, "\0", false);
                        break;
                    }
                case Devices.Alge_Tdc_8000:
                case Devices.Alge_Timy_Stopwatch:
                case Devices.Alge_Timy_PCTimer:
                case Devices.Alge_Timy_Backup:
                case Devices.Alge_Timy_Speed:
                case Devices.Alge_Opti:
                case Devices.Alge_Timy_LapTimer:
                case Devices.Alge_Tdc_8000_Speed:
                case Devices.Alge_Tdc_8000_ShowJumping:
                case Devices.Alge_Tdc_8000_Parallel:
                case Devices.Alge_Mt1:
                case Devices.Alge_Ted2:
                    // The Alge message has the form "#f", bib at width 4, "#", channel at width 3
                    // with "#" fill, "#", time at thousandths, and then "#;@".
                    text = string.Concat(new string[]
                    {
                    "#f",
                    bib.Trim(4, evdaro.Assorted.StringExtensions.enumAlignment.Right, " ", false),
                    "#",
                    channel.Trim(3, evdaro.Assorted.StringExtensions.enumAlignment.Left, "#", false),
                    "#",
                    time.ToAlgeTime(Precision._1000S), "#;@"
                    });
                    break;
                case Devices.evdaro_TransponderManager:
                    // The transponder manager message uses Time.ToString rather than ToAlgeTime
                    // and ends with its own CR. For channel "1" and bib "23" it starts DMK 1"23" "
                    // and ends with the time, a closing quote and "\r".
                    text = string.Concat(new string[]
                    {
                "DMK ", channel, "\"", bib, "\" \"", time.ToString(Precision._1000S, true)
                , "\"\r"
                    });
                    break;
                default:
                    break;
            }
            return text;
        }
        /// <summary>
        /// Sends the channel message only when it is not empty, and returns it either way, so an
        /// empty result tells the caller that nothing was sent.
        /// </summary>
        public string SendChannel(string bib, string channel, Time time)
        {
            string channelString = this.GetChannelString(bib, channel, time);
            if (!string.IsNullOrEmpty(channelString))
            {
                this.SendEncapsulated(channelString);
            }
            return channelString;
        }
        /// <summary>
        /// Returns the command that turns the device's printer output on or off, or null when the
        /// device has no such command.
        /// </summary>
        public string GetChangePrinterStateString(bool enabled)
        {
            switch (this.TimingSettings.Device)
            {
                case Devices.MyLaps_P3Protocol:
                case Devices.TagHeuer_Cp540:
                case Devices.Alge_Tdc_4000:
                case Devices.Alge_Comet_Stopwatch:
                case Devices.Alge_Comet_Memotimer:
                case Devices.Alge_S3:
                case Devices.Alge_S4_Channel:
                case Devices.Alge_S4_Sequential:
                case Devices.Alge_Opti:
                case Devices.evdaro_SerialHandshake:
                case Devices.Alge_Timy_ParallelDiff:
                case Devices.TagHeuer_ChronelecDecoder:
                case Devices.Alge_SelftimerSF3:
                case Devices.evdaro_TransponderManager:
                case Devices.MyLaps_Orbits:
                case Devices.RaceResult_RaceResultSystem:
                case Devices.MyLaps_ToolkitTcpIpExporter:
                case Devices.DigitechTiming_Master:
                case Devices.Macsha_All4One:
                case Devices.Matrix_Powertag:
                case Devices.Alge_Mt1:
                case Devices.Alge_Ted2:
                case Devices.Alge_Asc3:
                case Devices.Microgate_Rei2:
                    return null;
                case Devices.Alge_Tdc_8000:
                case Devices.Alge_Tdc_8000_Speed:
                case Devices.Alge_Tdc_8000_ShowJumping:
                case Devices.Alge_Tdc_8000_Parallel:
                    // The TDC variants use 1 for on, while the Timy programs below use 2; both use
                    // 0 for off. For example, enabling on a Tdc_8000 gives "#IP1".
                    return "#IP" + (enabled ? "1" : "0");
                case Devices.Alge_Timy_Stopwatch:
                case Devices.Alge_Timy_Backup:
                case Devices.Alge_Timy_PCTimer:
                case Devices.Alge_Timy_Speed:
                case Devices.Alge_Timy_TrackTimer:
                case Devices.Alge_Timy_TrainingRef:
                case Devices.Alge_Timy_LapTimer:
                    return "#IP" + (enabled ? "2" : "0");
                default:
                    return null;
            }
        }
        /// <summary>
        /// Sends only when there is a command; null and empty results are skipped, and the result
        /// is returned so the caller can tell whether anything was sent.
        /// </summary>
        public string SendChangePrinterState(bool enabled)
        {
            string changePrinterStateString = this.GetChangePrinterStateString(enabled);
            if (!string.IsNullOrEmpty(changePrinterStateString))
            {
                this.SendEncapsulated(changePrinterStateString);
            }
            return changePrinterStateString;
        }
        /// <summary>
        /// Returns the command that makes the device wait to synchronize to the given time: "#S"
        /// followed by the time at thousandths. Other devices get an empty string, and no send
        /// method for it exists in this class.
        /// </summary>
        public string GetWaitForSyncTimeString(Time time)
        {
            string text = "";
            switch (this.TimingSettings.Device)
            {
                case Devices.MyLaps_P3Protocol:
                case Devices.TagHeuer_Cp540:
                case Devices.Alge_Tdc_4000:
                case Devices.Alge_Comet_Stopwatch:
                case Devices.Alge_Comet_Memotimer:
                case Devices.Alge_S3:
                case Devices.Alge_S4_Channel:
                case Devices.Alge_S4_Sequential:
                case Devices.Alge_Timy_TrackTimer:
                case Devices.evdaro_SerialHandshake:
                case Devices.Alge_Timy_ParallelDiff:
                case Devices.Alge_SelftimerSF3:
                case Devices.TagHeuer_ChronelecDecoder:
                case Devices.evdaro_TransponderManager:
                case Devices.MyLaps_Orbits:
                case Devices.RaceResult_RaceResultSystem:
                case Devices.MyLaps_ToolkitTcpIpExporter:
                case Devices.DigitechTiming_Master:
                case Devices.Macsha_All4One:
                case Devices.Matrix_Powertag:
                    break;
                case Devices.Alge_Tdc_8000:
                case Devices.Alge_Timy_Stopwatch:
                case Devices.Alge_Timy_Backup:
                case Devices.Alge_Timy_PCTimer:
                case Devices.Alge_Timy_Speed:
                case Devices.Alge_Opti:
                case Devices.Alge_Tdc_8000_Speed:
                case Devices.Alge_Tdc_8000_ShowJumping:
                case Devices.Alge_Tdc_8000_Parallel:
                case Devices.Alge_Timy_LapTimer:
                case Devices.Alge_Mt1:
                case Devices.Alge_Ted2:
                    {
                        // With the same time value, this differs from the sync-now command below
                        // only in its second letter: "#S" here, "#T" there.
                        text = "#S" + time.ToAlgeTime(Precision._1000S);
                        break;
                    }
                default:
                    break;
            }
            return text;
        }
        /// <summary>
        /// Returns the command that sets the device clock to the given time at once: "#T" followed
        /// by the time at thousandths. It covers the same devices as GetWaitForSyncTimeString and
        /// returns an empty string for all others.
        /// </summary>
        public string GetSyncNowTimeString(Time time)
        {
            string text = "";
            switch (this.TimingSettings.Device)
            {
                case Devices.MyLaps_P3Protocol:
                case Devices.TagHeuer_Cp540:
                case Devices.Alge_Tdc_4000:
                case Devices.Alge_Comet_Stopwatch:
                case Devices.Alge_Comet_Memotimer:
                case Devices.Alge_S3:
                case Devices.Alge_S4_Channel:
                case Devices.Alge_S4_Sequential:
                case Devices.Alge_Timy_TrackTimer:
                case Devices.evdaro_SerialHandshake:
                case Devices.Alge_Timy_ParallelDiff:
                case Devices.Alge_SelftimerSF3:
                case Devices.TagHeuer_ChronelecDecoder:
                case Devices.evdaro_TransponderManager:
                case Devices.MyLaps_Orbits:
                case Devices.RaceResult_RaceResultSystem:
                case Devices.MyLaps_ToolkitTcpIpExporter:
                case Devices.DigitechTiming_Master:
                case Devices.Macsha_All4One:
                case Devices.Matrix_Powertag:
                    break;
                case Devices.Alge_Tdc_8000:
                case Devices.Alge_Timy_Stopwatch:
                case Devices.Alge_Timy_Backup:
                case Devices.Alge_Timy_PCTimer:
                case Devices.Alge_Timy_Speed:
                case Devices.Alge_Opti:
                case Devices.Alge_Tdc_8000_Speed:
                case Devices.Alge_Tdc_8000_ShowJumping:
                case Devices.Alge_Tdc_8000_Parallel:
                case Devices.Alge_Timy_LapTimer:
                case Devices.Alge_Mt1:
                case Devices.Alge_Ted2:
                    {
                        text = "#T" + time.ToAlgeTime(Precision._1000S);
                        break;
                    }
                default:
                    break;
            }
            return text;
        }
    }
}
