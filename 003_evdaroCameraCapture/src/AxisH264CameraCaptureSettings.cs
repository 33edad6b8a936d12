using System;

namespace evdaro.CameraCapture
{
    [Serializable]
    public class AxisH264CameraCaptureSettings : CameraCaptureSettings
    {
        /// <summary>
        /// Gets the stream URL.
        /// </summary>
        public string Url
        {
            get
            {
                // Host is inserted unescaped, so a host containing path or query characters
                // changes the URL, and an invalid one makes Uri throw.
                Uri url = new Uri("axrtsp://" + Host + "/axis-media/media.amp?videocodec=h264");
                return url.ToString();
            }
        }
        
        /// <summary>
        /// The host address of the camera.
        /// </summary>
        public string Host { get; set; }
        
        /// <summary>
        /// The username to login at the server, empty if no login shall be attempted.
        /// </summary>
        public string Username { get; set; }
        
        /// <summary>
        /// The password used to login at the server, empty if no login shall be attempted.
        /// </summary>
        public string Password { get; set; }


        /// <summary>
        /// Initialzes a new instance of AxisH264CameraCaptureSettings
        /// </summary>
        public AxisH264CameraCaptureSettings()
        {
            // The defaults point at the local machine and produce only a System.Drawing bitmap.
            Host = "127.0.0.1";
            GenerateBitmap = true;
        }

        /// <summary>
        /// Gets the settings as a string.
        /// </summary>
        /// <returns>A string describing this settings object, aka the host.</returns>
        public override string ToString()
        {
            // Only the host is shown; credentials are never included in the display text.
            return Host;
        }

        /// <summary>
        /// Gets an understandable name of the video source.
        /// </summary>
        public string Name
        {
            // The display name is the full stream URL, so it follows the same escaping and
            // exception rules as Url.
            get
            {
                return Url;
            }
        }
    }
}
