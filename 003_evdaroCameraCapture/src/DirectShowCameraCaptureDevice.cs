/*
 * Lists the system's video input devices so a camera can be chosen. AvailableCaptureDevices
 * enumerates them on every read, and the converter offers their names as standard values to
 * TypeConverter-based editors.
 */
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace evdaro.CameraCapture
{
    public class DirectShowCameraCaptureDeviceConverter : System.ComponentModel.StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Offers names only, because the setting stores the friendly name that the capture code
        /// matches exactly.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var result = new List<string>();
            foreach (var d in DirectShowCameraCaptureDevice.AvailableCaptureDevices)
            { 
                result.Add(d.Name);
            }
            return new global::System.ComponentModel.TypeConverter.StandardValuesCollection(result);
        }

        /// <summary>
        /// false allows values other than the listed names.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }
    }

    [Serializable()]
    public class DirectShowCameraCaptureDevice
    {
        public string Name { get; set; }
        public string DevicePath { get; set; }

        /// <summary>
        /// Queries DirectShow on each access, so the array reflects the devices present now and is
        /// empty when there are none.
        /// </summary>
        public static DirectShowCameraCaptureDevice[] AvailableCaptureDevices
        {
            get
            {
                var devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
                var result = new DirectShowCameraCaptureDevice[devices.Length];
                for (int i = 0; i < devices.Length; i++)
                    result[i] = new DirectShowCameraCaptureDevice() { Name = devices[i].Name, DevicePath = devices[i].DevicePath };
                return result;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
