namespace evdaro.CameraCapture.Mjpeg
{
    public enum MjpegCameraTypes
    {
        // Support for MJPEG streams on some Axis cameras
        // https://help.axis.com/axis-m5525-e-ptz-dome-network-camera#stream
        Axis = 0,
        // https://www.ispyconnect.com/man.aspx?n=Hikvision
        Hikvision = 1,
        /// <summary>
        /// Other is 2 here, unlike 999 in H264CameraTypes, so the two enums cannot be converted
        /// into each other.
        /// </summary>
        Other = 2
    }
}
