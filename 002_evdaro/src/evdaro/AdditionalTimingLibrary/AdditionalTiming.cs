using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Interop;
using System.IO;

using evdaro.Communication;
using evdaro.Communication.Wpf;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Usb;
using evdaro.Communication.Timing.Windspeed;
using evdaro.Communication.Timing.RaceResult;
using evdaro.Competition;

using evdaro.AdditionalTimingLibrary.OptiExchange;

using evdaro.Assorted;

namespace evdaro.AdditionalTimingLibrary {
	/// <summary>
	/// Hauptklasse der Additional Timing Library
	/// </summary>
	public class AdditionalTiming {
        static AdditionalTiming() {
            AppDomain.CurrentDomain.TypeResolve += new System.ResolveEventHandler((sender, args) => {
                System.Windows.Forms.MessageBox.Show(args.Name);
				return null;
			});
        }


        #region Eigenschaften
        private AdditionalTimingSettings _Settings;

        public AdditionalTimingSettings Settings { get { return this._Settings; } set { this._Settings = value; } }
        private OptiExchange.OptiExchange _OptiExchange;
        public OptiExchange.OptiExchange OptiExchange { get { return this._OptiExchange; } set { this._OptiExchange = value; } }
        private IdCamHotfolder _IdCamHotfolder;
        internal IdCamHotfolder IdCamHotfolder { get { return _IdCamHotfolder; } set { _IdCamHotfolder = value; } }
        /// <summary>
        /// Die Timing-Verbindung
        /// </summary>
        internal Communication.Timing.Timing TimingCore;
        /// <summary>
        /// Timy USB
        /// </summary>
        internal Communication.Timing.Usb.AlgeTimy TimingUsb;
        #endregion
        
        /// <summary>
        /// Die IdCam-Verbindung
        /// </summary>
        internal Communication.Communication IdCamCommunication;
        /// <summary>
        /// Der Windmesser
        /// </summary>
        internal TimyWindspeed timyWindspeed;
        internal TimetronicWindspeed _TimetronicWindspeed;
        /// <summary>
        /// Die MyLaps-X2-Verbindung
        /// </summary>
        internal MyLapsX2Timing MyLapsPort;
        /// <summary>
        /// Das Synchronisationsobjekt
        /// </summary>
        private ISynchronizeInvoke _SynchronizeInvoke;
        private DongleManager _Dongle;
        private OptiCVersions _OptiVersion;

        #region Events
	    /// <summary>
        /// Event, das bei Vollständigem Empfang eines Windgeschwindigkeitstelegrammes ausgelöst wird
        /// </summary>
        public event EventHandler<WindReceivedEventArgs> WindReceived;
        /// <summary>
        /// Event, das bei Vollständigem Empfang einer Antwort auf eine Abfrage eines Messwertes ausgelöst wird
        /// </summary>
        public event EventHandler<ResponseReceivedEventArgs> WindResponseReceived;
        /// <summary>
        /// Verbindungsstatus des USB-Host-Controllers im Windmessmodul hat sich geändert
        /// </summary>
        public event EventHandler<UsbConnectionStateChangedEventArgs> WindspeedUsbConnectionStateChanged;
        /// <summary>
        /// Verbindungsstatus des Windmessers hat sich geändert
        /// </summary>
        public event EventHandler<PortConnectionStateChangedEventArgs> WindspeedConnectionStateChanged;
        /// <summary>
        /// Verbindungsstatus der Timy-USB-Messstation hat sich geändert
        /// </summary>
        public event EventHandler<DeviceChangedEventArgs> TimyUsbConnectionStateChanged;
        /// <summary>
        /// Verbindungsstatus der IdCam-Verbindung hat sich geändert
        /// </summary>
        public event EventHandler<PortConnectionStateChangedEventArgs> IdCamConnectionStateChanged;
        /// <summary>
        /// Neues Objekt wurde von IdCam empfangen
        /// </summary>
        public event EventHandler<IdCamEventArgs> IdCamObjectReceived;
        #endregion

        /// <summary>
        /// Löst das Event WindReceived aus
        /// </summary>
        public void OnWindReceived(WindReceivedEventArgs e) {
            if (WindReceived != null)
                WindReceived(this, e);
        }

