/*
 * Builds, once per process, a name-sorted TimingDevice for every Devices enum value. Each facade
 * instance then filters that list down to a supported set and a USB subset for binding. The Create
 * helpers pass either a caller's device list or a copy of GlobalSupportedDevices. The constructor
 * resolves the requested standard and USB selections against the full list and falls back to the
 * first supported entry. Selection changes raise property-changed notifications through the
 * NotifyPropertyChanged base.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.Communication.Timing
{
	public class SupportedTimingDeviceFacade : evdaro.Wpf.NotifyPropertyChanged
	{
		static List<TimingDevice> allDevices;
		/// <summary>
		/// This is the default supported set; Create passes a copy, so a facade does not hold this
		/// shared list.
		/// </summary>
		public static List<Devices> GlobalSupportedDevices = new List<Devices>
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
		};

		public static List<TimingDevice> AllDevices
		{
			get { return allDevices; }
			set { allDevices = value; }
		}
		
		List<TimingDevice> supportedDevices;

		public List<TimingDevice> SupportedDevices
		{
			get { return supportedDevices; }
			set { supportedDevices = value; }
		}
		
		IList<Devices> _supportedDevices;
		
		List<TimingDevice> supportedUsbDevices;
		public List<TimingDevice> SupportedUsbDevices
		{
			get { return supportedUsbDevices; }
			set { supportedUsbDevices = value; }
		}
		
		public static SupportedTimingDeviceFacade CreateForStandardOnly(Devices selectedDevice)
		{
			// Fixes the USB selection to Alge_Timy_Backup when only a standard device matters.
			return Create(selectedDevice, Devices.Alge_Timy_Backup);
		}
		
		public static SupportedTimingDeviceFacade CreateForUsbOnly(Devices selectedUsbDevice)
		{
			return Create(Devices.Alge_Comet_Memotimer, selectedUsbDevice);
		}
		
		public static SupportedTimingDeviceFacade Create(Devices selectedDevice, Devices selectedUsbDevice)
		{
			return new SupportedTimingDeviceFacade(selectedDevice, selectedUsbDevice, new List<Devices>(GlobalSupportedDevices));
		}
		
		public static SupportedTimingDeviceFacade CreateForStandardOnly(Devices selectedDevice, IList<Devices> supportedDevices)
		{
			return Create(selectedDevice, Devices.Alge_Timy_Backup, supportedDevices);
		}

		public static SupportedTimingDeviceFacade CreateForUsbOnly(Devices selectedUsbDevice, IList<Devices> supportedDevices)
		{
			return Create(Devices.Alge_Comet_Memotimer, selectedUsbDevice, supportedDevices);
		}

		public static SupportedTimingDeviceFacade Create(Devices selectedDevice, Devices selectedUsbDevice, IList<Devices> supportedDevices)
		{
			return new SupportedTimingDeviceFacade(selectedDevice, selectedUsbDevice, supportedDevices);
		}
		
		static SupportedTimingDeviceFacade()
		{
			AllDevices = new List<TimingDevice>();
			// The static constructor runs before any facade is created or AllDevices is accessed,
			// so instance code always finds the list filled.
			foreach (var device in Enum.GetValues(typeof(Devices)))
			{
				var newDevice = new TimingDevice((Devices) device);
				AllDevices.Add(newDevice);
			}
			
			// Sorting by localized Name sets the display order that SupportedDevices inherits.
			AllDevices = AllDevices.OrderBy(a => a.Name).ToList();
		}
		
		public SupportedTimingDeviceFacade(Devices selectedDevice, Devices selectedUsbDevice, IList<Devices> supportedDevices)
		{
			SetSupportedDevices(supportedDevices);

			// The lookup is against AllDevices, not SupportedDevices, so an unsupported device can
			// still be selected. The fallback applies only to a value outside the enum, and it
			// yields null if the supported list is empty.
			this.SelectedDevice = AllDevices.FirstOrDefault(a => a.Device == selectedDevice);
			if (SelectedDevice == null)
			{
				this.SelectedDevice = SupportedDevices.FirstOrDefault();
			}
			
			this.SelectedUsbDevice = AllDevices.FirstOrDefault(a => a.Device == selectedUsbDevice);
			if (this.SelectedUsbDevice == null)
			{
				this.SelectedUsbDevice = SupportedUsbDevices.FirstOrDefault();
			}
		}
		
		public void SetSupportedDevices(IList<Devices> supportedDevices)
		{
			this._supportedDevices = new List<Devices>(supportedDevices);
			this.SupportedDevices = new List<TimingDevice>();
			
			// Filtering AllDevices keeps its name order and yields each device once, whatever the
			// order of supportedDevices or any duplicates in it.
			SupportedDevices = AllDevices.Where(a => supportedDevices.Contains(a.Device)).ToList();
			// USB devices are those whose enum name contains "usb" in any case; no member of
			// GlobalSupportedDevices does, so with the default set this list is empty.
			SupportedUsbDevices = SupportedDevices.Where(a => a.Device.ToString().ToLower().Contains("usb")).ToList();
			// Only SupportedDevices raises a notification here; SupportedUsbDevices changes
			// without one.
			this.OnPropertyChanged("SupportedDevices");
		}
		
		TimingDevice selectedDevice;
		
		public TimingDevice SelectedDevice
		{
			get { return selectedDevice; }
			set
			{
				selectedDevice = value;
				this.OnPropertyChanged("SelectedDevice");
			}
		}
		
		TimingDevice selectedUsbDevice;
		
		public TimingDevice SelectedUsbDevice
		{
			get { return selectedUsbDevice; }
			set
			{
				selectedUsbDevice = value;
				this.OnPropertyChanged("SelectedUsbDevice");
			}
		}
	}
	
	public class TimingDevice
	{
		Devices device;

		public Devices Device
		{
			get { return device; }
			set { device = value; }
		}
		
		string name;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		
		public TimingDevice(Devices device)
		{
			this.Device = device;
			// Name is the localized text keyed by the enum member name, while ToString below
			// returns the raw enum name.
			this.Name = Localization.Localization.GetText(device.ToString());
		}
		
		public override string ToString()
		{
			return Device.ToString();
		}
	}
}
