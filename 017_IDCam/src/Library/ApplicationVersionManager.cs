/*
 * Works out which licensing tier the application runs under and keeps it current as the dongle
 * state, camera serial numbers and recording state change. A USB dongle, Axis camera serial
 * numbers checked against two encrypted lists, and the timing-device setup are fed through
 * UpdateCurrentVersion. That method rebuilds the Status text and, when the tier differs from
 * before, starts or stops the demo expiration timer and raises ApplicationVersionChanged and
 * PropertyChanged. Camera serial numbers arrive asynchronously from a network search, which is
 * marshalled onto the camera manager's dispatcher. After that, the per-camera validity flags are
 * updated and the tier is recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.Dongle;
using System.ComponentModel;
using evdaro.Assorted;
using evdaro.CameraCapture;
using System.IO;
using evdaro.Communication.Timing.Usb;
using System.Windows.Threading;
using evdaro.Communication.Timing;
using IDCam.Library.Localization;
using System.Net;
using System.Windows;
using Environment = System.Environment;

namespace IDCam.Library
{
    /// <summary>
    /// Relevant informations for different application versions. This class needs to know all available camera- and timing device implementations.
    /// </summary>
    public class ApplicationVersionManager : INotifyPropertyChanged
    {
        DongleManager dongleManager;
        AxisDeviceManager axisDeviceManager = AxisDeviceManager.Instance;
        CameraManager cameraManager;
        /// <summary>
        /// Starts as Demo so that the first UpdateCurrentVersion in the constructor, which never
        /// yields Demo there, sees a change and runs RespondToVersionChange once.
        /// </summary>
        ApplicationVersions currentApplicationVersion = ApplicationVersions.Demo;
        /// <summary>
        /// Set once by StartDemo and never cleared, so after the first recording state change the
        /// lowest unlicensed tier is Demo rather than Evaluation.
        /// </summary>
        bool demoConditionsApplied;
        bool validDongleAttached;
        public List<string> DiscoveredIps = new List<string>();
        System.Windows.Threading.DispatcherTimer expirationTimer;
        public bool ExpirationTimeout;
        List<AxisSerialNumberManagement> daldemexSerialNumbers;
        List<AxisSerialNumberManagement> evdaroSerialNumbers;
        /// <summary>
        /// Per-camera flag telling whether its last queried serial number is in the DALDEMEX list;
        /// keys are every Axis MJPEG camera known at construction, all starting false.
        /// </summary>
        Dictionary<AxisMjpegCameraCapture, bool> daldemexAxisCameras = new Dictionary<AxisMjpegCameraCapture, bool>();
        /// <summary>
        /// Same keys as daldemexAxisCameras, but the flag tells whether the serial number is in the
        /// professional list.
        /// </summary>
        Dictionary<AxisMjpegCameraCapture, bool> professionalAxisCameras = new Dictionary<AxisMjpegCameraCapture, bool>();

        string filenameWithDaldemexSerialNumbers = "algeaxisserialnumbers.txt";
        string filenameWithEvdaroSerialNumbers = "professionalaxisserialnumbers.txt";

        public enum ApplicationVersions 
        {
            /// <summary>
            /// Not all cameras have valid Axis serial numbers and no recording has been started yet.
            /// </summary>
            Evaluation,

            /// <summary>
            /// Demo conditions apply; the application shuts down when the expiration timer elapses.
            /// </summary>
            Demo,

            /// <summary>
            /// Cameras have DALDEMEX axis serial numbers.
            /// </summary>
            Daldemex_Camera,

            /// <summary>
            /// Usb dongle attached or all cameras have professional Axis serial numbers.
            /// </summary>
            Professional_Dongle,
        };

        public event EventHandler<ApplicationVersionChangedEventArgs> ApplicationVersionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ApplicationVersions CurrentApplicationVersion
        {
            get { return currentApplicationVersion; }
        }

        /// <summary>
        /// Relevant informations for different application versions. This class needs to know all available timing device implementations.
        /// </summary>
        public ApplicationVersionManager(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;

            // Any record state change, not just a start, applies demo conditions the first time it
            // fires.
            cameraManager.RecordStateChanged += new EventHandler<RecordStateChangedEventArgs>(cameraManager_RecordStateChanged);

            // The lists are read only here, so a file fetched later by the download methods takes
            // effect the next time this class is constructed.
            daldemexSerialNumbers = AxisSerialNumberManagement.FromEncryptedFile(localFileWithDaldemexSerialNumbers);
            evdaroSerialNumbers = AxisSerialNumberManagement.FromEncryptedFile(localFileWithEvdaroSerialNumbers);

            // The timer must exist before the dongle handler runs below, because that call reaches
            // RespondToVersionChange, which starts or stops it.
            expirationTimer = new DispatcherTimer();
            expirationTimer.Interval = TimeSpan.FromMinutes(1);
            expirationTimer.Tick += new EventHandler(demoTimer_Tick);


            dongleManager = new DongleManager(2, 128 * 1024, false);
            dongleManager.DongleStateChanged += new DongleStateChangedEventHandler(dongleManager_DongleStateChanged);
            // Runs the handler once by hand so the current dongle state is picked up without
            // waiting for a change event; the camera dictionaries are still empty here, so only
            // the dongle can lift the tier above Evaluation.
            dongleManager_DongleStateChanged(dongleManager.IsValidLicenseAttached);


            axisDeviceManager.Logging = cameraManager.Logging;
            axisDeviceManager.SearchFinished += new EventHandler<SearchFinishedEventArgs>(axisDeviceManager_SearchFinished);
            axisDeviceManager.DeviceDiscovered += new EventHandler<DeviceDiscoveredEventArgs>(axisDeviceManager_DeviceDiscovered);

            // Only Axis MJPEG cameras are tracked; other camera types are left out of both
            // dictionaries, which later makes the all-cameras checks fail because the counts
            // differ.
            foreach (var c in cameraManager.Cameras)
            {
                var mjpegCamera = c as AxisMjpegCameraCapture;
                if (mjpegCamera != null)
                {
                    daldemexAxisCameras.Add(mjpegCamera, false);
                    professionalAxisCameras.Add(mjpegCamera, false);

                    mjpegCamera.ConnectionStateChanged += new EventHandler<ConnectionStateChangedEventArgs>(mjpegCamera_ConnectionStateChanged);
                    mjpegCamera.SerialNumberQueried += new EventHandler(mjpegCamera_SerialNumberQueried);
                }
            }

            UpdateCurrentVersion();
        }

        void axisDeviceManager_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            // Discovery events may come from another thread; Invoke runs the handler synchronously
            // on the camera manager's dispatcher, where the dictionaries and the version are
            // changed.
            cameraManager.dispatcher.Invoke(new Action(() => OnDeviceDiscovered(e.Device)), null);
        }

        void axisDeviceManager_SearchFinished(object sender, SearchFinishedEventArgs e)
        {
        }

        void OnDeviceDiscovered(DiscoveredDevice newlyDiscoveredDevice)
        {
            // Used only to log a warning when the reported IP matches no configured Axis camera;
            // processing continues either way.
            CameraCapture newlyDiscoveredDeviceInCameraManager = cameraManager.Cameras.FirstOrDefault(c => c is AxisMjpegCameraCapture && ((AxisMjpegCameraCapture)c).Settings.Host == newlyDiscoveredDevice.IpAddress);
            if (newlyDiscoveredDeviceInCameraManager == null)
                cameraManager.Logging.Log(evdaro.Logging.LogTypes.Warning, "Camera with IP " + newlyDiscoveredDevice.IpAddress + " reported it's serial number, but is not registered in IDCam as Daldemex camera.");

            // Walks every device found so far, not only the new one, so each discovery re-applies
            // all known serial numbers to the matching cameras.
            foreach (DiscoveredDevice discoveredDevice in axisDeviceManager.DiscoveredDevices)
            {
                // Only the Add depends on this check; the two braced blocks that follow run for
                // every discovered device.
                if (DiscoveredIps.FirstOrDefault(s => s == discoveredDevice.IpAddress) == null)
                    DiscoveredIps.Add(discoveredDevice.IpAddress);
                {
                    // FirstOrDefault on a dictionary returns a default pair with a null Key when
                    // nothing matches, which is why Key is tested instead of the pair.
                    var camerasWithCorrespondingIp = professionalAxisCameras.FirstOrDefault(p => p.Key.Settings.Host == discoveredDevice.IpAddress);
                    if (camerasWithCorrespondingIp.Key != null)
                    {
                        camerasWithCorrespondingIp.Key.SerialNumber = discoveredDevice.SerialNumber;
                        camerasWithCorrespondingIp.Key.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.QuerySuceeded;
                        // Raising the camera's query event leads back to
                        // mjpegCamera_SerialNumberQueried, which sets this camera's flags in both
                        // dictionaries.
                        camerasWithCorrespondingIp.Key.OnSerialNumberQueried();
                    }
                }

                {
                    // The same camera object is a key in both dictionaries, so this block repeats
                    // the assignment and raises the query event a second time for it.
                    var camerasWithCorrespondingIp = daldemexAxisCameras.FirstOrDefault(p => p.Key.Settings.Host == discoveredDevice.IpAddress);
                    if (camerasWithCorrespondingIp.Key != null)
                    {
                        camerasWithCorrespondingIp.Key.SerialNumber = discoveredDevice.SerialNumber;
                        camerasWithCorrespondingIp.Key.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.QuerySuceeded;
                        camerasWithCorrespondingIp.Key.OnSerialNumberQueried();
                    }
                }
            }

            // Recomputed once more after all devices are processed, even though each raised query
            // event has already done so.
            UpdateCurrentVersion();
        }


        void cameraManager_RecordStateChanged(object sender, RecordStateChangedEventArgs e)
        {
            if (!demoConditionsApplied)
                StartDemo();
        }

        void dongleManager_DongleStateChanged(bool validDongleAttached)
        {
            this.validDongleAttached = validDongleAttached;
            UpdateCurrentVersion();
        }

        /// <summary>
        /// True only when every camera in the camera manager is a tracked Axis camera and each has
        /// a DALDEMEX serial number; for example, with 3 cameras of which 2 are Axis, the counts 2
        /// and 3 differ and the result is false.
        /// </summary>
        bool allConnectedCamerasAreDaldemexCameras
        {
            get
            {
                if (daldemexAxisCameras.Count > 0  && daldemexAxisCameras.Count == cameraManager.Cameras.Count)
                    return daldemexAxisCameras.All(p => p.Value);
                else
                    return false;
            }
        }

        /// <summary>
        /// Same rule against the professional list; zero tracked cameras always gives false.
        /// </summary>
        bool allConnectedCamerasAreEvdaroCameras
        {
            get
            {
                if (professionalAxisCameras.Count > 0 && professionalAxisCameras.Count == cameraManager.Cameras.Count)
                    return professionalAxisCameras.All(p => p.Value);
                else
                    return false;
            }
        }

        void mjpegCamera_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // With a dongle or all-professional cameras the tier is already the highest, so no new
            // serial number search is started.
            if (currentApplicationVersion == ApplicationVersions.Professional_Dongle)
                return;

            if (e.ConnectionState == ConnectionStateChangedEventArgs.ConnectionStates.Connected)
            {
                AxisMjpegCameraCapture camera = sender as AxisMjpegCameraCapture;
                // A newly connected camera triggers a network-wide search; its serial number
                // arrives later through OnDeviceDiscovered.
                BeginSearchForAxisCameras(camera);
            }
        }


        /// <summary>
        /// With no camera given, only the search starts; with one, the camera is also marked as
        /// being queried and its query event is raised so listeners can show that state.
        /// </summary>
        public void BeginSearchForAxisCameras(AxisMjpegCameraCapture camera = null)
        {
            axisDeviceManager.BeginSearch();
            if (camera != null)
            {
                camera.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.StartedQuery;
                camera.OnSerialNumberQueried();
            }
        }

        void mjpegCamera_SerialNumberQueried(object sender, EventArgs e)
        {
            // While the tier is Professional_Dongle the flags are frozen at their last values,
            // including when that tier came from all-professional cameras rather than a dongle.
            if (currentApplicationVersion == ApplicationVersions.Professional_Dongle)
                return;

            AxisMjpegCameraCapture camera = sender as AxisMjpegCameraCapture;
            // The flags are overwritten on every query, so a camera whose serial number is not in
            // a list loses its earlier true value.
            daldemexAxisCameras[camera] = AxisSerialNumberManagement.SerialNumberIsValid(camera.SerialNumber, daldemexSerialNumbers);
            professionalAxisCameras[camera] = AxisSerialNumberManagement.SerialNumberIsValid(camera.SerialNumber, evdaroSerialNumbers);

            UpdateCurrentVersion();
        }

        void demoTimer_Tick(object sender, EventArgs e)
        {
            // Fires each minute, but only the Demo tier acts; because the timer starts when the
            // tier becomes Demo, the first tick about one minute later shuts the application down.
            if (currentApplicationVersion == ApplicationVersions.Demo)
            {
                Application.Current.Dispatcher.BeginInvoke((Action) (() =>
                    {
                        expirationTimer.Stop();
                        // Set before Shutdown so code that runs during shutdown can tell an
                        // expired demo from a normal exit.
                        ExpirationTimeout = true;
                        Application.Current.Shutdown();
                    }));
            }
        }

        string localFileWithDaldemexSerialNumbers
        {
            // The serial number files sit in the same directory as the camera manager's settings
            // file.
            get { return Path.Combine(Path.GetDirectoryName(cameraManager.Settings.SettingsFilename), filenameWithDaldemexSerialNumbers); }
        }

        public void DownloadDaldemexSerialNumbersFromInternet()
        {
            Uri uri = new Uri("http://www.timing-partner.example/idcamserialnumbers/" + filenameWithDaldemexSerialNumbers);
            WebClient client = new WebClient();
            // DownloadFile blocks until done and overwrites the local file; any network or file
            // error is thrown to the caller.
            client.DownloadFile(uri, localFileWithDaldemexSerialNumbers);
        }

        string localFileWithEvdaroSerialNumbers
        {
            get { return Path.Combine(Path.GetDirectoryName(cameraManager.Settings.SettingsFilename), filenameWithEvdaroSerialNumbers); }
        }

        public void DownloadEvdaroSerialNumbersFromInternet()
        {
            Uri uri = new Uri("http://www.camera-vendor.example/idcamserialnumbers/" + filenameWithEvdaroSerialNumbers);
            WebClient client = new WebClient();
            client.DownloadFile(uri, localFileWithEvdaroSerialNumbers );
        }

        bool onlyDaldemexTimingDevicesSetup
        {
            get
            {
                // Consulted only when all cameras are DALDEMEX cameras; a mixed timing setup then
                // drops the tier to Demo.
                return cameraManager.Timing.TimingPort.AllAreAlgeTimingDevice;
            }
        }

        /// <summary>
        /// Priority order: a valid dongle, then all-professional cameras, give Professional_Dongle;
        /// all DALDEMEX cameras with only DALDEMEX timing give Daldemex_Camera; otherwise Demo or
        /// Evaluation, depending on whether demo conditions were applied.
        /// </summary>
        void UpdateCurrentVersion()
        {
            ApplicationVersions oldApplicationVersion = currentApplicationVersion;

            // Status is rebuilt from scratch on every call, one localized line per decision taken,
            // starting with the camera count.
            Status = Localization.Localization.GetText("CamerasStatus", cameraManager.Cameras.Count.ToString()) + Environment.NewLine;

            if (validDongleAttached)
            {
                Status += Localization.Localization.GetText("DongleAttachedStatus") + Environment.NewLine;
                currentApplicationVersion = ApplicationVersions.Professional_Dongle;
            }
            else
            {
                Status += Localization.Localization.GetText("NoDongleAttachedStatus") + Environment.NewLine;
                if (allConnectedCamerasAreEvdaroCameras)
                {
                    Status += Localization.Localization.GetText("AllCamerasProfessionalStatus") + Environment.NewLine;
                    currentApplicationVersion = ApplicationVersions.Professional_Dongle;
                }
                else
                {
                    Status += Localization.Localization.GetText("NotAllCamerasProfessionalStatus") + Environment.NewLine;
                    if (allConnectedCamerasAreDaldemexCameras)
                    {
                        Status += Localization.Localization.GetText("AllCamerasDaldemexStatus") + Environment.NewLine;
                        if (onlyDaldemexTimingDevicesSetup)
                        {
                            Status += Localization.Localization.GetText("TimingDeviceDaldemexStatus") + Environment.NewLine;
                            currentApplicationVersion = ApplicationVersions.Daldemex_Camera;
                        }
                        else
                        {
                            Status += Localization.Localization.GetText("TimingDeviceNotDaldemexStatus") + Environment.NewLine;
                            currentApplicationVersion = ApplicationVersions.Demo;
                        }
                    }
                    else
                    {
                        Status += Localization.Localization.GetText("NotAllCamerasDaldemexStatus") + Environment.NewLine;

                        if (demoConditionsApplied)
                            currentApplicationVersion = ApplicationVersions.Demo;
                        else
                            currentApplicationVersion = ApplicationVersions.Evaluation;
                    }
                }
            }

            // Side effects run only on a real change, so repeated calls with the same inputs
            // neither restart the timer nor raise events.
            if (oldApplicationVersion != currentApplicationVersion)
            {
                RespondToVersionChange();
            }
        }

        void RespondToVersionChange()
        {
            // Starting the timer again on a later switch back to Demo gives a full new interval,
            // since a DispatcherTimer restarts its interval on Start.
            if (currentApplicationVersion == ApplicationVersions.Demo)
                expirationTimer.Start();
            else
                expirationTimer.Stop();

            Events.OnEvent<ApplicationVersionChangedEventArgs>(
                ApplicationVersionChanged,
                this,
                new ApplicationVersionChangedEventArgs()
                {
                    ApplicationVersion = currentApplicationVersion
                });

            OnPropertyChanged("CurrentApplicationVersion");
        }

        public string Status { get; private set; }

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Both availability properties depend only on the tier, so they are true for a dongle and
        /// for all-professional cameras alike.
        /// </summary>
        public bool AllTimingDevicesAvailable
        {
            get
            {
                return currentApplicationVersion == ApplicationVersions.Professional_Dongle;
            }
        }

        public bool AllCamerasAvailable
        {
            get
            {
                return currentApplicationVersion == ApplicationVersions.Professional_Dongle;
            }
        }


        public int MaximumCamerasCount
        {
            get
            {
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Called from the record state handler and also reachable from elsewhere in the assembly;
        /// it only sets the flag, and the tier changes to Demo only if nothing higher applies.
        /// </summary>
        internal void StartDemo()
        {
            demoConditionsApplied = true;
            UpdateCurrentVersion();
        }

        /// <summary>
        /// Lists the loaded DALDEMEX entries and then the professional entries, one tab-separated
        /// serial number and description per line, under two headings.
        /// </summary>
        public string GetSerialNumbersString()
        {
            string serialNumbersString = "";
            serialNumbersString += "DALDEMEX Serial numbers:\n";
            foreach (var serialNumber in daldemexSerialNumbers)
                serialNumbersString += serialNumber.SerialNumber + "\t" + serialNumber.Description + "\n";

            serialNumbersString += "\n\nProfessional Serial numbers:\n";
            foreach (var serialNumber in evdaroSerialNumbers)
                serialNumbersString += serialNumber.SerialNumber + "\t" + serialNumber.Description + "\n";

            return serialNumbersString;
        }

    }
}
