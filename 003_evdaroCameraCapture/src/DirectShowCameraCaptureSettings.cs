/*
 * Holds the DirectShow capture options: Device keeps a camera's friendly name, matched exactly
 * when the graph is built, and the defaults turn FlipY off and GenerateBitmap on.
 */
using System;

namespace evdaro.CameraCapture
{
    [Serializable()]
    public class DirectShowCameraCaptureSettings : CameraCaptureSettings
    {
        [System.ComponentModel.TypeConverter(typeof(DirectShowCameraCaptureDeviceConverter))]
        public string Device { get; set; }

        public DirectShowCameraCaptureSettings()
        {
            Device = "";
            FlipY = false;
            GenerateBitmap = true;
        }

        public string Name
        {
            get
            {
                return Device;
            }
        }

        public override string ToString()
        {
            return Device;
        }
    }
}
