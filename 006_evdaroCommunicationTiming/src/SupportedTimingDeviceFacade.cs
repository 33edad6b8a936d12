/*
 * Supplies the device lists and selections that device combo boxes bind to. A static constructor
 * builds two lists: GlobalSupportedDevices, the default supported set, and AllDevices, one
 * TimingDevice per Devices value ordered by localized name. Each instance filters AllDevices down
 * to its own supported set and a USB subset. The factory methods differ only in which selection
 * they fix: standard-only ones pin the USB choice to Alge_Timy_Backup, and USB-only ones pin the
 * standard choice to Alge_Comet_Memotimer. The selection setters raise change notifications for
 * binding.
 */
namespace evdaro.Communication.Timing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

  
    public class SupportedTimingDeviceFacade : evdaro.Wpf.NotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances and filled once by the static constructor, so the per-instance
        /// lists hold these same TimingDevice objects.
        /// </summary>
        public static List<TimingDevice> AllDevices { get; set; }

        public List<TimingDevice> SupportedDevices { get; set; }

        public List<TimingDevice> SupportedUsbDevices { get; set; }

        /// <summary>
        /// Default supported set for the factory methods that take no list; they pass a fresh copy
        /// of it to the constructor.
        /// </summary>
        public static List<Devices> GlobalSupportedDevices;

        private IList<Devices> _inputSupportedDevices; 

        private TimingDevice _selectedDevice;
        private TimingDevice _selectedUsbDevice;

        public static SupportedTimingDeviceFacade CreateForStandardOnly(Devices selectedDevice)
        {
            // Example: CreateForStandardOnly(Devices.Alge_S3) becomes Create(Alge_S3,
            // Alge_Timy_Backup), which yields a facade over a copy of the 17 global devices with
            // Alge_S3 selected.
            return SupportedTimingDeviceFacade.Create(selectedDevice, Devices.Alge_Timy_Backup);
        }

        public static SupportedTimingDeviceFacade CreateForUsbOnly(Devices selectedUsbDevice)
        {
            return SupportedTimingDeviceFacade.Create(Devices.Alge_Comet_Memotimer, selectedUsbDevice);
        }

        public static SupportedTimingDeviceFacade Create(Devices selectedDevice, Devices selectedUsbDevice)
        {
             return new SupportedTimingDeviceFacade(selectedDevice, selectedUsbDevice, new List<Devices>(GlobalSupportedDevices));
        }

        public static SupportedTimingDeviceFacade CreateForStandardOnly(Devices selectedDevice, IList<Devices> supportedDevices)
        {
            return SupportedTimingDeviceFacade.Create(selectedDevice, Devices.Alge_Timy_Backup, supportedDevices);
        }

        public static SupportedTimingDeviceFacade CreateForUsbOnly(Devices selectedUsbDevice, IList<Devices> supportedDevices)
        {
            return SupportedTimingDeviceFacade.Create(Devices.Alge_Comet_Memotimer, selectedUsbDevice, supportedDevices);
        }

        public static SupportedTimingDeviceFacade Create(Devices selectedDevice, Devices selectedUsbDevice, IList<Devices> supportedDevices)
        {
            return new SupportedTimingDeviceFacade(selectedDevice, selectedUsbDevice, supportedDevices);
        }

        static SupportedTimingDeviceFacade()
        {
            GlobalSupportedDevices = new List<Devices>(new Devices[]
                                  {
                                      Devices.Alge_Comet_Memotimer,
                                      Devices.Alge_Comet_Stopwatch,
                                      Devices.Alge_S3,
                                      Devices.Alge_S4_Channel,
                                      Devices.Alge_Tdc_4000,
                                      Devices.Alge_Tdc_8000,
                                      Devices.Alge_Tdc_8000_Speed,
                                      Devices.Alge_Timy_Backup,
                                      Devices.Alge_Timy_PCTimer,
                                      Devices.Alge_Timy_Speed,
                                      Devices.Alge_Timy_Stopwatch,
                                      Devices.Alge_Timy_TrackTimer,
                                      Devices.Alge_SelftimerSF3,
                                      Devices.Alge_Timy_ParallelDiff,
                                      Devices.Alge_Tdc_8000_Parallel,
                                      Devices.Alge_Mt1,
                                      Devices.Microgate_Rei2
                                  });
            AllDevices = new List<TimingDevice>();
            foreach (var device in Enum.GetValues(typeof(Devices)))
            {
                var td = new TimingDevice((Devices)device);
                AllDevices.Add(td);
            }

            // Sorting by Name makes every list filtered from AllDevices appear in localized
            // alphabetical order.
            AllDevices = AllDevices.OrderBy(c => c.Name).ToList();
        }

        public SupportedTimingDeviceFacade(Devices  selectedDevice, Devices selectedUsbDevice, IList<Devices> supportedDevices)
        {
            // The lists are built first because the fallback selections below read them.
            this.SetSupportedDevices(supportedDevices);

            // The lookup runs over AllDevices, so any defined Devices value is found even if it is
            // outside the supported set. The fallback applies only to a value not defined in the
            // enum, and gives null when the supported set is empty.
            this.SelectedDevice = AllDevices.FirstOrDefault(c => c.Device == selectedDevice);
            if (this.SelectedDevice == null)
            {
                this.SelectedDevice = this.SupportedDevices.FirstOrDefault();
            }

            this.SelectedUsbDevice = AllDevices.FirstOrDefault(c => c.Device == selectedUsbDevice);
            if (this.SelectedUsbDevice == null)
            {
                // Becomes null when no Timy program is supported.
                this.SelectedUsbDevice = this.SupportedUsbDevices.FirstOrDefault();
            }
        }

        public void SetSupportedDevices(IList<Devices> supportedDevices)
        {
            this._inputSupportedDevices = new List<Devices>(supportedDevices);

            this.SupportedDevices = new List<TimingDevice>();
            // Filtering AllDevices rather than the input keeps the name order and drops duplicate
            // input values and values not defined in Devices.
            this.SupportedDevices = AllDevices.Where(c => supportedDevices.Contains(c.Device)).ToList();

            // USB devices are the Timy programs, the values TimyDevices shares with Devices.
            this.SupportedUsbDevices = this.SupportedDevices.Where(c => Enum.IsDefined(typeof(TimyDevices), (int)c.Device)).ToList();

            this.OnPropertyChanged("SupportedDevices");
        }

        public TimingDevice SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                // Raises the notification on every assignment, even when the value is unchanged.
                _selectedDevice = value;
                this.OnPropertyChanged("SelectedDevice");
            }
        }

        public TimingDevice SelectedUsbDevice
        {
            get => _selectedUsbDevice;
            set
            {
                _selectedUsbDevice = value;
                this.OnPropertyChanged("SelectedUsbDevice");
            }
        }
    }
}
