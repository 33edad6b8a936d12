namespace evdaro.CameraCapture.Onvif
{
    public enum OnvifEncodingTypes
    {
        /// <summary>
        /// Values are stored identifiers, so existing numbers must stay as they are.
        /// </summary>
        H264 = 0,
        Mjpeg = 1,
        // These are not showing up in MediaStreamParser (We might be able to find them in the stream), but are valid in the ONVIF standard:
        // 3.5.4.13 Transport

        // Support for MPEG video with ONVIF support is currently not in the library
        Mpeg = 2
    }
}
