namespace evdaro.CameraCapture.H264
{
    public enum H264CameraTypes
    {
        // Support for Axis H264 Network Video Stream:
        // https://help.axis.com/en-us/axis-m1065-l-network-camera#stream
        Axis = 0,
        /// <summary>
        /// Values are stored identifiers; new types need new numbers so existing ones keep their
        /// meaning.
        /// </summary>
        Hikvision = 1,
        // https://reolink.com/nl-nl/blogs/introducing-the-new-ip-camera-protocol-onvif/
        Reolink = 2,
        /// <summary>
        /// 999 leaves room for more vendors before Other.
        /// </summary>
        Other = 999
    }
}