        /// <summary>
        /// Ein Windmesser hat ein Windgeschwindigkeitstelegramm empfangen
        /// </summary>
        private void OnWindReceived(object sender, WindReceivedEventArgs e) {
            if (WindReceived != null)
                WindReceived(this, e);
        }

        /// <summary>
        /// Der Windmesser hat eine Antwort auf eine Abfrage empfangen
        /// </summary>
        private void OnResponseReceived(object sender, ResponseReceivedEventArgs e) {
            if (WindResponseReceived != null)
                WindResponseReceived(this, e);
        }

        /// <summary>
        /// Sendet ein Objekt an die IdCam
        /// </summary>
        /// <param name="packet"></param>
        public void SendToIdCam(object packet) {
            IdCamCommunication.Send(packet);
        }

        /// <summary>
        /// Die Verbindung mit dem Windmesser-Port hat sich geändert
        /// </summary>
        internal void OnPortDeviceConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e) {
            if (WindspeedConnectionStateChanged != null)
                WindspeedConnectionStateChanged(this, e);
        }

        /// <summary>
        /// Der USB-Host-Controller im Windmesser hat eine Änderung des USB-Verbindungsstatus festgestellt
        /// </summary>
        internal void OnWindspeedUsbDeviceConnectionStateChanged(object sender, DeviceChangedEventArgs e) {
            if (this.WindspeedUsbConnectionStateChanged != null) {
                UsbConnectionStateChangedEventArgs args = new UsbConnectionStateChangedEventArgs();
                args.ConnectedDevices = this.timyWindspeed.TimyUsb.CountConnectedDevices;
                this.WindspeedUsbConnectionStateChanged(this, args);
            }
        }
        /// <summary>
        /// Ein Ereignis des USB-Verbindungsstatus von Timy hat sich geändert
        /// </summary>
        internal void OnTimyUsbDeviceConnectionStateChanged(object sender, DeviceChangedEventArgs e) {
            if (TimyUsbConnectionStateChanged != null) {
                TimyUsbConnectionStateChanged(this, e);
            }
        }
        /// <summary>
        /// Der Verbindungsstatus der IdCam-Verbindung hat sich geändert
        /// </summary>
        internal void OnIdCamPortDeviceConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e) {
            if (IdCamConnectionStateChanged != null)
                IdCamConnectionStateChanged(this, e);
        }
        /// <summary>
        /// Ein Objekt wurde von der IdCam empfangen
        /// </summary>
        internal void OnIdCamObjectReceived(object sender, object e) {
            if (IdCamObjectReceived != null) {
                IdCamObjectReceived(this, new IdCamEventArgs { Object = e });
            }
        }

        /// <summary>
        /// ATL starten
        /// </summary>
        public void Connect() {
            TimingCore.Connect();
            IdCamCommunication.Connect();
            timyWindspeed.Connect();
            _TimetronicWindspeed.Connect();
        }

        /// <summary>
        /// ATL stoppen
        /// </summary>
        public void Disconnect() {
            // Stops in a different order than Connect, with the Timetronic meter first.
            _TimetronicWindspeed.Disconnect();
            TimingCore.Disconnect();
            IdCamCommunication.Disconnect();
            timyWindspeed.Disconnect();
        }

        /// <summary>
        /// Die ATL hat eine Durchfahrt von Timy erhalten
        /// </summary>
        public void TimingEvents_Passing(object sender, PassingEventArgs e) {
            // Wenn nur diese ELM überwacht werden soll und die ELM nicht in der Liste steht gibt es raus
            if (String.IsNullOrEmpty(Settings.Channel) || Settings.Channel.Contains(e.Channel)) {
                // Prüfen, ob das Ereignis eine gespeicherte Durchfahrt ist
                if (Settings.RaceResultIgnoreStoredPassings && e.IsStoredDetection) {
                	// gespeicherte werden nicht weitergeleitet
					string msg = string.Format(Properties.Resources.StoredPassingsIgnored, e.Channel, e.Code, e.Time);
					OptiExchange.RaiseLogEvent(LogLevels.Error, msg, null);
                    return;
                }
				// normale Durchfahrt weiterleiten
				string message = string.Format(Properties.Resources.AtlPassingMsg, e.Channel, e.Code, e.Time);
				OptiExchange.RaiseLogEvent(LogLevels.Information, message, null);           
                AdditionalTimingEventArgs atE = new AdditionalTimingEventArgs {
                    Channel = e.Channel,
                    TransponderCode = e.Code,
                    Bib = e.Bib,
                    BibInteger = e.BibInteger,
                    Timestamp = e.Time,
                    Type = e.ChannelType
                };
                OnPassingReceived(atE);
            } else {
                OptiExchange.RaiseLogEvent(LogLevels.Warning, string.Format(Properties.Resources.AtlPassingWarning, new object[] { Settings.Channel, e.Channel, e.Bib, e.Time }), null);
            }
        }
        /// <summary>
        /// Die ATL hat einen Zeitmarkenimpuls von Timy erhalten
        /// </summary>
        internal void OnImpulseReceived(object sender, ChannelEventArgs e) {
            // Wenn nur diese ELM überwacht werden soll und die ELM nicht in der Liste steht gibt es raus
            if (String.IsNullOrEmpty(Settings.Channel) || Settings.Channel.Contains(e.Channel)) {
                OptiExchange.RaiseLogEvent(LogLevels.Information, string.Format(Properties.Resources.AtlImpulseMsg, e.Channel, e.Bib, e.Time), null);
                RaiseAdditionalTimingEvents(e.Bib, e.BibInteger, e.BibPrefix, e.Time, e.ChannelType, e.Channel);
            } else {
                OptiExchange.RaiseLogEvent(LogLevels.Warning, String.Format(Properties.Resources.AtlImpulseWarning, new object[] { Settings.Channel, e.Channel, e.Bib, e.Time }), null);
            }
        }
        /// <summary>
        /// Letzte Impulszeit je Startnummer
        /// </summary>
        Dictionary<string, Time> lastBibPassages = new Dictionary<string, Time>();
        /// <summary>
        /// Löst das Impuls-Event aus und prüft die Totzeit zwischen zwei Impulsen derselben Startnummer
        /// </summary>
        private void RaiseAdditionalTimingEvents(string channelcode, int bibZahl, string casDes, Time dateTime, ChannelTypes channelType, string channel) {
            // The dead-time check is keyed by the bib string (the channelcode parameter receives
            // e.Bib), not by channel, so the same bib on different channels still counts as a
            // repeat.
            bool isDuplicateBibSkip = false;
            if (lastBibPassages.ContainsKey(channelcode)) {
                // The gap is measured from the local clock at arrival, not from the impulse's own
                // timestamp, so buffered impulses that arrive in a burst can all fall inside the
                // dead time.
                var timeSpan = Clock.CurrentTime.Subtract(lastBibPassages[channelcode]);
                // Strictly less than: a repeat arriving exactly at the dead time counts as a
                // normal impulse. With a dead time of zero no impulse is ever flagged.
                if (timeSpan < Settings.DuplicateBibsTotzeit) isDuplicateBibSkip = true;
            }
            // The last time is updated even for an impulse flagged as a repeat, so a bib that
            // keeps firing faster than the dead time stays flagged until a gap longer than the
            // dead time occurs.
            lastBibPassages[channelcode] = Clock.CurrentTime;

            AdditionalTimingEventArgs e = new AdditionalTimingEventArgs {
                Bib = channelcode,
                BibInteger = bibZahl,
                Group = casDes,
                Timestamp = dateTime,
                Type = channelType,
                Channel = channel
            };
            // A flagged impulse is still forwarded, only through the separate
            // TotzeitImpulseReceived event, so listeners of ImpulseReceived never see it.
            if (isDuplicateBibSkip) {
            	OnTotzeitImpulseReceived(e);
            } else {
            	OnImpulseReceived(e);
            }
        }

        #region Events
        public event EventHandler<AdditionalTimingEventArgs> PassingReceived;
        public event EventHandler<AdditionalTimingEventArgs> ImpulseReceived;
        public event EventHandler<AdditionalTimingEventArgs> TotzeitImpulseReceived;
        #endregion
        #region RaiseEvents
        public void OnPassingReceived(AdditionalTimingEventArgs e) {
            if (PassingReceived != null) {
                // Invoke blocks the timing thread until the UI thread has handled the passing,
                // which keeps passings in arrival order. Without a sync object the handlers run on
                // the calling thread.
                if (_SynchronizeInvoke != null && _SynchronizeInvoke.InvokeRequired) {
                    _SynchronizeInvoke.Invoke(PassingReceived, new object[] { this, e });
                } else {
                    PassingReceived(this, e);
                }
            }
        }

        public void OnImpulseReceived(AdditionalTimingEventArgs e) {
            if (ImpulseReceived != null) {
                if (_SynchronizeInvoke != null && _SynchronizeInvoke.InvokeRequired) {
                    _SynchronizeInvoke.Invoke(ImpulseReceived, new object[] { this, e });
                } else {
                    ImpulseReceived(this, e);
                }
            }
        }

        public void OnTotzeitImpulseReceived(AdditionalTimingEventArgs e) {
            if (TotzeitImpulseReceived != null) {
                if (_SynchronizeInvoke != null && _SynchronizeInvoke.InvokeRequired) {
                    _SynchronizeInvoke.Invoke(TotzeitImpulseReceived, new object[] { this, e });
                } else {
                    TotzeitImpulseReceived(this, e);
                }
            }
        }
        #endregion
        /// <summary>
        /// Event wird ausgelöst, wenn der Verbindungszustand der Timing-Verbindung sich geändert hat.
        /// </summary>
        public event EventHandler<PortConnectionStateChangedEventArgs> TimingConnectionStateChanged;
        /// <summary>
        /// The saved state is written on every change, so the constructor can reopen the timing
        /// port on the next start if it was open when the program closed.
        /// </summary>
        internal void OnConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e) {
            // nach dem Öffnen der Verbindung wird bei RaceResult die Übertragung gestartet
            if (e.ConnectionState == enumConnectionState.Connected &&
                TimingCore.TimingSettings.Device == Devices.RaceResult_RaceResultSystem) {
                // The transfer request must follow the OPEN state. Sent earlier, it would go out
                // on a closed port.
                SendRaceResult20070121();
            }
            Settings.LastTimingPortConnectionState = e.ConnectionState;
            if (TimingConnectionStateChanged != null) {
                TimingConnectionStateChanged(this, e);
            }
        }

        /// <summary>
        /// Startet die Übertragung vom RaceResult-System
        /// </summary>
        internal void SendRaceResult20070121() {
            // Resets the receive timestamp before requesting data, so the wait for the first
            // answer starts now and not at the previous transfer.
            RaceResultSystem.lastTimeReceived = DateTime.Now;
            string rrv = (!String.IsNullOrEmpty(Settings.RaceResultVersion)) ? Settings.RaceResultVersion : Constants.DEFAULT_RESULT_VERSION;
            // Without a configured version the default from Constants is requested.
            TimingCore.SendEncapsulated(@"XV:S:" + rrv);
            OptiExchange.RaiseLogEvent(LogLevels.Error, "Benötigte Berichtversion:" + rrv, null);
            TimingCore.SendEncapsulated("");
            OptiExchange.RaiseLogEvent(LogLevels.Error, "", null);
        }

        /// <summary>
        /// Feeds text, one timing line a line, through the timing port's parser, as if the port
        /// had received it.
        /// </summary>
        internal void ProcessTimingData(object sender, string data) {
            foreach (string line in data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                TimingCore.OnDebugLineReceived(line);
        }

        #region functions to show windows

        public void ShowSettings() {
            AtlSettingsWindow atlsw = new AtlSettingsWindow(this);
            InitWindow(atlsw);
            atlsw.ShowDialog();
        }
        public void ShowSettingsWindow() {
            ExpertSettingsWindow esw = new ExpertSettingsWindow(this);
            esw.ShowIdCamInstanceSettings = true;
            InitWindow(esw);
            esw.ShowDialog();
        }

        public void ShowDebugWindow() {
            DebugWindow debw = new DebugWindow(this);
            InitWindow(debw);
            debw.ShowDialog();
        }

        public void ShowTimyUsbWindow() {
            evdaro.Communication.Timing.Usb.TestUi tui = new evdaro.Communication.Timing.Usb.TestUi(this.TimingUsb);
            tui.ShowDialog();
        }
        public void ShowTimingWindow() {
            CommunicationWindow _AlgeTimingWindow = new CommunicationWindow(this.TimingCore, "");
            InitWindow(_AlgeTimingWindow);
            _AlgeTimingWindow.ShowDialog();
        }
        #endregion

        public int CountConnectedTimys {
            get { return this.TimingUsb.CountConnectedDevices; }
        }

        public void SetWindspeedMode(MeasurementModes mode) {
            this.timyWindspeed.SetMeasurementMode(mode);
            this._TimetronicWindspeed.SetMeasurementMode(mode);
        }

        public DongleManager Dongle
        {
	        get { return this._Dongle; }
	        set { this._Dongle = value; }
        }

        string dongleDestinationFilePath = "";
        public OptiCVersions OptiVersion {
            get { return this._OptiVersion; }
            set { this._OptiVersion = value; } 
        }

        public AdditionalTiming(ISynchronizeInvoke synchronizeInvoke, AdditionalTimingSettings settings,
            OptiCVersions optiCVersion) {
                // Registered per instance, so each new AdditionalTiming adds one more handler to
                // the AppDomain.
                AppDomain.CurrentDomain.AssemblyResolve += AppDomain_CurrentDomain_AssemblyResolve;

            // Das ISynchronizeInvoke-Object (WinForms/WPF) wird für die Rückmeldung von ATL-Übergängen benötigt
            this._SynchronizeInvoke = synchronizeInvoke;
            this.Settings = settings;

            this.OptiVersion = optiCVersion;

            // Timing-Verbindung wird initialisiert
            TimingCore = new Communication.Timing.Timing(synchronizeInvoke, settings.Timing);
            TimingCore.PortConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(OnConnectionStateChanged);
            TimingCore.TimingEvents.Channel += new EventHandler<ChannelEventArgs>(OnImpulseReceived);
            TimingCore.TimingEvents.Passing += TimingEvents_Passing;

            // Timy-USB wird initialisiert
            TimingUsb = new Communication.Timing.Usb.AlgeTimy(synchronizeInvoke, settings.TimyUsb, true);
            TimingUsb.DeviceConnectionStateChanged += OnTimyUsbDeviceConnectionStateChanged;
            TimingUsb.TimingEvents.Channel += new EventHandler<ChannelEventArgs>(OnImpulseReceived);
            // Windspeed-Messmodul wird initialisiert
            timyWindspeed = new Communication.Timing.Windspeed.TimyWindspeed(synchronizeInvoke, settings.Windspeed);
            timyWindspeed.Port.PortConnectionStateChanged += OnPortDeviceConnectionStateChanged;
            timyWindspeed.TimyUsb.DeviceConnectionStateChanged += OnWindspeedUsbDeviceConnectionStateChanged;
            timyWindspeed.WindReceived += OnWindReceived;
            timyWindspeed.ResponseReceived += OnResponseReceived;

            _TimetronicWindspeed = new TimetronicWindspeed(synchronizeInvoke, settings.TimetronicWindspeed);
            _TimetronicWindspeed.Port.PortConnectionStateChanged += OnPortDeviceConnectionStateChanged;
            _TimetronicWindspeed.WindReceived += OnWindReceived;

            // IdCam-Schnittstelle wird initialisiert
            IdCamCommunication = new Communication.Communication(synchronizeInvoke, settings.IDCamPort);
            IdCamCommunication.PortConnectionStateChanged += OnIdCamPortDeviceConnectionStateChanged;
            IdCamCommunication.ObjectReceived += (sender, e) => OnIdCamObjectReceived(sender, e.Object);
            // The hotfolder receives this instance while the constructor is still running, before
            // OptiExchange and the dongle manager are set.
            IdCamHotfolder = new IdCamHotfolder(this);

            // OptiExchange must exist before any connection is opened, because the passing,
            // impulse and RaceResult handlers all log through it.
            this._OptiExchange = new OptiExchange.OptiExchange(this);
            // Connects itself when its settings enable it; its passings take the transponder path.
            MyLapsPort = new MyLapsX2Timing(this);
			// Throws if the version is neither OptiC2 nor OptiC3, or if the registry holds no
			// install directory; the constructor then fails and no connection is opened.
			DetermineOptiCVersion();
            // Wenn das Programm als verbunden gespeichert wurde, wird jetzt die Verbindung versucht automatisch
            // zu öffnen - die Verbindungsinstanzen müssen eingerichtet sein, sonst kommt eine Null-Pointer-Exception
            if (Settings.LastTimingPortConnectionState == enumConnectionState.Connected) {
                    // Only the timing port reopens automatically; the IdCam and wind meters wait
                    // for Connect.
                    TimingCore.Connect();
            }
		}
		Assembly AppDomain_CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
			return evdaro.Assorted.Environment.AssemblyResolveForObfuscation(sender, args);
		}
		void DetermineOptiCVersion() {
			string key = "";
			string vorgegebenesKommunikationsverzeichnis;
			switch (OptiVersion) {
				case OptiCVersions.OptiC2:
					key = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\SELVAREL\\ATL";
					vorgegebenesKommunikationsverzeichnis = "OPTICOMMINTERCHANGE";
					break;
				case OptiCVersions.OptiC3:
					key = "HKEY_CURRENT_USER\\Software\\PRISARIO";
					vorgegebenesKommunikationsverzeichnis = "OPTIC3";
					break;
				default:
					throw new NotSupportedException();
			}
			var binDirectory =
				(string)Microsoft.Win32.Registry.GetValue(key, "InstallDir", null);
			if (binDirectory == null) {
				throw new Exception("Einsatzmodus wurde nicht erkannt. Evtl. falsche ATL-Version auf diesem Rechner");
			}
			dongleDestinationFilePath =
				Path.Combine(binDirectory, "ExchangeFiles", "opticomminterface.dat");
			List<UsbDongleOrCameraMac> objUsbDongleOrOptiCCameraMacs = null;
			// Only true when called again after a download; on the first call from the constructor
			// no manager exists yet.
			if (Dongle != null) {
				// if a dongle manager existed before save some private options
				objUsbDongleOrOptiCCameraMacs = Dongle.objUsbDongleOrOptiCCameraMacs;
			}
			// The manager is rebuilt from the file every time, so the camera list has to be
			// carried over by hand or it would be lost.
			Dongle = new DongleManager(dongleDestinationFilePath, vorgegebenesKommunikationsverzeichnis);
			if (objUsbDongleOrOptiCCameraMacs != null) {
				// Verfolgen der an diesen Rechner angebundenen OptiC3-Kameras
				Dongle.objUsbDongleOrOptiCCameraMacs = objUsbDongleOrOptiCCameraMacs;
			}
		}

		/// <summary>
		/// Logs the licences of the attached dongles and connected cameras.
		/// </summary>
		public void ReportAvailableKeys() {
			OptiExchange.RaiseLogEvent(LogLevels.Information, string.Format(Properties.Resources.AvailableKeys, Dongle.GetAllLicensesForAttachedUsbDonglesOrConnectedCameras()), null);
		}

		/// <summary>
		/// Replaces the whole camera list with this single camera rather than adding it.
		/// </summary>
		public void OnOptiC3CameraConnectionStateChanged(UsbDongleOrCameraMac connectedOptiC3Camera) {
			Dongle.objUsbDongleOrOptiCCameraMacs =
				new List<UsbDongleOrCameraMac> { connectedOptiC3Camera };
		}
		public void OnOptiC3CameraConnectionStateChanged(List<UsbDongleOrCameraMac> connectedOptiC3Cameras) {
			Dongle.objUsbDongleOrOptiCCameraMacs = connectedOptiC3Cameras;
		}
        public string VersionString {
            get {
                List<string> assembliesProjectOrReferenced = new List<string>();
                // 1. assembly name of the calling assembly
                Assembly calling = typeof(AdditionalTiming).Assembly;
                List<AssemblyName> assemblyNames = new List<AssemblyName>();
                assemblyNames.Add(calling.GetName());
                // 2. assembly names from its references
                assemblyNames.AddRange(calling.GetReferencedAssemblies());
                // 3. search all loadad assemblies for this reference name
                Assembly[] loadedNow = AppDomain.CurrentDomain.GetAssemblies();
				for (int i = 0; i < loadedNow.Length; i++) {
					Assembly tempAssembly = loadedNow[i];
					try {
						// Assemblies without a company attribute make veryCompany null; the empty
						// catch then skips them, as it does for dynamic assemblies.
						AssemblyCompanyAttribute veryCompany = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(tempAssembly, typeof(AssemblyCompanyAttribute), false);
						string veryMan = veryCompany.Company;
						if (!String.IsNullOrEmpty(veryMan) && (
                            veryMan.ToLower().Contains("cyterix") ||
                            veryMan.ToLower().Contains("ficator")
                            )) {
							// Only loaded assemblies that this assembly itself is or references
							// are listed, matched by full name, so a loaded copy of another
							// version is left out.
							AssemblyName feasibleName = assemblyNames.FirstOrDefault(an => an.FullName == tempAssembly.FullName);
							if (feasibleName != null)
								assembliesProjectOrReferenced.Add(
									feasibleName.Name
									+ ": compiled at "
									+ feasibleName.Version.GetCompilationDate().ToLongDateString()
									+ ", Version "
									+ feasibleName.Version.GetFormattedVersionString()
									+ " is referenced");
						}
					} catch (Exception) {
					}
				}
				// The runtime line is always added, so the result is never empty.
				assembliesProjectOrReferenced.Add(".NET-CLR: " + System.Environment.Version.ToString());
				return String.Join(
					System.Environment.NewLine, assembliesProjectOrReferenced);
			}
        }

		/// <summary>
        /// Findet ein geöffnetes Formular, um den Owner eines Fensters setzen zu können.
        /// </summary>
        /// <returns>Ein geöffnetes Formular oder null</returns>
		static Form FindSomeForm() {
            Form result = null;
            // Without any open WinForms form, dialogs are shown without owner.
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
                result = System.Windows.Forms.Application.OpenForms[0]; // irgendein Formobjekt
            if (result == null)
                return null;

            // bevorzugt wird das Eingabeformular
            foreach (Form form in System.Windows.Forms.Application.OpenForms) {
                // The input form is preferred as owner; if none is found the first open form is
                // kept.
                if (form.Name.Contains("TVCN_InputfieldForm")) {
                    result = form;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Setzt den Owner eines Fensters auf ein geöffnetes Formular.
        /// </summary>
        /// <param name="objWindow">Das Fenster, dessen Owner gesetzt werden soll.</param>
		internal static void InitWindow(Window objWindow) {
			Form foundSomewhere = FindSomeForm();
			if (foundSomewhere == null) return;

            // A WPF window cannot take a WinForms form as Owner directly, so the owner is set
            // through its window handle.
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(objWindow);
            windowInteropHelper.Owner = foundSomewhere.Handle;
			objWindow.WindowStyle = WindowStyle.ToolWindow;
		}

        /// <summary>
        /// Neueste Dongle-Datei aus dem Internet herunterladen
        /// </summary>
        public void DownloadNewestDongleFromInternet() {
            OptiExchange.RaiseLogEvent(LogLevels.Error, Properties.Resources.MakingDduNew20, null);
            try {
                // Runs on a pool thread; the result comes back only through DownloadStatusChanged,
                // marshalled with the sync object.
                System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(DownloadNewestDduFromInternetTask);
                t.Start();
            } catch (Exception ex) {
                Events.OnEvent(DownloadStatusChanged, this, new DownloadEventArgs { Succeeded = false, Exception = ex }, _SynchronizeInvoke);
            }
        }

        public event EventHandler<DownloadEventArgs> DownloadStatusChanged;
        private void DownloadNewestDduFromInternetTask() {
            try {
                string datasetName;
                switch (OptiVersion) {
                    case OptiCVersions.OptiC2:
                        datasetName = "opticomminterface_C2.dat";
                        break;
                    case OptiCVersions.OptiC3:
                        datasetName = "opticomminterface_C3.dat";
                        break;
                    default:
                        throw new NotSupportedException();
                }
                var sourcePath = new Uri(@"https://www.ralvatec.eu/descargas/" + datasetName);
                System.Net.WebClient myWebClient = new System.Net.WebClient();
                var str = myWebClient.DownloadString(sourcePath);
                // Overwrites the dongle file before the manager is rebuilt; if the write fails the
                // old file and the old manager stay in use.
                System.IO.File.WriteAllText(dongleDestinationFilePath, str);
                // der Dongle-Manager wird mit der neuen Datei neu angelegt
                DetermineOptiCVersion();
                Events.OnEvent(DownloadStatusChanged, this, new DownloadEventArgs { Succeeded = true, Exception = null }, _SynchronizeInvoke);
			} catch (Exception ex) {
                Events.OnEvent(DownloadStatusChanged, this, new DownloadEventArgs { Succeeded = false, Exception = ex }, _SynchronizeInvoke);
			}
		}
    }

}
