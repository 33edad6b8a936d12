/*
 * Connects a Communication link to a sports timing device and routes its traffic through a switch
 * on TimingSettings.Device. Incoming raw bytes, text lines, port-state changes and serial pin
 * changes go to a device-specific parser first, and only then to the base class handler. Each
 * parser gets either the shared TimingEvents object or this instance. The untrimmed previous line
 * is kept in oldLine so that one parser can compare two lines in a row. Outgoing requests and
 * command strings are also chosen per device, and a device with no matching case sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.Communication.Timing {
	public class Timing : Communication {
		#region constructors
		/// <summary>
		/// Builds TimingEvents without a synchronization wrapper. The pin-change handler reads
		/// TimingSettings.Device each time it fires, so changing the device later changes the
		/// routing; only evdaro_SerialHandshake reacts to pin changes.
		/// </summary>
		public Timing(TimingSettings settings) : base(settings) {
			// TimingEvents is created before the handler is attached, so a pin change that arrives
			// right after subscription never finds the field null.
			TimingEvents = new TimingEvents(null, this);

			SerialPinChanged += (sender, e) => {
				switch (TimingSettings.Device) {
                    case Devices.evdaro_SerialHandshake:
						evdaro.Communication.Timing.Evdaro.SerialHandshake.SerialPinChanged(TimingEvents, e);
						break;
				}
			};
		} //public Timing(TimingSettings settings)
		/// <summary>
		/// Same as the other constructor, except that the ISynchronizeInvoke wrapper is handed to
		/// both the base connection and TimingEvents.
		/// </summary>
		public Timing(System.ComponentModel.ISynchronizeInvoke wrapper, TimingSettings settings) : base(wrapper, settings) {
			TimingEvents = new TimingEvents(wrapper, this);

			SerialPinChanged += (sender, e) => {
				switch (TimingSettings.Device) {
					case Devices.evdaro_SerialHandshake:
						evdaro.Communication.Timing.Evdaro.SerialHandshake.SerialPinChanged(TimingEvents, e);
						break;
				}
			};
		} //public Timing(System.ComponentModel.ISynchronizeInvoke wrapper, TimingSettings settings)
		#endregion

		#region public variables
		/// <summary>
		/// Shared by every parser that takes TimingEvents; they raise their timing results through
		/// this one object.
		/// </summary>
		public TimingEvents TimingEvents;
		#endregion

		#region public methods
		/// <summary>
		/// Delegates to the settings object, so two connections with the same settings print the
		/// same text.
		/// </summary>
		public override string ToString() {
			return settings.ToString();
		} //public override string ToString()
		#endregion

		#region private methods
		/// <summary>
		/// Only the P3 and Chronelec decoders read raw bytes; every other device is handled in
		/// OnLineReceived. A parser exception is reported through OnDebug instead of being thrown,
		/// so the base handler below still runs and its subscribers still get the bytes.
		/// </summary>
		protected override void OnBytesReceived(object sender, BytesReceivedEventArgs e) {
			#region parse data for encapsulated devices
			try {
				switch (TimingSettings.Device) {
					case Devices.MyLaps_P3Protocol:
						evdaro.Communication.Timing.MyLaps.P3Protocol.ParseBytes(TimingEvents, e.Bytes);
                        break;
                    case Devices.TagHeuer_ChronelecDecoder:
                        evdaro.Communication.Timing.TagHeuer.ChronelecDecoder.OnBytesReceived(this, e.Bytes);
                        break;
				}
			} catch(Exception ex) {
				OnDebug(this, new DebugOccuredEventArgs() { Message = "OnBytesReceived exception", Exception = ex });
			}
			#endregion

			// Runs after parsing whether or not parsing succeeded.
			base.OnBytesReceived(sender, e);
		} //protected override void OnBytesReceived(object sender, BytesReceivedEventArgs e)
		/// <summary>
		/// Only Macsha_All4One reacts to connection changes. This handler has no try/catch, so an
		/// exception from that call would skip the base call below.
		/// </summary>
		protected override void OnPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e) {
			switch (TimingSettings.Device) {
				case Devices.Macsha_All4One:
					evdaro.Communication.Timing.Macsha.All4One.PortConnectionStateChanged(this, e);
					break;
			}
		
			base.OnPortConnectionStateChanged(sender, e);
		} //protected override void OnPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        /// <summary>
        /// Every device has to be listed, including those that do nothing, because the default case
        /// throws. The throw is caught below, so an unsupported device produces one debug message
        /// per line instead of ending the read loop.
        /// </summary>
        protected override void OnLineReceived(object sender, LineReceivedEventArgs e) {
			#region parse data for encapsulated devices
			try {
				string line = e.Line;
				// Removes NUL characters from both ends only: "\0\0A123\0" becomes "A123", while a
				// NUL in the middle stays.
				line = line.Trim((char)0x00);

				switch(TimingSettings.Device) {
					case Devices.Alge_Comet_Stopwatch:
						evdaro.Communication.Timing.Alge.CometStopwatch.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Comet_Memotimer:
						evdaro.Communication.Timing.Alge.CometMemotimer.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_S3:
						evdaro.Communication.Timing.Alge.S3.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_S4_Channel:
						evdaro.Communication.Timing.Alge.S4_Channel.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_S4_Sequential:
						evdaro.Communication.Timing.Alge.S4_SplitSequential.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Tdc_4000:
						evdaro.Communication.Timing.Alge.Tdc4000.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Tdc_8000:
						evdaro.Communication.Timing.Alge.Tdc8000.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Timy_Backup:
						evdaro.Communication.Timing.Alge.TimyBackup.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Timy_PCTimer:
						evdaro.Communication.Timing.Alge.TimyPcTimer.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Timy_Stopwatch:
						evdaro.Communication.Timing.Alge.TimyStopwatch.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Timy_TrackTimer:
						evdaro.Communication.Timing.Alge.TimyTrackTimer.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Tdc_8000_ShowJumping:
						evdaro.Communication.Timing.Alge.TdC8000_ShowJumping.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Tdc_8000_Speed:
						evdaro.Communication.Timing.Alge.TdC8000_Speed.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Tdc_8000_Parallel:
						evdaro.Communication.Timing.Alge.Tdc8000_Parallel.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Timy_Speed:
						evdaro.Communication.Timing.Alge.TimySpeed.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Timy_TrainingRef:
						evdaro.Communication.Timing.Alge.TimyTrainingRef.ParseLine(TimingEvents, line);
                        break;
					case Devices.Alge_Timy_ParallelDiff:
						evdaro.Communication.Timing.Alge.TimyParallelDiff.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_Opti:
						evdaro.Communication.Timing.Alge.Opti.ParseLine(TimingEvents, line);
						break;
					case Devices.Alge_SelftimerSF3:
						// SelftimerSF3 is the only parser that also gets the previous line. That
						// line is the raw, untrimmed e.Line of the earlier call, or "" on the
						// first call.
						evdaro.Communication.Timing.Alge.SelftimerSF3.ParseLine(TimingEvents, line, oldLine);
						break;
					case Devices.Alge_Timy_LapTimer:
						evdaro.Communication.Timing.Alge.TimyLapTimer.ParseLine(TimingEvents, line);
						break;
					case Devices.TagHeuer_Cp540:
						evdaro.Communication.Timing.TagHeuer.Cp540.ParseLine(TimingEvents, line);
						break;
					case Devices.TagHeuer_ChronelecDecoder:
						evdaro.Communication.Timing.TagHeuer.ChronelecDecoder.OnLineReceived(this, line);
						break;
					case Devices.evdaro_TransponderManager:
						evdaro.Communication.Timing.Evdaro.TransponderManager.ParseLine(TimingEvents, line);
						break;
					case Devices.MyLaps_Orbits:
						evdaro.Communication.Timing.MyLaps.Orbits.ParseLine(TimingEvents, line);
						break;
					case Devices.RaceResult_RaceResultSystem:
						evdaro.Communication.Timing.RaceResult.RaceResultSystem.OnLineRecieved(this, line);
						break;
					case Devices.MyLaps_ToolkitTcpIpExporter:
						evdaro.Communication.Timing.MyLaps.ToolkitTcpIpExporter.ParseLine(this, line);
						break;
					case Devices.DigitechTiming_Master:
						evdaro.Communication.Timing.DigitechTiming.Master.OnLineReceived(this, line);
						break;
					case Devices.Macsha_All4One:
						evdaro.Communication.Timing.Macsha.All4One.OnLineReceived(this, line);
						break;
					case Devices.Matrix_Powertag:
						evdaro.Communication.Timing.Matrix.Powertag.OnLineReceived(this, line);
 						break;
					case Devices.Alge_Mt1:
						evdaro.Communication.Timing.Alge.Mt1.ParseLine(TimingEvents, line);
						break;
					// These devices get their data through OnBytesReceived and SerialPinChanged,
					// and are listed here so that they skip the default throw.
					case Devices.MyLaps_P3Protocol:
					case Devices.evdaro_SerialHandshake:
						break;
	  				default:
	  					throw new System.NotSupportedException();
	  			}
			} catch(Exception ex) {
				// The debug message quotes the original line before NUL trimming.
				OnDebug(this, new DebugOccuredEventArgs(){Message="OnTextLineReceived exception on "+e.Line, Exception = ex});
			}
			#endregion
			// Updated even when parsing threw, so the next call always sees this line as its
			// predecessor.
			oldLine = e.Line;
			base.OnLineReceived(sender, e);
		} //protected override void OnLineReceived(object sender, LineReceivedEventArgs e)
		#endregion

		#region public static methods
		/// <summary>
		/// Enum names in declaration order, with no filtering.
		/// </summary>
		public static string[] GetAllTimingDevices() {
			return System.Enum.GetNames(typeof(Devices));
		}
		/// <summary>
		/// Empty or whitespace arguments skip their filter. The prefix match is case-sensitive.
		/// ignoreDevice is searched as a string, so any name found anywhere inside it is dropped:
		/// "Alge_S3,Alge_Opti" removes both, and "Alge_Tdc_8000_Speed" also removes
		/// "Alge_Tdc_8000".
		/// </summary>
		public static string[] GetTimingDevices(string startsWithArgument, string ignoreDevice = "") {
			string[] returnValue = GetAllTimingDevices();

			if(!string.IsNullOrWhiteSpace(startsWithArgument)) returnValue = returnValue.Where((name) => name.StartsWith(startsWithArgument)).ToArray();
			if(!string.IsNullOrWhiteSpace(ignoreDevice)) returnValue = returnValue.Where((name) => !ignoreDevice.Contains(name)).ToArray();

			return returnValue;
		}
		/// <summary>
		/// returns the names of the devices that start with evdaro
		/// </summary>
		/// <returns></returns>
		public static string[] GetTimingDevicesUsb() {
			// The result keeps only names starting with "evdaro", in enum declaration order. The
			// match is case-sensitive.
			List<string> allDevices = new List<string>(Enum.GetNames(typeof(Devices)));
			List<string> usbDevices = new List<string>(allDevices);

			// The loop walks allDevices while removing from the separate usbDevices copy, so the
			// list being enumerated is never modified.
			foreach(string name in allDevices) {
				if(!name.StartsWith("evdaro")) {
					usbDevices.Remove(name);
					continue;
				}
			}

			return usbDevices.ToArray();
		}
		#endregion

		#region public properties
		/// <summary>
		/// Uses an as-cast, so it returns null instead of throwing when settings is not a
		/// TimingSettings.
		/// </summary>
		public TimingSettings TimingSettings {
			get { return settings as TimingSettings; }
		} //public TimingSettings TimingSettings
        #endregion

		#region public methods
		/// <summary>
		/// Overwrites whatever framing the user set: Alge_S3 gets 7 data bits, no parity and two
		/// stop bits, and every other device gets 8 data bits, no parity and one stop bit. The baud
		/// rate is left unchanged.
		/// </summary>
		public void ApplySerialDefaults() {
			switch(TimingSettings.Device) {
				case Devices.Alge_S3:
					TimingSettings.SerialSettings.Databits = 7;
					TimingSettings.SerialSettings.Parity = System.IO.Ports.Parity.None;
					TimingSettings.SerialSettings.Stopbits = System.IO.Ports.StopBits.Two;
					break;
				default:
					TimingSettings.SerialSettings.Databits = 8;
					TimingSettings.SerialSettings.Parity = System.IO.Ports.Parity.None;
					TimingSettings.SerialSettings.Stopbits = System.IO.Ports.StopBits.One;
					break;
			}
		}
		/// <summary>
		/// Asks the device to send its state.
		/// </summary>
		public void RequestChannelTimes() {
			// Devices use four different encodings: encapsulated "#S81", encapsulated "HK17", a
			// plain control-character frame, or raw bytes. Devices in the last group, and any
			// device not listed, send nothing.
			switch (TimingSettings.Device) {
				case Devices.Alge_Timy_LapTimer:
				case Devices.Alge_Mt1:
					SendEncapsulated("#S81");
					break;
				case Devices.Alge_Tdc_8000:
				case Devices.Alge_Tdc_4000:
				case Devices.Alge_Tdc_8000_Speed:
				case Devices.Alge_Tdc_8000_ShowJumping:
				case Devices.Alge_Tdc_8000_Parallel:
					SendEncapsulated("HK17");
					break;
				case Devices.Alge_Comet_Stopwatch:
					// The frame is built here from char 16, "c", char 13 and char 16, and goes out
					// through SendPlain rather than SendEncapsulated.
					SendPlain(((char)16) + "c" + ((char)(13)) + ((char)16));
					break;
				case Devices.Alge_S4_Channel:
				case Devices.Alge_S4_Sequential:
					// S4 devices get the same two bytes here and in all three RequestClassement
					// methods.
					SendBytes(new byte[] { 0x85, 0x0D });
					break;
				case Devices.Alge_Timy_Stopwatch:
				case Devices.Alge_Timy_Backup:
				case Devices.Alge_Timy_PCTimer:
					SendEncapsulated("#S81");
					break;
				case Devices.Alge_Comet_Memotimer:
				case Devices.Alge_S3:
				case Devices.Alge_Timy_Speed:
				case Devices.Alge_Timy_TrackTimer:
				case Devices.Alge_Opti:
					break;
			}
		} //public void RequestChannelTimes()
		/// <summary>
		/// The three RequestClassement methods share one device list and differ only in the code
		/// sent: HK13 for total, HK14 for run and HK12 for memory. Alge_Timy_Stopwatch uses these
		/// HK codes here, but "#S81" in RequestChannelTimes.
		/// </summary>
		public void RequestClassementTotal() {
			switch (TimingSettings.Device) {
				case Devices.Alge_Tdc_8000:
				case Devices.Alge_Tdc_4000:
				case Devices.Alge_Timy_Stopwatch:
				case Devices.Alge_Tdc_8000_Speed:
				case Devices.Alge_Tdc_8000_ShowJumping:
				case Devices.Alge_Tdc_8000_Parallel:
				case Devices.Alge_Mt1:
					SendEncapsulated("HK13");
					break;
				case Devices.Alge_S4_Channel:
				case Devices.Alge_S4_Sequential:
					SendBytes(new byte[] { 0x85, 0x0D });
					break;
				case Devices.Alge_Comet_Stopwatch:
				case Devices.Alge_Comet_Memotimer:
				case Devices.Alge_S3:
					break;
			}
		} //public void RequestClassementTotal()
		public void RequestClassementRun() {
			switch (TimingSettings.Device) {
				case Devices.Alge_Tdc_8000:
				case Devices.Alge_Tdc_4000:
				case Devices.Alge_Timy_Stopwatch:
				case Devices.Alge_Tdc_8000_Speed:
				case Devices.Alge_Tdc_8000_ShowJumping:
				case Devices.Alge_Tdc_8000_Parallel:
				case Devices.Alge_Mt1:
					SendEncapsulated("HK14");
					break;
				case Devices.Alge_S4_Channel:
				case Devices.Alge_S4_Sequential:
					SendBytes(new byte[] { 0x85, 0x0D });
					break;
				case Devices.Alge_Comet_Stopwatch:
				case Devices.Alge_Comet_Memotimer:
				case Devices.Alge_S3:
					break;
			}
		} //public void RequestClassementRun()
		public void RequestClassementMemory() {
			switch (TimingSettings.Device) {
				case Devices.Alge_Tdc_8000:
				case Devices.Alge_Tdc_4000:
				case Devices.Alge_Timy_Stopwatch:
				case Devices.Alge_Tdc_8000_Speed:
				case Devices.Alge_Tdc_8000_ShowJumping:
				case Devices.Alge_Tdc_8000_Parallel:
				case Devices.Alge_Mt1:
					SendEncapsulated("HK12");
					break;
				case Devices.Alge_S4_Channel:
				case Devices.Alge_S4_Sequential:
					SendBytes(new byte[] { 0x85, 0x0D });
					break;
				case Devices.Alge_Comet_Stopwatch:
				case Devices.Alge_Comet_Memotimer:
				case Devices.Alge_S3:
					break;
			}
		} //public void RequestClassementMemory()

        /// <summary>
        /// Prints a line in case the device supports it.
        /// </summary>
        /// <param name="line"></param>
        public bool PrintLine(string line) {
            // Returns true only when a device-specific print routine was called, so the caller can
            // tell whether the line was handled; every other device returns false and nothing is
            // sent.
            switch(TimingSettings.Device) {
				case Devices.Alge_Timy_Stopwatch:
				case Devices.Alge_Timy_Backup:
				case Devices.Alge_Timy_PCTimer:
				case Devices.Alge_Timy_Speed:
				case Devices.Alge_Timy_LapTimer:
					evdaro.Communication.Timing.Alge.Timy.PrintLine(this, line);
					return true;
				case Devices.TagHeuer_Cp540:
					evdaro.Communication.Timing.TagHeuer.Cp540.PrintLine(this, line);
					return true;
            }
            return false;
        } //public bool PrintLine(string line)
        /// <summary>
        /// Static and independent of the device. The items follow the order of the Precision enum,
        /// so the combo box index matches each value's position in that enum.
        /// </summary>
        public static void FillPrecision(System.Windows.Controls.ComboBox comboBox) {
			comboBox.Items.Clear();
			foreach(object item in System.Enum.GetValues(typeof(Competition.Precision))) comboBox.Items.Add(Localization.Localization.GetText(item.ToString()));
		} //public static void FillPrecision(System.Windows.Controls.ComboBox comboBox)
		/// <summary>
		/// Returns "" for devices without a format, and SendChannel uses that to skip sending. Only
		/// the Alge formats end in a carriage return. The TransponderManager form uses "="
		/// separators with a trailing "=", for example channel "C1" and bib "12" give "hkC1=12="
		/// followed by the time and "=".
		/// </summary>
		public string GetChannelString(string bib, string channel, Competition.Time time) {
			string returnValue = "";

			switch(TimingSettings.Device) {
				case Devices.Alge_Tdc_8000:
				case Devices.Alge_Tdc_8000_Speed:
				case Devices.Alge_Tdc_8000_ShowJumping:
				case Devices.Alge_Tdc_8000_Parallel:
				case Devices.Alge_Opti:
				case Devices.Alge_Timy_Stopwatch:
				case Devices.Alge_Timy_Backup:
				case Devices.Alge_Timy_PCTimer:
				case Devices.Alge_Timy_Speed:
				case Devices.Alge_Timy_LapTimer:
				case Devices.Alge_Mt1:
					returnValue = $" {bib.Trim(4, Assorted.StringExtensions.enumAlignment.Right, "0")} {channel.Trim(3, Assorted.StringExtensions.enumAlignment.Left, " ")} {time.ToAlgeTime(Competition.Precision.p1_10000)}\r";
					break;
				case Devices.TagHeuer_Cp540:
					returnValue =	$"NL{bib.Trim(4, Assorted.StringExtensions.enumAlignment.Right, "0")} {channel.Trim(1, Assorted.StringExtensions.enumAlignment.Left, " ")} {time.ToAlgeTime(Competition.Precision.p1_10000)}";
					// The whole CP540 line is fitted again to width 36, with "Û" as the filler.
					returnValue = returnValue.Trim(36, Assorted.StringExtensions.enumAlignment.Left, "Û");
					break;
				case Devices.evdaro_TransponderManager:
					returnValue = $"hk{channel}={bib}={time.ToString(Competition.Precision.p1_10000, true, Competition.RoundingMode.Trim)}=";
					break;
            }
            return returnValue;
		} //public string GetChannelString(string bib, string channel, Competition.Time time)
		/// <summary>
		/// Returns the message even though an empty one is not sent, so an empty result means
		/// nothing went out.
		/// </summary>
		public string SendChannel(string bib, string channel, Competition.Time time) {
			string message = GetChannelString(bib, channel, time);
			if(!string.IsNullOrEmpty(message)) SendEncapsulated(message);
			return message;
		} //public string SendChannel(string bib, string channel, Competition.Time time)
		/// <summary>
		/// For TdC 8000 devices, true gives "HKK1" and false gives "HKK0". For Timy devices, true
		/// gives "HK2 OFF" and false gives "HK2 ON". Every other device gets null, which
		/// SendChangePrinterState treats as nothing to send.
		/// </summary>
		public string GetChangePrinterStateString(bool enabled) {
			switch(TimingSettings.Device) {
				case Devices.Alge_Tdc_8000:
				case Devices.Alge_Tdc_8000_Speed:
				case Devices.Alge_Tdc_8000_ShowJumping:
				case Devices.Alge_Tdc_8000_Parallel:
					return "HKK" + (enabled ? "1" : "0");
				case Devices.Alge_Timy_Stopwatch:
				case Devices.Alge_Timy_Backup:
				case Devices.Alge_Timy_PCTimer:
				case Devices.Alge_Timy_Speed:
				case Devices.Alge_Timy_TrackTimer:
				case Devices.Alge_Timy_LapTimer:
				case Devices.Alge_Timy_TrainingRef:
					return "HK2 " + (enabled ? "OFF" : "ON");
                case Devices.Alge_Tdc_4000:
				case Devices.Alge_Comet_Stopwatch:
				case Devices.Alge_Comet_Memotimer:
				case Devices.Alge_S3:
				case Devices.Alge_S4_Channel:
				case Devices.Alge_S4_Sequential:
				case Devices.Alge_Opti:
					return null;
			}
			return null;
		} //public string GetChangePrinterStateString(bool enabled)
		/// <summary>
		/// Sends only a non-empty message and returns it, or null when the device has no printer
		/// command.
		/// </summary>
		public string SendChangePrinterState(bool enabled) {
			string message = GetChangePrinterStateString(enabled);
			if(!string.IsNullOrEmpty(message)) SendEncapsulated(message);
			return message;
		} //public string SendChangePrinterState(bool enabled)
		/// <summary>
		/// The device list matches GetSyncNowTimeString; only the code differs, HK28 here and HK29
		/// there. There is no Send counterpart, so the caller must send the string, and "" means
		/// the device has no such command.
		/// </summary>
		public string GetWaitForSyncTimeString(Competition.Time time) {
			string message = "";
			switch(TimingSettings.Device) {
				case Devices.Alge_Tdc_8000:
				case Devices.Alge_Tdc_8000_Speed:
				case Devices.Alge_Tdc_8000_ShowJumping:
				case Devices.Alge_Tdc_8000_Parallel:
				case Devices.Alge_Timy_Stopwatch:
				case Devices.Alge_Timy_Backup:
				case Devices.Alge_Timy_PCTimer:
				case Devices.Alge_Timy_Speed:
				case Devices.Alge_Opti:
				case Devices.Alge_Timy_LapTimer:
				case Devices.Alge_Mt1:
					message = "HK28=" + time.ToAlgeTime(Competition.Precision.p1_10000);
					break;
				case Devices.Alge_Tdc_4000:
				case Devices.Alge_Comet_Stopwatch:
				case Devices.Alge_Comet_Memotimer:
				case Devices.Alge_S3:
				case Devices.Alge_S4_Channel:
				case Devices.Alge_S4_Sequential:
				case Devices.Alge_Timy_TrackTimer:
					break;
			}
			return message;
		} //public string GetWaitForSyncTimeString(Competition.Time time)
		/// <summary>
		/// Same devices and time format as GetWaitForSyncTimeString, but with code HK29. Any device
		/// not listed returns "".
		/// </summary>
		public string GetSyncNowTimeString(Competition.Time time) {
			string message = "";
			switch(TimingSettings.Device) {
				case Devices.Alge_Tdc_8000:
				case Devices.Alge_Tdc_8000_Speed:
				case Devices.Alge_Tdc_8000_ShowJumping:
				case Devices.Alge_Tdc_8000_Parallel:
				case Devices.Alge_Timy_Stopwatch:
				case Devices.Alge_Timy_Backup:
				case Devices.Alge_Timy_PCTimer:
				case Devices.Alge_Timy_Speed:
				case Devices.Alge_Opti:
				case Devices.Alge_Timy_LapTimer:
				case Devices.Alge_Mt1:
					message = "HK29=" + time.ToAlgeTime(Competition.Precision.p1_10000);
					break;
				case Devices.Alge_Tdc_4000:
				case Devices.Alge_Comet_Stopwatch:
				case Devices.Alge_Comet_Memotimer:
				case Devices.Alge_S3:
				case Devices.Alge_S4_Channel:
				case Devices.Alge_S4_Sequential:
				case Devices.Alge_Timy_TrackTimer:
					break;
			}
			return message;
		} //public string GetSyncNowTimeString(Competition.Time time)
		#endregion

		/// <summary>
		/// Starts as "" so that the first call to SelftimerSF3 gets a non-null previous line.
		/// </summary>
		string oldLine = "";
	} //public class Timing : Communication
} //namespace evdaro.Communication.Timing
